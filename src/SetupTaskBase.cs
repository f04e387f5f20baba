/*
 * Base for one setup task, driven through a state machine whose per-state behaviour lives in
 * objects from SetupTaskStateCache. Start walks the task forward from NotInitialized through
 * Waiting and Pending to Running, stopping early where a phase needs the user. Cancel delegates to
 * the current state and then marks the task Cancelled. Subclasses supply validation, the optional
 * UI control and the Do, BeforeDo and AfterDo hooks, and report back through ReportProgress and
 * ReportFinished, which update Progress and Status and raise events. Any exception in Start or
 * Cancel goes to ExceptionHandler with the owning process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;

namespace Kingdee.K3.Setup.Fx
{
    /// <summary>
    /// 任务基类,每一个安装步骤都有一个或多个任务
    /// </summary>
    public abstract class SetupTaskBase : ISetupTask
    {
        private SetupTaskStateCache states;
        private TaskState status = TaskState.NotInitialized;
        private bool isRuningOtherProcess = false;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="parent">所在的步骤</param>
        public SetupTaskBase(SetupStepBase parent)
        {
            this.ParentStep = parent;
            // The cache hands out state objects bound to this task; each is built the first time
            // its state is needed.
            states = new SetupTaskStateCache(this);
        }

        internal Dictionary<string, string> Properties { get; private set; }

        public abstract bool IsAutomatic { get; }

        public abstract bool IsValid { get; }

        protected internal abstract UserControl UIControl { get; }

        /// <summary>
        /// 包含该任务的安装步骤
        /// </summary>
        public SetupStepBase ParentStep { get; private set; }


        public SetupSession CurrentSession
        {
            get
            {
                return SetupSession.Current;
            }
        }
        public SetupProcess CurrentProcess
        {
            get
            {
                return ParentStep.ParentProcess;
            }
        }
        public SetupStepBase CurrentStep
        {
            get
            {
                return ParentStep;
            }
        }

        /// <summary>
        /// Looks up the step's entry by the step's TaskName, then this task's entry by its own
        /// TaskName. A null table or any missing key gives a new empty dictionary.
        /// </summary>
        private Dictionary<string, string> GetProperties()
        {
            if (CurrentSession.ProcessSetupProperties == null) return new Dictionary<string, string>();
            Dictionary<string, Dictionary<string, string>> steptasklist;
            if (CurrentSession.ProcessSetupProperties.TryGetValue(CurrentStep.TaskName, out steptasklist))
            {
                Dictionary<string, string> tasklist;
                if (steptasklist.TryGetValue(TaskName, out tasklist))
                {
                    return tasklist;
                }
            }
            return new Dictionary<string, string>();
        }
        public event EventHandler<ProgressEventArgs> ProgressChanged;

        public event EventHandler<TaskFinishEventArgs> Finished;

        public event EventHandler<TaskStatusChangeEventArgs> StatusChanged;

        public event EventHandler<BusyEventArgs> OnRuningChanged;

        public TaskState Status
        {
            get { return status; }
            // Fires StatusChanged only on a real change. Start writes the status field directly,
            // so its transitions raise no StatusChanged; ReportFinished, Cancel and ResetStatus go
            // through this setter.
            private set
            {
                if (status != value)
                {
                    var oldStatus = status;
                    status = value;
                    EventHandlerHelper.Fire<TaskStatusChangeEventArgs>(StatusChanged, this,
                        new TaskStatusChangeEventArgs(oldStatus, status));
                }
            }
        }
        /// <summary>
        /// The state object for the current Status. It follows Status, so it has to be read again
        /// after each change.
        /// </summary>
        private ISetupTaskState currentState
        {
            get { return states[Status]; }
        }

        public bool IsRuning
        {
            get
            {
                return this.isRuningOtherProcess;
            }
            // Raises OnRuningChanged only when the flag actually flips.
            protected internal set
            {
                if (this.isRuningOtherProcess != value)
                {
                    this.isRuningOtherProcess = value;
                    EventHandlerHelper.Fire<BusyEventArgs>(this.OnRuningChanged, this, new BusyEventArgs(this.isRuningOtherProcess));
                }
            }
        }

        /// <summary>
        /// Reads through the parent step and its process, so both must be set before this is used.
        /// </summary>
        public NavigationSetting NavSettings
        {
            get
            {
                return CurrentProcess.MainWindow.CurrentNavSettings;
            }
        }

        /// <summary>
        /// Trace: a non-automatic task in an interactive run needs two calls. The first initializes
        /// and stops at Waiting. The second runs BeforeDo, becomes Pending if valid, then runs
        /// ImplDo. With the default Do, ReportFinished sets Completed, so the task never becomes
        /// Running.
        /// </summary>
        public void Start()
        {
            try
            {
                if (this.status == TaskState.NotInitialized)
                {
                    CurrentSession.Loger.Write(LogEntryReason.Info, string.Format("Start Setup Task({0})", TaskName));
                    // For NotInitialized the state object runs DoInitialize.
                    this.currentState.Start();
                    this.status = TaskState.Waiting;
                    CurrentSession.Loger.Write(LogEntryReason.Info, string.Format("State change to:Waiting({0})", TaskName));
                    // Interactive runs of non-automatic tasks stop here after the UI is shown and
                    // wait for a second Start; automatic tasks and quiet installs go straight on.
                    if (!this.RunBeforeDoFirst && !CurrentSession.Quiet) 
                    {
                        return;
                    }
                }

                if (this.status == TaskState.Waiting)
                {
                    // Automatic valid tasks reach Pending without calling the Waiting state's
                    // Start, so BeforeDo is not run on this path.
                    if (this.RunBeforeDoFirst && this.IsValid)
                    {
                        status = TaskState.Pending;
                        CurrentSession.Loger.Write(LogEntryReason.Info, string.Format("State change to:Pending-1({0})", TaskName));
                    }
                    else
                    {
                        // The Waiting state's Start runs BeforeDo. The task becomes Pending only
                        // if valid; otherwise it stays Waiting and the Pending block below is
                        // skipped, though the log line is still written.
                        this.currentState.Start();
                        if(this.IsValid)
                            status = TaskState.Pending;
                        CurrentSession.Loger.Write(LogEntryReason.Info, string.Format("State change to:Pending-2({0})", TaskName));
                    }
                }

                if (this.status == TaskState.Pending)
                {
                    if (this.IsValid && this.status != TaskState.Cancelled && this.status != TaskState.Completed)
                    {
                        // Runs ImplDo, that is Do then AfterDo, synchronously. A finish reported
                        // during Do stands; a task still Pending after it returns is Running.
                        this.currentState.Start();

                        if (status == TaskState.Pending)
                        {
                            status = TaskState.Running;
                            CurrentSession.Loger.Write(LogEntryReason.Info, string.Format("State change to:Running({0})", TaskName));
                        }
                    }
                }

                //执行无人值守安装时，一旦有问题立即抛出异常
                if (CurrentSession.Quiet && !IsValid)
                {
                    // In quiet installs a task left invalid becomes a SetupException; the catch
                    // below passes it to ExceptionHandler like any other failure.
                    throw new SetupException(string.Format("执行无人值守安装时，任务{0}验证失败", TaskName));
                }
            }
            catch (Exception ex)
            {
               
                ExceptionHandler.HandleEx(this.ParentStep.ParentProcess, ex);
            }
        }

        public void Cancel()
        {
            try
            {
                // What cancelling does depends on the state. NotInitialized and Cancelled throw,
                // leaving Status unchanged. Waiting, Pending and Running call DoCancel, and
                // Completed calls UnDo. Either call ends in ReportFinished with the cancelled flag
                // set, so the assignment below usually finds Status already Cancelled and raises
                // nothing.
                this.currentState.Cancel();
                this.Status = TaskState.Cancelled;
            }
            catch (Exception ex)
            {
                
                ExceptionHandler.HandleEx(this.ParentStep.ParentProcess, ex);
            }
        }

        /// <summary>
        /// Set only by ReportProgress; holds the percent last reported by this task itself.
        /// </summary>
        public int Progress { get; private set; }

        #region ISetupTask 成员

        public string TaskName { get; set; }

        #endregion

        /// <summary>
        /// ShowTaskUI显示之前Task的配置与初始化
        /// </summary>
        internal void DoInitialize()
        {
            //代码中配置Track默认配置值、外部传入Track配置值、清单中配置Track配置值
            Initialize();

            // In quiet mode, values from the session's property table overwrite those set in
            // Initialize and no UI is shown. Otherwise a task with a control hands it to the
            // process to display.
            if (CurrentSession.Quiet)
            {
                AssignProperties(this.GetProperties());//强制替换配置值
            }
            else if (UIControl != null)
            {
                this.ParentStep.ParentProcess.ShowTaskUI(this.UIControl);//带界面的任务
            }

            AfterShowTaskUI();
        }

        protected virtual void Initialize() { }
        protected virtual void AfterShowTaskUI() { }

        protected internal virtual void ReportProgress(object sender, ProgressEventArgs e)
        {
            // Stores the percent before firing, so handlers reading Progress see the new value.
            this.Progress = e.Progress;
            EventHandlerHelper.Fire<ProgressEventArgs>(ProgressChanged, sender, e);
        }

        protected internal virtual void ReportFinished(object sender, TaskFinishEventArgs e)
        {
            // The cancelled flag picks the final state; the Status setter raises StatusChanged
            // before Finished is fired.
            this.Status = e.BeCancelled ? TaskState.Cancelled : TaskState.Completed;
            EventHandlerHelper.Fire<TaskFinishEventArgs>(Finished, sender, e);
        }

        /// <summary>
        /// 任务执行前，优先处理
        /// </summary>
        protected internal virtual void BeforeDo() { }
        /// <summary>
        /// 任务执行中逻辑
        /// </summary>
        protected internal virtual void ImplDo()
        {
            this.Do();
            AfterDo();
        }

        /// <summary>
        /// 任务执行后,还原BeforeDo的变更
        /// </summary>
        protected virtual void AfterDo() { }

        protected internal virtual void Do()
        {
            // Default work: reports 100% and a non-cancelled finish, which sets Status to
            // Completed.
            ReportProgress(this, new ProgressEventArgs(100, "Done", "MSIPackage"));
            ReportFinished(this, new TaskFinishEventArgs(false, "MSIPackage"));
        }

        protected internal virtual void UnDo()
        {
            // Reports 0% and a cancelled finish, so Status ends Cancelled.
            ReportProgress(this, new ProgressEventArgs(0, "Removed", "MSIPackage"));
            ReportFinished(this, new TaskFinishEventArgs(true, "MSIPackage"));
        }
        protected internal virtual void DoCancel()
        {
            ReportProgress(this, new ProgressEventArgs(0, "Cancelled", "MSIPackage"));
            ReportFinished(this, new TaskFinishEventArgs(true, "MSIPackage"));
        }
        /// <summary>
        /// By default manual tasks are repeatable and automatic ones are not.
        /// </summary>
        protected internal virtual bool Repeatable
        {
            get { return !this.IsAutomatic; }
        }

        /// <summary>
        /// Automatic tasks run straight through in one Start call; see the branches in Start.
        /// </summary>
        protected internal virtual bool RunBeforeDoFirst
        {
            get { return this.IsAutomatic; }
        }

        protected internal virtual void AssignProperties(Dictionary<string, string> props)
        {
        }

        protected internal virtual void ResetStatus()
        {
            // Returns to NotInitialized through the setter, so StatusChanged fires and the next
            // Start initializes again; progress goes back to 0.
            this.Status = TaskState.NotInitialized;
            ReportProgress(this, new ProgressEventArgs(0, "", "MSIPackage"));
        }
    }

    /// <summary>
    /// Old and new status of one transition.
    /// </summary>
    public class TaskStatusChangeEventArgs : EventArgs
    {
        public TaskStatusChangeEventArgs(TaskState from, TaskState to)
        {
            this.From = from;
            this.To = to;
        }

        public TaskState From { get; private set; }

        public TaskState To { get; private set; }
    }

    /// <summary>
    /// Carries the new value of IsRuning.
    /// </summary>
    public class BusyEventArgs : EventArgs
    {
        public bool IsBusy { get; private set; }

        public BusyEventArgs(bool isBusy)
        {
            this.IsBusy = isBusy;
        }
    }
}
