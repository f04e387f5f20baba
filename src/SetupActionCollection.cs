/*
 * Keeps an ordered list of setup actions, each with a weight, and a cursor over it for
 * page-by-page navigation. The Go methods move the cursor and raise ActionChanged with the old and
 * new index, while Start and Cancel act only on the action under the cursor. Append hooks each
 * action's ProgressChanged, so any child update is re-raised as this collection's ProgressChanged
 * carrying the weighted overall percent. Total weight is recalculated on each Append, and Progress
 * recomputes the weighted sum on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.K3.Setup.Fx
{
    internal class SetupActionCollection<T>:IEnumerable<SetupActionWrapper<T>> where T: ISetupTask
    {
        /// <summary>
        /// Static, so one lock object is shared by all collections of the same T; it guards the
        /// weight sums below.
        /// </summary>
        private static object sync1 = new object();
        private static object sync2 = new object();

        private List<SetupActionWrapper<T>> list = new List<SetupActionWrapper<T>>();
        /// <summary>
        /// Cursor into list; it starts at 0 even when the list is empty.
        /// </summary>
        private int currentIndex = 0;
        private string taskName;

        public SetupActionWrapper<T> this[int index]
        {
            get
            {
                return list[index];
            }
        }

        public SetupActionCollection():this("")
        {
        }

        public SetupActionCollection(string taskName)
        {
            this.taskName = taskName;
        }

        public T Next
        {
            get
            {
                // Returns default(T) when the cursor is on the last item instead of reading past
                // the end.
                if (IsLast) return default(T);
                return this[currentIndex + 1].Action;
            }
        }
        public T Previous
        {
            get 
            {
                if (IsFirst) return default(T);
                return this[currentIndex - 1].Action;
            }
        }
        public T First 
        {
            get 
            {
                if (list.Count > 0)
                    return list[0].Action;
                else
                    return default(T);
            }
        }
        public T Last
        {
            get
            {
                if (list.Count > 0)
                    return list.Last().Action;
                else
                    return default(T);
            }
        }

        public void GoLast()
        {
            // GoLast and GoFirst both throw on an empty list, whereas GoNext and GoPrevious do
            // nothing at the ends. ActionChanged fires with a null sender even if the index didn't
            // change.
            if (list.Count < 1) throw new ArgumentException("list is null");
            int oldindex = currentIndex;
            currentIndex = list.Count - 1;
            EventHandlerHelper.Fire<ActionChangedEventArgs>(ActionChanged, null, new ActionChangedEventArgs() { From = oldindex, To = currentIndex });
        }
        public void GoFirst()
        {
            if (list.Count < 1) throw new ArgumentException("list is null");
            int oldindex = currentIndex;
            currentIndex=0;
            EventHandlerHelper.Fire<ActionChangedEventArgs>(ActionChanged, null, new ActionChangedEventArgs() { From = oldindex, To = currentIndex });
        }
        public void GoPrevious()
        {
           if(!IsFirst)
           {
               currentIndex--;
               // From is rebuilt from the new index: moving from 3 to 2 reports From=3, To=2.
               EventHandlerHelper.Fire<ActionChangedEventArgs>(ActionChanged, null, new ActionChangedEventArgs() { From = currentIndex + 1, To = currentIndex });
           }
        }
        public void GoNext() //to next page
        {
            if (!IsLast)
            {
                currentIndex++;

                EventHandlerHelper.Fire<ActionChangedEventArgs>(ActionChanged, null, new ActionChangedEventArgs() { From = currentIndex - 1, To = currentIndex });
            }
        }
        
        public bool IsLast
        {
            get
            {
                // With an empty list Count-1 is -1, so IsLast is false while IsFirst is true; a
                // single-item list is both first and last.
                return currentIndex == list.Count - 1;
            }
        }
        public bool IsFirst
        {
            get
            {
                return currentIndex == 0;
            }
        }
        public T CurrentAction
        {
            get 
            {
                return list[currentIndex].Action;
            }
        }
        public event EventHandler<ActionChangedEventArgs> ActionChanged;
        public void Append(SetupActionWrapper<T> item)
        {
            item.Action.ProgressChanged += Action_ProgressChanged;
            this.list.Add(item);
            // Total weight is cached here, so a weight changed on a wrapper after Append isn't
            // counted until the next Append.
            totalweight = renewTotalWeight();

        }
        private int renewTotalWeight()
        {
            lock (sync1)
            {
                int result = 0;
                foreach (var item in list)
                {
                    result = result + item.Weight;
                }
                return result;
            }
        }
       

        /// <summary>
        /// Weighted average of child percents, floored by integer division. Example: weights 2 and
        /// 3 at 50% and 100% give (2*50 + 3*100)/5 = 400/5 = 80. Items at 0 add nothing, and a zero
        /// total weight returns 0 rather than dividing by zero.
        /// </summary>
        private int getCurrentProgress()
        {
            lock(sync1) 
            {
                int result=0;
                foreach(var item in list)
                {
                    if (item.Action.Progress == 0)
                        continue;
                    else if (item.Action.Progress == 100)
                        result = result + item.Weight * 100;
                    else
                        result = result + item.Action.Progress * item.Weight;
                }
                if (totalweight == 0)
                    return 0;
                return result/totalweight;
            }
        }
        void Action_ProgressChanged(object sender, ProgressEventArgs e)
        {
            if (ProgressChanged != null)
            {
                // Drops the child's own percent and reports the collection's overall Progress
                // instead, keeping the child's message; the sender becomes the collection.
                ProgressChanged(this, new ProgressEventArgs(this.Progress, e.Message, "MSIPackage"));
            }
        }
        public event EventHandler<ProgressEventArgs> ProgressChanged;

        private int totalweight=0;
        public int Progress
        {
            get 
            {
                return getCurrentProgress();

            }
           
        }

        private bool cancelNow = false;

        /// <summary>
        /// An empty list is ignored. Only the current action is started; moving on is left to the
        /// Go methods.
        /// </summary>
        public void Start()
        {
            if (list.Count < 1) return;
            list[currentIndex].Action.Start();
        }
        public void Cancel()
        {
            if (list.Count < 1) return;
            // One-shot flag: once set it is never cleared here, so later Cancel calls on this
            // collection do nothing.
            if (cancelNow) return;
            cancelNow = true;

            list[currentIndex].Action.Cancel();
           
        }

        public string TaskName
        {
            get
            {
                return taskName;
            }
        }
        #region IEnumerable<SetupAction<T>> 成员

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.list.GetEnumerator();
        }

        IEnumerator<SetupActionWrapper<T>> IEnumerable<SetupActionWrapper<T>>.GetEnumerator()
        {
            return this.list.GetEnumerator();
        }

        #endregion
    }
    /// <summary>
    /// Cursor indexes before and after a move.
    /// </summary>
    public class ActionChangedEventArgs : EventArgs
    { 
        public int From { get; set; }
        public int To { get; set; }
    }
    /// <summary>
    /// Pairs an action with the integer weight it contributes to the collection's overall progress.
    /// </summary>
    public class SetupActionWrapper<T>  
    {
        public SetupActionWrapper() { }
        public SetupActionWrapper(T action, int weight)
        {
            this.Action = action;
            this.Weight = weight;
           
        }
        public T Action { get; set; }
        public int Weight { get; set; }
    }
}
