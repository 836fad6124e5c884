/*
 * Keeps a static DNC file name and a static event. Any caller can fire the event through
 * RaiseDoDNCBreakPointSearch, which passes a search data position to subscribers.
 */
using System.Xml.Serialization;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    public class DNCVar
    {
        public static string DNC_FileName = "";
        public delegate void DoDNCBreakPointSearchEventHandler(object sender, int SearchDataPos);
        public static event DoDNCBreakPointSearchEventHandler DoDNCBreakPointSearch;

        public static void RaiseDoDNCBreakPointSearch(object sender, int SearchDataPos)
        {
            if (DoDNCBreakPointSearch != null)
                DoDNCBreakPointSearch(sender, SearchDataPos);
        }
    }
}
