using System;
using System.Windows.Forms;

namespace Quatevia.ePOP3.Api
{
    /// <summary>The message boxes of the ePOP3 controls.</summary>
    public static class MessageAffiche
    {
        public static void MessageInfo(string _title, string _message)
        {
            MessageBox.Show(_message, _title, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static void MessageWarning(string _title, string _message)
        {
            MessageBox.Show(_message, _title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public static void MessageError(string _title, string _message)
        {
            MessageBox.Show(_message, _title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static bool MessageAsk(string _title, string _message)
        {
            return MessageBox.Show(_message, _title, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        /// <summary>Shows the message in a balloon on the control, and gives it the focus.</summary>
        public static void MesssageToolTip(string _title, string _message, Control _control)
        {
            ToolTip tip = new ToolTip { IsBalloon = true, ToolTipTitle = _title };
            _control.Focus();
            tip.Show(_message, _control, 0, _control.Height, 5000);
        }
    }
}

namespace Quatevia.ePOP3.Api.Common
{
    /// <summary>An entry of a control refused by its check: the message and the control to correct.</summary>
    public class InputControlException : Exception
    {
        public InputControlException(string _message, Control _inputControl) : base(_message)
        {
            InputControl = _inputControl;
        }

        public Control InputControl { get; private set; }
    }
}
