/*
 * Describes site entries and package directories through XML-mapped classes, and turns a
 * DynamicLink directory into MSI components. GetComponents walks the folder under a base path and
 * creates one component per file. Each component takes the link's attributes: .kdpkg files receive
 * the extraction, patch, package-tool and sequence settings, while .exe, .msi and .bat files
 * receive the process-execution flag and arguments.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Kingdee.K3.Setup.Fx
{
    [Serializable]
    public class CreateSiteInfo
    {
        public CreateSiteInfo()
        {

        }

        [XmlAttribute("SiteInfoFile")]
        public string SiteInfoFile { get; set; }

        [XmlAttribute("SiteID")]
        public string SiteID { get; set; }

        [XmlText]
        public string SiteName { get; set; }

        public int Seq { get; set; }
    }

    [Serializable]
    public class DynamicLink
    {
        internal const string PackagesPath = @"ManageSite\App_Data\Packages";

        [XmlText]
        public string Directory { get; set; }

        [XmlAttribute("TopDirectory")]
        public string TopDirectory { get; set; }

        //因为要下载的包不能放databse目录下，无法使用该属性，增加该属性表示是下载包，需要解压到ExtractedPath指向的目录
        [XmlAttribute("PkgExtracted")]
        public bool PkgExtracted { get; set; }

        [XmlAttribute("ExtratedPath")]
        public string ExtratedPath { get; set; }

        [XmlAttribute("ProcessExecute")]
        public bool ProcessExecute { get; set; }

        [XmlAttribute("ProcessArgs")]
        public string ProcessArgs { get; set; }

        [XmlAttribute("IsPatch")]
        public bool IsPatch { get; set; }

        [XmlAttribute("IsPackageTool")]
        public bool IsPackageTool { get; set; }

        [XmlAttribute("Seq")]
        public int Seq { get; set; }

        [XmlAttribute("SupperExtracted")]
        public bool SupperExtracted { get; set; }

        /// <summary>
        /// The Directory value is trimmed and combined with basePath. A null Directory fails at
        /// Trim, and a folder that does not exist fails when GetPackages lists its files.
        /// </summary>
        public MSIComponentCollection GetComponents(string basePath)
        {
            var segment = new List<MSIComponent>();
            segment.AddRange(GetPackages(new System.IO.DirectoryInfo(System.IO.Path.Combine(basePath, Directory.Trim()))));
            return new MSIComponentCollection(segment);
        }

        /// <summary>
        /// Walks depth-first: a folder's own files are added before those of each subfolder, in the
        /// order GetFiles and GetDirectories return them. ComponentId is a fresh GUID per file, so
        /// repeated calls give different ids for the same file.
        /// </summary>
        private List<MSIComponent> GetPackages(System.IO.DirectoryInfo dir)
        {
            var segment = new List<MSIComponent>();
            foreach (var t in dir.GetFiles())
            {
                // A blank or whitespace TopDirectory falls back to the ManageSite packages path
                // constant. The three flags start false and are set only by the extension checks
                // below.
                var component = new MSIComponent()
                {
                    ComponentId = Guid.NewGuid().ToString(),
                    ComponentName = t.FullName,
                    FileSize = t.Length,
                    TopDirectory =
                        new MSIDirectory()
                        {
                            DirectoryName =
                                String.IsNullOrWhiteSpace(TopDirectory) ? PackagesPath : TopDirectory
                        },
                    IsProcess = false,
                    IsPatch = false,
                    IsPackageTool = false
                };
                // Extensions are matched without regard to case, so a name ending in .KDPKG also
                // qualifies.
                if (component.ComponentName.EndsWith(".kdpkg", StringComparison.CurrentCultureIgnoreCase))
                {
                    component.Extracted = PkgExtracted;
                    component.ExtratedPath = ExtratedPath;
                    component.SupperExtracted = SupperExtracted;
                    // Example: a 10 MB package with PkgExtracted set is counted as 30 MB, while
                    // without the flag its real length is kept.
                    if ( PkgExtracted )
                    {
                        component.FileSize = component.FileSize * 3;//兼容旧的离线包，第一次解压可能有误差
                    }
                    component.IsPatch = IsPatch;
                    component.IsPackageTool = IsPackageTool;
                    component.Seq = Seq;
                }

                //执行标记
                if (component.ComponentName.EndsWith(".exe", StringComparison.CurrentCultureIgnoreCase)
                    || component.ComponentName.EndsWith(".msi", StringComparison.CurrentCultureIgnoreCase)
                    || component.ComponentName.EndsWith(".bat", StringComparison.CurrentCultureIgnoreCase))
                {
                    component.IsProcess = ProcessExecute;
                    component.ProcessArgs = ProcessArgs;
                }
                segment.Add(component);
            }

            foreach (var t in dir.GetDirectories())
            {
                segment.AddRange(GetPackages(t));
            }

            return segment;
        }
    }

}
