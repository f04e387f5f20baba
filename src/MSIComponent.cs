using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace Kingdee.K3.Setup.Fx
{
    /// <summary>
    /// MSI Component 定义
    /// </summary>
    [Serializable]
    public class MSIComponent
    {
        /// <summary>
        /// 文件所在绝对路径
        /// </summary>
        public string ComponentName;

        /// <summary>
        /// MSI Component ID
        /// </summary>
        public string ComponentId;

        /// <summary>
        /// 文件大小
        /// </summary>
        public long FileSize;

        /// <summary>
        /// 文件所在顶层目录
        /// </summary>
        public MSIDirectory TopDirectory;

        /// <summary>
        ///  所在文件夹，包括所需要的子文件夹
        /// </summary>
        public MSIDirectory ExtractDirecotry { get; set; }

        /// <summary>
        /// 是否释放
        /// </summary>
        public bool Extracted { get; set; }

        /// <summary>
        /// Set and read outside this class.
        /// </summary>
        public bool SupperExtracted { get; set; }

        /// <summary>
        /// 释放目录
        /// </summary>
        public string ExtratedPath { get; set; }
        /// <summary>
        /// 是否处理文件
        /// </summary>
        public bool IsProcess { get; set; }

        /// <summary>
        /// 是否为补丁
        /// </summary>
        public bool IsPatch { get; set; }

        /// <summary>
        /// 是否是Pacakge加载的Directory下的文件
        /// </summary>
        public bool IsPackageTool { get; set; }

        /// <summary>
        /// 处理文件的参数
        /// </summary>
        public string ProcessArgs { get; set; }
        /// <summary>
        /// 执行文件的顺序
        /// </summary>
        public int Seq { get; set; }
        public MSIComponent()
        {
            // New components are treated as already extracted until something says otherwise.
            this.Extracted = true;
            this.ExtratedPath = null;
            this.IsProcess = false;
        }
    }
    /// <summary>
    /// MSI组件集合
    /// </summary>
    [Serializable]
    public class MSIComponentCollection : List<MSIComponent>
    {
        /// <summary>
        /// 新建一个文件集合
        /// </summary>
        /// <param name="components"></param>
        public MSIComponentCollection(IEnumerable<MSIComponent> components)
            : base(components)
        {
        }

        /// <summary>
        /// 获取所需文件所在顶层文件夹的空间信息
        /// </summary>
        /// <returns></returns>
        public Dictionary<MSIDirectory, long> GetRequiredTopDirSpaceInfo()
        {
            // Sums FileSize for each top directory, e.g. two files of 100 and 50 under INSTALLDIR
            // give INSTALLDIR -> 150. Directory objects are grouped by reference unless equality
            // is overridden.
            return this.GroupBy(com => com.TopDirectory, e => e.FileSize)
                .ToDictionary(g1 => g1.Key, g2 => g2.Sum());
        }
    }
}
