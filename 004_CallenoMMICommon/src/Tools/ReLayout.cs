/*
 * Scales design-time coordinates and sizes to the current display using stretch factors from
 * MMIConfig. It uses the screen factors when the stretch type is AutoFit and the layout factors
 * otherwise.
 */
using System.Windows.Forms;
using System.Drawing;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.Tools
{
    public class ReLayout
    {
        public static double HStretch
        {
            get
            {
                if (MMIConfig.ScreenStretchType == MMIConfig.EScreenStretchType.AutoFit)
                {
                    return MMIConfig.ScreenHStretch;
                }
                else
                {
                    return MMIConfig.LayoutHStretch;
                }
            }
        }

        public static double VStretch
        {
            get
            {
                if (MMIConfig.ScreenStretchType == MMIConfig.EScreenStretchType.AutoFit)
                {
                    return MMIConfig.ScreenVStretch;
                }
                else
                {
                    return MMIConfig.LayoutVStretch;
                }
            }
        }


        /// <summary>
        /// Each axis is multiplied by its factor and truncated toward zero by the int cast. With
        /// factors 1.25 and 1.5, Point(10, 7) becomes (12, 10) and Size(560, 320) becomes (700,
        /// 480).
        /// </summary>
        public static Point Point(int x, int y)
        {
            return new Point((int)(x * ReLayout.HStretch), (int)(y * ReLayout.VStretch));
        }

        public static Size Size(int w, int h)
        {
            return new Size((int)(w * ReLayout.HStretch), (int)(h * ReLayout.VStretch));
        }
    }
}
