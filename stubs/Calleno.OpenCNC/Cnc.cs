// Stand-in for the controller SDK Calleno.OpenCNC: class Cnc, the tables and commands of the simulated
// kernel (Kernel.cs). In TCP mode (OcApiTCP connected) every access goes to the kernel server instead.
using System;
using System.Globalization;
using System.Linq;

namespace Calleno.OpenCNC
{
    public static partial class Cnc
    {
        static readonly CultureInfo IC = CultureInfo.InvariantCulture;

        internal static string Call(string line)
        {
            return OcApiTCP.IsTCPMode() ? OcApiTCP.Send(line) : SimKernel.Local.Handle(line);
        }

        internal static string Ok(string line)
        {
            string r = Call(line);
            return r != null && r.StartsWith("OK") ? (r.Length > 3 ? r.Substring(3) : "") : null;
        }

        internal static object GetObj(char t, long i)
        {
            if (!OcApiTCP.IsTCPMode()) return SimKernel.Local.Has(t, i) ? (object)SimKernel.Local.Get(t, i) : null;
            string r = Ok("GET " + t + " " + i);
            return string.IsNullOrEmpty(r) ? null : (object)double.Parse(r, IC);
        }

        internal static double Get(char t, long i)
        {
            if (!OcApiTCP.IsTCPMode()) return SimKernel.Local.Get(t, i);
            return (double)(GetObj(t, i) ?? 0.0);
        }

        internal static void Set(char t, long i, double v)
        {
            if (OcApiTCP.IsTCPMode()) Call("SET " + t + " " + i + " " + v.ToString("R", IC));
            else SimKernel.Local.Set(t, i, v);
        }

        internal static double[] DumpD(char t, long i, int n)
        {
            string r = Ok("DUMP " + t + " " + i + " " + n);
            return r == null ? new double[n] : r.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(x => double.Parse(x, IC)).ToArray();
        }

        internal static string GetS(char t, long i) { return Ok("GETS " + t + " " + i) ?? ""; }
        internal static void PutS(char t, long i, string v) { Call("PUTS " + t + " " + i + " " + (v ?? "").Replace("\r", "").Replace("\n", " ")); }

        // A table of integer values (Param, R registers, RegistryVar, DebugVar).
        public class IntTable
        {
            internal readonly char T;
            internal IntTable(char t) { T = t; }
            public int this[int i] { get { return (int)Get(T, i); } set { Set(T, i, value); } }
            public DumpData Dump(int start, int count) { return new DumpData(DumpD(T, start, count)); }
            public string GetString(int i) { return GetS(T, i); }
            public void PutString(int i, string s) { PutS(T, i, s); }
            public void PutInt(int i, int v) { this[i] = v; }
            // RegistryVar: 0 until the registry has been written once.
            public int RegistryVersion { get { return (int)Get(T, SimKernel.RegVersion); } }
            public void PutNumeric(int i, double v) { Set(T, i, v); }
        }

        // A table of bits (one byte each: 0 or 0xff).
        public class BitTable
        {
            readonly char t;
            internal BitTable(char c) { t = c; }
            public byte this[int i] { get { return (byte)Get(t, i); } set { Set(t, i, value); } }
            public byte[] Dump(int start, int count) { return DumpD(t, start, count).Select(v => (byte)v).ToArray(); }
            public void Put(int start, int count, byte[] data) { for (int k = 0; k < count; k++) Set(t, start + k, data[k]); }
        }

        // A table of values that may be vacant (null): SystemVar, GlobalVar.
        public class VarTable
        {
            readonly char t;
            internal VarTable(char c) { t = c; }
            public object this[int i] { get { return GetObj(t, i) ?? new Vacant(); } set { Set(t, i, Convert.ToDouble(value, IC)); } }
            public void PutNumeric(int i, double v) { Set(t, i, v); }
            public object this[int group, int i] { get { return GetObj(t, group * 100000L + i) ?? 0.0; } set { Set(t, group * 100000L + i, Convert.ToDouble(value, IC)); } }
            public object[] Dump(int group, int start, int count) { return DumpD(t, group * 100000L + start, count).Cast<object>().ToArray(); }
            public string GetString(int i) { return GetS(t, i); }
            public void PutString(int i, string s) { PutS(t, i, s); }
        }

        // Dump results: callers keep them as int[] or double[].
        public class DumpData
        {
            readonly double[] d;
            internal DumpData(double[] v) { d = v; }
            public double this[int i] { get { return d[i]; } }
            public int Length { get { return d.Length; } }
            public static implicit operator double[](DumpData x) { return x.d; }
            public static implicit operator int[](DumpData x) { return x.d.Select(v => (int)v).ToArray(); }
        }

        public partial class ParamTable : IntTable
        {
            internal ParamTable() : base('P') { }
        }

