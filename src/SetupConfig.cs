/*
 * Object model for the setup manifest, read and written with XmlSerializer: product identity, a
 * list of package entries and the setup process layout. The process holds a main window type name
 * plus separate ordered step lists for new install, full removal, repair, add/remove and update.
 * Each step lists its tasks, and steps and tasks carry a name, an integer weight and a type name.
 * Type-name strings are resolved to Type objects on each read through ReflactorHelper. MSI package
 * entries keep their OS, CPU and LCID lists as semicolon-joined strings in the XML and expose
 * typed lists on top of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Kingdee.K3.Setup.Fx
{
    /// <summary>
    /// XmlInclude and KnownType register both derived package classes, so a list typed as the
    /// abstract PackageConfig can be written and read back with the concrete type of each entry.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(MSIPackageConfig))]
    [XmlInclude(typeof(KDPackageConfig))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(MSIPackageConfig))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(KDPackageConfig))]
    public class SetupConfig
    {
        /// <summary>
        /// Lists are created up front so a config built in code can be filled without null checks.
        /// </summary>
        public SetupConfig()
        {
            MSIPackages = new List<PackageConfig>();
            ProcessConfig = new SetupProcessConfig();
        }
        [XmlElement("ProductNumber")]
        public string ProductNumber { get; set; }

        [XmlElement("ProductName")]
        public string ProductName { get; set; }

        public List<PackageConfig> MSIPackages { get; set; }

        [XmlElement("SetupProcess")]
        public SetupProcessConfig ProcessConfig { get; set; }

        public static SetupConfig LoadFromXml(string xmlFile)
        {
            // Checks existence first so a missing manifest fails with FileNotFoundException naming
            // the path, rather than with an error from the XML reader.
            if (!File.Exists(xmlFile))
                throw new FileNotFoundException("安装配置清单文件不存在", xmlFile);
            return Serializer.ReadXmlToObject<SetupConfig>(xmlFile);
        }

        public void SaveConfig(string xmlFile)
        {
            // The serializer is built from the runtime type, so a derived config writes its own
            // members; XmlWriter.Create overwrites any existing file.
            XmlSerializer xml = new XmlSerializer(this.GetType());
            using (var writer = XmlWriter.Create(xmlFile))
            {
                xml.Serialize(writer, this);
            }
        }
    }

    [Serializable]
    public class SetupProcessConfig
    {
        public SetupProcessConfig()
        {
            MainWindowProperties = new List<TypeProperty>();

            //SetupNewSteps        
            SetupNewSteps = new List<SetupStepConfig>();
            //RemoveAllSteps        
            RemoveAllSteps = new List<SetupStepConfig>();
            //RepaireSteps        
            RepaireSteps = new List<SetupStepConfig>();
            //AddRemoveSteps        
            AddRemoveSteps = new List<SetupStepConfig>();
            //UpgradeSteps        
            UpdateSteps = new List<SetupStepConfig>();
        }

        /// <summary>
        /// Resolved from MainWindowType on each access and left out of the XML; only the type name
        /// string is stored.
        /// </summary>
        [XmlIgnore]
        public Type MainWindow
        {
            get
            {
                return ReflactorHelper.GetType(MainWindowType);
            }
        }

        [XmlIgnore]
        public Type SimpleMainWindow
        {
            get
            {
                return ReflactorHelper.GetType(SimpleMainWindowType);
            }
        }
        [XmlAttribute(AttributeName = "MainWindowType")]
        public string MainWindowType { get; set; }
        [XmlAttribute(AttributeName = "SimpleMainWindowType")]
        public string SimpleMainWindowType { get; set; }
        public List<TypeProperty> MainWindowProperties { get; set; }

        /// <summary>
        /// Each list holds the ordered steps for one setup mode; all five start empty.
        /// </summary>
        public List<SetupStepConfig> SetupNewSteps { get; set; }
        public List<SetupStepConfig> RemoveAllSteps { get; set; }
        public List<SetupStepConfig> RepaireSteps { get; set; }
        public List<SetupStepConfig> AddRemoveSteps { get; set; }
        public List<SetupStepConfig> UpdateSteps { get; set; }
    }
    [Serializable]
    public class SetupTypeConfig
    {
        [XmlAttribute(AttributeName = "SetupType")]
        public string SetupTypeName { get; set; }
        /// <summary>
        /// Computed from CheckActionType each time it is read.
        /// </summary>
        public System.Type CheckType
        {
            get
            {
                return ReflactorHelper.GetType(this.CheckActionType);
            }
        }
        [XmlAttribute(AttributeName = "CheckActionType")]
        public string CheckActionType { get; set; }
        [XmlAttribute]
        public bool MustBeInstalled { get; set; }
    }
    [Serializable]
    public abstract class PackageConfig
    {
        /// <summary>
        /// Has no element attribute, so XmlSerializer uses the property name as the element name.
        /// </summary>
        public string File { get; set; }
        [XmlElement("ProductCode")]
        public string ProductCode { get; set; }
        public int Seq { get; set; }
    }


    [Serializable]
    public class MSIPackageConfig : PackageConfig
    {
        /// <summary>
        /// Separator used both to join the typed lists into the stored strings and to split them
        /// back.
        /// </summary>
        private static char cspliter = ';';
        private static string spliter = cspliter.ToString();

        public MSIPackageConfig()
        {
            SupportedOSes = new List<WindowsOS>();
            SupportedCPUs = new List<FrameworkProcessor>();
            SupportedLCIDs = new List<int>();
        }

        [XmlIgnore]
        public List<WindowsOS> SupportedOSes
        {
            // Parses the stored string on each read, so the returned list is a new copy. Adding to
            // it changes nothing, so the whole list has to be assigned back. Tokens that parse
            // neither as an enum name nor as a number are skipped silently.
            get
            {
                List<WindowsOS> result = new List<WindowsOS>();
                var items = hidesupportedOSes.Split(cspliter);
                foreach (var item in items)
                {
                    WindowsOS value;
                    if (Enum.TryParse<WindowsOS>(item, out value))
                    {
                        result.Add(value);
                    }
                }
                return result;
            }
            set
            {
                // Stored as values joined with ';'. Join calls ToString on each value, so enums
                // are written by name.
                hidesupportedOSes = string.Join(MSIPackageConfig.spliter, value);
            }
        }
        [XmlIgnore]
        public List<int> SupportedLCIDs
        {
            // Example: a stored "1033;2052;abc" yields [1033, 2052]; the bad token is dropped.
            get
            {
                List<int> result = new List<int>();
                var items = hidesupportedLCIDs.Split(cspliter);
                foreach (var item in items)
                {
                    int value;
                    if (int.TryParse(item, out value))
                    {
                        result.Add(value);
                    }
                }
                return result;
            }
            set
            {
                hidesupportedLCIDs = string.Join(MSIPackageConfig.spliter, value);
            }
        }
        [XmlIgnore]
        public List<FrameworkProcessor> SupportedCPUs
        {
            get
            {
                List<FrameworkProcessor> result = new List<FrameworkProcessor>();
                var items = hidesupportedCPUs.Split(cspliter);
                foreach (var item in items)
                {
                    FrameworkProcessor value;
                    if (Enum.TryParse<FrameworkProcessor>(item, out value))
                    {
                        result.Add(value);
                    }
                }
                return result;
            }
            set
            {
                hidesupportedCPUs = string.Join(MSIPackageConfig.spliter, value);
            }
        }

        /// <summary>
        /// Not created by the constructor, so it stays null until assigned or read from XML.
        /// </summary>
        public List<SetupTypeConfig> SetupTypes { get; set; }

        /// <summary>
        /// XmlSerializer only handles public properties, so the backing strings are public; the two
        /// ComponentModel attributes hide them from property grids and IntelliSense. The element
        /// keeps the name SupportedOSes.
        /// </summary>
        [XmlElement("SupportedOSes")]
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public string hidesupportedOSes { get; set; }
        [XmlElement("SupportedLCIDs")]
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public string hidesupportedLCIDs { get; set; }
        [XmlElement("SupportedCPUs")]
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public string hidesupportedCPUs { get; set; }
    }
    [Serializable]
    public class KDPackageConfig : PackageConfig
    {
        public KDPackageConfig()
        {
        }
    }

    [Serializable]
    public class SetupStepConfig
    {
        public SetupStepConfig() { }

        /// <summary>
        /// Resolved from StepType on every read and not serialized.
        /// </summary>
        [XmlIgnore]
        public System.Type Step
        {
            get
            {
                return ReflactorHelper.GetType(StepType);
            }
        }

        [XmlAttribute(AttributeName = "StepName")]
        public string StepName { get; set; }
        /// <summary>
        /// Read from the Weight attribute; a missing attribute leaves 0.
        /// </summary>
        [XmlAttribute(AttributeName = "Weight")]
        public int Weight { get; set; }
        [XmlAttribute(AttributeName = "StepType")]
        public string StepType { get; set; }
        /// <summary>
        /// Both lists stay null unless they are set in code or present in the XML.
        /// </summary>
        public List<TypeProperty> StepPageProperties { get; set; }
        public List<SetupTaskConfig> Tasks { get; set; }
    }
    [Serializable]
    public class SetupTaskConfig
    {
        public SetupTaskConfig() { }

        [XmlIgnore]
        public System.Type SetupTask
        {
            get
            {
                return ReflactorHelper.GetType(SetupTaskType);
            }
        }

        [XmlAttribute(AttributeName = "TaskName")]
        public string TaskName { get; set; }
        [XmlAttribute(AttributeName = "Weight")]
        public int Weight { get; set; }
        [XmlAttribute(AttributeName = "SetupTaskType")]
        public string SetupTaskType { get; set; }
    }
    /// <summary>
    /// Holds a property name and its value, both as strings.
    /// </summary>
    [Serializable]
    public class TypeProperty
    {
        public TypeProperty() { }
        public string PropertyName { get; set; }
        public string PropertyValue { get; set; }
    }
}
