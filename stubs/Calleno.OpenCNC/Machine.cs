// Stand-in for the controller SDK Calleno.OpenCNC: Machine, the machine configuration read from the
// kernel's parameters. Parameters used (the stand-in's own layout; 0 = default shown):
//   Pr3 control type (0/1 mill, 2/3 lathe; default from MachineType of OpenCNC.ini); for axis index i (0-based):
//   Pr21+i port (0 = axis not used), Pr41+i resolution (10000), Pr61+i pitch um (10000), Pr81+i feedback
//   multiple (4), Pr101+i teeth ratio (1), Pr121+i spindle of axis, Pr141+i motion reverse, Pr221+i rotary axis,
//   Pr241+i axes-group bits (1), Pr321+i axis code (letter*100+number, +10000 hidden), Pr250 axes groups on, Pr3209 language, Pr3210/3211 screen size (800x600),
//   Pr3212 touch type, Pr3213 keyboard type, Pr3214 ext disk id, Pr3215 disk2 id, Pr3216 wear comp max (1000),
//   Pr3217 G95 feed mode, Pr3218 standard decimal type, Pr3228 tool management, Pr3229 set tool length,
//   Pr3230 save tool data, Pr3231 spindle position display, Pr3232/3233 HSHP speed/smooth level.
// Serial servo drives are simulated only when named: the vendor of port p is Pr3240+p, or else the p-th entry of
// SerialServos=<vendor>,... in OpenCNC.ini (1000 Yaskawa, 2000 Calleno); the drive serves the axis whose Pr21+i
// is p (a spindle drive when Pr121+i, the spindle number, is set); Pr261+i marks an absolute encoder.
// A drive keeps the objects written to it; its position loop gain (Kp) is object 0x2201 sub 0 ("P2-01").
// A Calleno drive told to tune (Fn-00, 0x4000 sub 0, set to 2) ends the tune by itself 2 s later unless it was stopped:
// for the tuning type P2-23 (0x2217) it reaches a bandwidth of 7.5 Hz a level, sets Kp to 10 x that (the wizard's own
// rule) and clears Fn-00; with type 0 (none) the gains stay.
using System;
using System.Collections.Generic;
using System.Linq;
using Calleno.MMICommon.SerialServoEnum;

namespace Calleno.MMICommon.SerialServoEnum
{
    public enum Vendor { YASKAWA_M2_SIGMA5 = 1000, CALLENO_M2 = 2000 }
    public enum AxisType { NormalAxis, Spindle, SVM2_AXIS = NormalAxis, SVM2_SPINDLE = Spindle }
    public enum StandlizeType { ServoToCnc, CncToServo }
}

namespace Calleno.OpenCNC
{
    public static class Machine
    {
        const int MaxAxes = 9;
        static int P(int n, int def = 0) { int v = Cnc.Param[n]; return v == 0 ? def : v; }
        static string model { get { return OcSettings.Get("Model"); } }

        public static string CncModel { get { return model; } }
        public static string GetModelAliasName() { return model; }
        public static int CncWorkPieceNum { get { return 6; } }
        public static bool isLathe { get { int t = Param.ControlType; return t == 2 || t == 3; } }
        public static bool isMill { get { return !isLathe; } }
        public static bool isNewMMI { get { return OcSettings.Int("NewMMI", 0) != 0; } }
        public static bool is5KeyFenu { get { return Param.KeyboardType == 5; } }
        public static bool is8KeyFenu { get { return !is5KeyFenu; } }
        public static bool is3AKeyborad { get { return model == "3A"; } }
        public static bool is6Series { get { return model.StartsWith("6"); } }
        public static bool is11Series { get { return model.StartsWith("11"); } }
        public static bool is21Series { get { return model.StartsWith("21"); } }
        public static bool isEHMC { get { return model.IndexOf("EHMC", StringComparison.OrdinalIgnoreCase) >= 0; } }
        public static bool isGG { get { return model.IndexOf("GG", StringComparison.Ordinal) >= 0; } }
        public static bool isEnableAxesGroup { get { return Param.isEnableAxesGroup(); } }
        public static bool isAxesGroupNumLimit { get { return Param.NumOfAxesGroup > 2; } }
        public static bool isEnable5Axes { get { return Cnc.OptionProtect.isFunctionEnabled(5) > 0; } }
        public static bool isEnableECam { get { return Cnc.OptionProtect.isFunctionEnabled(6) > 0; } }
        public static bool isEnableSerialPLCAxis { get { return SerialPLCAxis.NumOfAxis > 0; } }
        public static bool isSerialServo { get { return SerialServo.NumOfConnectServo > 0; } }
        public static bool MPGShiftUsable { get { return Cnc.OptionProtect.isFunctionEnabled(1) > 0; } }

