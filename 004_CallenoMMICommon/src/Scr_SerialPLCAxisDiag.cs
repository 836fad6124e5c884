/*
 * Diagnostic screen listing live monitor data for serial PLC axes, with three axes per page as
 * columns and twelve fields as rows. InitComponent builds the browser and a 100 ms timer once,
 * then calls On_Load. On_Load computes the page count, loads the layout XML, writes row titles and
 * data and sets the arrow labels. On_Show and On_Hide start and stop both browser refresh and the
 * timer, whose ticks repaint data for m_currentPage. Left and Right keys move m_currentPage
 * between 1 and m_totalPage.
 */
using System;
using Calleno.OpenCNC.Forms;
using System.Windows.Forms;
using Calleno.OpenCNC;
using System.Drawing;

namespace Calleno.MMICommon
{
    public class Scr_SerialPLCAxisDiag : ScreenBase
    {
        /// <summary>
        /// Twelve rows, one per entry of m_DataContent; FillMonitorTitle indexes that array with
        /// this count.
        /// </summary>
        private const int ROWS_PerPage = 12;
        /// <summary>
        /// Three axes per page, so page p shows axes 3(p - 1) + 1 through 3p.
        /// </summary>
        private const int COLS_PerPage = 3;

        //===== for axis header =====
        private string[] m_DataContent =
        {
            "Mode", 
            "Running", 
            "Feedhold", 
            "Alarm", 
            "Ready", 
            "InPosition", 
            "AbsMode", 
            "ServoOn", 
            "TargetPosition",
            "TargetVelocity",
            "CurPosition",
            "CurVelocity"
        };

        //===== Components ======//
        OCBrowser OCB_SPLCADiag;
        /// <summary>
        /// Repaints the data only while enabled, which On_Show and On_Hide control.
        /// </summary>
        Timer tmr_100ms;
        /// <summary>
        /// The page is 1-based, and ScreenKeyDown keeps it between 1 and m_totalPage.
        /// </summary>
        private int m_currentPage;
        private int m_totalPage;

        public Scr_SerialPLCAxisDiag()
        {
            CreateScreen();
            InitFenuActionDic();
        }

        private void CreateScreen()
        {
            this.ScreenName = "Scr_SerialPLCAxisDiag";
            this.Text = "Scr_SerialPLCAxisDiag";
        }

        private void InitFenuActionDic()
        {
            // Binds the action name DoShowSPLCADiagnostic to the handler that asks to switch to
            // this screen.
            AddAction("DoShowSPLCADiagnostic", DoShowSPLCADiagnostic);
        }

        public override void SetChildFocus()
        {
            this.OCB_SPLCADiag.Focus();
        }

        public override void On_Load(object sender, EventArgs e)
        {
            m_currentPage = 1;
            // Ceiling division: 7 axes give 2 full pages plus 1 for the remainder, so 3.
            m_totalPage = SerialPLCAxis.NumOfAxis / COLS_PerPage;
            if (SerialPLCAxis.NumOfAxis % COLS_PerPage != 0)
                m_totalPage++;
            // Loaded before the fills below, which write to components named in this layout.
            OCB_SPLCADiag.LoadPage(Paths.Res.RePath(@"\Common\AppData\SerialPLCAxisMonitor.xml"), true);

            FillMonitorTitle();
            FillMonitorData();
            ChangeLabelState();
        }

        public override void On_Show(object sender, ActionEventArgs e)
        {
            this.OCB_SPLCADiag.RefreshEnabled = true;
            this.tmr_100ms.Enabled = true;
        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            this.OCB_SPLCADiag.RefreshEnabled = false;
            this.tmr_100ms.Enabled = false;
        }

