/*
 * A small progress window that builds and shows itself as soon as it is constructed, then is
 * driven by calls to Update from any thread. Update hands the call to the UI thread through
 * Invoke, sets the caption, the percent text and the bar value, and closes the window after a
 * half-second pause once the percent reaches 100. OnResize keeps the client area at 300 by 100 and
 * centres the window on an 800 by 600 area scaled by the layout stretch factors.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    public class ProgressBox : Form
    {
        private Label Lab_Info;
        private Label Lab_Percent;
        private ProgressBar GenProgressBar;
        public ProgressBox()
        {
            InitializeComponent();
        }
        private void InitializeComponent()
        {
            // CaptionTitle
            this.Lab_Info = new Label();
            this.GenProgressBar = new ProgressBar();
            this.Lab_Percent = new Label();
            this.SuspendLayout();
            Lab_Info.Location = new Point(4, 24);
            Lab_Info.Name = "Lab_Caption";
            Lab_Info.Size = new Size(this.Size.Width - 40, 36);
            Lab_Info.Text = "Progress ...";

            // GenProgressBar
            this.GenProgressBar.Location = new Point(12, 66);
            this.GenProgressBar.Name = "GenProgressBar";
            this.GenProgressBar.Size = new Size(240, 21);

            // Lab_Percent
            this.Lab_Percent.Font = new Font(MMIConfig.DefAppFontType, 12.0f * MMIConfig.FontStretch,
                  FontStyle.Regular);
            this.Lab_Percent.Location = new Point(255, 66);
            this.Lab_Percent.Name = "Lab_TxtContext";
            this.Lab_Percent.Size = new Size(40, 19);
            this.Lab_Percent.Text = "0%";

            AutoScaleDimensions = new SizeF(6F, 12F);
            this.Controls.Add(this.Lab_Percent);
            this.Controls.Add(this.GenProgressBar);
            this.Controls.Add(this.Lab_Info);
            ClientSize = new Size(300, 100);
            this.Name = "ProgressBar";
            Location = new Point((int)Math.Round(800 * ReLayout.HStretch / 2 - this.Width / 2),
                (int)Math.Round(600 * ReLayout.VStretch / 2 - this.Height / 2));
            this.Text = ResMap.Lookup("MMI::Common::Progress");
            this.Show();
            this.ResumeLayout(false);
        }



        protected override void OnResize(EventArgs e)
        {
            ClientSize = new Size(300, 100);
            Location = new Point((int)Math.Round(800 * ReLayout.HStretch / 2 - this.Width / 2),
                (int)Math.Round(600 * ReLayout.VStretch / 2 - this.Height / 2));
            base.OnResize(e);
        }

        // We need to use a method that takes string and be invoked
        private delegate void SetUpdateCallback(String strContext, int nPercent);

        public void Update(String strContext, int nPercent)
        {
            // Check and be sure that the textbox isn't called 
            // from a thread other than the one that created it.
            // areas of code that could be unsafe according to 
            // the .NET Framework.
            if (this.InvokeRequired)
            {
                SetUpdateCallback d = new SetUpdateCallback(this.Update);
                this.Invoke(d, new object[] { strContext, nPercent });
            }
            else
            {
                Lab_Info.Text = strContext;
                Lab_Percent.Text = nPercent.ToString() + "%";
                // nPercent has to stay within the bar's default range of 0 to 100.
                GenProgressBar.Value = nPercent;
                base.Update();

                if (nPercent >= 100)
                {
                    Thread.Sleep(500);
                    this.Close();
                }
            }
        }
    }
}
