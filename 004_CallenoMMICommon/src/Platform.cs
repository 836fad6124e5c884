/*
 * Detects at start-up which board, CPU family, hardware ID, kernel version and screen size the
 * program runs on, and exposes them through static properties along with hardware actions such as
 * backlight, LCD resolution, reboot and temperature readout. A single private instance, created by
 * the m_Platform static initializer, runs the constructor. The constructor fills the static fields
 * in order: platform type, CPU type and hardware ID first, then kernel version, then screen
 * resolution. Queries go to PlatformAPI, or to Cnc.Hardware for boards that layer names, and on OS
 * version 5 most native queries are skipped. IOScan adds a background loop that copies a block of
 * PLC I/O bits between the controller and the board when the hardware ID allows it.
 */
using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using Calleno.OpenCNC;
using Calleno.MMICommon.PlatformEnum;

namespace Calleno.MMICommon
{
    public class Platform
    {
        /// <summary>
        /// Custom covers any primary screen size other than the three listed ones; GetResolution
        /// can pick it, but SetLcdResolution makes no native call for it.
        /// </summary>
        public enum EScrResolution { E800x600, E1024x768, E800x480, Custom, }
        public enum ECPUType { Win32 = 0, AM35x, AM335x, ATOM, LX, PCA6773, VX, Unknow, }
        public enum EPlatformType { X86, ARM, }
        /// <summary>
        /// Platform Constructor
        /// </summary>
        private Platform()
        {
            // Runs once, from the m_Platform static initializer, so every value read here is fixed
            // during type initialization; only SetLcdResolution changes one of them later.
            ReadHardware();
            ReadNKInfo();
            GetResolution();
        }

        private void ReadHardware()
        {
            // On OS version 5 every native query is skipped: the CPU is reported as Unknow on X86
            // and no registry, board ID or hardware ID is read, so m_HW_ID stays Unknow and IOScan
            // stays off.
            if (Tools.WinOS.Ver == 5)
            {
                m_CPUType = ECPUType.Unknow;
                m_PlatformType = EPlatformType.X86;
                return;
            }

            ReadPlatformReg();

            String mainBoardName = ""; 
            System.Text.StringBuilder lpBuffer = new StringBuilder(32);
            int nLengthRead = 0;
            // The native call may write up to 32 characters, the builder's capacity, as a Unicode
            // string; its status and nLengthRead are not checked, so an empty or unmatched board
            // ID falls through to the CNC name lookup below.
            PlatformAPI.GetBaseBoardID(lpBuffer, lpBuffer.Capacity, ref nLengthRead);
            mainBoardName = lpBuffer.ToString();
            // Only the two ARM boards are identified by the platform layer's base board ID; for
            // them the hardware ID is read and the CNC name lookup is skipped.
            switch (mainBoardName)
            {
                case "AM35x":
                    m_CPUType = ECPUType.AM35x;
                    ReadHardwareID();
                    return;
                case "AM335x":
                    m_CPUType = ECPUType.AM335x;
                    ReadHardwareID();
                    return;
            }

            // Any other board is identified by the name the CNC hardware layer reports, e.g.
            // "STLX800" maps to LX; unlisted names give Unknow, but the hardware ID is still read.
            mainBoardName = Cnc.Hardware.MainBoardPlatformName;
            switch (mainBoardName)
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

            ReadHardwareID();
        }

        private void ReadPlatformReg()
        {
            string szPlatform = "";
            // Opens HKLM\Hardware with write access and reads its Platform value; only the exact
            // string "ARM" selects ARM, while a missing value or any other string gives X86.
            OpenNETCF.Win32.RegistryKey regHardware = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey("Hardware", true);
            object platformObj = regHardware.GetValue("Platform");
            if (platformObj != null)
                szPlatform = platformObj.ToString();

            switch (szPlatform)
            {
                case "ARM":
                    m_PlatformType = EPlatformType.ARM;
                    break;
                default:
                    m_PlatformType = EPlatformType.X86;
                    break; ;
            }
        }