        // A file is in use while it is the running program or the program being edited.
        public static bool isFileInUse(string name)
        {
            return Status.isBusy && (string.Equals(name, Cnc.State.CurrentProgram, StringComparison.OrdinalIgnoreCase)
                || string.Equals(name, Cnc.State.CurrentMainProgram, StringComparison.OrdinalIgnoreCase));
        }

        public static void Refresh() { Param.Refresh(); }

        public delegate void SerialServoEventHandler(int node_id, int index, int sub_index, int value);
        // Raised when a parameter of a simulated serial drive is written (WriteData).
        public static event SerialServoEventHandler SerialParamChange;

        // Axes by 0-based index (SupportAxesID and isSpindleAxis use 1-based ids).
        public static class Axis
        {
            const string Letters = "?XYZABCUVW";
            public static bool isEnable(int i) { return i >= 0 && i < MaxAxes && Cnc.Param[21 + i] != 0; }
            public static bool isVisible(int i) { return isEnable(i) && Param.AxisName[i] < 10000; }
            public static bool isRotation(int i) { return Cnc.Param[221 + i] != 0; }
            public static bool isLinear(int i) { return !isRotation(i); }
            public static bool isEnable(string name) { return isEnable(GetID(name)); }
            public static bool isVisible(string name) { return isVisible(GetID(name)); }
            public static bool isLinear(string name) { return GetID(name) >= 0 && isLinear(GetID(name)); }
            public static bool isSpindleAxis(int id) { return Cnc.Param[120 + id] != 0; }
            public static bool isDiameterType(int i) { return isLathe && i == 0; }
            public static bool isHomeOK(int i) { return Cnc.PLC.SBit[16 + i] == 0xFF; }
            public static bool isBelongToAxisGroup(int i, int group) { return (Param.AxesGroupOfAxis[i] & (1 << (group - 1))) != 0; }
            // Name from the axis code (Param.AxisName): hundreds = letter (1 X .. 9 W), rest = number.
            public static string GetName(int i)
            {
                if (i < 0 || i >= MaxAxes) return "";
                int c = Param.AxisName[i] % 10000;
                return Letters[c / 100 % 10] + (c % 100 != 0 ? (c % 100).ToString() : "");
            }
            public static string GetName(int i, bool withNumber) { return GetName(i); }
            public static int GetID(string name)
            {
                name = (name ?? "").Trim().ToUpperInvariant();
                for (int i = 0; i < MaxAxes; i++) if (isEnable(i) && GetName(i) == name) return i;
                return -1;
            }
            public static int Resolution(int i) { return P(41 + i, 10000); }
            public static int Pitch(int i) { return P(61 + i, 10000); }
            public static int FeedbackMultiple(int i) { return P(81 + i, 4); }
            public static int TeethRatio(int i) { return P(101 + i, 1); }
            public static List<int> SupportAxesID { get { return Enumerable.Range(0, MaxAxes).Where(i => isEnable(i)).Select(i => i + 1).ToList(); } }
            public static List<string> SupportAxesName { get { return SupportAxesID.Select(id => GetName(id - 1)).ToList(); } }
            public static int CountOfEnabled { get { return SupportAxesID.Count; } }
            public static int CountOfVisible { get { return CountOfEnabled; } }
        }

