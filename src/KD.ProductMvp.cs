/*
 * Describes one install type of a package: its features, how it is shown, and an optional
 * environment check. Display sets the sort order and Display_Name is the text shown. CheckAction
 * is not serialized; KDPackage builds it when loading, from the type named in CheckActionType.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Data.SqlClient;

namespace Kingdee.K3.Setup.Fx
{
    /// <summary>
    /// 安装类型定义
    /// </summary>
    [Serializable]
    public class SetupType : IComparable
    {
        public SetupType() { Features = new List<KDFeature>(); }

        /// <summary> 
        /// 是否安装扩展组件 
        ///</summary>
        public bool IsExtended { get; set; }

        /// <summary>
        /// 是否添加到安装环境中
        /// </summary>
        public bool Selected { get; set; }

        /// <summary>
        /// 对应Installshield的安装类型
        /// </summary>
        public String ISSetupType { get; set; }

        public int Display { get; set; }

        public string Display_Name { get; set; }

        public string Description { get; set; }

        public List<KDFeature> Features { get; set; }

        /// <summary>
        /// 以下内容不需要配置，由代码自动加载 
        /// </summary>  
        [XmlIgnore]
        public CheckEnvBase CheckAction { get; set; }

        /// <summary>
        /// 检查安装条件的具体类型
        /// </summary>
        public String CheckActionType { get; set; }

        public bool IsReadOnly { get; set; }

        /// <summary>
        /// 排序依据
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int CompareTo(object obj)
        {
            // A non-null instance sorts after null. Any non-null obj must be a SetupType, because
            // its Display value is read after the cast.
            if (obj == null) return 1;
            return this.Display.CompareTo((obj as SetupType).Display);
        }

        public override string ToString()
        {
            return this.Display_Name;
        }
    }
}