        private void ReadNKInfo()
        {
            if (Tools.WinOS.Ver == 5)
            {
                m_szNKVer = "0.00";
                return;
            }
            
            int version = 0;
            PlatformAPI.PlatformVersion(ref version);
            version = version / 100;
            m_szNKVer = string.Format("{0:0.00}", version);
        }

        /// <summary>
        /// Static initializers run in textual order, so this Unknow is assigned before the
        /// m_Platform initializer further down runs the constructor and ReadHardwareID; moving
        /// m_Platform above this line would let this initializer overwrite the detected ID.
        /// </summary>
        static Calleno.MMICommon.PlatformEnum.HW_ID m_HW_ID = Calleno.MMICommon.PlatformEnum.HW_ID.Unknow;
        private void ReadHardwareID()
        {
            // Starts at uint.MaxValue, which matches no case below; only S_NOSUPPORT returns
            // early, so under any other status the switch still runs on whatever nHwID holds, and
            // an unmatched value keeps the previous m_HW_ID.
            uint nHwID = uint.MaxValue;
            
            EAPI_STATUS eStat = PlatformAPI.GetHW_ID(ref nHwID);
            if (eStat == EAPI_STATUS.S_NOSUPPORT)
                return;

            // Example: a reported ID of 17 selects _3B6Bv2, and 3 selects _HHB, the only ID for
            // which isSupportIOScan is true; values such as 8, 9, 10 or 12 leave m_HW_ID
            // unchanged.
            switch (nHwID)
            {
                case 0:
                    m_HW_ID = Calleno.MMICommon.PlatformEnum.HW_ID._3A6Av1;
                    break;
                case 16:
                    m_HW_ID = Calleno.MMICommon.PlatformEnum.HW_ID._3A6Av2;
                    break;
                case 1:
                    m_HW_ID = Calleno.MMICommon.PlatformEnum.HW_ID._3B6Bv1;
                    break;
                case 17:
                    m_HW_ID = Calleno.MMICommon.PlatformEnum.HW_ID._3B6Bv2;
                    break;
                case 2:
                    m_HW_ID = Calleno.MMICommon.PlatformEnum.HW_ID._30GM;
                    break;
                case 3:
                    m_HW_ID = Calleno.MMICommon.PlatformEnum.HW_ID._HHB;
                    break;
                case 4:
                    m_HW_ID = Calleno.MMICommon.PlatformEnum.HW_ID._21A;
                    break;
                case 5:
                    m_HW_ID = Calleno.MMICommon.PlatformEnum.HW_ID._11B;
                    break;
                case 6:
                    m_HW_ID = Calleno.MMICommon.PlatformEnum.HW_ID._22A;
                    break;
                case 7:
                    m_HW_ID = Calleno.MMICommon.PlatformEnum.HW_ID._EHMC_M3;
                    break;
                case 11:
                    m_HW_ID = Calleno.MMICommon.PlatformEnum.HW_ID._EHMC_M2;
                    break;
            }
        }

