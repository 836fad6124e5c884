/*
 * Hosts a screen made of one OCBrowser page, loaded from setsysparam.xml, on which the operator
 * sets the system date and time. InitComponent builds and loads the browser once, guarded by
 * isLoaded. On_Show hides both error labels, enables refreshing and focuses the page, and On_Hide
 * turns refreshing off again. OCB_setSysParam_DoAction reads the entered fields from the page for
 * a DOSETSYSPARAM_DATE or DOSETSYSPARAM_TIME action and passes them to WinOS. It shows lbl_Err1 or
 * lbl_Err2 when that change fails.
 */
using System;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    public class Scr_SetSysParam : ScreenBase
    {
        #region <Members>

        private OCBrowser OCB_setSysParam;

        #endregion

        #region <Constructors>
        public Scr_SetSysParam()
        {
            CreateScreen();
            PreLoad();
        }
        #endregion

        #region <Methods>
        public override void InitComponent()
        {
            // isLoaded keeps the browser from being created and added to the screen twice, and
            // On_Load runs only on that first build.
            if (!isLoaded)
            {
                OCB_setSysParam = new OCBrowser();
                OCB_setSysParam.HStretch = ReLayout.HStretch;
                OCB_setSysParam.VStretch = ReLayout.VStretch;
                OCB_setSysParam.BorderStyle = System.Windows.Forms.BorderStyle.None;
                OCB_setSysParam.Location = ReLayout.Point(0, 0);
                // The browser starts at the screen's size as it is at the moment of this call.
                OCB_setSysParam.Size = Size;
                OCB_setSysParam.Parent = this;
                OCB_setSysParam.Visible = true;
                OCB_setSysParam.LoadPage(Paths.Res.RePath("\\Common\\AppData\\setsysparam.xml"), true);
                // Refreshing starts disabled and is switched on only while the screen is shown
                // (On_Show), then off again in On_Hide.
                OCB_setSysParam.RefreshEnabled = false;
                AddBrowserControlIntoScreen(OCB_setSysParam);
                On_Load(this, null);
            }
        }

        public override void SetChildFocus()
        {
            // Requires InitComponent to have created the browser first, since the field is
            // otherwise unset.
            OCB_setSysParam.Focus();
        }

        public void SiblingPanelLearning(Panel LearnPanel) // change child screen rect by a panel control
        {
            // Copies both position and size, so the screen covers the same rectangle as the panel.
            this.Location = LearnPanel.Location;
            this.Size = LearnPanel.Size;
        }
        public void ParentPanelLearning(Panel LearnPanel)
        {
            // Only the size is copied and the screen is placed at the origin, so as a child of the
            // panel it fills the panel.
            this.Location = ReLayout.Point(0, 0);
            this.Size = LearnPanel.Size;
        }
        private void CreateScreen()
        {
            this.ScreenName = "Scr_SetSysParam";
        }

        public void OCB_setSysParam_DoAction(object sender, ActionEventArgs e)
        {
            // The action is trimmed and upper-cased first, so "doSetSysParam_date" and
            // "DOSETSYSPARAM_DATE" both match.
            string strUiAction = e.Action;
            strUiAction = strUiAction.Trim();
            strUiAction = strUiAction.ToUpper();
            if (strUiAction.StartsWith("DOSETSYSPARAM_"))
            {
                // 14 is the length of the prefix "DOSETSYSPARAM_"; for example
                // "DOSETSYSPARAM_TIME" leaves "TIME". Any other suffix falls to default and does
                // nothing.
                string strSetType = strUiAction.Substring(14, strUiAction.Length - 14);
                switch (strSetType)
                {
                    case "DATE":
                        // A failed conversion, such as an empty or non-numeric field or a value
                        // outside the Int16 range, lands in catch and shows the same error label
                        // as a refused date.
                        try
                        {
                            Int16 i16Year = Convert.ToInt16(OCB_setSysParam.ComponentValue["setSysParam_year"]);
                            Int16 i16Month = Convert.ToInt16(OCB_setSysParam.ComponentValue["setSysParam_month"]);
                            Int16 i16Day = Convert.ToInt16(OCB_setSysParam.ComponentValue["setSysParam_day"]);
                            if (!WinOS.SetSystemDate(i16Year, i16Month, i16Day))
                            {
                                OCB_setSysParam.ComponentProperty["lbl_Err1.visible"] = "true";
                            }
                            else
                            {
                                OCB_setSysParam.ComponentProperty["lbl_Err1.visible"] = "false";
                            }
                        }
                        catch
                        {
                            OCB_setSysParam.ComponentProperty["lbl_Err1.visible"] = "true";
                        }
                        break;
                    case "TIME":
                        // Same pattern as the date case, with lbl_Err2 as its error label.
                        try
                        {
                            Int16 i16Hour = Convert.ToInt16(OCB_setSysParam.ComponentValue["setSysParam_hour"]);
                            Int16 i16Minute = Convert.ToInt16(OCB_setSysParam.ComponentValue["setSysParam_minute"]);
                            Int16 i16Second = Convert.ToInt16(OCB_setSysParam.ComponentValue["setSysParam_second"]);
                            if (!WinOS.SetSystemTime(i16Hour, i16Minute, i16Second))
                            {
                                OCB_setSysParam.ComponentProperty["lbl_Err2.visible"] = "true";
                            }
                            else
                            {
                                OCB_setSysParam.ComponentProperty["lbl_Err2.visible"] = "false";
                            }
                        }
                        catch
                        {
                            OCB_setSysParam.ComponentProperty["lbl_Err2.visible"] = "true";
                        }
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion

        #region <Event Handlers>
        public override void On_Load(object sender, EventArgs e)
        {
        }

        public override void On_Show(object sender, ActionEventArgs e)
        {
            // Both error labels are cleared on every show, so a failure from an earlier visit is
            // not shown again.
            OCB_setSysParam.ComponentProperty["lbl_Err1.visible"] = "false";
            OCB_setSysParam.ComponentProperty["lbl_Err2.visible"] = "false";
            OCB_setSysParam.RefreshEnabled = true;
            OCB_setSysParam.BringToFront();
            OCB_setSysParam.Focus();
        }
        public override void On_Hide(object sender, ActionEventArgs e)
        {
            OCB_setSysParam.RefreshEnabled = false;
        }
        public override void ScreenKeyDown(object sender, KeyEventArgs e)
        {
        }

        #endregion
    }
}
