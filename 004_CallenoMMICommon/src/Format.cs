/*
 * Two string-conversion helpers: one builds G-code text from a numeric string, the other builds a
 * Color from comma-separated RGB text.
 */
using System;
using System.Drawing;
 
namespace Calleno.MMICommon
{
    public class Format
    {
        public static string ToGCode(string str)
        {

            // Text that Utility.isPositiveInt rejects yields a bare G.
            if (!Utility.isPositiveInt(str)) { return "G"; }
            long lTemp = System.Convert.ToInt64(str);

            // Up to 1000 the number is used as is, so 1000 gives G1000. Above that, the thousands
            // part becomes the G number and the remainder follows the dot, so 80010 gives G80.10.
            if (lTemp <= 1000)
            {
                return "G" + lTemp.ToString();
            }
            else
            {
                string str1, str2;

                long lDiv = lTemp / 1000;
                str1 = lDiv.ToString();
                str2 = (lTemp % 1000).ToString();

                return "G" + str1 + "." + str2;
            }
        }

        public static Color StringToColor(string str)
        {
            string[] strColor = str.Split(',');
            int R, G, B;
            try
            {
                R = System.Convert.ToInt32(strColor[0]);
                G = System.Convert.ToInt32(strColor[1]);
                B = System.Convert.ToInt32(strColor[2]);
            }
            catch
            {
                // Fewer than three parts, or a part that does not parse, lands here and yields
                // black.
                R = 0;
                G = 0;
                B = 0;
            }
            return Color.FromArgb(R, G, B);
        }





    }
}
