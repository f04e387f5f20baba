/*
 * Routes setup errors to the innermost exception of a chain. Under the Terminated policy that
 * exception is rethrown. Otherwise it is logged and shown to the user through the session, and for
 * non-quiet sessions it is also kept in the process's UnhandledExceptions list.
 */
using System;
using Microsoft.WindowsInstaller;
using System.Windows.Forms;

namespace Kingdee.K3.Setup.Fx
{
    public static class ExceptionHandler
    {
        public static void HandleEx(this SetupProcess process, Exception ex)
        {
            var rlex = GetReallyEx(ex);
            // Under Terminated the innermost exception is thrown, so the outer wrappers and their
            // messages do not reach the caller.
            if (process.ExceptionPolicy == ExceptionPolicies.Terminated)
            {
                throw rlex;
            }
            HandleEx(process.CurrentSession, rlex);
            if (!process.CurrentSession.Quiet)
            {
                process.UnhandledExceptions.Add(rlex);
            }
        }

        static Exception GetReallyEx(Exception ex)
        {
            var rlex = ex;
            while (rlex.InnerException != null)
            {
                rlex = rlex.InnerException;
            }

            return rlex;
        }

        public static void HandleEx(this SetupSession session, Exception ex)
        {
            var realex = GetReallyEx(ex);
            session.Loger.Write(LogEntryReason.Error, "安装过程中产生异常", realex);
            if (session.Quiet)
            {
                session.workflow.MainWindow.CloseWindow();
            }

            // The type test uses the exception as passed in; when called from the process
            // overload, that is already the innermost one.
            if (!(ex is InstallCanceledException))
            {
                session.ShowUserPrompt(new UserPromptEventArgs()
                {
                    Message = realex.Message,
                    MessageBoxButtons = MessageBoxButtons.OK,
                    MessageBoxIcon = MessageBoxIcon.Error
                });
            }
        }

    }
}
