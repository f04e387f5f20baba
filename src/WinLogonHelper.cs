/*
 * Checks a user name and password against Windows by calling LogonUser with a network logon type,
 * and maps failure codes to messages. ValidateUser returns true on success. On failure, it fills
 * errorMesg from a small table of known codes or the bare numeric code. An exception from the call
 * yields false and leaves errorMesg null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Linq;

namespace Kingdee.K3.Setup.Fx
{
    public class WinLogonHelper
    {
        /// <returns>True on success, false on failure</returns>
        [DllImport("Advapi32.dll")]
        private static extern bool LogonUser(
            String lpszUsername,
            String lpszDomain,
            String lpszPassword,
            LogonType dwLogonType,
            LogonProvider dwLogonProvider,
            out IntPtr phToken);

        [DllImport("Advapi32.DLL")]
        private extern static bool ImpersonateLoggedOnUser(IntPtr hToken);


        [DllImport("Advapi32.DLL")]
        private extern static bool RevertToSelf();
        

        [DllImport("Kernel32.dll")]
        private extern static int GetLastError();
        public static bool ValidateUser(string user, string pwd, string svrdomain, out string errorMesg)
        {
            IntPtr token;
            errorMesg = null;
            try
            {
                // The returned token is not used further in this method.
                bool result = LogonUser(user, svrdomain, pwd, LogonType.Network,
                    LogonProvider.Default, out token);
                if (result)
                {
                    return true;
                }
                // GetLastError is read right after the failed call; for example, 1326 maps to the
                // first table message.
                errorMesg = GetErrorMes(GetLastError());
                return false;
            }
            catch
            {
                return false;
            }
        }
        private enum LogonType : uint
        {
            Default = 0,
            Interactive = 2,
            Network = 3,
            Batch = 4,
            Service = 5,
            Unlock = 7,
            NetworkClearText = 8,
            NewCredentials = 9
        }
        private enum LogonProvider : uint
        {
            Default = 0,
            WinNT35 = 1,
            WinNT40 = 2,
            WinNT50 = 3
        }
        private static Dictionary<int, string> _ErrorDicts;
        /// <summary>
        /// Codes not in the table fall back to the decimal number as text; for example, 5 becomes
        /// "5".
        /// </summary>
        private static string GetErrorMes(int errCode)
        {
            if (ErrorDicts.Keys.Contains(errCode))
                return ErrorDicts[errCode];
            else
                return errCode.ToString();
        }
        /// <summary>
        /// Built on first access and reused afterward; only two codes have messages.
        /// </summary>
        private static Dictionary<int, string> ErrorDicts
        {
            get
            {
                if (_ErrorDicts == null)
                {
                    _ErrorDicts = new Dictionary<int, string>();
                    _ErrorDicts.Add(1326, "未知的用户名或错误密码");
                    _ErrorDicts.Add(1330, "指定的帐户密码已过期");
                }
                return _ErrorDicts;
            }
        }
    }
}
