using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.WindowsInstaller;

namespace Kingdee.K3.Setup.Fx
{
    public partial class MSIInstaller
    {
        /// <summary>
        /// 正在安装的安装包所在目录, where a source file the installer misses is fetched to.
        /// </summary>
        private string packageDirectory;

        /// <summary>
        /// Fetches the file from the setup media (the setup's base directory and its folders) into
        /// the folder of the package being installed, on a background thread. DownloadCompleted is
        /// set when done, also when no such file was found, so the installer retries once.
        /// </summary>
        private void queueFileForDownloadOnBehalfOfMSI(string fileName)
        {
            DownloadCompleted = false;
            string targetDirectory = packageDirectory;
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    string source = Directory.EnumerateFiles(AppDomain.CurrentDomain.BaseDirectory, fileName, SearchOption.AllDirectories).FirstOrDefault();
                    if (source == null || string.IsNullOrEmpty(targetDirectory))
                    {
                        Loger.Write(LogEntryReason.Warning, string.Format("File {0} is not found on the setup media", fileName));
                        return;
                    }
                    Utility.CopyFileSafe(source, Path.Combine(targetDirectory, fileName), true);
                    Loger.Write(LogEntryReason.Info, string.Format("File {0} is copied to {1}", source, targetDirectory));
                }
                catch (Exception ex)
                {
                    Loger.Write(LogEntryReason.Error, ex.Message, ex);
                }
                finally
                {
                    DownloadCompleted = true;
                }
            });
        }

        /// <summary>
        /// Names the action and the installed product's package for the error messages, and its
        /// source folder for missing files.
        /// </summary>
        private void BeginProductAction(ProductActionState state, string productCode)
        {
            ActionState = state;
            PackageBaseName = Path.GetFileNameWithoutExtension(Installer.ProductInfo(productCode, InstallProperty.PackageName));
            packageDirectory = Installer.ProductInfo(productCode, InstallProperty.InstallSource);
        }
    }
}
