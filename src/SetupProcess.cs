/*
 * SetupProcess drives an installer wizard. Build loads the product, creates the main window by
 * reflection and stores one factory per process type that turns that type's step list from the
 * config into a step collection. InitSetupType picks the active type, and CurrentSteps then builds
 * that type's collection once and caches it. Progress is a two-level cursor: a step, then a task
 * within that step. Each task's Finished handler moves the cursor forward or back and raises the
 * process Finished event when it runs off either end. GlobalProperties are seeded from registry
 * values of an existing install or from defaults, and ProcessPropertyCollection stores them by
 * name.
 */
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Controls;

namespace Kingdee.K3.Setup.Fx
{
    /// <summary>
    /// 安装流程
    /// </summary>
    public sealed class SetupProcess
    {
        /// <summary>
        /// Only Build sets these factories, and each one returns a new collection. CurrentSteps
        /// calls them only when stepsCache has no entry for the type.
        /// </summary>
        internal Func<SetupActionCollection<SetupStepBase>> SetupNewStepsFunc { get; private set; }
        internal Func<SetupActionCollection<SetupStepBase>> RemoveAllStepsFunc { get; private set; }
        internal Func<SetupActionCollection<SetupStepBase>> AddRemoveStepsFunc { get; private set; }
        internal Func<SetupActionCollection<SetupStepBase>> RepairStepsFunc { get; private set; }
        internal Func<SetupActionCollection<SetupStepBase>> UpdateStepsFunc { get; private set; }
        internal bool QuitPending { get; private set; }


        /// <summary>
        /// 获取安装类型
        /// </summary>
        public ProcessType Type
        {
            get
            {
                // Reading Type before InitSetupType throws InvalidOperationException, because the
                // nullable field has no value yet.
                return type.Value;
            }
        }

        /// <summary>
        /// 安装主进度变化
        /// </summary>
        public event EventHandler<ProgressEventArgs> ProgressChanged;

        /// <summary>
        /// 安装步骤变化事件
        /// </summary>
        public event EventHandler<ActionChangedEventArgs> StepChanged;

        /// <summary>
        /// 安装结束
        /// </summary>
        public event EventHandler<TaskFinishEventArgs> Finished;

        /// <summary>
        /// 安装程序运行变化
        /// </summary>
        public event EventHandler<BusyEventArgs> OnRuningChanged;

        public ISetupWindow MainWindow { get; private set; }
        public SetupSession CurrentSession { get; private set; }
        KDProduct product;
        public KDProduct Product
        {
            get { return product; }
            // Assigning Product runs InitGlobalProperties, which reads CurrentSession and
            // GlobalProperties. Build therefore sets the session first, and the constructor
            // creates GlobalProperties before either.
            private set
            {
                product = value;
                InitGlobalProperties();
            }
        }

        /// <summary>
        /// Keeps one built collection per process type. Switching to another type and back reuses
        /// the same collection, with its cursor where it was left.
        /// </summary>
        ConcurrentDictionary<ProcessType, SetupActionCollection<SetupStepBase>> stepsCache = new ConcurrentDictionary<ProcessType, SetupActionCollection<SetupStepBase>>();
        /// <summary>
        /// The constructor is private, so instances come only from Build.
        /// </summary>
        private SetupProcess()
        {
            GlobalProperties = new ProcessPropertyCollection();
            UnhandledExceptions = new List<Exception>();
        }

