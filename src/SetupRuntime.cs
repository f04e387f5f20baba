/*
 * Owns process-level services for the installer: the WPF application and main window, the child
 * processes it launches, background tasks and the UI thread's culture. Commands run as external
 * processes, either singly with captured output or in batches through ImplDoCommands, which
 * reports begin, output and completion through each Command's events. Processes from StartCommand
 * are tracked until they exit. Stop, Exit and Dispose cancel the shared token, kill tracked
 * processes and any process whose name contains msiexec. Work passed to DoPIWorkSync or
 * StartAsynWork is bound to that token, so once it is cancelled, new work does not run its action.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Windows;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using System.Linq;

namespace Kingdee.K3.Setup.Fx
{
    public class SetupRuntime : IDisposable, IChangeCulture
    {
        /// <summary>
        /// Must be constructed on the UI thread, because the current thread is stored as UIThread
        /// and ChangeCulture sets that thread's culture. The handler is added to the process-wide
        /// UnobservedTaskException event.
        /// </summary>
        public SetupRuntime(Application app)
        {
            this.UIThread = Thread.CurrentThread;
            this.application = app;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
        }

        /// <summary>
        /// Rethrows the unobserved task's AggregateException from inside the event handler.
        /// </summary>
        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            throw e.Exception;
        }

        /// <summary>
        /// Does not wait for the process. A started process is tracked so that Stop and Exit can
        /// kill it. Process.Start may return null when no new process is created, and then nothing
        /// is tracked.
        /// </summary>
        public void StartCommand(string command, string args)
        {
            ProcessStartInfo info = new ProcessStartInfo(command, args);
            Process p = Process.Start(info);
            if (p != null)
            {
                AddProcess(p);
            }
        }

        /// <summary>
        /// Runs one command and returns its standard output. With Wait set, output is read to the
        /// end before WaitForExit, so a full pipe cannot stall the child. Without Wait, it waits at
        /// most one second and returns an empty string, since output is never read. The
        /// after-executed event fires with sequence 0.
        /// </summary>
        internal string DoCommandWithOutput(Command command)
        {
            StringBuilder sb = new StringBuilder();
            using (Process p = new Process())
            {
                ProcessStartInfo info = new ProcessStartInfo(command.FileName, command.Argument);
                if (command.HideWindow)
                {
                    info.WindowStyle = ProcessWindowStyle.Hidden;
                    info.CreateNoWindow = true;
                }
                info.UseShellExecute = false;
                info.RedirectStandardOutput = true;
                p.StartInfo = info;
                p.Start();
                if (command.Wait)
                {
                    using (StreamReader sr = p.StandardOutput)
                    {
                        sb.AppendLine(sr.ReadToEnd());
                    }
                    p.WaitForExit();
                }
                else
                {
                    p.WaitForExit(1000);
                }
                p.Close();
                command.RiaseAfterExcutedEvent(sb.ToString(), 0);
            }
            return sb.ToString();
        }

        public void DoCommands(Command[] commands, Log loger = null)
        {
            ImplDoCommands(commands, loger);
        }
        /// <summary>
        /// Static cursor set at the start of each loop iteration and read together with CurCommand
        /// by p_OutputDataReceived to label streamed lines.
        /// </summary>
        private static int CurComandSeq = 0;
        /// <summary>
        /// Runs commands strictly in order, and each one exits before the next starts. Events use
        /// 1-based sequence numbers; for example, the third command raises its begin, executing and
        /// after events with 3. With a logger, a FileName that is not an existing file is logged as
        /// an error and skipped without raising any event. Without a logger, the start is attempted
        /// anyway.
        /// </summary>
        public static void ImplDoCommands(Command[] commands, Log loger = null)
        {
            for (int i = 0; i < commands.Length; i++)
            {
                CurCommand = commands[i];
                CurComandSeq = i;

                ProcessStartInfo info = new ProcessStartInfo(commands[i].FileName, commands[i].Argument);
                if (loger != null)
                {
                    if (!File.Exists(commands[i].FileName))
                    {
                        loger.Write(LogEntryReason.Error, string.Format("File cann't found out：{0}", commands[i].FileName));
                        continue;
                    }
                }
                // Only hidden commands redirect output and turn off shell execute. For visible
                // ones, nothing is read, so the after event receives an empty string.
                if (commands[i].HideWindow)
                {
                    info.WindowStyle = ProcessWindowStyle.Hidden;
                    info.CreateNoWindow = true;
                    info.UseShellExecute = false;
                    info.RedirectStandardOutput = true;
                }
                commands[i].RiaseBeginExcutedEvent("", (i + 1));
                using (Process p = new Process())
                {
                    p.StartInfo = info;
                    // With OnTimeOutPut set, lines arrive through p_OutputDataReceived as they are
                    // written. Otherwise the whole output is read after the start and raised as
                    // one executing event.
                    if (commands[i].OnTimeOutPut)
                    {
                        p.OutputDataReceived += new DataReceivedEventHandler(p_OutputDataReceived);
                    }
                    p.Start();
                    StringBuilder sb = new StringBuilder();
                    if (!commands[i].OnTimeOutPut)
                    {
                        if (info.RedirectStandardOutput)
                        {
                            using (StreamReader sr = p.StandardOutput)
                            {

                                string str = sr.ReadToEnd();
                                sb.AppendLine(str);
                                commands[i].RiaseExcutingEvent(str, (i + 1));
                            }
                        }
                    }
                    else
                    {
                        p.BeginOutputReadLine();
                    }
                    p.WaitForExit();
                    p.Close();
                    if (loger != null)
                    {
                        string arg = info.Arguments;
                        // Masks the first Password= value, up to whitespace or the end, before
                        // logging. For example, "a Password=x1 b" is logged as "a
                        // Password=******** b".
                        var match = System.Text.RegularExpressions.Regex.Match(arg, @"(?<all>Password=(?<pwd>.*?)(\s|$))", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        if (match.Success)
                        {
                            arg = arg.Replace(match.Groups["all"].Value, "Password=******** ");
                        }
                        loger.Write(LogEntryReason.Info, string.Format("invoke command line [\"{0}\" {1}] sucsessfully!", info.FileName, arg));
                    }
                    commands[i].RiaseAfterExcutedEvent(sb.ToString(), (i + 1));
                }
            }
        }

        /// <summary>
        /// Follows the same sequence as the other overload, but sleeps eight seconds after each
        /// start. action is then called once per command, after output handling and before
        /// WaitForExit.
        /// </summary>
        public static void ImplDoCommands(Command[] commands, Action action, Log loger = null)
        {
            for (int i = 0; i < commands.Length; i++)
            {
                CurCommand = commands[i];
                CurComandSeq = i;

                ProcessStartInfo info = new ProcessStartInfo(commands[i].FileName, commands[i].Argument);
                if (loger != null)
                {
                    if (!File.Exists(commands[i].FileName))
                    {
                        loger.Write(LogEntryReason.Error, string.Format("File cann't found out：{0}", commands[i].FileName));
                        continue;
                    }
                }
                if (commands[i].HideWindow)
                {
                    info.WindowStyle = ProcessWindowStyle.Hidden;
                    info.CreateNoWindow = true;
                    info.UseShellExecute = false;
                    info.RedirectStandardOutput = true;
                }
                commands[i].RiaseBeginExcutedEvent("", (i + 1));
                using (Process p = new Process())
                {
                    p.StartInfo = info;
                    if (commands[i].OnTimeOutPut)
                    {
                        p.OutputDataReceived += new DataReceivedEventHandler(p_OutputDataReceived);
                    }
                    p.Start();
                    Thread.Sleep(8000);
                    StringBuilder sb = new StringBuilder();
                    if (!commands[i].OnTimeOutPut)
                    {
                        if (info.RedirectStandardOutput)
                        {
                            using (StreamReader sr = p.StandardOutput)
                            {

                                string str = sr.ReadToEnd();
                                sb.AppendLine(str);
                                commands[i].RiaseExcutingEvent(str, (i + 1));
                            }
                        }
                    }
                    else
                    {
                        p.BeginOutputReadLine();
                    }

                    action();
                    p.WaitForExit();
                    p.Close();
                    if (loger != null)
                    {
                        string arg = info.Arguments;
                        var match = System.Text.RegularExpressions.Regex.Match(arg, @"(?<all>Password=(?<pwd>.*?)(\s|$))", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        if (match.Success)
                        {
                            arg = arg.Replace(match.Groups["all"].Value, "Password=******** ");
                        }
                        loger.Write(LogEntryReason.Info, string.Format("invoke command line [\"{0}\" {1}] sucsessfully!", info.FileName, arg));
                    }
                    commands[i].RiaseAfterExcutedEvent(sb.ToString(), (i + 1));
                }
            }
        }

        /// <summary>
        /// Skips null and empty lines, so the end-of-stream null is not forwarded. Each line is
        /// raised as an executing event on the current CurCommand with its 1-based sequence.
        /// </summary>
        static void p_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Data))
            {
                CurCommand.RiaseExcutingEvent(e.Data, CurComandSeq + 1);
            }
        }

        private static Command CurCommand;

        private Application application = null;

        ISetupWindow mainWindow = null;

        /// <summary>
        /// Keyed by process id. AddProcess fills it and ProcessExited removes entries.
        /// </summary>
        ConcurrentDictionary<int, Process> processes = new ConcurrentDictionary<int, Process>();

        CancellationTokenSource tokenSource = new CancellationTokenSource();

        /// <summary>
        /// AddOrUpdate replaces an entry under a reused id. Exited is attached before
        /// EnableRaisingEvents, so the handler is in place before the event can fire.
        /// </summary>
        private void AddProcess(Process p)
        {
            processes.AddOrUpdate(p.Id, p, (int id, Process proc) => p);
            p.Exited += new EventHandler(ProcessExited);
            p.EnableRaisingEvents = true;
        }

        private void ProcessExited(object sender, EventArgs e)
        {
            Process p = sender as Process;
            processes.TryRemove(p.Id, out p);
        }

        /// <summary>
        /// mainWindow is stored first so that Stop can close it. Application.Run blocks until the
        /// application shuts down.
        /// </summary>
        public void ShowMainWindow(ISetupWindow win)
        {
            this.mainWindow = win;
            application.Run(win as Window);
        }

        /// <summary>
        /// True if any tracked process has not yet exited.
        /// </summary>
        internal bool HasRuningProcess
        {
            get
            {
                return (from keypair in this.processes
                        where !keypair.Value.HasExited
                        select keypair).Count() > 0;
            }
        }

        /// <summary>
        /// Runs under a lock on this instance. Any exception ends the sequence silently, and the
        /// remaining steps are skipped.
        /// </summary>
        public void Stop()
        {
            try
            {
                lock (this)
                {
                    this.tokenSource.Cancel();
                    if (mainWindow != null)
                        mainWindow.Close();
                    foreach (KeyValuePair<int, Process> kvp in this.processes)
                    {
                        if (!kvp.Value.HasExited) kvp.Value.Kill();
                    }
                    this.KillMsiexce();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Like Stop, but leaves the window to Application.Shutdown with exit code 0. On failure,
        /// it logs the message through SetupSession and shuts down with exit code 1.
        /// </summary>
        public void Exit()
        {
            try
            {
                lock (this)
                {
                    tokenSource.Cancel();
                    foreach (KeyValuePair<int, Process> kvp in processes)
                    {
                        if (!kvp.Value.HasExited) kvp.Value.Kill();
                    }
                    this.KillMsiexce();
                    Application.Current.Shutdown(0);
                }
            }
            catch (Exception ex)
            {
                SetupSession.Current.Loger.Write(LogEntryReason.Info, "Exit App Erro:" + ex.Message);
                Application.Current.Shutdown(1);
            }
        }

        /// <summary>
        /// Matches process names by case-insensitive substring against every process on the
        /// machine, not only those this runtime started. Kill failures are ignored.
        /// </summary>
        private void KillMsiexce()
        {
            Process[] ps = Process.GetProcesses();
            foreach (Process p in ps)
            {
                if (p.ProcessName.IndexOf("msiexec", StringComparison.CurrentCultureIgnoreCase) > -1)
                {
                    try
                    { p.Kill(); }
                    catch { }
                }
            }
        }

        public Thread UIThread { get; private set; }

        /// <summary>
        /// RunSynchronously runs the action on the calling thread and returns when the action ends.
        /// </summary>
        public void DoPIWorkSync(Action action)
        {
            Task task = new Task(action, this.tokenSource.Token);
            task.RunSynchronously();
        }

        /// <summary>
        /// The continuation fires only when the task faults and passes the task's
        /// AggregateException to exhandler. Success and cancellation call nothing. Reading
        /// task.Exception there marks the exception observed.
        /// </summary>
        public void StartAsynWork(Action action, Action<Exception> exhandler)
        {
            Task task = new Task(action, this.tokenSource.Token);
            task.ContinueWith(t =>
            {
                exhandler(task.Exception);
            }, TaskContinuationOptions.OnlyOnFaulted);
            task.Start();
        }

        /// <summary>
        /// Sets both culture and UI culture on the stored UI thread, not on the caller's thread.
        /// </summary>
        public void ChangeCulture(System.Globalization.CultureInfo culture)
        {
            UIThread.CurrentCulture = culture;
            UIThread.CurrentUICulture = culture;
        }

        /// <summary>
        /// Disposing is the same as calling Stop: the window closes and tracked and msiexec
        /// processes are killed.
        /// </summary>
        public void Dispose()
        {
            this.Stop();
        }
        private string RunScript(string scriptText)
        {
            return null;
        }
    }
}
