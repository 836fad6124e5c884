/*
 * A subclass's Start calls InitLogInstance, registers its catches through
 * RegisterPollingEventandChannel or RegisterAdjustDataandChannel, then calls StartMonitorTask. A
 * 100 ms UI timer then copies the kernel's records into m_RecordPool on each tick and calls
 * HandleDumpFinish once, and the subclass reads its channels from the pool and reports through
 * ConfirmAdjustState. Registrations and reads are keyed by this instance's device id. The helpers
 * at the end convert timestamps (1,000,000 ticks per second) to seconds and milliseconds and build
 * velocity points.
 */
using System;
using System.Collections.Generic;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    public delegate void ConfirmResult(AdjustEnum.EAdjustState state, AdjustEnum.ResultData result);

    /// <summary>
    /// Base of the adjustment runs: registers event-trigger catches with the kernel, polls the
    /// captured records into m_RecordPool and, once the adjust program has run, calls
    /// HandleDumpFinish when the capture has ended (end rule fired, or the program stopped).
    /// </summary>
    public abstract class AdjustAPI
    {
        /// <summary>
        /// Incremented once per instance as it is built, so the first instance gets id 1, the next
        /// 2, and so on.
        /// </summary>
        private static int s_nNextDeviceId = 1;
        /// <summary>
        /// At 1,000,000 ticks per second, one tick is one microsecond.
        /// </summary>
        private const double TicksPerSec = 1000000.0;
        protected int m_nDeviceId = s_nNextDeviceId++;
        protected RecordPool m_RecordPool = new RecordPool();
        protected ConfirmResult ConfirmAdjustState;
        /// <summary>
        /// A Windows Forms timer, so MonitorTick and HandleDumpFinish run on the UI thread.
        /// </summary>
        private System.Windows.Forms.Timer m_tmrMonitor;
        /// <summary>
        /// Set once the CNC has been seen busy. A run can only end after that, so a capture started
        /// before the program does not finish on the first idle tick.
        /// </summary>
        private bool m_bProgramRan;

        public abstract bool Start(List<object> AdjustParamList, ConfirmResult callback);
        protected abstract Calleno.OpenCNC.TCatchRuleEx[] CreateTriggerDumpRule();
        protected abstract void HandleDumpFinish();

        public virtual void Abort()
        {
            // The timer is stopped first so that no tick can run HandleDumpFinish on the pool that
            // is about to be cleared.
            StopMonitorTask();
            ClearRecords();
            // Before any Start there is no callback, and Abort then only stops and clears.
            if (ConfirmAdjustState != null)
                ConfirmAdjustState(AdjustEnum.EAdjustState.AD_ABORT, new AdjustEnum.ResultData(new List<AdjustEnum.Channel>()));
        }

        protected void InitLogInstance(ConfirmResult callback)
        {
            // Stops any run still in progress and drops its registration and records before the
            // new callback is kept.
            StopMonitorTask();
            ClearRecords();
            ConfirmAdjustState = callback;
        }

        protected void RegisterPollingTask()
        {
            m_bProgramRan = false;
        }

        protected void ClearRecords()
        {
            // Unregistering by device id removes every event this instance registered.
            Cnc.ETMgr_UnregisterEvent(m_nDeviceId);
            m_RecordPool.Clear();
        }

        protected void StartMonitorTask()
        {
            m_bProgramRan = false;
            // The timer is created once and reused by later runs; enabling it again restarts the
            // ticks.
            if (m_tmrMonitor == null)
            {
                m_tmrMonitor = new System.Windows.Forms.Timer();
                m_tmrMonitor.Interval = 100;
                m_tmrMonitor.Tick += new EventHandler(MonitorTick);
            }
            m_tmrMonitor.Enabled = true;
        }

        protected void StopMonitorTask()
        {
            if (m_tmrMonitor != null)
                m_tmrMonitor.Enabled = false;
        }

        private void MonitorTick(object sender, EventArgs e)
        {
            List<EventTriggerStruct.DataRecord> tRecords = new List<EventTriggerStruct.DataRecord>();
            // Records read so far reach the pool on every tick; the return value tells whether the
            // kernel reports the dump finished.
            bool bDumpFinished = Cnc.ETMgr_ReadRecords(m_nDeviceId, tRecords);
            m_RecordPool.SetData(tRecords);
            bool bRunning = Cnc.State.CncStatus != Cnc.ECncStatus.Idle;
            // Latches: once any tick sees the CNC busy, the flag stays set for the rest of the
            // run.
            m_bProgramRan |= bRunning;
            // Example: while the CNC is still idle at the start nothing ends. After it has run and
            // gone back to idle, the next tick ends the run even if the end rule never fired.
            if (m_bProgramRan && (bDumpFinished || !bRunning))
            {
                StopMonitorTask();
                // The timer is stopped first, so HandleDumpFinish runs once per run.
                HandleDumpFinish();
            }
        }

        protected void RegisterPollingEventandChannel(int nEventId, Calleno.OpenCNC.TCatchRuleEx[] tCatchRule, int nRuleLen, int nCatchValue, int nCatchParam, uint nChannelID)
        {
            // One catch entry per registration: the catch value selects what is captured and the
            // catch param selects which axis or group.
            TCatchData[] tCatch = new TCatchData[1];
            tCatch[0].nCatchVaue = (uint)nCatchValue;
            tCatch[0].nCatchParam = nCatchParam;
            Cnc.ETMgr_RegisterEvent(m_nDeviceId, nEventId, tCatch, 1, tCatchRule, nRuleLen);
            // The pool ties the channel id to this event, catch value and param, so subclasses
            // later fetch the data by channel id alone.
            m_RecordPool.RegisterChannel(nChannelID, (uint)nEventId, (uint)nCatchValue, (uint)nCatchParam);
        }

        /// <summary>Feedback (catch 7) and command (catch 8) position of the spindle's axis (1-based, as the ball-bar's axes).</summary>
        protected void RegisterAdjustDataandChannel(Calleno.OpenCNC.TCatchRuleEx[] tCatchRule, int nRuleLen, int nSpindleId, uint nFBChannel, uint nCmdChannel)
        {
            // AxisSpindle is indexed by the 0-based spindle id, and +1 turns its entry into the
            // 1-based axis number: spindle 1 whose entry is 2 gives axis 3.
            int nAxisNo = Machine.Param.AxisSpindle[nSpindleId - 1] + 1;
            // Both captures use event 3 and the same rule, so feedback and command cover the same
            // window.
            RegisterPollingEventandChannel(3, tCatchRule, nRuleLen, 7, nAxisNo, nFBChannel);
            RegisterPollingEventandChannel(3, tCatchRule, nRuleLen, 8, nAxisNo, nCmdChannel);
        }

        /// <summary>A rule of zeros: capture starts at once and runs until the program ends.</summary>
        protected Calleno.OpenCNC.TCatchRuleEx[] CreateNoneRule()
        {
            // Returns a single default-valued element; callers pass the array length, 1, as the
            // rule count.
            return new Calleno.OpenCNC.TCatchRuleEx[1];
        }

        protected float TimeTickToSec(ulong nTicks)
        {
            // Example: 250000 ticks give 0.25 s.
            return (float)(nTicks / TicksPerSec);
        }

        protected ulong TimeTickToMSec(ulong nTicks)
        {
            // Multiplying before dividing keeps sub-second precision until the final truncation:
            // 1500 ticks give 1.5, which becomes 1 ms.
            return (ulong)(nTicks * 1000 / TicksPerSec);
        }

        /// <summary>Velocity curve (ms, units per second) from successive position samples.</summary>
        protected List<System.Drawing.Point> ToVelocityPoints(List<EventTriggerStruct.DataNode> tNodes)
        {
            List<System.Drawing.Point> tPoints = new List<System.Drawing.Point>();
            // Starts at 1 because each point needs the previous sample, so n nodes give at most
            // n-1 points.
            for (int i = 1; i < tNodes.Count; i++)
            {
                // nDt is the time since the first sample and becomes X. nStep is the gap to the
                // previous sample and is used for the speed.
                ulong nDt = tNodes[i].nTimeStamp - tNodes[0].nTimeStamp, nStep = tNodes[i].nTimeStamp - tNodes[i - 1].nTimeStamp;
                // Two samples with the same timestamp would mean dividing by zero seconds, so such
                // a sample is skipped.
                if (nStep == 0)
                    continue;
                // Example: positions 100 then 150, 5000 ticks (0.005 s) apart, give Y = 10000
                // units per second at X = elapsed milliseconds.
                tPoints.Add(new System.Drawing.Point((int)TimeTickToMSec(nDt), (int)((tNodes[i].nData - tNodes[i - 1].nData) / TimeTickToSec(nStep))));
            }
            return tPoints;
        }
    }
}
