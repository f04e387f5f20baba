/*
 * Applies staged file updates from an upgrade folder to an application folder, and can hash a
 * file. CheckUpdate walks the upgrade folder's top-level files and compares each one with its
 * namesake in appDir by last-write time. With updated false, it only reports whether anything
 * would change. With updated true, it copies new files, backs up and replaces older targets, and
 * deletes staged files once they have replaced a target or turn out not to be newer.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Kingdee.K3.Setup.Fx
{
    public class UpgradeHelper
    {
        /// <summary>
        /// Returns false at once for a missing or empty upgrade folder, and subfolders are not
        /// visited. Worked case: a staged file newer than its target sets hasUpdated. With updated
        /// set, the target is copied into fileBak/&lt;timestamp&gt;/, overwritten, and the staged
        /// file is deleted.
        /// </summary>
        public static bool CheckUpdate(string upgrade, string appDir, string fileBak, bool updated = false)
        {
            bool hasUpdated = false;
            if (!Directory.Exists(upgrade) || Directory.GetFiles(upgrade).Count() == 0) return false;
            // One timestamp is taken per call, so every file backed up in the same call lands in
            // one folder.
            string bakPath = DateTime.Now.ToString("yyyy-MM-dd_HH_mm_ss");
            foreach (string f in Directory.GetFiles(upgrade))
            {
                // The target is the file of the same name in appDir.
                string target = Path.Combine(appDir, Path.GetFileName(f));
                // A file with no target counts as new. It is copied when updated is set, and its
                // staged copy stays in place.
                if (!File.Exists(target))
                {
                    if (updated)
                    {
                        File.Copy(f, target);
                    }
                    hasUpdated = true;
                }
                else if (UpgradeHelper.CompareFile(f, target))
                {
                    // CompareFile returns true when the staged file is not newer. Such files count
                    // as no change and are only removed from the upgrade folder.
                    if (updated)
                        File.Delete(f);
                }
                else
                {
                    if (updated)
                    {
                        if (!Directory.Exists(fileBak))
                        {
                            Directory.CreateDirectory(fileBak);
                        }
                        string sf = Path.Combine(fileBak, bakPath);
                        if (!Directory.Exists(sf))
                            Directory.CreateDirectory(sf);
                        // The existing target is backed up before it is overwritten.
                        File.Copy(target, Path.Combine(sf, Path.GetFileName(target)), true);
                        UpgradeHelper.UpdateFile(f, target);
                        File.Delete(f);
                    }
                    hasUpdated = true;
                }
            }
            return hasUpdated;
        }

        private static bool UpdateFile(string s, string t)
        {
            try
            {
                File.Copy(s, t, true);
                return true;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        internal static bool CompareFile(string source, string target)
        {
            return CompareAssembly(source, target);
        }

        private static bool IsDotNetAssembly(string source)
        {
            return (source.EndsWith(".dll", StringComparison.CurrentCultureIgnoreCase) ||
                    source.EndsWith(".exe", StringComparison.CurrentCultureIgnoreCase));
        }

        private static bool CompareAssembly(string source, string target)
        {
            return CompareContent(source, target);
        }

        private static bool CompareContent(string source, string target)
        {
            FileInfo sFile = new FileInfo(source);
            FileInfo tFile = new FileInfo(target);
            // Worked case: a staged file written at 10:05 against a target written at 10:00 gives
            // false. Equal times or an older staged file give true.
            return sFile.LastWriteTime > tFile.LastWriteTime ? false : true;
        }

        /// <summary>
        /// Returns the SHA-1 digest as 40 uppercase hex digits without separators. The file is
        /// opened read-only and shared for reading.
        /// </summary>
        public static string BuildHashCode(string filePath)
        {
            byte[] retVal;
            using (var file = new SHA1Managed())
            {
                using (var stream = new System.IO.FileStream(filePath, System.IO.FileMode.Open,
                                                    System.IO.FileAccess.Read, System.IO.FileShare.Read))
                {
                    retVal = file.ComputeHash(stream);
                }
            }

            return BitConverter.ToString(retVal).Replace("-", "");
        }

    }
}
