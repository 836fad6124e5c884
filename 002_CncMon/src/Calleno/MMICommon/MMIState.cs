/*
 * Drives the CNC monitor screen's background behaviour from three timer ticks and a key handler,
 * and turns key presses, PLC bits and machine state into menu-change requests. Those requests go
 * out through the DoFenuAction and DoChangeFenu events. The 50 ms tick watches seven PLC C-bit
 * bytes for newly set bits and can defer the screen switch while HoldChange is true. The 300 ms
 * tick refreshes the work-offset, program and alarm labels and reacts to S34 turning on. The 1 s
 * tick updates the clock and sets or clears bit 0x100 of R43 from a temperature reading. The
 * use-time methods build and show licence countdown messages.
 */
using System;
using HintEventArgs = Calleno.MMICommon.ScreenBase.HintEventArgs;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using System.Windows.Forms;
using CncMon;
using System.IO;


namespace Calleno.MMICommon
{
    public class MMIState
    {
        /// <summary>
        /// Copy of the previous C-bit dump (bytes 90..96), compared on each 50 ms tick. It starts
        /// all zero, so any bit already set at the first tick counts as newly set.
        /// </summary>
        byte[] LastCBits = new byte[7];

        /// <summary>
        /// Toggled on each 300 ms tick while an alarm bit is on, so the alarm label alternates red
        /// and white over two ticks.
        /// </summary>
        bool blnAlarmFlashFlag = false;

        /// <summary>
        /// 檢查溫度使用, 保留上次進來時的溫度
        /// </summary>
		int PreTemperature = 0;

        /// <summary>
        /// 檢查溫度使用, 讀取溫度次數
        /// </summary>
		int TemperatureTooHightCount = 0;
        

        public MMIState()
        {
            for (int i = 0; i < 7; i++)
            {
                LastCBits[i] = 0;
            }
        }

        /// <summary>
        /// 畫面切換處理
        /// </summary>
        /// <param name="e"></param>
        public void GroupFunctionKeyAction(KeyEventArgs e, bool isPopupAlarmVisible)
        {
            // Each case matches a key code OR-ed with F17. When a popup alarm is open, a ".." menu
            // change is sent before the target menu is requested.
            switch (e.KeyCode)
            {
                case (Keys.NumPad9 | Keys.F17):
                    Cnc.ResetCNC();
                    break;
                case (Keys.Multiply | Keys.F17):
                    if (isPopupAlarmVisible)
                        DoChangeFenu(this, new HintEventArgs(".."));
                    DoChangeFenu(this, new HintEventArgs("Machine"));
                    DoFenuAction(this, new ActionEventArgs("ShowMenuMachine"));
                    break;
                case (Keys.Add | Keys.F17):
                    if (isPopupAlarmVisible)
                        DoChangeFenu(this, new HintEventArgs(".."));
                    // The program key opens a different menu on the 3A keyboard layout.
                    if (Machine.is3AKeyborad == true)
                        DoFenuAction(this, new ActionEventArgs("ShowProgramOrFile"));
                    else
                        DoFenuAction(this, new ActionEventArgs("ShowMenuProgram"));
                    break;
                case (Keys.Subtract | Keys.F17):
                    if (isPopupAlarmVisible)
                        DoChangeFenu(this, new HintEventArgs(".."));
                    DoFenuAction(this, new ActionEventArgs("ShowMenuRun"));
                    CustomApi.ChangeFenuDependOnType("Run", 0);
                    break;
                case (Keys.Divide | Keys.F17):
                    if (isPopupAlarmVisible)
                        DoChangeFenu(this, new HintEventArgs(".."));
                    DoChangeFenu(this, new HintEventArgs("Alarm"));
                    DoFenuAction(this, new ActionEventArgs("ShowMenuAlarm"));
                    break;
                case (Keys.F2 | Keys.F17):
                    if (isPopupAlarmVisible)
                        DoChangeFenu(this, new HintEventArgs(".."));
                    DoChangeFenu(this, new HintEventArgs("Diagnostic"));
                    DoFenuAction(this, new ActionEventArgs("ShowMenuDiagnostic"));

                    break;
                case (Keys.F3 | Keys.F17):
                    if (isPopupAlarmVisible)
                        DoChangeFenu(this, new HintEventArgs(".."));
                    DoChangeFenu(this, new HintEventArgs("Parameter"));
                    DoFenuAction(this, new ActionEventArgs("ShowMenuParameter"));
                    break;
                case (Keys.B | Keys.F17):
                    if (isPopupAlarmVisible)
                        DoChangeFenu(this, new HintEventArgs(".."));
                    DoFenuAction(this, new ActionEventArgs("ShowMenuOffset"));
                    break;
                // These combinations are accepted but do nothing.
                case (Keys.Separator | Keys.F17):
                case (Keys.Decimal | Keys.F17):
                case (Keys.F1 | Keys.F17):
                case (Keys.F4 | Keys.F17):
                    break;
            }
        }

