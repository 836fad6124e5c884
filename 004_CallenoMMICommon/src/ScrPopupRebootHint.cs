/*
 * Defines a fixed-size popup screen with no close button, whose whole client area is one browser
 * control. That control shows the reboot hint page loaded from a resource XML file. The
 * constructor sets up the popup and calls PreLoad, and InitComponent creates the browser control,
 * sizes it to the screen and loads the page through On_Load.
 */
using System;

using Calleno.OpenCNC.Forms;
using System.Windows.Forms;

using System.Drawing;

using Calleno.MMICommon;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.OBControl;

namespace Calleno.MMICommon
{
    public class ScrPopupRebootHint : ScreenBase
    {
        OCBrowser OCB_RebootHint;

        public ScrPopupRebootHint()
        {
            this.ClientSize = ReLayout.Size(410, 320);

            this.Text = "ScrPopupRebootHint";

            this.ScreenName = "ScrPopupRebootHint";

            CloseButtonVisible = false;

            SetPopupbase(true);
            PreLoad();
        }

        public override void InitComponent()
        {
            // Returns early when isLoaded is already true, so the browser control is not created
            // or added a second time.
            if (isLoaded)
                return;

            OCB_RebootHint = new OB_Extension();
            AddBrowserControlIntoScreen(OCB_RebootHint);

            OCB_RebootHint.HStretch = ReLayout.HStretch;
            OCB_RebootHint.VStretch = ReLayout.VStretch;
            OCB_RebootHint.Location = new Point(0, 0);
            OCB_RebootHint.Size = new Size(this.Width, this.Height);
            OCB_RebootHint.BorderStyle = BorderStyle.None;
            OCB_RebootHint.Text = "OCB_RebootHint";

               
            this.Text = "ScrPopupRebootHint";

            On_Load(this, null);
        }

        public override void On_Load(object sender, EventArgs e)
        {
            OCB_RebootHint.LoadPage(Paths.Res.RePath(@"\Common\AppData\RebootHint.xml"), true);
        }
    }
}
