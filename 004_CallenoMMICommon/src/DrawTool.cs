/*
 * Shared static pen and brushes for list drawing: black on white for normal items, white on blue
 * for selected ones. All are created once in the static constructor.
 */
using System.Drawing;

namespace Calleno.MMICommon
{
    public class DrawTool
    {
        public static Pen m_SelPen;
        public static SolidBrush m_ForeBrush;
        public static SolidBrush m_SelForeBrush;
        public static SolidBrush m_SelBackBrush;
        public static SolidBrush m_BackBrush;

        static DrawTool()
        {
            m_SelPen = new Pen(Color.Blue);
            m_ForeBrush = new SolidBrush(Color.Black);
            m_SelForeBrush = new SolidBrush(Color.White);
            m_SelBackBrush = new SolidBrush(Color.Blue);
            m_BackBrush = new SolidBrush(Color.White);
        }
    }
}
