/*
 * Tests how setup input is read: ApplicationArgs turns switches and an optional property-file name
 * into flags and a path, SetupConfig reads an XML manifest of packages and process steps and
 * writes it back, and SetupPropertiesManager reads an unattended property file into values keyed
 * by step, task and name. Each file test writes to a temporary file, deletes it in a finally
 * block, and then checks that reading the missing file throws FileNotFoundException.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Xunit;

namespace Kingdee.K3.Setup.Fx.Tests
{
    public class CommandLineAndManifestTests
    {
        private static ApplicationArgs Parse(params string[] args)
        {
            return ApplicationArgs.Parse(new ReadOnlyCollection<string>(args));
        }

        [Fact]
        public void CommandLineSwitchesAreParsed()
        {
            ApplicationArgs quiet = Parse("/Q", "Props.xml");
            Assert.True(quiet.Quiet);
            // The file name comes back lower-cased, and the switch is accepted as /Q here and as
            // /q below.
            Assert.Equal("props.xml", quiet.SetupPropFile);
            Assert.False(quiet.Unistall || quiet.Upgrade);
            // With no file named, the property file defaults to SetupProperites.xml in the
            // application's base directory, and adding /u leaves that default unchanged.
            Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SetupProperites.xml"), Parse("/q").SetupPropFile);
            Assert.Equal(Parse("/q").SetupPropFile, Parse("/q", "/u").SetupPropFile);
            Assert.True(Parse("/u").Unistall);
            Assert.False(Parse("/u").Quiet);
            Assert.True(Parse("/g").Upgrade);
        }

        [Fact]
        public void ManifestIsLoadedAndSaved()
        {
            string file = Path.GetTempFileName();
            try
            {
                // The packages use xsi:type to pick MSIPackageConfig or KDPackageConfig, and the
                // OS and LCID lists are semicolon-separated, each with one entry (Unknown, x) that
                // the assertions below expect to be dropped.
                File.WriteAllText(file, @"<SetupConfig xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'>
  <ProductName>Suite</ProductName>
  <MSIPackages>
    <PackageConfig xsi:type='MSIPackageConfig'><File>a.msi</File><ProductCode>C0DE</ProductCode><Seq>1</Seq>
      <SetupTypes><SetupTypeConfig SetupType='Server' CheckActionType='Kingdee.K3.Setup.Fx.CheckActionNull' MustBeInstalled='true'/></SetupTypes>
      <SupportedOSes>Windows7;Unknown;WindowsServer2012</SupportedOSes><SupportedLCIDs>2052;x;1033</SupportedLCIDs><SupportedCPUs>x64</SupportedCPUs>
    </PackageConfig>
    <PackageConfig xsi:type='KDPackageConfig'><File>ext.xml</File><Seq>2</Seq></PackageConfig>
  </MSIPackages>
  <SetupProcess MainWindowType='Setup.MainWindow, Setup'>
    <SetupNewSteps><SetupStepConfig StepName='Prepare' Weight='20' StepType='Setup.Step, Setup'>
      <Tasks><SetupTaskConfig TaskName='Check' Weight='100' SetupTaskType='Setup.CheckTask, Setup'/></Tasks>
    </SetupStepConfig></SetupNewSteps>
  </SetupProcess>
</SetupConfig>");

                SetupConfig config = SetupConfig.LoadFromXml(file);
                // Saving and loading again makes the assertions cover a round trip through
                // SaveConfig, not only the parsing of the hand-written XML.
                config.SaveConfig(file);
                config = SetupConfig.LoadFromXml(file);

                Assert.Equal("Suite", config.ProductName);
                var msi = (MSIPackageConfig)config.MSIPackages[0];
                Assert.Equal("C0DE", msi.ProductCode);
                Assert.Equal(new[] { WindowsOS.Windows7, WindowsOS.WindowsServer2012 }, msi.SupportedOSes.ToArray());
                Assert.Equal(new[] { 2052, 1033 }, msi.SupportedLCIDs);
                Assert.Equal(new[] { FrameworkProcessor.x64 }, msi.SupportedCPUs.ToArray());
                // CheckActionType is given in the XML as a type name and comes back as the Type
                // object.
                Assert.Equal(typeof(CheckActionNull), msi.SetupTypes.Single().CheckType);
                Assert.Equal("ext.xml", ((KDPackageConfig)config.MSIPackages[1]).File);
                Assert.Equal("Setup.MainWindow, Setup", config.ProcessConfig.MainWindowType);
                SetupStepConfig step = config.ProcessConfig.SetupNewSteps.Single();
                Assert.Equal(20, step.Weight);
                Assert.Equal("Setup.CheckTask, Setup", step.Tasks.Single().SetupTaskType);
                // RepaireSteps is absent from the XML yet loads as an empty collection rather than
                // null.
                Assert.Empty(config.ProcessConfig.RepaireSteps);
            }
            finally
            {
                File.Delete(file);
            }
            Assert.Throws<FileNotFoundException>(() => SetupConfig.LoadFromXml(file));
        }

        [Fact]
        public void UnattendedPropertiesAreGroupedByStepAndTask()
        {
            string file = Path.GetTempFileName();
            try
            {
                // Each Step groups SetupTask elements whose Add elements carry key and value
                // pairs.
                File.WriteAllText(file, @"<SetupProcess><SetupNewSteps>
  <Step StepName='Prepare'><SetupTask TaskName='Path'><Add key='DestPath' value='/opt/suite'/><Add key='Site' value='80'/></SetupTask></Step>
  <Step StepName='Install'><SetupTask TaskName='Files'/></Step>
</SetupNewSteps></SetupProcess>");

                var properties = SetupPropertiesManager.GetProperties(ProcessType.SetupNew, file);

                // Values are reached by step name, then task name, then key.
                Assert.Equal("/opt/suite", properties["Prepare"]["Path"]["DestPath"]);
                Assert.Equal("80", properties["Prepare"]["Path"]["Site"]);
                // A task with no Add elements still appears, just with no entries.
                Assert.Empty(properties["Install"]["Files"]);
                // The file has only SetupNewSteps, so asking for RemoveAll yields nothing.
                Assert.Empty(SetupPropertiesManager.GetProperties(ProcessType.RemoveAll, file));
            }
            finally
            {
                File.Delete(file);
            }
            Assert.Throws<FileNotFoundException>(() => SetupPropertiesManager.GetProperties(ProcessType.SetupNew, file));
        }
    }
}
