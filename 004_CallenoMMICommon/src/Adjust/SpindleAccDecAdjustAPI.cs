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
            // From the last still sample to the top speed, and from the end of the top speed to the first still one.
            List<System.Drawing.Point> p = speed.tPointList;
            int nRise = nTop, nEnd = nTop, nStop;
            while (nRise > 0 && p[nRise - 1].Y != 0)
                nRise--;
            while (nEnd + 1 < p.Count && Math.Abs(p[nEnd + 1].Y) >= Math.Abs(p[nTop].Y) * 0.98)
                nEnd++;
            for (nStop = nEnd; nStop + 1 < p.Count && p[nStop].Y != 0; nStop++) { }
            result.szParamList.Add(p[nTop].Y.ToString());
            result.szParamList.Add(((p[nTop].X - p[Math.Max(nRise - 1, 0)].X) / 1000f).ToString());
            result.szParamList.Add(((p[nStop].X - p[nEnd].X) / 1000f).ToString());
            result.tChannelList.Add(speed);
            ClearRecords();
            ConfirmAdjustState(AdjustEnum.EAdjustState.AD_SUCCESS, result);
        }
    }
}
