/*
 * Shows the CNC ladder diagram inside a ScreenBase screen. InitComponent, guarded by isLoaded,
 * creates a browser page loaded from CncLadder.xml and an OCLadder control loaded from Ladder.xml.
 * OnResize places the ladder inside the page's "Pan_Ladder" panel rectangle, or fills the screen
 * when that panel data is not valid. Both controls refresh only between On_Show and On_Hide. Named
 * actions registered in InitFenuActionDic show and search the ladder. In TCP mode, the first
 * DoShowLadder downloads a ladder file through Scr_TCPFileDownload, and only a successful download
 * reloads and shows the ladder. Focus moves inside the ladder send the cell's long comment as a
 * hint.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;
using static Calleno.OpenCNC.OcApiTCP;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    public class Scr_Ladder : ScreenBase
    {
        OCBrowser OCB_CncLadder;
        OCLadder OCL_CncLadder;
        /// <summary>
        /// Set only after a successful download, so later DoShowLadder calls in TCP mode do not
        /// download again.
        /// </summary>
        bool isLadderReloaded;

        /// <summary>
        /// Path of the browser page. OnResize also reads it to find the ladder's panel rectangle,
        /// so both uses depend on this one file.
        /// </summary>
        private string m_MainBrowserXML = Paths.Res.RePath(@"\Common\AppData\CncLadder.xml");

        public Scr_Ladder()
        {
            CreateScreen();
            PreLoad();
            InitFenuActionDic();
        }

        public override void InitComponent()
        {
            // The controls are created only once. Until then both fields are null; OnResize checks
            // for that, but On_Show, On_Hide, SetChildFocus and the actions use the fields
            // directly and need InitComponent to have run.
            if (!base.isLoaded)
            {
                OCB_CncLadder = new OCBrowser();
                AddBrowserControlIntoScreen(OCB_CncLadder);
                OCB_CncLadder.HStretch = ReLayout.HStretch;
                OCB_CncLadder.VStretch = ReLayout.VStretch;

                OCB_CncLadder.Location = new System.Drawing.Point(0, 0);
                OCB_CncLadder.Size = new System.Drawing.Size(this.Width, this.Height);
                OCB_CncLadder.BorderStyle = System.Windows.Forms.BorderStyle.None;
                // Refresh starts disabled and is switched on by On_Show.
                OCB_CncLadder.RefreshEnabled = false;

                OCL_CncLadder = new OCLadder();
                OCL_CncLadder.RefreshEnabled = false;
                OCL_CncLadder.Text = "ocLadder1";
                OCL_CncLadder.ForeColor = MMIConfig.LadderForeColor;
                OCL_CncLadder.BackColor = MMIConfig.LadderBackColor;
                OCL_CncLadder.OnFocusChanged += new Calleno.OpenCNC.Forms.OCLadder.OnFocusChangedEventHandler(OCL_CncLadder_OnFocusChanged);

                // Because the browser is added first, it sits above the ladder in z-order.
                // ShowLadderWnd calls BringToFront to put the ladder on top.
                this.Controls.Add(this.OCB_CncLadder);
                this.Controls.Add(this.OCL_CncLadder);

                OCL_CncLadder.PutLadderXml(Paths.Res.Std.RePath("Common\\Ladder.xml"));
                OCB_CncLadder.LoadPage(m_MainBrowserXML, true);
            }
        }
        void CreateScreen()
        {
            ScreenName = "Scr_Ladder";
        }

        protected override void OnResize(EventArgs e)
        {
            System.Drawing.Rectangle rLocScr = GetClientRect();
            if (OCB_CncLadder != null)
            {
                OCB_CncLadder.Location = new System.Drawing.Point(rLocScr.X, rLocScr.Y);
                OCB_CncLadder.Size = new System.Drawing.Size(rLocScr.Width, rLocScr.Height);
            }
            if (OCL_CncLadder != null)
            {
                // The panel's rectangle is scaled through ReLayout. The fallback fills the screen
                // from the origin but is 10 pixels narrower than it.
                CustomApi.PanelRectangle pr = CustomApi.GetPanelRectangle(m_MainBrowserXML, "Pan_Ladder");
                if (pr.DataValid)
                {
                    OCL_CncLadder.Location = ReLayout.Point(pr.Left, pr.Top);
                    OCL_CncLadder.Size = ReLayout.Size(pr.Width,pr.Height);
                    OCL_CncLadder.BorderStyle = pr.PanelBorder;
                }
                else
                {
                    OCL_CncLadder.Location = new System.Drawing.Point(0, 0);
                    OCL_CncLadder.Size = new System.Drawing.Size(this.Width - 10, this.Height);
                    OCL_CncLadder.BorderStyle = System.Windows.Forms.BorderStyle.None;
                }

            }
            // The base resize runs after the child controls have been laid out.
            base.OnResize(e);
        }

        public override void SetChildFocus()
        {
            OCL_CncLadder.Focus();
        }
        public override void On_Show(object sender, ActionEventArgs e)
        {
            OCB_CncLadder.RefreshEnabled = true;
            OCL_CncLadder.RefreshEnabled = true;
        }
        public override void On_Hide(object sender, ActionEventArgs e)
        {
            OCB_CncLadder.RefreshEnabled = false;
            OCL_CncLadder.RefreshEnabled = false;
        }
        public void InitFenuActionDic()
        {
            AddAction("DoShowLadder", DoShowLadder);
            AddAction("DoLadderFind", DoLadderFind);
            AddAction("DoLadderFindNext", DoLadderFindNext);
            AddAction("DoLadderFindPrev", DoLadderFindPrev);
        }
        /// <summary>
        /// Matches Download_Success's signature so that method can re-invoke itself on the UI
        /// thread.
        /// </summary>
        delegate void SafeReleaseCallback(object sender, Scr_Progress<TFileTransferParameter>.StoppedArgs e);
        private void Download_Success(object sender, Scr_Progress<TFileTransferParameter>.StoppedArgs e)
        {
            // The check covers a Stopped event raised off the UI thread; the handler re-enters
            // itself through Invoke before it touches any control.
            if (this.InvokeRequired)
            {
                SafeReleaseCallback cbk = new SafeReleaseCallback(Download_Success);
                this.Invoke(cbk, sender,e);
            }
            else
            {
                // Only a successful finish reloads the ladder and switches the screen. Otherwise
                // the flag stays false, so the next DoShowLadder starts another download.
                if (e.FinishStatus == Scr_Progress<TFileTransferParameter>.TFinish.Successed)
                {
                    isLadderReloaded = true;
                    // Reloads from the same local path that DoShowLadder passed as LocalFileName.
                    OCL_CncLadder.Reload(String.Concat(Paths.Dir.Ladder,"\\cnc_server.lad"));
                    ShowLadderWnd();
                }
            }
        }
        private void DoShowLadder(object sender, EventArgs e)
        {
            // In TCP mode the first show returns here, and showing continues in Download_Success
            // once the transfer finishes.
            if (OcApiTCP.IsTCPMode() && !isLadderReloaded)
            {
                Scr_TCPFileDownload scr = new Scr_TCPFileDownload();
                // Each call creates a new download screen with its own subscription.
                scr.Stopped += Download_Success;
                TFileTransferParameter para =new TFileTransferParameter();
                // DestFileName points into Paths.CncDir and LocalFileName into Paths.Dir, and
                // Download_Success reloads from the latter.
                para.DestFileName = String.Concat(Paths.CncDir.Ladder,"\\cnc.lad");
                para.LocalFileName = String.Concat(Paths.Dir.Ladder, "\\cnc_server.lad");
                IList<TFileTransferParameter> args = new List<TFileTransferParameter>();
                args.Add(para);
                scr.Start(args);
                return;
            }
            ShowLadderWnd();
        }
         private void ShowLadderWnd()
        {
            RaiseSwitchScreen(this, false);
            OCL_CncLadder.RefreshEnabled = true;
            OCL_CncLadder.BringToFront();
            OCL_CncLadder.Focus();              // 拿到KeyDown事件.

        }
        public override void ScreenKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Only F9 is handled here; it opens the ladder help page.
            if (e.KeyData == Keys.F9)
            {
                RaiseShowHelp(this, new CncHelpEventArgs("HelpDiagLadder.htm", ""));
            }
        }
        private void DoLadderFind(object sender, EventArgs e)
        {
            
                // InputBox.InputValue keeps the last address entered. FindNext and FindPrev take
                // no argument and use that value only in their message text.
                if (InputBox.Show("Search Address", "Diagnostic", "") == DialogResult.OK)
            {
                // A status of 1 counts as found, and any other value is reported as not found.
                int nStat = OCL_CncLadder.Find(InputBox.InputValue);
                if (nStat != 1)
                {
                    ShowMessageBox.Show(InputBox.InputValue + "Address not found!");
                }
            }
            // Focus returns to the ladder whether the search ran or the input was cancelled.
            OCL_CncLadder.Focus();
        }
        private void DoLadderFindNext(object sender, EventArgs e)
        {
            int nStat = OCL_CncLadder.FindNext();
            if (nStat != 1)
            {
                ShowMessageBox.Show(InputBox.InputValue + "Address not found!");
            }
            OCL_CncLadder.Focus();
        }
        private void DoLadderFindPrev(object sender, EventArgs e)
        {
            int nStat = OCL_CncLadder.FindPrev();
            if (nStat != 1)
            {
                ShowMessageBox.Show(InputBox.InputValue + "Address not found!");
            }
            OCL_CncLadder.Focus();
        }

        private void OCL_CncLadder_OnFocusChanged(object sender, OCLadder.OnFocusChangedEventArgs e)
        {
            String strHint = "";
            // An empty cell name sends an empty hint string.
            if (e.FocusCellName.Length > 0)
                strHint = OCL_CncLadder.GetCurrentCellLongComment(e.FocusCellName);

            RaisePutHint(this, new HintEventArgs(strHint));
        }
    }
}
