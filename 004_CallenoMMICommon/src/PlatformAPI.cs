/*
 * Wraps the native PlatformAPI.dll, which is bound by export ordinal, and turns its status codes
 * and output structures into managed results. Simple functions are imported directly. The I/O bit
 * exchange and LCD resolution calls go through one generic entry point, imported three times with
 * different structure types, which takes a control code built by PAP_CODE plus input and output
 * buffers and their sizes. The static constructor initializes the native library through
 * PlatformAPIPowerLine before any member of the class is used, and that object's finalizer
 * uninitializes it. Wrapper methods report failure in two layers: first the call's own status,
 * then the hr field of the output structure.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Calleno.MMICommon.PlatformApiEnum;
using Calleno.MMICommon.PlatformApiStruct;

namespace Calleno.MMICommon
{
    internal class PlatformAPI
    {
        #region Platform API Code
        /// <summary>
        /// A control code is the function number shifted left by 2, ORed with 400 shifted left by
        /// 13; for the numbers used here the two parts share no bits, e.g. CODE(2584) = 10336 |
        /// 3276800 = 3287136.
        /// </summary>
        internal static class PAP_CODE
        {
            static int CODE(int Function)
            {
                return ((Function << 2) | (400 << 13));
            }

            public static readonly int IOBitArray = CODE(2672);
            
            public static readonly int GetLcdResolution = CODE(2584);
            public static readonly int SetLcdResolution = CODE(2585);
        }
        #endregion

        #region Exported Function
        /// <summary>
        /// Entry points are bound by export ordinal rather than by name, so each "#n" must match
        /// the DLL's export table.
        /// </summary>
        [DllImport("PlatformAPI.dll", EntryPoint = "#1", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern EAPI_STATUS PlatformAPIInit();

        [DllImport("PlatformAPI.dll", EntryPoint = "#2", CallingConvention = CallingConvention.StdCall)]
        private static extern void PlatformAPIUninit();

        [DllImport("PlatformAPI.dll", EntryPoint = "#3", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern EAPI_STATUS PlatformAPIShutdown();

        /// <summary>
        /// Ordinal 4 is declared three times, and the overloads differ only in the structure types
        /// marshalled by reference, so the compiler picks one from the buffer types the caller
        /// passes.
        /// </summary>
        [DllImport("PlatformAPI.dll", EntryPoint = "#4", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern EAPI_STATUS Platform_API(
            [In, MarshalAs(UnmanagedType.I4)] int dwCode, // I/O control code
            ref PAP_IOBitArrayParams_In pBufferIn, // input buffer
            [In, MarshalAs(UnmanagedType.I4)] int dwSizeIn, // size of input buffer
            ref PAP_IOBitArrayParams_Out pBufferOut, // Output buffer
            [In, MarshalAs(UnmanagedType.I4)] int dwSizeOut); // Size of output buffer

        /// <summary>
        /// Used for queries with no input: a dummy int is passed by reference with an input size of
        /// 0.
        /// </summary>
        [DllImport("PlatformAPI.dll", EntryPoint = "#4", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern EAPI_STATUS Platform_API(
            [In, MarshalAs(UnmanagedType.I4)] int dwCode, // I/O control code
            ref int NULL, // input buffer
            [In, MarshalAs(UnmanagedType.I4)] int dwSizeIn, // size of input buffer
            ref TWMQ_GetLcdResolutionParams_Out pBufferOut, // Output buffer
            [In, MarshalAs(UnmanagedType.I4)] int dwSizeOut); // Size of output buffer

        [DllImport("PlatformAPI.dll", EntryPoint = "#4", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern EAPI_STATUS Platform_API(
            [In, MarshalAs(UnmanagedType.I4)] int dwCode, // I/O control code
            ref TWMQ_SetLcdResolutionParams_In pBufferIn, // input buffer
            [In, MarshalAs(UnmanagedType.I4)] int dwSizeIn, // size of input buffer
            ref TWMQ_SetLcdResolutionParams_Out pBufferOut, // Output buffer
            [In, MarshalAs(UnmanagedType.I4)] int dwSizeOut); // Size of output buffer

        // General API
        [DllImport("PlatformAPI.dll", EntryPoint = "#11", CallingConvention=CallingConvention.StdCall)]
        public static extern EAPI_STATUS PlatformVersion(ref int nVersion);

        [DllImport("PlatformAPI.dll", EntryPoint = "#12", CallingConvention=CallingConvention.StdCall)]
        public static extern EAPI_STATUS PlatformApiVersion(ref int nApiVersion);

        /// <summary>
        /// Marshalled as Unicode into a StringBuilder; nBufferLength is the builder's capacity in
        /// characters, which is what Platform.ReadHardware passes.
        /// </summary>
        [DllImport("PlatformAPI.dll", EntryPoint = "#13", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Unicode)]
        public static extern EAPI_STATUS GetBaseBoardID(StringBuilder lpBuffer, int nBufferLength, ref int nLengthRead);

        [DllImport("PlatformAPI.dll", EntryPoint = "#14", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Unicode)]
        public static extern EAPI_STATUS GetExtentionBoardID(StringBuilder lpBuffer, int nBufferLength, ref int nLengthRead);

        [DllImport("PlatformAPI.dll", EntryPoint = "#15", CallingConvention=CallingConvention.StdCall)]
        public static extern EAPI_STATUS SetExtentionBoardID(string Buffer, int nBufferLength, ref int nLengthWrite);

        [DllImport("PlatformAPI.dll", EntryPoint = "#16", CallingConvention = CallingConvention.StdCall)]
        public static extern EAPI_STATUS GetHW_ID(ref uint nHW_ID);

        [DllImport("PlatformAPI.dll", EntryPoint = "#17", CallingConvention=CallingConvention.StdCall)]
        public static extern EAPI_STATUS DeviceBaseAddr(PAPI_Device nDeviceID, ref uint DeviceBaseAddr);

        [DllImport("PlatformAPI.dll", EntryPoint = "#18", CallingConvention=CallingConvention.StdCall)]
        public static extern EAPI_STATUS GetBLVersion(ref int nVersion);
        #endregion

        #region Function: Back Light
        [DllImport("PlatformAPI.dll", EntryPoint = "#21", CallingConvention = CallingConvention.StdCall)]
        public static extern EAPI_STATUS BackLightOn();

        [DllImport("PlatformAPI.dll", EntryPoint = "#22", CallingConvention = CallingConvention.StdCall)]
        public static extern EAPI_STATUS BackLightOff();
        #endregion

        #region Function: CPU
        [DllImport("PlatformAPI.dll", EntryPoint = "#23", CallingConvention = CallingConvention.StdCall)]
        public static extern EAPI_STATUS GetCpuTemperture(ref int lpnCpuTemperture);
        #endregion

        #region Function:FPU FPGA

        [DllImport("PlatformAPI.dll", EntryPoint = "#24", CallingConvention = CallingConvention.StdCall)]
        public static extern EAPI_STATUS FPGADownload(string Buffer, int nBufferLength);
        #endregion

        #region Function FRAM

        [DllImport("PlatformAPI.dll", EntryPoint = "#25", CallingConvention = CallingConvention.StdCall)]
        public static extern EAPI_STATUS FramReadByte(int nAddr, ref byte nVal);

        [DllImport("PlatformAPI.dll", EntryPoint = "#26", CallingConvention = CallingConvention.StdCall)]
        public static extern EAPI_STATUS FramWriteByte(int nAddr, byte nVal);

        /// <summary>
        /// The array variants pass Buffer by reference, so the native side receives the address of
        /// the element given, together with nSize.
        /// </summary>
        [DllImport("PlatformAPI.dll", EntryPoint = "#27", CallingConvention = CallingConvention.StdCall)]
        public static extern EAPI_STATUS FramReadByteArray(int nAddr, int nSize, ref byte Buffer);

        [DllImport("PlatformAPI.dll", EntryPoint = "#28", CallingConvention = CallingConvention.StdCall)]
        public static extern EAPI_STATUS FramWriteByteArray(int nAddr, int nSize, ref byte Buffer);

        [DllImport("PlatformAPI.dll", EntryPoint = "#29", CallingConvention = CallingConvention.StdCall)]
        public static extern EAPI_STATUS FramReadLong(int nAddr, ref int nVal);

        [DllImport("PlatformAPI.dll", EntryPoint = "#30", CallingConvention = CallingConvention.StdCall)]
        public static extern EAPI_STATUS FramWriteLong(int nAddr, int nVal);

        [DllImport("PlatformAPI.dll", EntryPoint = "#31", CallingConvention = CallingConvention.StdCall)]
        public static extern EAPI_STATUS FramReadLongArray(int nAddr, int nSize, ref int Buffer);

        [DllImport("PlatformAPI.dll", EntryPoint = "#32", CallingConvention = CallingConvention.StdCall)]
        public static extern EAPI_STATUS FramWriteLongArray(int nAddr, int nSize, ref int Buffer);

        [DllImport("PlatformAPI.dll", EntryPoint = "#33", CallingConvention = CallingConvention.StdCall)]
        public static extern EAPI_STATUS FramLock();

        [DllImport("PlatformAPI.dll", EntryPoint = "#34", CallingConvention = CallingConvention.StdCall)]
        public static extern EAPI_STATUS FramUnlock();

        [DllImport("PlatformAPI.dll", EntryPoint = "#35", CallingConvention = CallingConvention.StdCall)]
        public static extern EAPI_STATUS FramSize(ref int nSize);

        [DllImport("PlatformAPI.dll", EntryPoint = "#36", CallingConvention = CallingConvention.StdCall)]
        public static extern EAPI_STATUS FramLockStatus(ref bool bLockStatus);
        #endregion

        #region Function LED

        [DllImport("PlatformAPI.dll", EntryPoint = "#37", CallingConvention = CallingConvention.StdCall)]
        public static extern EAPI_STATUS LEDSetStatus(int nNo, int nMode);

        #endregion

        #region Function IOBitArray

        /// <summary>
        /// Packs 36 output bytes into two 32-bit words, exchanges them with the board in one native
        /// call, and unpacks the 36 returned input bits back into bytes; Obit and Ibit must each
        /// hold at least 36 elements, or the loops throw IndexOutOfRangeException.
        /// </summary>
        public static bool IOBitArray(ref byte[] Ibit, byte[] Obit)
        {
            const int IOScan_NUM = 36;


            // Added Obit
            PAP_IOBitArrayParams_In In_Buffer = new PAP_IOBitArrayParams_In();
            PAP_IOBitArrayParams_Out OutBuffer = new PAP_IOBitArrayParams_Out();
            const int NUM_BIT_IN_UNIT = 32;

            uint nTemp = 0;

            // Any nonzero byte counts as a set bit, and Obit[i] becomes bit i of the first word
            // for i from 0 to 31, e.g. Obit[0]=1 and Obit[5]=0xFF give 0x21.
            for (int i = 0; i < NUM_BIT_IN_UNIT; i++)
            {
                if (Obit[i] > 0)
                {
                    nTemp |= ((uint)0x01 << i);
                }
            }
            In_Buffer.nObitArray1 = nTemp;

            nTemp = 0;
            // Indexes 32 to 35 fill bits 0 to 3 of the second word, e.g. Obit[33]=1 gives 0x2; the
            // upper 28 bits stay 0.
            for (int i = NUM_BIT_IN_UNIT ; i < IOScan_NUM; i++)
            {
                if (Obit[i] > 0)
                {
                    nTemp |= ((uint)0x01 << (i - NUM_BIT_IN_UNIT));
                }
            }
            In_Buffer.nObitArray2 = nTemp;

            EAPI_STATUS eState = Platform_API(PAP_CODE.IOBitArray, ref In_Buffer, Marshal.SizeOf(In_Buffer)
                , ref OutBuffer, Marshal.SizeOf(OutBuffer));

            // Both failure checks return before Ibit is written, so the caller's array keeps its
            // previous contents.
            if (eState != EAPI_STATUS.S_OK)
            {
                return false;
            }
            // hr is the native result carried in the output structure; FAILED treats any value
            // other than 0 as failure.
            if (FAILED((int)OutBuffer.hr))
            {
                return false;
            }

            // Each input bit becomes 0xFF when set and 0 when clear; the mask is a uint, so bit 31
            // still tests as greater than zero.
            for (int i = 0; i < NUM_BIT_IN_UNIT; i++)
            {
                var Temp = OutBuffer.nIbitArray1 & ((uint)0x01 << i);

                Ibit[i] = (byte)(Temp > 0 ? 0xFF : 0);
            }
            for (int i = NUM_BIT_IN_UNIT; i < IOScan_NUM; i++)
            {
                var Temp = OutBuffer.nIbitArray2 & ((uint)0x01 << (i - NUM_BIT_IN_UNIT));

                Ibit[i] = (byte)(Temp > 0 ? 0xFF : 0);
            }

            return true;
        }
        #endregion

        #region Function Register

        [DllImport("PlatformAPI.dll", EntryPoint = "#51", CallingConvention = CallingConvention.StdCall)]
        public static extern EAPI_STATUS RawMemRead(uint nAddr, ref uint nVal);

        [DllImport("PlatformAPI.dll", EntryPoint = "#52", CallingConvention = CallingConvention.StdCall)]
        public static extern EAPI_STATUS RawMemWrite(uint nAddr, uint nVal);
        #endregion

        #region Function Reboot

        [DllImport("PlatformAPI.dll", EntryPoint = "#53", CallingConvention = CallingConvention.StdCall)]
        public static extern EAPI_STATUS Reboot();
        #endregion

        /// <summary>
        /// Ties the native library's lifetime to one object: the constructor calls PlatformAPIInit
        /// and records whether it succeeded, and the finalizer calls PlatformAPIUninit only if that
        /// init succeeded, once the object is finalized.
        /// </summary>
        class PlatformAPIPowerLine
        {
            internal bool m_bPlatformAPIInit;

            public PlatformAPIPowerLine()
            {
                if (EAPI_STATUS.S_OK == PlatformAPIInit())
                    m_bPlatformAPIInit = true;
            }

            ~PlatformAPIPowerLine()
            {
                if (m_bPlatformAPIInit)
                {
                    PlatformAPIUninit();
                    m_bPlatformAPIInit = false;
                }
            }
        }

        static PlatformAPIPowerLine m_PlatformAPIPowerLine;

        /// <summary>
        /// A static constructor makes this run before the first access to any member of
        /// PlatformAPI, including the imported functions, so every native call comes after the
        /// PlatformAPIInit attempt.
        /// </summary>
        static PlatformAPI()
        {
            m_PlatformAPIPowerLine = new PlatformAPIPowerLine();
        }

        /// <summary>
        /// Reports whether the native init succeeded; false both when init failed and when the
        /// field is still null.
        /// </summary>
        public static bool Init()
        {
            if (m_PlatformAPIPowerLine == null)
                return false;
            else
                return m_PlatformAPIPowerLine.m_bPlatformAPIInit;
        }

        /// <summary>
        /// Compared against the hr field of output structures; MemoryErr and ParamErr appear only
        /// as case labels in FAILED, where they give the same result as default.
        /// </summary>
        private const int SOK = 0;
        private const int MemoryErr = 1;
        private const int ParamErr = 87;

        private const int ERR_READ_BOOTCFG = 0x10000101;
        private const int ERR_WRITE_BOOTCFG = 0x10000102;
        private const int ERR_BOOTCFG_SIGN_VER = 0x10000103;

        /// <summary>
        /// Returns false only for 0; every other value, listed or not, counts as a failure.
        /// </summary>
        private static bool FAILED(int hr)
        {
            switch (hr)
            {
                case SOK:
                    return false;
                case MemoryErr:
                case ParamErr:
                default:
                    return true;
            }
        }
        
        /// <summary>
        /// Sends the GetLcdResolution code with no input; a failed call gives NotSupport, and
        /// nWidth and nHeight are written only on Success, so on any other result the caller's
        /// values are left unchanged.
        /// </summary>
        public static PAPI_LcdResResult GetLcdResolution(ref uint nWidth, ref uint nHeight)
        {
            int nTempInput = 0;
            TWMQ_GetLcdResolutionParams_Out OutBuffer = new TWMQ_GetLcdResolutionParams_Out();
            EAPI_STATUS eState = Platform_API(PAP_CODE.GetLcdResolution, ref nTempInput, 0
                , ref OutBuffer, Marshal.SizeOf(OutBuffer));
            if (eState != EAPI_STATUS.S_OK)
            {
                return PAPI_LcdResResult.NotSupport;
            }

            // ERR_READ_BOOTCFG and ERR_WRITE_BOOTCFG become ReadWriteFail, while
            // ERR_BOOTCFG_SIGN_VER and any unknown hr become NotSupport.
            switch ((int)OutBuffer.hr)
            {
                case SOK:
                    nWidth = OutBuffer.nWidth;
                    nHeight = OutBuffer.nHeight;
                    return PAPI_LcdResResult.Success;

                case ERR_READ_BOOTCFG:
                case ERR_WRITE_BOOTCFG:
                    return PAPI_LcdResResult.ReadWriteFail;

                case ERR_BOOTCFG_SIGN_VER:
                default:
                    return PAPI_LcdResResult.NotSupport;
            }
        }

        /// <summary>
        /// Sends the requested size; Platform.SetLcdResolution passes only 1024x768, 800x600 or
        /// 800x480, and the results map the same way as in GetLcdResolution.
        /// </summary>
        public static PAPI_LcdResResult SetLcdResolution(uint nWidth, uint nHeight)
        {
            TWMQ_SetLcdResolutionParams_In InBuffer = new TWMQ_SetLcdResolutionParams_In();
            TWMQ_SetLcdResolutionParams_Out OutBuffer = new TWMQ_SetLcdResolutionParams_Out();
            InBuffer.nWidth = nWidth;
            InBuffer.nHeight = nHeight;

            EAPI_STATUS eState = Platform_API(PAP_CODE.SetLcdResolution, ref InBuffer, Marshal.SizeOf(InBuffer)
                , ref OutBuffer, Marshal.SizeOf(OutBuffer));

            if (eState != EAPI_STATUS.S_OK)
            {
                return PAPI_LcdResResult.NotSupport;
            }

            switch ((int)OutBuffer.hr)
            {
                case SOK:
                    return PAPI_LcdResResult.Success;
                case ERR_READ_BOOTCFG:
                case ERR_WRITE_BOOTCFG:
                    return PAPI_LcdResResult.ReadWriteFail;

                case ERR_BOOTCFG_SIGN_VER:
                default:
                    return PAPI_LcdResResult.NotSupport;
            }
        }
    }
}
