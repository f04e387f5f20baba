/*
 * Six state classes, one per TaskState, each bound to a task and deciding what Start and Cancel
 * mean in that state. Start initializes from NotInitialized, runs BeforeDo from Waiting and ImplDo
 * from Pending, and throws SetupException in Running, Cancelled and Completed. Cancel throws when
 * the task is not initialized or already cancelled, calls DoCancel while waiting, pending or
 * running, and rolls a completed task back through UnDo.
 */
namespace Kingdee.K3.Setup.Fx
{
    public class SetupTaskStateNotInitialized : ISetupTaskState
    {
        public SetupTaskBase task { get; set; }

        public SetupTaskStateNotInitialized(SetupTaskBase task)
        {
            this.task = task;
        }

        #region ISetupTaskState 成员

        public void Start()
        {
            // Runs Initialize, then either applies configured properties in quiet mode or shows
            // the task UI.
            task.DoInitialize();
        }

        public void Cancel()
        {
            throw new SetupException(string.Format("Can't cancel the task({0}) if it is not initialized", task.TaskName));
        }

        #endregion
    }
    public class SetupTaskStateWaiting : ISetupTaskState
    {
        public SetupTaskBase task { get; set; }

        public SetupTaskStateWaiting(SetupTaskBase task)
        {
            this.task = task;
        }

        #region ISetupTaskState 成员

        public void Start()
        {
            task.BeforeDo();
        }

        public void Cancel()
        {
            task.DoCancel();
        }

        #endregion
    }
    public class SetupTaskStatePending : ISetupTaskState
    {
        public SetupTaskBase task { get; set; }

        public SetupTaskStatePending(SetupTaskBase task)
        {
            this.task = task;
        }

        #region ISetupTaskState 成员

        public void Start()
        {
            task.ImplDo();
        }

        public void Cancel()
        {
            task.DoCancel();
        }

        #endregion
    }
    public class SetupTaskStateRunning:ISetupTaskState
    {
        public SetupTaskBase task { get; set; }

        public SetupTaskStateRunning(SetupTaskBase task)
        {
            this.task = task;
        }

        #region ISetupTaskState 成员

        public void Start()
        {
            // A running task can't be started again.
            throw new SetupException(string.Format("Can't run the task({0}) when it is running", task.TaskName));
        }

        public void Cancel()
        {
            task.DoCancel();
        }

        #endregion
    }
    public class SetupTaskStateCancelled:ISetupTaskState
    {
        public SetupTaskBase task { get; set; }

        public SetupTaskStateCancelled(SetupTaskBase task)
        {
            this.task = task;
        }

        #region ISetupTaskState 成员

        public void Start()
        {
            throw new SetupException(string.Format("Can't start the task({0}) if it is cancelled", task.TaskName));
        }

        public void Cancel()
        {
            // Cancelling twice is an error, not a no-op.
            throw new SetupException(string.Format("Can't cancell the task({0}) if it is cancelled", task.TaskName));
        }

        #endregion
    }
    public class SetupTaskStateCompleted:ISetupTaskState
    {
        public SetupTaskBase task { get; set; }

        public SetupTaskStateCompleted(SetupTaskBase task)
        {
            this.task = task;
        }

        #region ISetupTaskState 成员

        public void Start()
        {
            throw new SetupException(string.Format("Can't start the task({0}) if it is finished", task.TaskName));
        }

        public void Cancel()
        {
             // Cancelling after completion undoes the work; the default UnDo reports 0% and a
             // cancelled finish.
             task.UnDo();
        }

        #endregion
    }
}
