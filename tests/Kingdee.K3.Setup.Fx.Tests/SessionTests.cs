/*
 * Checks how a session is created and logs, how it picks and maps its culture, how it chooses EULA
 * and release notes files by culture, how a quiet session answers prompts, and how multi-language
 * texts, resource strings and the Log class behave. Tests that change the temp variable or the
 * registry restore them in finally blocks, because both are shared by the whole process or
 * machine. Most sessions come from Sessions.New; the log test creates one directly so that it can
 * choose its own temp folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Win32;
using Microsoft.WindowsInstaller;
using Xunit;

namespace Kingdee.K3.Setup.Fx.Tests
{
    public class SessionTests
    {
        private static string ReadShared(string file)
        {
            // FileShare.ReadWrite lets the test read the log while the session may still hold it
            // open for writing.
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void NewSessionLogsToTheTempFolder()
        {
            // A folder of its own means any log found there can only come from this session.
            string temp = Path.Combine(Path.GetTempPath(), "KDSetupTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(temp);
            try
            {
                Environment.SetEnvironmentVariable("temp", temp);
                // The session is created after temp is set, so its log files go into the new
                // folder.
                SetupSession session = SetupSession.CreateNew(null, ApplicationArgs.Parse(new string[0].ToList().AsReadOnly()));
                session.Loger.Write(LogEntryReason.Warning, "disk is slow");

                string log = ReadShared(Path.Combine(temp, "K3Setup.log"));
                Assert.Contains("[Info] Initailize Setup Session...", log);
                Assert.Contains("[Warning] disk is slow", log);
                // The UpgradeLog folder must hold exactly one file, and that file must also record
                // the start message.
                Assert.Contains("Initailize Setup Session...", ReadShared(Directory.GetFiles(Path.Combine(temp, "UpgradeLog")).Single()));
                Assert.Same(session, SetupSession.Current);
            }
            finally
            {
                // Turns off Windows Installer logging before the folder is deleted.
                Installer.EnableLog(InstallLogModes.None, null);
                Directory.Delete(temp, true);
            }
        }

        [Fact]
        public void CultureFollowsTheSystemLanguageAndMapsToASupportedOne()
        {
            const string languageKey = "SYSTEM\\ControlSet001\\Control\\Nls\\Language";
            SetupSession session = Sessions.New();
            // Before the registry value is written, the session is expected to report 2052.
            Assert.Equal(2052, session.CurrentCulture.LCID);

            // Finds the first missing key on the path, so the finally block deletes only keys this
            // test created; if the whole path already exists, First throws and the test fails
            // rather than overwriting a real setting.
            string created = new[] { "SYSTEM", "SYSTEM\\ControlSet001", "SYSTEM\\ControlSet001\\Control", "SYSTEM\\ControlSet001\\Control\\Nls", languageKey }
                .First(key => !RegistryHelper.ExistSubKey(RegistryHive.LocalMachine, key));
            RegistryView view = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
            RegistryHelper.Write(RegistryHive.LocalMachine, view, languageKey, "Default", "0409");
            try
            {
                // The same session reports 1033 right after the write, so the culture is read on
                // each access, not fixed when the session is created.
                Assert.Equal(1033, session.CurrentCulture.LCID);
            }
            finally
            {
                RegistryHelper.DeleteSubKeyTree(RegistryHive.LocalMachine, created);
            }

            // Each pair is a requested culture and the culture expected: 1041 maps to 1033, and
            // the other three are kept as given.
            foreach (var map in new[] { Tuple.Create(1041, 1033), Tuple.Create(1028, 1028), Tuple.Create(3076, 3076), Tuple.Create(2052, 2052) })
            {
                session.ChangeCulture(map.Item1);
                Assert.Equal(map.Item2, session.CurrentCulture.LCID);
            }
        }

        [Fact]
        public void EulaAndReleaseNotesFollowTheCulture()
        {
            SetupSession session = Sessions.New();
            string folder = Path.Combine(Path.GetTempPath(), "KDSetupTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                File.WriteAllText(Path.Combine(folder, "EULA.htm"), "");
                // Only EULA has a zh-CN copy; the release notes have none.
                File.WriteAllText(Path.Combine(folder, "EULA.zh-CN.htm"), "");
                File.WriteAllText(Path.Combine(folder, "releasenotes.htm"), "");
                session.EULAFile = Path.Combine(folder, "EULA.htm");
                session.ReleaseNotesFile = Path.Combine(folder, "releasenotes.htm");

                // Under 2052 the getter returns the zh-CN copy when one exists, and the base file
                // otherwise.
                Assert.Equal(Path.Combine(folder, "EULA.zh-CN.htm"), session.EULAFile);
                Assert.Equal(Path.Combine(folder, "releasenotes.htm"), session.ReleaseNotesFile);
                // There is no copy for 3076 here, so EULA falls back to the base file.
                session.ChangeCulture(3076);
                Assert.Equal(Path.Combine(folder, "EULA.htm"), session.EULAFile);
                session.EULAFile = Path.Combine(folder, "missing.htm");
                // The setter accepts a missing path; the FileNotFoundException comes from the
                // getter.
                Assert.Throws<FileNotFoundException>(() => session.EULAFile);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void QuietSessionAnswersPromptsWithNone()
        {
            SetupSession session = Sessions.New("/q");

            // A quiet session answers None to a prompt, false to a confirmation and true to a
            // retry, but it still throws on a null prompt.
            Assert.Equal(MessageResult.None, session.ShowUserPrompt(new UserPromptEventArgs { Message = "Go on?" }));
            Assert.False(session.ShowConfirmMessage("Cancel setup?"));
            Assert.True(session.ShowRetryMessage("Installer is busy, retry?"));
            Assert.Throws<ArgumentNullException>(() => session.ShowUserPrompt(null));
        }

        [Fact]
        public void TextsFollowTheSessionCulture()
        {
            SetupSession session = Sessions.New();
            // The text is given as {lcid:value} pairs, and ToString picks the value for the
            // session's current culture, which is 2052 here.
            var text = new MutiLuanguageText("{1033:Setup}{2052:安装}");
            var navigation = new NavigationSetting();
            Assert.Equal("安装", text.ToString());
            Assert.Equal("下一步(_N)", navigation.Next.Name);

            session.ChangeCulture(1033);
            // NavigationSetting switches culture only through its own ChangeCulture call.
            navigation.ChangeCulture(session.CurrentCulture);
            text.AddOrUpdate(1033, "Install");
            Assert.Equal("Setup", text.ToString());
            Assert.Equal("Next(_N)", navigation.Next.Name);
            // GetFullString round-trips: a text rebuilt from it gives the same 1033 value.
            Assert.Equal("Setup", new MutiLuanguageText(text.GetFullString()).ToString());

            session.ChangeCulture(1028);
            // 1028 has no entry, and the 1033 text is still returned.
            Assert.Equal("Setup", text.ToString());
            // A text without braces is returned as it is.
            Assert.Equal("plain", new MutiLuanguageText("plain").ToString());
        }

        [Fact]
        public void ResourceStringsAreReadInEachCulture()
        {
            SetupSession session = Sessions.New();
            string[] keys =
            {
                "CancelSetupConfirm", "CancelSetupPending", "ERROR_UserIsNotAdministrator", "FinishControlForInstall_OpenDataCenter",
                "FinishControlForInstall_OpenLogFile", "FinishedSetup_AddRemove_Successfully", "FinishedSetup_BeCancel_Message",
                "FinishedSetup_NewSetup_Successfully", "FinishedSetup_RemvoeAll_Successfully", "FinishedSetup_Repair_Successfully",
                "FinishedSetup_Update_Successfully", "RestartConfirm", "SetupProcess_AbortSystemConfirMessage"
            };
            foreach (int lcid in new[] { 2052, 1028, 1033 })
            {
                session.ChangeCulture(lcid);
                // The key itself is the failure message, so a failing assert names the missing
                // resource.
                Assert.All(keys, key => Assert.False(string.IsNullOrEmpty(ResourcesHelper.getInstance().ReadRes(key)), key));
            }
            // This runs under 1033, the last culture set; the message must contain a placeholder
            // that takes the argument.
            Assert.Contains("access denied", string.Format(ResourcesHelper.getInstance().ReadRes("SetupProcess_AbortSystemConfirMessage"), "access denied"));
        }

        [Fact]
        public void LogWritesWholeLines()
        {
            string file = Path.GetTempFileName();
            try
            {
                var log = new Log(file, "");
                log.Write(LogEntryReason.Info, "before start");
                log.StartSetupLogging(false);
                // 200 writes run at the same time, and each must land as one whole line; the
                // Distinct count shows no line was lost or written twice.
                Parallel.For(0, 200, i => log.Write(LogEntryReason.Info, "line " + i));
                log.Write(LogEntryReason.Error, "failed", new InvalidOperationException("boom"));
                log.StopSetupLogging(false);
                log.Write(LogEntryReason.Info, "after stop");
                // true appends to the file, so the earlier 201 lines are kept.
                log.StartSetupLogging(true);
                log.Write(LogEntryReason.Warning, "appended");
                log.StopSetupLogging(false);

                string[] lines = File.ReadAllLines(file);
                // 202 lines are 200 parallel lines, the error line and the appended line; "before
                // start" and "after stop" are written outside logging and are absent.
                Assert.Equal(202, lines.Length);
                Assert.All(lines.Take(200), line => Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} \[Info\] line \d+$", line));
                Assert.Equal(200, lines.Take(200).Distinct().Count());
                // The exception is never thrown, so it has no stack trace, and its type and
                // message stay on the error line.
                Assert.Contains("[Error] failed System.InvalidOperationException: boom", lines[200]);
                Assert.EndsWith("[Warning] appended", lines[201]);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
