// Stand-in for the controller SDK Calleno.OpenCNC: OCAcquisition, servo data sampling. Every 20 ms the
// simulated axes are read (Cnc.State machine positions) and the samples due at SampleTime spacing are
// interpolated. Slot k samples function funcId[k] of axis arg[k] (1-based): 1 feedback / 5 dual feedback
// position and 2 command / 3 machine position in 0.001 mm, 4 following error in 0.001 um (velocity / Kp,
// Kp 30 1/s; feedback = command - following error); 0 or 6 give 0.
using System;
using System.Threading;

namespace Calleno.OpenCNC
{
    public class OCAcquisition
    {
        const double Kp = 30;
        int[] func = new int[0], arg = new int[0];
        int len, filled, read;
        double[] data = new double[0];
        double[] lastPos, lastVel = new double[SimKernel.NumAxes];
        long t0, lastT;
        Timer timer;
        readonly object L = new object();

        public int Timebase { get { return 1000; } }
        public int SampleTime { get; set; } = 1000;
        public bool Busy { get { return timer != null; } }
        public int Percentage { get { return len == 0 ? 0 : filled * 100 / len; } }

        public void Init(int[] funcId, int[] argument, int length) { Init(funcId, argument, length, 0); }

        public void Init(int[] funcId, int[] argument, int length, int n)
        {
            Abort();
            lock (L)
            {
                func = (int[])funcId.Clone(); arg = (int[])argument.Clone();
                len = Math.Max(length, 0); filled = read = 0;
                data = new double[func.Length * len];
            }
        }

        static double[] Positions()
        {
            var p = new double[SimKernel.NumAxes];
            for (int k = 0; k < p.Length; k++) p[k] = Cnc.State[101 + k];
            return p;
        }

        public void Start()
        {
            Abort();
            lock (L)
            {
                filled = read = 0;
                lastPos = Positions();
                t0 = lastT = DateTime.Now.Ticks;
                timer = new Timer(Sample, null, 20, 20);
            }
        }

        public void Abort()
        {
            lock (L) { if (timer != null) timer.Dispose(); timer = null; }
        }

        void Sample(object o)
        {
            double[] pos;
            try { pos = Positions(); } catch (Exception) { return; }
            lock (L)
            {
                if (timer == null) return;
                long now = DateTime.Now.Ticks;
                double dt = Math.Max(now - lastT, 1) / 1e7;
                var vel = new double[pos.Length];
                for (int k = 0; k < pos.Length; k++) vel[k] = (pos[k] - lastPos[k]) / dt;
                int due = (int)Math.Min(len, (now - t0) / 10 / Math.Max(SampleTime, 1));
                for (; filled < due; filled++)
                {
                    long ts = t0 + (long)filled * SampleTime * 10;
                    double f = Math.Min(1, Math.Max(0, (ts - lastT) / (double)(now - lastT)));
                    for (int s = 0; s < func.Length; s++)
                    {
                        int a = arg[s] - 1;
                        if (a < 0 || a >= pos.Length) continue;
                        double p = lastPos[a] + (pos[a] - lastPos[a]) * f, fe = (lastVel[a] + (vel[a] - lastVel[a]) * f) / Kp;
                        double v = 0;
                        switch (func[s])
                        {
                            case 1: case 5: v = p - fe; break;
                            case 2: case 3: v = p; break;
                            case 4: v = fe * 1000; break;
                        }
                        data[s * len + filled] = Math.Round(v);
                    }
                }
                lastPos = pos; lastVel = vel; lastT = now;
                if (filled >= len) { timer.Dispose(); timer = null; }
            }
        }

        // Slot-major samples taken since the last call ([slot * count + i]); the whole buffer when
        // nothing was read before and sampling has ended.
        public double[] GetDataDouble()
        {
            lock (L)
            {
                int from = read, n = !Busy && read == 0 ? len : filled - read;
                var r = new double[func.Length * n];
                for (int s = 0; s < func.Length; s++) Array.Copy(data, s * len + from, r, s * n, n);
                read = from + n;
                return r;
            }
        }
    }
}
