/*
 * Holds the one current setup session that ties the runtime, the setup workflow and the main
 * window together. CreateNew builds the session and copies the command-line flags. NewSetupProcess
 * then binds a SetupProcess, picks the culture, subscribes to workflow and window events and shows
 * the window. Navigation and start events from the window drive the workflow, and workflow events
 * drive the progress, step and finish displays. Cancel requests pause the installer while the user
 * confirms. The session also owns three log files, user prompts that are suppressed in Quiet mode,
 * localized document lookup and the exit checks used by Dispose and CanExit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Kingdee.K3.Setup.Fx;
using Microsoft.Win32;
using Microsoft.WindowsInstaller;

namespace Kingdee.K3.Setup.Fx
{
	public class SetupSession : IDisposable
	{
	    /// <summary>
	    /// The locale the session started with; OnUIStartSetup compares it with the current culture
	    /// to decide whether the product must be relocalized.
	    /// </summary>
	    int orignCultureID = 0;

		private SetupSession(SetupRuntime runtime)
		{
            // All three logs live under the temp directory; the upgrade log goes in an UpgradeLog
            // subfolder with a file name that changes each minute.
            var path = Path.Combine(Environment.GetEnvironmentVariable("temp"), "K3Setup.log");
            var msilogPath = Path.Combine(Environment.GetEnvironmentVariable("temp"), "K3MSISetup.log");
            Loger = new Log(path, "aceimopruvwx");
            MSILoger = new Log(msilogPath, "aceimopruvwx");
            Loger.StartSetupLogging(false);
            MSILoger.StartWindowsInstallerLog();
            Loger.Write(LogEntryReason.Info, "Initailize Setup Session...");
			this.runtime = runtime;
			this.Installer = new MSIInstaller(this);

            string upgradeLogDir = Path.Combine(Environment.GetEnvironmentVariable("temp"), "UpgradeLog");
            // The name embeds year, month, day, hour and minute as plain integers without zero
            // padding, so two sessions started in the same minute share one file name.
            string upgradeLogPath = Path.Combine(upgradeLogDir, String.Format("CloudUpgrad_{0}_{1}_{2}_{3}_{4}.log",
                DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute));

            // The folder is created before the Log is constructed because the log file sits inside
            // it.
            if (!Directory.Exists(upgradeLogDir))
            {
                Directory.CreateDirectory(upgradeLogDir);
            }

            UpgradeLogger = new Log(upgradeLogPath, "aceimopruvwx");
            UpgradeLogger.StartSetupLogging(false);
            UpgradeLogger.Write(LogEntryReason.Info, "Initailize Setup Session...");
		}

		/// <summary>
		/// Replaced by every CreateNew call; other code reaches the session through this static
		/// property.
		/// </summary>
		public static SetupSession Current { get; private set; }

	    /// <summary>
	    /// Filled only on Update with the packages taken out of the product, kept so their names
	    /// and selections can be copied onto the reloaded packages.
	    /// </summary>
	    List<AbstractPackage> removePackage { get; set; }

		/// <summary>
		/// Assigns Current first and then copies the Quiet, Unistall and Upgrade flags from the
		/// arguments. The unattended property file is recorded only in Quiet mode; otherwise
		/// propFile stays empty and OnUIStartSetup never reads it.
		/// </summary>
		public static SetupSession CreateNew(SetupRuntime runtime,ApplicationArgs args)
		{
			Current = new SetupSession(runtime);

            Current.Quiet = args.Quiet;
            Current.Unistall = args.Unistall;
            Current.Upgrade = args.Upgrade;

		    if (Current.Quiet)
		    {
		        Current.propFile = args.SetupPropFile;
		        Current.Loger.Write(LogEntryReason.Info, "无人值守安装配置文件：" + Current.propFile);
		    }

			return Current;
		}

		/// <summary>
		/// Maps the requested locale onto a supported culture, stores it, then pushes it to the
		/// runtime and the window when they exist. For example, 1041 is not in ConvertToValidLan's
		/// list, so the session switches to 1033.
		/// </summary>
		public void ChangeCulture(int localeId)
		{
            CultureInfo info = ConvertToValidLan(localeId);

            Loger.Write(LogEntryReason.Info, string.Format("Cange cultrue to source({0}) target:({1})", localeId, info.LCID));
            currentCulture = info;
            if (runtime != null) ((IChangeCulture)runtime).ChangeCulture(CurrentCulture);
            if (mainWindow != null) mainWindow.ChangeCulture(CurrentCulture);
		}

        /// <summary>
        /// 1028 and 3076 share the zh-TW file, 2052 uses zh-CN and every other LCID falls back to
        /// en-US. getFileWithMutiLanguage reuses the result by replacing its EULA prefix.
        /// </summary>
        private string GetEULAFileName(CultureInfo cc) {
            switch (cc.LCID)
            { 
                case 2052:
                    return "EULA.zh-CN.htm";
                case 1028:
                case 3076:
                    return "EULA.zh-TW.htm";
                case 1033:
                    return "EULA.en-US.htm";
                default:
                    return "EULA.en-US.htm";
            }
        }

		/// <summary>
		/// Until ChangeCulture has run, each read derives the culture again from
		/// SetupProcess.GetRealLCID instead of caching it.
		/// </summary>
		public CultureInfo CurrentCulture
		{
			get
			{
				if (currentCulture == null)
				{
					return ConvertToValidLan(SetupProcess.GetRealLCID());
				}
				return currentCulture;
			}
		}

        /// <summary>
        /// Cached instances, returned for 1028 and for every unsupported LCID; the other supported
        /// IDs get a new CultureInfo on each call.
        /// </summary>
        private CultureInfo culture_1028 = new CultureInfo(1028);
        private CultureInfo culture_1033 = new CultureInfo(1033);

        /// <summary>
        /// Only 1028, 3076, 2052 and 1033 are kept; any other locale ID collapses to 1033.
        /// </summary>
        private CultureInfo ConvertToValidLan(int localedId)
        {
            switch (localedId)
            { 
                case 1028:
                    return culture_1028;
                case 3076:
                case 2052:
                case 1033:
                    return new CultureInfo(localedId);
                default:
                    return culture_1033;
            }
        
        }

		internal MSIInstaller Installer { get; private set; }

		internal SetupRuntime CurrentRuntime
		{
			get
			{
				return runtime;
			}
		}

        /// <summary>
        /// Defaults to SetupNew and is replaced by OnUIStartSetup; workflow_Finished uses it to
        /// choose the finish type, message and actions.
        /// </summary>
        ProcessType setupType = ProcessType.SetupNew;
        public ProcessType SetupType
        {
            get { return setupType; }
            set { setupType = value; }
        }

        /// <summary>
        /// A ReleaseAssemblyKind stored in the workflow's global properties wins. Otherwise the
        /// choice follows the operating system's bitness, not the process's. Needs NewSetupProcess
        /// to have set workflow.
        /// </summary>
        public ReleaseAssemblyKind GetReleaseAssembly()
        {
            if (workflow.GlobalProperties["ReleaseAssemblyKind"] != null)
            {
                return (ReleaseAssemblyKind)workflow.GlobalProperties["ReleaseAssemblyKind"];
            }
            else
            {
                return Environment.Is64BitOperatingSystem ? ReleaseAssemblyKind.x64 : ReleaseAssemblyKind.x86;
            }
        }

		public bool RebootInitiated
		{
			get
			{
				return this.Installer.RebootInitiated;
			}
		}

		public bool RebootRequired
		{
			get
			{
				return this.Installer.RebootRequired;
			}
		}

        /// <summary>
        /// Starts unsignaled. CancelSetup sets it on both the confirm and the decline path, which
        /// releases one waiting thread before the event resets itself.
        /// </summary>
        internal System.Threading.AutoResetEvent pauseSetupEvent = new AutoResetEvent(false);

		/// <summary>
		/// Must run after CreateNew and before any UI event, since the handlers below use workflow
		/// and mainWindow. The starting locale comes from the SetupUsedLanguage global property,
		/// parsed as an integer, or from the system when that property is absent; it is remembered
		/// in orignCultureID. Events are wired before ShowMainWindow, so the window's first
		/// navigation already reaches the handlers.
		/// </summary>
		public void NewSetupProcess(SetupProcess process)
		{
			this.mainWindow = process.MainWindow;
			this.workflow = process;

            if (workflow.GlobalProperties["SetupUsedLanguage"] != null)
            {
                this.orignCultureID = int.Parse(workflow.GlobalProperties["SetupUsedLanguage"].ToString());
                ChangeCulture(orignCultureID);
            }
            else {
                this.orignCultureID = SetupProcess.GetRealLCID();
                ChangeCulture(orignCultureID);
            }
			
            if (runtime != null) ((IChangeCulture)runtime).ChangeCulture(CurrentCulture);

            // 订阅SetupProcess的事件
			this.workflow.ProgressChanged += new EventHandler<ProgressEventArgs>(workflow_ProgressChanged);
			this.workflow.StepChanged +=new EventHandler<ActionChangedEventArgs>(workflow_StepChanged);
			this.workflow.Finished += new EventHandler<TaskFinishEventArgs>(workflow_Finished);
            this.workflow.OnRuningChanged += new EventHandler<BusyEventArgs>(workflow_OnRuningChanged);

            // 初始化UI
            this.mainWindow.ProductVersion = process.Product.MSIPackages[0].ProductVersion.Major.ToString();
            // 从MSI中获取产品是否安装，如果安装，则setupType为SetupType.Update
			this.mainWindow.InitializeWindow(process.Product.MSIPackages[0].BeInstalled);

            // 订阅UI的事件
			this.mainWindow.OnNavigate += new EventHandler<NavCommandEventArgs>(OnUINavigate);
			this.mainWindow.OnStartSetup += new EventHandler<SetupTypeEventArgs>(OnUIStartSetup);
            this.mainWindow.OnLanguageChanged += new EventHandler<LanguageEventArgs>(mainWindow_OnLanguageChanged);

            // 启动主窗口
			runtime.ShowMainWindow(this.mainWindow);
		}

        void mainWindow_OnLanguageChanged(object sender, LanguageEventArgs e)
        {
            //切换界面
            ChangeCulture(e.LocaleId);
        }

		/// <summary>
		/// Next and Previous refresh the button states only while the workflow is idle; while it
		/// runs, workflow_OnRuningChanged controls them and restores them when it stops. Unknown
		/// raises a SetupException, and any other command does nothing.
		/// </summary>
		void OnUINavigate(object sender, NavCommandEventArgs e)
		{
			switch (e.Command)
			{
				case NavCommands.Cancel:
                    CancelSetup(false);
					break;
				case NavCommands.Complete:
                    // Runs every checked finish action before the runtime stops. finishArgs is
                    // null until the workflow finishes, so Complete before that just stops the
                    // runtime.
                    if (finishArgs != null && finishArgs.FinishActions != null)
                    {
                        foreach (FinishInstallAction action in finishArgs.FinishActions)
                        {
                            if (action.IsChecked && action.Command != null)
                            {
                                UtilityEx.DoCommandWithOutput(this, action.Command);
                            }
                        }
                    }
                    this.runtime.Stop();
					break;
				case NavCommands.Next:
					this.workflow.GoNext();

                    if (!isRuning)
                    {
                        mainWindow.CurrentNavSettings.Previous.Enable = workflow.CanGoPrevious;
                        mainWindow.CurrentNavSettings.Next.Enable = workflow.CanGoNext;
                    }
					break;
				case NavCommands.Previous:
					// Only the Previous button is refreshed here; Next keeps its current state.
					this.workflow.GoPreviouse();
                    if (!isRuning)
                        mainWindow.CurrentNavSettings.Previous.Enable = workflow.CanGoPrevious;
					break;
				case NavCommands.Unknown:
					throw new SetupException("Unknown navigate command");
			}
		}

		/// <summary>
		/// The installer is paused while the confirmation dialog is open. Declining resumes it and
		/// signals pauseSetupEvent. Confirming with forceExit exits the runtime directly. Otherwise
		/// confirming resumes the installer, raises BeforCancel, signals the event, switches the
		/// navigation bar to its cancel state, cancels the workflow and then raises AfterCancel. In
		/// Quiet mode the prompt returns None, which counts as declining, so no cancel happens. Any
		/// exception is logged and rethrown.
		/// </summary>
		private void CancelSetup(bool forceExit = false)
		{
            try
            {
                this.Installer.Pause = true;

                if (ShowConfirmMessage(ResourcesHelper.getInstance().ReadRes("CancelSetupConfirm")))
                {
                    if (forceExit)
                    {
                        Exit();
                    }
                    else
                    {
                        this.Installer.Pause = false;
                        if (BeforCancel != null)
                        {
                            BeforCancel(this, new EventArgs());
                        }
                        pauseSetupEvent.Set();
                        mainWindow.CurrentNavSettings.GoCancell();
                        this.workflow.Cancel(false);
                        if (AfterCancel != null)
                        {
                            AfterCancel(this, new EventArgs());
                        }
                    }
                }
                else
                {
                    this.Installer.Pause = false;
                    pauseSetupEvent.Set();
                }
            }
            catch (Exception ex)
            {
                Loger.Write(LogEntryReason.Error, ex.Message + ex.StackTrace);
                throw ex;
            }
		}

        public event EventHandler BeforCancel;

        public event EventHandler AfterCancel;

        private void Exit()
        {
            this.runtime.Exit();
        }

        /// <summary>
        /// Public entry point for cancelling from outside the window's Cancel button, with the same
        /// confirmation flow.
        /// </summary>
        public void CancelSetupProcess(bool forceExit = false)
        {
            this.CancelSetup(forceExit);
        }

        /// <summary>
        /// A three-level string map read from the unattended property file; set only in Quiet mode
        /// for setups other than Update, and otherwise left null.
        /// </summary>
        internal Dictionary<string, Dictionary<string, Dictionary<string, string>>> ProcessSetupProperties { get; private set; }

		/// <summary>
		/// Refuses to start without administrator rights. If the user switched language since the
		/// session started, the product is relocalized first. For Update it swaps every current
		/// package for the ones described in manifest.xml beside the executable, carrying over
		/// names and feature choices. After that, every setup type goes through StartSetupProcess.
		/// </summary>
		private void OnUIStartSetup(object sender, SetupTypeEventArgs e)
		{
            if(!IsAdministrator())
            {
                ShowUserError(ResourcesHelper.getInstance().ReadRes("ERROR_UserIsNotAdministrator"));
                return;
            }

            
            if(orignCultureID != this.CurrentCulture.LCID) workflow.Product.ChangeCulture(CurrentCulture);
            //Very important 初始化安装向导安装、卸载

            this.SetupType = e.SetupType;

            if (e.SetupType != ProcessType.Update)
            {
                if (Quiet)
                {
                    this.ProcessSetupProperties = SetupPropertiesManager.GetProperties(e.SetupType, propFile);
                }
            }

		    if (e.SetupType == ProcessType.Update)
		    {
                Current.UpgradeLogger.Write(LogEntryReason.Info, "SetupSession start upgrade K/3 Cloud");

                // Stays true unless a non-MSI package has the Management_WebSite feature
                // unselected; with several non-MSI packages, the last one decides.
                bool either_hadwebsite = true;
                removePackage = new List<AbstractPackage>();
                foreach (var item in workflow.Product.Packages)
                {
                    if (!(item is MSIPackage))
                    {
                        either_hadwebsite = item.GetAllFeatures().Where(t => t.FeatureName == "Management_WebSite").FirstOrDefault().Selected; 
                    }
                    removePackage.Add(item);
                }

                // Removal runs in a second loop so the loop above does not change the collection
                // it is enumerating.
                foreach (var item in removePackage)
                {
                    workflow.Product.Packages.Remove(item);
                }

                string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "manifest.xml");
                SetupConfig config = SetupConfig.LoadFromXml(file);
                // Only KD package entries are handled here; MSI entries are reloaded in the loop
                // further down. Entries whose reload yields null are skipped.
                foreach (KDPackageConfig packageConfig in config.MSIPackages.Where(c => c is KDPackageConfig))
                {
                    KDPackage package = KDPackage.ReLoadFrom(packageConfig, this.workflow.CurrentSession);

                    if (package != null) {
                        this.workflow.Product.Packages.Add(package);
                        // With several KD packages, the last one added sets the product's install
                        // directory.
                        workflow.Product.InstallDirectory = package.InstallDirectory;
                        // If there was no website before the upgrade, the first setup type and the
                        // website feature are deselected in the new package.
                        if (!either_hadwebsite)
                        {
                            package.SetupTypes[0].Selected = false;
                            package.GetAllFeatures().Where(t => t.FeatureName == "Management_WebSite").FirstOrDefault().Selected = false;
                        }
                        // Old MSI packages lend their product name and description, and old
                        // non-MSI packages lend their selections. For each old setup type, only
                        // its first feature is matched by name against every setup type of the new
                        // package. The match records whether it was installed before, and a
                        // previously selected feature selects both the feature and its setup type.
                        // Unselected old features leave the new selections as they are.
                        foreach (var item in removePackage)
                        {
                            if (item is MSIPackage)
                            {
                                package.ProductName = item.ProductName;
                                package.ProductDescription = item.ProductDescription;
                            }
                            else
                            {
                                foreach (var type in item.SetupTypes)
                                {
                                    var ipfeature = type.Features.FirstOrDefault();
                                    foreach (var itemType in package.SetupTypes)
                                    {
                                        var feature = itemType.Features.Where(c => c.FeatureName == ipfeature.FeatureName).FirstOrDefault();
                                        if (feature != null)
                                        {
                                            feature.PerVersionInstalled = ipfeature.Selected;
                                            if (ipfeature.Selected)
                                            {
                                                itemType.Selected = ipfeature.Selected;
                                                feature.Selected = ipfeature.Selected;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                    
                    }
                }

                // MSI packages are reloaded after the KD ones and take over only the old MSI
                // product name and description.
                foreach (MSIPackageConfig msiPackageConfig in
                    config.MSIPackages.Where(c => c is MSIPackageConfig))
                {
                    MSIPackage package = MSIPackage.ReLoadFrom(msiPackageConfig, this.workflow.CurrentSession);
                    if (package != null) {
                        this.workflow.Product.Packages.Add(package);

                        foreach (var item in removePackage)
                        {
                            if (item is MSIPackage)
                            {
                                package.ProductName = item.ProductName;
                                package.ProductDescription = item.ProductDescription;
                            }
                        }
                    }
                    
                }

            
		    }

			// Runs for every setup type, including Update after its package swap.
			StartSetupProcess(e.SetupType);
		}
        /// <summary>
        /// Checks the thread principal, after setting the domain's principal policy so that it is
        /// a WindowsPrincipal.
        /// </summary>
        private bool IsAdministrator()
        {
            System.AppDomain Dom = System.Threading.Thread.GetDomain();
            Dom.SetPrincipalPolicy(System.Security.Principal.PrincipalPolicy.WindowsPrincipal);
            System.Security.Principal.WindowsPrincipal wPrincipal =
                          (System.Security.Principal.WindowsPrincipal)System.Threading.Thread.CurrentPrincipal;
            return wPrincipal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
        }

		/// <summary>
		/// Polls the installer service and asks the user before each retry. Declining records
		/// MSIServiceIsBusy as the exit code and closes the window without starting. A pending or
		/// required reboot also blocks the setup: either the user reboots or the runtime just
		/// stops. Otherwise the workflow gets its setup type, the window's setup UI is built from
		/// the workflow, and only then does the workflow start.
		/// </summary>
		public void StartSetupProcess(ProcessType type)
		{
            if (workflow == null) throw new ArgumentNullException("workflow is null");

            // In Quiet mode ShowRetryMessage sees None, which is not Cancel, so the loop keeps
            // retrying every 400 ms until the service is free.
            while (UtilityEx.InstallServiceIsBusy(this))
            {
                if (ShowRetryMessage("MSI is busy,try it again?"))
                {
                    System.Threading.Thread.Sleep(400);//400ms
                }
                else {
                    Loger.Write(LogEntryReason.Info, "MSI is busy,exit setup");
                    msiExitCode = ExitCodes.MSIServiceIsBusy;
                    mainWindow.CloseWindow();
                    return;
                }
            }

            if (Installer.RebootInitiated || Installer.RebootRequired)
            {
                // In Quiet mode the confirmation returns false, so the runtime stops without
                // rebooting.
                if (ShowConfirmMessage(ResourcesHelper.getInstance().ReadRes("RestartConfirm")))
                {
                    Loger.Write(LogEntryReason.Info, "Restart compluter");
                    // The runtime is stopped before the reboot is requested.
                    runtime.Stop();
                    Utility.RebootLocalHost();
                }
                else
                {
                    Loger.Write(LogEntryReason.Info, "OS require restart,cann't setup");
                    runtime.Stop();
                }
            }
            else
            {
                this.workflow.InitSetupType(type);
                this.mainWindow.ShowSetupUI(MainWinConfig.Build(this.workflow));
                this.workflow.Start();
            }
		}

        private void workflow_StepChanged(object sender, ActionChangedEventArgs e)
		{
            this.mainWindow.ChangeSetupStep(e.To);
		}

		/// <summary>
		/// Only the overall percentage is forwarded; the message, time spans and SelectionSeq are
		/// not shown.
		/// </summary>
		private void workflow_ProgressChanged(object sender, ProgressEventArgs e)
		{
			this.mainWindow.ShowOverallProgress(e.Progress);
		}

		/// <summary>
		/// Null until the workflow finishes; OnUINavigate reads its FinishActions on Complete.
		/// </summary>
		ProcessFinishEventArg finishArgs;
		/// <summary>
		/// A cancelled run gets the Cancel type and message but no finish actions, so Complete then
		/// only stops the runtime. Otherwise the type, message and actions follow the setup type
		/// chosen in OnUIStartSetup. Unhandled workflow exceptions are passed along in both cases.
		/// The navigation bar moves to its end state after the window shows the result.
		/// </summary>
		private void workflow_Finished(object sender, TaskFinishEventArgs e)
		{

            finishArgs = new ProcessFinishEventArg();
            if (e.BeCancelled)
            {
                finishArgs.Type = FinisheType.Cancel;
                finishArgs.Message = ResourcesHelper.getInstance().ReadRes("FinishedSetup_BeCancel_Message");
                finishArgs.Exceptions = workflow.UnhandledExceptions;
            }
            else {
                finishArgs.Type = GetFinishedType(setupType);
                finishArgs.Message = GetFinishedMessage(setupType);
                finishArgs.Exceptions = workflow.UnhandledExceptions;
                finishArgs.FinishActions = GetFinishedActions(setupType);
            }
            
           

            mainWindow.FinishedSetupProcess(finishArgs);
		    mainWindow.CurrentNavSettings.GoEnd();

		}

        /// <summary>
        /// Only SetupNew produces actions: an optional link to the management site and one that
        /// opens the setup log. RemoveAll, Repair, AddRemove, Update and any other type return an
        /// empty list.
        /// </summary>
        private IList<FinishInstallAction> GetFinishedActions(ProcessType setupType)
        {
            IList<FinishInstallAction> actions = new List<FinishInstallAction>();

            string url;

            switch (setupType)
            {
                case ProcessType.SetupNew:
                    // 管理中心超链接
                    url = RegistryHelper.Read(RegistryHive.LocalMachine, ConstTable.Registry.Subkey, ConstTable.Registry.ManagementUri);
                    // With no management URI in the registry, the browser action is left out and a
                    // warning is logged.
                    if (!string.IsNullOrEmpty(url))
                    {
                        string iexpolar = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Internet Explorer\\iexplore.exe");
                        // Falls back to the bare executable name when the browser is not found
                        // under Program Files.
                        if (!File.Exists(iexpolar)) iexpolar = "iexplore.exe";

                        bool openEnable = true;
                        // When the first KD package has Management_WebSite selected (compared
                        // case-insensitively), the action is added checked but disabled.
                        if (setupType == ProcessType.SetupNew)
                        {
                            if (workflow.Product.KDPackages.FirstOrDefault().GetAllFeatures().Where(t => t.Selected && t.FeatureName.Equals("Management_WebSite", StringComparison.CurrentCultureIgnoreCase)).Count() > 0)
                            {
                                openEnable = false;
                            }
                        }

                        Command comand = new Command
                        {
                            Argument = url,
                            FileName = iexpolar,
                            HideWindow = true,
                            Wait = false
                        };


                        actions.Add(new FinishInstallAction
                        {
                            Title = ResourcesHelper.getInstance().ReadRes("FinishControlForInstall_OpenDataCenter"),
                            IsChecked = true,
                            IsEnabled = openEnable,
                            Command = comand
                        });
                    }
                    else
                    {
                        Loger.Write(LogEntryReason.Warning, "Can't get the management uri");
                    }

                    // 安装日志
                    string notepad = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "notepad.exe");
                    // Looks in the Windows folder, then in the System folder, and finally uses the
                    // bare name.
                    if (!File.Exists(notepad))
                    {
                       
                        notepad = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "notepad.exe");
                        if (!File.Exists(notepad))
                        {
                            notepad = "notepad.exe";
                        }
                    }

                    // Opens the same K3Setup.log in the temp directory that the constructor
                    // started logging to.
                    actions.Add(new FinishInstallAction
                    {
                        Title = ResourcesHelper.getInstance().ReadRes("FinishControlForInstall_OpenLogFile"),
                        IsChecked = true,
                        Command = new Command
                        {
                            Argument = Path.Combine(Environment.GetEnvironmentVariable("temp"), "K3Setup.log"),
                            FileName = notepad,
                            HideWindow = true,
                            Wait = false
                        }
                    });

                    break;
                case ProcessType.RemoveAll:
                case ProcessType.Repair:
                case ProcessType.AddRemove:
                    break;

                case ProcessType.Update:
                    Current.UpgradeLogger.Write(LogEntryReason.Info, "GetFinishedActions upgrade K/3 Cloud");

                    url = RegistryHelper.Read(RegistryHive.LocalMachine, ConstTable.Registry.WebSiteSubkey, ConstTable.Registry.ManagerCenterWebSiteUrl);

                    if (string.IsNullOrEmpty(url))
                    {
                        url = RegistryHelper.Read(RegistryHive.LocalMachine, ConstTable.Registry.Subkey, ConstTable.Registry.ManagementUri);
                    }
                    break;
                default:

                    break;
            }
            return actions;
        }
        

		/// <summary>
		/// New setup, repair, add/remove and update all map to Install, and RemoveAll maps to
		/// UnInstall; any other value falls through to Cancel.
		/// </summary>
		private FinisheType GetFinishedType(ProcessType setupType)
		{
			switch (setupType)
			{
				case ProcessType.SetupNew:
				case ProcessType.Repair:
                case ProcessType.AddRemove:
                case ProcessType.Update:
					return FinisheType.Install;
                case ProcessType.RemoveAll:
					return FinisheType.UnInstall;
			}

			return FinisheType.Cancel;
		}

        /// <summary>
        /// Unlisted types reuse the new-setup success text.
        /// </summary>
        private string GetFinishedMessage(ProcessType setupType)
        {
            switch (setupType)
            {
                case ProcessType.SetupNew:
                    return ResourcesHelper.getInstance().ReadRes("FinishedSetup_NewSetup_Successfully");
                case ProcessType.Repair:
                    return ResourcesHelper.getInstance().ReadRes("FinishedSetup_Repair_Successfully");
                case ProcessType.AddRemove:
                    return ResourcesHelper.getInstance().ReadRes("FinishedSetup_AddRemove_Successfully");
                case ProcessType.RemoveAll:
                    return ResourcesHelper.getInstance().ReadRes("FinishedSetup_RemvoeAll_Successfully");
                case ProcessType.Update:
                    return ResourcesHelper.getInstance().ReadRes("FinishedSetup_Update_Successfully");
                default:
                    return ResourcesHelper.getInstance().ReadRes("FinishedSetup_NewSetup_Successfully");
            }
        }

        //用于主界面过程切换时，设置按钮状态
        private void SetNavBar_WFBusy(bool isBusy)
        {
            // While busy, both buttons are disabled whatever the workflow state; when idle, they
            // follow CanGoNext and CanGoPrevious.
            if (isBusy)
            {
                mainWindow.CurrentNavSettings.Next.Enable = false;
                mainWindow.CurrentNavSettings.Previous.Enable = false ;
            }
            else
            {
                mainWindow.CurrentNavSettings.Next.Enable = workflow.CanGoNext;
                mainWindow.CurrentNavSettings.Previous.Enable = workflow.CanGoPrevious;
            }
        }

        /// <summary>
        /// Records the busy flag that OnUINavigate checks before touching the buttons, then updates
        /// them.
        /// </summary>
        private void workflow_OnRuningChanged(object sender, BusyEventArgs e)
        {
            isRuning = e.IsBusy;
            SetNavBar_WFBusy(e.IsBusy);
        }

        /// <summary>
        /// Returns None without showing anything in Quiet mode or before a window is bound; each
        /// Show method below reads None in its own way.
        /// </summary>
        public MessageResult ShowUserPrompt(UserPromptEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }
            // 防止多个对话框显示出来
            lock (this)
            {
                if (this.Quiet || this.mainWindow == null)
                {
                    return MessageResult.None;
                }
                return (MessageResult)this.mainWindow.ShowUserPrompt(e);
            }
        }

        /// <summary>
        /// Applies the same Quiet and missing-window rule and the same lock as ShowUserPrompt, for
        /// a window the caller builds.
        /// </summary>
        public MessageResult ShowCustomUserPrompt(System.Windows.Window win)
        {
            lock (this)
            {
                if (this.Quiet || this.mainWindow == null)
                {
                    return MessageResult.None;
                }
                return (MessageResult)this.mainWindow.ShowCustomUserPrompt(win);
            }
        }

        /// <summary>
        /// True only for an explicit Yes; No, None and any other result give false. The second
        /// button is the default.
        /// </summary>
        public bool ShowConfirmMessage(string message, string caption = null)
        {
            return this.ShowUserPrompt(new UserPromptEventArgs(message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2)) == MessageResult.Yes;
        }

        public void ShowUserMessage(string message, string caption = null)
        {
            this.ShowUserPrompt(new UserPromptEventArgs(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1));
        }

        public void ShowUserError(string message, string caption = null)
        {
            this.ShowUserPrompt(new UserPromptEventArgs(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1));
        }

		/// <summary>
		/// Only Cancel counts as giving up, so None from Quiet mode is read as a retry.
		/// </summary>
		public bool ShowRetryMessage(string message, string caption = null)
		{
			MessageResult result = this.ShowUserPrompt(new UserPromptEventArgs(message, caption, MessageBoxButtons.RetryCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1));

			return (result != MessageResult.Cancel);
		}

        /// <summary>
        /// 是否后台运行
        /// </summary>
        public bool Quiet { get; private set; }

        /// <summary>
        /// 是否卸载
        /// </summary>
        public bool Unistall { get; private set; }

        /// <summary>
        /// 是否升级
        /// </summary>
        public bool Upgrade { get; private set; }

        /// <summary>
        /// Tells the user that the cancel is pending, on a pool thread so that the installer's
        /// callback thread goes on at once.
        /// </summary>
        internal void ShowCancelPendingPromptAsync()
        {
            ThreadPool.QueueUserWorkItem(state => ShowUserMessage(ResourcesHelper.getInstance().ReadRes("CancelSetupPending")));
        }

        public Log Loger { get; private set; }

        public Log UpgradeLogger { get; private set; }

        private Log MSILoger { get; set; }

        /// <summary>
        /// Reads the workflow's list directly, so NewSetupProcess must have run first.
        /// </summary>
        public List<Exception> UnHandledExceptions
        {
            get
            {
                return this.workflow.UnhandledExceptions;
            }
        }

        /// <summary>
        /// Clears the workflow's exception list, stops the runtime and closes the three logs; the
        /// closing entry is written to the main log before it stops.
        /// </summary>
        public void Dispose()
        {
            if (this.workflow != null)
                this.workflow.UnhandledExceptions.Clear();
            this.runtime.Stop();
            Loger.Write(LogEntryReason.Info, "End Setup Session...");
            Loger.StopSetupLogging(false);
            MSILoger.StopWindowsInstallerLog(false);
            UpgradeLogger.StopSetupLogging(false);
        }


		internal SetupProcess workflow;
		ISetupWindow mainWindow;
	    private string propFile = "";

		SetupRuntime runtime;
		private CultureInfo currentCulture;
		private bool isRuning = false;

        string releasenote = "";
		/// <summary>
		/// Returns the localized variant of the assigned file, or of releasenotes.htm when none is
		/// assigned.
		/// </summary>
		public string ReleaseNotesFile {
            get { return getFileWithMutiLanguage(releasenote,"releasenotes.htm"); }
            set { releasenote = value; }
		}

        string eula = "";
        /// <summary>
        /// Returns the localized variant of the assigned file, or of eula.htm when none is
        /// assigned.
        /// </summary>
        public string EULAFile
        {
            get { return getFileWithMutiLanguage(eula, "eula.htm"); }
            set { eula = value; }
        }
        
        /// <summary>
        /// 获取当前语言下的文档文件，不存在时返回指定文件或默认文件
        /// </summary>
        /// <param name="defaultfile"></param>
        /// <returns></returns>
        private string getFileWithMutiLanguage(string file,string defaultfile)
        {
            if (string.IsNullOrEmpty(defaultfile) && string.IsNullOrEmpty(file)) throw new ArgumentNullException("Default file & file all are empty");
            
            // An explicit file wins over the default. The localized name takes the current
            // culture's EULA suffix and replaces EULA with the file's base name: with eula.htm and
            // culture 2052 this gives eula.zh-CN.htm in the same folder. The base file must exist
            // even when the localized one does, and the base file is returned when the localized
            // one is missing.
            string realfile = string.IsNullOrEmpty(file) ? defaultfile : file;
            if (!File.Exists(realfile)) throw new FileNotFoundException(realfile);
            string realExt = Path.GetExtension(realfile);
            string realFileName = Path.GetFileNameWithoutExtension(realfile);
            string realFullName = Path.Combine(Path.GetDirectoryName(realfile), GetEULAFileName(CurrentCulture).Replace("EULA", realFileName));

            if (File.Exists(realFullName))
                return realFullName;
            else
                return realfile;
        }

        /// <summary>
        /// Zero unless set through SetMSIExitCode, or by StartSetupProcess when the user gives up
        /// on a busy installer service.
        /// </summary>
        internal uint msiExitCode = 0;
        public uint MSIExitCode 
        {
            get { return msiExitCode; }
        }

        public void SetMSIExitCode(uint val)
        {
            msiExitCode = val;
        }

        /// <summary>
        /// True with no workflow or before the workflow is initialized. After cancel or completion,
        /// true only if the runtime has no running process. In every other state, false.
        /// </summary>
        public bool CanExit
        { 
            get {
                if (workflow == null) return true;
                if (workflow.State == TaskState.NotInitialized) return true;
                if (workflow.State == TaskState.Cancelled || workflow.State == TaskState.Completed) 
                {
                    if (this.runtime.HasRuningProcess) return false;
                    else return true;
                }
                else {
                    return false;
                }
            }
        }
	}
}