        public static class AxesGroup
        {
            public static int AutoProg2StartLineNo, MDIProg2StartLineNo;
            public static string Feedrate(int group) { return Cnc.Get('Y', group * 100000L + 1822).ToString(); }
            public static string SpindleSpeed(int group) { return Cnc.Get('Y', group * 100000L + 1823).ToString(); }
            public static SpindleInfo ActiveSpindle(int n) { return new SpindleInfo(n); }
        }

        public class SpindleInfo
        {
            readonly int n;
            internal SpindleInfo(int i) { n = i; }
            public int LoadingRate() { return Spindle.LoadingRate(n); }
        }

        public static class Param
        {
            static int[] last;
            static int[] Snap() { return new[] { ScrResolutionWidth, ScrResolutionHeight, Cnc.Param[3228], Cnc.Param[3229], Disk2_ID }; }
            internal static void Refresh() { if (last == null) last = Snap(); }
            static bool Changed(int k)
            {
                var s = Snap();
                bool c = last != null && last[k] != s[k];
                if (last == null) last = s; else last[k] = s[k];
                return c;
            }

            public class Indexed
            {
                readonly Func<int, int> f;
                internal Indexed(Func<int, int> g) { f = g; }
                public int this[int i] { get { return f(i); } }
            }

            public static readonly Indexed AxisCorrespond = new Indexed(i => Cnc.Param[21 + i]);
            // AxisSpindle[s]: the axis (0-based) of spindle s + 1 (the axis i whose Pr121+i is s + 1), -1 if none.
            public static readonly Indexed AxisSpindle = new Indexed(s => Enumerable.Range(0, MaxAxes).Where(i => Cnc.Param[121 + i] == s + 1).DefaultIfEmpty(-1).First());
            public static readonly Indexed AxisType = new Indexed(i => Cnc.Param[221 + i]);
            public static readonly Indexed MotionReverse = new Indexed(i => Cnc.Param[141 + i]);
            public static readonly Indexed AxesGroupOfAxis = new Indexed(i => P(241 + i, 1));
            public static readonly Indexed AxisName = new Indexed(i => P(321 + i, (i + 1) * 100));

            public static int ControlType { get { return Cnc.Param[3]; } }
            public static int CtrlPrecision { get { return Cnc.State[261] - 1; } }
            public static int Language { get { return Cnc.Param[3209]; } }
            public static int ScrResolutionWidth { get { return P(3210, 800); } }
            public static int ScrResolutionHeight { get { return P(3211, 600); } }
            public static int TouchType { get { return Cnc.Param[3212]; } }
            public static int KeyboardType { get { return Cnc.Param[3213]; } }
            public static int ExtDisk_ID { get { return Cnc.Param[3214]; } }
            public static int Disk2_ID { get { return Cnc.Param[3215]; } }
            public static int WearCompMax { get { return P(3216, 1000); } }
            public static bool isG95FeedMode { get { return Cnc.Param[3217] != 0; } }
            public static bool isStdDecType { get { return Cnc.Param[3218] != 0; } }
            public static bool isToolMgrEnable { get { return Cnc.Param[3228] != 0; } }
            public static bool isSetToolLengthEnable { get { return Cnc.Param[3229] != 0; } }
            public static bool isSaveToolData { get { return Cnc.Param[3230] != 0; } }
            public static bool isSpindlePosDisplay { get { return Cnc.Param[3231] != 0; } }
            public static bool isTouchEnable { get { return TouchType != 0; } }
            public static bool isSetWorkPieceCoordVisible { get { return true; } }
            public static bool isSysMgrVisible { get { return true; } }
            public static int CS_Ver { get { return Cnc.Version[0].nFileMajorPart; } }
            public static int NumOfAxesGroup { get { return isEnableAxesGroup() ? 2 : 1; } }
            public static bool isEnableAxesGroup() { return Cnc.Param[250] != 0; }
            public static bool ScrResolution_isChange() { return Changed(0) | Changed(1); }
            public static bool ToolMgr_isChange() { return Changed(2); }
            public static bool SetToolLength_isChange() { return Changed(3); }
            public static bool Disk2_ID_isChange() { return Changed(4); }
        }

