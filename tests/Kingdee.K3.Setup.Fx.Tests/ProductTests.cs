/*
 * Checks that a product loads from the sample setup, that installed state is detected, that an
 * extension package installs and uninstalls, and what disk space is charged. Each test makes a new
 * session and a SampleSetup inside a using block, so the sample folder, and any product installed
 * from it, is removed at the end. KDProduct.LoadProduct takes the setup config and the session,
 * and the tests then read packages, features, setup types and components from the product it
 * returns. Every expected name, size and title comes from the tables and files that SampleSetup
 * writes.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Microsoft.WindowsInstaller;
using Xunit;

namespace Kingdee.K3.Setup.Fx.Tests
{
    public class ProductTests
    {
        [Fact]
        public void LoadProductReadsThePackagesOfTheManifest()
        {
            var session = Sessions.New();
            using (var setup = new SampleSetup())
            {
                KDProduct product = KDProduct.LoadProduct(setup.Config, session);

                Assert.Equal("Test Suite", product.ProductName);
                // Packages[0] is the MSI package even though its config was added after the
                // extension package config, so the expected order follows Seq (1 before 2), not
                // the order of the config list.
                Assert.IsType<MSIPackage>(product.Packages[0]);
                MSIPackage msi = product.MSIPackages[0];
                Assert.Equal(setup.ProductCode, msi.ProductCode);
                Assert.Equal(new Version(2, 1, 3), msi.ProductVersion);
                Assert.False(msi.BeInstalled);
                Assert.Equal(1, msi.Seq);

                KDFeature server = msi.AllFeatures["Server"];
                // The expected title is the one in 2052.mst, which matches the 2052 culture a new
                // session reports in SessionTests.
                Assert.Equal("服务器", server.FeatureTitle);
                Assert.Equal(new[] { "Web" }, server.ChildrenFeatures.Select(f => f.FeatureName));
                Assert.Equal(new[] { "Common" }, server.DependencyFeatures.Select(f => f.FeatureName));
                // 1800 is Core's two files (1000 + 500) plus 300 for Pages, the component of the
                // child feature Web; the dependency Common, with Lib at 200, is not counted.
                Assert.Equal(1800, server.RequireSpace);
                // Pages sits in WEB, which is under INSTALLDIR, which is under TARGETDIR, yet
                // Web's top directory is expected to be INSTALLDIR: the level just below
                // TARGETDIR, not the component's own directory.
                Assert.Equal(new[] { "INSTALLDIR" }, server.Components.Select(c => c.TopDirectory.DirectoryName));
                Assert.Equal("INSTALLDIR", msi.AllFeatures["Web"].Components.Single().TopDirectory.DirectoryName);
                Assert.Equal("MENU", msi.AllFeatures["Client"].Components.Single().TopDirectory.DirectoryName);

                // The ISSetupType table lists ServerType first, but the expected order follows the
                // Display values: 1 for ClientType, 2 for ServerType.
                Assert.Equal(new[] { "ClientType", "ServerType" }, msi.SetupTypes.Select(t => t.ISSetupType));
                // Only ServerType has a SetupTypeConfig, which names ServerCheck and sets
                // MustBeInstalled; ClientType has no config and gets CheckActionNull.
                Assert.IsType<CheckActionNull>(msi.SetupTypes[0].CheckAction);
                Assert.IsType<ServerCheck>(msi.SetupTypes[1].CheckAction);
                Assert.True(msi.SetupTypes[1].IsReadOnly);
                // The features follow the row order of ServerType's rows in ISSetupTypeFeatures.
                Assert.Equal(new[] { "Server", "Web", "Common" }, msi.SetupTypes[1].Features.Select(f => f.FeatureName));

                var kd = (KDPackage)product.KDPackages.Single();
                Assert.Equal(2, kd.Seq);
                Assert.Equal("扩展", kd.SetupTypes[0].Display_Name);
                KDFeature[] features = kd.GetAllFeatures().ToArray();
                Assert.Equal("报表", features[0].FeatureTitle);
                // The wildcard ComponentName Name/Ext/report.* from Ext.xml is expected to resolve
                // to the full path of the one file that matches it.
                Assert.Equal(Path.Combine(setup.Folder, "Ext", "report.rpt"), features[0].Components.Single().ComponentName);
                // Packs declares no components, only a DynamicLink, so its single component comes
                // from the one file in Ext/Links, with the link's TopDirectory and a FileSize of
                // 7, the length of the text SampleSetup writes to it.
                MSIComponent linked = features[1].Components.Single();
                Assert.Equal(Path.Combine(setup.Folder, "Ext", "Links", "budget.kdpkg"), linked.ComponentName);
                Assert.Equal("Packs", linked.TopDirectory.DirectoryName);
                Assert.Equal(7, linked.FileSize);

                // The session switches to 1033 first and then passes its new culture to the
                // product, after which the title from 1033.mst is expected.
                session.ChangeCulture(1033);
                product.ChangeCulture(session.CurrentCulture);
                Assert.Equal("Server", msi.AllFeatures["Server"].FeatureTitle);
            }
        }

        [Fact]
        public void ProductRecordedAsInstalledLoadsAsInstalled()
        {
            var session = Sessions.New();
            using (var setup = new SampleSetup())
            {
                uint errorCode;
                // Installs the sample through Windows Installer with only Server and Common and
                // with the 1028 transform; SampleSetup.Dispose uninstalls it when it finds the
                // product installed.
                Installer.InstallProduct(Path.Combine(setup.Folder, "Product.msi"), "INSTALLDIR=\"/opt/test suite\" ADDLOCAL=Server,Common TRANSFORMS=1028.mst", out errorCode);

                MSIPackage msi = KDProduct.LoadProduct(setup.Config, session).MSIPackages[0];

                Assert.True(msi.BeInstalled);
                Assert.True(msi.AllFeatures["Server"].BeInstalled);
                Assert.False(msi.AllFeatures["Client"].BeInstalled);
                // The title comes from the 1028 transform the product was installed with, not from
                // the session's own culture.
                Assert.Equal("伺服器", msi.AllFeatures["Server"].FeatureTitle);
            }
        }

        [Fact]
        public void InstalledProductReadsItsExtensionPackageFromTheInstalledCopy()
        {
            var session = Sessions.New();
            using (var setup = new SampleSetup())
            {
                string installDir = Path.Combine(setup.Folder, "Installed");
                Directory.CreateDirectory(Path.Combine(installDir, "Reports"));
                File.WriteAllText(Path.Combine(installDir, "Reports", "report.rpt"), "report");
                // MSIPackages[0] is the KDPackageConfig because it was added first to the list.
                var config = (KDPackageConfig)setup.Config.MSIPackages[0];
                // A new product code gives each run its own installed-copy folder.
                config.ProductCode = Guid.NewGuid().ToString();
                // The test puts the installed copy in a folder named KD plus the braced product
                // code, under the current directory.
                string copy = Path.GetFullPath(Path.Combine("InstallShield Installation Information", "KD{" + config.ProductCode + "}"));
                // Records installDir as the install path in the registry; the finally block
                // deletes this value again.
                RegistryHelper.Write(RegistryHive.LocalMachine, RegistryView.Default, ConstTable.Registry.Subkey, ConstTable.Registry.InstallPath, installDir);
                try
                {
                    // With the install path recorded but no installed copy present yet, the
                    // extension package is expected to be left out while the MSI package still
                    // loads.
                    KDProduct product = KDProduct.LoadProduct(setup.Config, session);
                    Assert.Empty(product.KDPackages);
                    Assert.Single(product.MSIPackages);

                    // Copies Ext.xml and the one file it names into copy/Name, the same relative
                    // layout they have under the base directory.
                    Directory.CreateDirectory(Path.Combine(copy, setup.Name, "Ext"));
                    File.Copy(Path.Combine(setup.Folder, "Ext.xml"), Path.Combine(copy, setup.Name, "Ext.xml"));
                    File.Copy(Path.Combine(setup.Folder, "Ext", "report.rpt"), Path.Combine(copy, setup.Name, "Ext", "report.rpt"));
                    var kd = (KDPackage)KDProduct.LoadProduct(setup.Config, session).KDPackages.Single();

                    Assert.True(kd.BeInstalled);
                    // InstallDirectory is expected to come from the registry value written above.
                    Assert.Equal(installDir, kd.InstallDirectory);
                    Assert.True(kd.GetAllFeatures().First().BeInstalled);
                    // Reports counts as installed only while Reports/report.rpt exists under the
                    // install directory, so after the file is deleted a fresh load reports it as
                    // not installed.
                    File.Delete(Path.Combine(installDir, "Reports", "report.rpt"));
                    Assert.False(KDProduct.LoadProduct(setup.Config, session).KDPackages.Single().GetAllFeatures().First().BeInstalled);
                }
                finally
                {
                    RegistryHelper.DeleteKey(RegistryHive.LocalMachine, RegistryView.Default, ConstTable.Registry.Subkey, ConstTable.Registry.InstallPath);
                    if (Directory.Exists(copy)) Directory.Delete(copy, true);
                    // Deletes the parent folder only when it is empty, so other entries in it are
                    // kept.
                    if (!Directory.EnumerateFileSystemEntries(Path.GetDirectoryName(copy)).Any()) Directory.Delete(Path.GetDirectoryName(copy));
                }
            }
        }

        [Fact]
        public void ExtensionPackageIsInstalledAndRemoved()
        {
            var session = Sessions.New();
            using (var setup = new SampleSetup())
            {
                KDProduct product = KDProduct.LoadProduct(setup.Config, session);
                string installDir = Path.Combine(setup.Folder, "Installed");
                Directory.CreateDirectory(installDir);
                // keep.txt was not put there by the package, so it must survive the uninstall, and
                // the folder must stay with it.
                File.WriteAllText(Path.Combine(installDir, "keep.txt"), "");
                product.InstallDirectory = installDir;
                AbstractPackage kd = product.KDPackages.Single();

                session.InstallPackage(kd, null, null);

                Assert.Equal("report", File.ReadAllText(Path.Combine(installDir, "Reports", "report.rpt")));
                // Packs has no Selected attribute in Ext.xml, so it is not installed and no Packs
                // folder is created.
                Assert.False(Directory.Exists(Path.Combine(installDir, "Packs")));

                session.UnInstallPackage(kd, null, null, false);

                // Uninstall removes the Reports folder it created but not the files it did not
                // install.
                Assert.False(Directory.Exists(Path.Combine(installDir, "Reports")));
                Assert.True(File.Exists(Path.Combine(installDir, "keep.txt")));
            }
        }

        [Fact]
        public void DiskSpaceIsChargedForSelectedFeaturesNotInstalled()
        {
            var session = Sessions.New();
            using (var setup = new SampleSetup())
            {
                KDProduct product = KDProduct.LoadProduct(setup.Config, session);
                // GetDisksInfo throws SetupException until InstallDirectory has been set.
                Assert.Throws<SetupException>(() => product.GetDisksInfo());

                product.InstallDirectory = setup.Folder;
                product.MSIPackages[0].AllFeatures["Client"].Selected = false;
                // The sample folder is on a single volume, so exactly one disk entry is expected.
                DiskInfo disk = product.GetDisksInfo().disks.Values.Single();

                Assert.Equal(Path.GetPathRoot(setup.Folder), disk.VolumeName);
                // Only selected features that are not installed are charged: Server's Core 1500,
                // Web's Pages 300, Common's Lib 200 and the extension's Reports 6 from Ext.xml,
                // 2006 in all; Client's Shortcut (10) is deselected, and the unselected Packs link
                // (7) is not counted.
                Assert.Equal(1500 + 300 + 200 + 6, disk.RequiredSize);
                Assert.True(disk.Available);
            }
        }
    }
}
