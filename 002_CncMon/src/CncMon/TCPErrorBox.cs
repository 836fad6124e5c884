/*
 * Shows a top-most dialog with an error label and a Cancel button that starts hidden. Every public
 * method can be called from any thread: when called off the UI thread it re-invokes itself through
 * Control.Invoke, which blocks until the UI thread has run it. Activation sets the result to OK,
 * and Cancel, reached from the button or from a caller, sets Cancel before closing. This lets
 * whoever showed the form tell how it ended.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace CncMon
{
    public class TCPErrorBox : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label lbErrMsg;
        private System.Windows.Forms.Button btCancel;

        public TCPErrorBox()
        {
            InitializeComponent();
        }

        public void ShowCancel()
        {
            if (btCancel.InvokeRequired)
            {
                SetCallback d = new SetCallback(ShowCancel);
                // Invoke is synchronous, so the caller returns only after the button is visible
                // and focused.
                this.Invoke(d);
            }
            else
            {
                btCancel.Visible = true;
                btCancel.Enabled = true;
                btCancel.Focus();
            }
        }

        public void HideCancel()
        {
            if (btCancel.InvokeRequired)
            {
                SetCallback d = new SetCallback(HideCancel);
                this.Invoke(d);
            }
            else
            {
                btCancel.Visible = false;
                btCancel.Enabled = false;
            }
        }

        public void SetErrMsg(string msg)
        {
            if (lbErrMsg.InvokeRequired)
            {
                SetTextCallback d = new SetTextCallback(SetErrMsg);
                this.Invoke(d, new object[] { msg });
            }
            else
            {
                lbErrMsg.Text = msg;
            }
        }

        public void SetTitle(string title)
        {
            // Uses the form's own InvokeRequired because the title belongs to the form, not to a
            // child control.
            if (this.InvokeRequired)
            {
                SetTextCallback d = new SetTextCallback(SetTitle);
                this.Invoke(d, new object[] { title });
            }
            else
            {
                this.Text = title;
            }
        }

        private delegate void SetCallback();
        private delegate void SetTextCallback(string msg);

        public void CloseSafe()
        {
            if (this.InvokeRequired)
            {
                SetCallback d = new SetCallback(CloseSafe);
                this.Invoke(d);
            }
            else
            {
                this.Close();
            }
        }

        public void Cancel()
        {
            if (this.InvokeRequired)
            {
                SetCallback d = new SetCallback(Cancel);
                this.Invoke(d);
            }
            else
            {
                // The result is set before Close, so it is already in place when the form closes.
                this.DialogResult = DialogResult.Cancel;
                this.Close();
            }
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            Cancel();
        }

        private void TCPErrorBox_Activated(object sender, EventArgs e)
        {
            // Each activation sets the result to OK, so a close through CloseSafe reports OK,
            // while the Cancel path overrides it.
            this.DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            this.btCancel = new System.Windows.Forms.Button();
            this.lbErrMsg = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btCancel
            // 
            this.btCancel.Location = new System.Drawing.Point(412, 27);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(75, 23);
            this.btCancel.TabIndex = 0;
            this.btCancel.Text = "Cancel";
            this.btCancel.Visible = false;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // lbErrMsg
            // 
            this.lbErrMsg.Location = new System.Drawing.Point(19, 13);
            this.lbErrMsg.Name = "lbErrMsg";
            this.lbErrMsg.Size = new System.Drawing.Size(377, 160);
            // 
            // TCPErrorBox
            // 
            this.ClientSize = new System.Drawing.Size(500, 188);
            this.ControlBox = false;
            this.Controls.Add(this.lbErrMsg);
            this.Controls.Add(this.btCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "TCPErrorBox";
            this.Text = "Dipole Error";
            this.TopMost = true;
            this.ResumeLayout(false);

        }
    }
}
