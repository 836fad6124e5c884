/*
 * Runs the automatic tool-measurement screen: an OB_Extension browser shows a page loaded from
 * AutoTool.xml or AutoTool4.xml, and screen actions turn its input values into G999001 or G999002
 * blocks passed to Cnc.ExecuteBlocks. Registry variable 4024 holds the mode. It picks the page,
 * the allowed Inp_Mode1 range and which address words go into each block. On_Show and On_Hide
 * start and stop a 300 ms timer that refreshes the reference and Z-delta labels. The focus-change
 * event records the focused field, which DoZMachTeach reads to decide which registry value to
 * write.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    public class Scr_AutoTool
        : ScreenBase
    {
        /// <summary>
        /// Browser hosting the loaded auto-tool page. Every label and input value is read or
        /// written through its ComponentProperty keys, such as "Inp_RefZ.Value".
        /// </summary>
        private Calleno.MMICommon.OBControl.OB_Extension OCB_AutoTool;
        /// <summary>
        /// Drives tmr_300ms_Tick. It is created disabled and runs only between On_Show and On_Hide.
        /// </summary>
        private System.Windows.Forms.Timer tmr_300ms;
        /// <summary>
        /// Name of the browser component that last got focus, set in OCB_AutoTool_OnFocusChanged.
        /// It stays null until the first focus change, so DoZMachTeach refuses to teach before
        /// then.
        /// </summary>
        private string FocusField;


        public override void SetChildFocus()
        {
            OCB_AutoTool.Focus();
        }

        public void SiblingPanelLearning(Panel LearnPanel)
        {
            this.Location = LearnPanel.Location;
            this.Size = LearnPanel.Size;
        }

        public void ParentPanelLearning(Panel LearnPanel)
        {
            this.Location = Tools.ReLayout.Point(0, 0);
            this.Size = LearnPanel.Size;
        }

        /// <summary>
        /// F9 opens the help page. PageDown and PageUp scroll the coordinate box. The checks are
        /// independent ifs, so other keys fall through with no effect.
        /// </summary>
        public override void ScreenKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.F9)
            {
                RaiseShowHelp(this, new CncHelpEventArgs("HelpAutoTool.htm", ""));
            }
            if (e.KeyCode == Keys.Next)
            {
                OCB_AutoTool.CoordBoxPageDown();
            }
            if (e.KeyCode == Keys.Prior)
            {
                OCB_AutoTool.CoordBoxPageUp();
            }
        }
        /// <summary>
        /// Without 5-axis support, mode 4 cannot be used, so a stored 4 in registry variable 4024
        /// is reset to 1 before any page is chosen.
        /// </summary>
        public override void On_Load(Object sender, EventArgs e)
        {
            if( Machine.isEnable5Axes == false )
            {
                if (Cnc.RegistryVar[4024] == 4)
                {
                    Cnc.RegistryVar[4024] = 1;
                }
            }
        }
        /// <summary>
        /// The page has to be loaded by switchAutotoolMode before focus is set and coordinate
        /// refresh is switched on, because those act on the loaded components.
        /// </summary>
        public override void On_Show(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            switchAutotoolMode();
            DisplayWorkPieceNo();
            OCB_AutoTool.Focus();
            tmr_300ms.Enabled = true;
            OCB_AutoTool.UpdateCoordData(true);
            OCB_AutoTool.RefreshEnabled = true;
        }

        /// <summary>
        /// Undoes On_Show: it stops the timer, clears the hint line and stops coordinate updates
        /// while the screen is hidden.
        /// </summary>
        public override void On_Hide(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            tmr_300ms.Enabled = false;
            RaisePutHint(this, new ScreenBase.HintEventArgs(""));
            OCB_AutoTool.UpdateCoordData(false);
            OCB_AutoTool.RefreshEnabled = false;

        }
        /// <summary>
        /// Refreshes the display labels every 300 ms from CNC state entries 261–263, which give the
        /// decimal counts. It also copies system variable 2099 into registry variable 4039, which
        /// autoToolAction later sends as the R word.
        /// </summary>
        private void tmr_300ms_Tick(object sender, System.EventArgs e)
        {            
            int nPosInt = Cnc.State[261];
            int nRotInt = Cnc.State[262];
            int nRotDivision = Cnc.State[263];
                        
            TWorkpieceFrame local_WP = Cnc.WorkpieceFrame[0];
            // The Z-delta label is updated only when the decimal count is between 2 and 5.
            // Otherwise it keeps its old caption.
            if (nRotDivision <= 5 && nRotDivision >= 2)
            {
                OCB_AutoTool.ComponentProperty["Dis_ZDeltaValue.Caption"] = local_WP.Origin[2].ToString(getFormat(nRotDivision));
            }
            // In SI units the factor is 1. Otherwise it is 10/25.4 ≈ 0.3937. Example: Param[4053]
            // = 12345 with 3 decimals gives "12.345" in SI. In the other unit it gives 12345 ×
            // 0.3937 / 1000 ≈ 4.860, shown as "4.860".
            double nConst = (Machine.State.isSI_Unit) ? 1 : 10.0 / 25.4;
            OCB_AutoTool.ComponentProperty["lbl_ReferenceX.Caption"] = (Cnc.Param[4053] * nConst / Math.Pow(10, nPosInt)).ToString(getFormat(nPosInt));
            OCB_AutoTool.ComponentProperty["lbl_ReferenceY.Caption"] = (Cnc.Param[4054] * nConst / Math.Pow(10, nRotInt)).ToString(getFormat(nRotInt));
            // The value is copied only when it converts to a non-empty string and a non-zero
            // integer, so an empty or zero reading leaves the last value in 4039.
            if (Convert.ToString(Cnc.SystemVar[1, 2099]) != "" && Convert.ToInt32(Cnc.SystemVar[1, 2099]) != 0)
            {
                Cnc.RegistryVar[4039] = Convert.ToInt32(Cnc.SystemVar[1, 2099]);
            }
        }
        /// <summary>
        /// Builds a numeric format string with the given number of decimals. For example, 0 gives
        /// "0" and 3 gives "0.000". A negative count is handled like 0 after the loop, but it
        /// returns "0." instead of "0".
        /// </summary>
        private string getFormat(int decimalNuber)
        {
            if (decimalNuber == 0)
            {
                return "0";
            }
            string format = "0.";
            for(int i = 0; i < decimalNuber;i++)
            {
                format = format + "0";
            }
            return format;
        }
        public Scr_AutoTool()
            : base()
        {
            CreateScreen();
            PreLoad();
        }
        /// <summary>
        /// Builds the browser and timer only once, guarded by isLoaded. It sizes the browser to the
        /// screen, wires its four events, and leaves refresh and the timer off until On_Show.
        /// </summary>
        public override void InitComponent()
        {
            if (isLoaded == false)
            {
                this.OCB_AutoTool = new Calleno.MMICommon.OBControl.OB_Extension();
                this.tmr_300ms = new System.Windows.Forms.Timer();
                this.AddBrowserControlIntoScreen(OCB_AutoTool);

                OCB_AutoTool.HStretch = Tools.ReLayout.HStretch;
                OCB_AutoTool.VStretch = Tools.ReLayout.VStretch;
                OCB_AutoTool.Location = new System.Drawing.Point(0, 0);
                OCB_AutoTool.Size = new System.Drawing.Size(this.Width, this.Height);
                OCB_AutoTool.BorderStyle = System.Windows.Forms.BorderStyle.None;
                OCB_AutoTool.OnFocusChanged += new Calleno.OpenCNC.Forms.OCBrowser.BrowserEventHandler(this.OCB_AutoTool_OnFocusChanged);
                OCB_AutoTool.OnHintChanged += new Calleno.OpenCNC.Forms.OCBrowser.HintChangedEventHandler(this.OCB_AutoTool_OnHintChanged);
                OCB_AutoTool.OnRequestEdit += new Calleno.OpenCNC.Forms.OCBrowser.RequestEditEventHandler(this.OCB_AutoTool_OnRequestEdit);
                OCB_AutoTool.OnValueChanged += new Calleno.OpenCNC.Forms.OCBrowser.BrowserEventHandler(this.OCB_AutoTool_OnValueChanged);
                OCB_AutoTool.RefreshEnabled = false;
                OCB_AutoTool.BringToFront();

                tmr_300ms.Interval = 300;
                tmr_300ms.Enabled = false;
                tmr_300ms.Tick += new System.EventHandler(this.tmr_300ms_Tick);
                On_Load(this, null);
            }
        }

        /// <summary>
        /// Sets the screen size and registers the six named actions that the function keys can
        /// invoke. Each action maps to one handler below.
        /// </summary>
        private void CreateScreen()
        {
            this.ClientSize = Tools.ReLayout.Size(w:724, h:410);
            ScreenName = "Scr_AutoTool";
            AddAction("DoAutoTool", new DoActionHandler(SwitchAutoToolScreen));
            AddAction("DoAutoToolStart", new DoActionHandler(DoAutoToolStart));
            AddAction("DoZDeltaSet", new DoActionHandler(DoZDeltaSet));
            AddAction("DoGaugeToolSetting", new DoActionHandler(DoGaugeToolSetting));
            AddAction("DoXYRefTeach", new DoActionHandler(DoXYRefTeach));
            AddAction("DoZMachTeach", new DoActionHandler(DoZMachTeach));
        }
        private void SwitchAutoToolScreen(object sender, EventArgs e)
        {
            RaiseSwitchScreen(this, false);
        }
        private void DoAutoToolStart(object sender, EventArgs e)
        {
            autoToolAction(1);
        }
        /// <summary>
        /// Requires Z to be homed, then sends G999002. The P word is taken from Inp_WorkPieceNo2
        /// only in modes 2 and 3. Example: mode 2, workpiece 5, Inp_Mode1 2 gives "G999002 P5 D2;".
        /// </summary>
        private void DoZDeltaSet(object sender, EventArgs e)
        {
            if (Cnc.PLC.SBit[18] == 0)
            {
                ShowMessageBox.Show("Z " + ResMap.Lookup("MMI::Axis::Not_Home"), ResMap.Lookup("MMI::AutoTool::Title"));
                return;
            }
            string gBlock = "G999002";
            if (Cnc.RegistryVar[4024] == 2)
            {
                gBlock = gBlock + " P" + this.OCB_AutoTool.ComponentProperty["Inp_WorkPieceNo2.Value"];
            }
            if (Cnc.RegistryVar[4024] == 3)
            {
                gBlock = gBlock + " P" + this.OCB_AutoTool.ComponentProperty["Inp_WorkPieceNo2.Value"];
            }
            gBlock = gBlock + " D" + this.OCB_AutoTool.ComponentProperty["Inp_Mode1.Value"];
            gBlock = gBlock+";";
            Cnc.ExecuteBlocks(gBlock); 
        }
        private void DoGaugeToolSetting(object sender, EventArgs e)
        {
            autoToolAction(0);
        }
        /// <summary>
        /// Requires X and Y to be homed and a Yes confirmation. It then stores CNC state 101 and
        /// 102 into parameters 4053 and 4054, divided by the unit factor and truncated to int.
        /// </summary>
        private void DoXYRefTeach(object sender, EventArgs e)
        {
            if ((Cnc.PLC.SBit[16] == 0) || (Cnc.PLC.SBit[17] == 0))
            {
                ShowMessageBox.Show("X or Y  " + ResMap.Lookup("MMI::Axis::Not_Home"), ResMap.Lookup("MMI::AutoTool::Title"));
                return;
            }
            MMI_MessageBox.InputButton errorInputButton = MMI_MessageBox.InputButton.YesNo;
            if (ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTool::DoTeachXYRefCoord"), ResMap.Lookup("MMI::AutoTool::Title"), errorInputButton) == DialogResult.Yes)
            {
                double nConst = (Machine.State.isSI_Unit) ? 1 : 10.0 / 25.4;
                Cnc.Param[4053] = (int)(Cnc.State[101] / nConst);
                Cnc.Param[4054] = (int)(Cnc.State[102] / nConst);
            }
        }
        /// <summary>
        /// Teaches the current CNC state 103 into one registry value. It runs only when Z is homed
        /// and the focused field is Inp_RefZ (written to 4028) or Inp_MinZCoord (written to 4029).
        /// </summary>
        private void DoZMachTeach(object sender, EventArgs e)
        {
            if (Cnc.PLC.SBit[18] == 0)
            {
                ShowMessageBox.Show("Z  " + ResMap.Lookup("MMI::Axis::Not_Home"), ResMap.Lookup("MMI::AutoTool::Title"));
                return;
            }
            if (FocusField != "Inp_RefZ" &&
                FocusField != "Inp_MinZCoord")
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTool::CannotSetCoord"), ResMap.Lookup("MMI::AutoTool::Title"));
                return;
            }
            MMI_MessageBox.InputButton axisInputButton = MMI_MessageBox.InputButton.YesNo;
            if (ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTool::DoCoordSet"), ResMap.Lookup("MMI::AutoTool::Title"), axisInputButton) == DialogResult.Yes)
            {
                if (FocusField == "Inp_RefZ")
                {
                    Cnc.RegistryVar[4028] = Cnc.State[103];
                }
                if (FocusField == "Inp_MinZCoord")
                {
                    Cnc.RegistryVar[4029] = Cnc.State[103];
                }
            }
        }
        /// <summary>
        /// The null check is needed because ClientSize is set in CreateScreen, and that raises a
        /// resize before InitComponent creates the browser.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            Rectangle screenRect = this.GetClientRect();

            if (OCB_AutoTool != null)
            {
                OCB_AutoTool.Location = new System.Drawing.Point(screenRect.X, screenRect.Y);
                OCB_AutoTool.Size = new System.Drawing.Size(screenRect.Width, screenRect.Height);
            }
            base.OnResize(e);
        }

        private void OCB_AutoTool_OnHintChanged(object sender, Calleno.OpenCNC.Forms.OCBrowser.HintChangedEventArgs e)
        {
            RaisePutHint(this, new HintEventArgs(OCB_AutoTool.HintLine));
        }

        private void OCB_AutoTool_OnFocusChanged(object sender, Calleno.OpenCNC.Forms.OCBrowser.BrowserEventArgs e)
        {
            FocusField = e.ComponentName;
        }


        /// <summary>
        /// For Inp_Mode1 only: when the EditAutoToolInpMode action is not authorized, it raises the
        /// read-input-line event and sets bHandled. Other fields are left to the browser's default
        /// editing.
        /// </summary>
        private void OCB_AutoTool_OnRequestEdit(object sender, Calleno.OpenCNC.Forms.OCBrowser.RequestEditEventArgs e)
        {
            if (e.ComponentName == "Inp_Mode1")
            {
                if (!AuthoManager.CheckActionValid("EditAutoToolInpMode"))
                {
                    RaiseReadInputLine(this, this);
                    e.bHandled = true;
                }
            }
        }

        /// <summary>
        /// A new mode reloads the page and its limits. A new workpiece number only refreshes the
        /// workpiece label.
        /// </summary>
        private void OCB_AutoTool_OnValueChanged(object sender, Calleno.OpenCNC.Forms.OCBrowser.BrowserEventArgs e)
        {
            if (e.ComponentName == "Inp_Mode1")
            {
                switchAutotoolMode();
            }
            if (e.ComponentName == "Inp_WorkPieceNo2")
            {
                DisplayWorkPieceNo();
            }
        }

        /// <summary>
        /// The 5-axis page and the GaugeZTeach key are used only when 5-axis is enabled and the
        /// mode is 4. The mode range is widened to 1~4 with any 5-axis machine, so choosing 4 then
        /// reloads AutoTool4.xml through OnValueChanged.
        /// </summary>
        private void switchAutotoolMode()
        {
            if (Machine.isEnable5Axes == true &&  Cnc.RegistryVar[4024] == 4)
            {
                this.OCB_AutoTool.LoadPage_OB_Extension(Paths.Res.RePath("\\Common\\AppData\\AutoTool4.xml"), true);
                CustomApi.Fbr_FunctionKey.Button["GaugeZTeach"].Enabled = true;
            }
            else
            {
                this.OCB_AutoTool.LoadPage_OB_Extension(Paths.Res.RePath("\\Common\\AppData\\AutoTool.xml"), true);
                CustomApi.Fbr_FunctionKey.Button["GaugeZTeach"].Enabled = false;
            }

            if (Machine.isEnable5Axes == true)
            {
                this.OCB_AutoTool.ComponentProperty["Lab_Modehint4.Visible"] = "True";
                this.OCB_AutoTool.ComponentProperty["Inp_Mode1.InputRange"] = "1~4";
            }
            else
            {
                this.OCB_AutoTool.ComponentProperty["Lab_Modehint4.Visible"] = "False";
                this.OCB_AutoTool.ComponentProperty["Inp_Mode1.InputRange"] = "1~3";
            }
            DisplayWorkPieceNo();
        }
        /// <summary>
        /// Converts registry variable 4016 into a label. 0 gives "EXT", 1–6 give G54–G59 (for
        /// example, 3 gives "G56"), 7–100 give "G54P" plus the number (7 gives "G54P7"). Values
        /// below 0 or above 100 clear the label.
        /// </summary>
        private void DisplayWorkPieceNo()
        {
            int WorPieceNo = Cnc.RegistryVar[4016] ;
            if (WorPieceNo < 0 || WorPieceNo > 100)
            {
                this.OCB_AutoTool.ComponentProperty["Lab_WorkPieceG.Caption"] = "";
                return;
            }
            if (WorPieceNo == 0)
            {
                this.OCB_AutoTool.ComponentProperty["Lab_WorkPieceG.Caption"] = "EXT";
                return;
            }
            if (WorPieceNo > 0 && WorPieceNo < 7)
            {
                this.OCB_AutoTool.ComponentProperty["Lab_WorkPieceG.Caption"] = "G" + (WorPieceNo + 53).ToString();
                return;
            }
            this.OCB_AutoTool.ComponentProperty["Lab_WorkPieceG.Caption"] = "G54P" + WorPieceNo.ToString();
        }
        /// <summary>
        /// Builds and runs one G999001 block. Mode 0 adds Q0, any other mode adds Q1 and an R word
        /// from registry 4039. All three axes must be homed and the CNC must be in auto mode.
        /// </summary>
        private void autoToolAction(int mode)
        {
            if ((Cnc.PLC.SBit[16] == 0) || (Cnc.PLC.SBit[17] == 0) || (Cnc.PLC.SBit[18] == 0))
            {
                ShowMessageBox.Show("X or Y or Z " + ResMap.Lookup("MMI::Axis::Not_Home"), ResMap.Lookup("MMI::AutoTool::Title"));
                return;
            }
            if (Cnc.State.CncMode != Cnc.ECncMode.ACTIVE_INT_AUTO)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTool::NotInAuto"), ResMap.Lookup("MMI::AutoTool::Title"));
                return;
            }
            string gBlock;
            if (mode == 0)
            {
                gBlock = "G999001 Q0";
            }
            else
            {
                gBlock = "G999001 Q1";
            }
            // X and Y come from the displayed reference labels, so they carry the timer's
            // formatting and unit conversion.
            if (Cnc.RegistryVar[4027] == 1)
            {
                gBlock = gBlock + " X" + this.OCB_AutoTool.ComponentProperty["lbl_ReferenceX.Caption"];
                gBlock = gBlock + " Y" + this.OCB_AutoTool.ComponentProperty["lbl_ReferenceY.Caption"];
            }
            // Example: mode 0, 4027 not 1, 4024 = 1 gives "G999001 Q0 P<workpiece> Z.. F.. H.. D..
            // I.. J.. K..;" with each value copied as text from the page.
            if (Cnc.RegistryVar[4024] == 1 || Cnc.RegistryVar[4024] == 0)
            {
                gBlock = gBlock + " P" + this.OCB_AutoTool.ComponentProperty["Inp_WorkPieceNo.Value"];
            }
            if (Cnc.RegistryVar[4024] == 3 || Cnc.RegistryVar[4024] == 4 )
            {
                gBlock = gBlock + " T" + this.OCB_AutoTool.ComponentProperty["Inp_ToolNo.Value"];
            }
            if (mode == 1)
            {
                gBlock = gBlock + " R" + Convert.ToString(Cnc.RegistryVar[4039]);
            }
            gBlock = gBlock + " Z" + this.OCB_AutoTool.ComponentProperty["Inp_RefZ.Value"];
            gBlock = gBlock + " F" + this.OCB_AutoTool.ComponentProperty["Inp_Feedrate.Value"];
            gBlock = gBlock + " H" + this.OCB_AutoTool.ComponentProperty["Inp_MinZCoord.Value"];
            gBlock = gBlock + " D" + this.OCB_AutoTool.ComponentProperty["Inp_Mode1.Value"];
            gBlock = gBlock + " I" + this.OCB_AutoTool.ComponentProperty["Inp_AirBlowOn.Value"];
            gBlock = gBlock + " J" + this.OCB_AutoTool.ComponentProperty["Inp_AirBlowOff.Value"];
            gBlock = gBlock + " K" + this.OCB_AutoTool.ComponentProperty["Inp_SafeZCoord.Value"];
            gBlock = gBlock + ";";
            // When MPG shift is usable, system variable 1883 is zeroed before the block is
            // executed.
            if (Machine.MPGShiftUsable)
            {
                Cnc.SystemVar[1, 1883] = 0.0;
            }
            Cnc.ExecuteBlocks(gBlock); 
        }
    }
}
