// Stand-in for the controller SDK's OCGraph control and OCCurve (Calleno.OpenCNC.Forms): x/y line chart.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Calleno.OpenCNC.Forms
{
    public class OCCurve
    {
        public Color LineColor;
        public string Title;
        public float LineWidth;
        public List<Point> DataPoints = new List<Point>();
        public OCCurve(Color color, string title, float width) { LineColor = color; Title = title; LineWidth = width; }
    }

    public class OCGraph : Control
    {
        readonly List<OCCurve> m_Curves = new List<OCCurve>();
        public Color GraphBackColor = Color.Black, GridLineColor = Color.Gray;
        public string XLabel = "", YLabel = "";

        public OCGraph(int width, int height) { Size = new Size(width, height); DoubleBuffered = true; }
        public void AddCurve(OCCurve c) { m_Curves.Add(c); }
        public void Clear() { m_Curves.Clear(); Invalidate(); }
        public void Draw() { Invalidate(); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(GraphBackColor);
            var area = new Rectangle(40, 10, Width - 50, Height - 40);
            if (area.Width <= 0 || area.Height <= 0) return;
            using (var pen = new Pen(GridLineColor) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dot })
                for (int i = 0; i <= 10; i++)
                {
                    g.DrawLine(pen, area.Left + area.Width * i / 10, area.Top, area.Left + area.Width * i / 10, area.Bottom);
                    g.DrawLine(pen, area.Left, area.Top + area.Height * i / 10, area.Right, area.Top + area.Height * i / 10);
                }
            int x0 = int.MaxValue, x1 = int.MinValue, y0 = int.MaxValue, y1 = int.MinValue;
            foreach (var c in m_Curves) foreach (var p in c.DataPoints) { x0 = Math.Min(x0, p.X); x1 = Math.Max(x1, p.X); y0 = Math.Min(y0, p.Y); y1 = Math.Max(y1, p.Y); }
            using (var b = new SolidBrush(GridLineColor))
            {
                g.DrawString(XLabel, Font, b, area.Left, area.Bottom + 12);
                g.DrawString(YLabel, Font, b, 0, 0);
                if (x0 > x1) return;
                g.DrawString(x0 + " .. " + x1, Font, b, area.Right - 100, area.Bottom + 12);
                g.DrawString(y1.ToString(), Font, b, 0, area.Top + 10);
                g.DrawString(y0.ToString(), Font, b, 0, area.Bottom - 12);
            }
            float sx = (float)area.Width / Math.Max(1, x1 - x0), sy = (float)area.Height / Math.Max(1, y1 - y0);
            int row = 0;
            foreach (var c in m_Curves)
                using (var pen = new Pen(c.LineColor, c.LineWidth))
                {
                    var pts = c.DataPoints.ConvertAll(p => new PointF(area.Left + (p.X - x0) * sx, area.Bottom - (p.Y - y0) * sy));
                    if (pts.Count > 1) g.DrawLines(pen, pts.ToArray());
                    using (var b = new SolidBrush(c.LineColor)) g.DrawString(c.Title, Font, b, area.Left + 4, area.Top + 4 + 14 * row++);
                }
        }
    }
}
