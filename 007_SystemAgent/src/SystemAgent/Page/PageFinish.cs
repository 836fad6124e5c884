/*
 * Closing page that hides the Esc controls and shows a message passed in by the caller.
 */
using System.Drawing;
using System.Windows.Forms;


namespace SystemAgent.Page
{
    public class PageFinish : PageBase
    {
        public PageFinish(EPageId pgIndex) : base(pgIndex)
        {
        }

        public override void InitializeComponent()
        {
            base.InitializeComponent();

            pbxEsc.Visible = false;
            lblEsc.Visible = false;

            lblPageHint = new Label();
            lblPageHint.Location = new Point(30, 30);
            lblPageHint.Size = new Size(750, 100);
            lblPageHint.Font = UIUtility._Font.Arial_14;
            this.Controls.Add(lblPageHint);
        }

        public override void Layout(EOperation OpMode, object[] data)
        {
            if (data == null)
                return;

            // data[0] must be a string; null data keeps the previous text.
            lblPageHint.Text = (string)data[0];
        }
    }
}