        private void GetResolution()
        {
            // The primary screen bounds are read once here; the stored width and height are not
            // updated when SetLcdResolution later succeeds.
            Rectangle curScr = Screen.PrimaryScreen.Bounds;
            m_nScrWidth = curScr.Width;
            m_nScrHeight = Screen.PrimaryScreen.Bounds.Height;

            // Only exact sizes map to a named value, e.g. 800x480 gives E800x480, while 480x800 or
            // 1280x1024 gives Custom.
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

        /// <summary>
        /// Support is judged by whether reading the current LCD resolution succeeds; the width and
        /// height read are discarded, and both ReadWriteFail and NotSupport give false.
        /// </summary>
        public static bool isSupportSetLcdResolution()
        {
            uint nWidth = 0, nHeight = 0;
            PlatformApiEnum.PAPI_LcdResResult eResult = PlatformAPI.GetLcdResolution(ref nWidth, ref nHeight);
            if (eResult != PlatformApiEnum.PAPI_LcdResResult.Success)
                return false;

            return true;
        }

        public static PlatformApiEnum.PAPI_LcdResResult SetLcdResolution(EScrResolution newResolution)
        {
            PlatformApiEnum.PAPI_LcdResResult eResult = PlatformApiEnum.PAPI_LcdResResult.NotSupport;
            // Custom matches no case, so no native call is made and NotSupport is returned; on
            // Success only the enum is updated, so ScrResolution can then differ from nScrWidth
            // and nScrHeight.
            switch (newResolution)
            {
                case EScrResolution.E1024x768:
                    eResult = PlatformAPI.SetLcdResolution(1024, 768);
                    break;
                case EScrResolution.E800x600:
                    eResult = PlatformAPI.SetLcdResolution(800, 600);
                    break;
                case EScrResolution.E800x480:
                    eResult = PlatformAPI.SetLcdResolution(800, 480);
                    break;
            }
            if (eResult == PlatformApiEnum.PAPI_LcdResResult.Success)
            {
                m_ScrResolution = newResolution;
            }
            return eResult;
        }

        public static ECPUType CPU
        {
            get
            {
                return m_CPUType;
            }
        }

        public static void BackLightOn()
        {
            // ATOM, LX and VX boards switch the backlight through the CNC hardware layer, PCA6773
            // does nothing, and every other CPU type (Win32, AM35x, AM335x, Unknow) goes through
            // the native platform layer.
            switch (CPU)
            {
                case ECPUType.ATOM:
                case ECPUType.LX:
                case ECPUType.VX:                
                    Cnc.Hardware.OnPanelBacklight();
                    break;
                case ECPUType.PCA6773:
                    break;
                default:
                    PlatformAPI.BackLightOn();
                    break;
            }            
        }

        public static void BackLightOff()
        {
            //20130328 Disable off backlight in RD mode
            if (Tools.RD.isRdMode)
                return;

            // Uses the same CPU split as BackLightOn, so on and off go through the same layer on
            // each board.
            switch (CPU)
            {
                case ECPUType.ATOM:
                case ECPUType.LX:
                case ECPUType.VX:                
                    Cnc.Hardware.OffPanelBacklight();
                    break;
                case ECPUType.PCA6773:
                    break;
                default:
                    PlatformAPI.BackLightOff();
                    break;
            }       
        }

        public static void CncBackLightOn()
        {
            // Goes straight to the CNC hardware layer whatever the CPU type, unlike BackLightOn.
            Cnc.Hardware.OnPanelBacklight();
        }

        public static void CncBackLightOff()
        {
            Cnc.Hardware.OffPanelBacklight();
        }

        private const int POWER_STATE_RESET = 0x00800000;
        public static void SoftReboot()
        {
            EAPI_STATUS eStatus = PlatformAPI.Reboot();
            // Falls back to the OS power-state reset only when the platform layer reports no
            // support or failure; any other status returns without a fallback.
            if (eStatus == EAPI_STATUS.S_NOSUPPORT ||
                eStatus == EAPI_STATUS.S_FAIL)
            {
                WinApi.SetSystemPowerState(null, POWER_STATE_RESET, 0);
            }
        }

        public static bool isARM
        {
            get
            {
                if (m_PlatformType == EPlatformType.ARM)
                    return true;
                else
                    return false;
            }
        }

        public static bool isX86
        {
            get
            {
                if (m_PlatformType == EPlatformType.X86)
                    return true;
                else
                    return false;
            }
        }

        public static bool isATOM
        {
            get
            {
                if (m_CPUType == ECPUType.ATOM)
                    return true;
                else
                    return false;
            }
        }

        public static bool isLX
        {
            get
            {
                if (m_CPUType == ECPUType.LX)
                    return true;
                else
                    return false;
            }
        }

        public static bool is6773
        {
            get
            {
                if (m_CPUType == ECPUType.PCA6773)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Mirrors a fixed window of 36 PLC bits, starting at bit 232, between the controller and
        /// the board's I/O, and only on hardware whose ID is _HHB.
        /// </summary>
        internal class IOScan
        {
            const int START_bit = 232;
            const int NUM_IO_bit = (36 * 1);

            static Thread m_Thread;

            public static void Init()
            {
                // Without the _HHB hardware ID no thread is started, so calling Init on other
                // hardware does nothing.
                if (isSupportIOScan == false)
                    return;

                // Task never returns, so the thread is a background thread and does not keep
                // the process alive once the application closes.
                m_Thread = new Thread(new ThreadStart(Task));
                m_Thread.IsBackground = true;
                m_Thread.Priority = System.Threading.ThreadPriority.AboveNormal;
                m_Thread.Start();
            }

            static void Task()
            {
                // One byte per bit, sized to the 36 bits that IOBitArray packs and unpacks.
                byte[] Ibit_Buf = new byte[NUM_IO_bit];
                byte[] Obit_Buf = new byte[NUM_IO_bit];

                Obit_Buf = Cnc.PLC.OBit.Dump(START_bit, NUM_IO_bit);
                while (true)
                {
                    // Each pass sends the current outputs and copies the returned inputs into IBit
                    // at the same start bit, then pauses about 10 ms; when an exchange fails,
                    // IOBitArray leaves Ibit_Buf as it was, so the last inputs read are put again.
                    PlatformAPI.IOBitArray(ref Ibit_Buf, Obit_Buf);
                    Cnc.PLC.IBit.Put(START_bit, NUM_IO_bit, Ibit_Buf);

                    // Dump OBIT
                    Obit_Buf = Cnc.PLC.OBit.Dump(START_bit, NUM_IO_bit);
                    PlatformAPI.IOBitArray(ref Ibit_Buf, Obit_Buf);
                    Thread.Sleep(10);
                }
            }
        }

        public static bool isSupportIOScan
        {
            get
            {
                // True only for a hardware ID of 3, as mapped by ReadHardwareID.
                if (m_HW_ID == PlatformEnum.HW_ID._HHB)
                    return true;
                else
                    return false;
            }
        }

        public static int CPUTemperature
        {
            get
            {
                // On OS version 5 the CNC hardware layer supplies the value; otherwise the native
                // reading is returned, and any status other than S_OK yields 0, which a caller
                // cannot tell apart from a real reading of 0.
                if (Tools.WinOS.Ver == 5)
                {
                    return Cnc.Hardware.CPUTemperature;
                }
                else
                {
                    int nTempVal = 0;
                    EAPI_STATUS ret = PlatformAPI.GetCpuTemperture(ref nTempVal);
                    if (ret == EAPI_STATUS.S_OK)
                        return nTempVal;
                    else
                        return 0;
                }
            }
        }

        public static int RemoteCPUTemperature
        {
            get
            {
                // Always reads through the CNC hardware layer, whatever the OS version, unlike
                // CPUTemperature.
                return Cnc.Hardware.CPUTemperature;
            }
        }

        public static int RemoteSystemTemperature
        {
            get
            {
                return Cnc.Hardware.SystemTemperature;
            }
        }
        
        /// <summary>
        /// Null until ReadNKInfo runs in the constructor; holds "0.00" on OS version 5.
        /// </summary>
        static string m_szNKVer;

        public static string NKVer
        {
            get
            {
                return m_szNKVer;
            }
        }
        public static EScrResolution ScrResolution
        {
            get
            {
                return m_ScrResolution;
            }
        }
        /// <summary>
        /// These fields have no initializers, so nothing resets the values the constructor writes
        /// into them through m_Platform.
        /// </summary>
        static int m_nScrWidth;
        static int m_nScrHeight;
        static EScrResolution m_ScrResolution;
        static ECPUType m_CPUType;
        static EPlatformType m_PlatformType;
        public static int nScrWidth
        {
            get
            {
                return m_nScrWidth;
            }
        }
        public static int nScrHeight
        {
            get
            {
                return m_nScrHeight;
            }
        }
        /// <summary>
        /// Created during type initialization, after every field initializer above it; the private
        /// constructor makes this the only instance, and its only job is to run the detection.
        /// </summary>
        static Platform m_Platform = new Platform();

    }
}
