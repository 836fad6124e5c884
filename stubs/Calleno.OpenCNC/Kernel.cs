// Stand-in for the controller's CNC kernel (reached through the SDK Calleno.OpenCNC): a table-based
// simulated kernel. Every access is one text line (the same lines travel over TCP to the kernel server):
//   GET t i | SET t i v | DUMP t i n | GETS t i | PUTS t i text | ALARM P|H | RAISE cls id text
//   CMD START|HOLD|RESET|CLEARHINT | MAIN name | EXEC blocks | EVT | VER | FGET path | FPUT path base64
//   FEXISTS path | LIST dir | RELOAD | MACROS | HDEFAULT | SN | OPLOG id data | DNC PUT blocks|SIZE|RESET
// MACROS puts the macros sent before (Macro.<name> or Tmp\Macro\<name>) in the macro folder.
// File paths without a drive ("\..." or "/...") are taken under \DiskC\UserTmp.
// Tables t: P Param, T State, R R-register, C/S/I/O/A bits, D DebugVar, Y SystemVar (group*100000+i),
// G RegistryVar, V GlobalVar, W workpiece frames mm (frame*20+axis), M/L mill/lathe tools (tool*20+field),
// H precision records (record*10+field). State: 5 status, 6 mode, 7 start line, 9 run time s, 10 line,
// 11 N number, 13 unit, 25 frame, 26 coordinate mode, 27 length comp, 101+ machine, 141+ relative, 181+ program
// position (0.001 mm), 261+ decimals, 341+ axis load %. R701+ axis feed, R711+ command increment, R741+ and
// R31/R32 position, R13 mode (3 MDI: CMD START runs NcFiles\MDIBlock), R1000 parts made in Auto, R1002 parts
// required (S34 when reached), S16+ axis homed, S31 alarm; SystemVar 1/1622 line, 1/1822 feed F, 1/1833..1847 the
// modal G-codes of the blocks run (NcInterp.Modal). State 30: run clock (us, 20000 a tick).
// Spindle 1 (on the axis i whose Pr121+i is 1: State 101+i its position in 0.001 deg, counted on; SystemVar 1823
// its speed): M3/M4 S turn it, ramped at Pr1621 ms per 1000 rpm (100); M5 stops it (the program waits for the
// speed); M19 S<angle> stops it on that angle (C61 on while commanded, S61 when in position; the program waits);
// R760 its load %: 80 at the full ramp, plus 1 per 100 rpm. G84 turns it with the tapping axis, DebugVar 611
// the sync error in um: feed x (1/Pr1601 - 1/Pr1611), the spindle's and the axis' tapping gains (30 1/s).
// G4 waits. A program end or reset stops the spindle.
// Blocks end at a line break or ';'. MAIN NETDNC runs the blocks queued by DNC PUT.
// Answers: "OK [value]" or "ERR text". Param and RegistryVar live in Data\Param.dat: a 28-byte header
// (signature 0x28000040, CRC, NumOfRecord, WriteCount, ModifiedTime, 6 reserved bytes) then one int per
// record: Param n at record n, RegistryVar n at record RegBase+n. The serial PLC axes' parameters (table Q) live
// in Data\SerialParam.dat, the same layout.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace Calleno.OpenCNC
{
    internal class SimKernel
    {
        internal const int NumAxes = 3, RegBase = 20000, Records = 40000, HeadLen = 28;
        internal const int StStatus = 5, StMode = 6, RegVersion = RegBase - 1;
        static SimKernel local;
        internal static SimKernel Local { get { lock (typeof(SimKernel)) return local ?? (local = new SimKernel()); } }

        readonly object L = new object();
        readonly Dictionary<char, Dictionary<long, double>> tab = new Dictionary<char, Dictionary<long, double>>();
        readonly Dictionary<string, string> str = new Dictionary<string, string>();
        readonly List<string> pending = new List<string>(), history = new List<string>();
        readonly Queue<string> dnc = new Queue<string>();
        const int DncSize = 65536;
        bool dncRun;
        internal int ParamSerial, AlarmSerial, ResetSerial;
        string dataFile, splcaFile;
        List<Tuple<int, string>> prog = new List<Tuple<int, string>>();
        int pc;
        List<double[]> path = new List<double[]>();
        NcInterp ip = new NcInterp();
        Thread runner;
        bool hold, part;
        DateTime started, dwellEnd;
        double spPos, spRpm, spTarget;
        int spDir;
        bool spOrient;
        static readonly CultureInfo IC = CultureInfo.InvariantCulture;

        internal SimKernel()
        {
            dataFile = OcSettings.Host(Cnc.LookupDirs("Data") + "\\Param.dat");
            for (int a = 0; a < NumAxes; a++) Put('T', 261 + a, 3);
            Put('T', 25, 1); Put('T', 26, (int)StateDef.CoordSystem.G69); Put('T', 27, (int)StateDef.RadiusComp.G49);
            Put('T', StMode, (int)Cnc.ECncMode.Auto);
            Put('P', 3, OcSettings.Get("MachineType", "mill") == "lathe" ? 2 : 0);
            PrecisionDefaults();
            foreach (var kv in OcSettings.All)
                if (kv.Key.StartsWith("Param.", StringComparison.OrdinalIgnoreCase))
                    Put('P', long.Parse(kv.Key.Substring(6)), double.Parse(kv.Value, IC));
            try
            {
                if (File.Exists(dataFile)) Load();
                else
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(dataFile));
                    var b = NewDataFile(Records);
                    foreach (var kv in T('P')) BitConverter.GetBytes((int)kv.Value).CopyTo(b, HeadLen + (int)kv.Key * 4);
                    File.WriteAllBytes(dataFile, b);
                }
                // The library names the file param.dat: on the device (names ignore case) one file.
                string lower = Path.Combine(Path.GetDirectoryName(dataFile), "param.dat");
                if (!File.Exists(lower)) symlink("Param.dat", lower);
            }
            catch (Exception) { dataFile = null; }
            splcaFile = OcSettings.Host(Cnc.LookupDirs("Data") + "\\SerialParam.dat");
            if (dataFile != null && File.Exists(splcaFile))
            {
                byte[] q = File.ReadAllBytes(splcaFile);
                for (int i = 0; HeadLen + i * 4 + 4 <= q.Length; i++) if (BitConverter.ToInt32(q, HeadLen + i * 4) != 0) Put('Q', i, BitConverter.ToInt32(q, HeadLen + i * 4));
            }
            // S16+i: axis i homed; an axis with an absolute encoder (Pr261+i) waits for NcSetMachinePosition.
            for (int a = 0; a < NumAxes; a++) Put('S', 16 + a, Get('P', 261 + a) != 0 ? 0 : 255);
        }

        // A data file of n zero records: the header with the signature and the record count, then the records.
        static byte[] NewDataFile(int records)
        {
            var b = new byte[HeadLen + records * 4];
            BitConverter.GetBytes(0x28000040).CopyTo(b, 0);
            BitConverter.GetBytes(records).CopyTo(b, 8);
            return b;
        }

        [System.Runtime.InteropServices.DllImport("libc")]
        static extern int symlink(string target, string link);

        void PrecisionDefaults()
        {
            for (int r = 0; r < 20; r++)
            {
                string[] v = OcSettings.Get("Precision." + r, OcSettings.Get("Precision")).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (int k = 0; k < v.Length; k++) Put('H', r * 10 + k, double.Parse(v[k], IC));
            }
        }

        void Load()
        {
            byte[] b = File.ReadAllBytes(dataFile);
            int n = Math.Min(BitConverter.ToInt32(b, 8), (b.Length - HeadLen) / 4);
            if (BitConverter.ToInt32(b, 0) != 0x28000040) return;
            for (int i = 0; i < n; i++)
            {
                int v = BitConverter.ToInt32(b, HeadLen + i * 4);
                if (i < RegBase) Put('P', i, v); else Put('G', i - RegBase, v);
            }
            ParamSerial++;
        }

        static string FilePath(string p)
        {
            p = p.Trim();
            return OcSettings.Host(p.StartsWith("\\") || p.StartsWith("/") ? p : Cnc.LookupDirs("Shared") + "\\UserTmp\\" + p);
        }

        Dictionary<long, double> T(char t)
        {
            Dictionary<long, double> d;
            if (!tab.TryGetValue(t, out d)) tab[t] = d = new Dictionary<long, double>();
            return d;
        }

        internal bool Has(char t, long i) { lock (L) return T(t).ContainsKey(i); }

        internal double Get(char t, long i) { double v; lock (L) return T(t).TryGetValue(i, out v) ? v : 0; }

        void Put(char t, long i, double v) { T(t)[i] = v; }

        void Persist(long rec, int v, string file = null)
        {
            if (dataFile == null || rec < 0 || rec >= Records) return;
            try
            {
                if (file != null && !File.Exists(file)) File.WriteAllBytes(file, NewDataFile(RegBase));
                using (var f = new FileStream(file ?? dataFile, FileMode.Open, FileAccess.ReadWrite))
                {
                    var h = new byte[HeadLen];
                    f.Read(h, 0, HeadLen);
                    BitConverter.GetBytes(BitConverter.ToInt32(h, 12) + 1).CopyTo(h, 12);
                    BitConverter.GetBytes((int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).CopyTo(h, 16);
                    f.Position = 0; f.Write(h, 0, HeadLen);
                    f.Position = HeadLen + rec * 4; f.Write(BitConverter.GetBytes(v), 0, 4);
                }
            }
            catch (IOException) { }
        }

        internal void Set(char t, long i, double v)
        {
            lock (L)
            {
                double old = Get(t, i);
                Put(t, i, v);
                if (t == 'P') { ParamSerial++; Persist(i, (int)v); }
                if (t == 'G') Persist(RegBase + i, (int)v);
                if (t == 'Q') Persist(i, (int)v, splcaFile);
                if (t == 'G' && i != RegVersion && Get('G', RegVersion) == 0) Set('G', RegVersion, 1);
                if (t == 'T' && i > 100 && i <= 100 + NumAxes) Put('S', 15 + i - 100, 255);
                if (t == 'R' && i == 13) Put('T', StMode, (int)(v == 3 ? Cnc.ECncMode.Mdi : Cnc.ECncMode.Auto));
                if (t == 'R' && (i == 1000 || i == 1002)) PartCount(0);
                if (t == 'R' && i == 520 && ((int)old & 1) == 0 && ((int)v & 1) == 1)
                {
                    Main(string.Format("O{0:0000}", (int)Get('R', 522)));
                    Start();
                }
            }
        }

        static string F(double v) { return v.ToString("R", IC); }

        internal string Handle(string line)
        {
            string[] a = line.Split(new[] { ' ' }, 4);
            try
            {
                lock (L)
                {
                    char t = a.Length > 1 && a[1].Length > 0 ? a[1][0] : ' ';
                    string rest = line.Length > a[0].Length ? line.Substring(a[0].Length + 1) : "";
                    switch (a[0])
                    {
                        case "GET": { double v; return T(t).TryGetValue(long.Parse(a[2]), out v) ? "OK " + F(v) : "OK"; }
                        case "SET": Set(t, long.Parse(a[2]), double.Parse(a[3], IC)); return "OK";
                        case "DUMP":
                            long s = long.Parse(a[2]);
                            return "OK " + string.Join(" ", Enumerable.Range(0, int.Parse(a[3])).Select(k => F(Get(t, s + k))));
                        case "GETS": { string v; return "OK " + (str.TryGetValue(a[1] + a[2], out v) ? v : ""); }
                        case "PUTS": str[a[1] + a[2]] = a.Length > 3 ? a[3] : ""; return "OK";
                        case "ALARM": return "OK " + string.Join("\t", t == 'H' ? history : pending);
                        case "RAISE": Raise(int.Parse(a[1]), int.Parse(a[2]), a.Length > 3 ? a[3] : ""); return "OK";
                        case "CMD":
                            if (a[1] == "START") Start();
                            else if (a[1] == "HOLD") { if (runner != null) { hold = true; Status(Cnc.ECncStatus.FeedHold); } }
                            else if (a[1] == "RESET") Reset();
                            else if (a[1] == "CLEARHINT") { if (pending.RemoveAll(e => e.StartsWith((int)EAlarmClassID.MSG + ",") || e.StartsWith((int)EAlarmClassID.PLCH + ",")) > 0) AlarmSerial++; }
                            return "OK";
                        case "DNC":
                            if (a[1] == "PUT") foreach (var b in Blocks(line.Substring(8))) dnc.Enqueue(b.Item2);
                            else if (a[1] == "RESET") dnc.Clear();
                            return "OK " + (DncSize - dnc.Sum(b => b.Length + 1));
                        case "OPLOG":
                            if (dataFile != null)
                                using (var f = new FileStream(OcSettings.Host(Cnc.LookupDirs("Log") + "\\OPLog.dat"), FileMode.Append))
                                {
                                    f.Write(BitConverter.GetBytes(ushort.Parse(a[1])), 0, 2);
                                    f.Write(BitConverter.GetBytes(ushort.Parse(a[2])), 0, 2);
                                }
                            return "OK";
                        case "MAIN": return Main(rest) ? "OK" : "ERR no program";
                        case "EXEC": return Exec(Blocks(rest)) ? "OK" : "ERR busy";
                        case "EVT": return string.Format("OK {0} {1} {2} {3} {4}", Get('T', StStatus), Get('T', StMode), AlarmSerial, ParamSerial, ResetSerial);
                        case "FGET": { string p = FilePath(rest); return File.Exists(p) ? "OK " + Convert.ToBase64String(File.ReadAllBytes(p)) : "ERR no file"; }
                        case "FPUT":
                            {
                                int k = rest.LastIndexOf(' ');
                                string p = FilePath(rest.Substring(0, k)), d = Path.GetDirectoryName(p);
                                if (d != "") Directory.CreateDirectory(d);
                                File.WriteAllBytes(p, Convert.FromBase64String(rest.Substring(k + 1)));
                                return "OK";
                            }
                        case "VER": return "OK " + typeof(SimKernel).Assembly.GetName().Version;
                        case "FEXISTS": return "OK " + (File.Exists(FilePath(rest)) ? 1 : 0);
                        case "LIST":
                            {
                                string d = FilePath(rest);
                                return "OK " + (Directory.Exists(d) ? string.Join("\t", Directory.GetFiles(d).Select(f => rest + "\\" + Path.GetFileName(f))) : "");
                            }
                        case "RELOAD": if (dataFile != null) Load(); return "OK";
                        case "MACROS":
                            {
                                string tmp = FilePath(""), sub = Path.Combine(tmp, "Tmp", "Macro"), mac = OcSettings.Host(Cnc.LookupDirs("Macro"));
                                var sent = Directory.GetFiles(tmp, "Macro.*").Concat(Directory.Exists(sub) ? Directory.GetFiles(sub) : new string[0]);
                                foreach (string f in sent.ToList())
                                {
                                    string to = Path.Combine(mac, Path.GetFileName(f).StartsWith("Macro.") ? Path.GetFileName(f).Substring(6) : Path.GetFileName(f));
                                    File.Delete(to);
                                    File.Move(f, to);
                                }
                                return "OK";
                            }
                        case "HDEFAULT": PrecisionDefaults(); return "OK";
                        case "SN": return "OK " + OcSettings.Get("SerialNo");
                    }
                }
                return "ERR unknown";
            }
            catch (Exception e) { return "ERR " + e.Message.Replace('\n', ' '); }
        }

        internal void Raise(int cls, int id, string text)
        {
            lock (L)
            {
                string e = string.Format("{0},{1},{2},{3}", cls, id, DateTime.Now.Ticks, text.Replace('\t', ' '));
                pending.Add(e); history.Insert(0, e);
                if (history.Count > 200) history.RemoveAt(200);
                AlarmSerial++;
                Put('S', 31, 255);
                if (runner != null) Stop(Cnc.ECncStatus.Idle);
            }
        }

        void Status(Cnc.ECncStatus s) { Put('T', StStatus, (int)s); }

        // Parts made since the program was selected (R1000); S34 while the required count (R1002) is reached.
        void PartCount(int add)
        {
            double n = Get('R', 1000) + add, need = Get('R', 1002);
            Put('R', 1000, n);
            Put('S', 34, need > 0 && n >= need ? 255 : 0);
        }

        // (line number, block) pairs: blocks end at a line break or ';'.
        static List<Tuple<int, string>> Blocks(string text)
        {
            var r = new List<Tuple<int, string>>();
            string[] l = text.Replace("\\n", "\n").Split('\n');
            for (int i = 0; i < l.Length; i++) foreach (string b in l[i].Split(';')) r.Add(Tuple.Create(i + 1, b));
            return r;
        }

        bool Main(string name)
        {
            if (name == "") { str.Remove("T2"); str["T0"] = str["T1"] = str["N1"] = ""; return true; }
            if (name == "NETDNC") { str["T0"] = str["T1"] = str["N1"] = name; str["T2"] = ""; return true; }
            string p = name.IndexOfAny(new[] { '\\', '/' }) < 0 ? Cnc.LookupDirs("NcFiles") + "\\" + name : name;
            if (!File.Exists(OcSettings.Host(p))) { Raise((int)EAlarmClassID.COM, 1, "program not found: " + name); return false; }
            str["T0"] = str["T1"] = str["N1"] = Path.GetFileName(OcSettings.Host(p));
            str["T2"] = p;
            return true;
        }

        void Start()
        {
            if (runner != null) { if (hold) { hold = false; Status(Cnc.ECncStatus.Run); } return; }
            if (pending.Count > 0) return;
            string p;
            str.TryGetValue("T2", out p);
            bool mdi = Get('T', StMode) == (int)Cnc.ECncMode.Mdi;
            if (mdi) { p = Cnc.LookupDirs("NcFiles") + "\\MDIBlock"; str["T1"] = "MDIBlock"; }
            if (p == "") { Exec(new List<Tuple<int, string>>(), true); return; }
            if (p == null || !File.Exists(OcSettings.Host(p))) { Raise((int)EAlarmClassID.OP, 2, "no main program"); return; }
            Exec(Blocks(File.ReadAllText(OcSettings.Host(p))));
            part = !mdi;
            int from = (int)Get('T', 7);
            pc = Math.Max(0, prog.FindIndex(b => b.Item1 >= from));
            Put('T', 7, 0);
        }

        bool Exec(List<Tuple<int, string>> lines, bool fromDnc = false)
        {
            if (runner != null) return false;
            prog = lines; pc = 0; path.Clear(); hold = part = false; dncRun = fromDnc;
            var off = Enumerable.Range(0, 3).Select(k => Get('W', k) + Get('W', (long)Get('T', 25) * 20 + k)).ToArray();
            ip = new NcInterp { Off = off, Pos = Enumerable.Range(0, 3).Select(k => Get('T', 101 + k) / 1000.0 - off[k]).ToArray() };
            started = DateTime.Now;
            Status(Cnc.ECncStatus.Run);
            runner = new Thread(Run) { IsBackground = true, Name = "SimKernel" };
            runner.Start();
            return true;
        }

        void Reset()
        {
            pending.Clear(); ResetSerial++; AlarmSerial++;
            Put('S', 31, 0); Put('S', 34, 0);
            Stop(Cnc.ECncStatus.Idle);
        }

        void Stop(Cnc.ECncStatus s)
        {
            runner = null; hold = false; path.Clear();
            string main;
            if (str.TryGetValue("T0", out main)) str["T1"] = main;
            for (int k = 0; k < NumAxes; k++) { Put('R', 701 + k, 0); Put('R', 711 + k, 0); Put('T', 341 + k, 0); }
            spDir = 0; spRpm = 0; spOrient = false; dwellEnd = DateTime.MinValue;
            Put('C', 61, 0); Put('S', 61, 0); Put('Y', 101823, 0); Put('D', 611, 0); Put('R', 760, 0);
            Status(s);
        }

        // Moves the axes along the program, 20 ms per tick, at the programmed feed (G0 at RapidFeed); after
        // the last move the axes settle in position for 300 ms before the kernel is idle again.
        void Run()
        {
            Thread me = Thread.CurrentThread;
            DateTime settled = DateTime.MaxValue;
            double rapid = OcSettings.Int("RapidFeed", 6000);
            while (true)
            {
                Thread.Sleep(20);
                lock (L)
                {
                    if (runner != me) return;
                    if (hold) continue;
                    if (DateTime.Now >= settled) { Stop(Cnc.ECncStatus.Idle); return; }
                    Put('T', 9, (int)(DateTime.Now - started).TotalSeconds);
                    Put('T', 30, Get('T', 30) + 20000);
                    double budget = (ip.Motion == 0 && ip.Tap == 0 ? rapid : Math.Max(ip.Feed, 1)) / 60 * 0.02;
                    var cur = Enumerable.Range(0, 3).Select(k => Get('T', 101 + k) / 1000.0 - ip.Off[k]).ToArray();
                    var from = (double[])cur.Clone();
                    bool done = settled != DateTime.MaxValue;
                    while (!done && budget > 1e-12)
                    {
                        if (path.Count == 0)
                        {
                            if (DateTime.Now < dwellEnd || spOrient || spRpm != spDir * ip.Speed) break;
                            if (dncRun && !ip.End && pc >= prog.Count)
                            {
                                if (dnc.Count == 0) break;
                                prog.Add(Tuple.Create(prog.Count + 1, dnc.Dequeue()));
                            }
                            if (ip.End || pc >= prog.Count) { done = true; break; }
                            path.AddRange(ip.Block(prog[pc].Item2));
                            Put('T', 10, prog[pc].Item1); Put('Y', 101622, prog[pc++].Item1);
                            foreach (var w in ip.Writes) if (w.Item1 == 'R') Set('R', w.Item2, w.Item3); else Put(w.Item1, w.Item2, w.Item3);
                            Put('T', 11, ip.SeqNo);
                            for (int k = 0; k < ip.Modal.Length; k++) Put('Y', 101833 + k, ip.Modal[k]);
                            Put('Y', 101822, ip.Feed);
                            SpindleBlock();
                            if (ip.Error != null) { Raise((int)EAlarmClassID.COM, 3, ip.Error + " L" + pc); return; }
                            continue;
                        }
                        double[] p = path[0];
                        double d = Math.Sqrt(Enumerable.Range(0, 3).Sum(k => (p[k] - cur[k]) * (p[k] - cur[k])));
                        if (d <= budget) { cur = p; path.RemoveAt(0); budget -= d; }
                        else { for (int k = 0; k < 3; k++) cur[k] += (p[k] - cur[k]) * budget / d; budget = 0; }
                    }
                    for (int k = 0; k < NumAxes; k++)
                    {
                        int m = (int)Math.Round((cur[k] + ip.Off[k]) * 1000);
                        Put('R', 701 + k, Math.Round(Math.Abs(cur[k] - from[k]) * 3000 * 1000));
                        Put('R', 711 + k, m - Get('T', 101 + k));
                        Put('R', 741 + k, m);
                        if (k < 2) Put('R', 31 + k, m);
                        Put('T', 341 + k, Math.Min(100, Math.Round(Math.Abs(m - Get('T', 101 + k)) / (rapid / 60 * 0.02 * 10))));
                        Put('T', 101 + k, m);
                        Put('T', 141 + k, m - Get('T', 221 + k));
                        Put('T', 181 + k, m - Math.Round(1000 * ip.Off[k]));
                    }
                    SpindleTick(cur[ip.TapAxis] - from[ip.TapAxis]);
                    if (done && settled == DateTime.MaxValue)
                    {
                        settled = DateTime.Now.AddMilliseconds(300);
                        if (part) PartCount(1);
                    }
                }
            }
        }

        double Gain(int n) { double v = Get('P', n); return v > 0 ? v : 30; }
        double Acc { get { double t = Get('P', 1621); return 1000.0 / (t > 0 ? t : 100) * 1000 * 6; } }

        void SpindleBlock()
        {
            if (ip.Dwell > 0) dwellEnd = DateTime.Now.AddSeconds(ip.Dwell);
            if (ip.SpindleM == 0) return;
            spOrient = false;
            Put('C', 61, 0); Put('S', 61, 0);
            spDir = ip.SpindleM == 3 ? 1 : ip.SpindleM == 4 ? -1 : 0;
            if (ip.SpindleM != 19) return;
            // Stop where the ramp allows, on to the next position at the angle in the turning direction.
            double w = spRpm * 6, dir = w < 0 ? -1 : 1, ps = spPos + dir * w * w / (2 * Acc), m = ((ip.Orient - ps) % 360 + 360) % 360;
            spTarget = dir > 0 ? ps + m : ps - (360 - m) % 360;
            spOrient = true;
            Put('C', 61, 255);
        }

        // One 20 ms tick of spindle 1 (deg, deg/s); dz: the tapping axis' travel of the tick while tapping.
        void SpindleTick(double dz)
        {
            double dt = 0.02, w = spRpm * 6, acc = Acc, err = 0;
            if (ip.Tap > 0)
            {
                w = -dz / ip.Tap * 360 / dt;
                err = -Math.Sign(dz) * ip.Feed / 60 * 1000 * (1 / Gain(1601) - 1 / Gain(1611));
                spPos += w * dt;
            }
            else if (spOrient)
            {
                double rem = spTarget - spPos;
                w += Math.Max(-acc * dt, Math.Min(acc * dt, Math.Sign(rem) * Math.Sqrt(2 * acc * Math.Abs(rem)) - w));
                if (Math.Abs(w * dt) >= Math.Abs(rem)) { spPos = spTarget; w = 0; spOrient = false; Put('S', 61, 255); }
                else spPos += w * dt;
            }
            else
            {
                double t = spDir * ip.Speed * 6;
                w = Math.Abs(t - w) <= acc * dt ? t : w + Math.Sign(t - w) * acc * dt;
                spPos += w * dt;
            }
            Put('R', 760, Math.Min(100, Math.Round(80 * Math.Abs(w - spRpm * 6) / (acc * dt) + Math.Abs(w) / 600)));
            spRpm = w / 6;
            Put('D', 611, Math.Round(err));
            Put('Y', 101823, Math.Round(Math.Abs(spRpm)));
            for (int i = 0; i < 9; i++) if (Get('P', 121 + i) == 1) Put('T', 101 + i, Math.Round(spPos * 1000));
        }
    }
}
