/*
 * Event data holding one settable flag that reports whether an action was confirmed.
 */
using System;

namespace Kingdee.K3.Setup.Fx
{
    public class ConfirmedEventArgs : EventArgs
    {
        public bool Confirmed { get; set; }
    }
}