        /// <summary>
        /// 构建安装程序
        /// </summary>
        /// <returns>构建的安装流程</returns>
        public static SetupProcess Build(SetupConfig config, SetupSession session)
        {
            var ret = new SetupProcess();
            ret.CurrentSession = session;
            ret.QuitPending = false;
            // This must come after CurrentSession is set, because the Product setter reads the
            // session while seeding properties.
            ret.Product = KDProduct.LoadProduct(config, session);

            // Both window types are created by reflection, with the session as the only
            // constructor argument. The `as` cast gives null if the type does not implement
            // ISetupWindow, and then the next line throws.
            if (session.Quiet)
                ret.MainWindow = Activator.CreateInstance(config.ProcessConfig.SimpleMainWindow, session) as ISetupWindow;
            else
                ret.MainWindow = Activator.CreateInstance(config.ProcessConfig.MainWindow, session) as ISetupWindow;

            ret.MainWindow.CurrentNavSettings.GoStart();

            // The lambdas capture config and ret. No step or task object is created until
            // CurrentSteps first asks for a type.
            ret.SetupNewStepsFunc = () => BuildSteps(config.ProcessConfig.SetupNewSteps, ret);
            ret.UpdateStepsFunc = () => BuildSteps(config.ProcessConfig.UpdateSteps, ret);
            ret.RemoveAllStepsFunc = () => BuildSteps(config.ProcessConfig.RemoveAllSteps, ret);
            ret.AddRemoveStepsFunc = () => BuildSteps(config.ProcessConfig.AddRemoveSteps, ret);
            ret.RepairStepsFunc = () => BuildSteps(config.ProcessConfig.RepaireSteps, ret);

            return ret;
        }

        /// <summary>
        /// Events from the collection are raised again as this process's StepChanged and
        /// ProgressChanged, with the process as sender, so listeners subscribe once to the process.
        /// </summary>
        SetupActionCollection<SetupStepBase> BuildEmptySteps()
        {
            var c = new SetupActionCollection<SetupStepBase>();
            c.ActionChanged += (sender, e) => { EventHandlerHelper.Fire(StepChanged, this, e); };
            c.ProgressChanged += (sender, e) => { EventHandlerHelper.Fire(ProgressChanged, this, e); };

            return c;
        }

        /// <summary>
        /// For each step config, creates the step with the process as its constructor argument and
        /// sets its weight and name. Each of its tasks is created with that step as its constructor
        /// argument. Steps and tasks are appended in config order, which is the order the cursor
        /// walks them.
        /// </summary>
        static SetupActionCollection<SetupStepBase> BuildSteps(List<SetupStepConfig> steps, SetupProcess process)
        {
            var actions = process.BuildEmptySteps();

            foreach (var stepConfig in steps)
            {
                var step = new SetupActionWrapper<SetupStepBase>
                {
                    Action = Activator.CreateInstance(stepConfig.Step, process) as SetupStepBase,
                    Weight = stepConfig.Weight,
                };
                step.Action.TaskName = stepConfig.StepName;

                foreach (var taskConfig in stepConfig.Tasks)
                {
                    var task = new SetupActionWrapper<SetupTaskBase> { Action = Activator.CreateInstance(taskConfig.SetupTask, step.Action) as SetupTaskBase };
                    task.Action.TaskName = taskConfig.TaskName;
                    // Finished events from any task other than the current one are ignored, so
                    // only the current task can move the cursor. A cancelled finish moves the
                    // cursor back one task, and a normal finish moves it forward one task.
                    task.Action.Finished += (sender, e) =>
                    {
                        var action = sender as SetupTaskBase;
                        if (action != process.CurrentTask)
                            return;

                        if (e.BeCancelled)
                        {
                            // CancelPreviousTaskImpl returns false only at the first task of the
                            // first step. Then there is nothing to roll back, and the process
                            // reports Finished with true as the first argument, matching
                            // e.BeCancelled.
                            if (!action
                                    .ParentStep
                                    .ParentProcess
                                    .CancelPreviousTaskImpl())
                            {
                                EventHandlerHelper.Fire(process.Finished, process, new TaskFinishEventArgs(true, "MSIPackage"));
                            }
                        }
                        else
                        {
                            // DoNextTaskImpl returns false after the last task of the last step,
                            // and Finished is raised once then.
                            if (!action.ParentStep.ParentProcess.DoNextTaskImpl())
                            {
                                EventHandlerHelper.Fire(process.Finished, process, new TaskFinishEventArgs(false, "MSIPackage"));
                            }
                        }
                    };
                    // Busy-state changes are forwarded only from the current task. The task, not
                    // the process, is passed as sender.
                    task.Action.OnRuningChanged += (sender, e) =>
                    {
                        var action = sender as SetupTaskBase;
                        if (action != process.CurrentTask)
                            return;

                        EventHandlerHelper.Fire(process.OnRuningChanged, action, e);
                    };
                    task.Weight = taskConfig.Weight;
                    step.Action.SetupTasks.Append(task);
                }

                actions.Append(step);
            }

            return actions;
        }

