/*
 * Writes the setup's own text log and can also send the Windows Installer's log to the same path.
 * StartSetupLogging opens a writer, Write appends a line, and StopSetupLogging closes it. Every
 * use of the writer holds the sync lock, so lines from different threads do not interleave.
 * Without a writer, Write returns without doing anything. The two Windows Installer methods enable
 * and disable that engine's logging to this path. They do not touch the writer.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.WindowsInstaller;

namespace Kingdee.K3.Setup.Fx
{
    public enum LogEntryReason
    {
        None,
        Info,
        Warning,
        Error
    }

    /// <summary>
    /// 安装日志。A line per entry with time, reason and message; writes from any thread are kept
    /// whole.
    /// </summary>
    public class Log
    {
        private readonly object sync = new object();
        private readonly string path;
        /// <summary>
        /// Letters as used by msiexec's /l option; they are read only when StartWindowsInstallerLog
        /// is called.
        /// </summary>
        private readonly string msiLogModes;
        private StreamWriter writer;

        /// <param name="path">日志文件</param>
        /// <param name="msiLogModes">Windows Installer日志模式, the letters of msiexec's /l option</param>
        public Log(string path, string msiLogModes)
        {
            this.path = path;
            this.msiLogModes = msiLogModes;
        }

        public void StartSetupLogging(bool append)
        {
            lock (sync)
            {
                // Append keeps an earlier log, while Create empties it. The share flags let other
                // handles read, write or delete the file while this stream holds it.
                var stream = new FileStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
                // UTF-8 without a byte-order mark; AutoFlush writes each line to the file as soon
                // as Write returns.
                writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
            }
        }

        public void StopSetupLogging(bool deleteLog)
        {
            lock (sync)
            {
                if (writer != null)
                {
                    writer.Dispose();
                    // Clearing the writer makes later writes drop silently and makes a second Stop
                    // harmless.
                    writer = null;
                }
                // Deletes the file even if logging was never started; File.Delete does not throw
                // when the file is missing.
                if (deleteLog)
                    File.Delete(path);
            }
        }

        public void Write(LogEntryReason reason, string message)
        {
            Write(reason, message, null);
        }

        /// <summary>
        /// Entries written before StartSetupLogging or after StopSetupLogging are dropped.
        /// </summary>
        public void Write(LogEntryReason reason, string message, Exception exception)
        {
            lock (sync)
            {
                if (writer == null)
                    return;
                // Each line holds the local time to milliseconds, the reason name in brackets and
                // the message, then a space and the exception's full text when one is given.
                writer.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, reason, message,
                    exception == null ? "" : " " + exception);
            }
        }

        /// <summary>
        /// Has the Windows Installer log to this file with the modes given to the constructor.
        /// </summary>
        public void StartWindowsInstallerLog()
        {
            InstallLogModes modes = InstallLogModes.None;
            // Unknown letters are ignored. For example, "iwe" gives Info | Warning | Error. 'p',
            // 'v' and 'x' share bits with Progress, Initialize and Terminate, because the enum
            // defines them as aliases.
            foreach (char mode in msiLogModes)
            {
                switch (mode)
                {
                    case 'a': modes |= InstallLogModes.ActionStart; break;
                    case 'c': modes |= InstallLogModes.CommonData; break;
                    case 'e': modes |= InstallLogModes.Error; break;
                    case 'i': modes |= InstallLogModes.Info; break;
                    case 'm': modes |= InstallLogModes.FatalExit; break;
                    case 'o': modes |= InstallLogModes.OutOfDiskSpace; break;
                    case 'p': modes |= InstallLogModes.PropertyDump; break;
                    case 'r': modes |= InstallLogModes.ActionData; break;
                    case 'u': modes |= InstallLogModes.User; break;
                    case 'v': modes |= InstallLogModes.Verbose; break;
                    case 'w': modes |= InstallLogModes.Warning; break;
                    case 'x': modes |= InstallLogModes.ExtraDebug; break;
                }
            }
            Installer.EnableLog(modes, path);
        }

        public void StopWindowsInstallerLog(bool deleteLog)
        {
            // InstallLogModes.None with no path turns the installer log off.
            Installer.EnableLog(InstallLogModes.None, null);
            if (deleteLog)
                File.Delete(path);
        }
    }
}
