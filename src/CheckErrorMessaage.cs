/*
 * Details shown for a failed check. A HelpURL or InstallCommand makes the item's help button
 * visible.
 */
using System;

namespace Kingdee.K3.Setup.Fx
{
    public class CheckErrorMessaage
    {
        public string Code { get; set; }
        public string Description { get; set; }

        public Uri HelpURL { get; set; }

        public Command InstallCommand { get; set; }
    }
}
