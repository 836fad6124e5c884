/*
 * StartStep must be called first: it picks a flow chart by the drive vendor of the chosen axis and
 * initialises it with the axis and the page callback. Each page hands in its values as an array
 * matched by position to the current step's parameter names. NextStep and SetParameter store those
 * values and run the step's actions. NextStep and PrevStep move the step index and show the new
 * step through the callback, together with the results that step names. The remaining methods pass
 * straight through to the flow chart.
 */
using System;
using Calleno.MMICommon;
using Calleno.MMICommon.SerialServoEnum;

namespace Calleno.OpenCNC.MMI_AutoTuning
{
    /// <summary>
    /// Drives the auto-tuning wizard of Scr_STAutoTune: picks the vendor's flow chart for the
    /// chosen axis and steps it forward and back, running each step's actions.
    /// </summary>
    public class TuneFlowManager
    {
        /// <summary>
        /// Used until StartStep replaces it.
        /// </summary>
        private FlowChart m_FlowChart = FlowChartFactory.getFlowChart();
        private Vendor m_Vendor = Vendor.YASKAWA_M2_SIGMA5;
        private int m_nAxisIndex;

        public Vendor GetVendor()
        {
            return m_Vendor;
        }

        public void StartStep(int nAxisIndex, FlowChart.StateCallback callback)
        {
            m_nAxisIndex = nAxisIndex;
            // The vendor of the chosen axis decides the flow chart, and any other vendor gets the
            // factory default.
            m_Vendor = Machine.SerialServo.GetAxisInfo(nAxisIndex).VendorID;
            if (m_Vendor == Vendor.CALLENO_M2)
                m_FlowChart = new FlowChart_Calleno_SPD();
            else if (m_Vendor == Vendor.YASKAWA_M2_SIGMA5)
                m_FlowChart = new FlowChart_Yaskawa();
            else
                m_FlowChart = FlowChartFactory.getFlowChart();
            // Init resets the step and the data store, so restarting on another axis begins at the
            // first step.
            m_FlowChart.Init(nAxisIndex, callback);
        }

        /// <summary>
        /// Indexes the step list directly, so it needs a non-empty list.
        /// </summary>
        private FlowChart.AT_Step Current { get { return m_FlowChart.Steps[m_FlowChart.Step]; } }

        public string[] GetScrUsedParamName()
        {
            // A step without parameter names stores nothing from the page.
            return m_FlowChart.Steps.Count == 0 || Current.strParamList == null ? new string[0] : Current.strParamList;
        }

        /// <summary>
        /// Stores the page values under the step's parameter names, runs the step's actions in
        /// order (the first failure stops) and shows the next step with its results.
        /// </summary>
        public FlowChart.ErrCode NextStep(object[] values, ref FlowChart.AT_ResultInfo[] ret)
        {
            if (m_FlowChart.Steps.Count == 0)
                return FlowChart.ErrCode.NoSupportServo;
            Store(values);
            // Actions run in list order and stop at the first failure, leaving the step unchanged
            // so the page can try again.
            if (Current.strActionList != null)
                foreach (string strAction in Current.strActionList)
                {
                    FlowChart.ErrCode err = m_FlowChart.ExecuteAction(strAction);
                    if (err != FlowChart.ErrCode.Success)
                        return err;
                }
            // On the last step the actions still run, but the step stays where it is and ret is
            // left as passed in.
            if (m_FlowChart.Step + 1 >= m_FlowChart.Steps.Count)
                return FlowChart.ErrCode.Success;
            m_FlowChart.Step++;
            ret = Results();
            // Shown after the index moves, so the callback receives the new step's page, fenu and
            // state.
            m_FlowChart_Show(ret);
            return FlowChart.ErrCode.Success;
        }

        public void PrevStep()
        {
            // At step 0 there is nothing before it and the call is ignored; going back runs no
            // actions.
            if (m_FlowChart.Step > 0)
            {
                m_FlowChart.Step--;
                m_FlowChart_Show(Results());
            }
        }

        private FlowChart.AT_ResultInfo[] Results()
        {
            string[] names = Current.strUsedRetList;
            if (names == null)
                return null;
            // Each name is looked up in the flow chart's store, and unset names come back as empty
            // strings.
            FlowChart.AT_ResultInfo[] ret = new FlowChart.AT_ResultInfo[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                ret[i].Name = names[i];
                ret[i].Data = m_FlowChart.GetData(names[i]);
            }
            return ret;
        }

        private void m_FlowChart_Show(FlowChart.AT_ResultInfo[] ret)
        {
            // Without a callback the step still moves, but no page is shown.
            if (m_FlowChart.Callback != null)
                m_FlowChart.Callback(Current.nState, m_nAxisIndex, Current.strScr, Current.strFenu, ret);
        }

        private void Store(object[] values)
        {
            string[] names = GetScrUsedParamName();
            // Extra values or extra names are ignored: three names and two values set only the
            // first two.
            for (int i = 0; i < names.Length && i < values.Length; i++)
                m_FlowChart.SetParameter(names[i], values[i]);
        }

        /// <summary>Stores the page values and writes them to the drive (the step's actions but the aux function).</summary>
        public void SetParameter(object[] values)
        {
            Store(values);
            if (Current.strActionList != null)
                foreach (string strAction in Current.strActionList)
                    if (strAction != "EnableAuxFunction" && m_FlowChart.ExecuteAction(strAction) != FlowChart.ErrCode.Success)
                        return;
        }

        /// <summary>Stores the page values and switches the drive's aux function (servo on) on.</summary>
        public void EnableAuxFunction(object[] values)
        {
            Store(values);
            // The action's result is not returned.
            m_FlowChart.ExecuteAction("EnableAuxFunction");
        }

        public void JogMotor() { m_FlowChart.ExecuteJogMotor(); }
        public void StopMotor() { m_FlowChart.ExecuteStopMotor(); }
        public string[] QueryActionParamList(string strAction) { return m_FlowChart.QueryActionParamList(strAction); }
        public void ChooseCase(FlowChart.Branch branch) { m_FlowChart.ChooseCase(branch); }
        public double[] CalculateGain(int nBandwidth) { return m_FlowChart.CalculateGain(nBandwidth); }
        public void AbortAutoTuning() { m_FlowChart.AbortAutoTuning(); }
        public void PermaStorage() { m_FlowChart.PermaStorage(); }
    }
}
