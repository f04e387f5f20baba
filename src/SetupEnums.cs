namespace Kingdee.K3.Setup.Fx
{
    /// <summary>
    /// 安装类型
    /// </summary>
    public enum ProcessType
    {
        SetupNew,
        RemoveAll,
        AddRemove,
        Repair,
        Update
    }

    /// <summary>
    /// 任务状态
    /// </summary>
    public enum TaskState
    {
        NotInitialized,
        Waiting,
        Pending,
        Running,
        Cancelled,
        Completed
    }

    /// <summary>
    /// 导航命令
    /// </summary>
    public enum NavCommands
    {
        Unknown,
        Cancel,
        Complete,
        Next,
        Previous
    }

    /// <summary>
    /// 安装结束类型
    /// </summary>
    public enum FinisheType
    {
        Install,
        UnInstall,
        Cancel
    }

    /// <summary>
    /// 异常处理策略: Handled reports the exception and goes on, Terminated rethrows it.
    /// </summary>
    public enum ExceptionPolicies
    {
        Handled = 0,
        Terminated
    }

    public enum ReleaseAssemblyKind
    {
        x86,
        x64
    }

    /// <summary>
    /// 安装包当前执行的动作
    /// </summary>
    public enum ProductActionState
    {
        Detect,
        Install,
        Repair,
        Uninstall
    }

    /// <summary>
    /// Field 1 of a Windows Installer progress record.
    /// </summary>
    public enum ProgressMessageType
    {
        Initialize = 0,
        ActionInfo = 1,
        ProgressReport = 2,
        CustomActionProgress = 3
    }

    public enum ErrorProcessState
    {
        UnProcess,
        Processed
    }

    public enum ErrorProcessType
    {
        ExtendedInstall
    }

    /// <summary>
    /// 支持的操作系统，清单中SupportedOSes按名称列出
    /// </summary>
    public enum WindowsOS
    {
        WindowsXP,
        WindowsServer2003,
        WindowsVista,
        WindowsServer2008,
        Windows7,
        WindowsServer2008R2,
        Windows8,
        WindowsServer2012
    }

    /// <summary>
    /// 支持的CPU，清单中SupportedCPUs按名称列出
    /// </summary>
    public enum FrameworkProcessor
    {
        x86,
        x64
    }
}
