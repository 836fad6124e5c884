/*
 * Detects, once per process, the hardware the program runs on and exposes it through static
 * read-only properties: CPU family, ARM or x86 platform, a kernel version string, and the
 * primary-screen size with a matching resolution category. The static field initializer builds the
 * single private instance, and its constructor runs the three readers that fill the static fields.
 * Every property therefore returns values fixed at type initialization. The class also offers a
 * reboot that falls back to a system power-state reset, and screen on/off calls imported from
 * SUSI.dll.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;

using OpenNETCF.Win32;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    public class Platform
    {
        /// <summary>
        /// Constructing this instance is what fills every static field below, since the private
        /// constructor runs the readers.
        /// </summary>
        private static Platform m_Platform = new Platform();

        /// <summary>
        /// SetLastError lets a caller fetch the Win32 error with Marshal.GetLastWin32Error after a
        /// false return.
        /// </summary>
        [DllImport("SUSI.dll", SetLastError = true)]
        public static extern Boolean SusiVCScreenOn();

        [DllImport("SUSI.dll", SetLastError = true)]
        public static extern Boolean SusiVCScreenOff();

        private const int POWER_STATE_RESET = 0x00800000;  // indicates the power-state change was caused by a reset	

        /// <summary>
        /// Category of the primary screen size; GetResolution picks Custom for any size other than
        /// the three exact pairs.
        /// </summary>
        public enum EScrResolution
        {
            E800x600,
            E1024x768,
            E800x480,
            Custom,
        }

        /// <summary>
        /// CPU family chosen by ReadHardware, from the base board ID first and the HARDWARE CPU
        /// registry value second; Unknow when neither matches.
        /// </summary>
        public enum ECPUType
        {
            Win32 = 0,
            AM35x,
            AM335x,
            ATOM,
            LX,
            PCA6773,
            VX,
            Unknow,
        }

        public enum EExtBoardType
        {
            Win32 = 0,
            CNC2,
            CNC2_30GM,
            Unknow,
        }

        public enum EPlatformType
        {
            X86,
            ARM,
        }

        #region	Properties

        private static ECPUType m_CPUType;
        public static ECPUType CPU
        {
            get { return m_CPUType; }
        }

        private static EPlatformType m_PlatformType;
        /// <summary>
        /// True only when the registry Platform value read by ReadPlatformReg was exactly "ARM"; on
        /// WinOS.Ver 5 it stays false because X86 is set directly.
        /// </summary>
        public static bool isARM
        {
            get
            {
                if (m_PlatformType == EPlatformType.ARM) return true;
                else return false;
            }
        }

        public static bool isX86
        {
            get
            {
                if (m_PlatformType == EPlatformType.X86) return true;
                else return false;
            }
        }

        public static bool isATOM
        {
            get
            {
                if (m_CPUType == ECPUType.ATOM) return true;
                else return false;
            }
        }

        public static bool isLX
        {
            get
            {
                if (m_CPUType == ECPUType.LX) return true;
                else return false;
            }
        }

        public static bool is6773
        {
            get
            {
                if (m_CPUType == ECPUType.PCA6773) return true;
                else return false;
            }
        }

        private static string m_szNKVer;
        /// <summary>
        /// Kernel version text formatted by ReadNKInfo; it is "0.00" on WinOS.Ver 5.
        /// </summary>
        public static string NKVer
        {
            get { return m_szNKVer; }
        }

        private static int m_nScrWidth;
        private static int m_nScrHeight;
        private static EScrResolution m_ScrResolution;
        public static EScrResolution ScrResolution
        {
            get { return m_ScrResolution; }
        }

        public static int nScrWidth
        {
            get { return m_nScrWidth; }
        }

        public static int nScrHeight
        {
            get { return m_nScrHeight; }
        }

        /// <summary>
        /// Each reader writes only its own static fields and none reads another's results, so their
        /// order does not affect the outcome.
        /// </summary>
        private Platform()
        {
            ReadHardware();
            ReadNKInfo();
            GetResolution();
        }

        private void ReadHardware()
        {
            // On WinOS.Ver 5 no board or registry lookup is done: CPU is Unknow and platform is
            // X86.
            if (WinOS.Ver == 5){
                m_CPUType = ECPUType.Unknow;
                m_PlatformType = EPlatformType.X86;
                return;
            }            
            else
            {
                // Platform type is set before the board checks, so the early returns for AM35x and
                // AM335x still leave it set from the registry.
                ReadPlatformReg();
                string s = "";

                // The native call writes at most sb.Capacity, 32 characters, of the board ID.
                System.Text.StringBuilder sb = new System.Text.StringBuilder(32);
                int buf_len = 0;

                PlatformAPI.GetBaseBoardID(sb, sb.Capacity, ref buf_len);
                s = sb.ToString();
                // A recognised base board ID decides the CPU and ends detection; otherwise the
                // registry CPU name is tried.
                switch (s)
                {
                    case "AM35x":
                        m_CPUType = ECPUType.AM35x;
                        return;
                    case "AM335x":
                        m_CPUType = ECPUType.AM335x;
                        return;
                }

                // Unknow
                RegistryKey HarwareKey = Registry.LocalMachine.OpenSubKey("HARDWARE", true);
                Object oCPU = HarwareKey.GetValue("CPU");
                // If the CPU value is absent, s still holds the base board ID, which then falls to
                // Unknow unless it equals one of the names below.
                if (oCPU != null) s = oCPU.ToString();

                switch (s)
                {
                    case "IPC-N450-AD":
                    case "IPC-N450-AE":
                        m_CPUType = ECPUType.ATOM;
                        break;
                    case "IPC-LX600":
                    case "IPC-LX800":
                    case "IPC-LX900":
                    case "STLX800":
                    case "STLX900":
                        m_CPUType = ECPUType.LX;
                        break;
                    case "STVX800":
                        m_CPUType = ECPUType.VX;
                        break;
                    case "PCA-6773":
                        m_CPUType = ECPUType.PCA6773;
                        break;
                    default:
                        m_CPUType = ECPUType.Unknow;
                        break;
                }
            }
        }

        private void ReadPlatformReg()
        {
            string szVal = "";
            // Any value other than exactly "ARM", including a missing value, yields X86.
            RegistryKey HardwareKey = Registry.LocalMachine.OpenSubKey("Hardware", true);
            Object oVal = HardwareKey.GetValue("Platform");
            if (oVal != null) szVal = oVal.ToString();

            switch (szVal)
            {
                case "ARM":
                    m_PlatformType = EPlatformType.ARM;
                    break;
                default:
                    m_PlatformType = EPlatformType.X86;
                    break;
            }
        }

        private void ReadNKInfo()
        {
            if (WinOS.Ver == 5)
            {
                m_szNKVer = "0.00";
                return;
            }

            int platformVersion = 0;
            PlatformAPI.PlatformVersion(ref platformVersion);
            // Integer division drops the remainder before formatting, e.g. 725 becomes 7 and is
            // shown as "7.00".
            platformVersion = platformVersion / 100;

            m_szNKVer = String.Format("{0:0.00}", platformVersion);
        }

        private void GetResolution()
        {
            Rectangle screenSize = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            m_nScrWidth = screenSize.Width;
            m_nScrHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;

            // Only exact width and height pairs match; e.g. 1280x800, or 600x800 on a rotated
            // screen, falls through to Custom.
            if (m_nScrWidth == 800 && m_nScrHeight == 600)
            {
                m_ScrResolution = EScrResolution.E800x600;
            }
            else if (m_nScrWidth == 1024 && m_nScrHeight == 768)
            {
                m_ScrResolution = EScrResolution.E1024x768;
            }
            else if (m_nScrWidth == 800 && m_nScrHeight == 480)
            {
                m_ScrResolution = EScrResolution.E800x480;
            }
            else
            {
                m_ScrResolution = EScrResolution.Custom;
            }
        }
        #endregion

        #region Functions
        public static void SoftReboot()
        {
            // The platform library reboot is tried first; only a not-supported or failed status
            // falls back to a system power-state reset, and any other status returns without it.
            EAPI_STATUS reboot = PlatformAPI.Reboot();

            if (reboot == EAPI_STATUS.S_NOSUPPORT || reboot == EAPI_STATUS.S_FAIL)
            {
                WinApi.SetSystemPowerState(null, POWER_STATE_RESET, 0);
            }
        }

        #endregion
    }
}
