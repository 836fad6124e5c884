// Stand-in for the controller SDK Calleno.OpenCNC: the plain G-code interpreter shared by the simulated
// kernel and OCSimuView. G0/G1/G2/G3 (G17/G18/G19 planes, R or I/J/K), G90/G91, G53 (machine coordinates),
// X/Y/Z (program coordinates = machine - Off), F; M2/M30 end. State writes (Writes, applied by the kernel):
// G10 L1000 P<n> R<v> sets R<n>, G68.2/G69 State 26 = 68002/69, G43/G43.4/G49 State 27 = 43/43004/49.
// G68.2 and the probing macros G999000.. do not move. O/N words, '%', "(...)" and other words are skipped.
// Spindle (acted on by the kernel): S speed (rpm; with M19 the orientation angle), M3/M4/M5/M19 (SpindleM),
// G4 dwell X seconds or P ms (Dwell), G84 Z.. R.. F.. S.. rigid tapping along the axis normal to the plane (Z in
// G17, TapAxis) at the point: R plane, bottom, R plane at lead F/S mm per revolution (Tap, until G80).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Calleno.OpenCNC
{
    internal class NcInterp
    {
        public double[] Pos = new double[3];
        public int Motion, SeqNo, Plane = 17;
        public double[] Off = new double[3];
        public readonly List<Tuple<char, int, int>> Writes = new List<Tuple<char, int, int>>();
        public double Feed = 1000, Speed, Tap, Dwell, Orient;
        public int SpindleM, TapAxis = 2;
        public bool Abs = true, End;
        public string Error;
        // The modal groups as the run page shows them (SystemVar 1833..1847): motion, plane, abs/inc, stroke check,
        // feed per minute/revolution, inch/metric (G70/G71), radius comp, length comp, scaling, constant surface speed,
        // cutting mode, rotation, spindle speed check, polar coordinates, polar interpolation. A code is G, or
        // G * 1000 + the digit after the point (G43.4 = 43004); Modal holds each group's code, from these defaults.
        static readonly int[][] Groups = { new[] { 0, 1, 2, 3 }, new[] { 17, 18, 19 }, new[] { 90, 91 }, new[] { 22, 23 },
            new[] { 94, 95 }, new[] { 70, 71 }, new[] { 40, 41, 42 }, new[] { 43, 44, 49, 43004 }, new[] { 50, 51 }, new[] { 96, 97 },
            new[] { 61, 62, 63, 64 }, new[] { 68, 69, 68002 }, new[] { 25, 26 }, new[] { 15, 16 }, new[] { 12001, 13001 } };
        public readonly int[] Modal = { 0, 17, 90, 23, 94, 71, 40, 49, 50, 97, 64, 69, 25, 15, 13001 };

        // One line of blocks (separated by ';'): the points the tool passes (the last is the end point).
        public List<double[]> Block(string line)
        {
            var pts = new List<double[]>();
            Writes.Clear();
            SpindleM = 0; Dwell = 0;
            foreach (string b in line.Split(';')) if (!End) pts.AddRange(Single(b));
            return pts;
        }

        List<double[]> Single(string line)
        {
            var pts = new List<double[]>();
            var w = new Dictionary<char, double>();
            int m = Motion;
            bool mach = false, still = false, dwell = false, tap = false;
            string s = line.ToUpperInvariant();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '(') { int e = s.IndexOf(')', i); if (e < 0) break; i = e; continue; }
                if (c < 'A' || c > 'Z') continue;
                int j = i + 1;
                while (j < s.Length && (char.IsDigit(s[j]) || s[j] == '.' || s[j] == '-' || s[j] == '+' || s[j] == ' ')) j++;
                double v;
                bool ok = double.TryParse(s.Substring(i + 1, j - i - 1).Replace(" ", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out v);
                i = j - 1;
                if (!ok) continue;
                if (c == 'G')
                {
                    int g = (int)v, code = g * 1000 + (int)Math.Round((v - g) * 10), gc = code % 1000 == 0 ? g : code;
                    for (int k = 0; k < Groups.Length; k++) if (Array.IndexOf(Groups[k], gc) >= 0) Modal[k] = gc;
                    if (g <= 3 && code % 1000 == 0) m = g; else if (g == 90) Abs = true; else if (g == 91) Abs = false;
                    else if (g >= 17 && g <= 19) Plane = g; else if (g == 53) mach = true; else if (g == 10) w['g'] = 10;
                    else if (code == 68002 || g == 69) { Writes.Add(Tuple.Create('T', 26, g == 69 ? 69 : code)); still = g != 69; }
                    else if (code == 43000 || code == 43004 || g == 49) Writes.Add(Tuple.Create('T', 27, code == 43004 ? code : g));
                    else if (g >= 999000) still = true;
                    else if (g == 4) dwell = true; else if (g == 84) tap = true; else if (g == 80) Tap = 0;
                }
                else if (c == 'M') { if (v == 2 || v == 30) End = true; else if (v == 3 || v == 4 || v == 5 || v == 19) SpindleM = (int)v; }
                else if (c == 'N') SeqNo = (int)v;
                else if (c == 'F') Feed = v;
                else w[c] = v;
            }
            Motion = m;
            double l, r, sv;
            if (w.TryGetValue('S', out sv)) { if (SpindleM == 19) Orient = sv; else Speed = sv; }
            if (dwell) { Dwell = w.TryGetValue('X', out sv) ? sv : w.TryGetValue('P', out sv) ? sv / 1000 : 0; return pts; }
            if (tap)
            {
                int n = TapAxis = Plane == 18 ? 1 : Plane == 19 ? 0 : 2;
                var q = (double[])Pos.Clone();
                for (int k = 0; k < 3; k++) if (k != n && w.ContainsKey("XYZ"[k])) q[k] = Abs ? w["XYZ"[k]] : Pos[k] + w["XYZ"[k]];
                double rz = w.TryGetValue('R', out sv) ? (Abs ? sv : Pos[n] + sv) : Pos[n], bz = w.TryGetValue("XYZ"[n], out sv) ? (Abs ? sv : rz + sv) : rz;
                Tap = Speed > 0 ? Feed / Speed : 0;
                foreach (double z in new[] { rz, bz, rz }) { var e = (double[])q.Clone(); e[n] = z; pts.Add(e); }
                Pos = pts[2];
                return pts;
            }
            if (w.ContainsKey('g') && w.TryGetValue('L', out l) && l == 1000 && w.TryGetValue('R', out r)) { Writes.Add(Tuple.Create('R', (int)w['P'], (int)r)); return pts; }
            if (still) return pts;
            bool circle = m >= 2 && (w.ContainsKey('I') || w.ContainsKey('J') || w.ContainsKey('K'));
            if (!circle && !w.ContainsKey('X') && !w.ContainsKey('Y') && !w.ContainsKey('Z')) return pts;
            var t = (double[])Pos.Clone();
            string ax = "XYZ";
            for (int k = 0; k < 3; k++)
                if (w.ContainsKey(ax[k])) t[k] = mach ? w[ax[k]] - Off[k] : Abs ? w[ax[k]] : Pos[k] + w[ax[k]];
            if (m >= 2) Arc(pts, t, m == 2, w);
            pts.Add(t);
            Pos = t;
            return pts;
        }

        // Arc in the plane (a, b) with c the linear axis; offsets I/J/K name the centre.
        void Arc(List<double[]> pts, double[] t, bool cw, Dictionary<char, double> w)
        {
            int a = Plane == 18 ? 2 : Plane == 19 ? 1 : 0, b = (a + 1) % 3, c = (a + 2) % 3;
            string off = "IJK";
            double x0 = Pos[a], y0 = Pos[b], cx, cy, r;
            if (w.ContainsKey('R'))
            {
                r = w['R'];
                double dx = t[a] - x0, dy = t[b] - y0, d = Math.Sqrt(dx * dx + dy * dy);
                if (d == 0 || Math.Abs(r) * 2 < d - 1e-9) { Error = "arc radius"; return; }
                double h = Math.Sqrt(Math.Max(0, r * r - d * d / 4)) * ((cw ^ r < 0) ? 1 : -1);
                cx = x0 + dx / 2 + h * dy / d; cy = y0 + dy / 2 - h * dx / d;
                r = Math.Abs(r);
            }
            else
            {
                double ci, cj;
                w.TryGetValue(off[a], out ci); w.TryGetValue(off[b], out cj);
                cx = x0 + ci; cy = y0 + cj; r = Math.Sqrt(ci * ci + cj * cj);
            }
            double a0 = Math.Atan2(y0 - cy, x0 - cx), a1 = Math.Atan2(t[b] - cy, t[a] - cx), sw = a1 - a0;
            if (cw && sw >= -1e-9) sw -= 2 * Math.PI;
            if (!cw && sw <= 1e-9) sw += 2 * Math.PI;
            int n = Math.Max(2, (int)(Math.Abs(sw) / (Math.PI / 36)));
            for (int k = 1; k < n; k++)
            {
                double an = a0 + sw * k / n;
                var p = new double[3];
                p[a] = cx + r * Math.Cos(an); p[b] = cy + r * Math.Sin(an); p[c] = Pos[c] + (t[c] - Pos[c]) * k / n;
                pts.Add(p);
            }
        }
    }
}
