/*
 * Runs a setup step that gathers environment checks, executes each one and records which of them
 * failed. The CheckList getter builds checks from the selected setup types that carry a check
 * action, caches that part, and puts any subclass-supplied checks in front of it. BeforeDo runs
 * doCheck inline in quiet sessions and as background work otherwise. doCheck reports progress,
 * merges the items each check returns, sets the flag read through IsValid, and then passes the
 * items to AfterCheck.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System;
namespace Kingdee.K3.Setup.Fx
{
    public abstract class CheckEnvTaskBase : SetupTaskBase
    {
        public CheckEnvTaskBase(SetupStepBase parent) : base(parent)
        {
        }

        IEnumerable<CheckEnvBase> checkListQuery = null;
        List<CheckEnvBase> checkList = null;

        /// <summary>
        /// With the base GetCustomCheckEnv, each read returns a new list holding the custom checks
        /// first and then the cached setup-type checks, so changing the returned list leaves the
        /// cache alone. The cache holds the setup types that were Selected with a non-null
        /// CheckAction at the first read; Initialize clears it, so the next read queries again.
        /// </summary>
        public List<CheckEnvBase> CheckList
        {
            get
            {
                if (checkList == null)
                {
                    checkList =
                    CurrentProcess.Product.GetSetupTypes().Where(o => o.Selected && o.CheckAction != null)
                    .ToList().Select(o => o.CheckAction).ToList();
                }
                List<CheckEnvBase> lst = GetCustomCheckEnv();
                lst.AddRange(checkList);
                return lst;
            }
        }

        protected virtual List<CheckEnvBase> GetCustomCheckEnv()
        {
            return new List<CheckEnvBase>();
        }

        protected override void Initialize()
        {
            checkList = null;
            base.Initialize();
        }

        /// <summary>
        /// Validity flag returned by IsValid. ResetStatus sets it to false, and AssignProperties or
        /// the end of doCheck sets it again.
        /// </summary>
        bool isValid = false;
        protected internal override void ResetStatus()
        {
            isValid = false;
            base.ResetStatus();
        }
        /// <summary>
        /// The props argument is ignored. Update sessions also log a start line, and every path
        /// marks the step valid.
        /// </summary>
        protected internal override void AssignProperties(Dictionary<string, string> props)
        {
            if (this.CurrentProcess.CurrentSession.SetupType == ProcessType.Update)
            {
                this.CurrentSession.UpgradeLogger.Write(LogEntryReason.Info, "CheckEnv start upgrade K/3 Cloud");
            }
            isValid = true;
        }

        protected internal override void BeforeDo()
        {
            Action action = new Action(() =>
            {
                doCheck();
            });
            // Quiet sessions run the checks on the calling thread. Otherwise the checks go to the
            // runtime's background work with exceptions routed to ExceptionHandler, so BeforeDo
            // returns before the checks finish.
            if (CurrentSession.Quiet)
                action();
            else
                CurrentSession.CurrentRuntime.StartAsynWork(action, ex => ExceptionHandler.HandleEx(this.CurrentProcess, ex));
        }

        private void doCheck()
        {
            // The list is recreated or cleared so that it holds only positions from this run.
            if (this.ErrorIndices == null) this.ErrorIndices = new List<int>();
            else this.ErrorIndices.Clear();
            List<CheckEnvBase> list = CheckList;
            List<CheckEnvItemBase> items = new List<CheckEnvItemBase>();
            bool allValid = true;
            int i = 0;
            List<CheckEnvItemBase> tepItems = new List<CheckEnvItemBase>();
            // Every check is reset to progress 0 before any of them runs.
            foreach (CheckEnvBase b in list)
            {
                b.ReportProgress(0);
            }
            foreach (CheckEnvBase t in list)
            {
                this.IsRuning = true;
                this.ReportProgress(this, new ProgressEventArgs(1, string.Format("开始检查{0}安装条件", t.Name), "MSIPackage"));
                tepItems = t.Check();
                foreach (CheckEnvItemBase item in tepItems)
                {
                    // Items already collected from an earlier check are skipped; Contains relies
                    // on the item type's equality.
                    if (!items.Contains(item))
                    {
                        items.Add(item);
                    }
                }
                // Worked case: with three checks where only the second reports isVaild false,
                // allValid ends false and ErrorIndices is [1]. Positions count custom checks
                // first.
                allValid &= t.isVaild;
                if(!t.isVaild) this.ErrorIndices.Add(i);
                i++;
                this.ReportProgress(this, new ProgressEventArgs(100, string.Format("结束检查{0}安装条件", t.Name), "MSIPackage"));
                t.ReportProgress(100);
            }
            this.IsRuning = false;
            this.isValid = allValid;
            // Results are published only after the whole loop, so if a check throws, isValid and
            // UnValidCheckItems keep their previous values.
            this.UnValidCheckItems = items;
            AfterCheck(items);
        }

        protected IList<CheckEnvItemBase> UnValidCheckItems;

        protected internal override bool RunBeforeDoFirst
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Hook called at the end of each doCheck with the merged items, on whichever thread ran
        /// doCheck.
        /// </summary>
        protected internal virtual void AfterCheck(List<CheckEnvItemBase> list) { }

        public override bool IsValid
        {
            get
            {
                return this.isValid;
            }
        }
        protected List<int> ErrorIndices { get; private set; }
    }
}
