using System;
using System.Collections.Generic;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Records the spindle speed while the acc/dec test program runs and reports the speed curve,
    /// the top speed and the times taken to reach it and to stop from it.
    /// </summary>
    public class SpindleAccDecAdjustAPI : AdjustAPI
    {
        public override bool Start(List<object> AdjustParamList, ConfirmResult callback)
        {
            if (AdjustParamList.Count != 1 || callback == null)
                return false;
            int nSpindleId = (int)AdjustParamList[0];
            TCatchRuleEx[] tRule = CreateTriggerDumpRule();
            InitLogInstance(callback);
            RegisterPollingTask();
            RegisterAdjustDataandChannel(tRule, tRule.Length, nSpindleId, 1, 2);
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
            List<EventTriggerStruct.DataNode> tFB = m_RecordPool.GetPointList(1);
            AdjustEnum.Channel speed = new AdjustEnum.Channel(ResMap.Lookup("MMI::Common::FeedBack"));
            if (tFB != null)
                speed.tPointList = ToVelocityPoints(tFB);
            if (speed.tPointList.Count < 2)
            {
                ConfirmAdjustState(AdjustEnum.EAdjustState.AD_FAIL, result);
                return;
            }
            int nTop = 0;
            for (int i = 1; i < speed.tPointList.Count; i++)
                if (Math.Abs(speed.tPointList[i].Y) > Math.Abs(speed.tPointList[nTop].Y))
                    nTop = i;
            int nEnd = speed.tPointList.Count - 1;
            while (nEnd > nTop && Math.Abs(speed.tPointList[nEnd - 1].Y) < Math.Abs(speed.tPointList[nTop].Y) * 0.98)
                nEnd--;
            result.szParamList.Add(speed.tPointList[nTop].Y.ToString());
            result.szParamList.Add(((speed.tPointList[nTop].X - speed.tPointList[0].X) / 1000f).ToString());
            result.szParamList.Add(((speed.tPointList[speed.tPointList.Count - 1].X - speed.tPointList[nEnd].X) / 1000f).ToString());
            result.tChannelList.Add(speed);
            ClearRecords();
            ConfirmAdjustState(AdjustEnum.EAdjustState.AD_SUCCESS, result);
        }
    }
}