        /// <summary>
        /// 获取或或设置全局属性
        /// </summary>
        public ProcessPropertyCollection GlobalProperties { get; set; }

        /// <summary>
        /// Registry values are used only when a product is loaded and its first MSI package reports
        /// it is installed, so an empty MSIPackages list would throw here. If the registry read
        /// fails, the new-install defaults are applied on top of whatever it had already set.
        /// </summary>
        private void InitGlobalProperties()
        {
            if (
                    Product != null
                    && Product.MSIPackages[0].BeInstalled
               )
            {
                if (!ReadGlobalPropertiesFromRegistry())
                {
                    InitGlobalPropertiesWithNewSetup();
                }
            }
            else
            {
                InitGlobalPropertiesWithNewSetup();
            }
        }
        /// <summary>
        /// Overwrites UserName, CompanyName and DestPath, and sets ReleaseAssemblyKind and
        /// WebSiteRunnerAccount. ManagementUri is set only if still null, so a value read from the
        /// registry before a failure is kept.
        /// </summary>
        private void InitGlobalPropertiesWithNewSetup()
        {
            // The bitness used here is the operating system's, not the running process's.
            GlobalProperties["ReleaseAssemblyKind"] = Environment.Is64BitOperatingSystem ? ReleaseAssemblyKind.x64 : ReleaseAssemblyKind.x86;
            GlobalProperties["CompanyName"] = UtilityEx.ReadLMDefaultViewKey(CurrentSession, ConstTable.Registry.NTVersionSubKey, ConstTable.Registry.RegisteredOrganization);
            GlobalProperties["UserName"] = UtilityEx.ReadLMDefaultViewKey(CurrentSession, ConstTable.Registry.NTVersionSubKey, ConstTable.Registry.RegisteredOwner);
            // On a 64-bit OS the default folder is the x86 Program Files folder.
            if (Environment.Is64BitOperatingSystem)
                GlobalProperties["DestPath"] = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Kingdee\\K3Cloud");
            else
                GlobalProperties["DestPath"] = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Kingdee\\K3Cloud");
            GlobalProperties["WebSiteRunnerAccount"] = "NetworkService";
            //默认地址
            if (GlobalProperties["ManagementUri"] == null)
            {
                GlobalProperties["ManagementUri"] = "http://localhost:8000/";
            }
        }

        /// <summary>
        /// Maps the OS default language to one of three LCIDs by comparing hex strings. For
        /// example, "0804" becomes "804" after the trim and matches 2052, and "0409" becomes "409"
        /// and matches 1033. Any other code falls back to the current UI culture.
        /// </summary>
        internal static int GetRealLCID()
        {
            //获取系统默认语言
            // 操作系统模式.
            string osLanguage = RegistryHelper.Read(RegistryHive.LocalMachine, "SYSTEM\\ControlSet001\\Control\\Nls\\Language", "Default");

            // A missing or blank value is treated as "0804", so the method returns 2052.
            if (string.IsNullOrWhiteSpace(osLanguage)) osLanguage = "0804";

            // Leading zeros are trimmed and the text is lowercased so it matches the ToString("x")
            // form. For example, "0C04" becomes "c04".
            osLanguage = osLanguage.TrimStart('0').ToLowerInvariant();

            int zhSimpleLcid = 2052, enUSLcid = 1033, zhHKLcid = 3076, zhTWLcid = 1028;

            if (zhSimpleLcid.ToString("x").ToLowerInvariant().Equals(osLanguage))// 2052 HEX->804
            {
                //简体中文
                return zhSimpleLcid;
            }
            if (enUSLcid.ToString("x").ToLowerInvariant().Equals(osLanguage))
            {
                // 1033 HEX->409
                //英文
                return enUSLcid;
            }
            // Both Traditional Chinese codes, "c04" (3076) and "404" (1028), return 1028.
            if (zhHKLcid.ToString("x").ToLowerInvariant().Equals(osLanguage) || zhTWLcid.ToString("x").ToLowerInvariant().Equals(osLanguage))
            {
                // 3076 HEX->C04 
                //繁体中文 台(中国) 2:中国台湾这个地区的繁体语言的LCID
                // 1028  HEX->404
                return zhTWLcid;
            }

            return Thread.CurrentThread.CurrentUICulture.LCID;
        }

