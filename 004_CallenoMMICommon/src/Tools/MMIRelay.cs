/*
 * Scales design coordinates to the screen: stretch type 0 uses the screen factors, any other type
 * the layout factors. Each product is truncated toward zero, so x 710 with a factor of 1.5 gives
 * 1065.
 */
using System.Drawing;

namespace Calleno.MMICommon.Tools
{
    public class MMIRelay
    {
        public static Point Point(int x, int y)
        {
            return new Point((int)(x * (((int)MMIConfig.ScreenStretchType == 0) ? MMIConfig.ScreenHStretch : MMIConfig.LayoutHStretch)),
                  (int)(y * (((int)MMIConfig.ScreenStretchType == 0) ? MMIConfig.ScreenVStretch : MMIConfig.LayoutVStretch)));
        }

        public static Size Size(int w, int h)
        {
            return new System.Drawing.Size((int)(w * (((int)MMIConfig.ScreenStretchType == 0) ? MMIConfig.ScreenHStretch : MMIConfig.LayoutHStretch)),
              (int)(h * (((int)MMIConfig.ScreenStretchType == 0) ? MMIConfig.ScreenVStretch : MMIConfig.LayoutVStretch)));
        }

    }
}
