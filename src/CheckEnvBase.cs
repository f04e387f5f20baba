/*
 * Base for a group of environment checks. A subclass fills the list in RegisterCheckItems. Check
 * then runs each item in order, logs exceptions and failures through the session logger, and folds
 * the results into isVaild. Progress is published through PropertyChanged so a bound view can
 * follow it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Kingdee.K3.Setup.Fx
{
    public abstract class CheckEnvBase : INotifyPropertyChanged
    {
        private int progress = 0;

        /// <summary>
        /// The list is passed by ref so a subclass can replace it. Setting it to null means the
        /// group has nothing to check.
        /// </summary>
        public abstract void RegisterCheckItems(ref List<CheckEnvItemBase> items);

        public int Progress
        {
            get
            {
                return this.progress;
            }
        }

        /// <summary>
        /// 返回当前的安装工作流
        /// </summary>
        protected SetupProcess CurrentProcess
        {
            get
            {
                return this.CurrentSession.workflow;
            }
        }


        protected SetupSession CurrentSession
        {
            get
            {
                return SetupSession.Current;
            } 
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The event fires only when the value actually changes, so repeated equal reports raise
        /// nothing.
        /// </summary>
        public void ReportProgress(int progress)
        {
            if (progress != this.progress)
            {

                this.progress = progress;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Progress"));
                
            }

        }

        private string name;
        /// <summary>
        /// 动作平台名称（界面列表显示的名称）
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                if (name != value)
                {

                    name = value;
                    if (this.PropertyChanged != null)
                        this.PropertyChanged(this, new PropertyChangedEventArgs("Name"));
                    
                }
            }
        }

        public virtual string Message
        {
            get { return ""; }
        }

        /// <summary>
        /// Set by Check. It is true when every item passed, is optional, or has been marked
        /// Processed.
        /// </summary>
        public bool isVaild { get; set; }

        public List<CheckEnvItemBase> Check()
        {
            List<CheckEnvItemBase> result = new List<CheckEnvItemBase>();
            List<CheckEnvItemBase> inVaild = new List<CheckEnvItemBase>();
            // Progress moves to 5 before registration, 10 after it, then i*100/Count per item. For
            // example, three items give 33, 66 and 100, then a final 100.
            ReportProgress(5);
            RegisterCheckItems(ref result);
            isVaild = true;
            ReportProgress(10);
            if (result != null)
            {
                if (result.Count > 0)
                {
                    int i = 1;
                    foreach (var r in result)
                    {
                        try
                        {
                            // If Check throws, the exception is logged and r.isVaild keeps
                            // whatever value it had before.
                            r.isVaild = r.Check();
                        }
                        catch (Exception ex)
                        {
                            CurrentSession.Loger.Write(LogEntryReason.Error,
                                string.Format("Check Exceripon{0}", r.Description + "(Message:" + ex.Message + ")"));
                        }
                        // A failing item clears the group flag only if it is required and not yet
                        // processed. A failing optional item is still returned but leaves isVaild
                        // true.
                        isVaild = isVaild && (r.isVaild || !r.MustBeInstalled || r.ErrorProcessState == ErrorProcessState.Processed);
                        if (!r.isVaild)
                        {
                            CurrentSession.Loger.Write(LogEntryReason.Warning, string.Format("Check Item is not valid：Descript：{0};Is it have to：{1}",r.Description,r.MustBeInstalled));
                            inVaild.Add(r);
                            
                        }
                        ReportProgress(i * 100 / result.Count);
                        i++;
                    }
                }
            }
            ReportProgress(100);
            // Holds every failing item, optional ones included. An empty list, never null, means
            // nothing failed.
            return inVaild;
        }

       

    }
}
