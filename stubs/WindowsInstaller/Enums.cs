// Stand-in for the Windows Installer engine (msi.dll and its managed API), which needs a Windows host.
// It keeps the values of the engine's documented enumerations.
using System;

namespace Microsoft.WindowsInstaller
{
    /// <summary>
    /// Kind of a message sent to an external UI handler, held in the top byte of the message type.
    /// </summary>
    public enum InstallMessage
    {
        FatalExit = 0x00000000,
        Error = 0x01000000,
        Warning = 0x02000000,
        User = 0x03000000,
        Info = 0x04000000,
        FilesInUse = 0x05000000,
        ResolveSource = 0x06000000,
        OutOfDiskSpace = 0x07000000,
        ActionStart = 0x08000000,
        ActionData = 0x09000000,
        Progress = 0x0A000000,
        CommonData = 0x0B000000,
        Initialize = 0x0C000000,
        Terminate = 0x0D000000,
        ShowDialog = 0x0E000000,
        RMFilesInUse = 0x19000000,
    }

    /// <summary>
    /// Message filter of an external UI handler or a log: one bit per message kind.
    /// </summary>
    [Flags]
    public enum InstallLogModes
    {
        None = 0,
        FatalExit = 1 << 0,
        Error = 1 << 1,
        Warning = 1 << 2,
        User = 1 << 3,
        Info = 1 << 4,
        FilesInUse = 1 << 5,
        ResolveSource = 1 << 6,
        OutOfDiskSpace = 1 << 7,
        ActionStart = 1 << 8,
        ActionData = 1 << 9,
        Progress = 1 << 10,
        CommonData = 1 << 11,
        Initialize = 1 << 12,
        Terminate = 1 << 13,
        ShowDialog = 1 << 14,
        RMFilesInUse = 1 << 25,
        PropertyDump = Progress,
        Verbose = Initialize,
        ExtraDebug = Terminate,
    }

    public enum MessageResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Abort = 3,
        Retry = 4,
        Ignore = 5,
        Yes = 6,
        No = 7,
    }

    public enum InstallState
    {
        InvalidArgument = -2,
        Unknown = -1,
        Advertised = 1,
        Absent = 2,
        Local = 3,
        Source = 4,
        Default = 5,
    }

    public enum InstallUILevel
    {
        None = 2,
    }

    [Flags]
    public enum ReinstallModes
    {
        FileExact = 0x10,
        FileReplace = 0x40,
    }

    public enum InstallProperty
    {
        PackageName,
        ProductName,
        InstallSource,
    }

    public enum InstallContext
    {
        UserManaged = 1,
        UserUnmanaged = 2,
        Machine = 4,
    }

    public enum SourceType
    {
        Network = 1,
    }

    public enum DatabaseOpenMode
    {
        ReadOnly = 0,
    }

    public enum ValidationError
    {
    }
}
