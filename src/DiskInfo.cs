/*
 * Estimates how much space an install or change will take on each fixed drive. The static
 * constructor reads the free space of every ready fixed drive once. GetDisksInfo then walks a
 * product's packages and features, adding each feature's component sizes to its volume, or
 * subtracting them when an installed feature is deselected. DiskInfoCollection keeps one DiskInfo
 * per volume and sums its size changes. Each DiskInfo reports whether its running total still fits
 * the free space read at startup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Collections.Concurrent;
using System.Threading;

namespace Kingdee.K3.Setup.Fx
{
    /// <summary>
    /// 驱动器信息描述
    /// </summary>
    public class DiskInfo
    {
        /// <summary>
        /// Maps drive root names such as "C:\" to their free bytes. It is filled once when the type
        /// is first used, so later changes in free space are not seen.
        /// </summary>
        private static Dictionary<string, long> drives = null;
        private string volume;
        private long requiredSize;

        static DiskInfo()
        {
            // Removable, network and not-ready drives are left out. A volume on one of them
            // therefore makes the constructor throw.
            drives =
            DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady)
            .ToDictionary(d => d.Name, d1 => d1.AvailableFreeSpace);
        }

        /// <summary>
        /// 新建驱动器信息
        /// </summary>
        /// <param name="volume"></param>
        public DiskInfo(string volume)
        {
            // The key is uppercased to match the drive names. A caller passing "c:\" finds "C:\",
            // but only in the exact root form that Path.GetPathRoot returns.
            this.volume = volume.ToUpper();
            if (!DiskInfo.drives.ContainsKey(this.volume)) throw new SetupException("该计算机不存在该卷标" + volume);
        }

        /// <summary>
        /// 卷标（盘符）
        /// </summary>
        public string VolumeName
        {
            get
            {
                return this.volume;
            }
        }

        /// <summary>
        ///  增加所需空间量
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public DiskInfo AddRequiredSize(long value)
        {
            // Interlocked.Add lets several threads add to one total without losing updates.
            // Negative values lower the total for space freed by uninstalled features, so the
            // total may go below zero.
            Interlocked.Add(ref requiredSize, value);
            // Returning this lets a new DiskInfo be built and given its first amount in one
            // expression, as DiskInfoCollection.Add does.
            return this;
        }

        /// <summary>
        /// 获取所需空间量
        /// </summary>
        public long RequiredSize
        {
            get
            {
                return this.requiredSize;
            }
        }

        /// <summary>
        /// 获取可用空间量
        /// </summary>
        public long AvailableSize
        {
            get
            {
                return DiskInfo.drives[this.volume];
            }
        }

        /// <summary>
        /// 获取是否满足空间量
        /// </summary>
        public bool Available
        {
            get
            {
                // The comparison is strict: 500 free bytes against a total of 500 required gives
                // false. A negative total is always available.
                return this.AvailableSize > RequiredSize;
            }
        }
    }
    public class DiskInfoCollection
    {
        internal DiskInfoCollection() { }
        public ConcurrentDictionary<string, DiskInfo> disks = new ConcurrentDictionary<string, DiskInfo>();

        public void Add(string volume, long size)
        {
            // The new DiskInfo is built before AddOrUpdate checks the key, so an unknown volume
            // throws even when it is already present. If it is present, the existing instance gets
            // the size added and is kept.
            disks.AddOrUpdate(volume, new DiskInfo(volume).AddRequiredSize(size), (string v, DiskInfo s) => s.AddRequiredSize(size));
        }
    }
    public static class DiskInfoCollectionExt
    {
        public static DiskInfoCollection GetDisksInfo(this KDProduct product)
        {
            if (string.IsNullOrEmpty(product.InstallDirectory))
            {
                throw new SetupException("计算安装空间信息时，安装路径不能为空");
            }
            DiskInfoCollection disks = new DiskInfoCollection();
            foreach (AbstractPackage package in product.Packages)
            {
                GetDisksInfo(package, disks);
            }
            return disks;
        }


        private static DiskInfoCollection GetDisksInfo(AbstractPackage package, DiskInfoCollection disks = null)
        {
            if (string.IsNullOrEmpty(package.InstallDirectory))
            {
                throw new SetupException("计算安装空间信息时，安装路径不能为空");
            }

            if (disks == null) disks = new DiskInfoCollection();
            // Every feature of the package is charged to the root of the package's install
            // directory, for example "D:\".
            string installVolume = Path.GetPathRoot(package.InstallDirectory).ToUpper();
            double nextSize = 0;
            double lastSize = 0;
            // Features that are both installed and selected, or neither, change nothing. A feature
            // with components of 100, 200 and 300 bytes that is installed but now deselected adds
            // -600 to the volume.
            foreach (KDFeature feature in package.GetAllFeatures())
            {
                // Only the feature's own components: GetAllFeatures yields child features too, and
                // RequireSpace would count them again.
                long requireSpace = feature.Components.Sum(c => c.FileSize);
                //卸载模块增加可用空间					
                //先计算出又选中变未选中得部分，然后在计算第一次安装得空间
                if (feature.BeInstalled && !feature.Selected)
                {
                    lastSize += requireSpace;
                    disks.Add(installVolume, requireSpace * -1);
                }//安装模块需要占用硬盘空间
                else if (!feature.BeInstalled && feature.Selected)
                {
                    nextSize += requireSpace;
                    disks.Add(installVolume, requireSpace);
                }
            }
            nextSize = nextSize / 1048576;
            lastSize = lastSize / 1048576;
            return disks;
        }

        /// <summary>
        /// 计算特性中组件所需要的硬盘空间，在组件所在的磁盘上增加或减少所需空间
        /// </summary>
        /// <param name="package"></param>
        /// <param name="disks">待分析硬盘空间</param>
        /// <param name="f">特性</param>
        /// <param name="installVolume">安装路径所在卷标</param>
        /// <returns>返回因为选择所导致占用总的文件大小</returns>
        private static long CalculateDisplayFeature(MSIPackage package, DiskInfoCollection disks, string installVolume, KeyValuePair<string, KDFeature> f, out bool moreThanOneDisplay)
        {
            long lastSize = 0;
            moreThanOneDisplay = false;
            //已经安装 但未选则
            if (f.Value.BeInstalled && !f.Value.Selected)
            {
                foreach (MSIComponent c in f.Value.Components)
                {
                    // Each component is charged to the volume its top directory maps to. The
                    // returned sum counts only features whose Display is 0; any other Display
                    // value sets moreThanOneDisplay instead.
                    disks.Add(GetMappedVolume(c.TopDirectory, installVolume), (c.FileSize) * -1);
                    // The Display value is looked up again in package.AllFeatures by feature name,
                    // so that name must exist there.
                    if (package.AllFeatures[f.Value.FeatureName].Display == 0)
                        lastSize += (c.FileSize) * -1;
                    else
                        moreThanOneDisplay = true;
                }
            }
            //未安装 但已选中
            if (f.Value.Selected && !f.Value.BeInstalled)
            {
                foreach (MSIComponent c in f.Value.Components)
                {
                    disks.Add(GetMappedVolume(c.TopDirectory, installVolume), c.FileSize);
                    if (package.AllFeatures[f.Value.FeatureName].Display == 0)
                        lastSize += c.FileSize;
                    else
                        moreThanOneDisplay = true;
                }
            }
            return lastSize;
        }


        private static string GetMappedVolume(MSIDirectory msiDir, string installVolume)
        {
            // Only components under INSTALLDIR follow the chosen install volume. Every other
            // directory is charged to the root of the Windows system directory, usually "C:\".
            if (msiDir.DirectoryName == "INSTALLDIR")
                return installVolume.ToUpper();

            return Path.GetPathRoot(System.Environment.SystemDirectory).ToUpper();
        }

    }
}
