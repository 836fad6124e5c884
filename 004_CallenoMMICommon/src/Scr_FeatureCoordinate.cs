/*
 * Builds a tilted feature coordinate system and, once the operator confirms, sends it to the CNC
 * as a G68.2 block. It supports four input modes, selected by the CoordCase registry value: three
 * points, a tool normal plus an angle, Euler angles, or two vectors. InitComponent creates the
 * browser page and a 100 ms timer. DoSetupCoord copies the live machine position into the registry
 * slot of the focused field. DoCompleteSetup runs GetFeatureAxis, then SolveEulerAngle, then
 * offsets the origin by the tool radius. The axes, the failure flag and the angles are shared
 * fields, so these three steps must run in that order.
 */
using System;
using System.Windows.Forms;
using Calleno.OpenCNC;
using static Calleno.OpenCNC.Cnc;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.OBControl;
using System.Threading;

namespace Calleno.MMICommon
{
    public class Scr_FeatureCoordinate : ScreenBase
    {
        private OB_Extension OCB_FeatureCoordinate;
        /// <summary>
        /// Name of the browser component that last had focus, set by the focus-changed event;
        /// DoSetupCoord uses it to pick which registry slots receive the captured position.
        /// </summary>
        private string FocusField;
        /// <summary>
        /// Feature frame axes written by GetFeatureAxis and read by SolveEulerAngle and
        /// DoCompleteSetup. They keep their last values between calls, because some modes leave
        /// them untouched.
        /// </summary>
        private Vector3D FeatureAxisX;
        private Vector3D FeatureAxisY;
        private Vector3D FeatureAxisZ;
        private Vector3D FeatureOrigin;
        /// <summary>
        /// Unit vector picked from Cnc.Param[3002] in GetActualZAxis. It is read once, at
        /// initialization.
        /// </summary>
        private Vector3D ActualZAxis;
        /// <summary>
        /// Rotation angles in degrees, put into the I, J and K words of the G68.2 block.
        /// </summary>
        private double Euler1;
        private double Euler2;
        private double Euler3;
        /// <summary>
        /// One-based axis numbers found by GetRotaryAxisID. If no axis matches, each keeps its
        /// previous value, starting at 0.
        /// </summary>
        int MasterRotaryAxis;
        int SlaveRotaryAxis;
        private string ExeBlockString;
        /// <summary>
        /// Set by each GetFeatureAxis case. DoCompleteSetup skips the Euler step and the G68.2
        /// block when it is true.
        /// </summary>
        private bool GetFeatureAxisFail;
        private System.Windows.Forms.Timer tmr_100ms;
        /// <summary>
        /// CoordCase value of the page currently loaded. The timer compares it with the registry to
        /// detect a mode change.
        /// </summary>
        private int GuidanceMode;

        public override void SetChildFocus()
        {
            if(OCB_FeatureCoordinate != null)
            {
                OCB_FeatureCoordinate.Focus();
            }
        }

        public Scr_FeatureCoordinate()
        {
            // CreateScreen registers the action handlers by name before PreLoad runs.
            CreateScreen();
            PreLoad();
        }

        public override void InitComponent()
        {
            // isLoaded makes this setup run once. On_Load is called last because it needs
            // OCB_FeatureCoordinate to exist already.
            if(!isLoaded)
            {
                OCB_FeatureCoordinate = new OB_Extension();
                AddBrowserControlIntoScreen(OCB_FeatureCoordinate);
                OCB_FeatureCoordinate.HStretch = Tools.ReLayout.HStretch;
                OCB_FeatureCoordinate.VStretch = Tools.ReLayout.VStretch;
                OCB_FeatureCoordinate.Location = Tools.ReLayout.Point(0, 0);
                OCB_FeatureCoordinate.Size = Tools.ReLayout.Size(Width, Height);
                OCB_FeatureCoordinate.BorderStyle = System.Windows.Forms.BorderStyle.None;
                OCB_FeatureCoordinate.OnHintChanged += new OCBrowser.HintChangedEventHandler(OCB_FeatureCoordinate_OnHintChanged);              
                OCB_FeatureCoordinate.OnFocusChanged += new OCBrowser.BrowserEventHandler(OCB_FeatureCoordinate_OnFocusChanged);
                // Refresh and the timer stay off until On_Show enables them.
                OCB_FeatureCoordinate.RefreshEnabled = false;

                tmr_100ms = new System.Windows.Forms.Timer();
                tmr_100ms.Enabled = false;
                tmr_100ms.Interval = 100;
                tmr_100ms.Tick += new EventHandler(tmr_100ms_Tick);

                // Rotary axis IDs are resolved here and again on each G43 capture. ActualZAxis is
                // resolved only here.
                GetRotaryAxisID();
                GetActualZAxis();
                On_Load(this, null);

                isLoaded = true;             
            }
           
        }

