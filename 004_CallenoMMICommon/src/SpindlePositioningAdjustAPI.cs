/*
 * Spindle positioning adjustment built on the AdjustAPI framework. Start takes the spindle id,
 * registers rules from CreateTriggerDumpRule and four record channels, then starts monitoring.
 * Channels 1 and 2 watch C61 and S61 for spindle S1, or R586 and R587 for any other id, while
 * channels 3 and 4 carry the adjustment data. When the dump is done, HandleDumpFinish turns the
 * four point lists into a busy-time figure plus feedback and command curves. It reports them
 * through ConfirmAdjustState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    public class SpindlePositioningAdjustAPI : AdjustAPI
    {
        /// <summary>
        /// S1 is the spindle id that takes the spindle-command path. C61 and S61 share the value 61
        /// but go to different registration calls.
        /// </summary>
        const int S1 = 1;
        const int C61 = 61;
        const int C64 = 64;
        const int S61 = 61;
        const int R583 = 583;
        const int R586 = 586;
        const int R587 = 587;

        /// <summary>
        /// Start sets this and CreateTriggerDumpRule reads it, so it must be stored before the
        /// rules are built.
        /// </summary>
        int m_nSpindleId;

        /// <summary>
        /// Needs exactly one parameter, the spindle id as a boxed int, and a non-null callback.
        /// Otherwise it returns false before anything is registered. InitLogInstance gets the
        /// callback before any channel is registered, and monitoring starts only after all four
        /// channels exist.
        /// </summary>
        public override bool Start(List<object> AdjustParamList, ConfirmResult callback)
        {
            if (AdjustParamList.Count == 1)
            {
                m_nSpindleId = (int)AdjustParamList[0];
            }
            else
            {
                return false;
            }
            if (callback == null)
                return false;
            Calleno.OpenCNC.TCatchRuleEx[] StartRules = CreateTriggerDumpRule();
            Calleno.OpenCNC.TCatchRuleEx[] EndRules = CreateNoneRule();

            InitLogInstance(callback);

            RegisterPollingTask();

            if (m_nSpindleId == S1)
            {
                // The end rules from CreateNoneRule go to channels 1 and 2, and the trigger rules
                // go to the adjustment-data channels 3 and 4.
                RegisterC61andChannel(EndRules, EndRules.Length, 1);
                RegisterS61andChannel(EndRules, EndRules.Length, 2);
            }
            else
            {
                RegisterR586andChannel(EndRules, EndRules.Length, 1);
                RegisterR587andChannel(EndRules, EndRules.Length, 2);
            }

            RegisterAdjustDataandChannel(StartRules, StartRules.Length, m_nSpindleId, 3, 4);

            StartMonitorTask();

            return true;
        }

        /// <summary>
        /// Each of these four helpers forwards to RegisterPollingEventandChannel with the
        /// SPC_SYNC_VAR_POS_FB command type and its own constant. Only that constant and the fixed
        /// first argument differ between them.
        /// </summary>
        protected void RegisterC61andChannel(Calleno.OpenCNC.TCatchRuleEx[] tCatchRule, int nRuleLen, uint nChannelID)
        {
            RegisterPollingEventandChannel(
                                11,
                                tCatchRule, nRuleLen,
                                (int)Calleno.OpenCNC.Cnc.ECncSpindleCmdType.CNC_SPINDLE_CMD_TYPE_SPC_SYNC_VAR_POS_FB,
                                C61,
                                nChannelID);
        }

        protected void RegisterS61andChannel(Calleno.OpenCNC.TCatchRuleEx[] tCatchRule, int nRuleLen, uint nChannelID)
        {
            RegisterPollingEventandChannel(
                                13,
                                tCatchRule, nRuleLen,
                                (int)Calleno.OpenCNC.Cnc.ECncSpindleCmdType.CNC_SPINDLE_CMD_TYPE_SPC_SYNC_VAR_POS_FB,
                                S61,
                                nChannelID);
        }

        protected void RegisterR586andChannel(Calleno.OpenCNC.TCatchRuleEx[] tCatchRule, int nRuleLen, uint nChannelID)
        {
            RegisterPollingEventandChannel(
                                17,
                                tCatchRule, nRuleLen,
                                (int)Calleno.OpenCNC.Cnc.ECncSpindleCmdType.CNC_SPINDLE_CMD_TYPE_SPC_SYNC_VAR_POS_FB,
                                R586,
                                nChannelID);
        }

        protected void RegisterR587andChannel(Calleno.OpenCNC.TCatchRuleEx[] tCatchRule, int nRuleLen, uint nChannelID)
        {
            RegisterPollingEventandChannel(
                                17,
                                tCatchRule, nRuleLen,
                                (int)Calleno.OpenCNC.Cnc.ECncSpindleCmdType.CNC_SPINDLE_CMD_TYPE_SPC_SYNC_VAR_POS_FB,
                                R587,
                                nChannelID);
        }

        /// <summary>
        /// Builds a single rule. For spindle S1 it starts on a sync-position query with parameter
        /// 64 and ends on a set-leaving-condition command with parameter 61. Other spindles start
        /// and end on B-class PLC R registers 583 and 587.
        /// </summary>
        protected override Calleno.OpenCNC.TCatchRuleEx[] CreateTriggerDumpRule()
        {
            int nLen = 1;
            Calleno.OpenCNC.TCatchRuleEx[] tRule = new Calleno.OpenCNC.TCatchRuleEx[nLen];

            if (m_nSpindleId == S1)
            {
                tRule[0].StartRule.nRuleValue = (int)Calleno.OpenCNC.Cnc.ECncSpindleCmdType.CNC_SPINDLE_CMD_TYPE_SPC_SYNC_VAR_POS_QUERY;
                tRule[0].StartRule.nRuleParam = C64;
                tRule[0].EndRule.nRuleValue = (int)Calleno.OpenCNC.Cnc.ECncSpindleCmdType.CNC_SPINDLE_CMD_TYPE_SET_LEAVING_CONDITION;
                tRule[0].EndRule.nRuleParam = C61;
            }
            else
            {
                tRule[0].StartRule.nRuleValue = (int)Calleno.OpenCNC.EPlcRType.RTYPE_B; //B class
                tRule[0].StartRule.nRuleParam = R583;
                tRule[0].EndRule.nRuleValue = (int)Calleno.OpenCNC.EPlcRType.RTYPE_B; //B class
                tRule[0].EndRule.nRuleParam = R587;
            }

            return tRule;
        }

        protected override void HandleDumpFinish()
        {
            AdjustEnum.ResultData result = new AdjustEnum.ResultData(new List<AdjustEnum.Channel>());

            // Channel numbers match Start. Channels 1 and 2 come from the C61/S61 or R586/R587
            // registrations, and channels 3 and 4 from RegisterAdjustDataandChannel.
            List<Calleno.OpenCNC.EventTriggerStruct.DataNode> startC61 = m_RecordPool.GetPointList(1);
            List<Calleno.OpenCNC.EventTriggerStruct.DataNode> queryAck = m_RecordPool.GetPointList(2);
            List<Calleno.OpenCNC.EventTriggerStruct.DataNode> S61FB = m_RecordPool.GetPointList(3);
            List<Calleno.OpenCNC.EventTriggerStruct.DataNode> C61Com = m_RecordPool.GetPointList(4);

            // Any empty channel ends the run as AD_FAIL with an empty result, because each later
            // step reads element 0 of these lists.
            if (startC61.Count == 0)
            {
                ConfirmAdjustState(AdjustEnum.EAdjustState.AD_FAIL, result);
                return;
            }

            if (queryAck.Count == 0)
            {
                ConfirmAdjustState(AdjustEnum.EAdjustState.AD_FAIL, result);
                return;
            }

            if (S61FB.Count == 0)
            {
                ConfirmAdjustState(AdjustEnum.EAdjustState.AD_FAIL, result);
                return;
            }

            if (C61Com.Count == 0)
            {
                ConfirmAdjustState(AdjustEnum.EAdjustState.AD_FAIL, result);
                return;
            }

            // The first result parameter is the time in seconds from the first sample on channel 1
            // to the first on channel 2.
            float fSystemBusyTime = TimeTickToSec(queryAck[0].nTimeStamp - startC61[0].nTimeStamp);
            result.szParamList.Add(fSystemBusyTime.ToString());

            // Both curves use the earlier of their first timestamps as the origin. With the first
            // feedback at tick 1000 and the first command at tick 1200, the command's first point
            // is at TimeTickToMSec(200) and the feedback's is at TimeTickToMSec(0).
            ulong nSmallerTimeStamp = Math.Min(S61FB[0].nTimeStamp, C61Com[0].nTimeStamp);
     
            AdjustEnum.Channel FBChannel = new AdjustEnum.Channel(ResMap.Lookup("MMI::Common::FeedBack"));
            for (int i = 0; i < S61FB.Count; ++i)
            {
                // Each point is (milliseconds from origin, recorded value), both narrowed to int.
                ulong time = TimeTickToMSec(S61FB[i].nTimeStamp - nSmallerTimeStamp);
                FBChannel.tPointList.Add(new System.Drawing.Point((int)time, (int)S61FB[i].nData));
            }

            AdjustEnum.Channel CommandChannel = new AdjustEnum.Channel(ResMap.Lookup("MMI::Common::ServoCommand"));
            for (int i = 0; i < C61Com.Count; ++i)
            {
                ulong time = TimeTickToMSec(C61Com[i].nTimeStamp - nSmallerTimeStamp);
                CommandChannel.tPointList.Add(new System.Drawing.Point((int)time, (int)C61Com[i].nData));
            }

            // Feedback is added before command, so they sit at indexes 0 and 1 of tChannelList.
            result.tChannelList.Add(FBChannel);
            result.tChannelList.Add(CommandChannel);

            // Records are cleared before the success report.
            ClearRecords();
            ConfirmAdjustState(AdjustEnum.EAdjustState.AD_SUCCESS, result);
        }
    }
}
