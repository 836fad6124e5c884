/*
 * A borderless black form that covers the primary screen and shows a localized
 * shut-down-and-restart message in a grey label. It starts hidden, so callers must show it
 * themselves. OnPaint draws a grey band with a pale yellow outline behind the label.
 */
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
namespace Calleno.MMICommon
{
    public class frmReboot : Form
    {
        private Label Lab_Message ;
        public frmReboot()
        {
            InitializeComponent();
        }
        
        private void InitializeComponent()
        {
            Location = new Point(System.Windows.Forms.Screen.PrimaryScreen.Bounds.X, System.Windows.Forms.Screen.PrimaryScreen.Bounds.Y);
            Size = new Size(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width, System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height);
            this.BackColor = Color.FromArgb(0, 0, 0);
            FormBorderStyle = FormBorderStyle.None;
            this.Visible = false;
			this.KeyPreview = true;        
            Lab_Message = new Label();
            Lab_Message.Text = ResMap.Lookup("MMI::Setup::ImgUpgrade::ShutDownRestart");
            Lab_Message.Location = new Point(this.Location.X + 100, (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Y + System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height + 30) / 2);
            Lab_Message.Size = new Size(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width-200,50);
            

            Lab_Message.TextAlign = ContentAlignment.TopLeft;
            Lab_Message.BackColor = Color.FromArgb(128, 128, 128);
            Lab_Message.Font = new Font("Arial", 16.0f * MMIConfig.FontStretch,
              FontStyle.Regular);
            Lab_Message.ForeColor = Color.FromArgb(255, 255, 180);
            Lab_Message.Visible = true;
            this.Controls.Add(Lab_Message);


        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // The band is inset 50 pixels from each side, half of the label's 100-pixel inset, so
            // it frames the label.
            e.Graphics.FillRectangle(new SolidBrush(Color.FromArgb(128, 128, 128)), this.Location.X+50-1, (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Y + System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height  - 50) / 2 - 9,
                System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width-100+1, 51+100);
            e.Graphics.DrawRectangle(new Pen(Color.FromArgb(255, 255, 180)),this.Location.X + 50 - 2, (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Y + System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height - 50) / 2 - 10,
            System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width - 100 + 2, 51 + 100 + 1);
          
        }
    }
}