        /// <summary>
        /// Returns true only if every read finishes without an exception. Any exception is logged
        /// and false is returned, and properties assigned before the failure stay in
        /// GlobalProperties.
        /// </summary>
        private bool ReadGlobalPropertiesFromRegistry()
        {
            try
            {
                GlobalProperties["UserName"] = ReadRegistry(ConstTable.Registry.Subkey, ConstTable.Registry.UserNameKey);
                GlobalProperties["CompanyName"] = ReadRegistry(ConstTable.Registry.Subkey, ConstTable.Registry.CompanyKey);
                GlobalProperties["FileServerSiteDirectory"] = ReadRegistry(ConstTable.Registry.WebSiteSubkey, "FileServerSiteDirectory");
                //先从setup目录下读取
                string managementUri = ReadRegistry(ConstTable.Registry.Subkey, ConstTable.Registry.ManagementUri);
                // The Setup subkey is read first. The WebSite subkey is used only when the first
                // value is null or blank, and a blank result from both leaves ManagementUri
                // untouched.
                if (string.IsNullOrWhiteSpace(managementUri))
                {
                    //否则从website中读取
                    managementUri = ReadRegistry(ConstTable.Registry.WebSiteSubkey, ConstTable.Registry.ManagementUri);
                }
                if (!string.IsNullOrWhiteSpace(managementUri))
                {
                    GlobalProperties["ManagementUri"] = managementUri;
                }

                string installPath = ReadRegistry(ConstTable.Registry.Subkey, ConstTable.Registry.InstallPath);

                // Directory.Exists returns false for null or empty, so a missing InstallPath value
                // is logged and DestPath is left as it was.
                if (Directory.Exists(installPath))
                {
                    GlobalProperties["DestPath"] = installPath;
                }
                else
                {
                    CurrentSession
                        .Loger
                        .Write(LogEntryReason.Error, string.Format("Cannot read the InstallPath,please check the key:{0}",ConstTable.Registry.InstallPath));
                }

                string cultureInfo = ReadRegistry(ConstTable.Registry.Subkey, ConstTable.Registry.SetupUsedLanguage);
                // The language is stored only if it parses as an integer, and it is stored in the
                // parsed form. For example, " 2052 " is stored as "2052".
                if (!string.IsNullOrWhiteSpace(cultureInfo))
                {
                    int culture = 0;
                    if (int.TryParse(cultureInfo, out culture))
                        GlobalProperties["SetupUsedLanguage"] = culture.ToString();
                }

                string WebSiteRunnerAccount = ReadRegistry(ConstTable.Registry.Subkey, "WebSiteRunnerAccount");
                // An empty or missing account falls back to "NetworkService", the same as the
                // new-install default.
                if (!string.IsNullOrWhiteSpace(WebSiteRunnerAccount))
                {
                    GlobalProperties["WebSiteRunnerAccount"] = WebSiteRunnerAccount;
                }
                else
                {
                    GlobalProperties["WebSiteRunnerAccount"] = "NetworkService";
                }

                return true;
            }
            catch (Exception ex)
            {
                CurrentSession.Loger.Write(LogEntryReason.Error, string.Format("从注册表中读取参数时出错 :{0}\r\n{1}", ex.Message,ex.StackTrace));
            }

            return false;
        }

        string ReadRegistry(string subkey, string key)
        {
            // Reads HKLM through a view that matches OS bitness, so a 32-bit installer process
            // still sees the 64-bit registry on 64-bit Windows.
            return RegistryHelper.Read(RegistryHive.LocalMachine, RegView, subkey, key);
        }