        public class StateTable
        {
            public int this[int i] { get { return (int)Get('T', i); } }
            public ECncMode CncMode { get { return (ECncMode)this[SimKernel.StMode]; } }
            public ECncStatus CncStatus { get { return (ECncStatus)this[SimKernel.StStatus]; } }
            public int CurrentLineno { get { return this[10]; } }
            public string CurrentMainProgram { get { return GetS('T', 0); } }
            public string CurrentProgram { get { return GetS('T', 1); } }
            public string[] CurrentProgramEx { get { string p = CurrentProgram; return new[] { p, p }; } }
            public readonly RelativeTable RelativePosition = new RelativeTable();
            public readonly StateDefs StateDef = new StateDefs();
        }

        public class StateDefs
        {
            public int Z_Position { get { return 103; } }
            public int Int_Z_Rel_Pos { get { return 143; } }
            public int POSITION_PRIVISION { get { return 263; } }
        }

        // Relative coordinate of an axis (State 141..); setting it moves the relative origin.
        public class RelativeTable
        {
            public int this[int axis]
            {
                get { return (int)Get('T', 141 + axis); }
                set { Set('T', 221 + axis, Get('T', 101 + axis) - value); Set('T', 141 + axis, value); }
            }
        }

        public static readonly ParamTable Param = new ParamTable();
        public static readonly StateTable State = new StateTable();
        public static readonly IntTable RegistryVar = new IntTable('G');
        public static readonly IntTable DebugVar = new IntTable('D');
        public static readonly VarTable SystemVar = new VarTable('Y');
        public static readonly VarTable GlobalVar = new VarTable('V');

        public static class PLC
        {
            public static readonly IntTable RRegister = new IntTable('R');
            // R registers the kernel writes each tick: machine position (0.001 mm) and command increment of an axis.
            public enum DecodeReg { PosX = 741, PosY = 742, PosZ = 743 }
            public enum PLCNotify { CommandOffset = 710 }
            public static readonly BitTable CBit = new BitTable('C'), SBit = new BitTable('S'), IBit = new BitTable('I'), OBit = new BitTable('O'), ABit = new BitTable('A');
        }

        public static class Alarm
        {
            static TAlarmInfo[] List(char w)
            {
                string r = Ok("ALARM " + w);
                if (string.IsNullOrEmpty(r)) return new TAlarmInfo[0];
                return r.Split('\t').Select(e => e.Split(new[] { ',' }, 4)).Select(f => new TAlarmInfo
                {
                    ClassID = (EAlarmClassID)int.Parse(f[0]),
                    AlarmID = int.Parse(f[1]),
                    Time = new DateTime(long.Parse(f[2])),
                    HintText = f[3]
                }).ToArray();
            }
            public static TAlarmInfo[] GetPending() { return List('P'); }
            public static TAlarmInfo[] GetHistory() { return List('H'); }
            public static int PendingCount { get { return GetPending().Length; } }
        }

        public class VersionList
        {
            public TVersionInfo this[int i]
            {
                get
                {
                    var v = new Version(Ok("VER") ?? "0.0.0.0");
                    return new TVersionInfo { nFileMajorPart = (ushort)v.Major, nFileMinorPart = (ushort)v.Minor, nFileBuildPart = (ushort)v.Build, nFilePrivatePart = (ushort)v.Revision };
                }
            }
        }

        public static readonly VersionList Version = new VersionList();

        public static string LookupDirs(string name) { return OcSettings.Get("LookupDirs." + name); }

        public static void CycleStart() { Call("CMD START"); }
        public static void Feedhold() { Call("CMD HOLD"); }
        public static void ResetCNC() { Call("CMD RESET"); }
    }

    // A vacant variable (a macro variable that holds no value). Its text is its type's name, which the callers compare
    // (CustomApi.CallenoVacant); converted to a number (Convert.ToInt32...) it is 0.
    public class Vacant : IConvertible
    {
        public TypeCode GetTypeCode() { return TypeCode.Object; }
        public object ToType(Type t, IFormatProvider p) { return t == typeof(string) ? ToString() : Convert.ChangeType(0, t, p); }
        public string ToString(IFormatProvider p) { return ToString(); }
        public bool ToBoolean(IFormatProvider p) { return false; }
        public char ToChar(IFormatProvider p) { return (char)0; }
        public sbyte ToSByte(IFormatProvider p) { return 0; }
        public byte ToByte(IFormatProvider p) { return 0; }
        public short ToInt16(IFormatProvider p) { return 0; }
        public ushort ToUInt16(IFormatProvider p) { return 0; }
        public int ToInt32(IFormatProvider p) { return 0; }
        public uint ToUInt32(IFormatProvider p) { return 0; }
        public long ToInt64(IFormatProvider p) { return 0; }
        public ulong ToUInt64(IFormatProvider p) { return 0; }
        public float ToSingle(IFormatProvider p) { return 0; }
        public double ToDouble(IFormatProvider p) { return 0; }
        public decimal ToDecimal(IFormatProvider p) { return 0; }
        public DateTime ToDateTime(IFormatProvider p) { throw new InvalidCastException(); }
    }

    public struct TVersionInfo
    {
        public ushort nFileMajorPart, nFileMinorPart, nFileBuildPart, nFilePrivatePart;
    }

    public class TAlarmInfo
    {
        public EAlarmClassID ClassID;
        public int AlarmID, ObjectID;
        public DateTime Time;
        public string HintText;
    }
}
