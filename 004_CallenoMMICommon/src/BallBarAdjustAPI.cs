/*
 * Runs a ball-bar adjustment by capturing the positions of two axes between a start trigger and an
 * end trigger, then turning them into a list of X/Y points. Start builds the trigger rule and
 * registers one event that samples both axes into record-pool channels 1 and 2, then starts
 * monitoring. When the dump finishes, HandleDumpFinish reads those two channels from the shared
 * m_RecordPool and pairs the samples index by index. It then reports success or failure, with the
 * result, through ConfirmAdjustState.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using Enum = Calleno.MMICommon.AdjustEnum;

namespace Calleno.MMICommon
{
    public class BallBarAdjustAPI : AdjustAPI
    {
        /// <summary>
        /// Expects exactly two entries, each a boxed int. Any other count returns false before
        /// anything is registered, and an entry that is not an int makes the unboxing cast throw.
        /// The first value is sampled into record channel 1 and the second into channel 2, and
        /// these become the X and Y of the points.
        /// </summary>
        public override bool Start(List<object> AdjustParamList, ConfirmResult callback)
        {
            if (AdjustParamList.Count != 2)
            {
                return false;
            }
            int nChannelID1 = (int)AdjustParamList[0];
            int nChannelID2 = (int)AdjustParamList[1];

            OpenCNC.TCatchRuleEx[] tCatchRule = CreateTriggerDumpRule();
            InitLogInstance(callback);
            RegisterAdjustBallBar(
                tCatchRule, tCatchRule.Length,
                1, nChannelID1,
                2, nChannelID2);
            StartMonitorTask();
            return true;
        }

        /// <summary>
        /// Returns one rule that pairs a start condition with an end condition. Its values are
        /// passed unchanged, together with the array length, to the event registration.
        /// </summary>
        protected override Calleno.OpenCNC.TCatchRuleEx[] CreateTriggerDumpRule()
        {
            int nRuleLen = 1;
            OpenCNC.TCatchRuleEx[] tCatchRule = new OpenCNC.TCatchRuleEx[nRuleLen];
            tCatchRule[0].StartRule.nRuleValue = 16;
            tCatchRule[0].StartRule.nRuleParam = 900;
            tCatchRule[0].EndRule.nRuleValue = 17;
            tCatchRule[0].EndRule.nRuleParam = 900;
            return tCatchRule;
        }

        protected override void HandleDumpFinish()
        {
            // The result starts with an empty channel list, so every failure path still hands the
            // callback a non-null result.
            Calleno.MMICommon.AdjustEnum.ResultData resultData = new Calleno.MMICommon.AdjustEnum.ResultData(new List<Calleno.MMICommon.AdjustEnum.Channel>());
            List<OpenCNC.EventTriggerStruct.DataNode> rawDataList1 = m_RecordPool.GetPointList(1u);
            List<OpenCNC.EventTriggerStruct.DataNode> rawDataList2 = m_RecordPool.GetPointList(2u);

            if (this.ConfirmAdjustState == null)
            {
                return;
            }
            // Both channels must have samples and the same count, because a point is formed by
            // pairing sample i of one channel with sample i of the other.
            if (rawDataList1.Count == 0 || rawDataList2.Count == 0)
            {
                this.ConfirmAdjustState(Calleno.MMICommon.AdjustEnum.EAdjustState.AD_FAIL, resultData);
                return;
            }
            if (rawDataList1.Count != rawDataList2.Count)
            {
                this.ConfirmAdjustState(Calleno.MMICommon.AdjustEnum.EAdjustState.AD_FAIL, resultData);
                return;
            }

            Calleno.MMICommon.AdjustEnum.Channel cha = new Calleno.MMICommon.AdjustEnum.Channel(Calleno.OpenCNC.ResMap.Lookup("MMI::Common::ADjust::BallBar"));
            cha.tPointList = ConvertRawDataToPoint(rawDataList1, rawDataList2);
            resultData.tChannelList.Add(cha);
            // An empty point list means one channel had fewer than two samples. The channel is
            // still added to resultData, so the failure callback sees it with no points. Records
            // are cleared only once conversion has run; the earlier returns leave the pool as it
            // is.
            if (cha.tPointList.Count == 0)
            {
                ClearRecords();
                this.ConfirmAdjustState(Calleno.MMICommon.AdjustEnum.EAdjustState.AD_FAIL, resultData);
                return;
            }
            ClearRecords();
            this.ConfirmAdjustState(Calleno.MMICommon.AdjustEnum.EAdjustState.AD_SUCCESS, resultData);

        }

        /// <summary>
        /// Registers one event that samples both axes with the same catch value. It then tells the
        /// record pool which channel ID holds each axis, using the same event type and catch pair.
        /// These are the IDs that HandleDumpFinish reads back with GetPointList(1u) and
        /// GetPointList(2u).
        /// </summary>
        private void RegisterAdjustBallBar(
            Calleno.OpenCNC.TCatchRuleEx[] tCatchRule, int nRuleLen,
            uint nChannelID1, int nAxisID1,
            uint nChannelID2, int nAxisID2)
        {
            int nCatchNum = 2;
            OpenCNC.TCatchData[] tCatch = new OpenCNC.TCatchData[nCatchNum];
            tCatch[0].nCatchVaue = 7u;
            tCatch[0].nCatchParam = nAxisID1;
            tCatch[1].nCatchVaue = 7u;
            tCatch[1].nCatchParam = nAxisID2;
            OpenCNC.Cnc.ETMgr_RegisterEvent(this.m_nDeviceId, 3, tCatch, nCatchNum, tCatchRule, nRuleLen);
            m_RecordPool.RegisterChannel(nChannelID1, 3u, tCatch[0].nCatchVaue, (uint)tCatch[0].nCatchParam);
            m_RecordPool.RegisterChannel(nChannelID2, 3u, tCatch[1].nCatchVaue, (uint)tCatch[1].nCatchParam);
        }

        /// <summary>
        /// Pairs sample i of the first list (X) with sample i of the second list (Y). The loop runs
        /// on the first list's count, so both lists must be the same length, which HandleDumpFinish
        /// checks. For samples 120, 121 and 40, 38 the result is (120,40), (121,38). A value
        /// outside the int range makes Convert.ToInt32 throw OverflowException.
        /// </summary>
        private List<Point> ConvertRawDataToPoint(
            List<Calleno.OpenCNC.EventTriggerStruct.DataNode> rawDataList1,
            List<Calleno.OpenCNC.EventTriggerStruct.DataNode> rawDataList2)
        {
            List<Point> pointList = new List<Point>();
            // Fewer than two samples in either list gives an empty list, which the caller reports
            // as AD_FAIL.
            if (rawDataList1.Count < 2 ||
                rawDataList2.Count < 2)
            {
                return pointList;
            }
            for (int i = 0; i < rawDataList1.Count; i++)
            {
                pointList.Add(new Point(Convert.ToInt32(rawDataList1[i].nData), Convert.ToInt32(rawDataList2[i].nData)));
            }
            return pointList;
        }
    }
}
