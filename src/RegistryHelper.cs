/*
 * Wraps Windows registry access for setup code. A static constructor picks the 64-bit or 32-bit
 * registry view once, based on the OS bitness. Overloads without a view parameter forward to the
 * ones that take a view, passing that cached view. Each method opens the hive's base key and then
 * opens or creates the subkey, releasing keys through using blocks. Missing keys or values count
 * as success or produce a default result rather than an error. Only the string Read overloads
 * catch exceptions.
 */
namespace Kingdee.K3.Setup.Fx
{
    using Microsoft.Win32;
    using System;
    using System.Security.Permissions;

    public class RegistryHelper
    {
        // Methods
        static RegistryHelper()
        {
            // On a 64-bit OS the 64-bit view stops WOW64 from redirecting a 32-bit process to its
            // own registry branch, so paths resolve the same for both process types.
            if (Environment.Is64BitOperatingSystem)
            {
                view = RegistryView.Registry64;
            }
            else
            {
                view = RegistryView.Registry32;
            }
        }

        public static bool CreateSubKey(RegistryHive key, string subkey)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(key, view))
            {
                // The new key is disposed right away because only its existence matters.
                // CreateSubKey opens an existing key instead of failing, so repeating the call
                // still returns true.
                using (baseKey.CreateSubKey(subkey))
                {
                }
            }
            return true;
        }

        /// <summary>
        /// This removes a named value, not a key. It uses the view it is given, which hides the
        /// static field.
        /// </summary>
        public static bool DeleteKey(RegistryHive key, RegistryView view, string subkey, string KeyName)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(key, view))
            {
                using (RegistryKey targetKey = baseKey.OpenSubKey(subkey, true))
                {
                    if (targetKey == null)
                    {
                        return true;
                    }
                    // Passing false means a value that is not there raises no exception, so
                    // deleting a missing value still returns true.
                    targetKey.DeleteValue(KeyName, false);
                    return true;
                }
            }
        }

        public static bool DeleteSubKeyTree(RegistryHive key, string subkey)
        {
            return DeleteSubKeyTree(key, view, subkey);
        }

        public static bool DeleteSubKeyTree(RegistryHive key, RegistryView view, string subkey)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(key, view))
            {
                // The subkey is opened writable only to check that it exists. The whole tree is
                // then deleted from baseKey by path.
                using (RegistryKey targetKey = baseKey.OpenSubKey(subkey, true))
                {
                    if (targetKey != null)
                    {
                        baseKey.DeleteSubKeyTree(subkey);
                    }
                    return true;
                }
            }
        }

        public static bool ExistSubKey(RegistryHive key, string subkey)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(key, view))
            {
                using (RegistryKey targetKey = baseKey.OpenSubKey(subkey))
                {
                    return (targetKey != null);
                }
            }
        }

        public static T Read<T>(RegistryHive key, string subkey, string KeyName, Func<object, T> reader)
        {
            return Read<T>(key, view, subkey, KeyName, reader);
        }

        /// <summary>
        /// The reader turns the raw stored object into T. A missing subkey or value yields
        /// default(T), so Read&lt;int&gt;(..., o =&gt; (int)o) returns 0 both when nothing is
        /// stored and when 0 is stored.
        /// </summary>
        public static T Read<T>(RegistryHive key, RegistryView view, string subkey, string KeyName, Func<object, T> reader)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(key, view))
            {
                using (RegistryKey targetKey = baseKey.OpenSubKey(subkey))
                {
                    object value;
                    if (targetKey == null)
                    {
                        return default(T);
                    }
                    if ((value = targetKey.GetValue(KeyName)) != null)
                    {
                        return reader(value);
                    }
                    return default(T);
                }
            }
        }

        public static string Read(RegistryHive key, string subkey, string KeyName)
        {
            return Read(key, view, subkey, KeyName);
        }

        public static string Read(RegistryHive key, RegistryView view, string subkey, string KeyName)
        {
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(key, view))
                {
                    using (RegistryKey targetKey = baseKey.OpenSubKey(subkey))
                    {
                        if (targetKey == null)
                        {
                            return null;
                        }
                        // The as cast returns null for values that are not strings, such as a
                        // DWORD, just as it does for a missing value.
                        return (targetKey.GetValue(KeyName) as string);
                    }
                }
            }
            catch
            {
                // Any failure, such as access being denied, is reported as null rather than
                // thrown.
                return null;
            }
        }

        [SecurityPermission(SecurityAction.Demand)]
        public static bool Write(RegistryHive key, RegistryView view, string subkey, string KeyName, object Value, RegistryValueKind kind = RegistryValueKind.String)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(key, view))
            {
                // The key is opened writable first and created only if it is missing. It is not in
                // a using block, so the explicit Close below releases it.
                RegistryKey targetKey = baseKey.OpenSubKey(subkey, true);
                if (targetKey == null)
                {
                    targetKey = baseKey.CreateSubKey(subkey);
                }
                targetKey.SetValue(KeyName, Value, kind);
                targetKey.Flush();
                targetKey.Close();
                baseKey.Flush();
                return true;
            }
        }

        // Properties
        public static string Wow6432Node
        {
            get
            {
                // On a 64-bit OS this is the branch where 32-bit programs' software settings
                // appear under the 64-bit view. On a 32-bit OS it is plain SOFTWARE.
                return (Environment.Is64BitOperatingSystem ? "SOFTWARE\\Wow6432Node" : "SOFTWARE");
            }
        }

        // Fields
        private static RegistryView view;
    }
}
