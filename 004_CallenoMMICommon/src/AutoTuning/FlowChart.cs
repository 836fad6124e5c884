/*
 * Holds the state a tuning wizard shares: the step list, the current step index, the page
 * callback, a 500 ms UI timer and a string-keyed store. "P" keys hold values from the pages, P1
 * being the axis index, and "R" keys hold results computed by actions. Init must run first; it
 * clears the store, sets P1 and returns to step 0. ExecuteAction maps action names to the common
 * checks and to virtual drive operations that report no support until a subclass overrides them. A
 * successful StartTun starts the timer, which ends the tuning through StopAutoTuning once the
 * serial servo link is lost.
 */
using System;
using System.Collections.Generic;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    /// <summary>
    /// The servo auto-tuning wizard: a list of steps (page, fenu, parameters, actions, results).
    /// The base runs the common actions; the vendor flow charts add the drive-specific ones.
    /// </summary>
    public class FlowChart
    {
        public enum Branch { Normal, Advanced }

        /// <summary>
        /// The values start at 1, and page callbacks receive them as the step's state.
        /// </summary>
        public enum AT_State { SetAxis = 1, SetLimit, SetMode, QueryStartTun, StartTun, Tunning, Result, AdavncedMode }

        public enum ErrCode { Success, NoSupportAction, NoSupportServo, WriteServo, LimitLength, UserAbort, NotAutoMode }

        public struct AT_Step
        {
            public string strScr;
            public string strFenu;
            public string[] strParamList;
            public string[] strUsedRetList;
            public string[] strActionList;
            public AT_State nState;
        }

        public struct AT_ResultInfo
        {
            public string Name;
            public object Data;
        }

        public delegate bool StateCallback(AT_State state, int nAxisIndex, string strScr, string strFenu, AT_ResultInfo[] ret);

        protected List<AT_Step> m_tStepList = new List<AT_Step>();
        protected int m_nStep;
        protected StateCallback m_StateCallFunc;
        protected System.Windows.Forms.Timer m_OCB_Timer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Values are plain objects: page values are kept as passed, while actions store strings,
        /// ints and doubles.
        /// </summary>
        private Dictionary<string, object> m_Data = new Dictionary<string, object>();

        public FlowChart()
        {
            m_OCB_Timer.Interval = 500;
            // The handler forwards to the virtual CTimerEvent, so a subclass's override runs on
            // every tick.
            m_OCB_Timer.Tick += new EventHandler(delegate(object s, EventArgs e) { CTimerEvent(s, e); });
        }

        public int Step { get { return m_nStep; } set { m_nStep = value; } }
        public List<AT_Step> Steps { get { return m_tStepList; } }
        public StateCallback Callback { get { return m_StateCallFunc; } }

        /// <summary>Starts the flow on an axis: P1 is the axis index.</summary>
        public void Init(int nAxisIndex, StateCallback callback)
        {
            m_OCB_Timer.Enabled = false;
            m_Data.Clear();
            // Stored boxed as an int; GetParameterData(1) is cast back with (int) wherever it is
            // used.
            m_Data["P1"] = nAxisIndex;
            m_nStep = 0;
            m_StateCallFunc = callback;
        }

        public void SetParameter(string strName, object value)
        {
            m_Data[strName] = value;
        }

        public virtual void ChooseCase(Branch Tune_Case)
        {
            // Here the branch is ignored and the current step is shown again, with no results.
            m_StateCallFunc(m_tStepList[m_nStep].nState, (int)GetParameterData(1), m_tStepList[m_nStep].strScr, m_tStepList[m_nStep].strFenu, null);
        }

        public virtual string[] QueryActionParamList(string strAction)
        {
            return null;
        }

        public virtual double[] CalculateGain(int nBandwidth)
        {
            return new double[0];
        }

        public virtual ErrCode ExecuteAction(string strAction)
        {
            switch (strAction)
            {
                case "CheckAxis": return CheckAxis();
                case "SetLimit": return SetLimit();
                // Succeeds only if R3 is a double above zero, as SetLimit stores it. A zero
                // stroke, or no SetLimit before, gives LimitLength.
                case "CheckLimit": return GetResultData(3) is double && (double)GetResultData(3) > 0 ? ErrCode.Success : ErrCode.LimitLength;
                case "StartTun":
                    ErrCode err = StartTun();
                    // The timer watches only a run that actually started.
                    if (err == ErrCode.Success)
                        m_OCB_Timer.Enabled = true;
                    return err;
                case "CheckTunStatus": return Machine.SerialServo.isConnect ? ErrCode.Success : ErrCode.NoSupportServo;
                case "EnableAuxFunction": return ExecuteServoOn();
            }
            // Any name not listed above gives NoSupportAction.
            return ErrCode.NoSupportAction;
        }

        public virtual ErrCode StartTun()
        {
            return ErrCode.NoSupportServo;
        }

        public virtual void CTimerEvent(object sender, EventArgs e)
        {
            // Checked every 500 ms while tuning; losing the link ends the flow in the Result
            // state.
            if (!Machine.SerialServo.isConnect)
                StopAutoTuning();
        }

        public virtual ErrCode ExecuteServoOn() { return ErrCode.NoSupportAction; }
        public virtual ErrCode ExecuteJogMotor() { return ErrCode.NoSupportAction; }
        public virtual ErrCode ExecuteStopMotor() { return ErrCode.NoSupportAction; }

        public virtual void StopAutoTuning()
        {
            m_OCB_Timer.Enabled = false;
            // The callback gets empty page names and no results.
            m_StateCallFunc(AT_State.Result, (int)GetParameterData(1), "", "", null);
        }

        public virtual void AbortAutoTuning()
        {
            StopAutoTuning();
        }

        /// <summary>Vendors whose drives keep tuned values without a save command store nothing.</summary>
        public virtual void PermaStorage()
        {
        }

        public object GetData(string strName)
        {
            object value;
            // A missing name gives an empty string rather than null, which fails the 'is double'
            // test in CheckLimit.
            return m_Data.TryGetValue(strName, out value) ? value : "";
        }

        protected object GetParameterData(int nNo) { return GetData("P" + nNo); }
        protected object GetResultData(int nNo) { return GetData("R" + nNo); }

        /// <summary>Writes parameter strParam to the drive command strCmdNo of the current axis.</summary>
        protected ErrCode WriteData(string strParam, string strCmdNo)
        {
            // P1 selects the axis whose drive receives the write.
            Machine.SerialServo.AxisInfo tAxisInfo = Machine.SerialServo.GetAxisInfo((int)GetParameterData(1));
            TunningCommand cmd = ServoCmdInfo.FindFuncCmd(tAxisInfo.VendorID, strCmdNo);
            if (cmd == null)
                return ErrCode.NoSupportServo;
            // The stored value may be a string or a number, and it is rounded to the nearest
            // integer with halves going to even: 12.5 gives 12 and 13.5 gives 14.
            int nValue = (int)Math.Round(Convert.ToDouble(GetData(strParam)));
            // Index and sub-index come from the vendor's command table; a write the drive refuses
            // gives WriteServo.
            return Machine.SerialServo.WriteData(tAxisInfo.PortID, cmd.Index, cmd.SubIndex, nValue) ? ErrCode.Success : ErrCode.WriteServo;
        }

        /// <summary>Motor revolutions to travel of the axis, in display units.</summary>
        protected double MotorCircleToScrewDistance(int nCircle, int nAxisNum)
        {
            // R2, set by CheckAxis, scales the result down by 10 to the power R2: 2 revolutions,
            // pitch 5000, ratio 1 and R2 = 3 give 10.
            return nCircle * (double)Machine.Axis.Pitch(nAxisNum) * (double)Machine.Axis.TeethRatio(nAxisNum) / Math.Pow(10, (int)GetResultData(2));
        }

        /// <summary>Tuning moves the axis under program control, so the CNC must be in auto mode.</summary>
        protected ErrCode SwitchToAutoMode()
        {
            if (Cnc.State.CncMode == Cnc.ECncMode.Auto)
                return ErrCode.Success;
            ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::SwitchAutoMode"));
            return ErrCode.NotAutoMode;
        }

        /// <summary>R1 axis name, R2 decimal digits of the axis.</summary>
        private ErrCode CheckAxis()
        {
            int nAxis = (int)GetParameterData(1);
            // P1 must index a connected serial servo: with 3 connected, only 0 to 2 pass.
            if (nAxis < 0 || nAxis >= Machine.SerialServo.NumOfConnectServo)
                return ErrCode.NoSupportServo;
            Machine.SerialServo.AxisInfo tAxisInfo = Machine.SerialServo.GetAxisInfo(nAxis);
            // A drive whose vendor has no command table cannot be tuned.
            if (DriverInfo.GetDriverListByVendorID((int)tAxisInfo.VendorID) == null)
                return ErrCode.NoSupportServo;
            m_Data["R1"] = tAxisInfo.Name;
            // MotorCircleToScrewDistance divides by 10 to the power of this value.
            m_Data["R2"] = Machine.Param.CtrlPrecision + 1;
            return ErrCode.Success;
        }

        /// <summary>
        /// From the two limits (P2/P3 positions, P4/P5 feedback counts): R3 stroke, R4 and R6 the
        /// counts at limit 1 and at the start limit 2, R5 the counts between them.
        /// </summary>
        private ErrCode SetLimit()
        {
            try
            {
                double d1 = Convert.ToDouble(GetParameterData(2)), d2 = Convert.ToDouble(GetParameterData(3));
                double c1 = Convert.ToDouble(GetParameterData(4)), c2 = Convert.ToDouble(GetParameterData(5));
                // Example: limits at 10 and -40 with counts 2000 and 12000 give R3 = 50, R4 =
                // 2000, R5 = 10000 and R6 = 12000.
                m_Data["R3"] = Math.Abs(d1 - d2);
                m_Data["R4"] = c1;
                m_Data["R5"] = Math.Abs(c1 - c2);
                m_Data["R6"] = c2;
            }
            catch (FormatException)
            {
                return ErrCode.LimitLength;
            }
            return ErrCode.Success;
        }
    }
}
