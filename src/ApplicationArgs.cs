/*
 * Turns the installer's command-line arguments into quiet, uninstall and upgrade flags plus a
 * property-file path. Parse is the only way in. The private constructor lowercases every argument
 * so switches match regardless of case, then sets each read-only property once.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System;
using System.IO;

namespace Kingdee.K3.Setup.Fx
{
    public class ApplicationArgs
    {
        private ApplicationArgs(ReadOnlyCollection<string> argments)
        {
            // The lowercasing also applies to the property-file path that follows /q, so
            // SetupPropFile holds the lowercased text.
            var arguments = argments.Select(s => s.ToLowerInvariant()).ToList();
            if (arguments.Contains("/q"))
            {
                this.Quiet = true;
                // The token right after /q is taken as the property file unless it is the /u or
                // /g switch. Without one, SetupProperites.xml in the base directory is used.
                int index = arguments.IndexOf("/q") + 1;
                // For ["/Q", "C:\\p.xml"], index is 1 and the file is "c:\\p.xml". For ["/q"]
                // alone, index equals Count, so the default file is used.
                if (arguments.Count() > index && arguments[index] != "/u" && arguments[index] != "/g")
                {
                    this.SetupPropFile = arguments[index];
                }
                else
                {
                    this.SetupPropFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SetupProperites.xml");
                }
            }

            // /u and /g are checked independently of /q, so both can be set together.
            // SetupPropFile stays null unless /q was given.
            if (arguments.Contains("/u"))
            {
                this.Unistall = true;
            }
            if (arguments.Contains("/g"))
            {
                this.Upgrade = true;
            }
        }
        public static ApplicationArgs Parse(ReadOnlyCollection<string> argments)
        {
            return new ApplicationArgs(argments);
        }

        public string SetupPropFile
        {
            get;
            private set;
        }

        public bool Quiet { get; private set; }
        public bool Unistall { get; private set; }
        public bool Upgrade { get; private set; }
         
    }
}
