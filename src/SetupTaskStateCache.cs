/*
 * Lazily builds and keeps one state object per TaskState for a single task, so repeated lookups of
 * the same state return the same instance.
 */
using System.Collections.Concurrent;

namespace Kingdee.K3.Setup.Fx
{
    public class  SetupTaskStateCache
    {
        private SetupTaskBase task { get; set; }

        private ConcurrentDictionary<TaskState, ISetupTaskState> dicts = new ConcurrentDictionary<TaskState, ISetupTaskState>();

        internal SetupTaskStateCache(SetupTaskBase task)
        {
            this.task = task;
        }
        public ISetupTaskState this[TaskState state]
        {
            get 
            {
                // GetOrAdd may run the factory more than once under contention, but only one
                // result is stored and returned.
                return dicts.GetOrAdd(state, state1 => getISetupTaskStateImpl(state1));
            }
        }
        private ISetupTaskState getISetupTaskStateImpl(TaskState state)
        {
            switch(state)
            {
                case TaskState.NotInitialized:
                    return new SetupTaskStateNotInitialized(this.task);
                case TaskState.Waiting:
                    return new SetupTaskStateWaiting(this.task);
               case TaskState.Pending:
                    return new SetupTaskStatePending(this.task);
                case TaskState.Running:
                    return new SetupTaskStateRunning(this.task);
                case TaskState.Cancelled:
                    return new SetupTaskStateCancelled(this.task);
                case TaskState.Completed:
                    return new SetupTaskStateCompleted(this.task);
                default:
                    // Any value outside the six listed states maps to null, and GetOrAdd stores
                    // that null as well.
                    return null;
            }
        }
    }
}
