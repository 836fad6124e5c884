using System.Drawing;
using System.Windows.Forms;

namespace Calleno.MMICommon
{
    /// <summary>
    /// The MMI's soft input panel for touch panels: a small top-most keyboard that does not take
    /// the focus and types into the focused control.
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
                        key.Tag = ch == '\b' ? "{BACKSPACE}" : ch == '\r' ? "{ENTER}" : ch == '-' || ch == '.' ? ch.ToString() : ch.ToString().ToLower();
                        key.BorderStyle = BorderStyle.FixedSingle;
                        key.TextAlign = ContentAlignment.MiddleCenter;
                        key.Bounds = new Rectangle(c * 40, r * 40, 40, 40);
                        key.MouseDown += delegate(object s, MouseEventArgs e) { SendKeys.Send((string)((Label)s).Tag); };
                        m_Panel.Controls.Add(key);
                    }
                return m_Panel;
            }
        }

        public static void SetIMPos(int nLeft, int nTop)
        {
            Panel.Location = new Point(nLeft, nTop);
        }

        public static void ShowIM(bool bShow)
        {
            if (bShow)
                Panel.Show();
            else if (m_Panel != null)
                m_Panel.Hide();
        }
    }
}
