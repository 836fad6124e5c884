// Stand-in for the controller SDK Calleno.OpenCNC: the rest of Cnc (programs, DNC, tools, frames,
// precision records, operation log, hardware, events, event-trigger capture) and the small SDK types.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Calleno.OpenCNC
{
    public delegate void CheckedRegisterEventHandler(RegisterValueChangeArgs e);

    public class RegisterValueChangeArgs : EventArgs
    {
        public int RegisterAddress;
        public RegisterValueChangeArgs(int address) { RegisterAddress = address; }
    }

    public enum EParamType { SysParam, SerialParam, SPLCAParam }
    public enum EParamProperty { Writable, ReadOnly, NoneVisible, EnumProtected }
    public static class ParamProperty
    {
        public const EParamProperty Writable = EParamProperty.Writable, ReadOnly = EParamProperty.ReadOnly, NoneVisible = EParamProperty.NoneVisible, EnumProtected = EParamProperty.EnumProtected;
    }
    public enum EPlcRType { RTYPE_B = 1 }
    public enum VersionInfoType { Software = 0 }
    public enum TFucOptionID { eHSHPOpenLoopCtrl = 40 }
    public enum TSPLCA_MonitorList { Mode, Running, FeedHold, Alarm, ReadyBit, InPosition, AbsMode, ServoOn, TargetPos, TargetVel, CurPos, CurVel }

    public class TParamSpec : IComparable
    {
        public int No, LBound, UBound;
        public string Title = "";
        public int CompareTo(object o) { return No.CompareTo(((TParamSpec)o).No); }
    }

    public class ParamSpecList : List<TParamSpec> { }

    public class TWorkpieceFrame
    {
        public double[] Origin = new double[16];
    }

    public class TPrecisionRecord
    {
        public int CuttingTA, BellShapeTA, PostTA, CornerFeedrate, ArcRefFeedrate, RadialCmpsEnable, CuttingTOL;
        internal int[] All { get { return new[] { CuttingTA, BellShapeTA, PostTA, CornerFeedrate, ArcRefFeedrate, RadialCmpsEnable, CuttingTOL }; } }
        internal static TPrecisionRecord From(double[] v)
        {
            return new TPrecisionRecord { CuttingTA = (int)v[0], BellShapeTA = (int)v[1], PostTA = (int)v[2], CornerFeedrate = (int)v[3], ArcRefFeedrate = (int)v[4], RadialCmpsEnable = (int)v[5], CuttingTOL = (int)v[6] };
        }
    }

    public struct TCatchData { public uint nCatchVaue; public int nCatchParam; }
    public struct TCatchRule { public int nRuleValue; public int nRuleParam; }
    public struct TCatchRuleEx { public TCatchRule StartRule, EndRule; }

    public class EventTriggerStruct
    {
        public struct RecordType { public uint EventID, DataType, Param; }
        public struct DataNode { public double nData; public ulong nTimeStamp; }
        public struct DataRecord { public RecordType tType; public DataNode tNode; }
    }

    public class TSPLCAMonitor
    {
        public int nMode, TargetPosition, TargetVelocity, CurPosition, CurVelocity;
        public int bRunning, bFeedhold, bAlarm, bReady, bInPosition, bAbsMode, bServoOn;
    }

    // Serial PLC axes: Pr3250 of them; axis i runs toward its target R(7000+2i) (0.001 mm) at R(7001+2i)
    // (0.001 mm/s), simulated between the reads of its monitor data.
    public static class SerialPLCAxis
    {
        static readonly Dictionary<int, double[]> state = new Dictionary<int, double[]>();
        public static int NumOfAxis { get { return Cnc.Param[3250]; } }
        public static TSPLCAMonitor GetMonitorData(int axis)
        {
            double now = DateTime.Now.Ticks / 1e7, target = Cnc.PLC.RRegister[7000 + 2 * axis], vel = Math.Abs((double)Cnc.PLC.RRegister[7001 + 2 * axis]);
            double[] s;
            lock (state) if (!state.TryGetValue(axis, out s)) state[axis] = s = new[] { 0, now };
            double step = vel * (now - s[1]), d = target - s[0];
            s[0] += Math.Abs(d) <= step ? d : Math.Sign(d) * step;
            s[1] = now;
            int on = axis < NumOfAxis ? 1 : 0, moving = on == 1 && s[0] != target && vel > 0 ? 1 : 0;
            return new TSPLCAMonitor { nMode = on, TargetPosition = (int)target, TargetVelocity = (int)vel, CurPosition = (int)Math.Round(s[0]), CurVelocity = moving * (int)vel,
                bRunning = moving, bInPosition = on * (1 - moving), bReady = on, bServoOn = on };
        }
        public static readonly Cnc.ParamTable Param = new Cnc.ParamTable('Q');
    }

    public static class ChannelParamDef
    {
        public enum Idx { MasterRotaryBasisAxis = 3271, SlaveRotaryBasisAxis = 3272 }
    }

    public static partial class Cnc
    {
        public enum ECncSpindleCmdType
        {
            CNC_SPINDLE_CMD_TYPE_SET_LEAVING_CONDITION = 101, CNC_SPINDLE_CMD_TYPE_SPC_SYNC_VAR_POS_FB = 102, CNC_SPINDLE_CMD_TYPE_SPC_SYNC_VAR_POS_QUERY = 103
        }

        public partial class ParamTable
        {
            internal ParamTable(char t) : base(t) { }
            // Every parameter number the kernel keeps; ranges from OpenCNC.ini "ParamRange.<n>[-<m>]=lo~hi"
            // (default -99999999~99999999).
            public TParamSpec[] GetSchema()
            {
                var s = Enumerable.Range(1, SimKernel.RegBase - 1).Select(n => new TParamSpec { No = n, LBound = -99999999, UBound = 99999999, Title = "Pr" + n }).ToArray();
                foreach (var kv in OcSettings.All.Where(e => e.Key.StartsWith("ParamRange.", StringComparison.OrdinalIgnoreCase)))
                {
                    int[] n = kv.Key.Substring(11).Split('-').Select(int.Parse).ToArray(), r = kv.Value.Split('~').Select(int.Parse).ToArray();
                    for (int i = n[0]; i <= n[n.Length - 1] && i <= s.Length; i++) { s[i - 1].LBound = r[0]; s[i - 1].UBound = r[1]; }
                }
                return s;
            }
            public int SpeedLevel { get { return this[3232]; } set { this[3232] = value; } }
            public int SmoothLevel { get { return this[3233]; } set { this[3233] = value; } }
        }

        public class TableParamData
        {
            public int No, Value;
        }

        public class TOPLog
        {
            public ushort ID, Data;
            public TOPLog(int id, int data) { ID = (ushort)id; Data = (ushort)data; }
        }

        public static bool OPLogPost(TOPLog log) { return Ok("OPLOG " + log.ID + " " + log.Data) != null; }
        public static bool OPLogPost(int id, int data) { return OPLogPost(new TOPLog(id, data)); }
        public static void OPLogFlush() { }

        public static string LookupCncDirs(string name) { return LookupDirs(name); }

        public static bool AssignMainProgram(string name, int seqNo, int lineNo)
        {
            bool ok = Ok("MAIN " + name) != null;
            if (ok && lineNo > 0) Set('T', 7, lineNo);
            return ok;
        }

        public static bool AssignMainProgram(int group, string name, int seqNo, int lineNo) { return AssignMainProgram(name, seqNo, lineNo); }
        public static string AutoProgramName { get { return GetS('N', 1); } set { PutS('N', 1, value); } }
        public static string EditProgramName { get { return GetS('N', 0); } set { PutS('N', 0, value); } }
        public static bool ExecuteBlocks(string blocks) { return Ok("EXEC " + (blocks ?? "").Replace("\r", "").Replace("\n", "\\n")) != null; }
        // The next cycle start of the main program begins at the 0-based line lineNo.
        public static void PutStartSequenceNo(int seqNo, int lineNo) { Set('T', 7, lineNo + 1); }
        public static void PutStartSequenceNoEx(int group, int seqNo, int lineNo) { Set('T', 7, lineNo + 1); }
        public static void NcSetMachinePosition(int axis, int position) { Set('T', 100 + axis, position); }
        public static void ClearHint() { Call("CMD CLEARHINT"); }
        public static void NcStartControlSystem() { if (!OcApiTCP.IsTCPMode()) SimKernel.Local.ToString(); }
        public static void RestorePrecisionParamDefault() { Call("HDEFAULT"); }
        public static void RestoreQuickParamDefault() { Call("HDEFAULT"); }

        public static class DNC
        {
            public static int GetBufferSize() { return int.Parse(Ok("DNC SIZE") ?? "0"); }
            public static void PutBlocks(string blocks) { Call("DNC PUT " + (blocks ?? "").Replace("\r", "").Replace("\n", "\\n")); }
            public static void Reset() { Call("DNC RESET"); }
        }

        public static class Hardware
        {
            static int Temp()
            {
                try { return int.Parse(File.ReadAllText("/sys/class/thermal/thermal_zone0/temp").Trim()) / 1000; }
                catch (Exception) { return 0; }
            }
            public static int CPUTemperature { get { return Temp(); } }
            public static int SystemTemperature { get { return Temp(); } }
            public static string MainBoardPlatformName { get { return OcSettings.Get("Board"); } }
            internal static bool PanelBacklight = true;
            public static void OnPanelBacklight() { PanelBacklight = true; }
            public static void OffPanelBacklight() { PanelBacklight = false; }
        }

        public enum ToolCompenstation
        {
            TOOL_COMP_GEOMETRY = 0, TOOL_COMP_TOOL_WEAR = 1, TOOL_COMP_TOOL_LENGTH = 2, TOOL_COMP_LENGTH_WEAR = 3, TYPE_TCP = 4, STYPE_TCP = 5,
            GEOMETRAD = 6, WEARRAD = 7, TIPNO = 8, GEOMETLEN = 9, WEARLEN = 10
        }

        public class TMillTool { public double RadiusGeometry, RadiusWear, LengthGeometry, LengthWear; }

        public class TLatheTool
        {
            public double RadiusGeometry, RadiusWear;
            public int ToolNose;
            public double[] LengthGeometry = new double[SimKernel.NumAxes], LengthWear = new double[SimKernel.NumAxes];
        }

        // Tool tables: M tool*20 + 0..3 (radius geometry/wear, length geometry/wear);
        // L tool*20 + 0 radius geometry, 1 radius wear, 2 nose, 3+axis length geometry, 10+axis length wear.
        public static class ToolTable
        {
            public static readonly MillTable Mill = new MillTable();
            public static readonly LatheTable Lathe = new LatheTable();

            public class MillTable
            {
                public TMillTool this[int no]
                {
                    get { var v = DumpD('M', no * 20, 4); return new TMillTool { RadiusGeometry = v[0], RadiusWear = v[1], LengthGeometry = v[2], LengthWear = v[3] }; }
                    set { for (int k = 0; k < 4; k++) PutMillTool(value, no, (ToolCompenstation)k); }
                }
                public void PutMillTool(TMillTool t, int no, ToolCompenstation type)
                {
                    double[] v = { t.RadiusGeometry, t.RadiusWear, t.LengthGeometry, t.LengthWear };
                    Set('M', no * 20 + (int)type, v[(int)type]);
                }
            }

            public class LatheTable
            {
                public TLatheTool this[int no]
                {
                    get
                    {
                        var v = DumpD('L', no * 20, 20);
                        var t = new TLatheTool { RadiusGeometry = v[0], RadiusWear = v[1], ToolNose = (int)v[2] };
                        for (int k = 0; k < SimKernel.NumAxes; k++) { t.LengthGeometry[k] = v[3 + k]; t.LengthWear[k] = v[10 + k]; }
                        return t;
                    }
                }
                public void PutLatheTool(TLatheTool t, int no, int row, ToolCompenstation type)
                {
                    long i = no * 20;
                    switch (type)
                    {
                        case ToolCompenstation.GEOMETRAD: Set('L', i, t.RadiusGeometry); break;
                        case ToolCompenstation.WEARRAD: Set('L', i + 1, t.RadiusWear); break;
                        case ToolCompenstation.TIPNO: Set('L', i + 2, t.ToolNose); break;
                        case ToolCompenstation.GEOMETLEN: Set('L', i + 3 + row, t.LengthGeometry[row]); break;
                        case ToolCompenstation.WEARLEN: Set('L', i + 10 + row, t.LengthWear[row]); break;
                    }
                }
                // A length measured on an axis (1-based id): the machine position minus the measured offset.
                public double GetToolLength(long axisID, double offset)
                {
                    return State[100 + (int)axisID] / Math.Pow(10, State[260 + (int)axisID]) - offset;
                }
            }
        }

        public class FrameTable
        {
            public TWorkpieceFrame this[int i]
            {
                get { return new TWorkpieceFrame { Origin = DumpD('W', i * 20, 16) }; }
                set { for (int k = 0; k < 16; k++) Set('W', i * 20 + k, value.Origin[k]); }
            }
        }

        public static readonly FrameTable WorkpieceFrame = new FrameTable();

        // Precision records: H record*10 + field (levels 1..10, QuickLV1/QuickLV9 records 11 and 19); the
        // defaults come from OpenCNC.ini "Precision.<record>" or "Precision" (7 values: CuttingTA,BellShapeTA,
        // PostTA,CornerFeedrate,ArcRefFeedrate,RadialCmpsEnable,CuttingTOL).
        public class PrecisionTable
        {
            public TPrecisionRecord this[int i]
            {
                get { return TPrecisionRecord.From(DumpD('H', i * 10, 7)); }
                set { var v = value.All; for (int k = 0; k < v.Length; k++) Set('H', i * 10 + k, v[k]); }
            }
            public TPrecisionRecord QuickLV1 { get { return this[11]; } set { this[11] = value; } }
            public TPrecisionRecord QuickLV9 { get { return this[19]; } set { this[19] = value; } }
        }

        public static readonly PrecisionTable PrecisionRecord = new PrecisionTable();

        // Kernel events: a poller compares the kernel's counters 100 ms after its last look while anyone listens
        // (one look at a time: while a lost link is retried, no pool thread after pool thread waits on it, and the
        // retry's connect still gets a pool thread).
        static EventHandler alarmChanged, paramChanged, shutdown, resetHappen, modeChanged, statusChanged;
        static CheckedRegisterEventHandler checkedChanged;
        static Timer poller;
        static string[] lastEvt;
        static readonly Dictionary<int, int> checkedRegs = new Dictionary<int, int>();

        static void Listen()
        {
            lock (checkedRegs)
                if (poller == null) poller = new Timer(Poll, null, 100, Timeout.Infinite);
        }

        static void Poll(object o)
        {
            try { PollOnce(); } catch (Exception) { }
            poller.Change(100, Timeout.Infinite);
        }

        static void PollOnce()
        {
            string r = Ok("EVT");
            if (r == null) return;
            string[] e = r.Split(' ');
            string[] l = lastEvt ?? e;
            lastEvt = e;
            if (e[0] != l[0] && statusChanged != null) statusChanged(null, EventArgs.Empty);
            if (e[1] != l[1] && modeChanged != null) modeChanged(null, EventArgs.Empty);
            if (e[2] != l[2] && alarmChanged != null) alarmChanged(null, EventArgs.Empty);
            if (e[3] != l[3] && paramChanged != null) paramChanged(null, EventArgs.Empty);
            if (e[4] != l[4] && resetHappen != null) resetHappen(null, EventArgs.Empty);
            foreach (string s in OcSettings.Get("CheckedRegisters").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int n = int.Parse(s), v = PLC.RRegister[n], old;
                if (checkedRegs.TryGetValue(n, out old) && old != v && checkedChanged != null) checkedChanged(new RegisterValueChangeArgs(n));
                checkedRegs[n] = v;
            }
        }

        public static event EventHandler OnAlarmChanged { add { alarmChanged += value; Listen(); } remove { alarmChanged -= value; } }
        public static event EventHandler OnParamChanged { add { paramChanged += value; Listen(); } remove { paramChanged -= value; } }
        public static event EventHandler OnCncShutdown { add { shutdown += value; } remove { shutdown -= value; } }
        public static event EventHandler OnResetHappen { add { resetHappen += value; Listen(); } remove { resetHappen -= value; } }
        public static event EventHandler OnCncModeChanged { add { modeChanged += value; Listen(); } remove { modeChanged -= value; } }
        public static event EventHandler OnCncStatusChanged { add { statusChanged += value; Listen(); } remove { statusChanged -= value; } }
        public static event CheckedRegisterEventHandler OnCheckedRegisterValueChanged { add { checkedChanged += value; Listen(); } remove { checkedChanged -= value; } }

        // Event-trigger capture: each registration adds its catches to the device; after its start rule fires,
        // one record per catch for every kernel tick (State 30, the run clock, is the time stamp) until its end
        // rule. Events 11, 13 and 17 record a change instead: C<param> or S<param> turning on, R<param> changing.
        class Capture
        {
            public int EventId;
            public TCatchData[] Catch;
            public TCatchRuleEx Rule;
            public bool Started, Ended;
            public double Stamp = -1;
            public double[] Last;
            public readonly List<EventTriggerStruct.DataRecord> Records = new List<EventTriggerStruct.DataRecord>();
            public Timer Tick;
        }

        static readonly Dictionary<int, List<Capture>> captures = new Dictionary<int, List<Capture>>();

        // Rules: 0 fires at once (start) or never (end); 16 and EPlcRType.RTYPE_B fire while R<param> is
        // non-zero, 17 while it is zero; spindle command rules start when the kernel's orientation command C61 is
        // on and end when it is in position (S61).
        static bool Fires(TCatchRule r, bool start)
        {
            if (r.nRuleValue == 0) return start;
            if (r.nRuleValue == 17) return PLC.RRegister[r.nRuleParam] == 0;
            if (r.nRuleValue == 16 || r.nRuleValue == (int)EPlcRType.RTYPE_B) return PLC.RRegister[r.nRuleParam] != 0;
            return start ? PLC.CBit[61] != 0 : PLC.SBit[61] != 0;
        }

        static double CatchValue(int ev, TCatchData c)
        {
            int a = c.nCatchParam;
            if (ev == 11) return PLC.CBit[a];
            if (ev == 13) return PLC.SBit[a];
            if (ev == 17) return PLC.RRegister[a];
            switch (c.nCatchVaue)
            {
                case 7: case 8: return State[100 + a];
                case 9: return Get('D', 610 + a);
                default: return 0;
            }
        }

        public static int ETMgr_RegisterEvent(int nDeviceId, int nEventId, TCatchData[] tCatch, int nCatchNum, TCatchRuleEx[] tRule, int nRuleLen)
        {
            var c = new Capture { EventId = nEventId, Catch = tCatch.Take(nCatchNum).ToArray(), Rule = nRuleLen > 0 ? tRule[0] : new TCatchRuleEx() };
            bool change = nEventId == 11 || nEventId == 13 || nEventId == 17;
            c.Last = c.Catch.Select(d => CatchValue(nEventId, d)).ToArray();
            c.Tick = new Timer(o =>
            {
                lock (c)
                {
                    try
                    {
                        if (!c.Ended && !c.Started) c.Started = Fires(c.Rule.StartRule, true);
                        double stamp = Get('T', 30);
                        if (c.Ended || !c.Started || (!change && stamp == c.Stamp)) return;
                        double[] vs = c.Catch.Select(d => CatchValue(nEventId, d)).ToArray();
                        if (!change && Get('T', 30) != stamp) return;
                        c.Stamp = stamp;
                        for (int i = 0; i < c.Catch.Length; i++)
                        {
                            TCatchData d = c.Catch[i];
                            double v = vs[i], was = c.Last[i];
                            c.Last[i] = v;
                            if (change && (v == was || (nEventId != 17 && v == 0))) continue;
                            c.Records.Add(new EventTriggerStruct.DataRecord
                            {
                                tType = new EventTriggerStruct.RecordType { EventID = (uint)c.EventId, DataType = d.nCatchVaue, Param = (uint)d.nCatchParam },
                                tNode = new EventTriggerStruct.DataNode { nData = v, nTimeStamp = (ulong)stamp }
                            });
                        }
                        c.Ended = Fires(c.Rule.EndRule, false);
                    }
                    catch (Exception) { }
                }
            }, null, 0, 20);
            lock (captures)
            {
                if (!captures.ContainsKey(nDeviceId)) captures[nDeviceId] = new List<Capture>();
                captures[nDeviceId].Add(c);
            }
            return 0;
        }

        // Moves the records captured since the last call; true once every end rule has fired.
        public static bool ETMgr_ReadRecords(int nDeviceId, List<EventTriggerStruct.DataRecord> tRecordList)
        {
            List<Capture> l;
            lock (captures) if (!captures.TryGetValue(nDeviceId, out l)) return true;
            bool ended = true;
            foreach (var c in l)
                lock (c)
                {
                    tRecordList.AddRange(c.Records);
                    c.Records.Clear();
                    ended &= c.Ended;
                }
            return ended;
        }

        public static void ETMgr_UnregisterEvent(int nDeviceId)
        {
            List<Capture> l;
            lock (captures)
                if (captures.TryGetValue(nDeviceId, out l)) { foreach (var c in l) c.Tick.Dispose(); captures.Remove(nDeviceId); }
        }
    }
}
