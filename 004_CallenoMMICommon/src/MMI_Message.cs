/*
 * Shows a message box only if no window with the same title is found, so one title does not stack
 * up boxes. When a window is found, or the lookup throws, it returns Abort instead.
 */
using System;
using System.Windows.Forms;

namespace Calleno.MMICommon
{
    public class MMI_Message
    {
        public static DialogResult Show(string message)
        {
            // Uses "MessageBox" as the title, so all untitled messages share one duplicate check.
            return Show(message, "MessageBox");
        }

        public static DialogResult Show(string message, string title)
        {
            try
            {
                IntPtr hWnd = WinApi.FindWindow(null, title);
                if (hWnd == IntPtr.Zero)
                {
                    return MessageBox.Show(message, title);
                }
                else
                {
                    return DialogResult.Abort;
                }
            }
            catch
            {
                return DialogResult.Abort;
            }
        }

    }
}
