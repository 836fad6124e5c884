/*
 * Screen for finding a workpiece centre. It hosts one browser control that shows the auto page,
 * the manual two-point page or the three-point page, chosen by registry variables 4022 and 4023.
 * Actions registered in CreateScreen copy the live X/Y positions from R31/R32 into fixed PLC
 * registers. From these they compute midpoints, or a circle centre and radius, or they send a
 * G999000 block built from the page fields. Edits come in through OnRequestEdit, which switches
 * pages or stores the typed values in fields. Those fields are written back whenever the auto page
 * is reloaded.
 */
using Calleno.MMICommon.OBControl;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using System;
using System.Drawing;
using System.Windows.Forms;

//高速自动中心

namespace Calleno.MMICommon
{
    public class Scr_AutoCenter : ScreenBase
    {
        #region Field

        private OB_Extension OCB_AutoCenter;
        /// <summary>
        /// Name of the focused page component, set by OnFocusChanged; OnRequestEdit uses it to
        /// decide which value an edit changes.
        /// </summary>
        private string FocusField;
        //automatic process option for setting clear position
        private string InOutOption;
        /// <summary>
        /// Cached auto-page inputs, 0 until edited. They survive page reloads because On_Show and
        /// an Inp_Mode edit copy them back into the freshly loaded auto page.
        /// </summary>
        private double LengthCenter, WidthCenter, Feedrate, SafeZ, SaftHeight;

        #endregion Field

        #region Override Method

        public override void SetChildFocus()
        {
            OCB_AutoCenter.Focus();
        }

        #endregion Override Method

        public void SiblingPanelLearning(Panel LearnPanel)
        {
            Location = LearnPanel.Location;
            Size = LearnPanel.Size;
        }

        public void ParentPanelLearning(Panel LearnPanel)
        {
            Location = ReLayout.Point(0, 0);
            Size = LearnPanel.Size;
        }

        public override void ReadInputLine(string Value)
        {
            InputLineValue = Value;
            try
            {
                Convert.ToDouble(InputLineValue);
            }
            catch
            {
                InputLineValue = "";
            }
        }

        public override void ScreenKeyDown(Object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.F9)
            {
                RaiseShowHelp(this, new CncHelpEventArgs("HelpAutoCenter.htm", ""));
            }
            // Page Down and Page Up scroll the coordinate box of the browser control.
            if (e.KeyCode == Keys.Next)
            {
                OCB_AutoCenter.CoordBoxPageDown();
            }
            if (e.KeyCode == Keys.Prior)
            {
                OCB_AutoCenter.CoordBoxPageUp();
            }
        }

        public override void On_Load(object sender, EventArgs e)
        {
            OCB_AutoCenter.LoadPage_OB_Extension(Paths.Res.RePath(@"\Common\AppData\AutoCenter.xml"), true);
        }

        public override void On_Show(object sender, ActionEventArgs e)
        {
            // Page choice: 4022 nonzero gives the auto page; otherwise 4023 zero gives the manual
            // page and nonzero gives the three-point page. SwitchAutoCenterScreen and the Inp_Mode
            // edit use the same rule.
            if (Cnc.RegistryVar[4022] == 0)
            {
                if (Cnc.RegistryVar[4023] == 0)
                {
                    OCB_AutoCenter.LoadPage_OB_Extension(Paths.Res.RePath(@"\Common\AppData\ManualCenter.xml"), true);
                }
                else
                {
                    OCB_AutoCenter.LoadPage_OB_Extension(Paths.Res.RePath(@"\Common\AppData\ThreePtsCenter.xml"), true);
                }
            }
            else
            {
                // Reloading resets the page fields, so the cached values are written back
                // afterwards.
                OCB_AutoCenter.LoadPage_OB_Extension(Paths.Res.RePath(@"\Common\AppData\AutoCenter.xml"), true);
                OCB_AutoCenter.ComponentProperty["Inp_Length.Value"] = LengthCenter.ToString();
                OCB_AutoCenter.ComponentProperty["Inp_Width.Value"] = WidthCenter.ToString();
                OCB_AutoCenter.ComponentProperty["Inp_SafeDistance.Value"] = SaftHeight.ToString();
                OCB_AutoCenter.ComponentProperty["Inp_Feedrate.Value"] = Feedrate.ToString();
                OCB_AutoCenter.ComponentProperty["Inp_ZCoord.Value"] = SafeZ.ToString();
            }
            // Syncs the in/out option from the loaded page. Any value other than "0" or "1" leaves
            // the previous option in place.
            if (OCB_AutoCenter.ComponentProperty["Inp_OUTINMode.Value"] == "0")
            {
                InOutOption = "0";
            }
            else if (OCB_AutoCenter.ComponentProperty["Inp_OUTINMode.Value"] == "1")
            {
                InOutOption = "1";
            }
            OCB_AutoCenter.Focus();
            // Coordinate updates and refresh run only while the screen is shown; On_Hide turns
            // both off again.
            OCB_AutoCenter.UpdateCoordData(true);
            OCB_AutoCenter.RefreshEnabled = true;
        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            RaisePutHint(this, new HintEventArgs(""));
            OCB_AutoCenter.UpdateCoordData(false);
            OCB_AutoCenter.RefreshEnabled = false;
        }

