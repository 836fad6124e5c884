/*
 * Shows a small hint window with one label; ShowHint sets the text, shows the form and calls
 * Update so the text is painted at once, and HideHint hides it.
 */
using System.Drawing;
using System.Windows.Forms;
namespace SystemAgent
{	
	public class frmMsg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblMsg;
		public string m_strInput = "";
		public frmMsg()
		{
			InitializeComponent();
		}

        public void ShowHint(string strHint)
        {
            lblMsg.Text = strHint;
            this.Show();
            this.Update();
        }

        public void HideHint()
        {
            this.Hide();
        }
			
		private void InitializeComponent()
		{
			this.lblMsg = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblMsg
			// 
			this.lblMsg.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
			this.lblMsg.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular);
			this.lblMsg.Location = new System.Drawing.Point(20, 20);
			this.lblMsg.Name = "lblMsg";
			this.lblMsg.Size = new System.Drawing.Size(280, 30);
			// 
			// frmMsg
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.ClientSize = new System.Drawing.Size(332, 60);
			this.MaximizeBox = false;
			this.Text = "Hint";
            this.ControlBox = false;
            this.Location = new System.Drawing.Point(234, 350);
			this.Controls.Add(this.lblMsg);
			this.ResumeLayout(false);
		}
	}
}
