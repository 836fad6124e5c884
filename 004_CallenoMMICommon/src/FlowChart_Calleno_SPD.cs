/*
 * Drives a servo auto-tuning wizard for one axis over the serial servo link, on top of the
 * FlowChart step machinery. The constructor fills m_tStepList with axis, mode and result steps,
 * and ChooseCase can append an advanced-parameter step at index 3. Each drive command is looked up
 * by vendor ID and a function name such as Fn-00 or Fn-10, then read or written by port, index and
 * subindex. StartTun switches tuning on, and CTimerEvent polls the drive until Fn-00 reads zero.
 * StopAutoTuning or AbortAutoTuning then clear the functions and report AT_State.Result through
 * m_StateCallFunc, with the axis resolved from GetParameterData(1) throughout.
 */
using System;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
namespace Calleno.MMICommon
{
    class FlowChart_Calleno_SPD : FlowChart
    {
        #region ENUM_Section

        /// <summary>
        /// Values written to or compared against the Fn-00 and Fn-10 function registers;
        /// ExecuteJogMotor only jogs when Fn-00 reads back Jog (1), the value ExecuteServoOn
        /// writes.
        /// </summary>
        private enum AuxFunction : int
        {
            NoAction = 0,
            Jog = 1,
            EnableTuning = 2
        }

        private enum ControlMode : int
        {
            VelControl = 0,
            PosControl = 1,
        }

        /// <summary>
        /// Written to Fn-01 to run or stop jogging; DisableTuningFunctions also writes Stop (0) to
        /// Fn-02.
        /// </summary>
        private enum JogDirection : int
        {
            Stop = 0,
            Forward = 1,
            Reverse = 2,
        }

        /// <summary>
        /// Indexes into the array returned by CalculateGain, so the order here fixes where each of
        /// the five gains (0 to 4) lands.
        /// </summary>
        private enum Gain : int
        {
            PosLoopGain = 0,
            SpdLoopGain = 1,
            SpdLoopTime = 2,
            SpdFilterTime = 3,
            TrqCmdFilterTime = 4,
        }

        private enum TuningType : int
        {
            NoFunction = 0,
            InertiaEstimate = 1,
            FullyTuning = 2,
        }

        #endregion

        /// <summary>
        /// Set by CTimerEvent when the P17-00 register reads non-zero; this class only ever sets it
        /// to true, and StopAutoTuning skips its stop message and PermaStorage while it is set.
        /// </summary>
        public bool m_isAlarmOccur; //是否發生伺服端警告
        #region Constructor_Section
        public FlowChart_Calleno_SPD()
        {
            // Step order matters: StartTun reads m_tStepList[m_nStep + 1], so when m_nStep is 1
            // the mode step relies on the result step at index 2 for the next screen and its R1
            // result list.
            AT_Step tStep = new AT_Step();

            //Step 0.
            tStep.strScr = "AutoTuning_Home.xml";
            tStep.strFenu = "ST_AutoTuning_Home";
            tStep.strParamList = new string[] { "P1" };
            tStep.strUsedRetList = null;
            tStep.strActionList = new string[] { "CheckAxis" };
            tStep.nState = AT_State.SetAxis;
            m_tStepList.Add(tStep);

            //Step 1.
            tStep.strScr = "AutoTuning_SPDSetMode_2000.xml";
            tStep.strFenu = "ST_AutoTuning_Calleno_Mode";
            tStep.strParamList = new string[] { "P2" };
            tStep.strUsedRetList = new string[] { "R1" };
            // WriteType is handled in ExecuteAction by writing P2 to register P2-23; StartTun,
            // CheckTunStatus and step 0's CheckAxis are not listed there and go to
            // base.ExecuteAction.
            tStep.strActionList = new string[] { "WriteType", "StartTun", "CheckTunStatus" };
            tStep.nState = AT_State.SetMode;
            m_tStepList.Add(tStep);

            //Step 2.
            tStep.strScr = "AutoTuning_SPDResult_2000.xml";
            tStep.strFenu = "ST_AutoTuning_Result";
            tStep.strParamList = null;
            tStep.strUsedRetList = new string[] { "R1" };
            tStep.strActionList = null;
            tStep.nState = AT_State.Tunning;
            m_tStepList.Add(tStep);
        }
        #endregion Constructor_Section

