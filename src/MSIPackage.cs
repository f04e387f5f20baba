/*
 * Builds an in-memory model of a Windows Installer package for the setup program: product
 * properties, a feature tree with dependencies, components with sizes and top directories, setup
 * types, and the installed state of the product and of each feature. LoadFrom chooses between the
 * installed product's database and the .msi file, ReLoadFrom always uses the file, and both go
 * through ReadMSIDB before attaching per-setup-type check actions and read-only flags from the
 * MSIPackageConfig. ReadMSIDB must fill AllFeatures before setup types and components are linked,
 * since both look features up by name. TranslateTo rereads the same file with a language transform
 * into the existing object, keeping the check actions an earlier load attached. Display text goes
 * through a static translation table built once and shared by every package.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Microsoft.WindowsInstaller;
using System.Xml.Serialization;
using System.Windows;
using System.Reflection;

namespace Kingdee.K3.Setup.Fx
{
	/// <summary>
	/// MSIPackage
	/// </summary>
	public sealed class MSIPackage : AbstractPackage
	{
		/// <summary>
		/// 多语言翻译表
		/// </summary>
		private static IDictionary<string, MutiLuanguageText> dict;

		/// <summary>
		/// Private, so instances come only from the static loaders, which fill the package from an
		/// MSI database.
		/// </summary>
		private MSIPackage()
		{
		}

		/// <summary>
		/// 从已安装的产品加载
		/// </summary>
		/// <param name="productCode"></param>
		/// <returns></returns>
		private static MSIPackage LoadFromProduct(string productCode)
		{
			var package = new MSIPackage();
			// Turns off Windows Installer's own user interface for this process before the product
			// is opened, so reading an installed product shows no installer dialogs.
			Installer.SetInternalUI(InstallUILevel.None);
			// Reads the registered product's database with no transform; MSIPath is never set on
			// this path, so TranslateTo later does nothing for a package loaded this way.
			using (var session = Installer.OpenProduct(productCode))
			{
				ReadMSIDB(package, session.Database, false);
			}
			return package;
		}

		/// <summary>
		/// 从安装文件重新加载
		/// </summary>
		/// <param name="msi"></param>
		/// <param name="session"></param>
		/// <returns></returns>
		public static MSIPackage ReLoadFrom(MSIPackageConfig msi, SetupSession session)
		{
			// Unlike LoadFrom, the file beside the application is always read, even when the
			// product is installed, and no other location is tried; a missing file makes
			// LoadFromFile throw FileNotFoundException.
			var msiPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, msi.File);
			// The current culture's LCID selects the .mst transform, so the text read from the
			// database is already in that language.
			var package = LoadFromFile(msiPath, session.CurrentCulture.LCID);
			package.SupportedCPUs = msi.SupportedCPUs;
			package.SupportedLCIDs = msi.SupportedLCIDs;
			package.SupportedOSes = msi.SupportedOSes;
			// Each configured setup type gets a fresh check action created from its type, which
			// needs a public parameterless constructor; a configured name with no matching
			// ISSetupType row leaves its instance unused.
			foreach (var chk in msi.SetupTypes)
			{
				var checkAction = Activator.CreateInstance(chk.CheckType) as CheckEnvBase;
				// SingleOrDefault throws if two loaded setup types share the configured name.
				var setupType = package.SetupTypes.SingleOrDefault(t => t.ISSetupType == chk.SetupTypeName);
				if (setupType != null)
				{
					setupType.CheckAction = checkAction;
					setupType.IsReadOnly = chk.MustBeInstalled;
					checkAction.Name = setupType.Display_Name;
				}
			}
			// Setup types the configuration does not mention get a placeholder check action named
			// after them, so after this loop every setup type has a non-null CheckAction, which
			// ReadMSIDB relies on when TranslateTo renames existing check actions.
			foreach (var setupType in package.SetupTypes.Where(item => item.CheckAction == null))
			{
				setupType.CheckAction = new CheckActionNull { Name = setupType.Display_Name };
			}
			foreach (var setupType in package.SetupTypes)
			{
				if (setupType.Features != null)
				{
					// A setup type counts as selected only when none of its features is
					// unselected, and an empty feature list also gives true; since ReadMSIDB
					// creates every feature with Selected true, this is true right after loading.
					setupType.Selected = !setupType.Features.Any(t => !t.Selected);
				}
				else
				{
					setupType.Selected = true;
				}
			}
			return package;
		}

		/// <summary>
		/// 加载安装包，已安装时从已安装产品读取
		/// </summary>
		/// <param name="msi"></param>
		/// <param name="session"></param>
		/// <returns></returns>
		internal static MSIPackage LoadFrom(MSIPackageConfig msi, SetupSession session)
		{
			MSIPackage package = null;
			// Braces are added because Windows Installer takes product codes as braced GUID
			// strings; the configured value is expected without them.
			var productCode = "{" + msi.ProductCode + "}";
			// DetermineIsInstalled decides whether the registered product or the file is read; see
			// its state mapping below.
			if (DetermineIsInstalled(Installer.ProductState(productCode)))
			{
				package = LoadFromProduct(productCode);
			}
			else
			{
				var msiPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, msi.File);
				// When the .msi is not beside the application, a fixed network share path is tried
				// instead, and LoadFromFile throws if the file is missing there too.
				if (!File.Exists(msiPath))
				{
					msiPath = Path.Combine("\\\\203.0.113.28\\K3_Cloud_V2.0_DVD_BOS\\KDSetup", msi.File);
				}
				package = LoadFromFile(msiPath, session.CurrentCulture.LCID);
			}
			package.SupportedCPUs = msi.SupportedCPUs;
			package.SupportedLCIDs = msi.SupportedLCIDs;
			package.SupportedOSes = msi.SupportedOSes;
			// From here the steps match ReLoadFrom: copy the supported CPU, language and OS lists,
			// attach configured check actions and read-only flags, give the rest a placeholder,
			// then derive each setup type's Selected.
			foreach (var chk in msi.SetupTypes)
			{
				var checkAction = Activator.CreateInstance(chk.CheckType) as CheckEnvBase;
				var setupType = package.SetupTypes.SingleOrDefault(t => t.ISSetupType == chk.SetupTypeName);
				if (setupType != null)
				{
					setupType.CheckAction = checkAction;
					setupType.IsReadOnly = chk.MustBeInstalled;
					checkAction.Name = setupType.Display_Name;
				}
			}
			foreach (var setupType in package.SetupTypes.Where(item => item.CheckAction == null))
			{
				setupType.CheckAction = new CheckActionNull { Name = setupType.Display_Name };
			}
			foreach (var setupType in package.SetupTypes)
			{
				if (setupType.Features != null)
				{
					setupType.Selected = !setupType.Features.Any(t => !t.Selected);
				}
				else
				{
					setupType.Selected = true;
				}
			}
			return package;
		}

		/// <summary>
		/// 切换到指定语言
		/// </summary>
		/// <param name="localeId"></param>
		public void TranslateTo(int localeId)
		{
			// Only packages read from a file have MSIPath. The reload writes into this same
			// object, so its setup types keep their check actions, while titles, descriptions and
			// feature objects are rebuilt for the new language and all selections return to true.
			if (!string.IsNullOrEmpty(MSIPath))
			{
				LoadFromFile(MSIPath, localeId, this);
			}
		}

		/// <summary>
		/// 从MSI文件读取到指定的安装包
		/// </summary>
		/// <param name="msiPath"></param>
		/// <param name="localeId"></param>
		/// <param name="package"></param>
		private static void LoadFromFile(string msiPath, int? localeId, MSIPackage package)
		{
			package.INSTALLUILANGUAGE = localeId;
			// INSTALLUILANGUAGE is recorded before these checks, so it keeps the requested locale
			// even when a check throws.
			if (string.IsNullOrEmpty(msiPath))
				throw new ArgumentNullException("MSI file is empty");
			if (!File.Exists(msiPath))
				throw new FileNotFoundException(string.Format("Can't found out MSI file（{0}）", msiPath));
			var transform = "";
			// A null or non-positive locale means no transform and the database's built-in text is
			// read; for a positive LCID such as 1033 the transform is GetMSILanuageKey(1033) plus
			// .mst in the .msi's folder, and it must exist.
			if (localeId.HasValue && localeId.Value > 0)
			{
				transform = Path.Combine(Path.GetDirectoryName(msiPath), MSIInstaller.GetMSILanuageKey(localeId.Value) + ".mst");
				if (!File.Exists(transform))
					throw new FileNotFoundException(string.Format("Local ID（LocaleId:{0}）is not validate or file（{1}）lost.", localeId, transform));
			}
			package.MSIPath = msiPath;
			package.transFile = transform;
			// The database is opened read-only and disposed when reading ends; the transform is
			// applied before ReadMSIDB so every table is read in the chosen language.
			using (var msiDB = new Database(msiPath, DatabaseOpenMode.ReadOnly))
			{
				if (!string.IsNullOrEmpty(transform))
					msiDB.ApplyTransform(transform);
				ReadMSIDB(package, msiDB, false);
			}
		}

		/// <summary>
		/// 读取MSI数据库
		/// </summary>
		/// <param name="package"></param>
		/// <param name="msiDB"></param>
		/// <param name="installed"></param>
		private static void ReadMSIDB(MSIPackage package, Database msiDB, bool installed = false)
		{
			// Only these six Property rows are read; a row whose name matches no public property
			// of the package, base class ones included, is ignored.
			var properties = msiDB.ReadView("select * from Property where Property='ProductCode' or Property='UpgradeCode' or Property='ProductLanguage' or Property='ProductName' or Property='REBOOT' or Property='ProductVersion'");
			foreach (var record in properties)
			{
				var propertyName = record["Property"].ToString();
				var value = record["Value"];
				foreach (PropertyInfo property in package.GetType().GetProperties())
				{
					if (property.Name.ToLower() == propertyName.ToLower())
					{
						// The name match ignores case, and the raw value is converted to the
						// property's type: Guid, int, Version and bool are parsed, so a malformed
						// value throws; any other type gets the raw value.
						if (property.PropertyType == typeof(Guid))
							property.SetValue(package, new Guid(value.ToString()), null);
						else if (property.PropertyType == typeof(int))
							property.SetValue(package, int.Parse(value.ToString()), null);
						else if (property.PropertyType == typeof(Version))
							property.SetValue(package, new Version(value.ToString()), null);
						else if (property.PropertyType == typeof(bool))
							property.SetValue(package, bool.Parse(value.ToString()), null);
						else
							property.SetValue(package, value, null);
						// ProductName is then translated under the key ProductName and
						// ProductDescription under ProductNameDescription, both falling back to
						// the raw MSI value.
						if (property.Name.ToLower() == "productname")
						{
							package.ProductName = Translate(property.Name, value as string);
							package.ProductDescription = Translate(property.Name + "Description", value as string);
						}
						break;
					}
				}
			}

			// Feature rows become KDFeature objects keyed by name, with title and description
			// translated using the feature name as key; every feature starts selected, and
			// ToDictionary throws on a duplicate name.
			var features = msiDB.ReadView("select * from Feature").Select(record =>
			{
				var featureName = record["Feature"].ToString();
				return new KDFeature
				{
					FeatureName = featureName,
					ParentFeatureName = record["Feature_Parent"].ToString(),
					FeatureTitle = Translate(featureName, record["Title"].ToString()),
					Description = Translate(featureName + "Description", record["Description"].ToString()),
					Attributes = int.Parse(record["Attributes"].ToString()),
					Display = int.Parse(record["Display"].ToString()),
					Level = int.Parse(record["Level"].ToString()),
					Selected = true
				};
			});
			package.AllFeatures = features.ToDictionary(f => f.FeatureName);
			// Each feature's ChildrenFeatures is rebuilt by scanning all features for those naming
			// it as parent; e.g. with A, B (parent A) and C (parent A), A gets [B, C] while B and
			// C get empty lists.
			foreach (var feature in package.AllFeatures)
			{
				var parentName = feature.Value.FeatureName;
				feature.Value.ChildrenFeatures = package.AllFeatures
					.Where(f => f.Value.ParentFeatureName == parentName)
					.Select(f => f.Value)
					.ToList();
			}

			// Any exception while reading ISRequiredFeature or linking its rows, such as a missing
			// table or a name not in AllFeatures, is swallowed; links added before it stay and the
			// rest are skipped.
			try
			{
				var requirements = msiDB.ReadView("select * from ISRequiredFeature")
					.Select(record => new { Requiring = record["RequiringFeature"].ToString(), Required = record["RequiredFeature"].ToString() })
					.ToList();
				foreach (var requirement in requirements)
				{
					package.AllFeatures[requirement.Requiring].DependencyFeatures.Add(package.AllFeatures[requirement.Required]);
				}
			}
			catch
			{
			}

			// If any part of this fails, the assignment never happens and SetupTypes keeps its
			// previous list, which on a first load is the empty one from the constructor.
			try
			{
				package.SetupTypes = msiDB.ReadView("select * from ISSetupType").Select(record =>
				{
					var setupTypeName = record["ISSetupType"].ToString();
					// On a reload through TranslateTo, the old setup type of the same name
					// supplies its check action, whose name is updated to the new translated
					// display name; on a first load the list is empty and nothing matches.
					var existing = package.SetupTypes.SingleOrDefault(t => t.ISSetupType.Equals(setupTypeName));
					if (existing != null)
					{
						existing.CheckAction.Name = Translate("ISType_" + setupTypeName, record["Display_Name"].ToString());
					}
					var setupType = new SetupType();
					setupType.ISSetupType = setupTypeName;
					setupType.Display = Convert.ToInt32(record["Display"]);
					setupType.Display_Name = Translate("ISType_" + setupTypeName, record["Display_Name"].ToString());
					setupType.Description = Translate("ISType_" + setupTypeName + "Description", record["Description"].ToString());
					// Features come from this type's ISSetupTypeFeatures rows resolved through
					// AllFeatures, so they are the same KDFeature objects held in the feature
					// tree; a name missing from AllFeatures throws and drops the whole setup type
					// list.
					setupType.Features = msiDB.ReadView("select * from ISSetupTypeFeatures")
						.Where(r => r["ISSetupType_"].ToString() == setupTypeName)
						.Select(r => package.AllFeatures[r["Feature_"].ToString()])
						.ToList();
					// A new SetupType replaces the old one, so IsReadOnly and Selected from an
					// earlier load are not carried over; Selected starts true and the list is
					// ordered by Display.
					setupType.CheckAction = existing == null ? null : existing.CheckAction;
					setupType.Selected = true;
					return setupType;
				}).OrderBy(t => t.Display).ToList();
			}
			catch
			{
			}

			// ProductCode is a Guid whose default string has no braces, so they are added for the
			// Installer calls; this runs even when reading setup types failed, and records the
			// current state of the product and of each feature.
			var productCode = "{" + package.ProductCode.ToString() + "}";
			package.State = Installer.ProductState(productCode);
			// Features with no FeatureComponents rows get no entry and keep their Components
			// unchanged.
			var components = GetComponents(msiDB);
			foreach (var feature in package.AllFeatures)
			{
				var featureName = feature.Value.FeatureName;
				feature.Value.State = Installer.FeatureState(productCode, featureName);
				if (components.ContainsKey(featureName))
					feature.Value.Components = components[featureName];
			}
		}

		/// <summary>
		/// 获取每个Feature的组件
		/// </summary>
		/// <param name="msiDB"></param>
		/// <returns></returns>
		private static Dictionary<string, MSIComponentCollection> GetComponents(Database msiDB)
		{
			var result = new Dictionary<string, MSIComponentCollection>();
			// Sums FileSize per component from the File table; e.g. a component with files of 100
			// and 250 bytes maps to 350.
			var filesLength = msiDB.ReadView("select * from File")
				.Select(record => new MSIFile
				{
					FileName = record["File"].ToString(),
					FileSize = long.Parse(record["FileSize"].ToString()),
					ComponentName = record["Component_"].ToString()
				})
				.GroupBy(file => file.ComponentName, (name, items) => new Tuple<string, long>(name, items.Sum(f => f.FileSize)))
				.ToDictionary(item => item.Item1, item => item.Item2);
			// Maps each directory name to an MSIDirectory node linked to its parent, used to find
			// each component's top directory.
			var dirs = BuildDirectoryTree(msiDB.ReadView("select * from Directory")
				.Select(record => new Tuple<string, string>(record["Directory"].ToString(), record["Directory_Parent"].ToString())));
			// Components are keyed by name; a Directory_ not in the tree throws
			// KeyNotFoundException, and a component with no File rows gets size 0.
			var components = new MSIComponentCollection(msiDB.ReadView("select * from Component ")
				.Select(record => new MSIComponent
				{
					ComponentId = record["ComponentId"].ToString(),
					ComponentName = record["Component"].ToString(),
					TopDirectory = dirs[record["Directory_"].ToString()].GetTopDirectory(),
					FileSize = TryGetComponentSize(record["Component"].ToString(), filesLength)
				}))
				.ToDictionary(c => c.ComponentName);
			// Rows are grouped by feature, and each group becomes a collection of the shared
			// MSIComponent objects, so a component used by two features appears in both; a
			// component name absent from the Component table throws.
			var featureComponents = msiDB.ReadView("select * from FeatureComponents")
				.Select(record => new Tuple<string, string>(record["Feature_"].ToString(), record["Component_"].ToString()))
				.GroupBy(tkey => tkey.Item1);
			foreach (var group in featureComponents)
			{
				result.Add(group.Key, new MSIComponentCollection(group.Select(item => components[item.Item2])));
			}
			return result;
		}

		/// <summary>
		/// 翻译，找不到时返回默认值
		/// </summary>
		/// <param name="key"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		private static string Translate(string key, string defaultValue)
		{
			// The table is built on the first call and kept in the static field for every later
			// call and every package.
			if (dict == null)
				dict = GetTranslateTable();
			// Returns the entry's string form when the key exists, otherwise the text read from
			// the MSI; e.g. key ISType_Tools uses the table entry, while a setup type not listed
			// returns the MSI text unchanged.
			if (dict.ContainsKey(key))
				return dict[key].ToString();
			else
				return defaultValue;
		}

		/// <summary>
		/// 多语言翻译表
		/// </summary>
		/// <returns></returns>
		private static IDictionary<string, MutiLuanguageText> GetTranslateTable()
		{
			// Keys are the names Translate is called with: feature names, setup type names
			// prefixed with ISType_, and ProductName, each paired with a Description-suffixed key;
			// each value is built from one string with a braced section per locale ID.
			IDictionary<string, MutiLuanguageText> table = new Dictionary<string, MutiLuanguageText>();
			table.Add("ProductName", new MutiLuanguageText("{2052:全部}{1028:全部}{1033:All}"));
			table.Add("ProductNameDescription", new MutiLuanguageText("{2052:Kingdee云星空是基于WEB2.0与云技术的一个开放式、社会化的新时代企业管理服务平台。整个产品采用SOA架构，完全基于BOS平台组建而成，业务架构上贯穿流程驱动与角色驱动思想，结合中国管理模式与中国管理实践积累，精细化支持企业财务管理、供应链管理、生产管理、供应链协同管理等核心应用。\r\n}{1028:構建在雲上的全程電子商務服務平臺：\r\n1、基於互聯網應用的多層雲平臺；\r\n2、基於全程電子商務下的企業內外部協同管理；\r\n3、基於流程驅動的企業業務管理。}{1033:KingdeeCloud Galaxy is a new ERP software in the era of Internet, and a new-era enterprise management service platform based on WEB2.0 and Cloud technologies. Adopting SOA architecture, establishing completely based on BOS platform, applying process-driven and role-driven thinkings through the business structure, and combining with Chinese management model and Chinese management practices accumulation, this product can fine support the following core applications, including enterprise financial management, supply chain management, production management, and SCM collaboration management.}"));
			table.Add("DevelopmentTools", new MutiLuanguageText("{2052:客户化开发工具包}{1028:客戶化開發工具包}{1033:Customization  Tools}"));
			table.Add("DevelopmentToolsDescription", new MutiLuanguageText("{2052:包括BOS设计器和Report设计器。用于客户二次开发，帮助客户快速定制业务单据、流程、报表和业务逻辑并发布的，开放的集成应用平台。通过基础资料、业务单据、业务流程、权限、报表等一体化的设计，帮助搭建新系统，快速满足企业个性化、行业化的应用需求。}{1028:開發工具}{1033:Development Tools Description}"));
			table.Add("KDPackageTool", new MutiLuanguageText("{2052:工具包}{1028:工具包}{1033:Toolkit}"));
			table.Add("KDPackageToolDescription", new MutiLuanguageText("{2052:包括站点配置工具，环境检测工具，数据引入工具等。帮助客户实施升级，上线和后续运维中使用的工具集。}{1028:包括站點配置工具，環境檢測工具，數據引入工具等。幫助客戶實施升級，上線和後續運維中使用的工具集}{1033:Include Site configure tool,data import tool and evenntrment check tool...}"));
			table.Add("Business_WebSite", new MutiLuanguageText("{2052:应用服务器}{1028:應用服務器}{1033:Application Server}"));
			table.Add("Business_WebSiteDescription", new MutiLuanguageText("{2052:安装应用服务器，可以畅游于新产品管理中心下的所有业务数据中心。}{1028:安裝應用服務器，可以暢遊於新產品管理中心下的所有業務數據中心。}{1033:After installing the application server, you can enjoy all the business data centers in management center of the new product}"));
			table.Add("Management_WebSite", new MutiLuanguageText("{2052:管理中心}{1028:管理中心}{1033:Management Site(s)}"));
			table.Add("Management_WebSiteDescription", new MutiLuanguageText("{2052:安装管理中心，可以对新产品所有业务数据中心进行管理。}{1028:系統管理員和子管理員進行業務數據中心創建和維護的站點。}{1033:After installing the management center, you can manage all the business data centers of the new product}"));
			table.Add("ISType_DevelopTools", new MutiLuanguageText("{2052:客户化开发工具}{1028:客戶化開發工具}{1033:Development Tools}"));
			table.Add("ISType_DevelopToolsDescription", new MutiLuanguageText("{2052:包括BOS集成开发平台、财务报表平台、套打设计平台、流程设计器等。用于客户二次开发，帮助客户快速定制业务单据、流程、报表和业务逻辑并发布使用，是一个开放的集成应用平台。通过基础资料、业务单据、业务流程、权限、报表等一体化的设计，帮助搭建新系统，快速满足企业个性化、行业化的应用需求。}{1028:開發工具}{1033:Development Tools Description}"));
			table.Add("ISType_ManagementSite", new MutiLuanguageText("{2052:管理中心}{1028:管理中心}{1033:Management Site(s)}"));
			table.Add("ISType_ManagementSiteDescription", new MutiLuanguageText("{2052:安装管理中心，可以对新产品所有业务数据中心进行管理。}{1028:安装管理中心，可以对新产品所有业务数据中心进行管理。}{1033:Management Site(s)}"));
			table.Add("ISType_Tools", new MutiLuanguageText("{2052:工具包}{1028:工具包}{1033:Toolkit}"));
			table.Add("ISType_ToolsDescription", new MutiLuanguageText("{2052:包括站点配置工具，环境检测工具，数据引入工具等。帮助客户实施升级，上线和后续运维中使用的工具集。}{1028:包括站點配置工具，環境檢測工具，數據引入工具等。幫助客戶實施升級，上線和後續運維中使用的工具集}{1033:Including site configuration tool, environment detector and data import tool, and toolkits helping customers to implement upgrades, software go-live and subsequent operation maintenance}"));
			table.Add("ISType_AppSite", new MutiLuanguageText("{2052:应用服务器}{1028:應用服務器}{1033:Application Site}"));
			table.Add("ISType_AppSiteDescription", new MutiLuanguageText("{2052:应用服务器是执行核心业务逻辑的服务器，负责为Web服务器及外围系统提供服务接口。}{1028:應用服務器是執行核心業務邏輯的服務器，負責為Web服務器及外圍系統提供服務接口。}{1033:Application Site(s)}"));
			return table;
		}

		/// <summary>
		/// 获取组件大小，找不到时为0
		/// </summary>
		/// <param name="component"></param>
		/// <param name="files"></param>
		/// <returns></returns>
		private static long TryGetComponentSize(string component, Dictionary<string, long> files)
		{
			long size = 0L;
			// TryGetValue leaves size at 0 when the component has no File rows, so such components
			// count as empty.
			files.TryGetValue(component, out size);
			return size;
		}

		/// <summary>
		/// 构建目录树
		/// </summary>
		/// <param name="dirs"></param>
		/// <returns></returns>
		private static Dictionary<string, MSIDirectory> BuildDirectoryTree(IEnumerable<Tuple<string, string>> dirs)
		{
			// Nodes are all created before any are linked, so a parent row may come after its
			// child; an empty Directory_Parent marks a root, and a parent name with no row throws.
			var tree = dirs.Select(dir => new MSIDirectory { DirectoryName = dir.Item1 })
				.ToDictionary(dir => dir.DirectoryName);
			foreach (var dir in dirs)
			{
				if (!string.IsNullOrEmpty(dir.Item2))
					tree[dir.Item1].ParentDirectory = tree[dir.Item2];
			}
			return tree;
		}

		/// <summary>
		/// 从MSI文件加载
		/// </summary>
		/// <param name="msiPath"></param>
		/// <param name="localedid"></param>
		/// <returns></returns>
		private static MSIPackage LoadFromFile(string msiPath, int? localedid)
		{
			var package = new MSIPackage();
			// Fills a fresh package; the three-argument overload throws before anything is read if
			// the file or the transform is missing.
			LoadFromFile(msiPath, localedid, package);
			return package;
		}

		/// <summary>
		/// 安装包状态
		/// </summary>
		public InstallState State { get; private set; }

        /// <summary>
        /// True only when a selected setup type has this name, compared ignoring case under the
        /// current culture; matching but unselected types are skipped.
        /// </summary>
        public bool IsHasSetupType(string setupType)
        {
            foreach (SetupType type in this.SetupTypes)
            {
                if (type.Selected && type.ISSetupType.Equals(setupType, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

		/// <summary>
		/// 文件路径
		/// </summary>
		public string MSIPath { get; private set; }

		/// <summary>
		/// MSI产品代码
		/// </summary>
		public Guid ProductCode { get; private set; }

		/// <summary>
		/// 产品版本
		/// </summary>
		public Version ProductVersion { get; private set; }

		/// <summary>
		/// UpgradeCode
		/// </summary>
		public Guid UpgradeCode { get; private set; }

		/// <summary>
		/// 重启要求
		/// </summary>
		public string REBOOT { get; private set; }

		/// <summary>
		/// 当前MSI文件是否选择
		/// </summary>
		public bool Selected { get; set; }

		/// <summary>
		/// 支持的操系系统
		/// </summary>
		public List<WindowsOS> SupportedOSes { get; private set; }

		/// <summary>
		/// 支持的LCID（语言） 0：表示语言中立
		/// </summary>
		public List<int> SupportedLCIDs { get; private set; }

		/// <summary>
		/// 支持的CPU
		/// </summary>
		public List<FrameworkProcessor> SupportedCPUs { get; private set; }

		/// <summary>
		/// 安装包内所有的Features
		/// </summary>
		public Dictionary<string, KDFeature> AllFeatures { get; private set; }

		/// <summary>
		/// 安装界面语言（LCID）
		/// </summary>
		public Int32? INSTALLUILANGUAGE { get; set; }
        /// <summary>
        /// 语言文件
        ///  </summary>
        public string transFile { get; set; }
        /// <summary>
        /// 获取用户选择的Features
        /// </summary>
        /// <returns></returns>
        public List<string> GetSelectFeatures()
		{
			// Returns the names of features whose Selected is true, in the dictionary's
			// enumeration order.
			return AllFeatures.Where(f => f.Value.Selected).Select(f => f.Value.FeatureName).ToList();
		}

        /// <summary>
        /// 判断是否安装
        /// </summary>
        /// <param name="installState"></param>
        /// <returns></returns>
        public static bool DetermineIsInstalled(InstallState installState)
        {
            // Only Absent and Default return true; InvalidArgument, Unknown, Advertised and every
            // state not listed return false. LoadFrom uses this to prefer the registered product
            // over the file, and BeInstalled applies it to State.
            var result = false;
            switch (installState)
            {
                case InstallState.InvalidArgument:
                    result = false;
                    break;
                case InstallState.Unknown:
                    result = false;
                    break;
                case InstallState.Advertised:
                    result = false;
                    break;
                case InstallState.Absent:
                    result = true;
                    break;
                case InstallState.Default:
                    result = true;
                    break;
                default:
                    break;
            }
            return result;
        }
        public override bool BeInstalled
        {
            // Computed from State on each read, so SetBeInstalled on the base class does not
            // change what this returns; SetMisBeInstalled refreshes State instead.
            get { return DetermineIsInstalled(State); }
        }

		/// <summary>
		/// 更新MIS安装状态
		/// </summary>
		/// <param name="pcode"></param>
        public void SetMisBeInstalled(string pcode)
        {
            // Refreshes the product state and every feature's state from Windows Installer; pcode
            // is passed unchanged, so it must be in the braced form ReadMSIDB builds.
            State = Installer.ProductState(pcode);
            foreach (var f in AllFeatures)
            {
                var featureName = f.Value.FeatureName;
                f.Value.State = Installer.FeatureState(pcode, featureName);
            }
        }

        public override IEnumerable<KDFeature> GetAllFeatures()
        {
            // Iterates lazily, so it reflects AllFeatures when the result is enumerated, not when
            // GetAllFeatures is called.
            foreach (var item in this.AllFeatures)
            {
                yield return item.Value;
            }
        }
	}
}
