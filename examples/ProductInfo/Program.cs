// Example: a setup program's part for the library, without its WPF window and runtime. It loads the
// sample setup beside it (manifest.xml, SampleSuite.msi with its transforms, Extensions.xml) and
// prints what the wizard would show. /i installs the selected packages, /u removes them.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Kingdee.K3.Setup.Fx;
using Microsoft.Win32;
using Microsoft.WindowsInstaller;

namespace ProductInfo
{
    internal static class Program
    {
        /// <summary>
        /// Arguments that match none of these after lower-casing are taken as the install
        /// directory, so "/I" is never mistaken for a path.
        /// </summary>
        private static readonly string[] Switches = { "/i", "/u", "/g" };

        /// <summary>
        /// Parses the arguments, creates the session and loads manifest.xml from the program's own
        /// directory before building the product. Any install or removal runs before the report, so
        /// the printed state is the state after that action.
        /// </summary>
        private static void Main(string[] args)
        {
            ApplicationArgs arguments = ApplicationArgs.Parse(new ReadOnlyCollection<string>(args));
            SetupSession session = SetupSession.CreateNew(null, arguments);
            SetupConfig config = SetupConfig.LoadFromXml(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "manifest.xml"));
            KDProduct product = KDProduct.LoadProduct(config, session);
            // The first argument that is not a switch becomes the directory. For example, "/i
            // D:\Apps" gives D:\Apps, while "/i" alone gives SampleSuite under the temp folder. It
            // is set after LoadProduct because the setter reaches only packages that are already
            // loaded.
            product.InstallDirectory = args.FirstOrDefault(a => !Switches.Contains(a.ToLowerInvariant())) ?? Path.Combine(Path.GetTempPath(), "SampleSuite");

            // The match is exact and checked first, so /i wins when the uninstall flag is also
            // set.
            if (args.Contains("/i"))
                Install(session, product);
            else if (arguments.Unistall)
                Remove(session, product);

            Console.WriteLine("{0}, culture {1}, install directory {2}", product.ProductName, session.CurrentCulture.Name, product.InstallDirectory);
            foreach (AbstractPackage package in product.Packages)
            {
                var msi = package as MSIPackage;
                Console.WriteLine();
                // Non-MSI packages print their file name and an empty version; the cast assumes
                // every such package is a KDPackage.
                Console.WriteLine("Package {0} {1}: {2}", msi != null ? msi.ProductName : ((KDPackage)package).FileName,
                    msi != null ? msi.ProductVersion.ToString() : "", package.BeInstalled ? "installed" : "not installed");
                foreach (SetupType type in package.SetupTypes)
                {
                    // A setup type with no CheckAction prints "none"; otherwise the runtime type
                    // name appears, such as ServerChecks.
                    Console.WriteLine("  Setup type {0}: selected {1}, check {2}", type.Display_Name, type.Selected,
                        type.CheckAction == null ? "none" : type.CheckAction.GetType().Name);
                }
                foreach (KDFeature feature in package.GetAllFeatures())
                {
                    Console.WriteLine("  Feature {0}: selected {1}, installed {2}, {3} bytes", feature.FeatureTitle, feature.Selected, feature.BeInstalled, feature.RequireSpace);
                }
            }

            Console.WriteLine();
            // Only selected setup types with a check action are checked, and each item a check
            // returns is printed as failed.
            foreach (SetupType type in product.GetSetupTypes().Where(t => t.Selected && t.CheckAction != null))
            {
                foreach (CheckEnvItemBase item in type.CheckAction.Check())
                {
                    Console.WriteLine("Check of {0} failed: {1} ({2})", type.Display_Name, item.Description, item.MustBeInstalled ? "required" : "optional");
                }
            }
            foreach (DiskInfo disk in product.GetDisksInfo().disks.Values)
            {
                Console.WriteLine("Volume {0}: {1} bytes needed, {2} bytes free", disk.VolumeName, disk.RequiredSize, disk.AvailableSize);
            }
        }

        /// <summary>
        /// Extension packages go through the library. The MSI package is handed to the Windows
        /// Installer as MSIInstaller would, whose UI handler needs WPF.
        /// </summary>
        private static void Install(SetupSession session, KDProduct product)
        {
            foreach (MSIPackage msi in product.MSIPackages.Where(p => !p.BeInstalled))
            {
                uint errorCode;
                // For example, a directory C:\Temp\SampleSuite, features F1 and F2 and a language
                // of 1033 give INSTALLDIR="C:\Temp\SampleSuite" ADDLOCAL=F1,F2
                // TRANSFORMS=1033.mst.
                Installer.InstallProduct(msi.MSIPath, string.Format("INSTALLDIR=\"{0}\" ADDLOCAL={1} TRANSFORMS={2}.mst",
                    product.InstallDirectory, string.Join(",", msi.GetSelectFeatures()), msi.INSTALLUILANGUAGE), out errorCode);
                // The product code is passed as a braced GUID, the "B" format.
                msi.SetMisBeInstalled(msi.ProductCode.ToString("B"));
            }
            // Extension packages run only after every MSI package has been handled.
            foreach (AbstractPackage package in product.KDPackages)
            {
                session.InstallPackage(package, null, null);
            }
        }

        private static void Remove(SetupSession session, KDProduct product)
        {
            // Only packages that are currently installed are removed, by setting the whole product
            // to Absent using its braced product code.
            foreach (MSIPackage msi in product.MSIPackages.Where(p => p.BeInstalled))
            {
                Installer.ConfigureProduct(msi.ProductCode.ToString("B"), 0, InstallState.Absent, "");
                msi.SetMisBeInstalled(msi.ProductCode.ToString("B"));
            }
            foreach (AbstractPackage package in product.KDPackages)
            {
                session.UnInstallPackage(package, null, null, false);
            }
        }
    }

    /// <summary>
    /// The prerequisites of the server setup type, named in manifest.xml.
    /// </summary>
    public class ServerChecks : CheckEnvBase
    {
        /// <summary>
        /// Adds two required checks. Both keys are read under HKEY_LOCAL_MACHINE.
        /// </summary>
        public override void RegisterCheckItems(ref List<CheckEnvItemBase> items)
        {
            items.Add(new RegistryKeyCheck { Name = "IIS", Description = "Internet Information Services", MustBeInstalled = true, Key = "SOFTWARE\\Microsoft\\InetStp" });
            items.Add(new RegistryKeyCheck { Name = "NetFx4", Description = ".NET Framework 4", MustBeInstalled = true, Key = "SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full" });
        }
    }

    public class RegistryKeyCheck : CheckEnvItemBase
    {
        public string Key { get; set; }

        /// <summary>
        /// Returns true when the subkey exists under HKEY_LOCAL_MACHINE, using the default registry
        /// view of the helper.
        /// </summary>
        public override bool Check()
        {
            return RegistryHelper.ExistSubKey(RegistryHive.LocalMachine, Key);
        }
    }
}
