using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Calleno.MMICommon
{
    /// <summary>
    /// The MMI's soft input panel for touch panels: a small top-most keyboard that does not take
    /// the focus and types into the focused control: a key is pressed on the keyboard (keybd_event), as a device's
    /// input panel does (SendKeys would go to the active window, which Mono under Xvfb, without a window manager,
    /// never has).
    /// </summary>
    public static class CallenoSIP
    {
        private static readonly string[] Rows = { "1234567890", "QWERTYUIOP", "ASDFGHJKL-", "ZXCVBNM.\b\r" };
        private static Form m_Panel;

        private class SipForm : Form
        {
            protected override bool ShowWithoutActivation { get { return true; } }
            protected override CreateParams CreateParams { get { CreateParams cp = base.CreateParams; cp.ExStyle |= 0x08000000; return cp; } }
        }

        private static Form Panel
        {
            get
            {
                if (m_Panel != null)
                    return m_Panel;
                m_Panel = new SipForm();
                m_Panel.FormBorderStyle = FormBorderStyle.None;
                m_Panel.TopMost = true;
                m_Panel.StartPosition = FormStartPosition.Manual;
                m_Panel.ClientSize = new Size(10 * 40, Rows.Length * 40);
                for (int r = 0; r < Rows.Length; r++)
                    for (int c = 0; c < Rows[r].Length; c++)
                    {
                        char ch = Rows[r][c];
                        Label key = new Label();
                        key.Text = ch == '\b' ? "BS" : ch == '\r' ? "Ent" : ch.ToString();
                        key.Tag = ch == '-' ? 0xBD : ch == '.' ? 0xBE : (int)ch;   // the virtual key
                        key.BorderStyle = BorderStyle.FixedSingle;
                        key.TextAlign = ContentAlignment.MiddleCenter;
                        key.Bounds = new Rectangle(c * 40, r * 40, 40, 40);
                        key.MouseDown += delegate(object s, MouseEventArgs e)
                        {
                            WinApi.keybd_event((int)((Label)s).Tag, 0, 0, 0);
                            WinApi.keybd_event((int)((Label)s).Tag, 0, WinApi.KEYEVENTF_KEYUP, 0);
                        };
                        m_Panel.Controls.Add(key);
                    }
                return m_Panel;
            }
        }

        private static Control FocusedIn(Control c)
        {
            return c.Focused ? c : c.Controls.Cast<Control>().Select(FocusedIn).FirstOrDefault(f => f != null);
        }

        public static void SetIMPos(int nLeft, int nTop)
        {
            Panel.Location = new Point(nLeft, nTop);
        }

        public static void ShowIM(bool bShow)
        {
            if (bShow)
            {
                // Mono's Show gives the new form the focus even when it shows without activation: it goes back.
                Control focused = Application.OpenForms.Cast<Form>().Select(FocusedIn).FirstOrDefault(f => f != null);
                Panel.Show();
                if (focused != null)
                    focused.Focus();
            }
            else if (m_Panel != null)
                m_Panel.Hide();
        }
    }
}
