/*
 * Loads a package definition from its XML configuration and resolves the files it names. LoadFrom
 * reads the install path from the registry. With no install path, it loads the configuration next
 * to the running program, or from a fixed network share. Otherwise it loads the copy kept in the
 * InstallShield information folder and marks every feature installed or absent by checking whether
 * its files exist under the install path. LoadFromFile does the shared work: it translates
 * multilingual text, creates environment checks, and finds component files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.WindowsInstaller;
using System.IO;
using Microsoft.Win32;


namespace Kingdee.K3.Setup.Fx
{
    /// <summary>
    /// 产品模块包定义
    /// </summary>
    public class KDPackage : AbstractPackage
    {
        /// <summary>
        /// 产品模块包的产品代码
        /// </summary>
        public Guid ProductCode { get; set; }

        /// <summary>
        /// 配置文件名称
        /// </summary>
        [XmlIgnore]
        public string FileName { get; set; }

        /// <summary>
        /// 获取所有模块
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<KDFeature> GetAllFeatures()
        {
            // A feature listed under more than one setup type is returned once for each type.
            foreach (SetupType stype in this.SetupTypes)
            {
                foreach (KDFeature f in stype.Features)
                {
                    yield return f;
                }
            }
        }


        public static KDPackage LoadFrom(KDPackageConfig msi, SetupSession session)
        {
            string fileName = string.Empty;
            KDPackage package = null;

            // The registry install path decides the mode. When it is empty, the package is treated
            // as a first install; otherwise the installed configuration is read.
            string oldIntallDir = RegistryHelper.Read(RegistryHive.LocalMachine, ConstTable.Registry.Subkey, ConstTable.Registry.InstallPath);
            //如果是初次安装，则读取安装包安装文件
            if (string.IsNullOrWhiteSpace(oldIntallDir))
            {
                //读取安装包安装文件
                fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, msi.File);
                if (!File.Exists(fileName))
                {
                    // When the configuration is not beside the program, the same file name is
                    // tried on a network share.
                    fileName = Path.Combine("\\\\203.0.113.28\\K3_Cloud_V1.0_DVD_Standard\\KDSetup", msi.File);
                }
                package = KDPackage.LoadFromFile(fileName, AppDomain.CurrentDomain.BaseDirectory, session);
                if (package != null) package.FileName = msi.File;
            }
            else
            {
                //否则读取已安装的配置文件
                package = KDPackage.LoadInstalledPackage(msi, oldIntallDir, session);
                // LoadInstalledPackage returns null when no installed configuration is found, so
                // that case must be checked for.
                if (package != null)
                {
                    package.SetInstallDirectory(oldIntallDir);
                    package.SetBeInstalled(true);
                }
            }

            return package;
        }


        public static KDPackage ReLoadFrom(KDPackageConfig msi, SetupSession session)
        {
            string fileName = string.Empty;
            KDPackage package = null;
            // The install path may be empty on a machine with nothing installed. It is passed on
            // as is.
            var installPath = RegistryHelper.Read(RegistryHive.LocalMachine, ConstTable.Registry.Subkey, ConstTable.Registry.InstallPath);
            //读取安装包安装文件
            fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, msi.File);
            package = KDPackage.LoadFromFile(fileName, AppDomain.CurrentDomain.BaseDirectory, session);
            if (package != null)
            {
                package.FileName = msi.File;
                package.SetInstallDirectory(installPath);
            }
            return package;
        }


        /// <summary>
        /// 读取产品模块包配置文件
        /// </summary>
        /// <param name="msgFilePath">配置文件路径</param>
        /// <param name="basePath"></param>
        /// <param name="installed"></param>
        /// <returns></returns>
        static KDPackage LoadFromFile(string msgFilePath, string basePath, SetupSession session, bool installed = false)
        {
            // A missing configuration file gives null instead of throwing.
            if (File.Exists(msgFilePath))
            {
                KDPackage package = Serializer.ReadXmlToObject<KDPackage>(msgFilePath);

                #region 多语言处理
                foreach (SetupType stype in package.SetupTypes)
                {
                    stype.Description = new MutiLuanguageText(stype.Description).ToString();
                    stype.Display_Name = new MutiLuanguageText(stype.Display_Name).ToString();

                    if (!string.IsNullOrWhiteSpace(stype.CheckActionType))
                    {
                        // The check type is found by name and created with its parameterless
                        // constructor. It takes the setup type's translated name.
                        stype.CheckAction = Activator.CreateInstance(ReflactorHelper.GetType(stype.CheckActionType)) as CheckEnvBase;
                        stype.CheckAction.Name = stype.Display_Name;
                    }

                    foreach (KDFeature f in stype.Features)
                    {
                        f.FeatureTitle = new MutiLuanguageText(f.FeatureTitle).ToString();
                        f.Description = new MutiLuanguageText(f.Description).ToString();
                        foreach (MSIComponent c in f.Components)
                        {

                            // ComponentName may already be an existing absolute path. If it is
                            // not, it is resolved against basePath.
                            if (!File.Exists(c.ComponentName))
                            {
                                //非绝对路径，说明cab文件不存在 则查找cab的目录，如果这个目录都不存在则报错
                                //如果该路径不存在，则查找不到文件就设置成null
                                string fileName = Path.Combine(basePath, c.ComponentName);
                                string file = Path.GetFileName(fileName);
                                string dir = Path.GetDirectoryName(fileName);
                                if (!Directory.Exists(dir))
                                {
                                    session.Loger.Write(LogEntryReason.Warning, string.Format("File :{0} is not exits!", c.ComponentName));
                                    if (!installed)
                                    {
                                        throw new ArgumentException(string.Format("File :{0} is not exits!", c.ComponentName));
                                    }
                                }
                                else
                                {
                                    DirectoryInfo di = new DirectoryInfo(dir);
                                    // The file name part is used as a search pattern in its
                                    // directory. The name is replaced with the full path only if
                                    // exactly one file matches. No match, or several, logs a
                                    // warning. It throws only on a fresh load; for an installed
                                    // package (installed = true) the name is left as it is.
                                    var sameFiles = di.GetFiles(file);
                                    if (sameFiles.Length == 1)
                                        c.ComponentName = sameFiles[0].FullName;
                                    else
                                    {
                                        session.Loger.Write(LogEntryReason.Warning, string.Format("File :{0} is not exits!", c.ComponentName));
                                        if (!installed)
                                        {
                                            throw new ArgumentException(string.Format("File :{0} is not exits!", c.ComponentName));
                                        }
                                    }


                                }
                            }
                        }
                        // Linked components are added only on a fresh load, after the resolve
                        // loop, so the loop does not check their names.
                        if (f.Links != null && !installed)
                        {
                            foreach (var link in f.Links)
                            {
                                f.Components.AddRange(link.GetComponents(basePath));

                            }
                        }
                    }
                }
                #endregion

                return package;
            }
            return null;
        }

        /// <summary>
        /// 根据产品Code 及安装路径 读取安装程序中的配置文件
        /// </summary>
        /// <param name="msi"></param>
        /// <param name="installPath"></param>
        /// <returns></returns>
        static KDPackage LoadInstalledPackage(KDPackageConfig msi, string installPath, SetupSession session)
        {
            // InstallShield keeps its information folder under the 32-bit Program Files directory,
            // so on a 64-bit system the x86 folder is used.
            string iisrootdir = System.Environment.Is64BitOperatingSystem ? System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86) : System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);
            string path = Path.Combine(iisrootdir, "InstallShield Installation Information");
            DirectoryInfo di = new DirectoryInfo(path);
            if (!di.Exists) return null;
            // The doubled braces give a literal folder name such as "KD{abc}" for ProductCode
            // "abc". If several folders match, the one written most recently wins.
            di = di.GetDirectories(string.Format("KD{{{0}}}", msi.ProductCode)).OrderByDescending(t => t.LastWriteTime).FirstOrDefault();
            if (di == null) return null;

            FileInfo configFile = new FileInfo(Path.Combine(di.FullName, msi.File));
            if (configFile == null || !configFile.Exists) return null;

            // installed = true lets component files that are missing from the kept copy produce
            // warnings instead of exceptions.
            KDPackage package = KDPackage.LoadFromFile(configFile.FullName, di.FullName, session, true);
            package.FileName = configFile.FullName;
            foreach (SetupType stype in package.SetupTypes)
            {
                foreach (KDFeature f in stype.Features)
                {
                    // A feature with no components counts as present. Otherwise it counts as
                    // present if any of its files is found at installPath\TopDirectory name\file
                    // name.
                    bool exist = f.Components.Count > 0 ? false : true;
                    foreach (MSIComponent mc in f.Components)
                    {
                        var file = Path.Combine(installPath, mc.TopDirectory.DirectoryName, Path.GetFileName(mc.ComponentName));
                        if (File.Exists(file))
                        {
                            exist = true;
                            break;
                        }
                    }
                    if (exist)
                    {
                        f.State = InstallState.Local;
                    }
                    else
                    {
                        f.State = InstallState.Absent;
                    }
                }
                // A setup type with no features keeps the Selected value from the file. Otherwise
                // it is selected when at least one of its features is.
                if (stype.Features.Count > 0)
                    stype.Selected = stype.Features.Where(o => o.Selected).Count() > 0 ? true : false;
            }
            return package;
        }

    }
}
