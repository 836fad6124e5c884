/*
 * Base for wizard tab pages: the constructor builds the bottom key-hint row, and each page type
 * fills itself in through Layout from the operation and its data.
 */
using System.Drawing;
using System.Windows.Forms;
using SystemAgent.Properties;

namespace SystemAgent.Page
{
    /// <summary>
    /// One wizard page: the hint line on top and the key hints (Esc: back, F11: next) at the bottom.
    /// </summary>
    public abstract class PageBase : TabPage
    {
        protected Label lblPageHint;
        protected Label lblEsc;
        protected PictureBox pbxEsc;
        protected Label lblNext;
        protected PictureBox pbxNext;

        public PageBase(EPageId pgIndex)
        {
            // InitializeComponent is virtual and called here, so an override runs before the
            // derived constructor's body; pgIndex is not used.
            InitializeComponent();
        }

        public virtual void InitializeComponent()
        {
            pbxEsc = new PictureBox();
            pbxEsc.Image = Resources.Esc;
            pbxEsc.Location = new Point(30, 465);
            pbxEsc.Size = new Size(25, 25);
            this.Controls.Add(pbxEsc);

            lblEsc = new Label();
            lblEsc.Location = new Point(60, 467);
            lblEsc.Size = new Size(200, 25);
            lblEsc.Text = "上一步(Back)";
            lblEsc.Font = UIUtility._Font.Arial_12;
            this.Controls.Add(lblEsc);

            pbxNext = new PictureBox();
            pbxNext.Image = Resources.F11;
            pbxNext.Location = new Point(560, 465);
            pbxNext.Size = new Size(25, 25);
            this.Controls.Add(pbxNext);

            lblNext = new Label();
            lblNext.Location = new Point(590, 467);
            lblNext.Size = new Size(200, 25);
            lblNext.Text = "下一步(Next)";
            lblNext.Font = UIUtility._Font.Arial_12;
            this.Controls.Add(lblNext);
        }

        public new abstract void Layout(EOperation OpMode, object[] data);
    }
}
