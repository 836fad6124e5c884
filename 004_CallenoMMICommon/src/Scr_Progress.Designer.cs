using System.Windows.Forms;

namespace Calleno.MMICommon
{
    public abstract partial class Scr_Progress<Item> : Form
    {
        private ProgressBar pbTransfer;
        private Label lbMessageText;
        private Button btCancel;
        private void InitializeComponent()
        {
            this.pbTransfer = new ProgressBar();
            this.lbMessageText = new Label();
            this.btCancel = new Button();
            this.SuspendLayout();
            // 
            // pbTransfer
            // 
            this.pbTransfer.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.pbTransfer.Location = new System.Drawing.Point(12, 83);
            this.pbTransfer.Name = "pbTransfer";
            this.pbTransfer.Size = new System.Drawing.Size(497, 21);
            this.pbTransfer.TabIndex = 0;
            // 
            // lbMessageText
            // 
            this.lbMessageText.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            this.lbMessageText.Location = new System.Drawing.Point(12, 22);
            this.lbMessageText.Name = "lbMessageText";
            this.lbMessageText.Size = new System.Drawing.Size(416, 58);
            this.lbMessageText.TabIndex = 1;
            this.lbMessageText.Text = "lbMessageText";
            // 
            // btCancel
            // 
            this.btCancel.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Right);
            this.btCancel.Location = new System.Drawing.Point(434, 22);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(75, 23);
            this.btCancel.TabIndex = 2;
            this.btCancel.Text = "btCancel";
            this.btCancel.Visible = false;
            // 
            // Scr_Progress
            // 
            this.ClientSize = new System.Drawing.Size(519, 116);
            this.ControlBox = false;
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.lbMessageText);
            this.Controls.Add(this.pbTransfer);
            this.Name = "Scr_Progress";
            this.ResumeLayout(false);

        }
    }
}
