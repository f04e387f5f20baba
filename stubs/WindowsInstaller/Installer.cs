// Stand-in for the Windows Installer engine (msi.dll and its managed API), which needs a Windows host.
// Installed products are recorded in the registry under a key of the stand-in's own, so a later run
// sees them: product code, package, install directory, transforms, source list and the features
// installed Local. No file of a package is copied; reboots are never needed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace Microsoft.WindowsInstaller
{
    public static class Installer
    {
        internal const string ProductsKey = @"SOFTWARE\WindowsInstallerStandIn\Products";

        private static readonly Regex property = new Regex("(\\w+)\\s*=\\s*(\"[^\"]*\"|[^\\s\"]*)");
        private static readonly object sync = new object();
        private static ExternalUIRecordHandler uiHandler;
        private static InstallLogModes uiFilter;
        private static object uiContext;
        private static string logFile;

        public static bool RebootInitiated
        {
            // Always false in this stub, unlike the Windows Installer engine, which reports true
            // once an operation has started a reboot.
            get { return false; }
        }

        public static bool RebootRequired
        {
            // Always false here, while the engine reports true after an operation that needs a
            // reboot to finish.
            get { return false; }
        }

        internal static InstallUILevel UILevel { get; private set; }

        public static void SetInternalUI(InstallUILevel uiLevel)
        {
            UILevel = uiLevel;
        }

        public static void SetExternalUI(ExternalUIRecordHandler handler, InstallLogModes messageFilter, object context)
        {
            lock (sync)
            {
                uiHandler = handler;
                uiFilter = messageFilter;
                uiContext = context;
            }
        }

        /// <summary>
        /// Appends a line per operation to the file; no file turns the log off.
        /// </summary>
        public static void EnableLog(InstallLogModes logModes, string logFile)
        {
            // The logModes argument is ignored in this stub, which writes one line per operation
            // whatever modes are given; the engine logs only the kinds of message the modes
            // select.
            Installer.logFile = string.IsNullOrEmpty(logFile) ? null : logFile;
        }

        /// <summary>
        /// Records the product with the ADDLOCAL features installed Local, in INSTALLDIR, with the
        /// TRANSFORMS (next to the package) applied.
        /// </summary>
        public static void InstallProduct(string packagePath, string commandLine, out uint errorCode)
        {
            Dictionary<string, string> properties = ParseCommandLine(commandLine);
            string transforms = Get(properties, "TRANSFORMS");
            string productCode, productName;
            using (Database database = OpenPackageDatabase(packagePath, transforms))
            {
                productCode = database.ReadProperty("ProductCode");
                productName = database.ReadProperty("ProductName");
            }
            string[] features = List(properties, "ADDLOCAL");
            string packageFile = Path.GetFullPath(packagePath);
            string source = Path.GetDirectoryName(packageFile);
            Run("InstallProduct " + packagePath + " " + commandLine, features.Select(f => Tuple.Create("AddLocal", f)));
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ProductsKey + "\\" + Normalize(productCode)))
            {
                key.SetValue("PackagePath", packageFile);
                key.SetValue("InstallSource", source);
                key.SetValue("ProductName", productName ?? "");
                key.SetValue("InstallDirectory", Get(properties, "INSTALLDIR") ?? "");
                key.SetValue("Transforms", transforms ?? "");
                key.SetValue("Context", InstallContext.Machine.ToString());
                key.SetValue("Sources", new[] { source }, RegistryValueKind.MultiString);
                key.SetValue("Features", features, RegistryValueKind.MultiString);
            }
            errorCode = 0;
        }

        /// <summary>
        /// Absent removes the product; any other state adds the ADDLOCAL and removes the REMOVE
        /// features of the command line.
        /// </summary>
        public static void ConfigureProduct(string productCode, int installLevel, InstallState installState, string commandLine)
        {
            // installLevel is not used in this stub, while the engine applies it to choose how
            // much of the product to install.
            using (RegistryKey key = OpenProduct(productCode, true))
            {
                string[] installed = (string[])key.GetValue("Features");
                if (installState == InstallState.Absent)
                {
                    Run("ConfigureProduct " + productCode + " Absent", installed.Select(f => Tuple.Create("Remove", f)));
                    key.Close();
                    Registry.LocalMachine.DeleteSubKeyTree(ProductsKey + "\\" + Normalize(productCode));
                    return;
                }
                Dictionary<string, string> properties = ParseCommandLine(commandLine);
                string[] add = List(properties, "ADDLOCAL");
                string[] remove = List(properties, "REMOVE");
                Run("ConfigureProduct " + productCode + " " + commandLine,
                    add.Select(f => Tuple.Create("AddLocal", f)).Concat(remove.Select(f => Tuple.Create("Remove", f))));
                key.SetValue("Features", installed.Union(add).Except(remove).ToArray(), RegistryValueKind.MultiString);
            }
        }

        public static void ReinstallProduct(string productCode, ReinstallModes reinstallModes)
        {
            using (RegistryKey key = OpenProduct(productCode, false))
            {
                Run("ReinstallProduct " + productCode + " " + reinstallModes, ((string[])key.GetValue("Features")).Select(f => Tuple.Create("Reinstall", f)));
            }
        }

        public static InstallState ProductState(string productCode)
        {
            using (RegistryKey key = FindProduct(productCode, false))
            {
                return key == null ? InstallState.Unknown : InstallState.Default;
            }
        }

        public static InstallState FeatureState(string productCode, string feature)
        {
            using (RegistryKey key = FindProduct(productCode, false))
            {
                if (key == null)
                    return InstallState.Unknown;
                return ((string[])key.GetValue("Features")).Contains(feature) ? InstallState.Local : InstallState.Absent;
            }
        }

        public static string ProductInfo(string productCode, InstallProperty property)
        {
            using (RegistryKey key = OpenProduct(productCode, false))
            {
                switch (property)
                {
                    case InstallProperty.PackageName:
                        return Path.GetFileName((string)key.GetValue("PackagePath"));
                    case InstallProperty.ProductName:
                        return (string)key.GetValue("ProductName");
                    // Any property other than the two above returns the recorded source folder in
                    // this stub, whereas the engine returns the value of the property asked for.
                    default:
                        return (string)key.GetValue("InstallSource");
                }
            }
        }

        /// <summary>
        /// A session on the recorded package of an installed product.
        /// </summary>
        public static Session OpenProduct(string productCode)
        {
            using (RegistryKey key = OpenProduct(productCode, false))
            {
                Database database = OpenPackageDatabase((string)key.GetValue("PackagePath"), (string)key.GetValue("Transforms"));
                return new Session(database, (string)key.GetValue("InstallDirectory"));
            }
        }

        public static Database OpenDatabase(string databasePath, DatabaseOpenMode openMode)
        {
            return new Database(databasePath, openMode);
        }

        public static Session OpenPackage(Database database, bool ignoreMachineState)
        {
            // ignoreMachineState has no effect here and the session gets no install directory,
            // whereas the engine uses the flag to decide whether the session takes account of what
            // is installed on the machine.
            return new Session(database, null);
        }

        /// <summary>
        /// The record of an installed product; an unknown product throws error 1605.
        /// </summary>
        internal static RegistryKey OpenProduct(string productCode, bool writable)
        {
            RegistryKey key = FindProduct(productCode, writable);
            if (key == null)
                throw new InstallerException(1605, "This action is only valid for products that are currently installed: " + productCode);
            return key;
        }

        private static RegistryKey FindProduct(string productCode, bool writable)
        {
            return Registry.LocalMachine.OpenSubKey(ProductsKey + "\\" + Normalize(productCode), writable);
        }

        private static string Normalize(string productCode)
        {
            return new Guid(productCode).ToString("B").ToUpperInvariant();
        }

        private static Database OpenPackageDatabase(string packagePath, string transforms)
        {
            var database = new Database(packagePath, DatabaseOpenMode.ReadOnly);
            foreach (string transform in (transforms ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                database.ApplyTransform(Path.Combine(Path.GetDirectoryName(packagePath), transform));
            }
            return database;
        }

        /// <summary>
        /// Reports like the engine: a master reset giving the total ticks, then per feature an
        /// ActionStart record and a progress report of one tick. A Cancel answer aborts.
        /// </summary>
        private static void Run(string operation, IEnumerable<Tuple<string, string>> actions)
        {
            if (logFile != null)
                File.AppendAllText(logFile, string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}{2}", DateTime.Now, operation, Environment.NewLine));
            var list = actions.ToList();
            Report(InstallMessage.Progress, Record.Message(null, 0, list.Count, 0, 0));
            foreach (Tuple<string, string> action in list)
            {
                Report(InstallMessage.ActionStart, Record.Message("Action [1]: [2]", action.Item1, action.Item2));
                Report(InstallMessage.Progress, Record.Message(null, 2, 1, 0, 0));
            }
        }

        private static void Report(InstallMessage message, Record record)
        {
            ExternalUIRecordHandler handler;
            object context;
            lock (sync)
            {
                if ((uiFilter & (InstallLogModes)(1 << ((int)message >> 24))) == 0)
                    return;
                handler = uiHandler;
                context = uiContext;
            }
            if (handler != null && handler(context, (int)message, record) == MessageResult.Cancel)
                throw new InstallCanceledException();
        }

        private static Dictionary<string, string> ParseCommandLine(string commandLine)
        {
            return property.Matches(commandLine ?? "").Cast<Match>()
                .GroupBy(m => m.Groups[1].Value.ToUpperInvariant())
                .ToDictionary(g => g.Key, g => g.Last().Groups[2].Value.Trim('"'));
        }

        private static string Get(Dictionary<string, string> properties, string name)
        {
            string value;
            return properties.TryGetValue(name, out value) ? value : null;
        }

        private static string[] List(Dictionary<string, string> properties, string name)
        {
            return (Get(properties, name) ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
