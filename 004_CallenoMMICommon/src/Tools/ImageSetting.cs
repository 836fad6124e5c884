/*
 * Reports whether the watchdog is ready: non-ARM platforms always pass, while ARM platforms pass
 * only when HKLM Software\Calleno holds an ImageWatchDog value.
 */
using OpenNETCF.Win32;

namespace Calleno.MMICommon.Tools
{
    public class ImageSetting
    {

        public static bool WatchDogInitial()//手持機為長時間拋光需正常關閉plc
        {
            if (!Platform.isARM)//arm需長時間運送
            {
                return true;
            }

            if (!ImageWatchDogExist())
                return false;
            return true;
        }

        private static bool ImageWatchDogExist()
        {
            RegistryKey pSoftware = Registry.LocalMachine.OpenSubKey("Software\\Calleno", true);
            // A missing key and a missing value both count as absent, and the value's content is
            // never checked.
            if (pSoftware == null || pSoftware.GetValue("ImageWatchDog") == null)
                return false;
            return true;
        }
    }
}