        /// <summary>
        /// Status values of 1000 or more carry an offset of 1000 that is stripped here, so 1004 is
        /// reported as 4. UseTimeCountDownString reads the raw value to detect the 1000+ range.
        /// </summary>
        public int GetUseTimeStatus()
        {
            int status2 = Cnc.UseTime.Status;
            if (status2 >= 1000)
                status2 -= 1000;
            return status2;
        }

        public int GetOptionStatus()
        {
            int status2 = Cnc.OptionProtect.Status;
            if (status2 >= 1000)
                status2 -= 1000;
            return status2;
        }

        /// <summary>
        /// Status 4 on either counter, or 10 on the use-time counter, is what UseTimeProcess reacts
        /// to.
        /// </summary>
        public bool NeedShowUseTimeHint()
        {
            if (GetUseTimeStatus() == 4 || GetUseTimeStatus() == 10 || GetOptionStatus() == 4)
                return true;
            return false;
        }

        /// <summary>
        /// Counts the messages shown while more than 24 hours remain. It is never reset, so this
        /// limit holds for the life of the instance.
        /// </summary>
        int CountDownTimes = 0;

        public string UseTimeCountDownString()
        {
            int days;
            // TimeRemain is treated as hours, and whole days are shown when it is above 24.
            int time = Cnc.UseTime.TimeRemain;
            string modelName;
            string s = "";

            // The raw status chooses the model line: 1000 or more gives the hardware-mismatch
            // text, 10 gives the invalid-upgrade text, and any other value gives the kernel
            // version.
            if (Cnc.UseTime.Status >= 1000)
            {
                modelName = ResMap.Lookup("MMI::Password::HarewareNotMatch");
            }
            else
            {
                if (Cnc.UseTime.Status == 10)
                    modelName = ResMap.Lookup("MMI::Password::InvalidUpgrade");
                else
                    modelName = "V" + Ver.Kernel();
            }

            if (time > 24)
            {
                // Integer division rounds down, so 50 hours shows as 2 days. Exactly 24 hours
                // falls to the hour branch.
                days = time / 24;
                s = ResMap.Lookup("MMI::Password::Daywarning") + days.ToString() + ResMap.Lookup("MMI::Password::Day") + "\n" + modelName + ResMap.Lookup("MMI::Password::CheckNo") + Cnc.UseTime.PassSeed;
            }

            else
                s = ResMap.Lookup("MMI::Password::24hrwarning") + time.ToString() + ResMap.Lookup("MMI::Password::Hour") + "\n" + modelName + ResMap.Lookup("MMI::Password::CheckNo") + Cnc.UseTime.PassSeed;

            return s;
        }

        public string OptionCountDownString()
        {
            int days;
            int time = Cnc.OptionProtect.TimeRemain;
            string modelName;
            string s = "";

            // Builds the serial/model prefix that is placed before the check number.
            modelName = ResMap.Lookup("MMI::SysInfo::CNCSerial") + Cnc.OptionProtect.SerialNo + " " + ResMap.Lookup("MMI::SysInfo::CNCModel") + Machine.CncModel + " ";

            if (time > 24)
            {
                days = time / 24;
                s = ResMap.Lookup("MMI::SysInfo::OptionLeftTime") + days.ToString() + ResMap.Lookup("MMI::Password::Day") + "\n" + modelName + ResMap.Lookup("MMI::Password::CheckNo") + Cnc.OptionProtect.PassSeed;
            }

            else
                s = ResMap.Lookup("MMI::SysInfo::OptionLeftTime") + time.ToString() + ResMap.Lookup("MMI::Password::Hour") + "\n" + modelName + ResMap.Lookup("MMI::Password::CheckNo") + Cnc.OptionProtect.PassSeed;

            return s;
        }

        public void UseTimeProcess()
        {
            string s = "";
            if (NeedShowUseTimeHint())
            {
                // Both remaining times are read whichever status triggered, so either one above 24
                // hours selects the limited branch.
                int time = Cnc.UseTime.TimeRemain;
                int option_time = Cnc.OptionProtect.TimeRemain;

                if (GetUseTimeStatus() == 4 || GetUseTimeStatus() == 10)
                {
                    s += UseTimeCountDownString() + "\n";
                }

                if (GetOptionStatus() == 4)
                {
                    s += OptionCountDownString();
                }

                // With more than 24 hours left on either counter, the message is shown at most
                // five times (CountDownTimes 0 through 4 pass). At 24 hours or less it is shown on
                // every call.
                if (time > 24 || option_time > 24)
                {
                    if (CountDownTimes <= 4)
                    {
                        CountDownTimes++;
                        ShowMessageBox.Show(s, ResMap.Lookup("MMI::Password::Title"));
                    }
                }
                else
                    ShowMessageBox.Show(s, ResMap.Lookup("MMI::Password::Title"));
            }
        }