        /// <summary>
        /// The view is computed on first use and then reused.
        /// </summary>
        RegistryView? view;
        RegistryView RegView
        {
            get
            {
                if (!view.HasValue)
                {
                    // 判断操作系统是否32位或者64位  
                    if (Environment.Is64BitOperatingSystem)
                    {
                        view = RegistryView.Registry64;
                    }
                    else
                    {
                        view = RegistryView.Registry32;
                    }
                }

                return view.Value;
            }
        }

        /// <summary>
        /// Stays null until InitSetupType. CurrentSteps and Type depend on it, and State reports
        /// NotInitialized while it is null.
        /// </summary>
        ProcessType? type = null;
        internal SetupActionCollection<SetupStepBase> CurrentSteps
        {
            get
            {
                if (type.HasValue)
                {
                    // Each case asks stepsCache for the type's collection and calls the matching
                    // factory only if none is cached. An enum value not listed here falls through
                    // to the null return.
                    switch (type)
                    {
                        case ProcessType.SetupNew:
                            return stepsCache.GetOrAdd(ProcessType.SetupNew, (t) => SetupNewStepsFunc.Invoke());
                        case ProcessType.RemoveAll:
                            return stepsCache.GetOrAdd(ProcessType.RemoveAll, (t) => RemoveAllStepsFunc.Invoke());
                        case ProcessType.AddRemove:
                            return stepsCache.GetOrAdd(ProcessType.AddRemove, (t) => AddRemoveStepsFunc.Invoke());
                        case ProcessType.Repair:
                            return stepsCache.GetOrAdd(ProcessType.Repair, (t) => RepairStepsFunc.Invoke());
                        case ProcessType.Update:
                            return stepsCache.GetOrAdd(ProcessType.Update, (t) => UpdateStepsFunc.Invoke());
                    }
                }
                else
                {
                    // Any member that goes through CurrentSteps, such as CurrentTask, Progress or
                    // CanGoNext, throws this if used before InitSetupType.
                    throw new SetupException("Can't find setup process type");
                }

                return null;
            }
        }

        /// <summary>
        /// 初始化安装类型
        /// </summary>
        /// <param name="type"></param>
        public void InitSetupType(ProcessType type)
        {
            try
            {
                this.type = type;
                CurrentSession.Loger.Write(LogEntryReason.Info, string.Format("The Setup location is:{0}", AppDomain.CurrentDomain.BaseDirectory));
            }
            catch (Exception e)
            {
                // Exceptions here come from the log write and go to ExceptionHandler instead of
                // the caller.
                ExceptionHandler.HandleEx(this, e);
            }
        }


        /// <summary>
        /// 启动安装
        /// </summary>
        public void Start()
        {
            try
            {
                // TaskName reads Product.ProductName, so Product must be loaded before Start.
                SetupSession.Current.Loger.Write(LogEntryReason.Info, "Start Process " + TaskName + " " + type.ToString());
                // Starts whatever task the cursor points at. Later movement happens in the task
                // Finished handlers set up in BuildSteps.
                CurrentTask.Start();
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleEx(this, e);
            }
        }

        /// <summary>
        /// 取消安装
        /// </summary>
        /// <param name="isForceExit"></param>
        /// <returns>是否正常取消</returns>
        public bool Cancel(bool isForceExit = false)
        {
            try
            {
                SetupSession.Current.Loger.Write(LogEntryReason.Info, "Cancel Process " + TaskName);
                // Cancels the whole active collection. If that throws, the error is logged and the
                // user is asked to confirm, and their answer becomes the return value.
                CurrentSteps.Cancel();
                return true;
            }
            catch (Exception e)
            {
                SetupSession.Current.Loger.Write(LogEntryReason.Info, "Cancel Process Error: " + e.Message + "," + e.StackTrace);
                return CurrentSession.ShowConfirmMessage(string.Format(ResourcesHelper.getInstance().ReadRes("SetupProcess_AbortSystemConfirMessage"), e.Message), null);
            }
        }

