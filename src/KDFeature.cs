/*
 * Models one installable feature of a KIS setup package as a node in a feature tree. Child and
 * dependency lists link features together. Setting Selected to true pushes that selection down
 * through dependencies, and RequireSpace totals component file sizes across the subtree. Scalar
 * settings are XML attributes for XmlSerializer, while the dependency list, child list and State
 * are marked XmlIgnore. Features sort by Display and compare equal by FeatureName.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Microsoft.WindowsInstaller;
using System.Xml.Serialization;

using System.ComponentModel;
using System.Xml;
using System.Windows.Forms;
using Kingdee.K3.Setup.Fx.SetupModel;


namespace Kingdee.K3.Setup.Fx
{
    /// <summary>
    /// 自定义安装包(KIS)功能
    /// </summary>
    [Serializable]
    public sealed class KDFeature : IComparable, IEquatable<KDFeature>
    {
        [XmlAttribute]
        public bool IsExtended { get; set; }
        [XmlAttribute]
        public string FeatureName { get; set; }
        [XmlIgnore]
        public List<KDFeature> DependencyFeatures { get; internal set; }
        [XmlIgnore]
        public List<KDFeature> ChildrenFeatures { get; internal set; }
        [XmlAttribute]
        public string FeatureTitle { get; set; }
        [XmlIgnore]
        public InstallState State { get; internal set; }
        [XmlIgnore]
        public bool BeInstalled
        {
            get
            {
                return DetermineIsInstalled(State);
            }
        }

        public bool PerVersionInstalled { get; set; }

        /// <summary>
        /// Only InstallState.Local counts as installed. Absent and every other state, such as
        /// Advertised or Source, fall through to false.
        /// </summary>
        private bool DetermineIsInstalled(InstallState currentState)
        {
            switch (currentState)
            {
                case InstallState.Absent:
                    return false;
                case InstallState.Local:
                    return true;
                default:
                    return false;
            }
        }

        private bool selected = false;
        /// <summary>
        /// 是否选中
        /// </summary>
        [XmlAttribute]
        public bool Selected
        {
            get
            {
                return selected;
            }
            set
            {
                selected = value;
                // Setting true recurses into each dependency, so a chain A→B→C selects all three.
                // Setting false changes only this feature and leaves its dependencies selected.
                if (selected && DependencyFeatures != null)
                {
                    foreach (var d in DependencyFeatures)
                    {
                        d.Selected = selected;
                    }
                }
            }
        }
        /// <summary>
        /// 父功能名称
        /// </summary>
        [XmlAttribute]
        public string ParentFeatureName { get; set; }
        [XmlAttribute]
        public string Description { get; set; }
        [XmlAttribute]
        public int Attributes { get; set; }
        [XmlAttribute]
        public int Display { get; set; }
        [XmlAttribute]
        public int Level { get; set; }
        [XmlAttribute]
        public bool MustBeInstalled { get; set; }
        [XmlAttribute]
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// 功能配置环境变量列表
        /// </summary>
        public List<DynamicLink> Links { get; set; }

        /// <summary>
        /// 创建站点列表
        /// </summary>
        public List<CreateSiteInfo> Sites { get; set; }

        /// <summary>
        /// 快捷方式列表
        /// </summary>
        public List<ShortCutEntityInfo> Inks { get; set; }

        /// <summary>
        /// 组件集合
        /// </summary>
        public MSIComponentCollection Components { get; internal set; }

        /// <summary>
        /// 功能所需磁盘空间
        /// </summary>
        public long RequireSpace
        {
            get
            {
                // Sums the FileSize of this feature's own components, then adds each child's
                // RequireSpace recursively. For example, components of sizes 100 and 50 plus one
                // child needing 30 give 180.
                long sizeTotal = 0;
                foreach (MSIComponent item in Components)
                {
                    sizeTotal += item.FileSize;
                }
                foreach (KDFeature subFeature in ChildrenFeatures)
                {
                    sizeTotal += subFeature.RequireSpace;
                }
                return sizeTotal;
            }
        }

        /// <summary>
        /// The lists and Components start empty so RequireSpace can iterate them on a fresh feature
        /// before anything is added.
        /// </summary>
        internal KDFeature()
        {
            DependencyFeatures = new List<KDFeature>();
            ChildrenFeatures = new List<KDFeature>();
            Components = new MSIComponentCollection(new List<MSIComponent>());
        }

        /// <summary>
        /// Orders by Display ascending. A null argument returns 1, so null sorts before this
        /// feature.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null) return 1;

            KDFeature otherFeature = obj as KDFeature;
            return Display.CompareTo(otherFeature.Display);
        }

        public override string ToString()
        {
            return FeatureName;
        }

        /// <summary>
        /// Equality goes by FeatureName alone, using ordinal, case-sensitive string comparison. Two
        /// features whose names are both null are equal; a null name and a non-null name are not.
        /// </summary>
        public bool Equals(KDFeature other)
        {
            if (other == null)
                return false;
            if (FeatureName == null && other.FeatureName == null)
                return true;
            else if (FeatureName == null || other.FeatureName == null)
                return false;
            else
                return this.FeatureName.Equals(other.FeatureName);
        }
    }
}
