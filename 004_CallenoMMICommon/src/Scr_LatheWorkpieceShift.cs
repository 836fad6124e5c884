/*
 * Shows and edits the work shift of one X and one Z axis on a lathe. Each shift lives in CNC
 * system variable 1900 plus that axis's 1-based number. When the screen is shown, it lists the
 * enabled, visible, linear axes and picks an X and a Z axis whose group mask has bit 0 set. It
 * hides any input field that has no axis, then fills the fields. On an edit request it reads the
 * input line and asks for confirmation. It then sets an absolute value for a named axis or adds an
 * increment to the focused field, and redisplays. InitComponent must run before On_Show, because
 * On_Show uses the browser control that InitComponent creates.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

using Calleno.MMICommon.OBControl;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    public class Scr_LatheWorkpieceShift : ScreenBase
    {
        /// <summary>
        /// Browser control that hosts the page loaded from WorkPieceLathe.xml; it is null until
        /// InitComponent runs, which is why OnResize checks it.
        /// </summary>
        OB_Extension OCB_WorkpieceShift;
        /// <summary>
        /// Name of the component that last had focus, set by OnFocusChanged; IncUpdateInputValue
        /// uses it to pick the axis that receives an increment.
        /// </summary>
        string FocusField = "";
        /// <summary>
        /// 1-based axis numbers of the chosen X and Z axes, 0 meaning none; they index system
        /// variable 1900 + ID and CNC state entries 180 + ID and 260 + ID.
        /// </summary>
        int X_ID = 0;
        int Z_ID = 0;
        /// <summary>
        /// Parallel arrays filled by constructLenAxDB: entry i holds the 1-based axis number and
        /// the built name of the i-th qualifying axis, and unused slots keep axis number 0.
        /// </summary>
        int[] s_AxID = new int[6];
        string[] s_AxName = new string[6];
        public Scr_LatheWorkpieceShift()
            : base()
        {
            // Sets the size before PreLoad, then registers the action handlers.
            CreateScreen();
            PreLoad();

            InitFenuActionDic();
        }
        private void InitFenuActionDic()
        {
            // Maps the "DoSetWorkShift" action name to its handler, which only raises a screen
            // switch.
            AddAction("DoSetWorkShift", new ScreenBase.DoActionHandler(DoSetWorkShift));
        }
        //----------------------------------------------------------------
        public override void InitComponent()
        {
            // The isLoaded guard keeps the control from being created twice, which would duplicate
            // its event handlers.
            if (!isLoaded)
            {
                OCB_WorkpieceShift = new OB_Extension();
                this.AddBrowserControlIntoScreen(OCB_WorkpieceShift);
                OCB_WorkpieceShift.HStretch = ReLayout.HStretch;
                OCB_WorkpieceShift.VStretch = ReLayout.VStretch;
                OCB_WorkpieceShift.Location = new Point(0, 0);
                OCB_WorkpieceShift.Size = new Size(this.Width, this.Height);
                OCB_WorkpieceShift.BorderStyle = BorderStyle.None;
                OCB_WorkpieceShift.OnFocusChanged += new OCBrowser.BrowserEventHandler(OCB_WorkpieceShift_OnFocusChanged);
                OCB_WorkpieceShift.OnRequestEdit += new OCBrowser.RequestEditEventHandler(OCB_WorkpieceShift_OnRequestEdit);
                // Refreshing stays off until On_Show turns it on; On_Hide turns it off again.
                OCB_WorkpieceShift.RefreshEnabled = false;
                On_Load(this, null);
            }
        }
        private void CreateScreen()
        {
            this.ClientSize = ReLayout.Size(724, 410);
            ScreenName = "Scr_LatheWorkpieceShift";
        }
        private void DoSetWorkShift(object sender, EventArgs e)
        {
            RaiseSwitchScreen(this, false);
        }
        void Scr_LatheWorkpieceShift_DoReadInput(object sender, ScreenBase e)
        {
            // Asks for the current input line to be read into InputLineValue, then hands that
            // value to the screen passed in.
            RaiseReadInputLine(this, this);
            e.ReadInputLine(this.InputLineValue);
        }
        //-------------------------------------------------------------
        void OCB_WorkpieceShift_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            string _InputOP = "";
            string _InputValue = "";
            int _index = -1;
            // Marks the request handled before the permission check, so the control's default
            // editing never runs, even when the user lacks the right.
            e.bHandled = true;

            if (!AuthoManager.CheckActionValid("EditWorkShift"))
            {
                RaiseReadInputLine(this, this);
                return;
            }
            // Fills InputLineValue from the input line; it is uppercased so "x=1" and "X=1" parse
            // the same way.
            RaiseReadInputLine(this, this);

            this.InputLineValue = this.InputLineValue.ToUpper();
            MMI_MessageBox.InputButton _ButtonGroup = MMI_MessageBox.InputButton.YesNo;
            if (ShowMessageBox.Show(ResMap.Lookup("MMI::WorkPieceLathe::ConfirmShift"), ResMap.Lookup("MMI::WorkPieceLathe::ConfirmTitle"), _ButtonGroup) == DialogResult.Yes)
            {
                //有輸入資料，因此取出輸入的資料
                #region 取出輸入的資料

                if (InputLineValue.Length > 0)
                {
                    // The operation is the first character of the input. For example, "X=12.5"
                    // gives index 1, operation "X" and value "12.5"; "Z3" has no '=', so the value
                    // is "3"; "0.2" falls to the increment branch.
                    _index = InputLineValue.IndexOf("=");
                    _InputOP = InputLineValue.Substring(0, 1).ToUpper();
                }
                // An '=' at position 0 (for example "=5") fails this test and, unless the first
                // character is X or Z, reaches IncUpdateInputValue.
                if (_index > 0)
                {
                    _InputValue = InputLineValue.Substring(_index + 1, InputLineValue.Length - _index - 1);
                    AbsUpdateInputValue(_InputOP, _InputValue);
                }
                else if (_InputOP == "X" || _InputOP == "Z")
                {
                    _InputValue = InputLineValue.Substring(1, InputLineValue.Length - 1);
                    AbsUpdateInputValue(_InputOP, _InputValue);
                }
                else
                    IncUpdateInputValue(_InputOP, _InputValue);

                #endregion
   
                // Redisplays both shift variables after any change or failed parse.
                RefreshScreen();    //加工偏移
            }
        }

        protected override void OnResize(EventArgs e)
        {
            // Fits the control to the base client rectangle, which may differ from the full form
            // size used in InitComponent.
            Rectangle rt = base.GetClientRect();
            if (OCB_WorkpieceShift != null)
            {
                OCB_WorkpieceShift.Location = new Point(rt.X, rt.Y);
                OCB_WorkpieceShift.Size = new Size(rt.Width, rt.Height);
            }
            base.OnResize(e);
        }
        void OCB_WorkpieceShift_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            FocusField = e.ComponentName;
        }

        public override void SetChildFocus()
        {
            OCB_WorkpieceShift.Focus();
        }

        public override void On_Load(object sender, EventArgs e)
        {
            // The page path is resolved through Paths.Res.RePath, so the XML is looked up under
            // the resource root.
            OCB_WorkpieceShift.LoadPage_OB_Extension(Paths.Res.RePath(@"\Common\AppData\WorkPieceLathe.xml"), true);
        }
        //
        // Description: 
        //            Initialize This Screen
        // Argument:
        //           Nothing
        // Return:
        //           Nothing
        // Note:
        //            
        //
        public override void On_Show(object sender, ActionEventArgs e)
        {
            int xMaxID = 0, zMaxID = 0;
            // 顯示畫面前，先初始化以取得實際控制對應之軸號
            // Initialize to get the actual corresponding axis number before displaying the screen
            this.constructLenAxDB();

            // Keeps the X and Z candidates with the smallest AxisName code. For example, with X1
            // (code 101) found before X (code 100), X replaces X1. xMaxID is reset on each show
            // but X_ID is not, so on a later show a nonzero X_ID is kept as it is.
            for (int i = 0; i < s_AxID.Length; i++)
            {
                // 當啟用狀態時（是有效的對應軸號）
                // When enable status (the number of axis is valid)
                if (s_AxID[i] > 0)
                {
                    // s_AxID is 1-based, so the subtraction gives the parameter array index; only
                    // axes whose group mask has bit 0 set qualify.
                    if ((Machine.Param.AxesGroupOfAxis[s_AxID[i] - 1] & 1) == 1)
                    {
                        if (s_AxName[i][0] == 'X')
                        {
                            if ((X_ID == 0) || ((xMaxID > Machine.Param.AxisName[s_AxID[i] - 1])))
                            {
                                this.X_ID = s_AxID[i];
                                xMaxID = Machine.Param.AxisName[(X_ID - 1)];
                            }
                        }
                        if (s_AxName[i][0] == 'Z')
                        {
                            if ((Z_ID == 0) || ((zMaxID > Machine.Param.AxisName[s_AxID[i] - 1])))
                            {
                                Z_ID = s_AxID[i];
                                zMaxID = Machine.Param.AxisName[s_AxID[i] - 1];
                            }
                        }
                    }
                }
            }

            // 當沒偵測到有效的對應軸號時，設定不可見
            // Set it to invisible when there is no number of valid axis detected 
            if (X_ID == 0)
            {
                // A hidden field is still written by RefreshScreen, which then reads variable 1900
                // because the ID is 0.
                this.OCB_WorkpieceShift.ComponentProperty["Input_X.Visible"] = "false";
            }
            if (Z_ID == 0)
            {
                this.OCB_WorkpieceShift.ComponentProperty["Input_Z.Visible"] = "false";
            }

            OCB_WorkpieceShift.Focus();
            RefreshScreen();
            // Coordinate updates and refreshing are switched on last, after the fields hold
            // current values; On_Hide undoes both.
            OCB_WorkpieceShift.UpdateCoordData(true);
            OCB_WorkpieceShift.RefreshEnabled = true;
        }
        public override void ScreenKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void RefreshScreen()
        {
            // Values are passed through as returned by SystemVar, with no conversion or formatting
            // here.
            this.OCB_WorkpieceShift.ComponentValue["Input_X"] = Calleno.OpenCNC.Cnc.SystemVar[1, 1900 + X_ID];
            this.OCB_WorkpieceShift.ComponentValue["Input_Z"] = Calleno.OpenCNC.Cnc.SystemVar[1, 1900 + Z_ID];
        }
        //
        // Description:Constructs an array containing all axis names and corresponding axis numbers
        // Argument:
        //              Nothing
        // Return:
        //              Nothing
        // Note:
        //              Nothing
        //
        private void constructLenAxDB()
        {
            int iAx, iAxId;
            string sName,sMFE;
            // Axis letters indexed by AxisName / 100; the remainder becomes a suffix. For example,
            // 302 gives "Z2" and 100 gives "X".
            string[] m_sLenAx = {
                            " ",
                            "X",
                            "Y",
                            "Z",
                            "A",
                            "B",
                            "C",
                            "U",
                            "V",
                            "W"
                        };
            int iMaxNo = 6;
            int ls_count = 0;
            // Checks only the first six axes, matching the six-slot arrays. The iAx <= 16 test is
            // always true in this range. Qualifying axes are packed from slot 0 in axis order.
            // Slots are not cleared, so entries from an earlier call stay past the new count.
            for (iAx = 1; iAx <= iMaxNo; iAx++)
            {
                if ((iAx <= 16))
                {
                    if (Machine.Axis.isEnable(iAx - 1) && Machine.Axis.isVisible(iAx - 1) && Machine.Axis.isLinear(iAx - 1))
                    {
                        iAxId = Machine.Param.AxisName[iAx - 1];
                        sMFE = m_sLenAx[iAxId / 100];
                        int check = iAxId % 100;
                        if (check != 0)
                            sName = sMFE + check.ToString();
                        else
                            sName = sMFE;
                        s_AxName[ls_count] = sName;
                        s_AxID[ls_count] = iAx;
                        ls_count++;
                    }
                }
            }
        }
        //
        // Description:
        // Argument:
        //              InputOP
        //              InputValue   
        // Return:
        //              Nothing
        // Note:
        //              Nothing
        //
        private void AbsUpdateInputValue(string InputOP, string InputValue)
        {
            double InputValue1 = 0;
            try
            {
                // Parse failure shows the message and makes no change to any variable.
                InputValue1 = Convert.ToDouble(InputValue);
            }
            catch 
            {
                ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrNumberOnly"));
                return;
            }   
            //這裡的InputOP不會包括軸號的部份，只會是軸名或軸號        
            if (InputOP == "X")
            {
                if (X_ID == 0)
                {
                    ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrNumberOnly"));
                    return;
                }
                // New shift = old shift − entered value + State[180+ID] / 10^State[260+ID]. For
                // example, old shift 5, input 2, state 12345 and exponent 3 give 5 − 2 + 12.345 =
                // 15.345.
                Calleno.OpenCNC.Cnc.SystemVar[1, 1900 + X_ID] = Convert.ToDouble(Calleno.OpenCNC.Cnc.SystemVar[1, 1900 + X_ID]) - InputValue1 + Calleno.OpenCNC.Cnc.State[180 + X_ID] / Math.Pow(10, Calleno.OpenCNC.Cnc.State[260 + X_ID]); 
            }
            else if (InputOP == "Z")//Z
            {
                if (Z_ID == 0)
                {
                    ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrNumberOnly"));
                    return;
                }
                Calleno.OpenCNC.Cnc.SystemVar[1, 1900 + Z_ID] = Convert.ToDouble(Calleno.OpenCNC.Cnc.SystemVar[1, 1900 + Z_ID]) - InputValue1 + Calleno.OpenCNC.Cnc.State[180 + Z_ID] / Math.Pow(10, Calleno.OpenCNC.Cnc.State[260 + Z_ID]);
            }
            
        }
        //
        // Description:
        // Argument:
        //              InputOP
        //              InputValue   
        // Return:
        //              Nothing
        // Note:
        //              Nothing
        //      
        private void IncUpdateInputValue(string InputOP, string InputValue)
        {
            double InputValue1 = 0;
            try
            {
                // Parses the whole input line rather than the InputValue argument, and the target
                // comes from FocusField, not InputOP. On a parse failure the message is shown and
                // 0 is added, so the variable keeps its value.
                InputValue1 = Convert.ToDouble(this.InputLineValue);
            }
            catch 
            {
                InputValue1 = 0;
                ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrNumberOnly"));
            }
            if (FocusField == "Input_X" && X_ID != 0)
                Calleno.OpenCNC.Cnc.SystemVar[1, 1900 + X_ID] = (double)Calleno.OpenCNC.Cnc.SystemVar[1,1900 + X_ID] + InputValue1;
            else if (FocusField == "Input_Z" && Z_ID != 0)
                Calleno.OpenCNC.Cnc.SystemVar[1, 1900 + Z_ID] = (double)Calleno.OpenCNC.Cnc.SystemVar[1, 1900 + Z_ID] + InputValue1;
        }
        public override void On_Hide(object sender, ActionEventArgs e)
        {
            // Closes any open panel before leaving, then stops coordinate updates and refreshing
            // so the hidden screen does no further work.
            if (this.ActivePanel != null)
            {
                DoHide(this.ActivePanel);
                ActivePanel = null;
            }
            OCB_WorkpieceShift.UpdateCoordData(false);
            OCB_WorkpieceShift.RefreshEnabled = false;
        }
    }
}