        public override void ScreenKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyData)
            {
                // Only the arrow labels change here; the data columns for the new page are written
                // on the next timer tick while the screen is shown.
                case Keys.Right:
                    if (m_currentPage < m_totalPage)
                    {
                        m_currentPage++;
                        ChangeLabelState();
                    }
                    break;
                case Keys.Left:
                    if (m_currentPage > 1)
                    {
                        m_currentPage--;
                        ChangeLabelState();
                    }
                    break;
                default:
                    break;
            }
        }

        public override void InitComponent()
        {
            // Components are built only while isLoaded is false.
            if (isLoaded == false)
            {
                OCB_SPLCADiag = new OCBrowser();
                tmr_100ms = new Timer();

                AddBrowserControlIntoScreen(OCB_SPLCADiag);

                //Browser屬性
                OCB_SPLCADiag.HStretch = MMICommon.Tools.ReLayout.HStretch;
                OCB_SPLCADiag.VStretch = MMICommon.Tools.ReLayout.VStretch;
                OCB_SPLCADiag.Location = new System.Drawing.Point(0, 0);
                OCB_SPLCADiag.Size = new System.Drawing.Size(Width, Height);
                OCB_SPLCADiag.BorderStyle = BorderStyle.None;

                //Timer屬性
                tmr_100ms.Interval = 100;
                // The timer starts disabled; On_Show enables it.
                tmr_100ms.Enabled = false;
                tmr_100ms.Tick += new EventHandler(tmr_100ms_Tick);

                // On_Load is called directly, with a null argument, once the browser and timer
                // exist.
                On_Load(this, null);
            }
        }

        private void DoShowSPLCADiagnostic(object sender, EventArgs e)
        {
            RaiseSwitchScreen(this, false);
        }

        private void FillMonitorTitle()
        {
            for (int i = 0; i < ROWS_PerPage; i++)
            {
                string row = (i + 1).ToString();
                ResMap.Lookup("Browser::SPLCAMonitor::" + m_DataContent[i]);

                //===== for monitor list =====
                OCB_SPLCADiag.ComponentProperty["MonitorGrid.Lab_SPLCAMonitorTitle[" + row + "].Caption"] = ResMap.Lookup("Browser::SPLCAMonitor::" + m_DataContent[i]);
            }
        }

        private void FillMonitorData()
        {
            for (int i = 1; i <= COLS_PerPage; i++)
            {
                // Column i on page p shows axis i + 3(p - 1), so page 2 column 1 is axis 4.
                // GetMonitorData takes the zero-based index, so axis 4 is read as 3.
                int m_CurrentAxisNo = i + (m_currentPage - 1) * COLS_PerPage;

                // On the final page, columns past the last axis are blanked: the header and all
                // twelve cells.
                if (m_CurrentAxisNo > SerialPLCAxis.NumOfAxis)
                {
                    OCB_SPLCADiag.ComponentProperty["Lab_AxisHead_" + (i).ToString() + ".Caption"] = "";
                    for (int row = 1; row <= ROWS_PerPage; row++)
                    {
                        string component = string.Format(@"MonitorGrid.Lab_SPLCAMonitor_{0}[{1}].Caption", i, row);
                        OCB_SPLCADiag.ComponentProperty[component] = "";
                    }
                }
                else
                {
                    TSPLCAMonitor mData = SerialPLCAxis.GetMonitorData(m_CurrentAxisNo - 1);

                    OCB_SPLCADiag.ComponentProperty["Lab_AxisHead_" + (i).ToString() + ".Caption"] = ResMap.Lookup("Browser::SPLCAParam::AxisTitle::" + (m_CurrentAxisNo).ToString());
                    for (int row = 1; row <= ROWS_PerPage; row++)
                    {

                        string component = string.Format(@"MonitorGrid.Lab_SPLCAMonitor_{0}[{1}].Caption", i, row);
                        string strData;

                        // Screen rows are 1-based, so row - 1 is compared with TSPLCA_MonitorList
                        // values. The title at the same position comes from m_DataContent, so the
                        // two orders have to agree. A row with no matching value shows ---.
                        switch (row - 1)
                        {
                            case (int)TSPLCA_MonitorList.Mode:
                                strData = mData.nMode.ToString();
                                break;
                            case (int)TSPLCA_MonitorList.Running:
                                strData = BitDisplay(mData.bRunning);
                                break;
                            case (int)TSPLCA_MonitorList.FeedHold:
                                strData = BitDisplay(mData.bFeedhold);
                                break;
                            case (int)TSPLCA_MonitorList.Alarm:
                                strData = BitDisplay(mData.bAlarm);
                                break;
                            case (int)TSPLCA_MonitorList.ReadyBit:
                                strData = BitDisplay(mData.bReady);
                                break;
                            case (int)TSPLCA_MonitorList.InPosition:
                                strData = BitDisplay(mData.bInPosition);
                                break;
                            case (int)TSPLCA_MonitorList.AbsMode:
                                strData = BitDisplay(mData.bAbsMode);
                                break;
                            case (int)TSPLCA_MonitorList.ServoOn:
                                strData = BitDisplay(mData.bServoOn);
                                break;

                            case (int)TSPLCA_MonitorList.TargetPos:
                                // Positions are divided by 1000 and shown with three decimals, so
                                // 12345 reads 12.345. Velocities are shown unscaled.
                                double targetVal = Convert.ToDouble(mData.TargetPosition) / 1000.0f;
                                strData = targetVal.ToString("0.000");
                                break;
                            case (int)TSPLCA_MonitorList.TargetVel:
                                strData = (mData.TargetVelocity).ToString();
                                break;
                            case (int)TSPLCA_MonitorList.CurPos:
                                strData = ((Convert.ToDouble(mData.CurPosition)) / 1000.0f).ToString("0.000");
                                break;
                            case (int)TSPLCA_MonitorList.CurVel:
                                strData = (mData.CurVelocity).ToString();
                                break;
                            default:
                                strData = "---";
                                break;
                        }
                        OCB_SPLCADiag.ComponentProperty[component] = strData;
                    }
                }
            }
        }

        private void ChangeLabelState()
        {
            // Prev is hidden on page 1 and Next on the last page.
            if (m_currentPage == 1)
            {
                OCB_SPLCADiag.ComponentProperty["Lab_AxisPrev.Visible"] = "False";
            }
            else
            {
                OCB_SPLCADiag.ComponentProperty["Lab_AxisPrev.Visible"] = "True";
            }
            if (m_currentPage == m_totalPage)
            {
                OCB_SPLCADiag.ComponentProperty["Lab_AxisNext.Visible"] = "False";
            }
            else
            {
                OCB_SPLCADiag.ComponentProperty["Lab_AxisNext.Visible"] = "True";
            }
        }

        private string BitDisplay(int val)
        {
            // Any nonzero flag shows FF; zero shows 0.
            if (val == 0)
                return "0";
            else
                return "FF";
        }

        private void tmr_100ms_Tick(object sender, EventArgs e)
        {
            // Repaints the current page's columns every 100 ms while the timer runs.
            FillMonitorData();
        }
    }
}