        public static class Status
        {
            static Cnc.ECncStatus S { get { return Cnc.State.CncStatus; } }
            public static bool isBusy { get { return S == Cnc.ECncStatus.Run || S == Cnc.ECncStatus.FeedHold; } }
            public static bool isNotBusy { get { return !isBusy; } }
            public static bool isCycleStart { get { return S == Cnc.ECncStatus.Run; } }
            public static bool isFeedHold { get { return S == Cnc.ECncStatus.FeedHold; } }
            public static bool isCycleStartOrFeedHold { get { return isBusy; } }
            public static bool isBStop { get { return S == Cnc.ECncStatus.SingleBlock; } }
            public static bool isNotReady { get { return S == Cnc.ECncStatus.Emergency; } }
            public static bool isEnableAdjust { get { return isNotBusy && Cnc.Alarm.PendingCount == 0; } }
        }

        public static class State
        {
            public static bool isSI_Unit { get { return Cnc.State[13] == 0; } }
        }

        public static class Spindle
        {
            public static bool[] Off_StatusInAxisID = new bool[MaxAxes + 1];
            public static void Off_StatusUpdate()
            {
                for (int i = 1; i <= MaxAxes; i++) Off_StatusInAxisID[i] = Axis.isSpindleAxis(i) && GetSpindelVal()[0] == 0;
            }
            // Speeds of the 6 spindles (SystemVar 1823 of axes groups 1..6).
            public static long[] GetSpindelVal() { return Enumerable.Range(1, 6).Select(g => (long)Cnc.Get('Y', g * 100000L + 1823)).ToArray(); }
            public static int LoadingRate(int n) { return Cnc.PLC.RRegister[760 + n]; }
        }

        public static class Limit
        {
            public static double InputMaxValue, InputMinValue, InputInchMaxValue, InputInchMinValue;
            static Limit() { GetLimitValue(); }
            public static void GetLimitValue()
            {
                double m = 99999999 / Math.Pow(10, Cnc.State[261]);
                InputMaxValue = m; InputMinValue = -m; InputInchMaxValue = m / 10; InputInchMinValue = -m / 10;
            }
        }

        public static class SerialServo
        {
            public class AxisInfo
            {
                public string Name = "";
                public int AxisID, PortID, AxisType;
                public Vendor VendorID;
            }

