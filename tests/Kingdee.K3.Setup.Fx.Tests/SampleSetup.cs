/*
 * Builds the sample the product tests load: a Product.msi and three transforms written as XML
 * tables, an Ext.xml extension manifest and its files, all in a uniquely named folder under the
 * application base directory. The SetupConfig refers to these files by paths relative to that base
 * directory, with Seq 2 for the extension package and Seq 1 for the MSI package. Sessions.New
 * points the process-wide temp variable at a shared test folder before it creates each session.
 * Dispose uninstalls the product if a test installed it, then deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Microsoft.WindowsInstaller;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Kingdee.K3.Setup.Fx.Tests
{
    internal static class Sessions
    {
        /// <summary>
        /// A session whose logs go to a temp folder of the tests.
        /// </summary>
        public static SetupSession New(params string[] args)
        {
            string temp = Path.Combine(Path.GetTempPath(), "KDSetupTests");
            Directory.CreateDirectory(temp);
            // The temp variable applies to the whole process, so every session created after this
            // logs to KDSetupTests until the variable is changed again.
            Environment.SetEnvironmentVariable("temp", temp);
            // The args are wrapped read-only for ApplicationArgs.Parse; for example, New("/q")
            // gives a quiet session.
            return SetupSession.CreateNew(null, ApplicationArgs.Parse(new ReadOnlyCollection<string>(args)));
        }
    }

    /// <summary>
    /// The prerequisite check that the sample manifest names for the server setup type.
    /// </summary>
    public class ServerCheck : CheckActionNull
    {
    }

    /// <summary>
    /// A sample setup beside the test assembly, as a setup's media sits beside the setup program:
    /// an MSI package in the stand-in's XML form with its transforms, and an extension package.
    /// Its product code is new for each instance; a product recorded as installed is removed.
    /// </summary>
    internal sealed class SampleSetup : IDisposable
    {
        /// <summary>
        /// A new name for each instance keeps the folders and relative config paths of different
        /// tests from colliding.
        /// </summary>
        public readonly string Name = "sample" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// Goes into the Property table in braced upper-case form and into the config in the
        /// default hyphenated form.
        /// </summary>
        public readonly Guid ProductCode = Guid.NewGuid();

        public SampleSetup()
        {
            // Creating Ext/Links also creates Folder and Ext.
            Directory.CreateDirectory(Path.Combine(Folder, "Ext", "Links"));
            File.WriteAllText(Path.Combine(Folder, "Ext", "report.rpt"), "report");
            // Seven characters, the FileSize the tests expect for the linked component.
            File.WriteAllText(Path.Combine(Folder, "Ext", "Links", "budget.kdpkg"), "package");
            // Common is required by both Server and Client, each setup type maps to its features,
            // each component sits in a directory, and the File rows give the sizes: Core 1000 and
            // 500, Pages 300, Shortcut 10, Lib 200.
            Write("Product.msi", "<Table Name='Property'>" +
                Row("Property", "ProductCode", "Value", ProductCode.ToString("B").ToUpperInvariant()) +
                Row("Property", "ProductName", "Value", "Test Suite") + Row("Property", "ProductVersion", "Value", "2.1.3") +
                "</Table>" + Features("Server", "Web", "Common", "Client") +
                Table("ISRequiredFeature", "RequiringFeature", "RequiredFeature", "Server", "Common", "Client", "Common") +
                Table("ISSetupTypeFeatures", "ISSetupType_", "Feature_", "ServerType", "Server", "ServerType", "Web", "ServerType", "Common", "ClientType", "Client", "ClientType", "Common") +
                Table("Directory", "Directory", "Directory_Parent", "TARGETDIR", "", "INSTALLDIR", "TARGETDIR", "WEB", "INSTALLDIR", "MENU", "TARGETDIR") +
                Table("Component", "Component", "Directory_", "Core", "INSTALLDIR", "Pages", "WEB", "Shortcut", "MENU", "Lib", "INSTALLDIR") +
                Table("FeatureComponents", "Feature_", "Component_", "Server", "Core", "Web", "Pages", "Client", "Shortcut", "Common", "Lib") +
                "<Table Name='File'>" + string.Concat(new[] { "Core:1000", "Core:500", "Pages:300", "Shortcut:10", "Lib:200" }.Select((f, i) =>
                    string.Format("<Row File='f{0}' Component_='{1}' FileSize='{2}'/>", i, f.Split(':')[0], f.Split(':')[1]))) + "</Table>");
            // Each transform repeats the Feature and ISSetupType tables with the titles for one
            // culture.
            Write("1033.mst", Features("Server", "Web", "Common", "Client"));
            Write("2052.mst", Features("服务器", "网站", "公共", "客户端"));
            Write("1028.mst", Features("伺服器", "網站", "共用", "用戶端"));
            // Reports is selected and finds its file through a wildcard, while Packs is unselected
            // and gets its components through a DynamicLink to Ext/Links.
            File.WriteAllText(Path.Combine(Folder, "Ext.xml"), "<KDPackage><SetupTypes><SetupType><IsExtended>true</IsExtended>" +
                "<ISSetupType>Ext</ISSetupType><Display_Name>{2052:扩展}{1033:Extensions}</Display_Name><Features>" +
                "<KDFeature IsExtended='true' FeatureName='Reports' FeatureTitle='{2052:报表}{1033:Reports}' Selected='true'><Components><MSIComponent>" +
                "<ComponentName>" + Name + "/Ext/report.*</ComponentName><FileSize>6</FileSize><TopDirectory><DirectoryName>Reports</DirectoryName></TopDirectory>" +
                "</MSIComponent></Components></KDFeature><KDFeature IsExtended='true' FeatureName='Packs' FeatureTitle='Packs'><Links>" +
                "<DynamicLink TopDirectory='Packs'>" + Name + "/Ext/Links</DynamicLink></Links></KDFeature>" +
                "</Features></SetupType></SetupTypes><ProductCode>" + Guid.NewGuid() + "</ProductCode></KDPackage>");

            Config = new SetupConfig { ProductName = "Test Suite" };
            Config.MSIPackages.Add(new KDPackageConfig { File = Name + "/Ext.xml", Seq = 2 });
            // Only ServerType is configured: it names ServerCheck by its assembly-qualified type
            // name and sets MustBeInstalled, and the tests expect this type to be read-only.
            Config.MSIPackages.Add(new MSIPackageConfig
            {
                File = Name + "/Product.msi",
                ProductCode = ProductCode.ToString(),
                Seq = 1,
                SetupTypes = new List<SetupTypeConfig>
                {
                    new SetupTypeConfig { SetupTypeName = "ServerType", CheckActionType = typeof(ServerCheck).AssemblyQualifiedName, MustBeInstalled = true }
                }
            });
        }

        public string Folder
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Name); }
        }

        public string Code
        {
            get { return ProductCode.ToString("B"); }
        }

        public SetupConfig Config { get; private set; }

        public void Dispose()
        {
            // The product is removed only when its state reads as installed, and this happens
            // before the folder holding its package is deleted.
            if (Installer.ProductState(Code) == InstallState.Default)
                Installer.ConfigureProduct(Code, 0, InstallState.Absent, "");
            Directory.Delete(Folder, true);
        }

        private void Write(string file, string tables)
        {
            File.WriteAllText(Path.Combine(Folder, file), "<Database>" + tables + "</Database>");
        }

        private static string Features(string server, string web, string common, string client)
        {
            // The ServerType and ClientType display names reuse the server and client titles, so
            // they change with each transform.
            return "<Table Name='Feature'>" + Feature("Server", "", server, 2) + Feature("Web", "Server", web, 4) + Feature("Common", "", common, 0) +
                Feature("Client", "", client, 6) + "</Table><Table Name='ISSetupType'>" +
                "<Row ISSetupType='ServerType' Display='2' Display_Name='" + server + "'/><Row ISSetupType='ClientType' Display='1' Display_Name='" + client + "'/></Table>";
        }

        private static string Feature(string name, string parent, string title, int display)
        {
            return string.Format("<Row Feature='{0}' Feature_Parent='{1}' Title='{2}' Display='{3}' Level='1' Attributes='0'/>", name, parent, title, display);
        }

        private static string Row(string column1, string value1, string column2, string value2)
        {
            return string.Format("<Row {0}='{1}' {2}='{3}'/>", column1, value1, column2, value2);
        }

        private static string Table(string name, string column1, string column2, params string[] values)
        {
            // Values are read as column1/column2 pairs, so four values give two rows, and the
            // integer division drops an odd value at the end.
            return "<Table Name='" + name + "'>" + string.Concat(Enumerable.Range(0, values.Length / 2).Select(i => Row(column1, values[2 * i], column2, values[2 * i + 1]))) + "</Table>";
        }
    }
}
