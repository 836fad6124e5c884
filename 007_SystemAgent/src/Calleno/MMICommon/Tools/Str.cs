/*
 * Static string equality helpers built on string.Compare: the two-argument overloads ignore case,
 * the three-argument ones let the caller choose.
 */
namespace Calleno.MMICommon.Tools
{
    public class Str
    { 
        /// <summary>
        /// string.Compare ranks null equal to null, so two null strings count as equal.
        /// </summary>
        public static bool Equ(string szA, string szB)
        {
            return string.Compare(szA, szB, true) == 0;
        }

        public static bool Equ(string szA, string szB, bool bIgnoreCase)
        {
            return string.Compare(szA, szB, bIgnoreCase) == 0;
        }

        public static bool NotEqu(string szA, string szB)
        {
            return !(string.Compare(szA, szB, true) == 0);
        }

        public static bool NotEqu(string szA, string szB, bool bIgnoreCase)
        {
            return !(string.Compare(szA, szB, bIgnoreCase) == 0);
        }
    }
}
