/*
 * Shows a screen where the operator types a four-part use-time password and sees the current
 * expiry, and watches the controller's use-time status in the background. A one-second timer calls
 * DeadLine_Check. On a lockout status it clears the main program, sets m_bOutOfUseTime and
 * switches this screen in with a lock through ShowUseTimeDialog. The action names registered in
 * the constructor drive input: DoUseTimeInput submits the joined boxes through InputProcess, and
 * on acceptance PasswordRightProcess swaps the entry panel for the result panel and clears the
 * flag. While the flag is set, the OK and exit actions keep the password soft-key bar up instead
 * of returning to the previous screen.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using MI.OpenInstaller.Utility;
using Microsoft.WindowsCE.Forms;

namespace Calleno.MMICommon
{
    public class Frm_PassAP : ScreenBase
    {
        private Panel Pan_Pass;
        private TextBox txt_Pass4;
        private TextBox txt_Pass3;
        private TextBox txt_Pass2;
        private TextBox txt_Pass1;
        /// <summary>
        /// Navigation ring for the password boxes: slots 1 to 4 are txt_Pass1 to txt_Pass4, slot 0
        /// repeats txt_Pass4 and slot 5 repeats txt_Pass1, so index - 1 and index + 1 stay inside
        /// the array for every box and movement wraps around at both ends.
        /// </summary>
        private TextBox[] txt_Collection;
        private Label lab_TitleCncSer;
        private Label lab_ValCncSer;
        private Label lab_TitleCncSerCheck;
        private Label lab_ValCncSerCheck;
        private Label lab_TitlePassword;
        private Label lab_SerialValue;
        private Label lab_TitleSerial;
        private Label lab_PassStatus;
        private Label lab_TitleSuccess;
        private Label lab_StartTitle;
        private Label lab_StartValue;
        private Label lab_EndTitle;
        private Label lab_EndValue;
        private Panel Pan_Result;
        /// <summary>
        /// Created enabled inside InitializeComponent with a 1000 ms interval, so status checks
        /// start as soon as the form is built.
        /// </summary>
        private Timer tmr_Time;

        /// <summary>
        /// Set by ShowUseTimeDialog when a lockout status is found and cleared only by
        /// PasswordRightProcess; while true the timer stops re-checking and PassBoxHide refuses to
        /// leave the screen.
        /// </summary>
        private bool m_bOutOfUseTime;

        public Frm_PassAP()
        {

            InitializeComponent();
            // Maps action names to the handlers that ProcessAction looks up; the OK action and
            // both exit actions share PassBoxHide, so they all behave alike.
            AddAction("DoSetUseTime", new DoActionHandler(DoSetUseTime));
            AddAction("DoUseTimeInput", new DoActionHandler(InputProcess));
            
            AddAction("DoInputOk", new DoActionHandler(PassBoxHide));
            AddAction("ExitInputOk", new DoActionHandler(PassBoxHide));
            AddAction("ExitUseTimeSet", new DoActionHandler(PassBoxHide));

        }


        public override void SetChildFocus()
        {
            txt_Pass1.Focus();
        }
        public override void ProcessAction(object sender, ActionEventArgs e)
        {
            try
            {
                // An action name with no registered handler throws from the dictionary lookup;
                // that, or any exception from the handler, is caught and answered by showing the
                // password soft-key bar again.
                ActionsDictionary[e.Action].Invoke(sender, e);
            }
            catch
            { RaiseChangeFenu(this, new HintEventArgs("UseTimePassword")); }
        }

        /// <summary>
        /// Builds two panels of equal size at the origin: Pan_Pass holds the status, serial and
        /// four password boxes, and Pan_Result holds the start and end labels. They overlap, and
        /// the visible one is chosen by bringing it to the front. The first three boxes take up to
        /// six characters and the last up to three; each box's KeyDown, and TextChanged for the
        /// first three, passes its ring index to ProcessKeys and ProcessTextChanged.
        /// </summary>
        private void InitializeComponent()
        {
            this.LockScreenPriority = ScreenBase.ScreenPriority.UserTime;
            
            this.Pan_Pass = new Panel();
            this.txt_Pass4 = new TextBox();
            this.txt_Pass3 = new TextBox();
            this.txt_Pass2 = new TextBox();
            this.txt_Pass1 = new TextBox();
            this.lab_TitleCncSer = new Label();
            this.lab_ValCncSer = new Label();
            this.lab_TitleCncSerCheck = new Label();
            this.lab_ValCncSerCheck = new Label();
            this.lab_TitlePassword = new Label();
            this.lab_SerialValue = new Label();
            this.lab_TitleSerial = new Label();
            this.lab_PassStatus = new Label();
            this.Pan_Result = new Panel();
            this.lab_TitleSuccess = new Label();
            this.lab_StartTitle = new Label();
            this.lab_StartValue = new Label();
            this.lab_EndTitle = new Label();
            this.lab_EndValue = new Label();
            //
            // Pan_Pass
            //
            this.Pan_Pass.Controls.Add(this.lab_PassStatus);
            this.Pan_Pass.Controls.Add(this.lab_TitleCncSer);
            this.Pan_Pass.Controls.Add(this.lab_ValCncSer);
            this.Pan_Pass.Controls.Add(this.lab_TitleCncSerCheck);
            this.Pan_Pass.Controls.Add(this.lab_ValCncSerCheck);
            this.Pan_Pass.Controls.Add(this.lab_TitleSerial);
            this.Pan_Pass.Controls.Add(this.lab_SerialValue);
            this.Pan_Pass.Controls.Add(this.lab_TitlePassword);
            this.Pan_Pass.Controls.Add(this.txt_Pass4);
            this.Pan_Pass.Controls.Add(this.txt_Pass3);
            this.Pan_Pass.Controls.Add(this.txt_Pass2);
            this.Pan_Pass.Controls.Add(this.txt_Pass1);
            this.Pan_Pass.Location = MMICommon.Tools.ReLayout.Point(0, 0);
            this.Pan_Pass.Size = MMICommon.Tools.ReLayout.Size(340, 136);

            this.txt_Pass4.Font = new Font(MMIConfig.DefAppFontType, 12 * MMIConfig.FontStretch, FontStyle.Regular);
            this.txt_Pass4.Location = MMICommon.Tools.ReLayout.Point(292, 101);
            this.txt_Pass4.MaxLength = 3;
            this.txt_Pass4.Size = MMICommon.Tools.ReLayout.Size(24, 26);
            this.txt_Pass4.Text = "";
            
            this.txt_Pass4.KeyDown += new KeyEventHandler(this.txt_Pass4_KeyDown);

            //
            // txt_Pass3
            //
            this.txt_Pass3.Font = new Font(MMIConfig.DefAppFontType, 12 * MMIConfig.FontStretch, FontStyle.Regular);
            this.txt_Pass3.Location = MMICommon.Tools.ReLayout.Point(224, 101);
            this.txt_Pass3.MaxLength = 6;
            this.txt_Pass3.Size = MMICommon.Tools.ReLayout.Size(64, 26);
            this.txt_Pass3.Text = "";
            this.txt_Pass3.KeyDown += new KeyEventHandler(this.txt_Pass3_KeyDown);
            this.txt_Pass3.TextChanged += new EventHandler(this.txt_Pass3_TextChanged);
            //
            // txt_Pass2
            //
            this.txt_Pass2.Font = new Font(MMIConfig.DefAppFontType, 12 * MMIConfig.FontStretch, FontStyle.Regular);
            this.txt_Pass2.Location = MMICommon.Tools.ReLayout.Point(156, 101);
            this.txt_Pass2.MaxLength = 6;
            this.txt_Pass2.Size = MMICommon.Tools.ReLayout.Size(64, 26);
            this.txt_Pass2.Text = "";
            this.txt_Pass2.KeyDown += new KeyEventHandler(this.txt_Pass2_KeyDown);
            this.txt_Pass2.TextChanged += new EventHandler(this.txt_Pass2_TextChanged);

            //
            // txt_Pass1
            //
            this.txt_Pass1.Font = new Font(MMIConfig.DefAppFontType, 12 * MMIConfig.FontStretch, FontStyle.Regular);
            this.txt_Pass1.Location = MMICommon.Tools.ReLayout.Point(88, 101);
            this.txt_Pass1.MaxLength = 6;
            this.txt_Pass1.Size = MMICommon.Tools.ReLayout.Size(64, 26);
            this.txt_Pass1.Text = "";
            this.txt_Pass1.KeyDown += new KeyEventHandler(this.txt_Pass1_KeyDown);
            this.txt_Pass1.TextChanged += new EventHandler(this.txt_Pass1_TextChanged);

            //
            // lab_TitlePassword
            //
            this.lab_TitlePassword.Font = new Font(MMIConfig.DefAppFontType, 9.75f * MMIConfig.FontStretch, FontStyle.Regular);
            this.lab_TitlePassword.Location = MMICommon.Tools.ReLayout.Point(8, 101);
            this.lab_TitlePassword.Size = MMICommon.Tools.ReLayout.Size(80, 24);
            this.lab_TitlePassword.Text = "Password";
            //
            // lab_SerialValue
            //
            this.lab_SerialValue.Font = new Font(MMIConfig.DefAppFontType, 12 * MMIConfig.FontStretch, FontStyle.Regular);
            this.lab_SerialValue.Location = MMICommon.Tools.ReLayout.Point(88, 69);
            this.lab_SerialValue.Size = MMICommon.Tools.ReLayout.Size(300, 24);
            this.lab_SerialValue.Text = "1234";
            //
            // lab_TitleSerial
            //
            this.lab_TitleSerial.Font = new Font(MMIConfig.DefAppFontType, 9.75f * MMIConfig.FontStretch, FontStyle.Regular);
            this.lab_TitleSerial.Location = MMICommon.Tools.ReLayout.Point(8, 69);
            this.lab_TitleSerial.Size = MMICommon.Tools.ReLayout.Size(80, 24);
            this.lab_TitleSerial.Text = "Serial:";
            //
            // lab_PassStatus
            //
            this.lab_PassStatus.Font = new Font(MMIConfig.DefAppFontType, 9.75f * MMIConfig.FontStretch, FontStyle.Regular);
            this.lab_PassStatus.Location = MMICommon.Tools.ReLayout.Point(8, 7);
            this.lab_PassStatus.Size = MMICommon.Tools.ReLayout.Size(312, 24);
            this.lab_PassStatus.Text = "label1";

            //
            // lab_TitleCncSer
            //
            this.lab_TitleCncSer.Font = new Font(MMIConfig.DefAppFontType, 9.75f * MMIConfig.FontStretch, FontStyle.Regular);
            this.lab_TitleCncSer.Location = MMICommon.Tools.ReLayout.Point(8, 37);
            this.lab_TitleCncSer.Size = MMICommon.Tools.ReLayout.Size(80, 24);
            this.lab_TitleCncSer.Text = "CNC Ser";
            //
            // lab_ValCncSer
            //
            this.lab_ValCncSer.Font = new Font(MMIConfig.DefAppFontType, 9.75f * MMIConfig.FontStretch, FontStyle.Regular);
            this.lab_ValCncSer.Location = MMICommon.Tools.ReLayout.Point(88, 37);
            this.lab_ValCncSer.Size = MMICommon.Tools.ReLayout.Size(124, 24);
            this.lab_ValCncSer.Text = "CNC Ser";
            //
            // lab_TitleCncSerCheck
            //
            this.lab_TitleCncSerCheck.Font = new Font(MMIConfig.DefAppFontType, 9.75f * MMIConfig.FontStretch, FontStyle.Regular);
            this.lab_TitleCncSerCheck.Location = MMICommon.Tools.ReLayout.Point(220, 37);
            this.lab_TitleCncSerCheck.Size = MMICommon.Tools.ReLayout.Size(80, 24);
            this.lab_TitleCncSerCheck.Text = "C";
            //
            // lab_ValCncSerCheck
            //
            this.lab_ValCncSerCheck.Font = new Font(MMIConfig.DefAppFontType, 9.75f * MMIConfig.FontStretch, FontStyle.Regular);
            this.lab_ValCncSerCheck.Location = MMICommon.Tools.ReLayout.Point(300, 37);
            this.lab_ValCncSerCheck.Size = MMICommon.Tools.ReLayout.Size(24, 24);
            this.lab_ValCncSerCheck.Text = "CNC Ser";
            //
            // Pan_Result
            //
            this.Pan_Result.Controls.Add(this.lab_EndValue);
            this.Pan_Result.Controls.Add(this.lab_EndTitle);
            this.Pan_Result.Controls.Add(this.lab_StartValue);
            this.Pan_Result.Controls.Add(this.lab_StartTitle);
            this.Pan_Result.Controls.Add(this.lab_TitleSuccess);
            this.Pan_Result.Location = MMICommon.Tools.ReLayout.Point(0, 0);
            this.Pan_Result.Size = MMICommon.Tools.ReLayout.Size(340, 136);
            //
            // lab_TitleSuccess
            //
            this.lab_TitleSuccess.Font = new Font(MMIConfig.DefAppFontType, 9.75f * MMIConfig.FontStretch, FontStyle.Regular);
            this.lab_TitleSuccess.Location = MMICommon.Tools.ReLayout.Point(8, 7);
            this.lab_TitleSuccess.Size = MMICommon.Tools.ReLayout.Size(320, 24);
            this.lab_TitleSuccess.Text = "label1";
            //
            // lab_StartTitle
            //
            this.lab_StartTitle.Font = new Font(MMIConfig.DefAppFontType, 9.75f * MMIConfig.FontStretch, FontStyle.Regular);
            this.lab_StartTitle.Location = MMICommon.Tools.ReLayout.Point(8, 39);
            this.lab_StartTitle.Size = MMICommon.Tools.ReLayout.Size(150, 24);
            this.lab_StartTitle.Text = "Start";
            //
            // lab_StartValue
            //
            this.lab_StartValue.Font = new Font(MMIConfig.DefAppFontType, 12 * MMIConfig.FontStretch, FontStyle.Regular);
            this.lab_StartValue.Location = MMICommon.Tools.ReLayout.Point(158, 39);
            this.lab_StartValue.Size = MMICommon.Tools.ReLayout.Size(170, 24);
            this.lab_StartValue.Text = "label3";
            //
            // lab_EndTitle
            //
            this.lab_EndTitle.Font = new Font(MMIConfig.DefAppFontType, 9.75f * MMIConfig.FontStretch, FontStyle.Regular);
            this.lab_EndTitle.Location = MMICommon.Tools.ReLayout.Point(8, 71);
            this.lab_EndTitle.Size = MMICommon.Tools.ReLayout.Size(150, 24);
            this.lab_EndTitle.Text = "End";
            //
            // lab_EndValue
            //
            this.lab_EndValue.Font = new Font(MMIConfig.DefAppFontType, 12 * MMIConfig.FontStretch, FontStyle.Regular);
            this.lab_EndValue.Location = MMICommon.Tools.ReLayout.Point(158, 71);
            this.lab_EndValue.Size = MMICommon.Tools.ReLayout.Size(170, 24);
            this.lab_EndValue.Text = "label5";
            //
            // txt_Collection
            //
            txt_Collection = new TextBox[] { txt_Pass4, txt_Pass1, txt_Pass2, txt_Pass3, txt_Pass4, txt_Pass1 };

            //
            // Frm_PassAP
            //
                        
            this.ClientSize = MMICommon.Tools.ReLayout.Size(332, 133);
            this.Controls.Add(this.Pan_Pass);
            this.Controls.Add(this.Pan_Result);
            this.Text = "Form1";
            //
            // timer time
            //
            this.tmr_Time = new Timer();
            this.tmr_Time.Enabled = true;
            this.tmr_Time.Interval = 1000;
            this.tmr_Time.Tick += new EventHandler(this.tmr_Time_Tick);
        }
        /// <summary>
        /// Derives the single check character shown next to the CNC serial from the serial and the
        /// password seed; an empty input gives an empty string, and so does any exception inside.
        /// </summary>
        private string CalculateCncCheckNo(string SerialNo, string RandomNo)
        {
            try
            {
                if (SerialNo.Length == 0 || RandomNo.Length == 0)
                {
                    return "";
                }

                //
                //	計算CNC check NO	
                //
                string sTmp = "";


                // Picks a key from the seed: a 4-character seed is used whole, a 10-character seed
                // gives characters 5 to 8, and any other seed longer than 4 gives its first four.
                // A seed of 1 to 3 characters leaves the key empty, so the modulo below throws and
                // the catch returns "".
                switch (RandomNo.Length)
                {
                    //	取RanDomNO    
                    case 4:
                        sTmp = RandomNo;
                        break;
                    case 10:
                        sTmp = RandomNo.Substring(5, 4);
                        break;
                    default:
                        if (RandomNo.Length > 4)
                            sTmp = RandomNo.Substring(0, 4);
                        break;                     
                }

                // Each serial character, as returned by Utility.IntParse, is multiplied by a key
                // character, cycling with i % key length, so with a 4-character key the fifth
                // serial character pairs with the first key character. The last decimal digit of
                // the total then becomes its ASCII digit: a total of 73 gives 3 + 48 = 51, the
                // character '3'.
                int iTotalValue = 0;

                //	計算CNC check NO
                for (int i = 0; i < SerialNo.Length; i++)
                    iTotalValue += Utility.IntParse(SerialNo[i]) * Utility.IntParse(sTmp[i % sTmp.Length]);

                //					最後個位數加48後轉為ASCII碼文字
                iTotalValue = iTotalValue % 10 + 48;
                return Convert.ToChar(iTotalValue).ToString();
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// Packs a date string into two characters. The first two characters modulo 10 give one
        /// decimal digit, and the next two modulo 13 give one uppercase hex digit, so fields
        /// parsing to 8 and 12 produce "8C". Parts the string is too short for are skipped, and a
        /// parse failure returns what was built so far.
        /// </summary>
        private string FormatFactoryDate(string inDate)
        {
            int iTemp = 0;
            int iTemp1 = 0;
            string sTemp = "";
            //寫入year  08輔98, 0-9
            try
            {
                if (inDate.Length >= 2)
                {

                    iTemp = Utility.FastIntParse(inDate.Substring(0, 2)) % 10;
                    sTemp += iTemp.ToString("D1");
                }

                //寫入month 8小98, 1-9, A-C(10-12)
                if (inDate.Length >= 4)
                {
                    iTemp1 = Utility.FastIntParse(inDate.Substring(2, 2)) % 13;
                    sTemp += iTemp1.ToString("X1");

                }
                
                return sTemp;

            }
            catch
            {
                return sTemp;
            }
        }

        /// <summary>
        /// Turns the unpacked start fields and a time budget into a "year/month/day" string. The
        /// budget is divided by 24 to get days. The day-of-year and y * 366 are subtracted, and the
        /// rest is added to the start day. m is a zero-based month and y counts from 1900, which is
        /// why 1900 and 1 are added before formatting.
        /// </summary>
        private string UseTimeEndDay(int y, //年 
                          int m, 
                          int d,//日  
                          int yd,//年起算的天數    
                          int deadline_time)//使用的時間(天)
        {
            //   1月   2月   3月   4月   5月   6月   7月   8月   9月   10月11月12月 
            int[] daysOfMonth = { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
            int days = deadline_time / 24;//換算天數 
            days = days - yd - y * 366;//剩按曆法算的天數 
            d += days;//將使用日更新為目前的日期 
            //   求每個月的使用時間，使之滿足每個月的天數不超過當月最大天數的要求 
            try
            {
                // Carries surplus days into later months with the non-leap table, taking one extra
                // February day when y is divisible by 4. For example, m = 0 with d = 40 subtracts
                // 31 and stops at day 9 of month index 1, printed as month 2.
                while (d > 0)
                {
                    // At month index 12 with more than one day left, the year advances, the month
                    // wraps to 0 and one day is taken off; with a single day left it steps back to
                    // the last day of month index 11 instead.
                    if (m >= 12)
                    { 
                        if(d > 1 )
                        { y += 1; m -= 12; d -= 1; }
                        else
                            {  m -=1; d = daysOfMonth[m]; }
                    }
                    if (d <= daysOfMonth[m])
                        break;
                    d -= daysOfMonth[m];
                    if (m == 1 && y % 4 == 0)//2月份逢閏年多一天 
                    {
                        if (d > 1)
                        {
                            d -= 1; m += 1;
                        }
                    }

                    else
                        m += 1;
                }

                // Applies the same year wrap when the loop ended on month index 12.
                if (m >= 12)
                { 
                        if(d > 1 )
                        { y += 1; m -= 12; d -= 1; }
                        else
                            {   m -=1; d = daysOfMonth[m]; }
                }
                y += 1900; m += 1; //加上已設定時間 
                return y.ToString() + "/" + m.ToString() + "/" + d.ToString();
            }
            catch
            {
                // A month index outside the table throws and is reported as an empty string.
                return "";
            }
        }
        /// <summary>
        /// Prepares the entry panel. It clears the four boxes, fills the titles from ResMap, writes
        /// the seed, the CNC serial and its check character, and brings Pan_Pass to the front with
        /// focus on the first box. Any exception is shown in a message box.
        /// </summary>
        public void SetLayout()
        {
            try
            {
                PutTitleString(ResMap.Lookup("MMI::Password::Title"));

                txt_Pass1.Text = "";
                txt_Pass2.Text = "";
                txt_Pass3.Text = "";
                txt_Pass4.Text = "";
                
                
                string strEndTime;

                // TimeSet values 0, -1 and 0x0FFFFFFF are all treated as no expiry, shown as the
                // unlimited text followed by the kernel version.
                if (Cnc.UseTime.TimeSet == 0 || Cnc.UseTime.TimeSet == -1 || Cnc.UseTime.TimeSet == 0x0FFFFFFF)
                {
                    strEndTime = ResMap.Lookup("MMI::Password::Always") + "        V" + Ver.Kernel();
                }
                else
                {
                    // Unpacks TimeStart: bits 24 to 31 are the year offset from 1900, bits 20 to
                    // 23 the zero-based month, bits 15 to 19 the day and bits 0 to 14 the day of
                    // the year. For instance, 15 in bits 15 to 19 gives D = 15.
                    int start_time_unit = Cnc.UseTime.TimeStart;
                    int Y = (int)(start_time_unit & 0xFF000000) >> 24;      //判斷年
                    int M = (int)(start_time_unit & 0x00F00000) >> 20;      //判斷月
                    int D = (int)(start_time_unit & 0x0F8000) >> 15;        //判斷日
                    int YDday = (int)(start_time_unit & 0x7FFF);              //判斷年的天數

                    string strStatus;
                    // A status of 1000 or above replaces the version text with the
                    // hardware-mismatch message, and a status of 10 with the invalid-upgrade
                    // message.
                    if (Cnc.UseTime.Status >= 1000)
                    {
                        strStatus = ResMap.Lookup("MMI::Password::HarewareNotMatch");
                    }
                    else if (Cnc.UseTime.Status == 10)
                    {
                        strStatus = ResMap.Lookup("MMI::Password::InvalidUpgrade");
                    }
                    else
                    {
                        strStatus = "V" + Ver.Kernel();
                    }


                    try
                    {
                        // Built only to validate the unpacked date; an impossible date drops to
                        // the catch, which shows the current time instead of an end day.
                        DateTime datetime = new DateTime(Y + 1900, M + 1, D);
                        strEndTime = UseTimeEndDay(Y, M, D, YDday, Cnc.UseTime.TimeSet) + "        " + strStatus;
                    }
                    catch
                    {
                        strEndTime = System.DateTime.Now.ToString() + "        " + strStatus;
                    }
                }

                // Height is given in design units times the vertical stretch factor.
                this.Height = (int)(160 * MMICommon.Tools.ReLayout.VStretch);


                this.Text = ResMap.Lookup("MMI::Password::Title");
                lab_PassStatus.Text = ResMap.Lookup("MMI::Password::EndTime") + strEndTime;                
                lab_TitleSerial.Text = ResMap.Lookup("MMI::Password::CheckNo");
                lab_TitlePassword.Text = ResMap.Lookup("MMI::Password::PassNo");
                
                lab_TitleCncSer.Text = ResMap.Lookup("MMI::Password::CncSerial");
                lab_TitleCncSerCheck.Text = ResMap.Lookup("MMI::Password::CncSerialCheck");

                lab_TitleSuccess.Text = ResMap.Lookup("MMI::Password::InputOk");
                lab_StartTitle.Text = ResMap.Lookup("MMI::Password::StartTime");
                lab_EndTitle.Text = ResMap.Lookup("MMI::Password::EndTime");
                lab_SerialValue.Text = Cnc.UseTime.PassSeed;
                lab_ValCncSer.Text = Cnc.OptionProtect.SerialNo;
                // The check character is recomputed from the live serial and seed each time the
                // layout is refreshed.
                lab_ValCncSerCheck.Text = CalculateCncCheckNo(Cnc.OptionProtect.SerialNo, Cnc.UseTime.PassSeed);

                Pan_Pass.BringToFront();
                txt_Pass1.Focus();
            }
            catch (Exception err)
            {
                ShowMessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// Opens the on-screen keyboard directly below the form before the base show logic runs.
        /// </summary>
        public override void On_Show(object sender, ActionEventArgs e)
        {
            SIPKeyBoard.Show(this.Left, this.Top + this.Height);            
            base.On_Show(sender, e);                        
        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            SIPKeyBoard.Hide();
            base.On_Hide(sender, e);
        }




        /// <summary>
        /// Both panels are stretched to the full client rectangle so the one in front covers the
        /// form; the null checks guard against resize calls that arrive before the panels exist.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            Rectangle rect = GetClientRect();
            if (Pan_Pass != null)
            {
                Pan_Pass.Location = new System.Drawing.Point(rect.X, rect.Y);
                Pan_Pass.Size = new System.Drawing.Size(rect.Width, rect.Height);
            }
            if (Pan_Result != null)
            {
                Pan_Result.Location = new System.Drawing.Point(rect.X, rect.Y);
                Pan_Result.Size = new System.Drawing.Size(rect.Width, rect.Height);
            }
            base.OnResize(e);

        }

        /// <summary>
        /// Unpacks the same bit fields as SetLayout and joins their decimal texts with no
        /// separator, so year 5, month 1, day 2 and day-of-year 30 give "51230".
        /// </summary>
        private string GetLongToDate(uint start_time)
        {
            uint Y = (start_time & 0xFF000000) >> 24;      //判斷年 
            uint M = (start_time & 0x00F00000) >> 20;      //判斷月 
            uint D = (start_time & 0x0F8000) >> 15;        //判斷日 
            uint YDday = (start_time & 0x7FFF);              //判斷年的天數 
            return Y.ToString() + M.ToString() + D.ToString() + YDday.ToString();
        }

        /// <summary>
        /// Moves focus around the ring by index. Up and Down always jump to the neighbour with the
        /// caret at its end. Right jumps only when the caret is at the end of the text and lands at
        /// the start of the next box; Left jumps only from position 0.
        /// </summary>
        private void ProcessKeys(int index, Keys keyCode)
        {
            switch (keyCode)
            {
                case Keys.Down:
                    txt_Collection[index + 1].SelectionStart = txt_Collection[index + 1].TextLength;
                    txt_Collection[index + 1].Focus();
                    break;
                case Keys.Right:
                    if (txt_Collection[index].SelectionStart >= txt_Collection[index].TextLength)
                    {
                        txt_Collection[index + 1].SelectionStart = 0;
                        txt_Collection[index + 1].Focus();
                    }
                    break;
                case Keys.Up:
                    txt_Collection[index - 1].SelectionStart = txt_Collection[index - 1].TextLength;
                    txt_Collection[index - 1].Focus();
                    break;
                case Keys.Left:
                    if (txt_Collection[index].SelectionStart <= 0)
                    {
                        txt_Collection[index - 1].SelectionStart = txt_Collection[index - 1].TextLength;
                        txt_Collection[index - 1].Focus();
                    }
                    break;
                // Backspace at the start of a box deletes the last character of the previous box
                // and moves there; index 1 is excluded so the first box does not reach back into
                // the fourth through slot 0.
                case Keys.Back:
                    if (index != 1 && txt_Collection[index].SelectionStart == 0)
                    {
                        if (txt_Collection[index - 1].TextLength > 0)
                            txt_Collection[index - 1].Text = txt_Collection[index - 1].Text.Remove(txt_Collection[index - 1].TextLength - 1, 1);
                        txt_Collection[index - 1].SelectionStart = txt_Collection[index - 1].TextLength;
                        txt_Collection[index - 1].Focus();
                    }
                    break;
            }
        }
        
        /// <summary>
        /// Each box passes its fixed ring index, 1 to 4.
        /// </summary>
        private void txt_Pass1_KeyDown(object sender, KeyEventArgs e)
        {
            ProcessKeys(1, e.KeyCode);
        }

        private void txt_Pass2_KeyDown(object sender, KeyEventArgs e)
        {
            ProcessKeys(2, e.KeyCode);
        }

        private void txt_Pass3_KeyDown(object sender, KeyEventArgs e)
        {
            ProcessKeys(3, e.KeyCode);
        }

        private void txt_Pass4_KeyDown(object sender, KeyEventArgs e)
        {
            ProcessKeys(4, e.KeyCode);
        }

        /// <summary>
        /// Advances focus once a box holds more than three characters and no '^'; txt_Pass4 has no
        /// TextChanged hook, so slot 5 is never reached from here.
        /// </summary>
        private void ProcessTextChanged(int index)
        {
            if (txt_Collection[index].Text.IndexOf('^') == -1 && txt_Collection[index].Text.Length > 3)
            {
                txt_Collection[index + 1].Focus();
                txt_Collection[index + 1].SelectionStart = 0;
            }
        }

        private void txt_Pass1_TextChanged(object sender, EventArgs e)
        {
            ProcessTextChanged(1);
        }

        private void txt_Pass2_TextChanged(object sender, EventArgs e)
        {
            ProcessTextChanged(2);
        }

        private void txt_Pass3_TextChanged(object sender, EventArgs e)
        {
            ProcessTextChanged(3);
        }

        /// <summary>
        /// On F1 or Return, submits the joined boxes to putPassKey as typed, without looking at its
        /// result, and then shows the result panel. The end value uses RegistryVar[4800] for the
        /// unlimited test, and any exception is swallowed.
        /// </summary>
        private void m_Fenubar_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.KeyCode == Keys.F1 || e.KeyCode == Keys.Return)
                {
                    Cnc.UseTime.putPassKey(txt_Pass1.Text + txt_Pass2.Text + txt_Pass3.Text + txt_Pass4.Text);

                    Pan_Pass.SendToBack();
                    Pan_Result.BringToFront();


                    int start_time_unit = Cnc.UseTime.TimeStart;
                    int Y = (int)(start_time_unit & 0xFF000000) >> 24;      //判斷年 
                    int M = (int)(start_time_unit & 0x00F00000) >> 20;      //判斷月 
                    int D = (int)(start_time_unit & 0x0F8000) >> 15;        //判斷日 
                    int YDday = (int)(start_time_unit & 0x7FFF);              //判斷年的天數 

                    // There is no fallback here: an impossible start date throws, and the catch
                    // leaves the result panel in front with its earlier labels.
                    DateTime datetime = new DateTime(Y + 1900, M + 1, D);

                    lab_StartValue.Text = datetime.Year.ToString() + "/" + datetime.Month.ToString() + "/" + datetime.Day.ToString();

                    //加上已設定時間 
                    if (Cnc.RegistryVar[4800] == 0 || Cnc.RegistryVar[4800] == -1)
                    {
                        lab_EndValue.Text = ResMap.Lookup("MMI::Password::Always");
                    }
                    else
                    {
                        lab_EndValue.Text = UseTimeEndDay(Y, M, D, YDday, Cnc.UseTime.TimeSet);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Runs after putPassKey accepts. It shows the result panel with the start date, using
        /// today when the packed start is not a valid date, and either the end day or the unlimited
        /// text.
        /// </summary>
        private void PasswordRightProcess()
        {
            try
            {
                Pan_Pass.SendToBack();
                Pan_Result.BringToFront();
                this.Height = 160;
                DateTime datetime; //如果時間出錯，則用現在時間。
                int start_time_unit = Cnc.UseTime.TimeStart;
                int Y = (int)(start_time_unit & 0xFF000000) >> 24;      //判斷年 
                int M = (int)(start_time_unit & 0x00F00000) >> 20;      //判斷月 
                int D = (int)(start_time_unit & 0x0F8000) >> 15;        //判斷日 
                int YDday = (int)(start_time_unit & 0x7FFF);              //判斷年的天數 

                try
                {
                    datetime = new DateTime(Y + 1900, M + 1, D);
                }
                catch
                {
                    datetime = DateTime.Now;
                }


                lab_StartValue.Text = datetime.Year.ToString() + "/" + datetime.Month.ToString() + "/" + datetime.Day.ToString();


                //加上已設定時間 
                if (Cnc.UseTime.TimeSet == 0 || Cnc.UseTime.TimeSet == -1 || Cnc.UseTime.TimeSet == 0x0FFFFFFF)
                {
                    lab_EndValue.Text = ResMap.Lookup("MMI::Password::Always");
                }
                else
                {
                    lab_EndValue.Text = UseTimeEndDay(Y, M, D, YDday, Cnc.UseTime.TimeSet);
                }

                // Clearing the flag lets the timer check the status again and lets the exit
                // actions return to the previous screen.
                m_bOutOfUseTime = false;

                // The screen is unlocked so the soft-key bar can switch to the success set, then
                // locked again.
                RaiseUnLockScreen(this,null);
                RaiseChangeFenu(this, new HintEventArgs("UseTimeInputOk"));
                RaiseLockScreen(this, null);
            }
            catch { }

        }

        /// <summary>
        /// Checks run only while Machine.Status.isNotBusy is true; the status code returned by
        /// DeadLine_Check is not used here.
        /// </summary>
        private void tmr_Time_Tick(object sender, EventArgs e)
        {
            if (Machine.Status.isNotBusy)
                DeadLine_Check();
        }

        /// <summary>
        /// Checks only while not already locked out. Each lockout status clears the main program
        /// assignment, shows its message through ShowUseTimeDialog and returns the status; 1000 to
        /// 1003 all return 1000, and any other status returns 0.
        /// </summary>
        private int DeadLine_Check()
        {
            if (m_bOutOfUseTime == false)
            {
                int iUseTimeStatus = Cnc.UseTime.Status;

                switch (iUseTimeStatus)
                {
                    case 1000:
                    case 1001:
                    case 1002:
                    case 1003:
                        Cnc.AssignMainProgram("", 0, 0);
                        ShowUseTimeDialog( ResMap.Lookup("MMI::Password::HarewareNotMatch"));
                        return 1000;
                    //timeSet的值，TRUE為Password kay未被設定。
                    case 1:
                        Cnc.AssignMainProgram("", 0, 0);
                        ShowUseTimeDialog(ResMap.Lookup("MMI::Password::NotInitial"));
                        return 1;
                    case 2:
                        Cnc.AssignMainProgram("", 0, 0);
                        ShowUseTimeDialog(ResMap.Lookup("MMI::Password::TimeModify"));
                        return 2;
                    case 3:
                        Cnc.AssignMainProgram("", 0, 0);
                        ShowUseTimeDialog(ResMap.Lookup("MMI::Password::TimeOut"));
                        return 3;
                    case 10:
                        Cnc.AssignMainProgram("", 0, 0);
                        ShowUseTimeDialog(ResMap.Lookup("MMI::Password::InvalidUpgrade"));
                        return 10;
                    default:
                        break;
                }
            }
            return 0;
        }

        /// <summary>
        /// Joins the four boxes, upper-cases the text and hands it to putPassKey. A result of 1
        /// means accepted and 2 shows the user-ID error; anything else shows the input error and
        /// leaves the boxes as typed.
        /// </summary>
        private void InputProcess(object sender, EventArgs e)
        {
            string strPassKey = "";

            strPassKey = txt_Pass1.Text + txt_Pass2.Text + txt_Pass3.Text + txt_Pass4.Text;

            int pass_status = Cnc.UseTime.putPassKey(strPassKey.ToUpper());

            switch (pass_status)
            {
                case 1:
                    PasswordRightProcess();
                    break;
                case 2:
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Password::UserIDError"), ResMap.Lookup("MMI::Password::Title"));
                    return;
                default:
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Password::InputError"), ResMap.Lookup("MMI::Password::Title"));
                    return;
            }
        }

        /// <summary>
        /// Warns about a hardware mismatch above 1000 or an invalid upgrade at 10, but opens the
        /// entry screen in every case.
        /// </summary>
        private void DoSetUseTime(object sender, EventArgs e)
        {
            if (Cnc.UseTime.Status > 1000)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Password::HarewareNotMatch"), ResMap.Lookup("MMI::Password::Title"));
            }
            else if (Cnc.UseTime.Status == 10)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Password::InvalidUpgrade"), ResMap.Lookup("MMI::Password::Title"));
            }
            SetLayout();
            RaiseSwitchScreen(this, true);
            SetChildFocus();
        }

        /// <summary>
        /// While locked out, the OK and exit actions only restore the password soft keys; otherwise
        /// they go back to the previous screen and close the keyboard.
        /// </summary>
        private void PassBoxHide(object sender, EventArgs e)
        {
            if (m_bOutOfUseTime)
                RaiseChangeFenu(this, new HintEventArgs("UseTimePassword"));
            else
            {
                RaiseBackPreScreen(this, null);
                SIPKeyBoard.Hide();
            }
        }

        /// <summary>
        /// The layout is filled before the flag is set, and the screen is unlocked so the soft keys
        /// can switch. The message is shown next, and only then is the screen switched in with a
        /// lock and given focus.
        /// </summary>
        private void ShowUseTimeDialog(string UseTimeStatus)
        {
            SetLayout();

            m_bOutOfUseTime = true;
            RaiseUnLockScreen(this, null);
            RaiseChangeFenu(this, new HintEventArgs("UseTimePassword"));
            ShowMessageBox.Show(UseTimeStatus, ResMap.Lookup("MMI::Password::Title"));
            RaiseSwitchScreenAndLock(this, true);

            SetChildFocus();
        }
    }



}
