using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;

namespace Kingdee.K3.Setup.Fx
{
    /// <summary>
    /// 文件与系统工具
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// A read-only target is overwritten too when overwrite is set.
        /// </summary>
        public static void CopyFileSafe(string source, string target, bool overwrite)
        {
            if (overwrite && File.Exists(target))
                File.SetAttributes(target, FileAttributes.Normal);
            File.Copy(source, target, overwrite);
        }

        /// <summary>
        /// A missing file is skipped; with force a read-only file is deleted too.
        /// </summary>
        public static void DeleteFileSafe(string file, bool force)
        {
            if (!File.Exists(file))
                return;
            if (force)
                File.SetAttributes(file, FileAttributes.Normal);
            File.Delete(file);
        }

        /// <summary>
        /// Removes the empty folders under and including dir; folders that hold files stay.
        /// </summary>
        public static void DeleteEmptyDir(DirectoryInfo dir)
        {
            foreach (DirectoryInfo sub in dir.GetDirectories())
            {
                DeleteEmptyDir(sub);
            }
            if (!dir.EnumerateFileSystemInfos().Any())
                dir.Delete();
        }

        /// <summary>
        /// 重启本机
        /// </summary>
        public static void RebootLocalHost()
        {
            Process.Start(new ProcessStartInfo("shutdown", "/r /t 0") { CreateNoWindow = true, UseShellExecute = false });
        }
    }

    /// <summary>
    /// 依赖安装会话的工具
    /// </summary>
    public static class UtilityEx
    {
        public static string DoCommandWithOutput(SetupSession session, Command command)
        {
            return session.CurrentRuntime.DoCommandWithOutput(command);
        }

        public static void DoCommands(SetupSession session, Command[] commands)
        {
            session.CurrentRuntime.DoCommands(commands, session.Loger);
        }

        /// <summary>
        /// The Windows Installer holds the global mutex _MSIExecute while it runs an installation.
        /// </summary>
        public static bool InstallServiceIsBusy(SetupSession session)
        {
            bool busy;
            try
            {
                Mutex mutex;
                busy = Mutex.TryOpenExisting("Global\\_MSIExecute", out mutex);
                if (busy)
                    mutex.Dispose();
            }
            catch (UnauthorizedAccessException)
            {
                busy = true;
            }
            if (busy)
                session.Loger.Write(LogEntryReason.Warning, "Windows Installer is running another installation");
            return busy;
        }

        /// <summary>
        /// 读取HKEY_LOCAL_MACHINE默认视图下的值
        /// </summary>
        public static string ReadLMDefaultViewKey(SetupSession session, string subkey, string name)
        {
            return RegistryHelper.Read(RegistryHive.LocalMachine, RegistryView.Default, subkey, name);
        }
    }
}