        #region 畫面事件
        /// <summary>
        /// 1秒畫面事件
        /// </summary>
        public void backgndtmr_1000ms_Tick(Calleno.OpenCNC.Forms.OCBrowser OCB_Backgnd)
        {
            DateTime dt = DateTime.Now;
            // Date parts are not zero-padded, but time parts are padded to two digits.
            OCB_Backgnd.ComponentProperty["Lab_Date.Caption"] = dt.Year.ToString() + "/" + dt.Month.ToString() + "/" + dt.Day.ToString();
            OCB_Backgnd.ComponentProperty["Lab_Time.Caption"] = dt.Hour.ToString("00") + ":" + dt.Minute.ToString("00") + ":" + dt.Second.ToString("00");

            // Reads one value from debug variable 39 as the temperature. A null dump skips the
            // temperature check for this tick.
            int[] bData = Cnc.DebugVar.Dump(39, 1);
            if (bData == null) return;
            int Temperature = bData[0];
            int rVar = Cnc.PLC.RRegister[43];
            // Counts consecutive readings at or above 80. One lower reading resets the count.
            if (Temperature >= 80)
            {
                TemperatureTooHightCount++;
            }
            else
            {
                TemperatureTooHightCount = 0;
            }

            // Sets bit 0x100 of R43 once the temperature has stayed at 80 or more for over 360
            // consecutive calls, which is about six minutes at one call per second. The bit test
            // stops the register being rewritten while the bit is already set.
            if (Temperature >= 80 && TemperatureTooHightCount > 360 && (rVar & 0x100) == 0x000)
            {
                rVar |= 0x100;
                Cnc.PLC.RRegister[43] = rVar;
            }

            // Clears the bit only when the reading drops from 75 or more on the previous call to
            // below 75 on this one. A reading that was already below 75 leaves the bit as it is.
            if (PreTemperature >= 75 && Temperature < 75 && (rVar & 0x100) == 0x100)
            {
                rVar &= ~0x100;
                Cnc.PLC.RRegister[43] = rVar;
            }
            PreTemperature = Temperature;



        }

        /// <summary>
        /// Per-byte pending flag. It keeps a detected change alive while HoldChange is true, so the
        /// screen switch happens on the first later tick where HoldChange is false.
        /// </summary>
        bool[] m_ScreenChangeState = new bool[7];
        public void backgndtmr_50ms_Tick(bool HoldChange)
        {
            byte[] CBits;
            try
            {
                CBits = Cnc.PLC.CBit.Dump(90, 7);

                for (int i = 0; i < 7; i++)
                {
                    // XOR with the previous byte, masked by the current byte, keeps only bits that
                    // went from 0 to 1. For example, 0x01 followed by 0x03 gives 0x02, so the
                    // switch is triggered, while 0x03 followed by 0x01 gives 0.
                    if (((CBits[i] ^ LastCBits[i]) & CBits[i]) > 0 || m_ScreenChangeState[i])
                    {
                        if (HoldChange)
                        {
                            m_ScreenChangeState[i] = true;
                        }
                        else
                        {
                            m_ScreenChangeState[i] = false;
                            // Index 5 matches no case, so a change in that byte only clears its
                            // pending flag.
                            switch (i)
                            {
                                case 0: DoFenuAction(this, new ActionEventArgs("ShowMenuProgram")); break;
                                case 1:
                                    DoFenuAction(this, new ActionEventArgs("CUSTOMXML_MainF3.Xml"));
                                    DoChangeFenu(this, new HintEventArgs("MainF3"));
                                    break;
                                case 2: DoFenuAction(this, new ActionEventArgs("ShowMenuRun")); break;
                                case 3:
                                    DoFenuAction(this, new ActionEventArgs("ShowMenuMachine"));
                                    DoChangeFenu(this, new HintEventArgs("Machine"));
                                    break;
                                case 4:
                                    DoFenuAction(this, new ActionEventArgs("ShowMenuToolSet"));
                                    DoChangeFenu(this, new HintEventArgs("MenuToolSet"));
                                    break;
                                case 6:
                                    DoFenuAction(this, new ActionEventArgs("ShowMenuProgram"));
                                    DoFenuAction(this, new ActionEventArgs("ShowProgramFileMang"));
                                    CustomApi.ChangeFenuDependOnType("ProgramFileMang", 0);
                                    break;
                            }
                        }
                    }
                }

                // The new dump becomes the baseline for the next tick's edge test. If the dump
                // throws, the baseline is left unchanged and the error is shown.
                LastCBits = CBits;
            }
            catch (Exception ex)
            {
                ShowMessageBox.Show("Error: MMIState => backgndtmr_50ms_Tick " + ex.Message);
            }

        }

