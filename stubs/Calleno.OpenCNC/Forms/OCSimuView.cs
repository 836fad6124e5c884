// Stand-in for the controller SDK control Calleno.OpenCNC.Forms.OCSimuView: draws the tool path of an NC
// program, computed by the kernel's interpreter (NcInterp). Simulation modes run the program here: Play runs
// it one block a timer tick (while RefreshEnabled) from where it stands, Step stops that and runs one block, and
// either starts the program again once it has ended; LineNo is the line last run (1-based). A margin with no
// extent (the registry's factory zeros) fits the view to the path, and the path's extent is the ObjectMargin on
// completion. Monitor/MACHINING follow the kernel (line number and machine position from Cnc.State).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Calleno.OpenCNC.Forms
{
    public class OCSimuView : Control
    {
        public enum EOpMode { Normal = 0, SIMULATION = 0, Monitor = 1, MACHINING = 1, DRAWING = 2, FALLOW_SYSTEM = 3 }
        public enum EViewpointMode { XYZ = 0, XY, YZ, XZ, YX, ZX, ZY }
        public enum EQuadrant { First = 0, Second, Third, Fourth }
        public enum EGridUnitMode { MM = 0, UNIT_METRIC = 0, Inch = 1, UNIT_INCH = 1 }
        public struct TObjectMargin { public double Xmin, Ymin, Zmin, Xmax, Ymax, Zmax; }

        public class AlarmList
        {
            internal readonly List<TAlarmInfo> Items = new List<TAlarmInfo>();
            public TAlarmInfo[] Dump() { return Items.ToArray(); }
        }

        public bool RefreshEnabled { get { return timer.Enabled; } set { timer.Enabled = value; } }
        string main;
        public string MainProgram { get { return main; } set { main = value; ip = null; } }
        public EOpMode OpMode { get; set; }
        public bool AutoMargin { get; set; } = true;
        public TObjectMargin ObjectMargin { get; set; }
        public EViewpointMode ViewpointMode { get; set; }
        public EQuadrant Quadrant { get; set; }
        public EGridUnitMode GridUnitMode { get; set; }
        public Color FrameColor { get; set; } = Color.Yellow;
        public Color GridColor { get; set; } = Color.Gray;
        public BorderStyle BorderStyle { get; set; }
        public double VerticalAngle { get; set; }
        public double HorzontalAngle { get; set; }
        public int GroupID { get; set; } = 1;
        public int StartLineNumber { get; set; }
        public int LineNo { get; private set; }
        // Positions of 16 axes: a Coord reads as 0.001 mm when taken as int and shows mm as text.
        public Coord[] Position { get { var p = new Coord[16]; for (int k = 0; k < 3; k++) p[k] = new Coord(pos[k]); return p; } }

        public struct Coord
        {
            readonly double mm;
            internal Coord(double v) { mm = v; }
            public static implicit operator int(Coord c) { return (int)Math.Round(c.mm * 1000); }
            public override string ToString() { return Math.Round(mm, 3).ToString(); }
        }
        public readonly AlarmList Alarm = new AlarmList();
        public event EventHandler OnComplete, OnAlarm;

        readonly Timer timer = new Timer { Interval = 100 };
        readonly List<double[]> path = new List<double[]>();
        double[] pos = new double[3];
        string[] lines;
        NcInterp ip;
        bool zoom, running;
        readonly int[] axes = { 0, 1, 2 };

        public OCSimuView()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
            BackColor = Color.Black; ForeColor = Color.Lime;
            timer.Tick += delegate
            {
                if (Follows) Follow(); else if (running) Advance(); else return;
                Invalidate();
            };
        }

        bool Follows { get { return OpMode == EOpMode.Monitor; } }

        string[] Load()
        {
            string p = MainProgram ?? "";
            if (p.IndexOfAny(new[] { '\\', '/' }) < 0) p = Cnc.LookupDirs("NcFiles") + "\\" + p;
            if (OcApiTCP.IsTCPMode())
            {
                string b = Cnc.Ok("FGET " + p);
                return b == null ? null : Encoding.UTF8.GetString(Convert.FromBase64String(b)).Replace("\r", "").Split('\n');
            }
            p = OcSettings.Host(p);
            return File.Exists(p) ? File.ReadAllLines(p) : null;
        }

        bool Begin()
        {
            if (ip != null) return lines != null;
            ip = new NcInterp();
            path.Clear(); Alarm.Items.Clear();
            lines = Load();
            LineNo = 0; pos = new double[3];
            path.Add(new double[3]);
            if (lines == null) Fail("program not found: " + MainProgram);
            return lines != null;
        }

        // A run or a step: the program starts again once it has ended.
        bool BeginRun()
        {
            if (ip != null && Done) ip = null;
            return Begin();
        }

        void Fail(string text)
        {
            Alarm.Items.Add(new TAlarmInfo { ClassID = EAlarmClassID.COM, AlarmID = 1, Time = DateTime.Now, HintText = text });
            if (OnAlarm != null) OnAlarm(this, EventArgs.Empty);
        }

        bool Done { get { return lines == null || ip.End || LineNo >= lines.Length; } }

        bool Next()
        {
            if (Done) return false;
            path.AddRange(ip.Block(lines[LineNo++]));
            pos = (double[])ip.Pos.Clone();
            if (ip.Error != null) { Fail(ip.Error + " L" + LineNo); ip.End = true; }
            return true;
        }

        void Follow()
        {
            int l = Cnc.State[10];
            if (l < LineNo) ip = null;
            if (!Begin()) return;
            l = Math.Min(l, lines.Length);
            while (LineNo < l && Next()) { }
            pos = Enumerable.Range(0, 3).Select(k => Cnc.State[101 + k] / Math.Pow(10, Cnc.State[261 + k])).ToArray();
            LineNo = l;
        }

        // One block of a run or a step; the program's last one completes the simulation.
        void Advance()
        {
            if (Next() && !Done) return;
            running = false;
            if (AutoMargin)
            {
                Func<int, double> lo = k => path.Min(p => p[k]), hi = k => path.Max(p => p[k]);
                ObjectMargin = new TObjectMargin { Xmin = lo(0), Ymin = lo(1), Zmin = lo(2), Xmax = hi(0), Ymax = hi(1), Zmax = hi(2) };
            }
            if (OnComplete != null) OnComplete(this, EventArgs.Empty);
        }

        public void Play(TObjectMargin margin)
        {
            ObjectMargin = margin;
            AutoMargin = margin.Xmax <= margin.Xmin && margin.Ymax <= margin.Ymin && margin.Zmax <= margin.Zmin;
            Play();
        }

        public void Play()
        {
            if (Follows) Follow();
            else running = BeginRun();
            Invalidate();
        }

        public void Step()
        {
            running = false;
            if (BeginRun()) Advance();
            Invalidate();
        }

        public void Abort() { ip = null; lines = null; running = false; path.Clear(); LineNo = 0; pos = new double[3]; Invalidate(); }
        public void ToggleZoomFrame() { zoom = !zoom; Invalidate(); }
        public void CancelZoom() { zoom = false; Invalidate(); }
        // Axes (1-based, -1 = none) drawn as X, Y and Z.
        public void SetDrawRange(int x, int y, int z, int a)
        {
            int[] s = { x, y, z };
            for (int k = 0; k < 3; k++) axes[k] = s[k] >= 1 && s[k] <= 3 ? s[k] - 1 : k;
            Invalidate();
        }

        PointF Project(double[] p)
        {
            double x = p[axes[0]], y = p[axes[1]], z = p[axes[2]];
            switch (ViewpointMode)
            {
                case EViewpointMode.XY: return new PointF((float)x, (float)y);
                case EViewpointMode.YZ: return new PointF((float)y, (float)z);
                case EViewpointMode.XZ: return new PointF((float)x, (float)z);
                case EViewpointMode.YX: return new PointF((float)y, (float)x);
                case EViewpointMode.ZX: return new PointF((float)z, (float)x);
                case EViewpointMode.ZY: return new PointF((float)z, (float)y);
                default: return new PointF((float)((x - y) * 0.866), (float)(z + (x + y) * 0.5));
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            g.Clear(BackColor);
            using (var fp = new Pen(FrameColor)) g.DrawRectangle(fp, 0, 0, Width - 1, Height - 1);
            var pts = path.Concat(new[] { pos }).Select(Project).ToList();
            var box = AutoMargin || zoom ? pts : new[] { new[] { ObjectMargin.Xmin, ObjectMargin.Ymin, ObjectMargin.Zmin }, new[] { ObjectMargin.Xmax, ObjectMargin.Ymax, ObjectMargin.Zmax } }.Select(Project).ToList();
            float x0 = box.Min(p => p.X), x1 = box.Max(p => p.X), y0 = box.Min(p => p.Y), y1 = box.Max(p => p.Y);
            float s = Math.Min((Width - 20) / Math.Max(x1 - x0, 1e-3f), (Height - 20) / Math.Max(y1 - y0, 1e-3f));
            Func<PointF, PointF> map = p => new PointF(10 + (p.X - x0) * s, Height - 10 - (p.Y - y0) * s);
            using (var gp = new Pen(GridColor)) { g.DrawLine(gp, map(new PointF(0, y0)), map(new PointF(0, y1))); g.DrawLine(gp, map(new PointF(x0, 0)), map(new PointF(x1, 0))); }
            if (pts.Count > 2)
                using (var pp = new Pen(ForeColor)) g.DrawLines(pp, pts.Take(pts.Count - 1).Select(map).ToArray());
            var c = map(pts[pts.Count - 1]);
            g.DrawLine(Pens.Red, c.X - 5, c.Y, c.X + 5, c.Y);
            g.DrawLine(Pens.Red, c.X, c.Y - 5, c.X, c.Y + 5);
        }

        protected override void Dispose(bool disposing) { if (disposing) timer.Dispose(); base.Dispose(disposing); }
    }
}
