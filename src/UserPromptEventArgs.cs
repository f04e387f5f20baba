/*
 * Carries a message-box prompt: text, caption, buttons, icon and default button, using the Windows
 * Forms enums. The parameterless constructor leaves every field at its default, and all the
 * properties stay settable.
 */
using System;
using System.Windows.Forms;

namespace Kingdee.K3.Setup.Fx
{
    /// <summary>
    /// 向用户提示的消息
    /// </summary>
    public class UserPromptEventArgs : EventArgs
    {
        public UserPromptEventArgs()
        {
        }

        /// <summary>
        /// Chains to the full constructor with a null caption.
        /// </summary>
        public UserPromptEventArgs(string message, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
            : this(message, null, buttons, icon, defaultButton)
        {
        }

        public UserPromptEventArgs(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            this.Message = message;
            this.Caption = caption;
            this.MessageBoxButtons = buttons;
            this.MessageBoxIcon = icon;
            this.MessageBoxDefaultButton = defaultButton;
        }

        public string Message { get; set; }

        public string Caption { get; set; }

        public MessageBoxButtons MessageBoxButtons { get; set; }

        public MessageBoxIcon MessageBoxIcon { get; set; }

        public MessageBoxDefaultButton MessageBoxDefaultButton { get; set; }
    }
}