        #region Structure

        public Scr_AutoCenter()
        {
            CreateScreen();
            PreLoad();
        }

        public override void InitComponent()
        {
            // Runs only until the screen counts as loaded, so the control is created and its
            // events wired once. Refresh starts disabled until On_Show.
            if (!isLoaded)
            {
                OCB_AutoCenter = new OB_Extension();
                AddBrowserControlIntoScreen(OCB_AutoCenter);
                OCB_AutoCenter.HStretch = ReLayout.HStretch;
                OCB_AutoCenter.VStretch = ReLayout.VStretch;
                OCB_AutoCenter.Location = new Point(0, 0);
                OCB_AutoCenter.Size = new Size(Width, Height);
                OCB_AutoCenter.BorderStyle = BorderStyle.None;
                OCB_AutoCenter.OnFocusChanged += OCB_AutoCenter_OnFocusChanged;
                OCB_AutoCenter.OnHintChanged += OCB_AutoCenter_OnHintChanged;
                OCB_AutoCenter.OnRequestEdit += OCB_AutoCenter_OnRequestEdit;
                OCB_AutoCenter.RefreshEnabled = false;
                OCB_AutoCenter.BringToFront();
                On_Load(this, null);
            }
        }

        /// <summary>
        /// Sets the layout size and maps each browser action name to its handler; the names must
        /// match the actions used by the page XML files.
        /// </summary>
        private void CreateScreen()
        {
            ClientSize = ReLayout.Size(724, 410);
            ScreenName = "Scr_AutoCenter";
            AddAction("DoAutoCenter", SwitchAutoCenterScreen);
            AddAction("DoTeachPx1", DoTeachPx1);
            AddAction("DoTeachPx2", DoTeachPx2);
            AddAction("DoTeachPy1", DoTeachPy1);
            AddAction("DoTeachPy2", DoTeachPy2);
            AddAction("DoAutoCenterStart", DoAutoCenterStart);
            AddAction("DoZSafeHeightTeach", DoZSafeHeightTeach);
            AddAction("DoTeach3PtsP1", DoTeach3PtsP1);
            AddAction("DoTeach3PtsP2", DoTeach3PtsP2);
            AddAction("DoTeach3PtsP3", DoTeach3PtsP3);
            AddAction("Do3PtsCenterResult", Do3PtsCenterResult);
        }

        #endregion Structure

        #region Action Event

        private void SwitchAutoCenterScreen(object sender, EventArgs e)
        {
            // Tells the host which menu to show for the active centering mode, then switches the
            // screen.
            if (Cnc.RegistryVar[4022] == 0)
            {
                if (Cnc.RegistryVar[4023] == 0)
                {
                    RaiseChangeFenu(this, new HintEventArgs("ManualCenter"));
                }
                else
                {
                    RaiseChangeFenu(this, new HintEventArgs("ThreePtsCenter"));
                }
            }
            else
            {
                RaiseChangeFenu(this, new HintEventArgs("AutoCenter"));
            }
            RaiseSwitchScreen(this, false);
            if ( Machine.isNewMMI && Machine.is8KeyFenu)
            {
                FavorInfo.ChangeFavorBtn();
            }
        }