        #region Public_Method_Overrride_Section

        /// <summary>
        /// For Branch.Advanced, appends the advanced-parameter step and jumps to it; other branches
        /// keep the current m_nStep. Either way Fn-03 is switched off first, and the UI is then
        /// told to show the current step's screen under AT_State.AdavncedMode.
        /// </summary>
        public override void ChooseCase(Branch Tune_Case)
        {
            //Update step list
            if (Tune_Case == Branch.Advanced)
            {
                AT_Step tStep = new AT_Step();

                tStep.strScr = "AutoTuning_AdvancedMode_2000.xml";
                tStep.strFenu = "ST_AutoTuning_AdvancedMode";
                // ExecuteAction writes P4 to P11 to drive registers through the first eight
                // actions below; P3 and EnableAuxFunction are not mapped in this class.
                tStep.strParamList = new string[] { "P3", "P4", "P5", "P6", "P7", "P8", "P9", "P10", "P11" };
                tStep.strUsedRetList = null;
                tStep.strActionList = new string[] { "SetPosGain", "SetSpdGain", "SetSpdTimeCons", "SetSpdFilterTime", "SetTrqFilterTime", "SetAcceleration", "SetJerk", "SetSpeed", "EnableAuxFunction" };
                tStep.nState = AT_State.AdavncedMode;
                // Each Advanced call appends another step, but index 3 still points at the first
                // one appended, right after the constructor's three steps.
                m_tStepList.Add(tStep);

                //Advance Mode Index is 3
                m_nStep = 3;
            }

            CheckControlMode();
            m_StateCallFunc(AT_State.AdavncedMode, (int)GetParameterData(1), m_tStepList[m_nStep].strScr, m_tStepList[m_nStep].strFenu, null);
        }

        /// <summary>
        /// Unknown action names return null; CalculateGain depends on its own entry holding six
        /// names.
        /// </summary>
        public override string[] QueryActionParamList(string strAction)
        {
            string[] strResult = null;
            switch (strAction)
            {
                case "CalculateGain": strResult = new string[] { "P3", "P4", "P5", "P6", "P7", "P8" }; break;
                case "InitAdvancedPar": strResult = new string[] { "P3", "P4", "P5", "P6", "P7", "P8", "P9", "P10", "P11" }; break;
            }
            return strResult;
        }

        /// <summary>
        /// The result has strList.Length - 1 = 5 slots, indexed by the Gain enum. Example with
        /// nBandwidth 50: both loop gains are 500, SpdLoopTime is 100000 / (2 * 3.14159 * 50 / 10)
        /// ≈ 3183.1, and both filter times are 100000 / (2 * 3.14159 * 50 * 4) ≈ 79.6. With
        /// nBandwidth 0 the three time values become double infinity instead of throwing.
        /// </summary>
        public override double[] CalculateGain(int nBandwidth)
        {
            double Gains = 3.14159;
            string[] strList = QueryActionParamList("CalculateGain");
            double[] dAdvanceResult = new double[strList.Length - 1];

            dAdvanceResult[(int)Gain.PosLoopGain] = 10 * nBandwidth;
            dAdvanceResult[(int)Gain.SpdLoopGain] = 10 * nBandwidth;
            dAdvanceResult[(int)Gain.SpdLoopTime] = 100000.0 / (2 * Gains * nBandwidth / 10);
            dAdvanceResult[(int)Gain.SpdFilterTime] = 100000.0 / (2 * Gains * nBandwidth * 4);
            dAdvanceResult[(int)Gain.TrqCmdFilterTime] = dAdvanceResult[(int)Gain.SpdFilterTime];

            return dAdvanceResult;
        }

