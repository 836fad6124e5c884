/*
 * Holds one shared static value, ScrTxEditorFocus, which starts at 1.
 */
using Calleno.OpenCNC;
using Calleno;

namespace Calleno.MMICommon
{
    public class ScreenVar
    {
        public static int ScrTxEditorFocus = 1;
        public ScreenVar()
        {            
        }
    }
}