            public static readonly List<int> AxesIdList = new List<int>(), AxesPortNoList = new List<int>(), SpindleIdList = new List<int>(), SpindlePortNoList = new List<int>(), m_AbsUsageAxesID = new List<int>();
            public static readonly Dictionary<int, Vendor> VendorIdByPortList = new Dictionary<int, Vendor>();
            const int KpIndex = 0x2201, KpSub = 0, FnIndex = 0x4000, TuneTypeIndex = 0x2217;
            static readonly Dictionary<long, int> objects = new Dictionary<long, int>();
            static SerialServo() { UpdateAllAxesList(); }
            public static int NumOfConnectServo { get { return AxesPortNoList.Count + SpindlePortNoList.Count; } }
            public static bool isConnect { get { return NumOfConnectServo > 0; } }
            public static bool isReady(int station) { return AxesPortNoList.Contains(station) || SpindlePortNoList.Contains(station); }
            public static bool isServoDataReady { get { return true; } }
            public static bool isEnableAutoTuning { get { return isConnect; } }
            public static bool AbsUsage;
            public static void Initialize() { UpdateAllAxesList(); }
            public static void UpdateAllAxesList()
            {
                AxesIdList.Clear(); AxesPortNoList.Clear(); VendorIdByPortList.Clear(); SpindleIdList.Clear(); SpindlePortNoList.Clear(); m_AbsUsageAxesID.Clear();
                string[] v = OcSettings.Get("SerialServos").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (int p = 1; p <= MaxAxes; p++)
                {
                    int vendor = Cnc.Param[3240 + p] != 0 ? Cnc.Param[3240 + p] : p <= v.Length ? int.Parse(v[p - 1]) : 0;
                    int i = Enumerable.Range(0, MaxAxes).FirstOrDefault(k => Cnc.Param[21 + k] == p);
                    if (vendor == 0 || Cnc.Param[21 + i] != p) continue;
                    VendorIdByPortList[p] = (Vendor)vendor;
                    if (Cnc.Param[121 + i] != 0) { SpindlePortNoList.Add(p); SpindleIdList.Add(Cnc.Param[121 + i]); continue; }
                    AxesPortNoList.Add(p); AxesIdList.Add(i + 1);
                    if (Cnc.Param[261 + i] != 0) m_AbsUsageAxesID.Add(i + 1);
                }
                AbsUsage = m_AbsUsageAxesID.Count > 0;
            }
            public static bool EnableAbsHomeSet() { return AbsUsage; }
            public static List<int> GetAbsUsageAxesID() { return m_AbsUsageAxesID; }
            public static AxisInfo GetAxisInfo(int axis)
            {
                int port = Cnc.Param[21 + axis];
                if (!isReady(port)) return new AxisInfo { AxisID = axis, Name = Axis.GetName(axis), PortID = -1 };
                return new AxisInfo { AxisID = axis, Name = Axis.GetName(axis), PortID = port, VendorID = VendorIdByPortList[port], AxisType = (int)(SpindlePortNoList.Contains(port) ? AxisType.Spindle : AxisType.NormalAxis) };
            }
            public static int GetAxisIdByPort(int port) { int i = AxesPortNoList.IndexOf(port); return i < 0 ? -1 : AxesIdList[i]; }
            public static int GetSpindleIdByPort(int port) { int i = SpindlePortNoList.IndexOf(port); return i < 0 ? -1 : SpindleIdList[i]; }
            // Drive information by function code: 17 pack model, 18 pack firmware, 19 pack serial, 20 motor model,
            // 21 motor serial, 22 encoder firmware, 23 encoder resolution (the axis' Pr41+i), 24 encoder type; the
            // drive's nameplate is Drive.<port>=<17>,<18>,<19>,<20>,<21>,<22>,<24> of OpenCNC.ini ("" if not given).
            public static string GetDeviceInfo(int axis, int func)
            {
                var a = GetAxisInfo(axis);
                if (a.PortID < 0 || func < 17 || func > 24) return "";
                if (func == 23) return Axis.Resolution(axis).ToString();
                string[] t = OcSettings.Get("Drive." + a.PortID).Split(',');
                int k = func == 24 ? 6 : func - 17;
                return k < t.Length ? t[k].Trim() : "";
            }
            public static int GetCacheListIndex(int port, int index, int sub) { return index << 8 | sub; }
            static long Key(int port, int index, int sub) { return (long)port << 32 | (uint)(index << 8 | sub); }
            public static bool ReadData(int port, int index, int sub, ref int data)
            {
                if (!isReady(port)) return false;
                objects.TryGetValue(Key(port, index, sub), out data);
                return true;
            }
            public static bool ReadData(int port, int cache, ref int data) { return ReadData(port, cache >> 8, cache & 0xff, ref data); }
            public static bool WriteData(int port, int index, int sub, int data)
            {
                if (!isReady(port)) return false;
                objects[Key(port, index, sub)] = data;
                if (SerialParamChange != null) SerialParamChange(port, index, sub, data);
                if (index == FnIndex && sub == 0 && data == 2 && VendorIdByPortList[port] == Vendor.CALLENO_M2) Tune(port);
                return true;
            }
            static void Tune(int port)
            {
                var t = new System.Windows.Forms.Timer { Interval = 2000 };
                t.Tick += delegate
                {
                    t.Dispose();
                    int fn = 0, type = 0;
                    if (!ReadData(port, FnIndex, 0, ref fn) || fn != 2) return;
                    ReadData(port, TuneTypeIndex, 0, ref type);
                    if (type > 0) WriteData(port, KpIndex, KpSub, 75 * type);
                    WriteData(port, FnIndex, 0, 0);
                };
                t.Start();
            }
            public static bool WriteData(int port, int cache, int data) { return WriteData(port, cache >> 8, cache & 0xff, data); }
            public static bool isKpChange(int port, int index, int sub) { return isReady(port) && index == KpIndex && sub == KpSub; }
            public static int StanderlizeKpParamterValue(StandlizeType type, int axis, int value) { return value; }
        }
    }
}