        #endregion Public_Method_Overrride_Section

        #region Execution_Action_Section

        /// <summary>
        /// Maps each action name to a wizard parameter and the drive register WriteData sends it
        /// to; names not listed go to base.ExecuteAction, whose result is returned unchanged.
        /// </summary>
        public override ErrCode ExecuteAction(string strAction)
        {
            ErrCode retErrCode = ErrCode.NoSupportAction;

            switch (strAction)
            {
                case "WriteType": retErrCode = WriteData("P2", "P2-23"); break;
                case "SetPosGain": retErrCode = WriteData("P4", "P2-01"); break;
                case "SetSpdGain": retErrCode = WriteData("P5", "P2-02"); break;
                case "SetSpdTimeCons": retErrCode = WriteData("P6", "P2-03"); break;
                case "SetSpdFilterTime": retErrCode = WriteData("P7", "P2-04"); break;
                case "SetTrqFilterTime": retErrCode = WriteData("P8", "P2-06"); break;

                case "SetAcceleration": retErrCode = WriteData("P10", "P6-10"); break;
                case "SetJerk": retErrCode = WriteData("P9", "P6-11"); break;
                case "SetSpeed": retErrCode = WriteData("P11", "Fn-02"); break;
                default: retErrCode = base.ExecuteAction(strAction); break;

            }

            return retErrCode;
        }

        /// <summary>
        /// Reads the Fn-03 function register and writes 0 only when it is non-zero, so an already
        /// cleared register gets no write.
        /// </summary>
        private void CheckControlMode()
        {
            int nAuxFuncValue = 0;
            int nAxisID = (int)GetParameterData(1);
            Machine.SerialServo.AxisInfo tAxisInfo = Machine.SerialServo.GetAxisInfo(nAxisID);

            TunningCommand tSetEnableCmd = ServoCmdInfo.FindFuncCmd(tAxisInfo.VendorID, "Fn-03");

            Machine.SerialServo.ReadData(tAxisInfo.PortID, tSetEnableCmd.Index, tSetEnableCmd.SubIndex, ref nAuxFuncValue);
            if (nAuxFuncValue != 0)
            { //Disable Function switch
                Machine.SerialServo.WriteData(tAxisInfo.PortID, tSetEnableCmd.Index, tSetEnableCmd.SubIndex, 0);
            }
        }

