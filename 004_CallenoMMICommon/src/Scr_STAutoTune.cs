/*
 * Runs the servo auto-tuning screen. One OCBrowser page shows each step, and soft-key actions
 * registered by name pass user input on to a TuneFlowManager. DoNextStep picks the axis on the
 * first step and hands AT_StateMachine to the manager as a callback; on each state change the
 * manager calls it to load the page, switch the soft-key menu, set the step captions and fill in
 * values read from the drive. Page fields are named like "P3", whose digits select the browser
 * component "Param3"; handlers gather these values into arrays for the manager and write results
 * back into captions. The callback and the handlers share m_State, m_nLabStep, m_nAxisIndex and
 * m_AxisVender.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC.MMI_AutoTuning;
using Microsoft.WindowsCE.Forms;
using MMI_MessageBox = Calleno.MMICommon.MMI_MessageBox;
using Keys = System.Windows.Forms.Keys;

namespace Calleno.MMICommon
{
    #region MMI 
    //===================================================
    /// <summary>
    /// Main screen of servo auto tuning
    /// </summary>
    public class Scr_STAutoTune : ScreenBase
    {
        /// <summary>
        /// Number of parameter names each limit action must report; DoSetLimit1 and DoSetLimit2
        /// refuse any other count.
        /// </summary>
        private const int LimitItemCount = 2;

        #region "Attribute."

        private OCBrowser OCB_AutoTune;
        /// <summary>
        /// Soft-key menu to restore when an exit is cancelled. AT_StateMachine updates it whenever
        /// a state names a new menu.
        /// </summary>
        private string m_CurFenu = "ST_AutoTuning_Home";
        private TuneFlowManager m_tFlowManager;

        private int m_nAxisIndex;
        /// <summary>
        /// Step number used to build the caption and hint resource keys. The value 1 also tells
        /// DoNextStep to start a new run for the selected axis.
        /// </summary>
        private int m_nLabStep = 1;

        private FlowChart.AT_State m_State = FlowChart.AT_State.SetAxis;
        private SerialServoEnum.Vendor m_AxisVender = SerialServoEnum.Vendor.YASKAWA_M2_SIGMA5;
        /// <summary>
        /// Set when the flow enters SetAxis, so the first SetLimit state that follows fills both
        /// limits from the live position. Later visits keep whatever the user entered.
        /// </summary>
        private bool m_isUpdateLimit;
        /// <summary>
        /// Only the field initializer sets this to true, so advanced mode reads drive values into
        /// the page once per screen instance.
        /// </summary>
        private bool m_bInitAdvancedPar = true;
        #endregion

        #region "Constructor"
        /// <summary>
        /// Constructor
        /// </summary>
        public Scr_STAutoTune()
        {
            CreateScreen();
            InitFenuActionDic();
            m_tFlowManager = new TuneFlowManager();
        }
        #endregion

        #region Public Override Functions
        /// <summary>
        /// An open panel takes focus before the browser.
        /// </summary>
        public override void SetChildFocus()
        {
            if (ActivePanel != null)
            {
                ActivePanel.SetChildFocus();
            }
            else
            {
                OCB_AutoTune.Focus();
            }
        }

        public override void On_Show(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            this.Focus();
            OCB_AutoTune.Focus();

        }

        public override void On_Hide(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            // Clears the hint line so the text of this screen does not stay on other screens.
            RaisePutHint(this, new ScreenBase.HintEventArgs(""));     // reset hint when hiding
        }

        /// <summary>
        /// An open panel receives every key. Otherwise only F9 is handled: it opens the help file
        /// for the current vendor, such as "HelpSTAutoTune_" followed by the vendor enum name and
        /// ".htm".
        /// </summary>
        public override void ScreenKeyDown(object sender, KeyEventArgs e)
        {
            if (ActivePanel != null)
            {
                ActivePanel.ScreenKeyDown(sender, e);
                return;
            }

            switch (e.KeyData)
            {
                case Keys.F9:
                    {
                        RaiseShowHelp(this, new CncHelpEventArgs("HelpSTAutoTune_" + m_tFlowManager.GetVendor().ToString() + ".htm", ""));
                    }
                    break;
            }
        }

        protected override void OnResize(EventArgs e)
        {
            // The browser fills the whole client area on every resize.
            Rectangle rect = GetClientRect();

            if (OCB_AutoTune != null)
            {
                OCB_AutoTune.Location = new Point(rect.X, rect.Y);
                OCB_AutoTune.Size = new Size(rect.Width, rect.Height);
            }

            base.OnResize(e);
        }
        #endregion

        #region private functions
        /// <summary>
        /// Init Action Interface Events
        /// </summary>
        private void InitFenuActionDic()
        {
            // Action names come from the soft-key definitions. DoSetLimit1 and DoSetLimit2 are
            // also called directly from AT_StateMachine with a null argument, which their bodies
            // do not use.
            AddAction("DoShowAutoTuning", new DoActionHandler(DoShowAutoTuning));
            AddAction("DoExitAutoTuning", new DoActionHandler(DoExitAutoTuning));
            AddAction("DoNextStep", new DoActionHandler(DoNextStep));
            AddAction("DoPrevStep", new DoActionHandler(DoPrevStep));
            AddAction("DoSetLimit1", new DoActionHandler(DoSetLimit1));
            AddAction("DoSetLimit2", new DoActionHandler(DoSetLimit2));
            AddAction("DoAbortAutoTuning", new DoActionHandler(DoAbortAutoTuning));
            AddAction("DoSwitchAdvance", new DoActionHandler(DoSwitchAdvance));
            AddAction("DoSwitchNormal", new DoActionHandler(DoSwitchNormal));
            AddAction("DoEnableAuxFunction", new DoActionHandler(DoEnableAuxFunction));
            AddAction("DoJogMotor", new DoActionHandler(DoJogMotor));
            AddAction("DoStopMotor", new DoActionHandler(DoStopMotor));
            AddAction("DoCalculateGain", new DoActionHandler(DoCalculateGain));
            AddAction("DoSetParam", new DoActionHandler(DoSetParam));
            AddAction("ShowPermaStorage", new DoActionHandler(ShowPermaStorage));
        }

        /// <summary>
        /// Create Screen GUI
        /// </summary>
        private void CreateScreen()
        {
            this.Location = ReLayout.Point(0, 0);
            DoShowHelp += new DoShowHelpEventHandler(ShowHelp);

            OCB_AutoTune = new OCBrowser();
            AddBrowserControlIntoScreen(OCB_AutoTune);
            OCB_AutoTune.HStretch = ReLayout.HStretch;
            OCB_AutoTune.VStretch = ReLayout.VStretch;
            OCB_AutoTune.Location = new Point(0, 0);
            OCB_AutoTune.Size = new Size(this.Width, this.Height);
            OCB_AutoTune.BorderStyle = BorderStyle.None;
            // Browser hint changes are passed on to the screen hint line.
            OCB_AutoTune.OnHintChanged += new OCBrowser.HintChangedEventHandler(OCB_AutoTun_OnHintChanged);

            // When this changes the size, OnResize runs and stretches the browser to fit.
            this.ClientSize = ReLayout.Size(800, 470);
        }

 
        /// <summary>
        /// Process AutoTuningFlowChart operations.
        /// state : FlowChart Current State
        /// AxisIndex : Axis Index
        /// strScr : Screen Name
        /// strFenu : Fenu Name
        /// ret : Result Table
        /// Return true if succeed
        /// </summary>
        private bool AT_StateMachine(FlowChart.AT_State state, int AxisIndex, string strScr, string strFenu, FlowChart.AT_ResultInfo[] ret)
        {
            // Called by TuneFlowManager on each state change. The numeric value of the state
            // doubles as the step number in resource keys; for example, a state with value 3 looks
            // up "...::Step3" and "...::Hint3".
            m_State = state;
            m_nLabStep = (int)state;
            Calleno.OpenCNC.Machine.SerialServo.AxisInfo axisInfo = Calleno.OpenCNC.Machine.SerialServo.GetAxisInfo(AxisIndex);
            int nAxisID = axisInfo.AxisID;

            // An empty screen or menu name keeps the current page or soft-key menu.
            if (strScr != "")
            {
                string strPath = Calleno.MMICommon.Paths.Res.RePath(String.Format(@"\Common\AppData\{0}", strScr));
                OCB_AutoTune.LoadPage(strPath, true);
            }

            if (strFenu != "")
            {
                m_CurFenu = strFenu;
                RaiseChangeFenu(this, new HintEventArgs(m_CurFenu));
            }

            if (ret != null)
            {
                FillResultList(ret);
            }

            OCB_AutoTune.ComponentProperty["TStep.Caption"] = ResMap.Lookup("Browser::AutoTuning::Chart::Step" + m_nLabStep);
            // Calleno M2 drives use their own set of action hints.
            if (m_AxisVender == SerialServoEnum.Vendor.CALLENO_M2)
            {
                OCB_AutoTune.ComponentProperty["TAction.Caption"] = ResMap.Lookup("Browser::AutoTuning::Action::Calleno::Hint" + m_nLabStep);
            }
            else
            {
                OCB_AutoTune.ComponentProperty["TAction.Caption"] = ResMap.Lookup("Browser::AutoTuning::Action::Hint" + m_nLabStep);
            }
            //Decide User Hint  and Property

            switch (state)
            {
                case FlowChart.AT_State.SetAxis:
                    // Arms the one-time limit fill for the next SetLimit state.
                    m_isUpdateLimit = true;
                    break;
                case FlowChart.AT_State.SetLimit:
                    // get the physical value from system to local variable                    
                    int FBInc = Calleno.OpenCNC.Cnc.State[261 + nAxisID];

                    // The display source follows the axis ID; for example, axis ID 2 gives "K103",
                    // and the format uses the state value read just above.
                    OCB_AutoTune.ComponentProperty["DCoord.DisplaySource"] = string.Format("K{0}", 101 + nAxisID);
                    OCB_AutoTune.ComponentProperty["DCoord.DisplayFormat"] = String.Format("Long:{0}F", FBInc);
                    if (m_isUpdateLimit)
                    {
                        DoSetLimit1(this, null);
                        DoSetLimit2(this, null);
                        m_isUpdateLimit = false;
                    }

                    break;
                case FlowChart.AT_State.SetMode:
                    UpdateModeBrowser(AxisIndex);
                    break;
                case FlowChart.AT_State.QueryStartTun: //(TuneSet1) -> Shape2 :check Env.
                    {
                        DialogResult drMessage = ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::CheckMachine"),
                            ResMap.Lookup("MMI::AutoTuning::Title::CheckMachine"),
                            MMI_MessageBox.InputButton.OKCancel);

                        // Returning false on Cancel tells the manager that the step did not go
                        // ahead.
                        if (drMessage != DialogResult.OK)
                        {
                            return false;
                        }
                    }
                    break;
                case FlowChart.AT_State.StartTun:
                    UpdateResultBrowser(AxisIndex);
                    break;
                case FlowChart.AT_State.Result: //(TuneSet1) -> Shape3: Result 
                    UpdateResultBrowser(AxisIndex);
                    if (m_AxisVender == SerialServoEnum.Vendor.CALLENO_M2)   // Show M2 button
                    {
                        // The menu for the result step depends on the vendor, so the Calleno
                        // result menu can show its extra buttons.
                        RaiseChangeFenu(this, new HintEventArgs("ST_AutoTuning_Calleno_Result"));
                    }
                    else
                    {
                        RaiseChangeFenu(this, new HintEventArgs("ST_AutoTuning_Finish"));
                    }
                    // Resets to 1, so the next DoNextStep starts a new run with the axis currently
                    // chosen.
                    m_nLabStep = 1;
                    break;
                case FlowChart.AT_State.AdavncedMode:
                    if (m_bInitAdvancedPar)
                    {
                        UpdateModeBrowser(AxisIndex);
                        m_bInitAdvancedPar = false;
                    }

                    break;
                case FlowChart.AT_State.Tunning:
                    break;
            }

            return true;
        }

        /// <summary>
        /// Show first page
        /// </summary>
        private void DoShowAutoTuning(object sender, EventArgs e)
        {
            // Resets all flow state to the axis selection page. It refreshes the connected axes
            // list before filling the selector, whose item values are axis indexes.
            RaiseSwitchScreen(this, true);
            OCB_AutoTune.LoadPage(Calleno.MMICommon.Paths.Res.RePath(@"\Common\AppData\AutoTuning_Home.xml"), true);
            m_nLabStep = 1;
            m_State = FlowChart.AT_State.SetAxis;
            m_CurFenu = "ST_AutoTuning_Home";
            Calleno.OpenCNC.Machine.SerialServo.UpdateAllAxesList();
            OCB_AutoTune.ComponentProperty["Param1.ListItems"] = FillListItems(); // Set up items for all connected sereies.
        }

        private void DoExitAutoTuning(object sender, EventArgs e)
        {
            // If the user refuses to abort a running tuning, the current menu is raised again and
            // the screen stays.
            if (!EXIT_Action())
            {
                RaiseChangeFenu(this, new HintEventArgs(m_CurFenu));
                return;
            }

            ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::EndTuning"));
            RaiseBackPreScreen(this, e);
            RaiseChangeFenu(this, new HintEventArgs("SerialTunning"));
        }

        private void DoPrevStep(object sender, EventArgs e)
        {
            m_tFlowManager.PrevStep();
        }

        /// <summary>
        /// Proceed to the next tuning step
        /// </summary>
        private void DoNextStep(object sender, EventArgs e)
        {
            FlowChart.AT_ResultInfo[] ret = null;

            // A new run starts only on step 1, and only when the selected index is below the
            // number of connected servos. StartStep gets the state callback, and the vendor of the
            // chosen axis is kept for resource and menu choices.
            if (m_nLabStep == 1 
                && Machine.SerialServo.NumOfConnectServo > (int)OCB_AutoTune.ComponentValue["Param1"])
            {
                m_nAxisIndex = (int)OCB_AutoTune.ComponentValue["Param1"];
                m_tFlowManager.StartStep(m_nAxisIndex, AT_StateMachine);

                Calleno.OpenCNC.Machine.SerialServo.AxisInfo axisInfo = Calleno.OpenCNC.Machine.SerialServo.GetAxisInfo(m_nAxisIndex);
                m_AxisVender = axisInfo.VendorID;
            }

            // Names such as "P3" map to component "Param3"; a name without digits after its first
            // character makes Convert.ToInt32 throw.
            string[] szUsedParams = m_tFlowManager.GetScrUsedParamName();

            int nSize = szUsedParams.Length;
            object[] values = new object[nSize];

            for (int i = 0; i < nSize; i++)
            {
                int j = Convert.ToInt32(szUsedParams[i].Substring(1));
                values[i] = OCB_AutoTune.ComponentValue[String.Format("Param{0}", j)];

                // Components that hold no value (Vacant) are caption-only fields, such as the
                // limits, so their caption text is sent instead.
                if (values[i].GetType() == typeof(Vacant))
                {
                    values[i] = OCB_AutoTune.ComponentProperty[String.Format("Param{0}.Caption", j)];
                }
            }

            FlowChart.ErrCode err;

            err = m_tFlowManager.NextStep(values, ref ret);

            // Results are written only when the step succeeds. A failed step leaves the result
            // captions as they were.
            if (err == FlowChart.ErrCode.Success)
            {
                FillResultList(ret);
            }
        }

        /// <summary>
        /// Unlike DoNextStep, this sends raw component values without replacing Vacant ones with
        /// captions.
        /// </summary>
        private void DoEnableAuxFunction(object sender, EventArgs e)
        {
            string[] szUsedParams = m_tFlowManager.GetScrUsedParamName();

            int nSize = szUsedParams.Length;
            object[] values = new object[nSize];
            for (int i = 0; i < nSize; i++)
            {
                int j = Convert.ToInt32(szUsedParams[i].Substring(1));
                values[i] = OCB_AutoTune.ComponentValue[String.Format("Param{0}", j)];
            }

            m_tFlowManager.EnableAuxFunction(values);
        }

        private void DoJogMotor(object sender, EventArgs e)
        {
            m_tFlowManager.JogMotor();
        }

        private void DoStopMotor(object sender, EventArgs e)
        {
            m_tFlowManager.StopMotor();
        }

        private void DoSetLimit1(object sender, EventArgs e)
        {                     
            // Needs exactly two names. The first receives the displayed coordinate and the second
            // receives the first value dumped from device 304 plus the axis ID; for example, axis
            // ID 1 reads device 305.
            string[] strParam = m_tFlowManager.QueryActionParamList("SetLimit1");
            if (strParam == null || strParam.Length != LimitItemCount)
            {
                ShowMessageBox.Show("ERROR: Set Limit 1st\r\n");
                return;
            }

            Calleno.OpenCNC.Machine.SerialServo.AxisInfo axisInfo =
                Calleno.OpenCNC.Machine.SerialServo.GetAxisInfo(m_nAxisIndex);
            int nAxisID = axisInfo.AxisID;

            int j = Convert.ToInt32(strParam[0].Substring(1));
            OCB_AutoTune.ComponentProperty[String.Format("Param{0}.Caption", j)] = OCB_AutoTune.ComponentProperty["DCoord.Value"];

            // Set limit item two 
            j = Convert.ToInt32(strParam[1].Substring(1));
            int PLCDeviceId = 304 + nAxisID;
            double[] AxisPara = Calleno.OpenCNC.Cnc.DebugVar.Dump(PLCDeviceId, 1);
            OCB_AutoTune.ComponentProperty[String.Format("Param{0}.Caption", j)] = AxisPara[0].ToString();
        }

        private void DoSetLimit2(object sender, EventArgs e)
        {
            // Same filling as DoSetLimit1, but for the field names of the second limit.
            string[] strParam = m_tFlowManager.QueryActionParamList("SetLimit2");
            if (strParam == null || strParam.Length != LimitItemCount)
            {
                ShowMessageBox.Show("ERROR: Set Limit 2nd\r\n");
                return;
            }

            Calleno.OpenCNC.Machine.SerialServo.AxisInfo axisInfo =
                Calleno.OpenCNC.Machine.SerialServo.GetAxisInfo(m_nAxisIndex);
            int nAxisID = axisInfo.AxisID;

            int j = Convert.ToInt32(strParam[0].Substring(1));
            OCB_AutoTune.ComponentProperty[String.Format("Param{0}.Caption", j)] = OCB_AutoTune.ComponentProperty["DCoord.Value"];

            // Set limit item two 
            j = Convert.ToInt32(strParam[1].Substring(1));
            int PLCDeviceId = 304 + nAxisID;
            double[] AxisPara = Calleno.OpenCNC.Cnc.DebugVar.Dump(PLCDeviceId, 1);

            OCB_AutoTune.ComponentProperty[String.Format("Param{0}.Caption", j)] = AxisPara[0].ToString();
        }

        private void DoSwitchAdvance(object sender, EventArgs e)
        {
            // The branch choice decides which states the manager visits next, such as the advanced
            // mode state.
            m_tFlowManager.ChooseCase(FlowChart.Branch.Advanced);
        }

        private void DoSwitchNormal(object sender, EventArgs e)
        {
            m_tFlowManager.ChooseCase(FlowChart.Branch.Normal);
        }

        private void DoCalculateGain(object sender, EventArgs e)
        {
            // The first name is the load input; each later name receives result[i - 1]. For
            // example, {"P1","P4","P5"} reads the load from Param1 and writes result[0] to Param4
            // and result[1] to Param5.
            string[] strParam = m_tFlowManager.QueryActionParamList("CalculateGain");

            if (strParam == null)
            {
                ShowMessageBox.Show("ERROR: Calculate Gain\r\n");
                return;
            }

            int j = System.Convert.ToInt32(strParam[0].Substring(1));
            // The cast throws unless the load component holds an int.
            int nLoad = (int)OCB_AutoTune.ComponentValue[String.Format("Param{0}", j)];

            double[] result = m_tFlowManager.CalculateGain(nLoad);

            for (int i = 1; i < strParam.Length; i++)
            {
                j = System.Convert.ToInt32(strParam[i].Substring(1));
                OCB_AutoTune.ComponentValue[String.Format("Param{0}", j)] = result[i - 1];
            }
        }

        private void DoSetParam(object sender, EventArgs e)
        {
            // get used arguments
            string[] szUsedParams = m_tFlowManager.GetScrUsedParamName();

            int nSize = szUsedParams.Length;
            object[] values = new object[nSize];

            for (int i = 0; i < nSize; i++)
            {
                int j = Convert.ToInt32(szUsedParams[i].Substring(1));
                values[i] = OCB_AutoTune.ComponentValue[String.Format("Param{0}", j)];

                if (values[i].GetType() == typeof(Vacant))
                {
                    values[i] = OCB_AutoTune.ComponentProperty[String.Format("Param{0}.Caption", j)];
                }
            }

            // Collects values the same way as DoNextStep, with captions standing in for Vacant
            // components.
            m_tFlowManager.SetParameter(values);
        }

        /// <summary>
        /// Click to abort tunning
        /// </summary>
        private void DoAbortAutoTuning(object sender, EventArgs e)
        {
            isAbortAutoTuning();
        }

        private void ShowPermaStorage(object sender, EventArgs e)
        {
            // The motor is stopped before the question, so it stays stopped even when the user
            // answers No.
            m_tFlowManager.StopMotor();
            isPermaStorage();
        }

        private void FillResultList(FlowChart.AT_ResultInfo[] ret)
        {
            if (ret == null)
            {
                return;
            }
            for (int i = 0; i < ret.Length; i++)
            {
                // Result names follow the same pattern as parameter names; for example, "R2"
                // writes the caption of Result2.
                int j = Convert.ToInt32(ret[i].Name.Substring(1));
                OCB_AutoTune.ComponentProperty[String.Format("Result{0}.Caption", j)] = ret[i].Data.ToString();
            }
        }

        private void OCB_AutoTun_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            RaisePutHint(this, new HintEventArgs(OCB_AutoTune.HintLine));
        }

        /// <summary>
        /// Return XML list items of all connected servo axes
        /// </summary>
        private string FillListItems()
        {
            // Item values are the zero-based axis indexes that DoNextStep reads back from Param1.
            // With no connected servos the list is empty.
            string temp = "<ListItems>";
            for (int i = 0; i < Machine.SerialServo.NumOfConnectServo; i++)
            {
                temp += "<Item>";
                temp += "<ItemCaption>" + Machine.SerialServo.GetAxisInfo(i).Name + "</ItemCaption>";
                temp += "<ItemValue>" + i + "</ItemValue>";
                temp += "</Item>";
            }
            temp += "</ListItems>";
            return temp;
        }

        /// <summary>
        /// Update browser with hint and value that is got from serial counterpart
        /// </summary>
        private void UpdateModeBrowser(int nAxisIndex)
        {
            // Each label of the form "Name" or "Name:Description" selects a drive command by the
            // part before the colon. On the first pass the description is appended, so later
            // passes cut it off and do not append it again. Empty labels and unknown commands are
            // skipped.
            string[] szUsedParams = m_tFlowManager.GetScrUsedParamName();

            Calleno.OpenCNC.Machine.SerialServo.AxisInfo axisInfo =
              Calleno.OpenCNC.Machine.SerialServo.GetAxisInfo(nAxisIndex);

            int nSize = szUsedParams.Length;
            for (int i = 0; i < nSize; i++)
            {
                int j = Convert.ToInt32(szUsedParams[i].Substring(1));
                string szParam = String.Format("Param{0}", j);
                string szHint = OCB_AutoTune.ComponentProperty[szParam + ".HintLabel"];
                int data = 0;

                if (szHint.Length <= 0)
                    continue;

                int fPort = axisInfo.PortID;
                bool bAddHint = szHint.IndexOf(":") > -1;

                if (bAddHint)
                {
                    szHint = szHint.Substring(0, szHint.IndexOf(":"));
                }

                TunningCommand pInfo = ServoCmdInfo.FindFuncCmd(axisInfo.VendorID, szHint);

                if (pInfo == null)
                {
                    continue;
                }

                if (!bAddHint)
                {
                    OCB_AutoTune.ComponentProperty[szParam + ".HintLabel"] += ":" + pInfo.Description;
                }

                // The drive value is read by port, index and sub-index into the parameter field;
                // if nothing is read into it, data stays 0.
                Machine.SerialServo.ReadData(fPort, pInfo.Index, pInfo.SubIndex, ref data);
                OCB_AutoTune.ComponentValue[szParam] = data;
            }
        }

        /// <summary>
        /// Update 'SetParam' table browser 
        /// </summary>
        private void UpdateResultBrowser(int nAxisIndex)
        {
            Calleno.OpenCNC.Machine.SerialServo.AxisInfo axisInfo =
                Calleno.OpenCNC.Machine.SerialServo.GetAxisInfo(nAxisIndex);
            // Every entry in the vendor parameter table is shown under the key
            // "Category-Item.Value".
            List<TunningCommand> list = ServoCmdInfo.GetParaTable(axisInfo.VendorID);

            int fPort = axisInfo.PortID;
            int data;
            string sKey;
            foreach (TunningCommand cmd in list)
            {
                data = 0;
                sKey = cmd.CategoryName + "-" + cmd.ItemName;
                // A failed read shows an error but still writes the value, which stays 0, with its
                // unit. For example, data 120 with unit "Hz" shows "120 (Hz)".
                if (!Machine.SerialServo.ReadData(fPort, cmd.Index, cmd.SubIndex, ref data))
                {
                    ShowMessageBox.Show("ERROR: Read ServoData\r\n"
                        + "Category = " + cmd.CategoryName + ", Item = " + cmd.ItemName);
                }
                OCB_AutoTune.ComponentProperty[sKey + ".Value"] = data.ToString() + " ("+cmd.Unit+")";
            }
        }

        private bool EXIT_Action()
        {
            // Only an active tuning run needs confirmation; exiting from any other state always
            // goes ahead.
            if (m_State != FlowChart.AT_State.Tunning)
            {
                return true;
            }

            if (!isAbortAutoTuning())
            {
                return false;
            }

            return true;
        }

        private bool isAbortAutoTuning()
        {
            // Abort check.
            DialogResult drMessage =
                ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::ConfirmAbortTuning"),
                ResMap.Lookup("MMI::AutoTuning::Title::ConfirmAbortTuning"),
                MMI_MessageBox.InputButton.OKCancel);

            if (drMessage != DialogResult.OK)
            {
                return false;
            }

            // The manager is told to abort only after the user confirms with OK.
            m_tFlowManager.AbortAutoTuning();

            return true;

        }


        private bool isPermaStorage()
        {
            // Perma storge check.
            DialogResult drMessage =
                ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::ShowPermaStorage"),
                ResMap.Lookup("MMI::AutoTuning::Title::ShowPermaStorage"), 
                MMI_MessageBox.InputButton.YesNo);

            if (drMessage != DialogResult.Yes)
            {
                return false;
            }

            // Storage goes ahead only when the user answers Yes.
            m_tFlowManager.PermaStorage();

            return true;
        }

        private void ShowHelp(object sender, CncHelpEventArgs e)
        {
            RaiseShowHelp(this, e);
        }
        #endregion
    }// End of class.
    #endregion
}// End of namespace.
