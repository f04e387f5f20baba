/*
 * Extension methods on SetupSession that run install, repair, modify and uninstall work, choosing
 * the path by package type. MSIPackage operations set session.Installer.ProgressChanged, then
 * start a worker through CurrentRuntime.StartAsynWork that clears CancelPending, calls Installer
 * and reports through finishedCallback. Other packages are cast to KDPackage and handled on the
 * calling thread. All of them share session.Installer's ProgressChanged and CancelPending and the
 * session's MSI exit code, so a cancel or failure in one operation is visible to the next.
 * GetTotalCost reads disk cost from either the installed product or the package file.
 */
using System.Threading;
using Kingdee.K3.Setup.Fx.SetupModel;
using Microsoft.WindowsInstaller;
using Microsoft.Win32;
using System;

namespace Kingdee.K3.Setup.Fx
{
    public static class MSIInstallerEx
    {
        /// <summary>
        /// An MSIPackage goes to the asynchronous InstallMSIPackage. Anything else is cast to
        /// KDPackage and installed on the calling thread, with the result written into
        /// session.msiExitCode; the callbacks are not used on that path.
        /// </summary>
        public static void InstallPackage(this SetupSession session, AbstractPackage package, EventHandler<ProgressEventArgs> progressCallback, EventHandler<TaskFinishEventArgs> finishedCallback)
        {
            if (package is MSIPackage)
                session.InstallMSIPackage(package as MSIPackage, progressCallback, finishedCallback);
            else
                session.Installer.Install(package as KDPackage, out session.msiExitCode);
        }

        /// <summary>
        /// Only an MSIPackage is repaired; any other package type returns without doing anything.
        /// </summary>
        public static void RepairPackage(this SetupSession session, AbstractPackage package, EventHandler<ProgressEventArgs> progressCallback, EventHandler<TaskFinishEventArgs> finishedCallback, string installPath)
        {
            if (package is MSIPackage)
                session.RepairMSIPackage(package as MSIPackage, progressCallback, finishedCallback, installPath);
        }

        public static void ModifyPackage(this SetupSession session, AbstractPackage package, EventHandler<ProgressEventArgs> progressCallback, EventHandler<TaskFinishEventArgs> finishedCallback, string InstallPath)
        {
            if (package is MSIPackage)
                session.ModifyMSIPackage(package as MSIPackage, progressCallback, finishedCallback, InstallPath);
            else
                session.ModifyKDPackage(package as KDPackage, progressCallback, finishedCallback, InstallPath);
        }
        
        /// <summary>
        /// Non-MSI packages are uninstalled on the calling thread with progressCallback and a fixed
        /// true third argument. finishedCallback and isRollback are used only on the MSIPackage
        /// path.
        /// </summary>
        public static void UnInstallPackage(this SetupSession session, AbstractPackage package, EventHandler<ProgressEventArgs> progressCallback, EventHandler<TaskFinishEventArgs> finishedCallback, bool isRollback)
        {
            if (package is MSIPackage)
                session.UnInstallMSIPackage(package as MSIPackage, progressCallback, finishedCallback, isRollback);
            else
                session.Installer.UnInstall(package as KDPackage, progressCallback, true);
        }

        internal static void InstallMSIPackage(this SetupSession session, MSIPackage package, EventHandler<ProgressEventArgs> progressCallback, EventHandler<TaskFinishEventArgs> finishedCallback)
        {
            // Checked before any work starts, so an already installed product throws
            // SetupException straight to the caller rather than inside the worker.
            if (package.BeInstalled)
            {
                throw new SetupException(string.Format("Product {0} is installed!", package.ProductName));
            }

            // Assigned before the worker starts so progress raised during the run reaches the
            // caller's handler. It stays set after this method returns until a later call
            // overwrites it.
            session.Installer.ProgressChanged = progressCallback;
            Action action = () =>
            {
                try
                {
                    // Cleared inside the worker so that a cancel left over from an earlier run, or
                    // from the failure delegate below, does not stop this install.
                    session.Installer.CancelPending = false;
                    session.Installer.Install(package, out session.msiExitCode);
                    if (finishedCallback != null)
                    {
                        finishedCallback(session, new TaskFinishEventArgs(false, "MSIPackage"));
                    }
                }
                catch (InstallerException ex)
                {
                    // 1602 is the Windows Installer code for an installation cancelled by the
                    // user. It is reported through finishedCallback with true instead of false,
                    // not treated as an error.
                    if (ex.ErrorCode == 1602)
                    {
                        if (finishedCallback != null)
                            finishedCallback(session, new TaskFinishEventArgs(true, "MSIPackage"));
                    }
                    else
                    {
                        session.Loger.Write(LogEntryReason.Error,string.Format("InstallMSIPackage:{0},{1}",ex.ToString(),ex.StackTrace.ToString()));
                        // Other installer errors are logged with their stack trace, then rethrown
                        // wrapped as SetupException so they leave the worker action.
                        throw new SetupException(ex.Message, ex);
                    }

                }
            };

            // The second delegate receives an exception. It passes the exception to
            // ExceptionHandler, raises CancelPending and records uint.MaxValue through
            // SetMSIExitCode.
            session.CurrentRuntime.StartAsynWork(action, (ex) =>
            {
                ExceptionHandler.HandleEx(session,ex);
                session.Installer.CancelPending = true;
                session.SetMSIExitCode(uint.MaxValue);
            });
        }