        public override ErrCode StartTun()
        {
            int nAxisID = (int)GetParameterData(1);
            Machine.SerialServo.AxisInfo tAxisInfo = Machine.SerialServo.GetAxisInfo(nAxisID);
           
            ErrCode nRetVal = ErrCode.Success;
            // The UI is asked through QueryStartTun first; a false answer returns UserAbort with
            // nothing written to the drive. Otherwise the next step's results are gathered,
            // AT_State.StartTun is sent with that step's screen, and EnableTuning (2) is written
            // to Fn-10 and then to Fn-00.
            bool isSuccess = m_StateCallFunc(AT_State.QueryStartTun, (int)GetParameterData(1), "", "", null);

            if (isSuccess)
            {
                if (nRetVal != ErrCode.Success)
                    return nRetVal;

                // m_nStep + 1 must be a valid index whose step has a non-null strUsedRetList, or
                // this line throws.
                AT_ResultInfo[] pResult = new AT_ResultInfo[m_tStepList[m_nStep + 1].strUsedRetList.Length];

                for (int nIndex = 0; nIndex < m_tStepList[m_nStep + 1].strUsedRetList.Length; nIndex++)
                {
                    pResult[nIndex].Name = m_tStepList[m_nStep + 1].strUsedRetList[nIndex];
                    pResult[nIndex].Data = GetData(m_tStepList[m_nStep + 1].strUsedRetList[nIndex]);
                }

                m_StateCallFunc(AT_State.StartTun, (int)GetParameterData(1), m_tStepList[m_nStep + 1].strScr, m_tStepList[m_nStep + 1].strFenu, pResult);

                TunningCommand tEnableTuningCmd = ServoCmdInfo.FindFuncCmd(tAxisInfo.VendorID, "Fn-10");
                TunningCommand tOCBCmd = ServoCmdInfo.FindFuncCmd(tAxisInfo.VendorID, "Fn-00");

                //Start tuning
                if (!Machine.SerialServo.WriteData(tAxisInfo.PortID, tEnableTuningCmd.Index, tEnableTuningCmd.SubIndex, (int)AuxFunction.EnableTuning))
                {
                    // A failed Fn-10 write stops tuning and returns at once, so Fn-00 is not
                    // written.
                    StopAutoTuning();
                    ShowMessageBox.Show("Error: Break Auto-Tuning\r\nVendor:" + tAxisInfo.VendorID + ", State : StartTun");
                    return ErrCode.WriteServo;
                }

                //Start open loop
                if(!Machine.SerialServo.WriteData(tAxisInfo.PortID,tOCBCmd.Index,tOCBCmd.SubIndex,(int)AuxFunction.EnableTuning))
                {
                    // A failed Fn-00 write also stops tuning, but control falls through to return
                    // WriteServo at the end.
                    StopAutoTuning();
                    ShowMessageBox.Show("Error: Break Auto-Tuning\r\nVendor:" + tAxisInfo.VendorID + ", State : StartTun");
                    nRetVal = ErrCode.WriteServo;
                }
            }
            else
            {
                nRetVal = ErrCode.UserAbort;
            }

            return nRetVal;
        }

        public override void CTimerEvent(object sender, EventArgs e)
        {
            //Data of get
            int nAuxFuncData = 0;
            int nAlarmData = 0;

            //Input param
            int nAxisID = (int)GetParameterData(1);
            Machine.SerialServo.AxisInfo tAxisInfo = Machine.SerialServo.GetAxisInfo(nAxisID);

            TunningCommand tEnTunCmd = ServoCmdInfo.FindFuncCmd(tAxisInfo.VendorID, "Fn-00");
            TunningCommand tAlarmCmd = ServoCmdInfo.FindFuncCmd(tAxisInfo.VendorID, "P17-00");

            // Each tick reads the Fn-00 function register and the P17-00 alarm register; a
            // non-zero alarm latches m_isAlarmOccur for StopAutoTuning.
            Machine.SerialServo.ReadData(tAxisInfo.PortID, tEnTunCmd.Index, tEnTunCmd.SubIndex, ref nAuxFuncData);
            Machine.SerialServo.ReadData(tAxisInfo.PortID, tAlarmCmd.Index, tAlarmCmd.SubIndex, ref nAlarmData);
            if (0 != nAlarmData)
            {
                m_isAlarmOccur = true;
            }
            // While Fn-00 stays non-zero the UI gets AT_State.Tunning each tick; once it reads
            // zero, StopAutoTuning ends the run and disables m_OCB_Timer.
            if (nAuxFuncData != 0)
            {
                m_StateCallFunc(AT_State.Tunning, (int)GetParameterData(1), "", "", null);
            }
            else
            {
                StopAutoTuning();//Stop auto-tuning when register get off
            }
        }