        #endregion Action Event

        #region DenomControl Event & Data

        /// <summary>
        /// Needs the X homed bit (SBit 16). Stores the current X (R31) as the first X point in
        /// R1024. The midpoint in R1026 is recomputed from both X points each time either one is
        /// taught, so the points can be taught in any order.
        /// </summary>
        private void DoTeachPx1(object sender, EventArgs e)
        {
            if (Cnc.PLC.SBit[16] == 0)
            {
                ShowMessageBox.Show("X " + ResMap.Lookup("MMI::Axis::Not_Home"), ResMap.Lookup("MMI::AutoCenter::Title"));
                return;
            }
            Cnc.PLC.RRegister[1024] = Cnc.PLC.RRegister[31]; //X1
            Cnc.PLC.RRegister[1026] = (Cnc.PLC.RRegister[1024] + Cnc.PLC.RRegister[1025]) / 2;
        }

        private void DoTeachPx2(object sender, EventArgs e)
        {
            if (Cnc.PLC.SBit[16] == 0)
            {
                ShowMessageBox.Show("X " + ResMap.Lookup("MMI::Axis::Not_Home"), ResMap.Lookup("MMI::AutoCenter::Title"));
                return;
            }
            Cnc.PLC.RRegister[1025] = Cnc.PLC.RRegister[31]; //X2
            Cnc.PLC.RRegister[1026] = (Cnc.PLC.RRegister[1024] + Cnc.PLC.RRegister[1025]) / 2;
        }

        /// <summary>
        /// Same as the X teach but for Y: checks the homed bit SBit 17, takes R32, and writes point
        /// R1027 and midpoint R1029.
        /// </summary>
        private void DoTeachPy1(object sender, EventArgs e)
        {
            if (Cnc.PLC.SBit[17] == 0)
            {
                ShowMessageBox.Show("Y " + ResMap.Lookup("MMI::Axis::Not_Home"), ResMap.Lookup("MMI::AutoCenter::Title"));
                return;
            }
            Cnc.PLC.RRegister[1027] = Cnc.PLC.RRegister[32]; //Y1
            Cnc.PLC.RRegister[1029] = (Cnc.PLC.RRegister[1027] + Cnc.PLC.RRegister[1028]) / 2;
        }

        private void DoTeachPy2(object sender, EventArgs e)
        {
            if (Cnc.PLC.SBit[17] == 0)
            {
                ShowMessageBox.Show("Y " + ResMap.Lookup("MMI::Axis::Not_Home"), ResMap.Lookup("MMI::AutoCenter::Title"));
                return;
            }
            Cnc.PLC.RRegister[1028] = Cnc.PLC.RRegister[32]; //Y2
            Cnc.PLC.RRegister[1029] = (Cnc.PLC.RRegister[1027] + Cnc.PLC.RRegister[1028]) / 2;
        }