        /// <summary>
        /// 获取进度
        /// </summary>
        public int Progress
        {
            get
            {
                return CurrentSteps.Progress;
            }
        }

        /// <summary>
        /// 转到下一步
        /// </summary>
        public void GoNext()
        {
            // GoNext starts the current task again and does not move the cursor itself. If Start
            // raises Finished synchronously, the handler advances the cursor and the second log
            // shows the new task name. Otherwise both names are the same.
            var cur = CurrentTask.TaskName;
            CurrentSession.Loger.Write(LogEntryReason.Info,string.Format("[{0}]Go Next",cur));
            CurrentTask.Start();
            CurrentSession.Loger.Write(LogEntryReason.Info,string.Format("[{0}]=>[{1}]",cur,CurrentTask.TaskName));

        }

        /// <summary>
        /// 获取当前任务
        /// </summary>
        public SetupTaskBase CurrentTask
        {
            get
            {
                // Outer cursor picks the step and inner cursor picks the task in that step.
                return CurrentSteps.CurrentAction.SetupTasks.CurrentAction;
            }
        }

        /// <summary>
        /// 转到上一步
        /// </summary>
        public void GoPreviouse()
        {
            DoPreviousTaskImpl();
        }

        /// <summary>
        /// Steps back one task inside the step, or to the last task of the previous step, and
        /// cancels that task. For example, with steps A(t1,t2) and B(t3), cancelling at t3 moves to
        /// A/t2. If each Cancel raises Finished with BeCancelled, the handler repeats this until
        /// t1, where false ends the process.
        /// </summary>
        bool CancelPreviousTaskImpl()
        {
            if (!CurrentSteps.CurrentAction.SetupTasks.IsFirst)
            {
                CurrentSteps.CurrentAction.SetupTasks.GoPrevious();
                CurrentTask.Cancel();
                return true;
            }
            else if (!CurrentSteps.IsFirst)
            {
                CurrentSteps.GoPrevious();
                CurrentSteps.CurrentAction.SetupTasks.GoLast();
                CurrentTask.Cancel();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Mirror of CancelPreviousTaskImpl going forward: next task in the step, else the first
        /// task of the next step, and that task is started. Returns false only at the last task of
        /// the last step.
        /// </summary>
        bool DoNextTaskImpl()
        {
            if (!CurrentSteps.CurrentAction.SetupTasks.IsLast)
            {
                CurrentSteps.CurrentAction.SetupTasks.GoNext();
                CurrentTask.Start();
                return true;
            }
            else if (!CurrentSteps.IsLast)
            {
                CurrentSteps.GoNext();
                CurrentSteps.CurrentAction.SetupTasks.GoFirst();
                CurrentTask.Start();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Going back requires both the current task and the target task to be Repeatable.
        /// Otherwise it returns silently, which matches CanGoPrevious.
        /// </summary>
        void DoPreviousTaskImpl()
        {
            if (!CurrentTask.Repeatable)
                return;

            if (!CurrentSteps.CurrentAction.SetupTasks.IsFirst)
            {
                if (CurrentSteps.CurrentAction.SetupTasks.Previous.Repeatable)
                {
                    // Both tasks are reset before moving, so the restarted previous task and the
                    // later revisit of the current one begin from a clean status.
                    CurrentSteps.CurrentAction.SetupTasks.CurrentAction.ResetStatus();
                    CurrentSteps.CurrentAction.SetupTasks.Previous.ResetStatus();

                    CurrentSteps.CurrentAction.SetupTasks.GoPrevious();
                    CurrentTask.Start();
                }
            }
            else if (!CurrentSteps.IsFirst)
            {
                // This checks the last task of the previous step, which is where the cursor ends
                // up; CanGoPrevious checks the same task.
                if (CurrentSteps.Previous.SetupTasks.Last.Repeatable)
                {
                    // The current task is reset before leaving its step. The target is reset only
                    // after GoPrevious and GoLast have moved the cursor onto it.
                    CurrentSteps.CurrentAction.SetupTasks.CurrentAction.ResetStatus();

                    CurrentSteps.GoPrevious();
                    CurrentSteps.CurrentAction.SetupTasks.GoLast();

                    CurrentSteps.CurrentAction.SetupTasks.CurrentAction.ResetStatus();

                    CurrentTask.Start();
                }
            }
        }

        /// <summary>
        /// 安装过程中的异常
        /// </summary>
        public List<Exception> UnhandledExceptions { get; private set; }

        /// <summary>
        /// 获取或设置异常处理策略
        /// </summary>
        public ExceptionPolicies ExceptionPolicy { get; set; }

        /// <summary>
        /// Adjusts the raw status of the current task for the wizard. Completed on any task except
        /// the last task of the last step is reported as Waiting. Cancelled on any task except the
        /// very first is reported as Waiting.
        /// </summary>
        public TaskState State
        {
            get
            {
                if (!type.HasValue)
                    return TaskState.NotInitialized;

                var ret = CurrentSteps.CurrentAction.SetupTasks.CurrentAction.Status;
                // These ifs have no braces, so each following if applies only when the status
                // matches.
                if(ret == TaskState.Completed)
                if (!CurrentSteps.IsLast || !CurrentSteps.CurrentAction.SetupTasks.IsLast)
                    return TaskState.Waiting;
                if(ret == TaskState.Cancelled)
                if (!CurrentSteps.IsFirst || !CurrentSteps.CurrentAction.SetupTasks.IsFirst)
                {
                    if (CurrentSteps.Count() == 1 && CurrentSteps.CurrentAction.SetupTasks.Count() == 1)
                        return TaskState.Completed;
                    return TaskState.Waiting;
                }

                return ret;
            }
        }

        /// <summary>
        /// 获取任务名称
        /// </summary>
        public string TaskName
        {
            get
            {
                // Throws if Product is null.
                return "Setup " + Product.ProductName;
            }
        }

        internal void ShowTaskUI(UserControl UIControl)
        {
            MainWindow.ShowTaskControl(UIControl);
        }

        //以下为向导窗口需要改变其状态的信息
        /// <summary>
        /// 是否可以跳转到前一步
        /// </summary>
        public bool CanGoPrevious
        {
            get
            {
                // Uses the same checks as DoPreviousTaskImpl. At the first task of a step, the
                // answer depends on the previous step's last task. Otherwise it depends on the
                // previous task in the same step.
                if (CurrentSteps.IsFirst && CurrentSteps.CurrentAction.SetupTasks.IsFirst)
                    return false;
                else if (!CurrentTask.Repeatable)
                    return false;
                else if(CurrentSteps.CurrentAction.SetupTasks.IsFirst)
                return CurrentSteps.Previous.SetupTasks.Last.Repeatable;
                return CurrentSteps.CurrentAction.SetupTasks.Previous.Repeatable;
            }
        }

        /// <summary>
        /// 是否可以跳转到下一步
        /// </summary>
        public bool CanGoNext
        {
            get
            {
                // False only at the last task of the last step.
                return !CurrentSteps.IsLast
                    || !CurrentSteps.CurrentAction.SetupTasks.IsLast;
            }
        }
    }

    /// <summary>
    /// 存储安装主体中使用到的属性的类
    /// </summary>
    public class ProcessPropertyCollection
    {
        /// <summary>
        /// Keyed by property name. The concurrent dictionary lets handlers running on other threads
        /// read and write without extra locking.
        /// </summary>
        ConcurrentDictionary<string, object> dicts = new ConcurrentDictionary<string, object>();
        /// <summary>
        /// 设置或获取属性
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public object this[string key]
        {
            get
            {
                object ret = null;
                // GetOrAdd with null means reading an unknown key returns null and also stores
                // that key with a null value. A later set replaces it.
                ret = dicts.GetOrAdd(key, ret);

                return ret;
            }

            set
            {
                // AddOrUpdate stores the new value whether or not the key exists, so the last
                // write wins.
                dicts.AddOrUpdate(key, value, (k, v) => value);
            }
        }
    }
}
