/*
 * Base for a setup step, which runs as one ISetupTask over its own weighted collection of tasks.
 * Start and Cancel forward to the task under that collection's cursor, and Progress reads the
 * collection's weighted total. Every progress event from the collection is re-raised with the step
 * as sender. The session comes from the static SetupSession.Current, and the process is the one
 * passed to the constructor.
 */
using System;
using System.Windows.Controls;
using Kingdee.K3.Setup.Fx;


namespace Kingdee.K3.Setup.Fx
{
    /// <summary>
    /// 安装步骤的基类,每一个步骤都会包含1个或多个任务
    /// </summary>
    public abstract class SetupStepBase : ISetupTask
    {
        // Collection of ordered setup actions being orchestrated.
        internal SetupActionCollection<SetupTaskBase> SetupTasks { get; set; }

        /// <summary>
        /// Private, so every step goes through the public constructor, which chains here before
        /// storing the parent; the forwarding handler is wired once per step.
        /// </summary>
        private SetupStepBase()
        {
            SetupTasks = new SetupActionCollection<SetupTaskBase>();

            SetupTasks.ProgressChanged += (sender, e) =>
            {
                EventHandlerHelper.Fire<ProgressEventArgs>(ProgressChanged,this, e);
            };
        }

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
                return ParentProcess;
            }
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="parent">所在的安装过程</param>
        public SetupStepBase(SetupProcess parent)
            : this()
        {
            this.ParentProcess = parent;
        }

        /// <summary>
        /// 所在的安装过程
        /// </summary>
        public SetupProcess ParentProcess { get; private set; }

        public event EventHandler<TaskFinishEventArgs> Finished;

        public event EventHandler<ProgressEventArgs> ProgressChanged;

        public int Progress
        {
            get { return this.SetupTasks.Progress; }
        }

        public void Start()
        {
            CurrentSession.Loger.Write(LogEntryReason.Info, "Start Step " + TaskName);
            this.SetupTasks.Start();
        }

        /// <summary>
        /// Failures while cancelling go to ExceptionHandler with the parent process instead of
        /// propagating; Start has no such guard.
        /// </summary>
        public void Cancel()
        {
            try
            {
                CurrentSession.Loger.Write(LogEntryReason.Info, "Cancel Step " + TaskName);
                this.SetupTasks.Cancel();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleEx(this.ParentProcess, ex);
            }
        }


        #region ISetupTask 成员

        public string TaskName { get; set; }

        #endregion
    }
}