        /// <summary>
        /// Writes 1 to Fn-00, the same value as AuxFunction.Jog that ExecuteJogMotor checks for, so
        /// this has to run before jogging.
        /// </summary>
        public override ErrCode ExecuteServoOn()
        {
            ErrCode nRetVal = ErrCode.Success;

            int nAxisID = (int)GetParameterData(1);
            Machine.SerialServo.AxisInfo tAxisInfo = Machine.SerialServo.GetAxisInfo(nAxisID);
            TunningCommand tSetServoOnCmd = ServoCmdInfo.FindFuncCmd(tAxisInfo.VendorID, "Fn-00");

            if (!Machine.SerialServo.WriteData(tAxisInfo.PortID, tSetServoOnCmd.Index, tSetServoOnCmd.SubIndex, 1))
            {
                StopAutoTuning();
                ShowMessageBox.Show("Error: Break Auto-Tuning\r\nVendor:" + tAxisInfo.VendorID + ", State : Set Servo On and Enable Aux Function");
                nRetVal = ErrCode.WriteServo;
            }

            return nRetVal;
        }

        public override ErrCode ExecuteJogMotor()
        {

            int nTunCmdStatus = 0;
            ErrCode nRetVal = ErrCode.Success;
            int nAxisID = (int)GetParameterData(1);
            Machine.SerialServo.AxisInfo tAxisInfo = Machine.SerialServo.GetAxisInfo(nAxisID);

            TunningCommand tSetTunningCmd = ServoCmdInfo.FindFuncCmd(tAxisInfo.VendorID, "Fn-00");
            TunningCommand tJOGMotorCmd = ServoCmdInfo.FindFuncCmd(tAxisInfo.VendorID, "Fn-01");

            Machine.SerialServo.ReadData(tAxisInfo.PortID, tSetTunningCmd.Index, tSetTunningCmd.SubIndex, ref nTunCmdStatus);


            // Jogging is refused with NoSupportAction unless Fn-00 already reads Jog (1), as left
            // by ExecuteServoOn; only Forward is written in this method.
            if (nTunCmdStatus == (int)AuxFunction.Jog)
            {
                if (!Machine.SerialServo.WriteData(tAxisInfo.PortID, tJOGMotorCmd.Index, tJOGMotorCmd.SubIndex, (int)JogDirection.Forward))
                {
                    ShowMessageBox.Show("Error: Break Auto-Tuning\r\nVendor:" + tAxisInfo.VendorID + ", State : JOG motor");
                    nRetVal = ErrCode.WriteServo;
                }
            }
            else
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::JogMotorErr"));
                nRetVal = ErrCode.NoSupportAction;
            }

            return nRetVal;
        }

        /// <summary>
        /// Both writes are attempted even if the first fails: Stop on Fn-01, then NoAction on
        /// Fn-00. WriteServo is returned if either failed, with one message per failure.
        /// </summary>
        public override ErrCode ExecuteStopMotor()
        {
            ErrCode nRetVal = ErrCode.Success;

            int nAxisID = (int)GetParameterData(1);
            Machine.SerialServo.AxisInfo tAxisInfo = Machine.SerialServo.GetAxisInfo(nAxisID);

            TunningCommand tSetEnableCmd = ServoCmdInfo.FindFuncCmd(tAxisInfo.VendorID, "Fn-00");
            TunningCommand tJOGMotorCmd = ServoCmdInfo.FindFuncCmd(tAxisInfo.VendorID, "Fn-01");

            if (!Machine.SerialServo.WriteData(tAxisInfo.PortID, tJOGMotorCmd.Index, tJOGMotorCmd.SubIndex, (int)JogDirection.Stop))
            {
                ShowMessageBox.Show("Error: Break Auto-Tuning\r\nVendor:" + tAxisInfo.VendorID + ", State : Stop motor");
                nRetVal = ErrCode.WriteServo;
            }
            if (!Machine.SerialServo.WriteData(tAxisInfo.PortID, tSetEnableCmd.Index, tSetEnableCmd.SubIndex, (int)AuxFunction.NoAction))
            {
                ShowMessageBox.Show("Error: Break Auto-Tuning\r\nVendor:" + tAxisInfo.VendorID + ", State : Set Servo Off");
                nRetVal = ErrCode.WriteServo;
            }

            return nRetVal;
        }