        /// <summary>
        /// Needs X and Y homed and the CNC in Auto mode. The block is built from the page text, for
        /// example "G999000 I100 J50 H5 F1000 Z-10 P0".
        /// </summary>
        private void DoAutoCenterStart(object sender, EventArgs e)
        {
            if (Cnc.PLC.SBit[16] == 0 || Cnc.PLC.SBit[17] == 0)
            {
                ShowMessageBox.Show("X or Y " + ResMap.Lookup("MMI::Axis::Not_Home"), ResMap.Lookup("MMI::AutoCenter::Title"));
                return;
            }
            if (Cnc.State.CncMode != Cnc.ECncMode.Auto)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AutoCenter::NotInAuto"), ResMap.Lookup("MMI::AutoCenter::Title"));
                return;
            }
            //the G999000 input also needs the safe height
            string Ex = "G999000";
            Ex += " I" + OCB_AutoCenter.ComponentProperty["Inp_Length.Value"];
            Ex += " J" + OCB_AutoCenter.ComponentProperty["Inp_Width.Value"];
            Ex += " H" + OCB_AutoCenter.ComponentProperty["Inp_SafeDistance.Value"];
            Ex += " F" + OCB_AutoCenter.ComponentProperty["Inp_Feedrate.Value"];
            Ex += " Z" + OCB_AutoCenter.ComponentProperty["Inp_ZCoord.Value"];
            Ex += " P" + InOutOption.ToString();
            Cnc.ExecuteBlocks(Ex);
        }

        /// <summary>
        /// Needs Z homed (SBit 18) and a Yes on the confirmation dialog before it changes anything.
        /// </summary>
        private void DoZSafeHeightTeach(object sender, EventArgs e)
        {
            if (Cnc.PLC.SBit[18] == 0)
            {
                ShowMessageBox.Show("Z " + ResMap.Lookup("MMI::Axis::Not_Home"), ResMap.Lookup("MMI::AutoCenter::Title"));
                return;
            }
            MMI_MessageBox.InputButton button = MMI_MessageBox.InputButton.YesNo;
            if (ShowMessageBox.Show(ResMap.Lookup("MMI::AutoCenter::DoCoordSet"), ResMap.Lookup("MMI::AutoCenter::Title")
                , button) == DialogResult.Yes)
            {
                // The raw machine position is scaled by the axis decimal digits; for example,
                // 123456 with 3 digits gives 123.456.
                double Coord = Cnc.State[(int)StateItem.MachinePosition_Z] / Math.Pow(10, Cnc.State[(int)StateItem.AxisDecimalDigit]);
                OCB_AutoCenter.ComponentProperty["Inp_ZCoord.Value"] = Coord.ToString("0.000");
                // Read back from the formatted text, so SafeZ matches the three-decimal value
                // shown on the page.
                SafeZ = Convert.ToDouble(OCB_AutoCenter.ComponentProperty["Inp_ZCoord.Value"]);
            }
        }

        /// <summary>
        /// The three-point teaches store X and Y pairs in R5910 to R5915 in the order P1X, P1Y,
        /// P2X, P2Y, P3X, P3Y, which Do3PtsCenterResult reads as six consecutive values.
        /// </summary>
        private void DoTeach3PtsP1(object sender, EventArgs e)
        {
            if (Cnc.PLC.SBit[16] == 0 || Cnc.PLC.SBit[17] == 0)
            {
                ShowMessageBox.Show("X or Y " + ResMap.Lookup("MMI::Axis::Not_Home"), ResMap.Lookup("MMI::AutoCenter::Title"));
                return;
            }
            Cnc.PLC.RRegister[5910] = Cnc.PLC.RRegister[31]; //P1X
            Cnc.PLC.RRegister[5911] = Cnc.PLC.RRegister[32]; //P1Y
        }

        private void DoTeach3PtsP2(object sender, EventArgs e)
        {
            if (Cnc.PLC.SBit[16] == 0 || Cnc.PLC.SBit[17] == 0)
            {
                ShowMessageBox.Show("X or Y " + ResMap.Lookup("MMI::Axis::Not_Home"), ResMap.Lookup("MMI::AutoCenter::Title"));
                return;
            }
            Cnc.PLC.RRegister[5912] = Cnc.PLC.RRegister[31]; //P2X
            Cnc.PLC.RRegister[5913] = Cnc.PLC.RRegister[32]; //P2Y
        }

        private void DoTeach3PtsP3(object sender, EventArgs e)
        {
            if (Cnc.PLC.SBit[16] == 0 || Cnc.PLC.SBit[17] == 0)
            {
                ShowMessageBox.Show("X or Y " + ResMap.Lookup("MMI::Axis::Not_Home"), ResMap.Lookup("MMI::AutoCenter::Title"));
                return;
            }
            Cnc.PLC.RRegister[5914] = Cnc.PLC.RRegister[31]; //P3X
            Cnc.PLC.RRegister[5915] = Cnc.PLC.RRegister[32]; //P3Y
        }

        /// <summary>
        /// Computes the centre of the circle through the three taught points. For (0,0), (2,0),
        /// (0,2): unit = -4, X0 = -8/-8 = 1 and Y0 = 1. R0 = sqrt(2), which rounds to 1. The centre
        /// goes into the same registers as the two-point midpoints (R1026, R1029), and the radius
        /// into R5916.
        /// </summary>
        private void Do3PtsCenterResult(object sender, EventArgs e)
        {
            int[] PPoint = Cnc.PLC.RRegister.Dump(5910, 6);
            double X1 = PPoint[0];
            double Y1 = PPoint[1];

            double X2 = PPoint[2];
            double Y2 = PPoint[3];

            double X3 = PPoint[4];
            double Y3 = PPoint[5];

            // unit is zero when the points lie on one line. The division then yields infinity or
            // NaN, Convert.ToInt32 throws, and the catch shows the points-in-line message.
            double unit = X1 * (Y3 - Y2) + X2 * (Y1 - Y3) + X3 * (Y2 - Y1);
            int X0, Y0, R0;
            try
            {
                X0 = Convert.ToInt32(((Y2 - Y1) * (Math.Pow(X3, 2) - Math.Pow(X1, 2) + (Math.Pow(Y3, 2) - Math.Pow(Y1, 2))) -
                (Y3 - Y1) * (Math.Pow(X2, 2) - Math.Pow(X1, 2) + (Math.Pow(Y2, 2) - Math.Pow(Y1, 2))))
                / (2 * unit));
                Y0 = Convert.ToInt32(((X1 - X2) * (Math.Pow(X3, 2) - Math.Pow(X1, 2) + (Math.Pow(Y3, 2) - Math.Pow(Y1, 2))) -
                (X1 - X3) * (Math.Pow(X2, 2) - Math.Pow(X1, 2) + (Math.Pow(Y2, 2) - Math.Pow(Y1, 2))))
                / (2 * unit));
                // The radius uses the rounded centre, so it can differ slightly from the exact
                // distance.
                R0 = Convert.ToInt32(Math.Sqrt(Math.Pow((X0 - X1), 2) + Math.Pow((Y0 - Y1), 2)));

                Cnc.PLC.RRegister[1026] = X0;
                Cnc.PLC.RRegister[1029] = Y0;
                Cnc.PLC.RRegister[5916] = R0;
            }
            catch
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::ManualCenter::PointInLine"));
            }
        }

        #endregion DenomControl Event & Data

        #region MessageBox Event

        protected override void OnResize(EventArgs e)
        {
            Rectangle LayoutBound = this.GetClientRect();
            // ClientSize is set in CreateScreen before the control exists, so resizing can happen
            // while it is still null.
            if (OCB_AutoCenter != null)
            {
                OCB_AutoCenter.Location = new Point(LayoutBound.X, LayoutBound.Y);
                OCB_AutoCenter.Size = new Size(LayoutBound.Width, LayoutBound.Height);
            }
            base.OnResize(e);
        }

        private void OCB_AutoCenter_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            RaisePutHint(this, new HintEventArgs(OCB_AutoCenter.HintLine));
        }

        private void OCB_AutoCenter_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            FocusField = e.ComponentName;
        }

        /// <summary>
        /// Applies an edit to the focused field. bHandled is set first, so a failed permission
        /// check still counts as handled.
        /// </summary>
        private void OCB_AutoCenter_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            try
            {
                e.bHandled = true;
                RaiseReadInputLine(this, this);
                if (!AuthoManager.CheckActionValid("EditAutoCenter"))
                {
                    return;
                }
                switch (FocusField)
                {
                    case "Inp_Mode":
                        {
                            // Changing the mode reloads the matching page, then resets the menu
                            // and re-runs DoAutoCenter so the menu follows the new mode.
                            Cnc.RegistryVar[4022] = Utility.IntParse(InputLineValue);
                            if (Cnc.RegistryVar[4022] == 0)
                            {
                                if (Cnc.RegistryVar[4023] == 0)
                                {
                                    OCB_AutoCenter.LoadPage_OB_Extension(Paths.Res.RePath(@"\Common\AppData\ManualCenter.xml"), true);
                                }
                                else
                                {
                                    OCB_AutoCenter.LoadPage_OB_Extension(Paths.Res.RePath(@"\Common\AppData\ThreePtsCenter.xml"), true);
                                }
                            }
                            else
                            {
                                OCB_AutoCenter.LoadPage_OB_Extension(Paths.Res.RePath(@"\Common\AppData\AutoCenter.xml"), true);
                                OCB_AutoCenter.ComponentProperty["Inp_Length.Value"] = LengthCenter.ToString();
                                OCB_AutoCenter.ComponentProperty["Inp_Width.Value"] = WidthCenter.ToString();
                                OCB_AutoCenter.ComponentProperty["Inp_SafeDistance.Value"] = SaftHeight.ToString();
                                OCB_AutoCenter.ComponentProperty["Inp_Feedrate.Value"] = Feedrate.ToString();
                                OCB_AutoCenter.ComponentProperty["Inp_ZCoord.Value"] = SafeZ.ToString();
                            }
                            RaiseChangeFenu(this, new HintEventArgs(".."));
                            RaiseBrowserAction(this, new ActionEventArgs("DoAutoCenter"));
                        }
                        break;
                    case "Inp_OUTINMode":
                        {
                            // With 4022 exactly 1 (auto page) only the in/out option changes.
                            // Otherwise the value picks the manual (0) or three-point (1)
                            // sub-mode, stores it in 4023 and reloads that page.
                            if (Cnc.RegistryVar[4022] == 1)
                            {
                                if (InputLineValue == "0")
                                {
                                    InOutOption = "0";
                                }
                                if (InputLineValue == "1")
                                {
                                    InOutOption = "1";
                                }
                                OCB_AutoCenter.ComponentProperty["Inp_OUTINMode.Value"] = InOutOption.ToString();
                            }
                            else
                            {
                                if (InputLineValue == "0")
                                {
                                    InOutOption = "0";
                                    Cnc.RegistryVar[4023] = 0;
                                    OCB_AutoCenter.LoadPage_OB_Extension(Paths.Res.RePath(@"\Common\AppData\ManualCenter.xml"), true);
                                    RaiseChangeFenu(this, new HintEventArgs(".."));
                                    RaiseBrowserAction(this, new ActionEventArgs("DoAutoCenter"));
                                }
                                if (InputLineValue == "1")
                                {
                                    InOutOption = "1";
                                    Cnc.RegistryVar[4023] = 1;
                                    OCB_AutoCenter.LoadPage_OB_Extension(Paths.Res.RePath(@"\Common\AppData\ThreePtsCenter.xml"), true);
                                    RaiseChangeFenu(this, new HintEventArgs(".."));
                                    RaiseBrowserAction(this, new ActionEventArgs("DoAutoCenter"));
                                }
                                OCB_AutoCenter.ComponentProperty["Inp_OUTINMode.Value"] = InOutOption.ToString();
                            }
                        }
                        break;
                    case "Inp_Length":
                        {
                            LengthCenter = Convert.ToDouble(InputLineValue);
                            OCB_AutoCenter.ComponentValue[FocusField] = LengthCenter;
                            break;
                        }
                    case "Inp_Width":
                        {
                            WidthCenter = Convert.ToDouble(InputLineValue);
                            OCB_AutoCenter.ComponentValue[FocusField] = WidthCenter;
                            break;
                        }
                    case "Inp_SafeDistance":
                        {
                            SaftHeight = Convert.ToDouble(InputLineValue);
                            OCB_AutoCenter.ComponentValue[FocusField] = SaftHeight;
                            break;
                        }
                    case "Inp_Feedrate":
                        {
                            Feedrate = Convert.ToDouble(InputLineValue);
                            OCB_AutoCenter.ComponentValue[FocusField] = Feedrate;
                            break;
                        }
                    case "Inp_ZCoord":
                        {
                            SafeZ = Convert.ToDouble(InputLineValue);
                            OCB_AutoCenter.ComponentValue[FocusField] = SafeZ;
                            break;
                        }
                    default:
                        // Unknown fields are passed back unhandled so the browser control handles
                        // the edit itself.
                        e.bHandled = false;
                        break;
                }
                OCB_AutoCenter.Focus();
            }
            catch { }
        }

        #endregion MessageBox Event
    }
}