        /// <summary>
        /// Follows the same pattern as InstallMSIPackage without the installed check, and
        /// installPath is passed to Repair as given. finishedCallback is invoked without a null
        /// test, so a caller must supply one.
        /// </summary>
        internal static void RepairMSIPackage(this SetupSession session, MSIPackage package, EventHandler<ProgressEventArgs> progressCallback, EventHandler<TaskFinishEventArgs> finishedCallback, string installPath = null)
        {
            session.Loger.Write(LogEntryReason.Info, "RepairMSIPackage " + package.ProductName);
            session.Installer.ProgressChanged = progressCallback;
            session.CurrentRuntime.StartAsynWork(() =>
            {
                try
                {
                    session.Installer.CancelPending = false;
                    session.Installer.Repair(package, installPath);
                    finishedCallback(session, new TaskFinishEventArgs(false, "MSIPackage"));
                }
                catch (InstallerException ex)
                {
                    if (ex.ErrorCode == 1602)
                        finishedCallback(session, new TaskFinishEventArgs(true, "MSIPackage"));
                    else
                        throw new SetupException(ex.Message, ex);
                }

            }, (ex) =>
            {
                ExceptionHandler.HandleEx(session,ex);
                session.Installer.CancelPending = true;
                session.SetMSIExitCode(uint.MaxValue);
            });
        }

        /// <summary>
        /// There is no try/catch here: any InstallerException, a 1602 cancel included, reaches the
        /// caller. CancelPending is left as it is, and finishedCallback runs only if Update
        /// returns.
        /// </summary>
        public static void UpdateMSIPackage(this SetupSession session, MSIPackage package, EventHandler<ProgressEventArgs> progressCallback, EventHandler<TaskFinishEventArgs> finishedCallback, string installPath = null)
        {
            // This runs synchronously on the caller's thread, then reports the finish.
            session.Installer.ProgressChanged = progressCallback;
            session.Installer.Update(package, installPath);
            if (finishedCallback != null)
                finishedCallback(session, new TaskFinishEventArgs(false, "MSIPackage"));
        }

        /// <summary>
        /// Asynchronous like RepairMSIPackage but calls AddOrRemove with InstallPath. A 1602 cancel
        /// and other errors are handled the same way, and finishedCallback must not be null.
        /// </summary>
        internal static void ModifyMSIPackage(this SetupSession session, MSIPackage package, EventHandler<ProgressEventArgs> progressCallback, EventHandler<TaskFinishEventArgs> finishedCallback, string InstallPath)
        {
            session.Loger.Write(LogEntryReason.Info, "ModifyMSIPackage " + package.ProductName);
            session.Installer.ProgressChanged = progressCallback;
            session.CurrentRuntime.StartAsynWork(() =>
            {
                try
                {
                    session.Installer.CancelPending = false;
                    session.Installer.AddOrRemove(package, InstallPath);
                    finishedCallback(session, new TaskFinishEventArgs(false, "MSIPackage"));
                }
                catch (InstallerException ex)
                {
                    if (ex.ErrorCode == 1602)
                        finishedCallback(session, new TaskFinishEventArgs(true, "MSIPackage"));
                    else
                        throw new SetupException(ex.Message, ex);
                }

            }, (ex) =>
            {
                ExceptionHandler.HandleEx(session, ex);
                session.Installer.CancelPending = true;
                session.SetMSIExitCode(uint.MaxValue);
            });
        }

        /// <summary>
        /// Runs on the calling thread, only logging and then calling AddOrRemove. progressCallback,
        /// finishedCallback and InstallPath are not used.
        /// </summary>
        internal static void ModifyKDPackage(this SetupSession session, KDPackage package, EventHandler<ProgressEventArgs> progressCallback, EventHandler<TaskFinishEventArgs> finishedCallback, string InstallPath)
        {
            session.Loger.Write(LogEntryReason.Info, "ModifyKDPackage " + package.ProductName);
            session.Installer.AddOrRemove(package);
        }