        public override void StopAutoTuning()
        {
            // m_OCB_Timer is disabled before the drive is touched. Unlike AbortAutoTuning this
            // leaves Fn-00 untouched, and it makes the result permanent through PermaStorage
            // unless an alarm was seen.
            m_OCB_Timer.Enabled = false;
            int nAxisID = (int)GetParameterData(1);
            Machine.SerialServo.AxisInfo tAxisInfo = Machine.SerialServo.GetAxisInfo(nAxisID);

            //Write Vendor Command
            //Disable Function
            DisableTuningFunctions(tAxisInfo);

            //Close Window step 1

            m_StateCallFunc(AT_State.Result, (int)GetParameterData(1), "", "", null);

            //Close Window step 2
            if (!m_isAlarmOccur)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::StopAutoTunning"));

                //Write permanent
                PermaStorage();
            }

        }

        /// <summary>
        /// Clears jog, speed and the Fn-10 tuning switch of the axis's drive.
        /// </summary>
        private void DisableTuningFunctions(Machine.SerialServo.AxisInfo tAxisInfo)
        {
            TunningCommand tJOGMotorCmd = ServoCmdInfo.FindFuncCmd(tAxisInfo.VendorID, "Fn-01");
            TunningCommand tWriteSpeedCmd = ServoCmdInfo.FindFuncCmd(tAxisInfo.VendorID, "Fn-02");
            TunningCommand tEnableCmd = ServoCmdInfo.FindFuncCmd(tAxisInfo.VendorID, "Fn-10");

            // Write results are ignored, so each of the three writes is tried regardless of the
            // others.
            Machine.SerialServo.WriteData(tAxisInfo.PortID, tJOGMotorCmd.Index, tJOGMotorCmd.SubIndex, (int)JogDirection.Stop);
            Machine.SerialServo.WriteData(tAxisInfo.PortID, tWriteSpeedCmd.Index, tWriteSpeedCmd.SubIndex, (int)JogDirection.Stop);
            Machine.SerialServo.WriteData(tAxisInfo.PortID, tEnableCmd.Index, tEnableCmd.SubIndex, (int)AuxFunction.NoAction);
        }

        /// <summary>
        /// When Operater abort tuning and close tuning screen
        /// </summary>
        public override void AbortAutoTuning()
        {
            // Clears the same functions as StopAutoTuning plus Fn-00, and does not call
            // PermaStorage; the abort message appears before AT_State.Result is reported.
            m_OCB_Timer.Enabled = false;
            int nAxisID = (int)GetParameterData(1);
            Machine.SerialServo.AxisInfo tAxisInfo = Machine.SerialServo.GetAxisInfo(nAxisID);

            //Write Vendor Command
            //Disable Function
            TunningCommand tSetEnableCmd = ServoCmdInfo.FindFuncCmd(tAxisInfo.VendorID, "Fn-00");

            DisableTuningFunctions(tAxisInfo);
            Machine.SerialServo.WriteData(tAxisInfo.PortID, tSetEnableCmd.Index, tSetEnableCmd.SubIndex, (int)AuxFunction.NoAction);

            //Close Window
            ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::AbortTuning"));
            m_StateCallFunc(AT_State.Result, (int)GetParameterData(1), "", "", null);
        }

        /// <summary>
        /// Write permanent
        /// </summary>
        public override void PermaStorage()
        {
            //Write Vendor Command
            int nAxisID = (int)GetParameterData(1);
            Machine.SerialServo.AxisInfo tAxisInfo = Machine.SerialServo.GetAxisInfo(nAxisID);
            TunningCommand tSetEnableCmd = ServoCmdInfo.FindFuncCmd(tAxisInfo.VendorID, "Fn-30");

            // The result of writing 1 to Fn-30 is not checked, so a failed write is not reported.
            Machine.SerialServo.WriteData(tAxisInfo.PortID, tSetEnableCmd.Index, tSetEnableCmd.SubIndex, 1);
        }

        #endregion Execution_Action_Section

    }
}
