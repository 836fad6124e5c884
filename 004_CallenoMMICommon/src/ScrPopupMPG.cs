/*
 * Shows a popup that lists each supported axis name next to a live value, five axes per page.
 * InitComponent builds two labels per axis into ListLabel, the name and then the value, so axis i
 * always owns indices 2*i and 2*i+1. On_Show starts a 300 ms timer and shows only the labels on
 * CurrentPage, and On_Hide stops the timer. Each tick reads every axis's value and decimal count
 * from the CNC and writes a padded string into its value label. Page Down and Page Up change
 * CurrentPage, wrapping at both ends, and the same visibility pass runs again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    //畫面介紹:通用繼承畫面


    public class ScrPopupMPG : ScreenBase
    {
        //Control
        private const int MAX_DSPAXES = 5; //一頁最多顯示幾軸
        /// <summary>
        /// Two entries per axis in axis order: the name label, then the value label.
        /// </summary>
        List<Label> ListLabel;

        Timer tmr_300ms = null;

        /// <summary>
        /// Supported axis IDs, in the same order as the label pairs.
        /// </summary>
        List<int> AxesNumList;//存放選定的軸



        #region 相關屬性
        /// <summary>
        /// Zero-based page index; page p shows axes p*5 through p*5+4.
        /// </summary>
        int CurrentPage;//目前顯示頁次       

        #endregion


        #region 創建MMI通用方塊         
        public ScrPopupMPG()
        {
            CreateScreen();
            PreLoad();
        }

        public override void InitComponent()
        {
            // Guard so the labels and the timer handler are created only once, even if
            // InitComponent is called again.
            if (!isLoaded)
            {
                tmr_300ms = new Timer();
                ListLabel = new List<Label>();

                List<string> AxesName = Machine.Axis.SupportAxesName;
                AxesNumList = Machine.Axis.SupportAxesID;
                for (int i = 0; i < AxesName.Count; i++)
                {
                    Label LB = new Label();
                    // Rows repeat every five axes, so each page reuses the same five positions;
                    // for example the sixth axis (i=5) sits on row 0 at y=40, hidden under the
                    // first page's axis until its page is shown.
                    LB.Location = ReLayout.Point(50, 40 + (i % 5) * 35);
                    LB.Font = new Font(MMIConfig.DefAppFontType, 20f * (float)MMIConfig.ScreenStretch, FontStyle.Bold);
                    LB.Size = ReLayout.Size(50, 30);
                    LB.Text = AxesName[i];
                    Controls.Add(LB);
                    ListLabel.Add(LB);

                    Label LB2 = new Label();
                    LB2.Location = ReLayout.Point(110, 40 + (i % 5) * 35);
                    LB2.Font = new Font(MMIConfig.DefAppFontType, 20f * (float)MMIConfig.ScreenStretch, FontStyle.Bold);
                    LB2.Size = ReLayout.Size(120, 30);
                    LB2.ForeColor = Color.White;
                    LB2.TextAlign = ContentAlignment.TopRight;
                    Controls.Add(LB2);
                    ListLabel.Add(LB2);

                }

                tmr_300ms.Interval = 300;
                tmr_300ms.Enabled = false;
                tmr_300ms.Tick += new EventHandler(tmr_300ms_Tick);

                // Runs the layout pass through OnResize now that ListLabel exists.
                On_Load(this, null);

            }
        }
        #endregion


        private void CreateScreen()
        {
            CloseButtonVisible = false;
            SetPopupbase(true);
            ClientSize = ReLayout.Size(300, 225);
            ScreenName = "ScrPopupMPG";
        }

        public override void On_Show(object sender, ActionEventArgs e)
        {
            tmr_300ms.Enabled = true;//開啟定時
            for (int i = 0; i < AxesNumList.Count; i++)
            {
                // Integer division picks the page; for example i=7 gives 7/5=1, so that axis shows
                // only on the second page.
                if ((i / MAX_DSPAXES) == CurrentPage)
                {
                    ListLabel[2 * i].Visible = true;
                    ListLabel[2 * i + 1].Visible = true;
                }
                else
                {
                    ListLabel[2 * i].Visible = false;
                    ListLabel[2 * i + 1].Visible = false;
                }

            }
            //畫面名稱
            PutTitleString(ResMap.Lookup("MMI::MPGShift::MPGTitle"));

            CustomApi.Fbr_FunctionKey.LinkTo("MPGMessage");//顯示媒介

        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            if (ActivePanel != null)
            {
                DoHide(ActivePanel);
                ActivePanel = null;
            }
            tmr_300ms.Enabled = false;//關閉定時
        }


        #region On_Load 基本物件處理
        /// <summary>
        /// 父層函式呼叫
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void On_Load(object sender, EventArgs e)
        {
            OnResize(e);
        }

        protected override void OnResize(EventArgs e)
        {
            // Styling waits for ListLabel, because setting ClientSize in CreateScreen can raise a
            // resize before InitComponent has built the labels.
            if (null != ListLabel)
            {
                //通用屬性設定
                TitleForeColor = Color.White;
                TitleBackColor = Color.FromArgb(0, 128, 128);
                ClientSize = ReLayout.Size(300, 225);
                // Centres the popup on an 800x600 layout scaled by the stretch factors; with both
                // factors at 1 and a width of 300, x = 400 - 150 = 250.
                Location = ReLayout.Point((int)Math.Round(800 * MMIConfig.LayoutHStretch / 2 - Width / 2), (int)Math.Round(600 * MMIConfig.LayoutVStretch / 2 - Height / 2));
                BackColor = Color.FromArgb(192, 192, 192);
            }
            base.OnResize(e);
        }
        #endregion


        #region Timer

        private void tmr_300ms_Tick(object sender, EventArgs e)
        {

            try
            {
                for (int i = 0; i < AxesNumList.Count; i++)
                {
                    // j is the axis ID, and it indexes both CNC tables: one holds the axis's
                    // decimal count, the other its value.
                    int j = Machine.Axis.SupportAxesID[i];
                    byte decimalPos = Convert.ToByte(Cnc.State[260 + j]);
                    string tmpLbText = Math.Round(Convert.ToDouble(Cnc.SystemVar[1, 1881 + j - 1]), decimalPos).ToString();
                    // Counts the zeros still needed to reach decimalPos digits; with decimalPos 3,
                    // a value of 12.5 gives "12.5" with one digit after the point, so two zeros
                    // are added to make "12.500", and 7 becomes "7." plus three zeros.
                    int tmpLbElseCount = decimalPos - ((tmpLbText.IndexOf(".") > -1) ? (tmpLbText.Length - tmpLbText.IndexOf(".") - 1) : 0);
                    if (tmpLbText.IndexOf(".") == -1) tmpLbText += ".";
                    for (int l = 0; l < tmpLbElseCount; l++) tmpLbText += "0";
                    ListLabel[2 * i + 1].Text = tmpLbText;
                }
            }
            catch { }

        }





        #endregion


        public override void ScreenKeyDown(object sender, KeyEventArgs e)
        {

            // Rounds the page count up; 7 axes give 7/5 + 1 = 2 pages, and exactly 5 give 1.
            int MaxPageCount = (AxesNumList.Count / MAX_DSPAXES) + ((AxesNumList.Count % MAX_DSPAXES > 0) ? 1 : 0);

            switch (e.KeyData)
            {
                case Keys.Next:
                    CurrentPage += 1;
                    // Moving past the last page wraps to the first; Prior wraps the other way.
                    if (MaxPageCount <= CurrentPage) CurrentPage = 0;
                    break;



                case Keys.Prior:
                    CurrentPage -= 1;
                    if (CurrentPage < 0) CurrentPage = MaxPageCount - 1;
                    break;

            }
            // Runs after every key, not only the paging keys.
            for (int i = 0; i < AxesNumList.Count; i++)
            {
                if ((i / MAX_DSPAXES) == CurrentPage)
                {
                    ListLabel[2 * i].Visible = true;
                    ListLabel[2 * i + 1].Visible = true;
                }
                else
                {
                    ListLabel[2 * i].Visible = false;
                    ListLabel[2 * i + 1].Visible = false;
                }
            }
        }
    }
}
