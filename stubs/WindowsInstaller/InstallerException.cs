// Stand-in for the Windows Installer engine (msi.dll and its managed API), which needs a Windows host.
using System;

namespace Microsoft.WindowsInstaller
{
    /// <summary>
    /// Receives the engine's messages while an operation runs; the answer steers the engine.
    /// </summary>
    public delegate MessageResult ExternalUIRecordHandler(object context, int messageType, Record record);

    public class InstallerException : Exception
    {
        public InstallerException(int errorCode, string message)
            : base(message)
        {
            this.ErrorCode = errorCode;
        }

        /// <summary>
        /// The Windows Installer error number, e.g. 1605 for an unknown product.
        /// </summary>
        public int ErrorCode { get; private set; }
    }

    /// <summary>
    /// The operation was cancelled through the external UI handler (error 1602).
    /// </summary>
    public class InstallCanceledException : InstallerException
    {
        public InstallCanceledException()
            : base(1602, "User cancelled installation.")
        {
        }
    }
}
