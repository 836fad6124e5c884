/*
 * Keeps a 1000-word tool-management table in step between the stored registry values and PLC R
 * registers 2100 to 3099. It also evaluates tool life status and shows 96 tools on eight pages of
 * twelve. When tool management is enabled, WriteLtoR seeds the R registers and a shadow buffer
 * from the registry. A 300 ms timer then copies changed R values back to the registry, sets each
 * tool's status word and the alarm register, and redraws the visible page while the screen is
 * shown. SetRValue checks operator edits and writes them straight into the R registers, so they
 * reach the display and registry on a following tick. Each tool uses ten words: number, group,
 * info bits, current life, maximum life, warning margin and status.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    public class Scr_ToolManagement : ScreenBase
    {
        private OCBrowser OCB_ToolManagement;
        /// <summary>
        /// True between On_Show and On_Hide; the timer redraws the table only while it is set.
        /// </summary>
        private bool m_bOnShow;

        /// <summary>
        /// Drives the sync and status pass; it runs only while the tool management parameter is on.
        /// </summary>
        private System.Windows.Forms.Timer tmr_300 = new System.Windows.Forms.Timer();
        /// <summary>
        /// Shadow of R registers 2100 to 3099 as of the last tick, with index i holding register
        /// 2100 + i. Differences against it decide which registry entries get rewritten.
        /// </summary>
        private int[] ToolMgrBuf = new int[1000];

        /// <summary>
        /// 0-based page from 0 to 7. The tool address on a page is 12 * page + row, so the pages
        /// cover tools 1 to 96.
        /// </summary>
        private int m_PageNo;


        public Scr_ToolManagement()
        {
            CreateScreen();
            PreLoad();
        }
        public override void InitComponent()
        {
            if (!isLoaded)
            {
                OCB_ToolManagement = new OCBrowser();
                AddBrowserControlIntoScreen(OCB_ToolManagement);
                OCB_ToolManagement.HStretch = Tools.ReLayout.HStretch;
                OCB_ToolManagement.VStretch = Tools.ReLayout.VStretch;
                OCB_ToolManagement.Location = new Point(0, 0);
                OCB_ToolManagement.Size = new Size(this.Width, this.Height);
                OCB_ToolManagement.BackColor = Color.FromArgb(208, 208, 208);
                OCB_ToolManagement.Visible = false;
                OCB_ToolManagement.OnRequestEdit += new OCBrowser.RequestEditEventHandler(OCB_ToolManagement_OnRequestEdit);
                OCB_ToolManagement.OnHintChanged += new OCBrowser.HintChangedEventHandler(OCB_ToolManagement_OnHintChanged);

                // Refresh stays off until On_Show turns it on.
                OCB_ToolManagement.RefreshEnabled = false;
            
                On_Load(this, null);
            }
        }
        private void CreateScreen()
        {//分別是Menu動作

            tmr_300.Interval = 300;
            tmr_300.Tick += new EventHandler(tmr_300_Tick);
            // Seeding happens before the timer starts, so the first tick finds the buffer equal to
            // the R registers and writes nothing back.
            if (Machine.Param.isToolMgrEnable)
            {
                WriteLtoR();
            }
            tmr_300.Enabled = Machine.Param.isToolMgrEnable;
            ScreenName = "Scr_ToolManagement";

            AddAction("ShowMenuTooManager", new DoActionHandler(ShowMenuTooManager));
            AddAction("P3228Change", new DoActionHandler(P3228Change));

        }

        //将工具状态表格 2100-3099 写到 R 寄存器 2100-3099
        void WriteLtoR()
        {
            // Each registry value goes into both the R register and the shadow buffer, so the
            // buffer starts out matching the PLC.
            for (int i = 0; i < 1000; i++)
            {
                int value = Cnc.RegistryVar[2100 + i];
                Cnc.PLC.RRegister[2100 + i] = value;
                ToolMgrBuf[i] = value;
            }
        }
        void P3228Change(object sender, EventArgs e)
        {
            // Re-reads the enable parameter. Turning it on reseeds the R registers from the
            // registry, and turning it off stops the timer.
            if (Machine.Param.isToolMgrEnable)
            {
                WriteLtoR();
            }
            tmr_300.Enabled = Machine.Param.isToolMgrEnable;
        }
        private void ShowMenuTooManager(object sender, EventArgs e)
        {
            RaiseSwitchScreen(this, false);
        }

        protected override void OnResize(EventArgs e)
        {
            Rectangle CR = GetClientRect();
            // The browser is created only in InitComponent, so a resize that comes first finds it
            // null.
            if( OCB_ToolManagement != null )
            {
                OCB_ToolManagement.Location = new Point(CR.X, CR.Y);
                OCB_ToolManagement.Size = new Size(CR.Width, CR.Height);
            }
            base.OnResize(e);
        }

        public override void SetChildFocus()
        {
            OCB_ToolManagement.Focus();
        }

        public void SiblingPanelLearning(Panel LearnPanel)
        {
            // Takes the other panel's position and size unchanged.
            this.Location = LearnPanel.Location;
            this.Size = LearnPanel.Size;
        }
        public void ParentPanelLearning(Panel LearnPanel)
        {
            // Placed at the scaled origin of the parent, with the learned panel's size.
            this.Location = Tools.ReLayout.Point(0, 0);
            this.Size = LearnPanel.Size;
        }
        public override void ScreenKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                // Page Down and Page Up wrap within 0 to 7; the table shows the new page on the
                // next timer tick.
                case Keys.Next:
                    m_PageNo++;
                    if (m_PageNo > 7)
                    {
                        m_PageNo = 0;
                    }
                    break;
                case Keys.Prior:
                    m_PageNo--;
                    if (m_PageNo < 0)
                    {
                        m_PageNo = 7;
                    }
                    break;
            }
        }
        private void SetRValue(string componentName)
        {
            // Row is the number inside the component's brackets plus one, e.g. inp_Gp[0] is row 1,
            // which on page 2 is tool 12 * 2 + 1 = 25.
            int Row = Convert.ToInt32(componentName.Substring(
                componentName.IndexOf("[") + 1,
                componentName.IndexOf("]") - componentName.IndexOf("[") - 1)) + 1;
            int adr = 12 * m_PageNo + Row;

            // Tool number and group accept only integers from 0 to 96; anything else shows a
            // message and writes nothing.
            if ((componentName.StartsWith("inp_Turr")) || (componentName.StartsWith("inp_Gp")))
            {
                int value = 0;
                try
                {
                    value = Convert.ToInt32(InputLineValue);
                }
                catch
                {
                    //提示无效值
                    ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrNumberOnly"));
                    return;
                }
                if (!(value <= 96 && value >= 0))
                {
                    //提示无效值
                    ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                    return;
                }

                if (componentName.StartsWith("inp_Turr"))
                {
                    Cnc.PLC.RRegister[2100 + adr * 10] = value;//刀号
                }
                else
                {
                    Cnc.PLC.RRegister[2101 + adr * 10] = value;//组
                }

            }
            if (componentName.StartsWith("inp_infoLU"))
            {
                switch (InputLineValue.ToUpper())
                {
                    case "L":
                        // Info word bits are 2 for L/U, 4 for B/N, 8 for T/C and 16 for R/-. The
                        // first letter of each pair sets the bit, the second clears it, and any
                        // other input leaves the word as it is.
                        Cnc.PLC.RRegister[2102 + adr * 10] |= 2;
                        break;
                    case "U":
                        Cnc.PLC.RRegister[2102 + adr * 10] &= ~2;
                        break;
                }
            }
            if (componentName.StartsWith("inp_infoBN"))
            {
                switch (InputLineValue.ToUpper())
                {
                    case "B":
                        Cnc.PLC.RRegister[2102 + adr * 10] |= 4;
                        break;
                    case "N":
                        Cnc.PLC.RRegister[2102 + adr * 10] &= ~4;
                        break;
                }
            }
            if (componentName.StartsWith("inp_infoTC"))
            {
                switch (InputLineValue.ToUpper())
                {
                    case "T":
                        Cnc.PLC.RRegister[2102 + adr * 10] |= 8;
                        break;
                    case "C":
                        Cnc.PLC.RRegister[2102 + adr * 10] &= ~8;
                        break;
                }
            }
            if (componentName.StartsWith("inp_infoR"))
            {
                switch (InputLineValue.ToUpper())
                {
                    case "R":
                        Cnc.PLC.RRegister[2102 + adr * 10] |= 16;
                        break;
                    case "-":
                        Cnc.PLC.RRegister[2102 + adr * 10] &= ~16;
                        break;
                }
            }
            // Life values go through TransperToSec, and the -1 it returns for unparsable text
            // skips the write.
            if (componentName.StartsWith("inp_curLife"))
            {
                int value = 0;
                value = TransperToSec(InputLineValue);
                if (value >= 0)
                {
                    Cnc.PLC.RRegister[2103 + adr * 10] = value;
                }
            }
            if (componentName.StartsWith("inp_maxLife"))
            {
                int value = 0;
                value = TransperToSec(InputLineValue);
                if (value >= 0)
                {
                    Cnc.PLC.RRegister[2104 + adr * 10] = value;
                }
            }
            if (componentName.StartsWith("inp_announce"))
            {
                int value = 0;
                value = TransperToSec(InputLineValue);
                if (value >= 0)
                {
                    Cnc.PLC.RRegister[2105 + adr * 10] = value;
                }

            }
            // Status numbers 0 to 5 are stored as typed, other numbers store 0, and non-numeric
            // input writes nothing.
            if (componentName.StartsWith("inp_status"))
            {
                int value;
                try
                {
                    value = Convert.ToInt32(InputLineValue);
                    if (value >= 0 && value <= 5)
                    {
                        Cnc.PLC.RRegister[2106 + adr * 10] = Convert.ToInt32(InputLineValue);
                    }
                    else
                    {
                        Cnc.PLC.RRegister[2106 + adr * 10] = 0;
                    }
                }
                catch
                {
                    return;
                }
            }


        }
        private int TransperToSec(string str)
        {
            // Triples of one- or two-digit parts separated by '/' or ':' read the first part as
            // seconds, the second as minutes and the third as hours, e.g. 30:15:2 gives 30 + 15 *
            // 60 + 2 * 3600 = 8130. A plain number is taken as it is.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"^[0-9]{1,2}/[0-9]{1,2}/[0-9]{1,2}$");
            System.Text.RegularExpressions.Regex regex1 = new System.Text.RegularExpressions.Regex(@"^[0-9]{1,2}:[0-9]{1,2}:[0-9]{1,2}$");

            // -1 marks input that matches no format or fails to convert; callers skip the write on
            // any negative result.
            int time = -1;
            try
            {
                if (regex.IsMatch(str))
                {
                    string[] tempts = str.Split('/');
                    time = Convert.ToInt32(tempts[0])
                        + Convert.ToInt32(tempts[1]) * 60
                        + Convert.ToInt32(tempts[2]) * 60 * 60;
                }
                else if (regex1.IsMatch(str))
                {
                    string[] tempts = str.Split(':');
                    time = Convert.ToInt32(tempts[0])
                        + Convert.ToInt32(tempts[1]) * 60
                        + Convert.ToInt32(tempts[2]) * 60 * 60;
                }
                else if (Utility.isNumber(str))
                {
                    time = Convert.ToInt32(str);
                }
            }
            catch
            {
            }
            return time;
        }
        private void tmr_300_Tick(object sender, System.EventArgs e)
        {
            // The timer is stopped for the length of the pass and started again at the end, so
            // ticks do not pile up while the table is processed.
            tmr_300.Enabled = false;

            //刀管理
            int alarmflag = 0;
            int[] templtool = new int[1000];

            // Reads all 1000 R registers in one call. Only entries that differ from the shadow
            // buffer are written to the registry, and then the buffer takes the new value.
            templtool = Calleno.OpenCNC.Cnc.PLC.RRegister.Dump(2100, 1000);
            for (int i = 0; i < 1000; i++)
            {
                if (templtool[i] != ToolMgrBuf[i])
                {
                    Cnc.RegistryVar[2100+i] = templtool[i];
                }
                ToolMgrBuf[i] = templtool[i];
            }


            // Life check for tool slots 0 to 96; tools with status 0, 1 or 5 are left untouched.
            for (int k = 0; k <= 96; k++)
            {
                if (ToolMgrBuf[6 + k * 10] != 0 && ToolMgrBuf[6 + k * 10] != 1 && ToolMgrBuf[6 + k * 10] != 5)
                {
                    // Current life at or past the maximum sets status 4 and raises the alarm flag.
                    // Life within the warning margin below the maximum sets 3, and anything lower
                    // sets 2. E.g. with max 100 and margin 10, a life of 95 gives 3, 100 gives 4
                    // and 90 gives 2.
                    if (ToolMgrBuf[3 + k * 10] >= ToolMgrBuf[4 + k * 10])
                    {
                        Cnc.PLC.RRegister[2106 + k * 10] = 4;//over  大于或等于MAX值
                        alarmflag = 1;

                    }
                    else if (ToolMgrBuf[3 + k * 10] < ToolMgrBuf[4 + k * 10]
                    && ToolMgrBuf[3 + k * 10] > (ToolMgrBuf[4 + k * 10] - ToolMgrBuf[5 + k * 10]))
                    {
                        Cnc.PLC.RRegister[2106 + k * 10] = 3;//寿命即将到期,只改状态不报警
                    }
                    else
                    {
                        Cnc.PLC.RRegister[2106 + k * 10] = 2;//正常使用
                    }
                }
            }

            // Written on every pass, so the alarm register drops back to 0 once no tool is over
            // its life.
            Cnc.PLC.RRegister[3100] = alarmflag;//寿命到期需要报警

            // The grid reads the shadow buffer, so statuses set just above appear on the next
            // tick.
            if (m_bOnShow)
            {
                for (int i = 1; i <= 12; i++)
                {
                    // Tool address for grid row i - 1. Its ten words start at buffer index adr *
                    // 10, the same slots SetRValue writes at 2100 + adr * 10.
                    int adr = 12 * m_PageNo + i;
                    #region 刀管理表格显示
                    OCB_ToolManagement.ComponentProperty["lal_No[" + (i - 1) + "].Caption"] = adr.ToString("00");
                    OCB_ToolManagement.ComponentProperty["inp_Turr[" + (i - 1) + "].Value"] = ToolMgrBuf[adr * 10].ToString();
                    OCB_ToolManagement.ComponentProperty["inp_Gp[" + (i - 1) + "].Value"] = ToolMgrBuf[1 + adr * 10].ToString();

                    if ((ToolMgrBuf[2 + adr * 10] & 2) != 0)
                    {
                        OCB_ToolManagement.ComponentProperty["inp_infoLU[" + (i - 1) + "].Value"] = "L";
                    }
                    else
                    {
                        OCB_ToolManagement.ComponentProperty["inp_infoLU[" + (i - 1) + "].Value"] = "U";
                    }
                    if ((ToolMgrBuf[2 + adr * 10] & 4) != 0)
                    {
                        OCB_ToolManagement.ComponentProperty["inp_infoBN[" + (i - 1) + "].Value"] = "B";
                    }
                    else
                    {
                        OCB_ToolManagement.ComponentProperty["inp_infoBN[" + (i - 1) + "].Value"] = "N";
                    }
                    if ((ToolMgrBuf[2 + adr * 10] & 8) != 0)
                    {
                        OCB_ToolManagement.ComponentProperty["inp_infoTC[" + (i - 1) + "].Value"] = "T";
                    }
                    else
                    {
                        OCB_ToolManagement.ComponentProperty["inp_infoTC[" + (i - 1) + "].Value"] = "C";
                    }
                    if ((ToolMgrBuf[2 + adr * 10] & 16) != 0)
                    {
                        OCB_ToolManagement.ComponentProperty["inp_infoR[" + (i - 1) + "].Value"] = "R";
                    }
                    else
                    {
                        OCB_ToolManagement.ComponentProperty["inp_infoR[" + (i - 1) + "].Value"] = "-";
                    }
                    // The T bit switches the three life fields to the Time input format; otherwise
                    // they use Long.
                    string info = "Long";
                    if ((ToolMgrBuf[2 + adr * 10] & 8) != 0)
                        info = "Time";
                    OCB_ToolManagement.ComponentProperty["inp_curLife[" + (i - 1) + "].InputFormat"] = info;
                    OCB_ToolManagement.ComponentProperty["inp_maxLife[" + (i - 1) + "].InputFormat"] = info;
                    OCB_ToolManagement.ComponentProperty["inp_announce[" + (i - 1) + "].InputFormat"] = info;
                    OCB_ToolManagement.ComponentValue["inp_curLife[" + (i - 1) + "]"] = ToolMgrBuf[3 + adr * 10];
                    OCB_ToolManagement.ComponentValue["inp_maxLife[" + (i - 1) + "]"] = ToolMgrBuf[4 + adr * 10];
                    OCB_ToolManagement.ComponentValue["inp_announce[" + (i - 1) + "]"] = ToolMgrBuf[5 + adr * 10];
                    // Status words 1 to 5 map to their own captions; 0 and any other value show
                    // the not-managed caption.
                    switch (ToolMgrBuf[6 + adr * 10])
                    {
                        case 1: OCB_ToolManagement.ComponentValue["inp_status[" + (i - 1) + "]"] = ResMap.Lookup("ToolManagement::Disable");
                            break;
                        case 2: OCB_ToolManagement.ComponentValue["inp_status[" + (i - 1) + "]"] = ResMap.Lookup("ToolManagement::Enable");
                            break;
                        case 3: OCB_ToolManagement.ComponentValue["inp_status[" + (i - 1) + "]"] = ResMap.Lookup("ToolManagement::AlmostOver");
                            break;
                        case 4: OCB_ToolManagement.ComponentValue["inp_status[" + (i - 1) + "]"] = ResMap.Lookup("ToolManagement::Over");
                            break;
                        case 5: OCB_ToolManagement.ComponentValue["inp_status[" + (i - 1) + "]"] = ResMap.Lookup("ToolManagement::Damage");
                            break;
                        default: OCB_ToolManagement.ComponentValue["inp_status[" + (i - 1) + "]"] = ResMap.Lookup("ToolManagement::NoMNG");
                            break;
                    }
                    #endregion
                }
            }
            // Restarted only after the whole pass has finished.
            tmr_300.Enabled = true;
        }

        #region Static screen
        public override void On_Load(object sender, EventArgs e)
        {
            OCB_ToolManagement.LoadPage(Calleno.MMICommon.Paths.Res.RePath("\\Common\\AppData\\ToolManagement.xml"), true);
        }
        public override void On_Show(object sender, ActionEventArgs e)
        {
            // Showing the screen turns on refresh and table redraws, and the table always starts
            // from page 0.
            OCB_ToolManagement.Visible = true;
            OCB_ToolManagement.BringToFront();
            OCB_ToolManagement.Focus();
            OCB_ToolManagement.RefreshEnabled = true;

            m_bOnShow = true;
            m_PageNo = 0;
        }
        public override void On_Hide(object sender, ActionEventArgs e)
        {
            // Clears the hint line that OnHintChanged filled and stops redraws while the screen is
            // hidden.
            RaisePutHint(this, new HintEventArgs(""));
            OCB_ToolManagement.RefreshEnabled = false;
            m_bOnShow = false;
        }
        #endregion
        #region OCB_Setting
        //edit request
        private void OCB_ToolManagement_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            // Fetches the operator's input line into InputLineValue before it is checked.
            RaiseReadInputLine(this, this);
            // An empty input line is marked handled with no write.
            if (InputLineValue.Length == 0)
            {
                e.bHandled = true;
                return;
            }
            // Writes happen only while tool management is enabled; otherwise the event is left
            // unhandled.
            if (Machine.Param.isToolMgrEnable)
            {
                e.bHandled = true;
                SetRValue(e.ComponentName);
            }
        }
        private void OCB_ToolManagement_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            // Passes the browser's current hint line up through RaisePutHint.
            RaisePutHint(this, new HintEventArgs(OCB_ToolManagement.HintLine));
        }
        #endregion
    }
}
