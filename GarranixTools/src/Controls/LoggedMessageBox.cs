/*
 * Wraps the MessageBox.Show overloads so that each dialog is written to the application log: the
 * message text before the box opens and the chosen DialogResult after it closes. The first five
 * overloads take an owner window and the last five do not. Apart from that, both sets pass their
 * arguments unchanged to MessageBox.Show and return its result.
 */
using System;
using System.Windows.Forms;

using Garranix.Classes;


namespace Garranix.Tools.Controls
{
    /// <summary>
    /// Callers use this in place of MessageBox to keep a trace of what the user was shown and how
    /// they answered. Only the text is logged, not the caption, buttons or icon.
    /// </summary>
    public static class LoggedMessagebox
    {
        public static DialogResult Show(IWin32Window owner, String text)
        {
            // This is written before Show, which blocks until the box is closed, so the log shows
            // the message at the point it appeared.
            TheLog.WriteLine("Messagebox: " + text);

            DialogResult res = MessageBox.Show(owner, text);

            // The line is indented so the result reads as belonging to the message above it. A
            // DialogResult prints by its enum name, such as OK or Cancel.
            TheLog.WriteLine("  Return: " + res);

            return res;
        }

        public static DialogResult Show(IWin32Window owner, String text, String caption)
        {
            TheLog.WriteLine("Messagebox: " + text);

            DialogResult res = MessageBox.Show(owner, text, caption);

            TheLog.WriteLine("  Return: " + res);

            return res;
        }

        /// <summary>
        /// Each owned overload adds one more MessageBox option and keeps the same log-show-log
        /// order.
        /// </summary>
        public static DialogResult Show(IWin32Window owner, String text, String caption,
                                        MessageBoxButtons buttons)
        {
            TheLog.WriteLine("Messagebox: " + text);

            DialogResult res = MessageBox.Show(owner, text, caption, buttons);

            TheLog.WriteLine("  Return: " + res);

            return res;
        }

        public static DialogResult Show(IWin32Window owner, String text, String caption,
                                        MessageBoxButtons buttons,
                                        MessageBoxIcon icon)
        {
            TheLog.WriteLine("Messagebox: " + text);

            DialogResult res = MessageBox.Show(owner, text, caption, buttons, icon);

            TheLog.WriteLine("  Return: " + res);

            return res;
        }

        public static DialogResult Show(IWin32Window owner, String text, String caption,
                                        MessageBoxButtons buttons,
                                        MessageBoxIcon icon,
                                        MessageBoxDefaultButton defaultButton)
        {
            TheLog.WriteLine("Messagebox: " + text);

            // The fullest owned form also passes the default-button choice.
            DialogResult res = MessageBox.Show(owner, text, caption, buttons, icon, defaultButton);

            TheLog.WriteLine("  Return: " + res);

            return res;
        }

        /// <summary>
        /// From here on, no owner window is passed to MessageBox.
        /// </summary>
        public static DialogResult Show(String text)
        {
            TheLog.WriteLine("Messagebox: " + text);

            DialogResult res = MessageBox.Show(text);

            TheLog.WriteLine("  Return: " + res);

            return res;
        }

        /// <summary>
        /// The unowned overloads grow in the same order as the owned ones, from text alone up to a
        /// default button.
        /// </summary>
        public static DialogResult Show(String text, String caption)
        {
            TheLog.WriteLine("Messagebox: " + text);

            DialogResult res = MessageBox.Show(text, caption);

            TheLog.WriteLine("  Return: " + res);

            return res;
        }

        public static DialogResult Show(String text, String caption,
                                        MessageBoxButtons buttons)
        {
            TheLog.WriteLine("Messagebox: " + text);

            DialogResult res = MessageBox.Show(text, caption, buttons);

            TheLog.WriteLine("  Return: " + res);

            return res;
        }

        public static DialogResult Show(String text, String caption,
                                        MessageBoxButtons buttons,
                                        MessageBoxIcon icon)
        {
            TheLog.WriteLine("Messagebox: " + text);

            DialogResult res = MessageBox.Show(text, caption, buttons, icon);

            TheLog.WriteLine("  Return: " + res);

            return res;
        }

        public static DialogResult Show(String text, String caption,
                                        MessageBoxButtons buttons,
                                        MessageBoxIcon icon,
                                        MessageBoxDefaultButton defaultButton)
        {
            TheLog.WriteLine("Messagebox: " + text);

            // This follows the same logging pattern as the owned version with a default button.
            DialogResult res = MessageBox.Show(text, caption, buttons, icon, defaultButton);

            TheLog.WriteLine("  Return: " + res);

            return res;
        }
    }
}
