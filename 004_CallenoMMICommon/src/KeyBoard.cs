/*
 * Decides whether an integer key value counts as a program-editing key, by checking fixed ranges
 * and a few single values.
 */
using Calleno.OpenCNC;
using System.Xml.Serialization;

namespace Calleno.MMICommon
{
    public class KeyBoard
    {
        public static bool CheckKeyEditProg(int keyvalue)
        {
            // 233 and 235 are rejected first because both fall inside the 124–255 range below,
            // which would otherwise return true.
            if (keyvalue == 233 || keyvalue == 235)
            {
                return false;
            }
            if (keyvalue >= 46 && keyvalue <= 111
                 || keyvalue >= 124 && keyvalue <= 255)
            {
                return true;
            }

            if (keyvalue == 32 || keyvalue == 8 || keyvalue == 13 || keyvalue == 16)
            {
                return true;
            }

            return false;
        }

    }
}
