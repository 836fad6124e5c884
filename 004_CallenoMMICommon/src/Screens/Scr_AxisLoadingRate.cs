/*
 * Shows up to eight axis rows on a browser page, each a name label and a load meter bound to a
 * kernel display source derived from the axis id. UpdateAxisLoadingRateBoxRows sets visibility,
 * captions and sources from the id list the caller gives, and the browser refreshes only while the
 * panel is shown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Monitor panel with one load-rate row per displayed axis (AxisLoadingRate.xml): the axis
    /// name and a meter that the browser feeds from the kernel's load-rate state of the axis.
    /// </summary>
    public class Scr_AxisLoadingRate : ScreenBase
    {
        /// <summary>
        /// The meter of axis id n reads display source K(LoadRateStateBase + n - 1); e.g. id 3
        /// gives K343.
        /// </summary>
        public const int LoadRateStateBase = 341;
        private OCBrowser OCB_AxisLoad;

        /// <summary>
        /// Fixed row count: ids past the eighth entry of the array are never shown.
        /// </summary>
        public int MaxLoadBoxRow { get { return 8; } }

        public Scr_AxisLoadingRate()
        {
            ScreenName = "Scr_AxisLoadingRate";
            LoadScreen(this);
        }

        public override void SetChildFocus()
        {
            OCB_AxisLoad.Focus();
        }

        public override void InitComponent()
        {
            if (isLoaded)
                return;
            OCB_AxisLoad = new OCBrowser();
            AddBrowserControlIntoScreen(OCB_AxisLoad);
            OCB_AxisLoad.HStretch = ReLayout.HStretch;
            OCB_AxisLoad.VStretch = ReLayout.VStretch;
            OCB_AxisLoad.Location = new Point(0, 0);
            OCB_AxisLoad.Size = new Size(Width, Height);
            OCB_AxisLoad.LoadPage(Paths.Res.RePath(@"\Common\AppData\AxisLoadingRate.xml"), true);
        }

        /// <summary>Shows one row per axis id (1-based); rows with id 0 are hidden.</summary>
        public void UpdateAxisLoadingRateBoxRows(int[] nAxisID)
        {
            for (int i = 0; i < MaxLoadBoxRow; i++)
            {
                // A row shows only when the array reaches it and its id is positive. An empty
                // array hides all eight rows, and a zero or negative id hides just that row while
                // later rows still show.
                bool bShow = i < nAxisID.Length && nAxisID[i] > 0;
                string row = (i + 1).ToString();
                OCB_AxisLoad.ComponentProperty["Lab_Axis_" + row + ".Visible"] = bShow.ToString();
                OCB_AxisLoad.ComponentProperty["Met_Load_" + row + ".Visible"] = bShow.ToString();
                if (!bShow)
                    continue;
                // Ids are 1-based, so id 1 asks GetName for index 0.
                OCB_AxisLoad.ComponentProperty["Lab_Axis_" + row + ".Caption"] = Machine.Axis.GetName(nAxisID[i] - 1, true);
                OCB_AxisLoad.ComponentProperty["Met_Load_" + row + ".DisplaySource"] = string.Format("K{0}", LoadRateStateBase + nAxisID[i] - 1);
            }
        }

        public override void On_Show(object sender, ActionEventArgs e)
        {
            // Meters update only while the panel is shown; On_Hide stops the refresh again.
            OCB_AxisLoad.RefreshEnabled = true;
        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            OCB_AxisLoad.RefreshEnabled = false;
        }
    }
}
