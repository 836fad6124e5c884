/*
 * Base control for double-buffered drawing. Subclasses render into gxOff, and OnPaint adds the
 * selected border to that offscreen bitmap and copies it to the screen. ChangeLayout recreates the
 * bitmap and its Graphics when the size changes or none exists yet, so it has to run before the
 * first paint. The background is erased only on the first paint, while m_DrawBackgnd is true.
 */
using System.Drawing;
using System;
using System.Windows.Forms;

namespace Calleno.MMICommon.OBControl
{
    public class OBGraphBase : System.Windows.Forms.Control
    {
        #region private memeber function
        private Bitmap bmpOff;
        protected Graphics gxOff;

        private int m_Width;
        private int m_Height;

        #endregion

        #region public member function
        public OBGraphBase()
        {
            // Records the size at construction. The first ChangeLayout still builds a bitmap,
            // because bmpOff starts null.
            m_Width = this.Width;
            m_Height = this.Height;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        protected virtual void ChangeLayout()
        {
            // An unchanged size keeps the existing bitmap; otherwise the new size is recorded and
            // the buffer is rebuilt.
            if (m_Width == Width && m_Height == Height)
            {
                if (bmpOff != null) return;
            }
            else
            {
                m_Width = Width;
                m_Height = Height;
            }

            if (bmpOff != null)
            {
                // The old Graphics is disposed before the bitmap it draws on.
                if (gxOff != null) gxOff.Dispose();
                bmpOff.Dispose();
                bmpOff = null;
            }

            bmpOff = new Bitmap(Width, Height);
            gxOff = Graphics.FromImage(bmpOff);
        }

        protected override void OnParentChanged(EventArgs e)
        {
            this.Refresh();
            base.OnParentChanged(e);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // After one base background paint the flag is cleared, so later erases are skipped and
            // the copied bitmap alone covers the control.
            if (m_DrawBackgnd)
            {
                base.OnPaintBackground(e);
                m_DrawBackgnd = false;
            }
        }

        private BorderStyle m_BorderStyle;
        public System.Windows.Forms.BorderStyle BorderStyle
        {
            get { return m_BorderStyle; }
            set
            {
                m_BorderStyle = value;
                this.Refresh();
            }
        }
        /// <summary>
        /// draw border,rectangle,round rectangle
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // The shared pen takes the foreground colour before any border is drawn.
            if (DrawTool.m_SelPen != null)
            {
                DrawTool.m_SelPen.Color = this.ForeColor;
            }

            Rectangle rect = new Rectangle(0, 0, Width, Height);

            if (m_BorderStyle == BorderStyle.FixedSingle)
            {
                DrawTool.m_SelPen.Color = Color.Black;
                // Subtracting one from width and height keeps the right and bottom edges inside
                // the bitmap.
                gxOff.DrawRectangle(DrawTool.m_SelPen, rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
                // 新色
                DrawTool.m_SelPen.Color = this.ForeColor;
            }

            if (m_BorderStyle == BorderStyle.Fixed3D)
            {
                DrawTool.m_SelPen.Color = Color.White;
                gxOff.DrawRectangle(DrawTool.m_SelPen, rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
                DrawTool.m_SelPen.Color = Color.Black;
                gxOff.DrawRectangle(DrawTool.m_SelPen, rect);
                DrawTool.m_SelPen.Color = Color.Gray;
                // A grey rectangle inset by one pixel forms the inner edge of the 3D border.
                gxOff.DrawRectangle(DrawTool.m_SelPen, rect.X + 1, rect.Y + 1, rect.Width - 3, rect.Height - 3);
                // 新色
                DrawTool.m_SelPen.Color = this.BackColor;
            }

            // Copies the whole offscreen bitmap to the screen one-to-one in pixels.
            e.Graphics.DrawImage(bmpOff, rect, rect, GraphicsUnit.Pixel);

            base.OnPaint(e);
        }

        public override void Refresh()
        {
            // Invalidates first, so the following Refresh repaints the entire client area.
            this.Invalidate();
            base.Refresh();
        }
        #endregion

        #region protected member
        protected bool m_DrawBackgnd = true;
        #endregion
    }
}
