/*
 * Runs Windows Installer packages through an external UI callback, and also copies or deletes
 * loose package files for extended features. Most MSI operations follow the same order. They reset
 * per-run state with initParams, register extUIRecordHandler with a message filter chosen from
 * Quiet, and then call into Installer, which sends its messages to the handler while that call
 * runs. The handler turns progress records into tick counts, which determineProgress scales into
 * the fromProgress..toProgress window and raises through ProgressChanged. Error and files-in-use
 * messages become prompts through the session, or log lines when Quiet. Other threads steer a
 * running install through the shared flags CancelPending, Pause and DownloadCompleted, which the
 * handler polls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using Kingdee.K3.Setup.Fx.Resourse;
using Microsoft.WindowsInstaller;
using Microsoft.Win32;
using System.IO;
using System.Globalization;
using System.Linq;
using String = System.String;

namespace Kingdee.K3.Setup.Fx
{
    /// <summary>
    /// Embedded WindowsInstaller Engine MSI安装器
    /// </summary>
    public partial class MSIInstaller
    {
        /// <summary>
        /// Session that supplies the logger, the user prompts and the asynchronous cancel prompt
        /// used by the message handler.
        /// </summary>
        private SetupSession CurrentSession;
        
        /// <summary>
        /// Gets or sets the progress changed handler.
        /// </summary>
        /// <value>The progress changed handler.</value>
        public EventHandler<ProgressEventArgs> ProgressChanged { get; set; }

        /// <summary>
        /// True when the current phase counts ticks up from fromProgress; false when it counts down
        /// from toProgress.
        /// </summary>
        private bool ForwardProgress;
        /// <summary>
        /// Running tick count of the current phase, advanced by progress reports and by each
        /// ActionData increment.
        /// </summary>
        private int CurrentProgressTicks;
        /// <summary>
        /// Total ticks announced by the last accepted Initialize record; while it is 0 the
        /// percentage stays at fromProgress going forward, or at toProgress going backward.
        /// </summary>
        private int ExpectedTotalProgressTicks;
        /// <summary>
        /// Set by an accepted Initialize record; while false, ActionInfo, ProgressReport and
        /// custom-action records are ignored.
        /// </summary>
        private bool inProgress;
        /// <summary>
        /// Sum of custom-action ticks for the current phase; determineProgress does not read it.
        /// </summary>
        private int CustomActionProgressTicksAddition;
        /// <summary>
        /// Ticks added for each ActionData message, taken from the last ActionInfo record and reset
        /// to 0 at every ActionStart.
        /// </summary>
        private int msiActionDataTickIncrement;
        /// <summary>
        /// Same handle as the session's pause event; the handler waits on it while Pause is true.
        /// </summary>
        private EventWaitHandle pauseHandler = null;
        /// <summary>
        /// One instance is reused for every MSI progress report, so listeners receive the same
        /// object with updated fields each time.
        /// </summary>
        private ProgressEventArgs progressArgs;

        /// <summary>
        /// Percentage window that tick counts are scaled into; UnInstall(string) narrows it to
        /// 90..100, and the other operations use 0..100.
        /// </summary>
        private int fromProgress = 0;
        private int toProgress = 100;
        

        /// <summary>
        /// Quiet is copied once here, so a later change to the session's Quiet does not affect this
        /// instance.
        /// </summary>
        internal MSIInstaller(SetupSession session)
        {
            this.CurrentSession = session;
            this.pauseHandler = session.pauseSetupEvent;
            this.Quiet = session.Quiet;
            initParams();
        }

        /// <summary>
        /// Resets every per-run value, including CancelPending, so a cancel requested before an
        /// operation starts is discarded by that operation's own call here. A fresh progressArgs
        /// keeps a previous run's object from being changed further.
        /// </summary>
        private void initParams()
        {
            this.fromProgress = 0;
            this.toProgress = 100;

            this.CancelPending = false;
            this.ForwardProgress = false; 
            this.CurrentProgressTicks = 0;
            this.ExpectedTotalProgressTicks = 0;
            this.inProgress = false;
            this.CustomActionProgressTicksAddition = 0;
            this.msiActionDataTickIncrement = 0;
            this.progressArgs = new ProgressEventArgs();

        }

        /// <summary>
        /// External UI callback registered with Installer.SetExternalUI, with this instance passed
        /// as context. Its MessageResult tells the installer how to proceed: OK continues, Cancel
        /// stops, Retry tries a file again, Ignore skips, and None gives no answer. The finally
        /// block disposes the record on every return path, so the record must not be kept after the
        /// call.
        /// </summary>
        private MessageResult extUIRecordHandler(object context, int messageType, Record record)
        {
            // While Pause is true, every message blocks the installer's calling thread here until
            // the shared handle is signalled, which stalls the whole installation.
            if (this.Pause)
                this.pauseHandler.WaitOne();

            if (null == context)
            {
                throw new ArgumentNullException("context");
            }

            MessageResult result;

            try
            {
                // Names the calling thread only when it has no name yet, because a thread's name
                // can be set only once; this lets log output tell installer callbacks apart.
                if (string.IsNullOrEmpty(System.Threading.Thread.CurrentThread.Name))
                {
                    System.Threading.Thread.CurrentThread.Name = "WindowsInstallerService";
                }
  
                // Cancel checks read CancelPending from the context object. The methods of this
                // class register this same instance, so it is the flag on this installer.
                MSIInstaller installer = (MSIInstaller)context;
                uint messageBits = (uint)messageType;
                // The message is the top byte of the integer. (Shifted into place)
                InstallMessage installMessage = (InstallMessage)(messageBits & 0xFF000000);
                // Chop off the message type, simplifies the switch statement that follows.
                messageBits = messageBits & 0x00FFFFFF;

                // messageString collects a one-line text for the log, while messageLogString
                // collects the multi-line text shown in prompts.
                StringBuilder messageString = new StringBuilder();
                StringBuilder messageLogString = new StringBuilder();

                switch (installMessage)
                {
                    case InstallMessage.FatalExit:
                        {
                            // A fatal exit is only logged, and None leaves the decision to the
                            // installer.
                            Loger.Write(LogEntryReason.None, record.ToString());
                            return MessageResult.None;
                        }
                    case InstallMessage.Error:
                        {
                            // The log line's template depends on ActionState; any state without
                            // its own template, such as one not listed, reuses the detect
                            // template.
                            StringBuilder errorString = new StringBuilder(256);
                            errorString.Append("errors ");

                            switch (this.ActionState)
                            {
                                case ProductActionState.Detect:
                                    errorString.Append(string.Format(CultureInfo.CurrentCulture, Strings.KDSetup_WindowsInstallerPackage_ExtUIRecordHandler_DetectError, PackageBaseName + ".msi", record.ToString()));
                                    break;
                                case ProductActionState.Install:
                                    errorString.Append(string.Format(CultureInfo.CurrentCulture, Strings.KDSetup_WindowsInstallerPackage_ExtUIRecordHandler_InstallError, PackageBaseName + ".msi", record.ToString()));
                                    break;
                                case ProductActionState.Repair:
                                    errorString.Append(string.Format(CultureInfo.CurrentCulture, Strings.KDSetup_WindowsInstallerPackage_ExtUIRecordHandler_RepairError, PackageBaseName + ".msi", record.ToString()));
                                    break;
                                case ProductActionState.Uninstall:
                                    errorString.Append(string.Format(CultureInfo.CurrentCulture, Strings.KDSetup_WindowsInstallerPackage_ExtUIRecordHandler_UninstallError, PackageBaseName + ".msi", record.ToString()));
                                    break;
                                default:
                                    errorString.Append(String.Format(CultureInfo.CurrentCulture, Strings.KDSetup_WindowsInstallerPackage_ExtUIRecordHandler_DetectError, PackageBaseName + ".msi", record.ToString()));
                                    break;
                            }


                            // In quiet mode an error is only logged and None is returned, whatever
                            // buttons the message asks for.
                            if (this.Quiet)
                            {
                                Loger.Write(LogEntryReason.None, errorString.ToString());
                                return MessageResult.None;
                            }

                            // The low three nibbles of the message type carry the message-box
                            // style: 0xF00 is the default button, 0xF0 the icon and 0xF the
                            // buttons. For example, low bits 0x134 give default button 0x100, icon
                            // 0x30 and buttons 0x4. Each mask is cleared after use, so the next
                            // read sees only its own nibble.
                            MessageBoxDefaultButton defButton = ((MessageBoxDefaultButton)(messageBits & 0x00000F00));
                            messageBits = messageBits & 0xFFFFF0FF;

                            MessageBoxIcon icon = ((MessageBoxIcon)(messageBits & 0x000000F0));
                            messageBits = messageBits & 0xFFFFFF0F;

                            MessageBoxButtons buttons = (MessageBoxButtons)(messageBits & 0x0000000F);

                            // Semicolons in the record text become line breaks for the prompt; an
                            // empty text is left as it is.
                            string recRecStr = record.ToString();
                            if (!string.IsNullOrEmpty(recRecStr))
                                recRecStr = recRecStr.Replace(";", Environment.NewLine);
                            // Field 1 of an error record is the error number. The numbers listed
                            // below take the path that downloads the named file and asks the
                            // installer to retry it.
                            int recErrCode = record.IntegerData[1];
                            switch (recErrCode)
                            {
                                case 1308:
                                case 1309:
                                case 1311:
                                case 1314:
                                case 1316:
                                case 1319:
                                case 1606:
                                case 1706:
                                    try
                                    {
                                        // The file path is read from field 3 for errors 1309 and
                                        // 1706, and from field 2 for the other numbers.
                                        string recFilePath = string.Empty;
                                        switch (recErrCode)
                                        {
                                            case 1308:
                                            case 1310:
                                            case 1311:
                                            case 1312:
                                            case 1313:
                                            case 1314:
                                            case 1315:
                                            case 1316:
                                            case 1319:
                                                recFilePath = record.StringData[2];
                                                break;
                                            case 1309:
                                            case 1706:
                                                recFilePath = record.StringData[3];
                                                break;
                                            default:
                                                recFilePath = record.StringData[2];
                                                break;
                                        }
                                        if (!string.IsNullOrEmpty(recFilePath))
                                        {
                                            // Only the file name is kept, so a file with the same
                                            // name in another folder counts as the same file.
                                            recFilePath = Path.GetFileName(recFilePath);
                                            // Names are compared ignoring case under the current
                                            // culture. Because a match clears the remembered name,
                                            // a third error for the same file would start a
                                            // download again.
                                            if (!string.IsNullOrEmpty(lastFileDownloadedOnBehalfOfMSI) && string.Compare(lastFileDownloadedOnBehalfOfMSI, recFilePath, StringComparison.CurrentCultureIgnoreCase) == 0)
                                            {
                                                lastFileDownloadedOnBehalfOfMSI = string.Empty;
                                                //为了防止无限下重复文件，第二次再下载同一文件的时候，可以认为下载正确失败，让OEM提示或退出
                                            }
                                            else
                                            {
                                                // If DownloadCompleted is still true from an earlier
                                                // download, the polling loop below exits at once and
                                                // Retry is returned without waiting.
                                                lastFileDownloadedOnBehalfOfMSI = recFilePath;
                                                queueFileForDownloadOnBehalfOfMSI(recFilePath);
                                                // Polls every 500 ms until the download reports
                                                // completion, returning Cancel to the installer as
                                                // soon as a cancel is requested, including one that
                                                // arrives after the download has finished, else
                                                // Retry so that the installer reads the file.
                                                while (!DownloadCompleted)
                                                {
                                                    if (installer.CancelPending)
                                                    {
                                                        return MessageResult.Cancel;
                                                    }
                                                    System.Threading.Thread.Sleep(500);
                                                }
                                                if (installer.CancelPending)
                                                {
                                                    return MessageResult.Cancel;
                                                }
                                                return MessageResult.Retry;
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Any exception in the download path is only logged;
                                        // control then falls through to the prompt built below,
                                        // just as for a repeated file.
                                        Loger.Write(LogEntryReason.Error, ex.Message);
                                    }
                                    // The prompt uses the download-failure template, with the
                                    // record text placed into it.
                                    messageLogString.AppendFormat(CultureInfo.InvariantCulture, Strings.Config_Products_Configure_Fail_MSI1606, new object[] { recRecStr });
                                    break;
                                default:
                                    messageLogString.Append(recRecStr);
                                    break;
                            }

                            // The action-specific line is always logged. A message that offers
                            // only an OK button is not shown and returns None.
                            Loger.Write(LogEntryReason.None, errorString.ToString());
                            if(buttons == MessageBoxButtons.OK)
                                return MessageResult.None;

                            UserPromptEventArgs args = new UserPromptEventArgs( messageLogString.ToString(), buttons, icon, defButton);
                            // Any other button set is shown through the session, and the user's
                            // answer is returned as the installer's reply.
                            return CurrentSession.ShowUserPrompt(args);
                        }
                    case InstallMessage.ResolveSource:
                        {
                            // Source resolution is only logged; both branches return None, so no
                            // source prompt is shown in either mode.
                            Loger.Write(LogEntryReason.None, record.ToString());
                            if (this.Quiet)
                            {
                                return MessageResult.None;
                            }
                            return MessageResult.None;
                        }
                    case InstallMessage.OutOfDiskSpace:
                        {
                            // A failure while logging is swallowed, so the disk-space message
                            // still reaches the prompt.
                            try
                            {
                                Loger.Write(LogEntryReason.None, record.ToString());
                            }
                            catch (Exception)
                            { }
                            if (this.Quiet)
                            {
                                return MessageResult.None;
                            }

                            MessageBoxDefaultButton defButton = ((MessageBoxDefaultButton)(messageBits & 0x00000F00));
                            messageBits = messageBits & 0xFFFFF0FF;

                            MessageBoxIcon icon = ((MessageBoxIcon)(messageBits & 0x000000F0));
                            messageBits = messageBits & 0xFFFFFF0F;

                            MessageBoxButtons buttons = (MessageBoxButtons)(messageBits & 0x0000000F);

                            // Unlike the error case, this prompt shows the raw record text with
                            // semicolons turned into line breaks; the length check only skips the
                            // replace when the text is empty.
                            messageLogString.Append(record.ToString());
                            if (messageLogString.Length > 0)
                            {
                                messageLogString = messageLogString.Replace(";", Environment.NewLine);
                            }

                            UserPromptEventArgs args = new UserPromptEventArgs(messageLogString.ToString(), buttons, icon, defButton);
                            return CurrentSession.ShowUserPrompt(args);
                        }
                    case InstallMessage.FilesInUse:
                        {
                            // Field 0 holds the heading, and field 2 holds a comma-separated file
                            // list. For example, "a.exe,b.exe" gives the log line "heading a.exe
                            // b.exe", while the prompt shows one file per line, each followed by a
                            // blank line.
                            if (!record.IsNull(0))
                            {
                                messageLogString.AppendLine(record.StringData[0]);
                                messageString.Append(record.StringData[0]);
                            }


                            if (record.FieldCount >= 2)
                            {                              
                                string[] fileInUseList = record.StringData[2].Split(new char[] { ',' });
                                for (int n = 0; n < fileInUseList.Length; n++)
                                {
                                    messageLogString.AppendLine(fileInUseList[n]);
                                    if (messageString.Length > 0)
                                    {
                                        messageString.Append(' ');
                                    }
                                    messageString.Append(fileInUseList[n]);
                                    messageLogString.AppendLine();
                                }


                            }

                            // With no one to ask, files in use stop the installation: the list is
                            // logged as an error and Cancel is returned.
                            if (this.Quiet)
                            {
                                Loger.Write(LogEntryReason.Error, messageString.ToString());
                                return MessageResult.Cancel;
                            }

                            Loger.Write(LogEntryReason.Warning, messageString.ToString());
                            UserPromptEventArgs args = new UserPromptEventArgs(messageLogString.ToString(),
                                MessageBoxButtons.RetryCancel, MessageBoxIcon.Exclamation,
                                MessageBoxDefaultButton.Button1);

                            // Any answer other than Cancel, such as Retry, returns Ignore, so
                            // installation goes on while the files stay in use. Cancel leads to a
                            // yes/no confirmation with empty text. Yes, OK or Cancel on that
                            // confirmation starts the asynchronous cancel prompt and returns
                            // Cancel, while any other answer loops back to the first prompt.
                            while (true)
                            {
                                MessageBoxResult ret = (MessageBoxResult)CurrentSession.ShowUserPrompt(args);
                                if (ret != MessageBoxResult.Cancel)
                                {
                                    return MessageResult.Ignore;
                                }
                                UserPromptEventArgs evp = new UserPromptEventArgs(string.Empty, System.Windows.Forms.MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                                MessageBoxResult retB = (MessageBoxResult)CurrentSession.ShowUserPrompt(evp);
                                switch (retB)
                                {
                                    case MessageBoxResult.OK:
                                    case MessageBoxResult.Cancel:
                                    case MessageBoxResult.Yes:
                                        CurrentSession.ShowCancelPendingPromptAsync();
                                        return MessageResult.Cancel;
                                }
                            }
                        }
                    case InstallMessage.RMFilesInUse:
                        {
                            // Field 1 lists process names and field 2 lists application names,
                            // both comma separated and paired by position; an application with no
                            // matching process entry is shown by name alone.
                            messageLogString.AppendLine(record.StringData[0]);
                            messageString.Append(record.StringData[0]);

                            if (record.FieldCount >= 2)
                            {
                                string[] processNameArray = record.StringData[1].Split(new char[] { ',' });
                                string[] appNameArray = record.StringData[2].Split(new char[] { ',' });
                                for (int n = 0; n < appNameArray.Length; n++)
                                {
                                    string tempString = String.Empty;
                                    if (processNameArray.Length > n)
                                    {
                                        // For example, applications "Editor,Viewer" with processes
                                        // "ed,vw" give two formatted entries, one per prompt line,
                                        // joined by ", " in the log line.
                                        tempString = string.Format(Kingdee.K3.Setup.Fx.Resourse.Strings.KDSetup_WindowsInstallerPackage_InstallMessageRMFilesInUse_Format, appNameArray[n], processNameArray[n]);
                                    }
                                    else
                                    {
                                        tempString = appNameArray[n];
                                    }
                                    messageLogString.AppendLine(tempString);
                                    if (messageString.Length > 0 && n > 0)
                                    {
                                        messageString.Append(", ");
                                    }
                                    messageString.Append(tempString);

                                }

                            }

                            // Quiet mode treats restart-manager files in use the same way: the
                            // list is logged as an error and Cancel is returned.
                            if (this.Quiet)
                            {
                                Loger.Write(LogEntryReason.Error, messageString.ToString());
                                return MessageResult.Cancel;
                            }

                            Loger.Write(LogEntryReason.Warning, messageString.ToString());
                            UserPromptEventArgs args = new UserPromptEventArgs(messageLogString.ToString(),
                                MessageBoxButtons.RetryCancel, MessageBoxIcon.Exclamation,
                                MessageBoxDefaultButton.Button1);

                            // Same confirmation loop as for FilesInUse, except that an answer
                            // other than Cancel returns None instead of Ignore.
                            while (true)
                            {
                                MessageBoxResult ret = (MessageBoxResult)CurrentSession.ShowUserPrompt(args);
                                if (ret != MessageBoxResult.Cancel)
                                {
                                    return MessageResult.None;
                                }
                                UserPromptEventArgs evp = new UserPromptEventArgs(string.Empty, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                                MessageBoxResult retB = (MessageBoxResult)CurrentSession.ShowUserPrompt(evp);
                                switch (retB)
                                {
                                    case MessageBoxResult.OK:
                                    case MessageBoxResult.Cancel:
                                    case MessageBoxResult.Yes:
                                        CurrentSession.ShowCancelPendingPromptAsync();
                                        return MessageResult.Cancel;
                                }
                            }
                        }
                    case InstallMessage.ActionData:
                        {
                            // Action data only updates the progress text and applies the stored
                            // per-item increment; it always answers OK, so a pending cancel is not
                            // returned here.
                            handleMsiProgressActionDataMessage(record);

                            return MessageResult.OK;
                        }
                    case InstallMessage.ActionStart:
                        {
                            // Every time we start a new action, we reset the message delta counter.
                            handleMsiProgressActionDataMessage(record);

                            // Because the reset comes after the call, the previous action's
                            // increment is added one last time when the new action starts.
                            this.msiActionDataTickIncrement = 0;
                            return MessageResult.OK;
                        }
                    case InstallMessage.Progress:
                        {
                            // When IgnoreWindowsInstallerProgressMessages is set, progress records
                            // leave the bar untouched, but the cancel check below still runs.
                            if (!this.IgnoreWindowsInstallerProgressMessages)
                            {
                                handleMsiProgressMessage(record);
                            }

                            // Returning Cancel here is how a CancelPending set elsewhere stops the
                            // installation while progress is being reported.
                            if (installer.CancelPending)
                            {
                                return MessageResult.Cancel;
                            }

                            return MessageResult.OK;
                        }
                    case InstallMessage.Warning:
                    case InstallMessage.User:
                    case InstallMessage.Info:
                    case InstallMessage.Initialize:
                    case InstallMessage.Terminate:
                    case InstallMessage.ShowDialog:
                    default:
                        // The remaining message types need no handling and reach the shared cancel
                        // check below.
                        break;
                }

                if (installer.CancelPending)
                {
                    return MessageResult.Cancel;
                }
                result = MessageResult.OK;
            }
            finally
            {
                // Disposing the record here covers every exit, including the early returns inside
                // the switch.
                if (null != record)
                {
                    record.Dispose();
                    record = null;
                }
            }
            return result;
        }

        /// <summary>
        /// Reports non-empty action text as the progress message while keeping the current
        /// percentage, then advances the tick count by the increment from the last ActionInfo.
        /// ProgressChanged is called directly, so it has to be assigned before any MSI operation
        /// runs.
        /// </summary>
        private void handleMsiProgressActionDataMessage(Record record)
        {
            if (null != record)
            {
                string actionDataTemplate = record.ToString();
                if (!string.IsNullOrEmpty(actionDataTemplate))
                {
                    this.progressArgs.Message = actionDataTemplate;
                    this.ProgressChanged(this, this.progressArgs);
                }
            }

            // Action Data changes our overall progress. We store this increment and apply it with each progress tick message.
            // (Yes, it is a little non-intuitive, but that's the model.)
            this.CurrentProgressTicks = this.CurrentProgressTicks + this.msiActionDataTickIncrement;            
        }

        /// <summary>
        /// Reads Windows Installer progress records, where field 1 is the subtype and the meaning
        /// of the other fields depends on it. A record with fewer than two columns, or with a null
        /// field 1, is ignored.
        /// </summary>
        private void handleMsiProgressMessage(Record record)
        {
            if (null != record)
            {
                if (record.Columns.Length >= 2 && !record.IsNull(1))
                {
                    switch (record.IntegerData[1])
                    {
                        case (int)ProgressMessageType.Initialize:
                            // Don't think this really provides a lot of valuable information at the moment. It prepares ticks for the first wave of action data.
                            if (record.IntegerData[4] != 1)
                            {
                                if (record.IntegerData[3] == 0)// add ticks
                                {
                                    this.ForwardProgress = true;
                                }
                                else// subtract ticks
                                {
                                    this.ForwardProgress = false;
                                }

                                int expectedTotalProgressTicksInMessage = record.IntegerData[2]; // From Tick Delta
                                 
                                // A zero total jumps the count to the previous total. If the bar
                                // has already reached toProgress, tracking stops so later reports
                                // cannot move it. Otherwise a new phase starts from zero ticks
                                // with the new total.
                                if (expectedTotalProgressTicksInMessage == 0)
                                {
                                    this.CurrentProgressTicks = this.ExpectedTotalProgressTicks;
                                }
                                else if (progressArgs.Progress >= this.toProgress)
                                {
                                    inProgress = false;
                                }
                                else
                                {
                                    this.CurrentProgressTicks = 0;
                                    this.CustomActionProgressTicksAddition = 0;
                                    this.ExpectedTotalProgressTicks = expectedTotalProgressTicksInMessage;
                                    this.inProgress = true;
                                }

                                break;
                            }

                            break;
                        case (int)ProgressMessageType.ActionInfo:
                            if (this.inProgress)
                            {
                                // An ActionInfo record with a nonzero field 3 makes each later
                                // ActionData add field 2 ticks, negated for a backward phase; a
                                // zero field 3 turns the per-item increment off.
                                if (record.IntegerData[3] == 0)
                                {
                                    this.msiActionDataTickIncrement = 0;
                                    break;
                                }
                                if (this.ForwardProgress)
                                {
                                    this.msiActionDataTickIncrement = record.IntegerData[2];

                                }
                                else
                                {
                                    this.msiActionDataTickIncrement = record.IntegerData[2] * -1;

                                }
                            }
                            break;
                        case (int)ProgressMessageType.ProgressReport:
                            if (this.inProgress)
                            {
                                // A ProgressReport adds field 2 to the running count and
                                // recomputes the percentage; for example, 200 ticks plus a report
                                // of 50 gives 250 of the total.
                                this.CurrentProgressTicks += record.IntegerData[2];
                                determineProgress(this.CurrentProgressTicks, this.ExpectedTotalProgressTicks, this.ForwardProgress);
                            }
                            break;
                        case (int)ProgressMessageType.CustomActionProgress:
                            if (this.inProgress)
                            {
                                // Custom-action ticks are summed separately and do not affect the
                                // percentage computed here.
                                this.CustomActionProgressTicksAddition += record.IntegerData[2];
                            }
                            break;

                    }
                }
            }

        }

        /// <summary>
        /// Scales ticks into the fromProgress..toProgress window and raises ProgressChanged. With a
        /// 0..100 window, 250 of 1000 ticks gives a weighted 25, so progress is 25 going forward or
        /// 75 going backward. In the 90..100 window, 500 of 1000 ticks gives 95 going forward. A
        /// total of zero or less gives a weighted 0.
        /// </summary>
        private void determineProgress(
           int currentProgressTicks, 
           int expectedTotalProgressTicks, 
           bool forwardProgress)
        {
            int toFromDeltaProgress = this.toProgress - this.fromProgress;
            int weightedProgress = 0;
            if (expectedTotalProgressTicks <= 0)
            {
                weightedProgress = 0;
            }
            else
            {
                // Convert.ToInt32 rounds to the nearest integer, with halves going to the even
                // neighbour.
                weightedProgress = Convert.ToInt32(((Convert.ToSingle(currentProgressTicks) / Convert.ToSingle(expectedTotalProgressTicks)) * (toFromDeltaProgress)));
                // A nonzero share that rounds to 0 is raised to 1; for example, 3 of 1000 ticks
                // over a window of 100 is 0.3, which rounds to 0 and is reported as 1.
                if (currentProgressTicks > 0 && weightedProgress == 0)
                    weightedProgress = 1;
            }

            if (forwardProgress)
            {
                // Forward results are capped at toProgress, and backward results are floored at
                // fromProgress.
                this.progressArgs.Progress = weightedProgress + this.fromProgress > this.toProgress ? this.toProgress : weightedProgress + this.fromProgress;
                this.progressArgs.ElapsedTimeSpan = this.ElapsedTimeSpan;
                this.progressArgs.ExpectedTimeSpan = this.ExpectedTimeSpan;
                this.ProgressChanged(this, this.progressArgs);
            }
            else
            {
                int backwardProgress = this.toProgress - weightedProgress;
                this.progressArgs.Progress = backwardProgress < this.fromProgress ? this.fromProgress : backwardProgress;
                this.progressArgs.ElapsedTimeSpan = this.ElapsedTimeSpan;
                this.progressArgs.ExpectedTimeSpan = this.ExpectedTimeSpan;
                this.ProgressChanged(this, this.progressArgs);
            }
        }

        /// <summary>
        ///  Instals the specified package.
        /// </summary>
        /// <param name="package">The package.</param>
        public void Install(MSIPackage package,out uint errorCode)
        {
            // errorCode is set to 0 first, so it stays 0 when no feature is selected and the
            // method returns before installing.
            errorCode = 0;
            initParams();
            // ActionState is set directly here, which makes the handler use the install-error
            // template.
            ActionState = ProductActionState.Install;
            PackageBaseName = Path.GetFileNameWithoutExtension(package.MSIPath);
            packageDirectory = Path.GetDirectoryName(package.MSIPath);

            // Internal UI is turned off and the external handler is registered before the install
            // call, so every filtered message goes to extUIRecordHandler.
            Installer.SetInternalUI(InstallUILevel.None);
            InstallLogModes logModes = getMessageFilters();
            Installer.SetExternalUI(this.extUIRecordHandler, logModes, this);


            List<string> features = new List<string>();
            // Only selected features that are not extended go to the MSI; extended ones are copied
            // as files by Install(KDPackage). Each feature is followed by its dependencies, so
            // selected A and B, where B needs C, give A,B,C.
            foreach (KDFeature feature in package.AllFeatures.Where(ff => ff.Value.Selected && !ff.Value.IsExtended).Select(item => item.Value))
            {
                features.Add(feature.FeatureName);
                GetAllDependencyFeatures(feature, ref features);
            }

            // On a 64-bit OS the Public_X64 feature, matched ignoring case, is added whether or
            // not it was selected, provided the package defines it.
            if (Environment.Is64BitOperatingSystem)
            {
                KDFeature x64Public = package.AllFeatures.Where(t => t.Value.FeatureName.Equals("Public_X64", StringComparison.CurrentCultureIgnoreCase)).Select(p => p.Value).FirstOrDefault();
                if (x64Public != null)
                    features.Add(x64Public.FeatureName);
            }

            if (features.Count < 1) return;

            fromProgress = 0;
            toProgress = 100;

            StringBuilder paras=new StringBuilder ();
            // The property string becomes the installer command line, for example
            // INSTALLDIR="D:\App" ADDLOCAL=A,B REBOOT=ReallySuppress ALLUSERS=1
            // MSIRESTARTMANAGERCONTROL="Disable".
            paras.Append(" INSTALLDIR=\"" + package.InstallDirectory + "\"");
            paras.Append(" ADDLOCAL=" +string.Join(",",features));
            paras.Append(" REBOOT=ReallySuppress");
            paras.Append(" ALLUSERS=1");
            paras.Append(" MSIRESTARTMANAGERCONTROL=\"Disable\"");
            
            if(package.INSTALLUILANGUAGE.HasValue)
            {
                // The transform name is the decimal culture string from GetMSILanuageKey; for
                // example, 0x0804 gives 2052.mst.
                paras.Append(" TRANSFORMS = " + GetMSILanuageKey(package.INSTALLUILANGUAGE.Value) + ".mst");
            }
            SetupSession.Current.Loger.Write(LogEntryReason.Info ,string.Format("Begin to install MSI[{0}] Args: {1}",package.MSIPath, paras.ToString()));

            // errorCode receives the result code that Installer returns for the install.
            Installer.InstallProduct(package.MSIPath, paras.ToString(), out errorCode);
        }

        /// <summary>
        /// Installs the specified package.
        /// </summary>
        /// <param name="package">The package.</param>
        public void Install(KDPackage package, out uint errorCode)
        {
            // Copies each existing component file of the selected extended features into
            // InstallDirectory under its top directory name. A missing folder is created, and a
            // target file that is already present is not overwritten. ComponentName is then
            // pointed at the target path, whose file name UnInstall uses to find it again. A
            // missing source file is only logged and keeps its old name. errorCode is always 0.
            errorCode = 0;
            SetupSession.Current.Loger.Write(LogEntryReason.Info , string.Format("Begin to install KDPacakge[{0}]",package.FileName));
            foreach (KDFeature feature in package.GetAllFeatures().Where(ff => ff.Selected && ff.IsExtended))
            {
                foreach (MSIComponent component in feature.Components)
                {
                    if (!File.Exists(component.ComponentName))
                    {
                        Loger.Write(LogEntryReason.Warning ,string.Format("File:{0} is not exists!", component.ComponentName));
                    }
                    else
                    {
                        string installPath = Path.Combine(package.InstallDirectory, component.TopDirectory.DirectoryName);
                        if (!Directory.Exists(installPath))
                        {
                            Directory.CreateDirectory(installPath);
                        }
                        if (!File.Exists(Path.Combine(installPath, Path.GetFileName(component.ComponentName))))
                        {
                            Utility.CopyFileSafe(component.ComponentName, Path.Combine(installPath, Path.GetFileName(component.ComponentName)),true);
                        }

                        component.ComponentName = Path.Combine(installPath, Path.GetFileName(component.ComponentName));
                    }
                }
            }
        }

        /// <summary>
        /// Maps a culture id to the decimal string used for transform names: 0x0804 (2052) gives
        /// "2052", 3076 and 0x0404 (1028) give "1028", and every other value gives "1033".
        /// </summary>
        internal static String GetMSILanuageKey(Int32 lcid)
        {
            switch (lcid)
            {
                case 0x0804:// 中文简体 
                    return "2052";
                case 3076: //CN Hongkong
                case 0x0404: //CN
                    return "1028";
                default: // 英文(美国)
                    return "1033";
            }
        }

        /// <summary>
        /// Adds dependencies depth first and skips names already in the list; it descends only into
        /// a feature it has just added, so a dependency cycle ends.
        /// </summary>
        private static void GetAllDependencyFeatures(KDFeature feature, ref List<string> features)
        {
            if (feature.DependencyFeatures == null || feature.DependencyFeatures.Count == 0) return;
            foreach (KDFeature fe in feature.DependencyFeatures)
            {
                if (!features.Contains(fe.FeatureName))
                {
                    features.Add(fe.FeatureName);
                    GetAllDependencyFeatures(fe, ref features);
                }
            }
        }



        /// <summary>
        /// Gets a value indicating whether [reboot initiated].
        /// </summary>
        /// <value><c>true</c> if [reboot initiated]; otherwise, <c>false</c>.</value>
        public bool RebootInitiated
        {
            get
            {
                // Both reboot flags are read live from the Installer class each time instead of
                // being stored by this instance.
                return Installer.RebootInitiated;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [reboot required].
        /// </summary>
        /// <value><c>true</c> if [reboot required]; otherwise, <c>false</c>.</value>
        public bool RebootRequired
        {
            get
            {
                return Installer.RebootRequired;
            }
        }

        /// <summary>
        /// Quiet mode subscribes to progress messages only, so progress and cancellation still flow
        /// while error and files-in-use prompts are not requested. Otherwise every kind the handler
        /// switches on is requested, together with extra debug and common data.
        /// </summary>
        private InstallLogModes getMessageFilters()
        {
            InstallLogModes logModes;

            if (this.Quiet)
            {
                logModes = InstallLogModes.Progress;
            }
            else
            {
                logModes = InstallLogModes.ActionData | InstallLogModes.ActionStart | InstallLogModes.CommonData |
                           InstallLogModes.Error | InstallLogModes.ExtraDebug | InstallLogModes.FatalExit |
                           InstallLogModes.FilesInUse | InstallLogModes.Info | InstallLogModes.Initialize |
                           InstallLogModes.OutOfDiskSpace | InstallLogModes.Progress | InstallLogModes.ResolveSource |
                           InstallLogModes.RMFilesInUse | 
                           InstallLogModes.ShowDialog|
                           InstallLogModes.User | InstallLogModes.Warning;
            }

            return logModes;
        }

        /// <summary>
        /// Repairs the specified package.
        /// </summary>
        /// <param name="package">The package.</param>
        public void Repair(MSIPackage package, string InstallPah)
        {
            // The handler is registered after BeginProductAction. InstallPah, when given, is first
            // added to the product's source list so the reinstall can read files from there.
            // Building "{" plus the default Guid text plus "}" produces the same braced form as
            // ToString("B").
            initParams();
            BeginProductAction(ProductActionState.Repair, package.ProductCode.ToString("B"));

            Installer.SetInternalUI(InstallUILevel.None);
            InstallLogModes logModes = getMessageFilters();
            Installer.SetExternalUI(this.extUIRecordHandler, logModes, this);
            if (InstallPah != null)
            {
                AddPathToSourceList(new Uri(InstallPah), package.ProductCode.ToString("B"));
            }

            // FileReplace reinstalls files whatever their version.
            Installer.ReinstallProduct("{" + package.ProductCode.ToString() + "}", ReinstallModes.FileReplace);
        }

        public void Update(MSIPackage package, string InstallPath)
        {
            // FileExact reinstalls files that are missing or of a different version. No handler is
            // registered here, and the progress window keeps the 0..100 default from initParams.
            initParams();
            Installer.ReinstallProduct(package.ProductCode.ToString("B"), ReinstallModes.FileExact);
        }


        /// <summary>
        /// Gets the expected time span.
        /// </summary>
        /// <value>The expected time span.</value>
        public TimeSpan ExpectedTimeSpan
        {
            get
            {
                // The raw tick count is used as TimeSpan ticks of 100 ns each, so 1000 ticks gives
                // 0.1 ms; both spans are copied into each progress report.
                return new TimeSpan(ExpectedTotalProgressTicks);
            }
        }

        /// <summary>
        /// Gets the elapsed time span.
        /// </summary>
        /// <value>The elapsed time span.</value>
        public TimeSpan ElapsedTimeSpan
        {
            get
            {
                return new TimeSpan(CurrentProgressTicks);
            }
        }

        public void AddOrRemove(MSIPackage package, string InstallPath)
        {
            // Works out the difference between selected and installed features and applies it in
            // one ConfigureProduct call.
            initParams();
            BeginProductAction(ProductActionState.Install, package.ProductCode.ToString("B"));
            Installer.SetInternalUI(InstallUILevel.None);
            InstallLogModes logModes = getMessageFilters();
            Installer.SetExternalUI(this.extUIRecordHandler, logModes, this);

            List<string> selectedFeatures=new List<string> ();
            List<string> toDelFeatures = new List<string>();
            List<string> toAddFeatures = new List<string>();
            string MSIPackageFullPath=Installer.ProductInfo(package.ProductCode.ToString("B"), InstallProperty.PackageName);
            string rePackageFile=Installer.ProductInfo(package.ProductCode.ToString("B"), InstallProperty.ProductName);
            string sourcePath=Installer.ProductInfo(package.ProductCode.ToString("B"), InstallProperty.InstallSource);
            if (InstallPath != null)
            {
                AddPathToSourceList(new Uri(InstallPath), package.ProductCode.ToString("B"));
            }
            fromProgress = 0;
            toProgress = 100;

            // Every selected feature counts here, extended ones included, together with its
            // dependencies.
            foreach (KDFeature feature in package.AllFeatures.Where(ff=>ff.Value.Selected).Select(item => item.Value))
            {
                selectedFeatures.Add(feature.FeatureName);
                GetAllDependencyFeatures(feature, ref selectedFeatures);
            }

            // Only displayed features (Display > 0) are compared. Those selected but not installed
            // are added, those installed but not selected are removed, and the rest are left
            // alone. For example, selected A with B installed gives ADDLOCAL=A and REMOVE=B.
            foreach (KDFeature feature in package.AllFeatures.Where(ff => ff.Value.Display > 0).Select(item => item.Value))
            {
                if (selectedFeatures.Contains(feature.FeatureName) && !feature.BeInstalled)
                {
                    toAddFeatures.Add(feature.FeatureName );
                }
                else if (!selectedFeatures.Contains(feature.FeatureName) && feature.BeInstalled)
                {
                    toDelFeatures.Add(feature.FeatureName );
                }
 
            }

            // Whatever the comparison decided, Public_X64 ends up in the add list on 64-bit
            // systems and in the remove list on other systems.
            if (Environment.Is64BitOperatingSystem)
            {
                if (toDelFeatures.Contains("Public_X64"))
                    toDelFeatures.Remove("Public_X64");

                if(!toAddFeatures.Contains("Public_X64"))
                     toAddFeatures.Add("Public_X64");
            }
            else
            {
                if (toAddFeatures.Contains("Public_X64"))
                    toAddFeatures.Remove("Public_X64");

                 if(!toDelFeatures.Contains("Public_X64"))
                     toDelFeatures.Add("Public_X64");
            }

            StringBuilder properStr = new StringBuilder();
            // An empty list leaves its property out of the string; on a 64-bit OS, ADDLOCAL always
            // holds at least Public_X64.
            if (toDelFeatures.Count != 0)
            {
                properStr.Append(" REMOVE=" + string.Join(",", toDelFeatures));
            }
            if (toAddFeatures.Count != 0)
            {
                properStr.Append(" ADDLOCAL=" + string.Join(",", toAddFeatures));
            }

            properStr.Append(" REBOOT=ReallySuppress");
            properStr.Append(" ALLUSERS=1");
            properStr.Append(" MSIRESTARTMANAGERCONTROL=\"Disable\"");
            
            // With InstallState.Default, the REMOVE and ADDLOCAL properties decide each feature's
            // state; 0xFFFF is passed as the install level.
            Installer.ConfigureProduct("{"+package.ProductCode.ToString()+"}", 0xFFFF, InstallState.Default, properStr.ToString());
        }



        public void AddOrRemove(KDPackage package)
        {
            // Refreshes extended files by removing them while keeping the install folder, then
            // copying them again; the install error code is discarded.
            UnInstall(package, null, false);
            uint errorCode;
            Install(package, out errorCode);
        }

        /// <summary>
        /// Uns the install.
        /// </summary>
        /// <param name="package">The package.</param>
        public void UnInstall(KDPackage package, EventHandler<ProgressEventArgs> progressCallback = null,  bool delDir = true)
        {
            // A null InstallDirectory means there is nowhere to remove files from, so nothing is
            // done.
            if (package.InstallDirectory==null)
                return;

            List<string> fileList = new List<string>();
            List<Command> cmds= new List<Command>();
            // Paths are rebuilt from InstallDirectory, the top directory name and the file name,
            // matching where Install(KDPackage) placed them. A missing folder is skipped silently,
            // and a missing file is skipped with a warning.
            foreach (KDFeature feature in package.GetAllFeatures().Where(ff => ff.IsExtended && ff.Selected))
            {
                foreach (MSIComponent component in feature.Components)
                {
                    string filepath = Path.Combine(package.InstallDirectory,component.TopDirectory.DirectoryName);
                    if (!Directory.Exists(filepath)) continue;
                    filepath = Path.Combine(filepath, Path.GetFileName(component.ComponentName));
                    if (!File.Exists(filepath))
                    {
                        Loger.Write(LogEntryReason.Warning, string.Format("File: {0} is not exits!",filepath));
                        continue;
                    } 
                    // A .kdpkg file also gets a command that runs the package tool when the tool
                    // exists and the component was extracted; the package file itself is deleted
                    // later either way.
                    if (filepath.EndsWith(".kdpkg", StringComparison.CurrentCultureIgnoreCase))
                    {
                        string toolpath= Path.Combine(package.InstallDirectory,"Tools\\\\PackageTool\\\\Kingdee.Tools.PackageTool.Shell.exe");
                        if (File.Exists(toolpath) && component.Extracted)
                        {
                            Command cmd= new Command()
                                             {
                                                 FileName = toolpath,
                                                 HideWindow = true,
                                                 Wait = true,
                                                 Description="UnInstall Package:"+ Path.GetFileName(component.ComponentName)
                                             };

                            // Without an extracted path, the tool gets the install directory and
                            // the extra /i switch; otherwise it gets the extracted folder under
                            // the install directory. Both forms write the tool's log to a file in
                            // TEMP.
                            if(string.IsNullOrWhiteSpace(component.ExtratedPath))
                                cmd.Argument=string.Format("\"{0}\" /s=\"{1}\" /lf=\"{2}\" /d /i /q",filepath,package.InstallDirectory, Path.Combine(System.Environment.GetEnvironmentVariable("TEMP"), "K3KDSetup.log"));
                            else
                                cmd.Argument = string.Format("\"{0}\" /s=\"{1}\" /lf=\"{2}\" /d  /q", filepath, Path.Combine(package.InstallDirectory, component.ExtratedPath), Path.Combine(System.Environment.GetEnvironmentVariable("TEMP"), "K3KDSetup.log"));
                            cmds.Add(cmd);
                             
                        }
                        fileList.Add(filepath);
                         
                    }else
                        fileList.Add(filepath);
                }
            }
            if (cmds.Count > 0)
            {
                if (progressCallback != null)
                {
                    foreach (Command command in cmds)
                    {
                        // Each command reports three points placed by its sequence number using
                        // integer division. With 4 commands, the command with sequence 2 reports
                        // 45 when it begins, 47 for output and 50 when it ends.
                        command.BeginExcuted += (sender, e) =>
                            {
                                ReportProgress(progressCallback, "Begin " + e.CommandDescription, "MSIPackage", 5 + (80 * e.CommandSeq / cmds.Count));
                            };
                        command.ComamdExcuting += (sender, e) =>
                            {
                                // Empty output lines are not reported.
                                if (e.Result.Length > 0)
                                {
                                    ReportProgress(progressCallback,  e.Result, "MSIPackage", 7 +(80 * e.CommandSeq / cmds.Count));
 
                                }
                            };
                        command.AfterExcuted += (sender, e) =>
                            {
                                ReportProgress(progressCallback, "End  " + e.CommandDescription, "MSIPackage", 10 + (80 * e.CommandSeq / cmds.Count));
                            };
                    }
                }
                // The commands run before any deletion, so the tool can still find the package
                // files.
                UtilityEx.DoCommands(CurrentSession, cmds.ToArray());
            }
            
            // Every listed file is deleted, including .kdpkg files whose command did not run.
            foreach (string file in fileList)
            {
                Utility.DeleteFileSafe(file, true);
            }

            // When delDir is set, empty folders under the install directory are removed, and any
            // error there is ignored.
            if (delDir && Directory.Exists(package.InstallDirectory))
            {
                try
                {
                    Utility.DeleteEmptyDir(new DirectoryInfo(package.InstallDirectory));
                }
                catch
                {
                }
            }
        }

  
         
        private void ReportProgress(EventHandler<ProgressEventArgs> progressCallback,string message, string section, int processSeq)
        {
            // A fresh argument object is created for each report, unlike the single progressArgs
            // reused during MSI runs.
            ProgressEventArgs e = new ProgressEventArgs(processSeq, message, section);
            progressCallback(this, e);
        }

        /// <summary>
        /// Uns the install by product code.
        /// </summary>
        /// <param name="ProductCode">The product code.</param>
        public void UnInstall(string productCode)
        {
            initParams();

            // The id goes through the Guid constructor, which throws on text that is not a GUID,
            // and is reformatted with braces.
            string ProductCode = new Guid(productCode).ToString("B");
            BeginProductAction(ProductActionState.Uninstall, ProductCode);
            Installer.SetInternalUI(InstallUILevel.None);
            InstallLogModes logModes = getMessageFilters();
            Installer.SetExternalUI(this.extUIRecordHandler, logModes, this);

            // Removal progress fills only the 90..100 window; for example, 500 of 1000 forward
            // ticks reports 95.
            fromProgress = 90;
            toProgress = 100;
            // InstallState.Absent with an empty property string removes the whole product.
            Installer.ConfigureProduct(ProductCode, 0xFFFF, InstallState.Absent, "");
        }


        /// <summary>
        /// Set once from the session in the constructor. It selects the message filters and decides
        /// whether errors and files in use prompt the user or are only logged.
        /// </summary>
        public bool Quiet { get; private set; }

        private Log Loger
        {
            get { return CurrentSession.Loger; }
        }

        /// <summary>
        /// Stops progress records from moving the bar, while those records still carry
        /// cancellation.
        /// </summary>
        public bool IgnoreWindowsInstallerProgressMessages { get; set; }

        /// <summary>
        /// Checked at the start of every handler call; while it is true, each call waits on the
        /// shared pause handle.
        /// </summary>
        public bool Pause { get; set; }

        /// <summary>
        /// Polled by the handler and by the download wait loop; initParams clears it at the start
        /// of each MSI operation.
        /// </summary>
        public bool CancelPending { get; set; }

        public ProductActionState ActionState { get; set; }

        /// <summary>
        /// Name of the file last downloaded for an error, compared against the next error's file to
        /// decide whether to download again or prompt.
        /// </summary>
        public string lastFileDownloadedOnBehalfOfMSI { get; set; }

        /// <summary>
        /// Polled every 500 ms while a download is awaited; while it is false, the handler keeps
        /// waiting unless a cancel is requested.
        /// </summary>
        public bool DownloadCompleted { get; set; }

        /// <summary>
        /// Combined with ".msi" in error log lines; Install sets it from the package path.
        /// </summary>
        public string PackageBaseName { get; set; }

        /// <summary>
        /// Adds the path as a network source at index 0 in the machine, user-managed and
        /// user-unmanaged contexts in turn, using the current user's SID for the two user contexts.
        /// A failure in one context, such as one where the product is not registered, is logged and
        /// the next context is tried. A null or empty path does nothing.
        /// </summary>
        public void AddPathToSourceList(Uri sourcePath, string productCode)
        {
            if (sourcePath != null && !string.IsNullOrEmpty(sourcePath.OriginalString))
            {
                InstallContext[] contexts = new InstallContext[] { InstallContext.Machine, InstallContext.UserManaged, InstallContext.UserUnmanaged };
                foreach (InstallContext context in contexts)
                {
                    try
                    {
                        string usersId = null;
                        if (context != InstallContext.Machine)
                        {
                            usersId = System.Security.Principal.WindowsIdentity.GetCurrent().User.ToString();
                        }
                        Product product = new Product(productCode, usersId, context);
                        // UNC paths and URIs with a basic host type, such as local file URIs, are
                        // added by their LocalPath, which is a Windows path; other URIs are added
                        // as originally written.
                        if ((sourcePath.HostNameType == UriHostNameType.Basic) || sourcePath.IsUnc)
                        {
                            product.SourceListAddSource(sourcePath.LocalPath, SourceType.Network, 0);
                        }
                        else
                        {
                            product.SourceListAddSource(sourcePath.OriginalString, SourceType.Network, 0);
                        }
                    }
                    catch (Exception exception)
                    {
                        Loger.Write(LogEntryReason.Error, exception.Message, exception);
                    }
                }
            }
        }



    }
}