        private void CreateScreen()
        {
            ClientSize = Tools.ReLayout.Size(724, 410);
            ScreenName = "Scr_FeatureCoordinate";
            // Action names bind toolbar or page commands to the handlers below.
            AddAction("DoSetupCoord", new DoActionHandler(DoSetupCoord));
            AddAction("DoCompleteSetup", new DoActionHandler(DoCompleteSetup));
            AddAction("DoCancelFeature", new DoActionHandler(DoCancelFeature));
            AddAction("ShowMenuFeatureCoord", new DoActionHandler(SwitchFeatureCoordScreen)); 
        }

        protected override void OnResize(EventArgs e)
        {
            System.Drawing.Rectangle rect = GetClientRect();
            // OnResize can fire before InitComponent creates the browser, hence the null check.
            if (OCB_FeatureCoordinate != null)
            {
                OCB_FeatureCoordinate.Location = new System.Drawing.Point(rect.X, rect.Y);
                OCB_FeatureCoordinate.Size = new System.Drawing.Size(rect.Width, rect.Height);
            }
            base.OnResize(e);
        }

        void OCB_FeatureCoordinate_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            RaisePutHint(this, new HintEventArgs(OCB_FeatureCoordinate.HintLine));
        }

        void OCB_FeatureCoordinate_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        { 
            FocusField = e.ComponentName;
        }

