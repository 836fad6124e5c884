/*
 * Screen that asks whether to update the boot picture. A browser page shows the localized
 * question, and a picture box in front of it previews the chosen image. InitComponent builds both
 * controls, SetPicturePath fills the preview and ParentPanelLearning sizes the screen to a host
 * panel.
 */
using System;
using Calleno;
using Calleno.OpenCNC;
using System.Windows.Forms;
using System.Drawing;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.OBControl;


namespace Calleno.MMICommon
{
    public class Scr_PreviewPic : ScreenBase
    {
        OCBrowser OCB_Msg;
        PictureBox PreviewPic;

        public Scr_PreviewPic()
        {
            ScreenName = "Scr_PreviewPic";
            PreLoad();
        }


        public override void InitComponent()
        {
            if (!isLoaded)
            {
                OCB_Msg = new OB_Extension();
                PreviewPic = new PictureBox();

                // These pixel bounds are fixed and do not pass through ReLayout, so the preview
                // does not scale with the stretch.
                PreviewPic.Left = 150;
                PreviewPic.Top = 105;
                PreviewPic.Width = 482;
                PreviewPic.Height = 316;

                // Added first, so the picture box sits in front of the browser in the z-order.
                this.Controls.Add(PreviewPic);
                this.Controls.Add(OCB_Msg);
                OCB_Msg.HStretch = ReLayout.HStretch;
                OCB_Msg.VStretch = ReLayout.VStretch;
                OCB_Msg.Location = new System.Drawing.Point(0, 0);
                OCB_Msg.Size = new System.Drawing.Size(this.Width, this.Height);
                this.ClientSize = ReLayout.Size(800, 470);
                OCB_Msg.LoadPage(
                    Paths.Res.RePath("\\Common\\AppData\\CheckBootPicSuccess.xml"), true);
                // The question text comes from the resource map, so it follows the current
                // language.
                OCB_Msg.ComponentProperty["Lab_QueryMsg.Caption"] =
                Calleno.OpenCNC.ResMap.Lookup("MMI::UpdateBootPic::QueryUpdateBootPic");
            }
        }

        protected override void OnResize(EventArgs e)
        {
            Rectangle Rect = GetClientRect();
            if (OCB_Msg != null)
            {
                OCB_Msg.Location = new Point(Rect.X, Rect.Y);
                OCB_Msg.Size = new Size(Rect.Width, Rect.Height);
            }
            base.OnResize(e);
        }

        public override void On_Show(object sender, ActionEventArgs e)
        {
            OCB_Msg.Focus();
        }

        public void ParentPanelLearning(Panel LearnPanel)
        {
            this.Location = ReLayout.Point(0, 0);
            this.Size = LearnPanel.Size;
        }
        public void SetPicturePath(string strPathName)
        {
            // The Bitmap constructor throws if the path is missing or is not a readable image. The
            // preview is stretched to fill the box without keeping the aspect ratio.
            Bitmap bmp = new Bitmap(strPathName);

            PreviewPic.Image = bmp;
            PreviewPic.SizeMode = PictureBoxSizeMode.StretchImage;
            return;
        }
    }
}
