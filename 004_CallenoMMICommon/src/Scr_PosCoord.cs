/*
 * Shows the machine position screen. An OB_Extension browser control, loaded from PosCoord.xml,
 * fills the whole screen. A 300 ms timer copies feedrate, spindle and other CNC values into the
 * control's captions, and it runs only between On_Show and On_Hide. Menu actions either rotate the
 * order of the four coordinate groups through CoordMode or leave the screen through
 * RaiseSwitchScreen. When the control's input editor closes, the Inp_Temp value is parsed as axis
 * entries and written into Cnc.State.RelativePosition.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.MMICommon.OBControl;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    public class Scr_PosCoord : ScreenBase
    {
        #region member variables

        /// <summary>
        /// Browser control that renders the screen from PosCoord.xml. All captions and coordinate
        /// boxes are reached through it, so handlers that touch it depend on InitComponent having
        /// created it.
        /// </summary>
        private OB_Extension OCB_PosCoord;
        /// <summary>
        /// Refresh timer, enabled only while the screen is shown.
        /// </summary>
        private Timer tmr_300ms;
        /// <summary>
        /// Current rotation of the coordinate groups, from 0 to 3. It starts at 0 and is advanced
        /// by DoCoordinateSwitch.
        /// </summary>
        private int CoordMode;
        #endregion

        public override void SetChildFocus()
        {
            OCB_PosCoord.Focus();
        }

        /// <summary>
        /// Copies the panel's location and size unchanged, for a screen placed beside the panel in
        /// the same parent.
        /// </summary>
        public void SiblingPanelLearning(Panel LearnPanel)
        {
            Location = LearnPanel.Location;
            Size = LearnPanel.Size;
        }

        /// <summary>
        /// Places the screen at the origin, since it sits inside the panel, and takes the panel's
        /// size.
        /// </summary>
        public void ParentPanelLearning(Panel LearnPanel)
        {
            Location = ReLayout.Point(0, 0);
            Size = LearnPanel.Size;
        }

        /// <summary>
        /// 依照指定的字串設定相對座標的顯示值
        /// </summary>
        /// <param name="InputString">輸入的字串</param>
        private void MMISetRelativeCoordinate(string InputString)
        {
            // Accepts either one axis=value pair or a run of axis letters, each followed by its
            // value. A value with a decimal point is multiplied by ten to the power held in
            // Cnc.State at 261 plus the axis index. A value without one is stored unscaled. If
            // that entry holds 3, then X=1.5 stores 1500 while X=15 stores 15.
            InputString = InputString.Trim();

            if (InputString.Length < 1)
            {
                // <例外情況> 輸入的字串長度為0
                return;
            }

            // Only the texts before and after the first '=' are used; X=1.5 splits into X and 1.5.
            if (InputString.IndexOf("=") > -1)
            {
                // 分割字串
                string[] Buffer = InputString.Split("=".ToCharArray());

                // 由分割字串的前半部決定軸別
                int Axis = Machine.Axis.GetID(Buffer[0].Trim());

                // An unknown axis name leaves every axis unchanged.
                if (Axis > -1)
                {
                    // 將分割的字串轉換為double
                    string BufferEx = Buffer[1];
                    BufferEx = BufferEx.Trim();

                    //try轉換成功才會處理，不成功的話就丟棄輸入的字串
                    double dTemp;
                    try
                    {
                        // An empty or non-numeric value ends the method without writing anything.
                        dTemp = Convert.ToDouble(BufferEx);
                    }
                    catch
                    {
                        return;
                    }

                    // Convert.ToInt32 rounds the scaled result to the nearest integer.
                    if (BufferEx.IndexOf(".") != -1)
                        Cnc.State.RelativePosition[Axis] =
                            Convert.ToInt32(dTemp *
                            Math.Pow(10, (int)Cnc.State[261 + Axis]));
                    else
                        Cnc.State.RelativePosition[Axis] =
                            Convert.ToInt32(dTemp);
                }
            }
            else //切割輸入的轉數進入並轉換後賦值
            {
                // The index is reset to 0 after every step, so each pass looks at the first
                // character of what remains, and the loop ends once the string is consumed. Trace
                // for X1.5Y2: the first pass stores 1.5 for X and leaves Y2. The second pass
                // stores 2 for Y and leaves an empty string.
                for (int Indexing = 0; Indexing < InputString.Length; )
                {
                    // 檢查分割的字串的開頭是否為軸別代碼
                    int Axis = Machine.Axis.GetID(InputString.Substring(Indexing, 1));

                    if (Axis > -1)
                    {
                        // 分割字串
                        string[] Buffer = InputString.Split("xXyYzZaAbBcCUuVvWw".ToCharArray());
                        // Splitting on all the axis letters makes Buffer[1] the text between the
                        // leading axis letter and the next axis letter, for example 1.5 from
                        // X1.5Y2.
                        string BufferEx = Buffer[1];

                        // Cuts off the axis letter and its value text before that text is trimmed,
                        // so the lengths match what was sliced; X1.5Y2 becomes Y2.
                        InputString = InputString.
                                Substring(Indexing + 1 + BufferEx.Length,
                                InputString.Length - BufferEx.Length - 1);

                        Indexing = 0;

                        // 將分割的字串轉換為double
                        BufferEx = BufferEx.Trim();

                        // 檢查輸入的字串是否包含"."
                        if (BufferEx.IndexOf(".") != -1)
                        {
                            //try轉換成功才會處理，不成功的話就丟棄輸入的字串
                            double dTemp;
                            // A failed parse or scaling leaves this axis unchanged, and the loop
                            // goes on with the rest of the string.
                            try
                            {
                                dTemp = Convert.ToDouble(BufferEx);
                                Cnc.State.RelativePosition[Axis] =
                                    Convert.ToInt32(dTemp *
                                    Math.Pow(10, (int)Cnc.State[261 + Axis]));
                            }
                            catch
                            {
                                // <例外情況> 分割的字串轉換成double失敗
                            }
                        }
                        else // 分割字串中不包含"."，將字串轉換為整數
                        {
                            int iTemp;
                            try
                            {
                                // Text without a decimal point is read as a whole number. If it
                                // does not parse, the axis is set to 0 rather than left as it was.
                                iTemp = Utility.IntParse(BufferEx);
                                Cnc.State.RelativePosition[Axis] = iTemp;
                            }
                            catch
                            {
                                // <例外情況> 分割的字串轉換成數值失敗
                                Cnc.State.RelativePosition[Axis] = 0;
                            }
                        }
                    }
                    else // 分割的字串的開頭不是軸別代碼
                    {
                        // 切斷並丟棄輸入的字串中不是軸別代碼的字元
                        InputString = InputString.Substring(Indexing + 1, InputString.Length - 1);
                        // Any character that is not an axis letter, such as a space between
                        // entries, is dropped one at a time.
                        Indexing = 0;
                    }
                }
            }
        }

        private void DoCoordinateSwitch(object sender, EventArgs e)
        {
            // Steps through 0, 1, 2, 3 and wraps back to 0, so four presses restore the original
            // order.
            CoordMode++;
            CoordMode %= 4;

            ChangeCoordDisplayMode(CoordMode);
        }

        private void SwitchPosScreen(object sender, EventArgs e)
        {
            // Both menu actions registered in CreateScreen end here.
            RaiseSwitchScreen(this, false);
        }
        #region screen action event handlers
        public override void ScreenKeyDown(object sender, KeyEventArgs e)
        {
            // F9 is compared with KeyData, so it matches only with no modifier keys held. PageDown
            // and PageUp compare KeyCode, so they also match with modifiers held.
            if (e.KeyData == Keys.F9) base.RaiseShowHelp(this, new CncHelpEventArgs("HelpPosition.htm", ""));
            if (e.KeyCode == Keys.Next)
                this.OCB_PosCoord.CoordBoxPageDown();
            if (e.KeyCode == Keys.Prior)
                this.OCB_PosCoord.CoordBoxPageUp();
        }
        public override void On_Load(object sender, EventArgs e)
        { }
        public override void On_Show(object sender, ActionEventArgs e)
        {
            // The timer and the control's refresh are switched on together here and off together
            // in On_Hide, so the timer runs only while the screen is shown.
            tmr_300ms.Enabled = true;
            OCB_PosCoord.Focus();

            PutMainTitle(ResMap.Lookup("Fenu::Main::MenuMachine"));
            OCB_PosCoord.UpdateCoordData(true);
            OCB_PosCoord.RefreshEnabled = true;
        }
        public override void On_Hide(object sender, ActionEventArgs e)
        {
            tmr_300ms.Enabled = false;
            OCB_PosCoord.UpdateCoordData(false);
            OCB_PosCoord.RefreshEnabled = false;
        }


        private void RefershWorkTime()
        {
            // Splits a count of seconds read from PLC R register 1010 into hours, minutes and
            // seconds; 3725 gives 1, 2 and 5. Hours are not wrapped at 24.
            int iTotalSec = Cnc.PLC.RRegister[1010];
            int iTotalMin = iTotalSec / 60;
            int iTotalSecRemaining = iTotalSec - (iTotalMin * 60);
            int iTotalHour = iTotalMin / 60;
            int iTotalMinRemaining = iTotalMin - (iTotalHour * 60);

            OCB_PosCoord.ComponentProperty["Lab_HourValue.Caption"] = iTotalHour.ToString();
            OCB_PosCoord.ComponentProperty["Lab_MinValue.Caption"] = iTotalMinRemaining.ToString();
            OCB_PosCoord.ComponentProperty["Lab_SecValue.Caption"] = iTotalSecRemaining.ToString();

        }

        private void tmr_300ms_Tick(object sender, EventArgs e)
        {

            // Feedrate and spindle speed of axes group 1 are refreshed on every tick. The command
            // values, work time and the Dis_T field are refreshed only when Machine.isNewMMI is
            // set.
            OCB_PosCoord.ComponentProperty["Dis_Feedrate.Caption"]
                = Machine.AxesGroup.Feedrate(1);

            OCB_PosCoord.ComponentProperty["Dis_Spindle.Caption"]
                = Machine.AxesGroup.SpindleSpeed(1);

            if (Machine.isNewMMI)
            {
                // System variable 1822 is shown with three decimals, and 1823 is shown as is.
                OCB_PosCoord.ComponentProperty["Lab_FeedrateCMD.Caption"] =
                    Convert.ToDouble(Cnc.SystemVar[1, 1822]).ToString("0.000");

                OCB_PosCoord.ComponentProperty["Lab_SpindleCMD.Caption"] =
                    Cnc.SystemVar[1, 1823].ToString();
                RefershWorkTime();
                // On a lathe, Cnc.State[2] is padded with zeros to four digits, so 101 shows as
                // 0101. Otherwise it is shown unpadded.
                if (Machine.isLathe)
                    OCB_PosCoord.ComponentProperty["Dis_T.Caption"] = Cnc.State[2].ToString("0000");
                else
                    OCB_PosCoord.ComponentProperty["Dis_T.Caption"] = Cnc.State[2].ToString();
            }
        }
        #endregion
        #region Constructor & InitComponent & Screen Design
        /// <summary>
        /// 座標位置畫面
        /// </summary>
        public Scr_PosCoord()
        {
            // CreateScreen sets the client size and registers the actions before PreLoad runs.
            CreateScreen();
            PreLoad();
        }
        public override void InitComponent()
        {
            // Once the screen is loaded, this check skips the whole build, so the control, the
            // timer and their event subscriptions are not created again.
            if (!this.isLoaded)
            {
                this.OCB_PosCoord = new OB_Extension();
                this.tmr_300ms = new System.Windows.Forms.Timer();

                this.AddBrowserControlIntoScreen(this.OCB_PosCoord);

                OCB_PosCoord.HStretch = ReLayout.HStretch;
                OCB_PosCoord.VStretch = ReLayout.VStretch;

                OCB_PosCoord.Location = new Point(0, 0);
                // The control starts at the screen's current size, and OnResize keeps it matched
                // afterwards.
                OCB_PosCoord.Size = new Size(Width, Height);

                // Closing the control's input editor is what triggers entry of a relative
                // coordinate.
                OCB_PosCoord.OnEditorClose +=
                    new OCBrowser.EditorCloseEventHandler(OCB_PosCoord_OnEditorClose);
                OCB_PosCoord.BorderStyle = BorderStyle.None;
                OCB_PosCoord.RefreshEnabled = false;
                OCB_PosCoord.BringToFront();
                OCB_PosCoord.LoadPage_OB_Extension(Paths.Res.RePath(@"\Common\AppData\PosCoord.xml"), true);

                #region tmr refresh

                // Period(ms) of refresh
                tmr_300ms.Interval = 300;
                tmr_300ms.Enabled = false;// set false, to disable before goes into machine screen
                tmr_300ms.Tick += new EventHandler(tmr_300ms_Tick);

                #endregion //end tmr refresh

                On_Load(this, null);
            }
        }


        private void CreateScreen()
        {
            ClientSize = ReLayout.Size(724, 410);
            ScreenName = "Scr_PosCoord";

            // ShowMenuMain and ShowMenuMachine both map to SwitchPosScreen, and DoCoordinateSwitch
            // rotates the coordinate groups.
            AddAction("ShowMenuMain", new DoActionHandler(SwitchPosScreen));
            AddAction("ShowMenuMachine", new DoActionHandler(SwitchPosScreen));
            AddAction("DoCoordinateSwitch", new DoActionHandler(DoCoordinateSwitch));
        }
        protected override void OnResize(EventArgs e)
        {
            Rectangle CliRect = GetClientRect();

            // OnResize can run before InitComponent creates the control, for instance when
            // CreateScreen sets ClientSize in the constructor; that is why the null check is
            // needed.
            if (OCB_PosCoord != null)
            {
                OCB_PosCoord.Location = new Point(CliRect.X, CliRect.Y);
                OCB_PosCoord.Size = new Size(CliRect.Width, CliRect.Height);
            }
            base.OnResize(e);
        }
        #endregion

        #region control event handlers

        /// <summary>
        /// 在輸出區顯示訊息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void PutHint(object sender, HintEventArgs e)
        {
            RaisePutHint(this, e);
        }

        /// <summary>
        /// 當輸入控制項關閉時的功能
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OCB_PosCoord_OnEditorClose(object sender, OCBrowser.EditorCloseEventArgs e)
        {
            // The editor's text is read from Inp_Temp.Value. MMISetRelativeCoordinate drops,
            // leaves unchanged or zeroes invalid entries as described there.
            MMISetRelativeCoordinate(OCB_PosCoord.ComponentProperty["Inp_Temp.Value"]);
        }
        #endregion

        #region private methods

        // 切換指定的DisplayMode
        // DisplayMode - 欲切換的DisplayMode
        private void ChangeCoordDisplayMode(int DisplayMode)
        {
            // Each mode shifts the four groups by one slot. In mode n, Machine is at slot n,
            // Relative at n+1, Absolute at n+2 and Distance at n+3, all modulo 4. Any value
            // outside 0 to 3 changes nothing.
            switch (DisplayMode)
            {
                // 機械->相對->絕對->距離
                case 0:
                    OCB_PosCoord.CoordTypeChange("Coord_Machine", 0); // 機械
                    OCB_PosCoord.CoordTypeChange("Coord_Relative", 1); // 相對
                    OCB_PosCoord.CoordTypeChange("Coord_Absolute", 2); // 絕對
                    OCB_PosCoord.CoordTypeChange("Coord_Distance", 3); // 距離
                    break;

                // 距離->機械->相對->絕對
                case 1:
                    OCB_PosCoord.CoordTypeChange("Coord_Machine", 1); // 機械
                    OCB_PosCoord.CoordTypeChange("Coord_Relative", 2); // 相對
                    OCB_PosCoord.CoordTypeChange("Coord_Absolute", 3); // 絕對
                    OCB_PosCoord.CoordTypeChange("Coord_Distance", 0); // 距離
                    break;

                // 絕對->距離->機械->相對
                case 2:
                    OCB_PosCoord.CoordTypeChange("Coord_Machine", 2); // 機械
                    OCB_PosCoord.CoordTypeChange("Coord_Relative", 3); // 相對
                    OCB_PosCoord.CoordTypeChange("Coord_Absolute", 0); // 絕對
                    OCB_PosCoord.CoordTypeChange("Coord_Distance", 1); // 距離
                    break;

                // 相對->絕對->距離->機械
                case 3:
                    OCB_PosCoord.CoordTypeChange("Coord_Machine", 3); // 機械
                    OCB_PosCoord.CoordTypeChange("Coord_Relative", 0); // 相對
                    OCB_PosCoord.CoordTypeChange("Coord_Absolute", 1); // 絕對
                    OCB_PosCoord.CoordTypeChange("Coord_Distance", 2); // 距離
                    break;
            }
        }
        private void ShowHelp(object sender, CncHelpEventArgs e)
        {
            RaiseShowHelp(this, e);
        }
        #endregion

    }
}