        /// <summary>
        /// Swaps in the given progress handler, then raises CancelPending. The flag stays true
        /// until the next MSI wrapper clears it when its worker starts.
        /// </summary>
        public static void CancelMSIInstalling(this SetupSession session, EventHandler<ProgressEventArgs> progressCallback)
        {
            session.Loger.Write(LogEntryReason.Info, "Cancel installing ");
            session.Installer.ProgressChanged = progressCallback;
            session.Installer.CancelPending = true;
        }

        /// <summary>
        /// Uninstalls by product code on the worker. finishedCallback gets isRollback as its first
        /// argument, so a rollback uninstall reports true and a plain one false. The optional
        /// restEvent lets a caller block until the worker ends, either normally or with an
        /// InstallerException.
        /// </summary>
        public static void UnInstallMSIPackage(this SetupSession session, MSIPackage package, EventHandler<ProgressEventArgs> progressCallback, EventHandler<TaskFinishEventArgs> finishedCallback, bool isRollback, System.Threading.AutoResetEvent restEvent = null)
        {
            session.Loger.Write(LogEntryReason.Info, "UnInstallMSIPackage " + package.ProductName);
            session.Installer.ProgressChanged = progressCallback;
            session.CurrentRuntime.StartAsynWork(() =>
            {
                try
                {
                    session.Installer.CancelPending = false;
                    // The product code is passed exactly as ToString returns it, whereas
                    // GetTotalCost wraps the same string in braces before calling OpenProduct.
                    session.Installer.UnInstall(package.ProductCode.ToString());
                    if (finishedCallback != null)
                    {
                        finishedCallback(session, new TaskFinishEventArgs(isRollback, "MSIPackage"));
                    }
                    if (restEvent != null)
                    {
                        // After a successful uninstall the event is signalled once
                        // finishedCallback has run.
                        restEvent.Set();
                    }
                }
                catch (InstallerException ex)
                {
                    // Installer errors are stored as exit codes, not rethrown, so the failure
                    // handler below does not run for them. Math.Abs keeps the uint cast from a
                    // negative code. The event is signalled so that a waiting caller reads it.
                    session.msiExitCode = (uint)Math.Abs(ex.ErrorCode);
                    ExceptionHandler.HandleEx(session, ex);
                    if (restEvent != null)
                        restEvent.Set();
                }

            }, (ex) =>
            {
                ExceptionHandler.HandleEx(session, ex);
                session.Installer.CancelPending = true;
                session.SetMSIExitCode(uint.MaxValue);
            });
        }

        /// <summary>
        /// Synchronous form of UnInstallMSIPackage. Installer errors go into session.msiExitCode
        /// and to ExceptionHandler, other exceptions reach the caller, and finishedCallback must be
        /// non-null.
        /// </summary>
        public static void DeleteMSIPackage(this SetupSession session, MSIPackage package, EventHandler<ProgressEventArgs> progressCallback, EventHandler<TaskFinishEventArgs> finishedCallback, bool isRollback)
        {
            try
            {
                session.Installer.CancelPending = false;
                session.Installer.UnInstall(package.ProductCode.ToString());
                finishedCallback(session, new TaskFinishEventArgs(isRollback, "MSIPackage"));
            }
            catch (InstallerException ex)
            {
                session.msiExitCode = (uint)Math.Abs(ex.ErrorCode);
                ExceptionHandler.HandleEx(session, ex);
            }
        }

        /// <summary>
        /// Reads the cost from the installed product when BeInstalled is true, otherwise from the
        /// MSI file opened read-only. Each session is disposed by its using block after
        /// GetTotalCost has built the returned array.
        /// </summary>
        public static InstallCost[] GetTotalCost(this SetupSession session, MSIPackage package)
        {
            Session installerSession = null;
            if (package.BeInstalled)
            {
                // Braces are added around the product code before OpenProduct, so a code string X
                // becomes {X}.
                string productCode = "{" + package.ProductCode.ToString() + "}";
                using (installerSession = Installer.OpenProduct(productCode))
                {
                    return installerSession.GetTotalCost();
                }
               
            }
            else
            {
                using (Database database = Installer.OpenDatabase(package.MSIPath, DatabaseOpenMode.ReadOnly))
                {
                    // Passing false keeps machine state, so the package session is evaluated
                    // against this computer rather than ignoring what is already present.
                    using (installerSession = Installer.OpenPackage(database, false))
                    {
                        return installerSession.GetTotalCost();
                    }
                }
            }
        }
    }
}
