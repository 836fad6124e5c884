/*
 * Start accepts exactly one parameter, the axis group, and registers one catch-9 capture for that
 * group on channel 1 with a rule that starts capturing at once. It then starts the base class's
 * polling. When the run ends, HandleDumpFinish turns channel 1 into points of elapsed milliseconds
 * against error and finds the largest absolute error. It frees the registration and reports
 * success with that value and the curve, or reports failure when there are no samples.
 */
using System;
using System.Collections.Generic;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Records the synchronous error between spindle and linear axis of one axis group while the
    /// tapping test program runs, and reports the curve and the largest error.
    /// </summary>
    public class SpindleTappingAdjustAPI : AdjustAPI
    {
        private const int SyncErrCatch = 9;

        public override bool Start(List<object> AdjustParamList, ConfirmResult callback)
        {
            // Returns false, changing nothing, unless the list holds exactly one item and a
            // callback is given.
            if (AdjustParamList.Count != 1 || callback == null)
                return false;
            int nAxisGroup = (int)AdjustParamList[0];
            TCatchRuleEx[] tRule = CreateTriggerDumpRule();
            // Old registrations and records are cleared before the new catch is registered and
            // polling starts.
            InitLogInstance(callback);
            RegisterPollingTask();
            RegisterPollingEventandChannel(3, tRule, tRule.Length, SyncErrCatch, nAxisGroup, 1);
            StartMonitorTask();
            return true;
        }

        protected override TCatchRuleEx[] CreateTriggerDumpRule()
        {
            return CreateNoneRule();
        }

        protected override void HandleDumpFinish()
        {
            AdjustEnum.ResultData result = new AdjustEnum.ResultData(new List<AdjustEnum.Channel>());
            List<EventTriggerStruct.DataNode> tErr = m_RecordPool.GetPointList(1);
            // With no samples the failure is reported with the empty result.
            if (tErr == null || tErr.Count == 0)
            {
                ConfirmAdjustState(AdjustEnum.EAdjustState.AD_FAIL, result);
                return;
            }
            AdjustEnum.Channel cha = new AdjustEnum.Channel(ResMap.Lookup("MMI::AdjustApplication::Y_SYNCERR"));
            double dMax = 0;
            foreach (EventTriggerStruct.DataNode node in tErr)
            {
                // X is the time in milliseconds since the first sample; Y is the raw error
                // truncated to int.
                cha.tPointList.Add(new System.Drawing.Point((int)TimeTickToMSec(node.nTimeStamp - tErr[0].nTimeStamp), (int)node.nData));
                // Keeps the largest magnitude of either sign: errors 3 and -7 report 7.
                dMax = Math.Max(dMax, Math.Abs(node.nData));
            }
            result.szParamList.Add(dMax.ToString());
            result.tChannelList.Add(cha);
            // The kernel registration is freed only after the samples have been copied into the
            // channel.
            ClearRecords();
            ConfirmAdjustState(AdjustEnum.EAdjustState.AD_SUCCESS, result);
        }
    }
}
