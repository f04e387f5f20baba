/*
 * Reads the property file used for unattended setup into nested dictionaries: step name, then task
 * name, then key to value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
namespace Kingdee.K3.Setup.Fx
{
    /// <summary>
    /// 安装属性管理
    /// </summary>
    public class SetupPropertiesManager
    {
        /// <summary>
        /// 获取无人安装时安装属性,//按步骤与任务生成集合
        /// </summary>
        /// <param name="processType"></param>
        /// <param name="propfile"></param>
        /// <returns></returns>
        public static Dictionary<string, Dictionary<string, Dictionary<string, string>>> GetProperties(ProcessType processType, string propfile)
        {
            // The file is checked before anything else, so a missing file always throws
            // FileNotFoundException.
            if (!System.IO.File.Exists(propfile)) throw new FileNotFoundException("无人值守安装配置文件未找到", propfile);
            string setupType = "";
            // Only SetupNew and RemoveAll are mapped to a section name under SetupProcess.
            switch (processType)
            {
                case ProcessType.SetupNew:
                    setupType = "SetupNewSteps";
                    break;
                case ProcessType.RemoveAll:
                    setupType = "RemoveAll";
                    break;
            }
            if (!System.IO.File.Exists(propfile)) throw new FileNotFoundException("无人值守安装时没发现属性配置文件", propfile);
            XDocument doc = XDocument.Load(propfile);
            Dictionary<string, Dictionary<string, Dictionary<string, string>>> list = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();
            // If the file has no section for the process type, an empty dictionary is returned.
            // Callers then get no steps instead of an error.
            if ((doc.Element("SetupProcess").Element(setupType)) == null) return list;
            foreach (XElement args in doc.Element("SetupProcess").Element(setupType).Elements("Step"))
            {
                Dictionary<string, Dictionary<string, string>> tasks = new Dictionary<string, Dictionary<string, string>>();
                foreach (XElement ee in args.Elements("SetupTask"))
                {
                    Dictionary<string, string> properties = new Dictionary<string, string>();
                    foreach (XElement e in ee.Elements("Add"))
                    {
                        // Keys must be unique within a task, as must task names within a step and
                        // step names within the section. A duplicate makes Add throw
                        // ArgumentException.
                        properties.Add(e.Attribute("key").Value, e.Attribute("value").Value);
                    }
                    tasks.Add(ee.Attribute("TaskName").Value, properties);
                }
                list.Add(args.Attribute("StepName").Value, tasks);
            }
            return list;

        }

    }
}
