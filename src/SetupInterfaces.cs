using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Kingdee.K3.Setup.Fx
{
    /// <summary>
    /// 安装步骤或任务
    /// </summary>
    public interface ISetupTask
    {
        string TaskName { get; set; }

        int Progress { get; }

        event EventHandler<ProgressEventArgs> ProgressChanged;

        void Start();

        void Cancel();
    }

    /// <summary>
    /// 任务在某一状态下的启动与取消
    /// </summary>
    public interface ISetupTaskState
    {
        void Start();

        void Cancel();
    }

    public interface IChangeCulture
    {
        void ChangeCulture(CultureInfo culture);
    }

    public interface IGetUserInputData
    {
        void GetUserInputData(object sender, ProcessPropertyCollection propertiesCollection);
    }

    /// <summary>
    /// The setup program's main window, named in the manifest and created with the session. The
    /// prompts answer with DialogResult, whose values are those of MessageResult and of WPF's
    /// MessageBoxResult.
    /// </summary>
    public interface ISetupWindow : IChangeCulture
    {
        string ProductVersion { get; set; }

        NavigationSetting CurrentNavSettings { get; }

        event EventHandler<NavCommandEventArgs> OnNavigate;

        event EventHandler<SetupTypeEventArgs> OnStartSetup;

        event EventHandler<LanguageEventArgs> OnLanguageChanged;

        void InitializeWindow(bool beInstalled);

        void ShowSetupUI(MainWinConfig config);

        void ChangeSetupStep(int step);

        void ShowOverallProgress(int progress);

        void FinishedSetupProcess(ProcessFinishEventArg e);

        System.Windows.Forms.DialogResult ShowUserPrompt(UserPromptEventArgs e);

        System.Windows.Forms.DialogResult ShowCustomUserPrompt(Window window);

        void ShowTaskControl(UserControl control);

        void Close();

        /// <summary>
        /// Closes the window from any thread.
        /// </summary>
        void CloseWindow();
    }
}
