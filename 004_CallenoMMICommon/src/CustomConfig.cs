/*
 * Holds one process-wide alarm mode value, starting at zero.
 */
namespace Calleno.MMICommon
{
    public class CustomConfig
    {
        public static int AlarmMode = 0;
        public CustomConfig()
        {
         
        }
    }
}
