using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Kingdee.K3.Setup.Fx
{
	/// <summary>
	/// 描述一个安装包的抽象类
	/// </summary>
	public abstract class AbstractPackage : IEqualityComparer, IComparer
	{
		/// <summary>
		/// 构造函数
		/// </summary>
		public AbstractPackage()
		{
			// SetupTypes starts as an empty list, so lookups made before the setup types are
			// loaded find nothing instead of throwing.
			SetupTypes = new List<SetupType>();
		}

		/// <summary>
		/// 安装类型列表
		/// </summary>
		public List<SetupType> SetupTypes { get; set; }

		/// <summary>
		/// 是否已经安装
		/// </summary>
		[XmlIgnore]
		public virtual bool BeInstalled { get; private set; }

		/// <summary>
		/// 顺序
		/// </summary>
		public int Seq { get; set; }

		/// <summary>
		/// 产品名称
		/// </summary>
		[XmlIgnore]
		public string ProductName { get; set; }

		/// <summary>
		/// 注意：产品描述
		/// </summary>
		[XmlIgnore]
		public string ProductDescription { get; set; }
		/// <summary>
		/// 安装路径
		/// </summary>
		[XmlIgnore]
		public string InstallDirectory { get; private set; }

        /// <summary>
        /// 设置安装路径
        /// </summary>
        /// <param name="installDir"></param>
		public void SetInstallDirectory(string installDir)
		{
			InstallDirectory = installDir;
		}

        /// <summary>
        /// 设置安装状态
        /// </summary>
        /// <param name="beInstalled"></param>
        public void SetBeInstalled(bool beInstalled)
        {
            BeInstalled = beInstalled;
        }

		/// <summary>
		/// 相等比较
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		public bool Equals(object x, object y)
		{
			// Two packages count as equal when their Seq values are the same. Both arguments must
			// be AbstractPackage instances, or the cast gives null and this throws.
			return (x as AbstractPackage).Seq.Equals((y as AbstractPackage).Seq);
		}

		/// <summary>
		/// 获取哈希
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public int GetHashCode(object obj)
		{
			// The hash comes from Seq, as Equals does.
			return (obj as AbstractPackage).Seq.GetHashCode();
		}

		/// <summary>
		/// 按顺序比较
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		public int Compare(object x, object y)
		{
			// Packages are sorted by Seq, smallest first. Arguments that are not AbstractPackage
			// throw.
			return (x as AbstractPackage).Seq.CompareTo((y as AbstractPackage).Seq);
		}

        /// <summary>
        /// Each package type lists all of its features through this method, whatever they are
        /// selected or installed as.
        /// </summary>
        public abstract IEnumerable<KDFeature> GetAllFeatures();
	}
}
