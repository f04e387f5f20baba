/*
 * Tests the helper classes: RegistryHelper writing, reading and deleting keys and values;
 * UpgradeHelper comparing an upgrade folder with an application folder, copying files after a
 * backup, and hashing a file; Serializer moving config objects to and from XML files and strings;
 * the XML form of a server roles and features query; and how SetupException builds its message.
 * The registry and file tests work under names made unique with a new Guid and remove them in
 * finally blocks, so runs do not see each other's leftovers.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace Kingdee.K3.Setup.Fx.Tests
{
    public class HelperTests
    {
        [Fact]
        public void RegistryValuesAreWrittenReadAndDeleted()
        {
            string key = "SOFTWARE\\KDSetupTests\\" + Guid.NewGuid().ToString("N");
            try
            {
                RegistryHelper.Write(RegistryHive.LocalMachine, RegistryView.Default, key, "InstallPath", "/opt/suite");
                RegistryHelper.Write(RegistryHive.LocalMachine, RegistryView.Default, key, "Port", 8000, RegistryValueKind.DWord);

                Assert.True(RegistryHelper.ExistSubKey(RegistryHive.LocalMachine, key));
                Assert.Equal("/opt/suite", RegistryHelper.Read(RegistryHive.LocalMachine, key, "InstallPath"));
                // The plain Read returns null for the DWord value, so non-string values need the
                // overload with a converter.
                Assert.Null(RegistryHelper.Read(RegistryHive.LocalMachine, key, "Port"));
                Assert.Equal(8000, RegistryHelper.Read(RegistryHive.LocalMachine, key, "Port", v => (int)v));
                // A missing value read through the converter gives 0 rather than an exception.
                Assert.Equal(0, RegistryHelper.Read(RegistryHive.LocalMachine, key, "Missing", v => (int)v));

                // Given a value name, DeleteKey removes that value and returns true.
                Assert.True(RegistryHelper.DeleteKey(RegistryHive.LocalMachine, RegistryView.Default, key, "InstallPath"));
                Assert.Null(RegistryHelper.Read(RegistryHive.LocalMachine, key, "InstallPath"));
            }
            finally
            {
                // Removes the shared parent, so keys left by earlier failed runs go too.
                Assert.True(RegistryHelper.DeleteSubKeyTree(RegistryHive.LocalMachine, "SOFTWARE\\KDSetupTests"));
            }
            Assert.False(RegistryHelper.ExistSubKey(RegistryHive.LocalMachine, key));
            // Deleting a tree that no longer exists still returns true.
            Assert.True(RegistryHelper.DeleteSubKeyTree(RegistryHive.LocalMachine, key));
        }

        [Fact]
        public void UpgradeCopiesNewFilesAndReplacesNewerOnesAfterABackup()
        {
            string root = Path.Combine(Path.GetTempPath(), "KDSetupTests-" + Guid.NewGuid().ToString("N"));
            string upgrade = Path.Combine(root, "upgrade"), app = Path.Combine(root, "app"), backup = Path.Combine(root, "backup");
            Directory.CreateDirectory(upgrade);
            Directory.CreateDirectory(app);
            try
            {
                // An empty upgrade folder reports false, even with the last argument true.
                Assert.False(UpgradeHelper.CheckUpdate(upgrade, app, backup, true));
                DateTime now = DateTime.Now;
                // Three cases: newer.dll is a day older in the app folder, same.dll has equal
                // times but different text, and added.dll exists only in the upgrade folder.
                Write(Path.Combine(app, "newer.dll"), "old", now.AddDays(-1));
                Write(Path.Combine(app, "same.dll"), "same", now);
                Write(Path.Combine(upgrade, "newer.dll"), "new", now);
                Write(Path.Combine(upgrade, "same.dll"), "changed", now);
                Write(Path.Combine(upgrade, "added.dll"), "added", now);

                // Without the last argument the call reports that an update exists but copies
                // nothing: the upgrade folder keeps all three files and the app keeps the old
                // text.
                Assert.True(UpgradeHelper.CheckUpdate(upgrade, app, backup));
                Assert.Equal(3, Directory.GetFiles(upgrade).Length);
                Assert.Equal("old", File.ReadAllText(Path.Combine(app, "newer.dll")));

                // With true, the older newer.dll is saved into a single subfolder of backup and
                // replaced, same.dll keeps its text although the content differs, added.dll is
                // copied, and only added.dll is left in the upgrade folder.
                Assert.True(UpgradeHelper.CheckUpdate(upgrade, app, backup, true));
                Assert.Equal("new", File.ReadAllText(Path.Combine(app, "newer.dll")));
                Assert.Equal("same", File.ReadAllText(Path.Combine(app, "same.dll")));
                Assert.Equal("added", File.ReadAllText(Path.Combine(app, "added.dll")));
                Assert.Equal("old", File.ReadAllText(Path.Combine(Directory.GetDirectories(backup).Single(), "newer.dll")));
                Assert.Equal(new[] { "added.dll" }, Directory.GetFiles(upgrade).Select(Path.GetFileName));
                Write(Path.Combine(upgrade, "late.dll"), "late", now);
                // A trailing separator on the upgrade path does not stop late.dll from being
                // copied.
                Assert.True(UpgradeHelper.CheckUpdate(upgrade + Path.DirectorySeparatorChar, app, backup, true));
                Assert.Equal("late", File.ReadAllText(Path.Combine(app, "late.dll")));

                // The expected string is the SHA-1 digest of the three bytes abc, written in
                // upper-case hex.
                Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", UpgradeHelper.BuildHashCode(Write(Path.Combine(root, "abc"), "abc", now)));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// Fixes the last-write time so the file-time comparisons above do not depend on when the
        /// test runs, and returns the path so it can be passed straight on.
        /// </summary>
        private static string Write(string file, string text, DateTime time)
        {
            File.WriteAllText(file, text);
            File.SetLastWriteTime(file, time);
            return file;
        }

        [Fact]
        public void SerializerWritesAndReadsXml()
        {
            // The folder of this path is not created first, so the save has to create it for the
            // read back to work.
            string file = Path.Combine(Path.GetTempPath(), "KDSetupTests-" + Guid.NewGuid().ToString("N"), "step.xml");
            var step = new SetupStepConfig { StepName = "Prepare", Weight = 20 };
            try
            {
                Serializer.SaveObjectToXml(file, step);
                Assert.Equal(20, Serializer.ReadXmlToObject<SetupStepConfig>(file).Weight);
                Assert.Equal("Prepare", ((SetupStepConfig)Serializer.ReadXmlToObject(typeof(SetupStepConfig), file)).StepName);
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(file), true);
            }
            Assert.Throws<FileNotFoundException>(() => Serializer.ReadXmlToObject<SetupStepConfig>(file));
            // A bare file name, saved and read relative to the current directory.
            string plain = Path.GetFileName(Path.GetDirectoryName(file)) + ".xml";
            try
            {
                Serializer.SaveObjectToXml(plain, step);
                Assert.Equal(20, Serializer.ReadXmlToObject<SetupStepConfig>(plain).Weight);
            }
            finally
            {
                File.Delete(plain);
            }

            string xml = Serializer.SerializeToXml(step);
            Assert.Contains("StepName=\"Prepare\"", xml);
            Assert.Equal(20, Serializer.DeserializeFromXml<SetupStepConfig>(xml).Weight);
            // The XML is read as SetupStepConfig and asked for as SetupTaskConfig; the mismatch
            // yields null rather than an exception.
            Assert.Null(Serializer.DeserializeFromXml<SetupTaskConfig>(typeof(SetupStepConfig), xml));
            Assert.Null(Serializer.SerializeToXml(null));
        }

        [Fact]
        public void ServerConfigurationQueryIsReadFromXml()
        {
            // Roles hold RoleService children and features nest Feature children, while attributes
            // carry the ids, names and flags.
            var query = Serializer.DeserializeFromXml<ServerManagerConfigurationQuery>(@"<ServerManagerConfigurationQuery LoadByDISM='true' Time='2026-01-02T03:04:05'>
  <Role Id='Web-Server' DisplayName='Web Server (IIS)' Installed='true'>
    <RoleService Id='Web-Asp-Net45' DisplayName='ASP.NET 4.5' Installed='false' Default='true'/>
  </Role>
  <Feature Id='NET-Framework-45-Features' DisplayName='.NET Framework 4.5' Installed='true'>
    <Feature Id='NET-WCF-HTTP-Activation45' DisplayName='HTTP Activation' Installed='false'/>
  </Feature>
</ServerManagerConfigurationQuery>");

            Assert.True(query.LoadByDISM);
            Role role = query.Roles.Single();
            Assert.Equal("Web Server (IIS)", role.DisplayName);
            Assert.True(role.Installed);
            var service = (RoleService)role.Children.Single();
            Assert.Equal("Web-Asp-Net45", service.Id);
            Assert.True(service.Default);
            Assert.False(service.Installed);
            Assert.Equal("NET-WCF-HTTP-Activation45", query.Features.Single().Children.Single().Id);
        }

        [Fact]
        public void SetupExceptionJoinsTheTextsOfItsArguments()
        {
            var cause = new IOException("disk full");

            SetupException ex = SetupException.CreateKDSetupException(cause, "a", null, "b", 3);

            // The arguments are joined with single spaces and null becomes empty text, so a, null,
            // b, 3 gives a, two spaces, b, a space and 3.
            Assert.Equal("a  b 3", ex.Message);
            Assert.Same(cause, ex.InnerException);
            // A lone null argument gives an empty message.
            Assert.Equal("", SetupException.CreateKDSetupException(cause, null).Message);
            // A null inner exception throws ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => SetupException.CreateKDSetupException(null, "a"));
        }
    }
}
