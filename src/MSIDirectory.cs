/*
 * Walks up a directory chain to find the folder that a component's files are grouped under for
 * space counting.
 */
using System;

namespace Kingdee.K3.Setup.Fx
{
    /// <summary>
    /// MSI Directory定义
    /// </summary>
    [Serializable]
    public class MSIDirectory
    {
        /// <summary>
        /// 目录名称
        /// </summary>
        public string DirectoryName;

        /// <summary>
        /// 该目录的父目录
        /// </summary>
        public MSIDirectory ParentDirectory;

        /// <summary>
        /// 获取该目录的最顶级子目录
        /// </summary>
        /// <returns></returns>
        public MSIDirectory GetTopDirectory()
        {
            MSIDirectory d = this;
            while (d != null)
            {
                if (d.DirectoryName == "INSTALLDIR")
                    break;

                // For TARGETDIR > ProgramFiles > App > bin, a walk from bin stops at ProgramFiles,
                // the child of TARGETDIR. If INSTALLDIR is met first, INSTALLDIR is returned.
                if (d.ParentDirectory == null || d.ParentDirectory.DirectoryName == "TARGETDIR")
                    break;

                d = d.ParentDirectory;
            }
            return d;
        }
    }
}