        /// <summary>
        /// Last S34 value, used to detect its 0-to-nonzero transition on the 300 ms tick.
        /// </summary>
        byte s_NowS34;


        public event DoFenuActionHandler DoFenuAction;

        public delegate void DoFenuActionHandler(object sender, ActionEventArgs e);

        public event DoChangeFenuEventHandler DoChangeFenu;

        public delegate void DoChangeFenuEventHandler(object sender, HintEventArgs e);

        /// <summary>
        /// 300毫秒畫面事件
        /// </summary>
        public void backgndtmr_300ms_Tick(Calleno.OpenCNC.Forms.OCBrowser OCB_Backgnd)
        {
            /* 機床狀態顯示  */
            int WPNo;
            try
            {
                // If reading the work-offset index fails, it falls back to 1, which is shown as
                // G54.
                WPNo = Cnc.State[25];
            }
            catch
            {
                WPNo = 1;
            }

            // 0..6 maps to G53..G59 by adding 53. 7..15 maps to G59.1..G59.9 by subtracting 6, so
            // 9 shows as G59.3. Anything higher is shown as G54P followed by the raw number, such
            // as G54P16.
            if (WPNo <= 6)
            {
                WPNo += 53;
                OCB_Backgnd.ComponentProperty["Lab_WorkPiece.Caption"] = "G" + WPNo.ToString();
            }
            else if (WPNo > 6 && WPNo < 16)
            {
                WPNo -= 6;
                OCB_Backgnd.ComponentProperty["Lab_WorkPiece.Caption"] = "G59." + WPNo.ToString();
            }
            else
            {
                OCB_Backgnd.ComponentProperty["Lab_WorkPiece.Caption"] = "G54P" + WPNo.ToString();
            }

            /*Machining Path */
            try
            {
                if (Machine.isEnableAxesGroup)
                {
                    // With axis groups enabled, R21 equal to 2 selects path $2, so system
                    // variables 1620 and 1622 are read for group 2. Otherwise group 1 is used.
                    if (Cnc.PLC.RRegister[21] == 2)
                        OCB_Backgnd.ComponentProperty["Lab_ProgTitle.Caption"] = Cnc.State.CurrentProgram.ToUpper() + ",$2 N" + Cnc.SystemVar[2, 1620].ToString() + " L" + Cnc.SystemVar[2, 1622].ToString();
                    else
                        OCB_Backgnd.ComponentProperty["Lab_ProgTitle.Caption"] = Cnc.State.CurrentProgram.ToUpper() + ",$1 N" + Cnc.SystemVar[1, 1620].ToString() + " L" + Cnc.SystemVar[1, 1622].ToString();
                }
                else if (Cnc.State.CurrentProgram == "NETDNC")
                {
                    OCB_Backgnd.ComponentProperty["Lab_ProgTitle.Caption"] = "DNC : " + Path.GetFileName(DNCVar.DNC_FileName) + " N" + Cnc.State[11].ToString() + " L" + Cnc.State[10].ToString();
                }

                else
                    OCB_Backgnd.ComponentProperty["Lab_ProgTitle.Caption"] = Cnc.State.CurrentProgram.ToUpper() + " N" + Cnc.State[11].ToString() + " L" + Cnc.State[10].ToString();
            }
            catch
            {
                // Any failure while building the title blanks it instead of leaving stale text.
                OCB_Backgnd.ComponentProperty["Lab_ProgTitle.Caption"] = "";
            }

            /* 警報閃爍功能 */
            if (Cnc.PLC.SBit[41] != 0 || Cnc.PLC.SBit[31] != 0)
            {
                if (blnAlarmFlashFlag == true)
                    OCB_Backgnd.ComponentProperty["Lab_Alarm.BackColor"] = "255,0,0";
                else
                    OCB_Backgnd.ComponentProperty["Lab_Alarm.BackColor"] = "255,255,255";
                blnAlarmFlashFlag = !blnAlarmFlashFlag;
            }
            else
            {
                OCB_Backgnd.ComponentProperty["Lab_Alarm.BackColor"] = "255,255,255";
            }


            {
                // Records a work entry and shows the part-count message once for each transition
                // of S34 from 0 to nonzero. A value that stays on does not repeat it.
                byte tmp = s_NowS34;
                s_NowS34 = Cnc.PLC.SBit[34];
                if (tmp == 0 && s_NowS34 != 0)
                {
                    DoFenuAction(this, new ActionEventArgs("DoAddWorkRecord"));
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Run::PartCountReach"), ResMap.Lookup("MMI::Run::Title"));
                }
            }
        }
        #endregion
    }
}