        void DoSetupCoord(object sender, EventArgs e)
        {
            // Capturing is only allowed while the CNC reports coordinate state 69, meaning no
            // feature coordinate is active.
            if(Cnc.State[(int)StateDef.Idx.CoordSystem] != 69)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::FeatureCoordinate::BackToG69"));
                return;
            }
            // Origin fields capture into the CoordOrg slots. Point2 fields capture into CoordP1
            // and Point3 fields into CoordP2, so the page's point numbering is one ahead of the
            // registry's. Any other focus does nothing.
            if(FocusField == "Inp_OriginX" || FocusField == "Inp_OriginY" || FocusField == "Inp_OriginZ")
            {
                SetToolTipLocation((int)RegistryDef.Idx.CoordOrgX, (int)RegistryDef.Idx.CoordOrgY, (int)RegistryDef.Idx.CoordOrgZ);                
                return;
            }
            if(FocusField == "Inp_Point2X" || FocusField == "Inp_Point2Y" || FocusField == "Inp_Point2Z")
            {
                SetToolTipLocation((int)RegistryDef.Idx.CoordP1X, (int)RegistryDef.Idx.CoordP1Y, (int)RegistryDef.Idx.CoordP1Z);                
                return;
            }
            if (FocusField == "Inp_Point3X" || FocusField == "Inp_Point3Y" || FocusField == "Inp_Point3Z")
            {
                SetToolTipLocation((int)RegistryDef.Idx.CoordP2X, (int)RegistryDef.Idx.CoordP2Y, (int)RegistryDef.Idx.CoordP2Z);                
            }
        }

        void DoCompleteSetup(object sender, EventArgs e)
        {
            MMI_MessageBox.InputButton button = MMI_MessageBox.InputButton.YesNo;
            // GetFeatureAxis fills the axes and GetFeatureAxisFail. It has already shown its own
            // message on failure, so nothing further is shown here.
            GetFeatureAxis();
            if(!GetFeatureAxisFail)
            {
                SolveEulerAngle();
                try
                {
                    // If the tool lookup or the radius calculation throws, the catch uses the
                    // captured origin without any radius offset.
                    OpenCNC.Cnc.TMillTool currentTool = OpenCNC.Cnc.ToolTable.Mill[Cnc.State[(int)StateDef.Idx.CurrentToolNum]];
                    // Moves the origin back along the feature Z axis by the effective radius
                    // (geometry minus wear). For example, raw CoordOrgZ 30000 gives 30.0; with Z =
                    // (0,0,1), geometry 5 and wear 0.2, the origin Z becomes 30 - 4.8 = 25.2.
                    FeatureOrigin.X = Cnc.RegistryVar[(int)RegistryDef.Idx.CoordOrgX] / 1000.0 - FeatureAxisZ.X * (currentTool.RadiusGeometry - currentTool.RadiusWear);
                    FeatureOrigin.Y = Cnc.RegistryVar[(int)RegistryDef.Idx.CoordOrgY] / 1000.0 - FeatureAxisZ.Y * (currentTool.RadiusGeometry - currentTool.RadiusWear);
                    FeatureOrigin.Z = Cnc.RegistryVar[(int)RegistryDef.Idx.CoordOrgZ] / 1000.0 - FeatureAxisZ.Z * (currentTool.RadiusGeometry - currentTool.RadiusWear);
                }
                catch
                {
                    FeatureOrigin.X = Cnc.RegistryVar[(int)RegistryDef.Idx.CoordOrgX] / 1000.0;
                    FeatureOrigin.Y = Cnc.RegistryVar[(int)RegistryDef.Idx.CoordOrgY] / 1000.0;
                    FeatureOrigin.Z = Cnc.RegistryVar[(int)RegistryDef.Idx.CoordOrgZ] / 1000.0;                    
                }

                // Each value is written with three decimals. For the example above the block reads
                // "G68.2 X… Y… Z25.200 I… J… K…".
                ExeBlockString = "G68.2 X" + FeatureOrigin.X.ToString("0.000");
                ExeBlockString += " Y" + FeatureOrigin.Y.ToString("0.000");
                ExeBlockString += " Z" + FeatureOrigin.Z.ToString("0.000");
                ExeBlockString += " I" + Euler1.ToString("0.000") 
                    + " J" + Euler2.ToString("0.000") 
                    + " K" + Euler3.ToString("0.000");
                String confirm = ResMap.Lookup("MMI::FeatureCoordinate::ConfirmTransform");
                String confirmTitle = ResMap.Lookup("MMI::FeatureCoordinate::ConfirmTitle");
                // The block is executed only on Yes. No, or closing the box, leaves the CNC
                // unchanged.
                if (ShowMessageBox.Show(confirm, confirmTitle, button) == DialogResult.Yes)
                {
                    Cnc.ExecuteBlocks(ExeBlockString);
                }
            }
        }
        void DoCancelFeature(object sender, EventArgs e)
        {            
            // Cancels the feature coordinate. No confirmation is asked and no state is checked.
            Cnc.ExecuteBlocks("G69");
        }
        void SwitchFeatureCoordScreen(object sender, EventArgs e)
        {
            RaiseSwitchScreen(this,false);
        }
        private void SetToolTipLocation(int X, int Y, int Z)
        {
            // Under G43.4 the PLC position registers are copied as they are. Under G43 the copy
            // happens only when both rotary axes' command registers are zero. Any other mode asks
            // the operator to choose a tool.
            if (Cnc.State[(int)StateDef.Idx.RadiusComp] == (int)StateDef.RadiusComp.G43004)
            {
                Cnc.RegistryVar[X] = Cnc.PLC.RRegister[(int)PLC.DecodeReg.PosX];
                Cnc.RegistryVar[Y] = Cnc.PLC.RRegister[(int)PLC.DecodeReg.PosY];
                Cnc.RegistryVar[Z] = Cnc.PLC.RRegister[(int)PLC.DecodeReg.PosZ];
            }               
            else if (Cnc.State[(int)StateDef.Idx.RadiusComp] == (int)StateDef.RadiusComp.G43)
            {
                // Axis IDs are recomputed so that parameter changes since load are seen before the
                // command registers are indexed.
                GetRotaryAxisID();
                // Each rotary axis's register sits at its one-based axis number plus
                // CommandOffset.
                if (Cnc.PLC.RRegister[MasterRotaryAxis + (int)PLC.PLCNotify.CommandOffset] == 0 &&
                   Cnc.PLC.RRegister[SlaveRotaryAxis + (int)PLC.PLCNotify.CommandOffset] == 0)
                {
                    Cnc.RegistryVar[X] = Cnc.PLC.RRegister[(int)PLC.DecodeReg.PosX];
                    Cnc.RegistryVar[Y] = Cnc.PLC.RRegister[(int)PLC.DecodeReg.PosY];
                    Cnc.RegistryVar[Z] = Cnc.PLC.RRegister[(int)PLC.DecodeReg.PosZ];
                }
                else//角度歸零時不可抓取
                {                    
                    ShowMessageBox.Show(ResMap.Lookup("MMI::FeatureCoordinate::PostureNotReady"));
                }
            }
            else
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::FeatureCoordinate::ChooseTool"));
            }
        }
        private void GetActualZAxis()
        {
            // Parameter 3002 picks the machine axis used as ActualZAxis. Any unlisted value falls
            // back to Z.
            switch (Cnc.Param[3002])
            {
                case (int)MachineDef.RotaryAxisReference.X:
                    ActualZAxis = new Vector3D(1, 0, 0);
                    break;
                case (int)MachineDef.RotaryAxisReference.Y:
                    ActualZAxis = new Vector3D(0, 1, 0);
                    break;
                case (int)MachineDef.RotaryAxisReference.Z:
                    ActualZAxis = new Vector3D(0, 0, 1);
                    break;
                default:
                    ActualZAxis = new Vector3D(0, 0, 1);
                    break;
            }
        }
        private void GetRotaryAxisID()
        {
            // The channel's master and slave rotary basis parameters, compared below against axis
            // type codes offset by 3.
            int[] RefAxis = new int[2] { Cnc.Param[(int)ChannelParamDef.Idx.MasterRotaryBasisAxis],
                                           Cnc.Param[(int)ChannelParamDef.Idx.SlaveRotaryBasisAxis] };
            const int MASTER_AXIS_TYPE = 0;
            const int SLAVE_AXIS_TYPE = 1;
            const int NON_SPECIFIED = 0;
            const int BASE_AXIS = 0;
            // minNum starts above any two-digit axis number, so the first matching axis always
            // wins at first.
            int minNum = 100;
            for (int i = 0; i < 16; i++)
            {
                // AxisName is read as type × 100 + number. For example, 401 has type 4 and number
                // 1, and matches a basis parameter of 1 (1 + 3 = 4). Only axes with a nonzero
                // AxisCorrespond count. The smallest number wins, and number 0 ends the search
                // early because nothing can be smaller.
                if (((Machine.Param.AxisName[i] - Machine.Param.AxisName[i] % 100) / 100 == (RefAxis[MASTER_AXIS_TYPE] + 3)) 
                    && (Machine.Param.AxisName[i] % 100 < minNum) && (Machine.Param.AxisCorrespond[i] != NON_SPECIFIED))
                {
                    //找出同類轉軸中號碼最小的軸
                    minNum = Machine.Param.AxisName[i] % 100;
                    MasterRotaryAxis = i + 1;//軸號從1開始                               
                    if (minNum == BASE_AXIS) break;
                }
            }
            // The reset lets the slave search start fresh, independent of the master result.
            minNum = 100;
            for (int i = 0; i < 16; i++)
            {
                if (((Machine.Param.AxisName[i] - Machine.Param.AxisName[i] % 100) / 100 == (RefAxis[SLAVE_AXIS_TYPE] + 3)) 
                    && (Machine.Param.AxisName[i] % 100 < minNum) && (Machine.Param.AxisCorrespond[i] != NON_SPECIFIED))
                {
                    //找出同類轉軸中號碼最小的軸
                    minNum = Machine.Param.AxisName[i] % 100;
                    SlaveRotaryAxis = i + 1;//軸號從1開始
                    if (minNum == BASE_AXIS) break;
                }
            }           
        }
        /// <summary>
        /// Turns the registry inputs for the current CoordCase into three axis vectors and sets
        /// GetFeatureAxisFail. Registry lengths are divided by 1000, so 12345 becomes 12.345. Case
        /// 2 and unknown modes leave the axes as they were and clear the flag. Every path,
        /// including the failure breaks, ends by normalizing all three axes.
        /// </summary>
        private void GetFeatureAxis()
        {
            switch(Cnc.RegistryVar[(int)RegistryDef.Idx.CoordCase])
            {
                // Three-point mode: X points from the origin toward P1, and P2 only fixes the
                // plane. Z is X × P2-direction, and Y = Z × X completes a right-handed frame.
                case 0:
                    FeatureAxisX.X = Convert.ToDouble(Cnc.RegistryVar[(int)RegistryDef.Idx.CoordP1X] -
                                        Cnc.RegistryVar[(int)RegistryDef.Idx.CoordOrgX]) / 1000.0;
                    FeatureAxisX.Y = Convert.ToDouble(Cnc.RegistryVar[(int)RegistryDef.Idx.CoordP1Y] -
                                        Cnc.RegistryVar[(int)RegistryDef.Idx.CoordOrgY]) / 1000.0;
                    FeatureAxisX.Z = Convert.ToDouble(Cnc.RegistryVar[(int)RegistryDef.Idx.CoordP1Z] -
                                        Cnc.RegistryVar[(int)RegistryDef.Idx.CoordOrgZ]) / 1000.0;
                    FeatureAxisX = FeatureAxisX.Normalize();
                    Vector3D v2;
                    v2.X = Convert.ToDouble(Cnc.RegistryVar[(int)RegistryDef.Idx.CoordP2X] -
                                        Cnc.RegistryVar[(int)RegistryDef.Idx.CoordOrgX]) / 1000.0;
                    v2.Y = Convert.ToDouble(Cnc.RegistryVar[(int)RegistryDef.Idx.CoordP2Y] -
                                        Cnc.RegistryVar[(int)RegistryDef.Idx.CoordOrgY]) / 1000.0;
                    v2.Z = Convert.ToDouble(Cnc.RegistryVar[(int)RegistryDef.Idx.CoordP2Z] -
                                        Cnc.RegistryVar[(int)RegistryDef.Idx.CoordOrgZ]) / 1000.0;
                    // Both directions are normalized first, so the zero test depends only on
                    // direction, not on how far the points lie from the origin.
                    v2 = v2.Normalize();
                    // A zero cross product, which would give NaN axes, rejects points collinear
                    // with the origin, on one side of it or on both.
                    if ((FeatureAxisX * v2).Length == 0)
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::FeatureCoordinate::PointsCoLinear"));
                        GetFeatureAxisFail = true;
                    }
                    else
                    {
                        FeatureAxisZ = FeatureAxisX * v2;
                        FeatureAxisY = FeatureAxisZ * FeatureAxisX;
                        GetFeatureAxisFail = false;
                    }
                    break;
                case 1:
                    // Tool mode: the normal vector comes from system variable group 1 and becomes
                    // the feature Z axis.
                    FeatureAxisZ.X = Convert.ToDouble(Cnc.SystemVar[1,(int)SysVarDef.Idx.NormalVecp_X]);
                    FeatureAxisZ.Y = Convert.ToDouble(Cnc.SystemVar[1, (int)SysVarDef.Idx.NormalVecp_Y]);
                    FeatureAxisZ.Z = Convert.ToDouble(Cnc.SystemVar[1, (int)SysVarDef.Idx.NormalVecp_Z]);
                    // Each test normalizes a copy and compares exactly with 1. An axis-aligned
                    // normal then gets a fixed X/Y frame, because ActualZAxis × Z in the else
                    // branch would be zero when Z is parallel to ActualZAxis. A normal of -1 along
                    // an axis falls through to the else branch, which refuses one opposite to
                    // ActualZAxis.
                    if (FeatureAxisZ.Normalize().X == 1)
                    {
                        FeatureAxisX.X = 0; FeatureAxisX.Y = 1; FeatureAxisX.Z = 0;
                        FeatureAxisY.X = 0; FeatureAxisY.Y = 0; FeatureAxisY.Z = 1;
                        FeatureAxisZ.X = 1; FeatureAxisZ.Y = 0; FeatureAxisZ.Z = 0;
                    }
                    else if (FeatureAxisZ.Normalize().Y == 1)
                    {
                        FeatureAxisX.X = 0; FeatureAxisX.Y = 0; FeatureAxisX.Z = 1;
                        FeatureAxisY.X = 1; FeatureAxisY.Y = 0; FeatureAxisY.Z = 0;
                        FeatureAxisZ.X = 0; FeatureAxisZ.Y = 1; FeatureAxisZ.Z = 0;
                    }
                    else if (FeatureAxisZ.Normalize().Z == 1)
                    {
                        FeatureAxisX.X = 1; FeatureAxisX.Y = 0; FeatureAxisX.Z = 0;
                        FeatureAxisY.X = 0; FeatureAxisY.Y = 1; FeatureAxisY.Z = 0;
                        FeatureAxisZ.X = 0; FeatureAxisZ.Y = 0; FeatureAxisZ.Z = 1;
                    }
                    else
                    {
                        // Feature X is taken perpendicular to both ActualZAxis and the normal, and
                        // Y completes the right-handed frame.
                        FeatureAxisX = ActualZAxis * FeatureAxisZ;
                        if (FeatureAxisX.Length == 0)
                        {
                            ShowMessageBox.Show(ResMap.Lookup("MMI::FeatureCoordinate::VectorsCantBeZero"));
                            GetFeatureAxisFail = true;
                            // This break leaves the switch, so the angle rotation below is skipped
                            // on failure.
                            break;
                        }
                        FeatureAxisY = FeatureAxisZ * FeatureAxisX;
                    }                                                           
                    // CoordTheta is in thousandths of a degree. For example, 90000 gives 90° = π/2
                    // rad.
                    double ang = Convert.ToDouble(Cnc.RegistryVar[(int)RegistryDef.Idx.CoordTheta])
                                / 1000.0 / 180.0 * Math.PI;
                    // A rotation about the frame's third axis. Its third row and column are
                    // identity, so the product below leaves the third column unchanged.
                    Matrix3D rot = new Matrix3D(Math.Cos(ang), -Math.Sin(ang), 0, 
                                                Math.Sin(ang), Math.Cos(ang), 0, 
                                                   0,             0,          1);
                    Matrix3D preRot = new Matrix3D(FeatureAxisX, FeatureAxisY, FeatureAxisZ);
                    Matrix3D trans = preRot * rot;
                    // The first two columns of the product become the new X and Y. For θ = 90°
                    // they are Y and -X of the unrotated frame, read as columns.
                    FeatureAxisX = new Vector3D(trans.M11, trans.M21, trans.M31);
                    FeatureAxisY = new Vector3D(trans.M12, trans.M22, trans.M32);
                    GetFeatureAxisFail = false;
                    break;
                // Two-vector mode: P1 holds the X direction and P2 the Z direction. Y is computed
                // before validation, so it is garbage when a check fails.
                case 3:
                    FeatureAxisX.X = Convert.ToDouble(Cnc.RegistryVar[(int)RegistryDef.Idx.CoordP1X]) / 1000.0;
                    FeatureAxisX.Y = Convert.ToDouble(Cnc.RegistryVar[(int)RegistryDef.Idx.CoordP1Y]) / 1000.0;
                    FeatureAxisX.Z = Convert.ToDouble(Cnc.RegistryVar[(int)RegistryDef.Idx.CoordP1Z]) / 1000.0;
                    FeatureAxisZ.X = Convert.ToDouble(Cnc.RegistryVar[(int)RegistryDef.Idx.CoordP2X]) / 1000.0;
                    FeatureAxisZ.Y = Convert.ToDouble(Cnc.RegistryVar[(int)RegistryDef.Idx.CoordP2Y]) / 1000.0;
                    FeatureAxisZ.Z = Convert.ToDouble(Cnc.RegistryVar[(int)RegistryDef.Idx.CoordP2Z]) / 1000.0;
                    FeatureAxisY = FeatureAxisZ * FeatureAxisX;

                    // Each check needs all three components under 0.001. With whole-number
                    // registry values, that means the raw X/Y/Z are all 0.
                    if (Math.Abs(FeatureAxisX.X) < 0.001 && Math.Abs(FeatureAxisX.Y) < 0.001 && Math.Abs(FeatureAxisX.Z) < 0.001)
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::FeatureCoordinate::VectorsCantBeZero"));
                        GetFeatureAxisFail = true;
                        break;
                    }
                    if (Math.Abs(FeatureAxisZ.X) < 0.001 && Math.Abs(FeatureAxisZ.Y) < 0.001 && Math.Abs(FeatureAxisZ.Z) < 0.001)
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::FeatureCoordinate::VectorsCantBeZero"));
                        GetFeatureAxisFail = true;
                        break;
                    }

                    // Tested on the unnormalized vectors, so the 0.0001 tolerance scales with
                    // their lengths. When the test passes, Z is rebuilt as X × Y, which makes it
                    // exactly perpendicular to X.
                    if (Math.Abs(FeatureAxisX.dot(FeatureAxisZ)) <= 0.0001)
                    {
                        FeatureAxisZ = FeatureAxisX * FeatureAxisY;
                        GetFeatureAxisFail = false;
                    }
                    else
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::FeatureCoordinate::VectorsNotVertical"));
                        GetFeatureAxisFail = true;
                        break;
                    }                    
                    break;
                // Covers case 2, whose angles are entered directly, and any unknown mode. The axes
                // keep their earlier values.
                default:
                     GetFeatureAxisFail = false;                                         
                    break;
            }
            //消除微小誤差
            FeatureAxisX = FeatureAxisX.Normalize();
            FeatureAxisY = FeatureAxisY.Normalize();
            FeatureAxisZ = FeatureAxisZ.Normalize();
        }
        private void SolveEulerAngle()
        {
            // Mode 2 copies the entered angles. The other modes derive them from the axes
            // GetFeatureAxis left behind.
            int CoordCaseId = Cnc.RegistryVar[(int)RegistryDef.Idx.CoordCase];
            if (CoordCaseId == 2)//直接輸入歐拉角度
            {
                // Thousandths of a degree, so 45000 becomes 45.000.
                Euler1 = Convert.ToDouble(Cnc.RegistryVar[(int)RegistryDef.Idx.CoordTheta]) / 1000.0;
                Euler2 = Convert.ToDouble(Cnc.RegistryVar[(int)RegistryDef.Idx.CoordPhy])   / 1000.0;
                Euler3 = Convert.ToDouble(Cnc.RegistryVar[(int)RegistryDef.Idx.CoordPsy])   / 1000.0;
            }
            else//轉換成歐拉角度
            {              
                Matrix3D C_feat = new Matrix3D(FeatureAxisX, FeatureAxisY, FeatureAxisZ);
                // Euler1 comes from the third column of the axis matrix. Euler2 is taken from M33
                // and the component of that column along Euler1's direction.
                Euler1 = Math.Atan2(C_feat.M13, -C_feat.M23);
                Euler2 = Math.Atan2(C_feat.M13 * Math.Sin(Euler1) - C_feat.M23 * Math.Cos(Euler1), C_feat.M33);
                // Projects the Euler1 direction, (cos, sin, 0), onto the feature axes through the
                // transpose. Euler3 is the angle of that projection.
                Vector3D tmp_v =  C_feat.Transpose() * (new Vector3D(Math.Cos(Euler1), Math.Sin(Euler1), 0));
                Euler3 = Math.Atan2(-tmp_v.Y, tmp_v.X);
                // Converts radians to degrees. For example, π/2 becomes 90.
                Euler1 = Euler1 / Math.PI * 180.0;
                Euler2 = Euler2 / Math.PI * 180.0;
                Euler3 = Euler3 / Math.PI * 180.0;
            }
        }     

        public override void On_Load(object sender, EventArgs e)
        {
            // Each mode has its own page file. Unknown values show the Euler page.
            switch (Cnc.RegistryVar[(int)RegistryDef.Idx.CoordCase]) 
            {
                case 0:
                    OCB_FeatureCoordinate.LoadPage_OB_Extension(Paths.Res.RePath("\\Common\\AppData\\FeatureCoord_3PTS.xml"), true);
                    break;
                case 1:
                    OCB_FeatureCoordinate.LoadPage_OB_Extension(Paths.Res.RePath("\\Common\\AppData\\FeatureCoord_TOOL.xml"), true);
                    break;
                case 2:
                    OCB_FeatureCoordinate.LoadPage_OB_Extension(Paths.Res.RePath("\\Common\\AppData\\FeatureCoord_EULER.xml"), true);
                    break;
                case 3:
                    OCB_FeatureCoordinate.LoadPage_OB_Extension(Paths.Res.RePath("\\Common\\AppData\\FeatureCoord_2VECS.xml"), true);
                    break;
                default:
                    OCB_FeatureCoordinate.LoadPage_OB_Extension(Paths.Res.RePath("\\Common\\AppData\\FeatureCoord_EULER.xml"), true);
                    break;
            }
            // Recording the mode loaded here keeps the first timer tick from reloading the same
            // page.
            GuidanceMode = Cnc.RegistryVar[(int)RegistryDef.Idx.CoordCase];
        }

        public override void On_Show(object sender, ActionEventArgs e)
        {
            // Live coordinate updates and the timer run only while the screen is shown. On_Hide
            // reverses both and also clears the hint.
            OCB_FeatureCoordinate.UpdateCoordData(true);
            tmr_100ms.Enabled = true;
            OCB_FeatureCoordinate.RefreshEnabled = true;
        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            RaisePutHint(this, new HintEventArgs(""));
            OCB_FeatureCoordinate.UpdateCoordData(false);
            tmr_100ms.Enabled = false;
            OCB_FeatureCoordinate.RefreshEnabled = false;
        }

        void tmr_100ms_Tick(object sender, EventArgs e)
        {
            // Shows the tool-length state as a G-code caption. The dotted codes are spelled out,
            // and any other state prints as "G" followed by the raw number.
            if (Cnc.State[(int)StateDef.Idx.RadiusComp] == (int)StateDef.RadiusComp.G43004)
            {
                OCB_FeatureCoordinate.ComponentProperty["ToolLengthState.Caption"] = "G43.4";
            }
            else
            {
                OCB_FeatureCoordinate.ComponentProperty["ToolLengthState.Caption"] = "G" + Cnc.State[(int)StateDef.Idx.RadiusComp];
            }

            if (Cnc.State[(int)StateDef.Idx.CoordSystem] == (int)StateDef.CoordSystem.G0068002)
            {
                OCB_FeatureCoordinate.ComponentProperty["CoordState.Caption"] = "G68.2";
            }
            else
            {
                OCB_FeatureCoordinate.ComponentProperty["CoordState.Caption"] = "G" + Cnc.State[(int)StateDef.Idx.CoordSystem];
            }
            // Reloads the page when the mode changes while the screen is visible.
            if (GuidanceMode != Cnc.RegistryVar[(int)RegistryDef.Idx.CoordCase]) 
            {
                // Unlike On_Load, this switch has no default. An unknown mode keeps the current
                // page, but GuidanceMode still records it, so the reload is not retried every
                // tick.
                switch (Cnc.RegistryVar[(int)RegistryDef.Idx.CoordCase])
                {
                    case 0:
                        OCB_FeatureCoordinate.LoadPage_OB_Extension(Paths.Res.RePath("\\Common\\AppData\\FeatureCoord_3PTS.xml"), true);
                        break;
                    case 1:
                        OCB_FeatureCoordinate.LoadPage_OB_Extension(Paths.Res.RePath("\\Common\\AppData\\FeatureCoord_TOOL.xml"), true);
                        break;
                    case 2:
                        OCB_FeatureCoordinate.LoadPage_OB_Extension(Paths.Res.RePath("\\Common\\AppData\\FeatureCoord_EULER.xml"), true);
                        break;
                    case 3:
                        OCB_FeatureCoordinate.LoadPage_OB_Extension(Paths.Res.RePath("\\Common\\AppData\\FeatureCoord_2VECS.xml"), true);
                        break;
                }
                GuidanceMode = Cnc.RegistryVar[(int)RegistryDef.Idx.CoordCase];
            }
        }
    }
}
