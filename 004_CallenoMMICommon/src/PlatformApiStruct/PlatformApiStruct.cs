/*
 * Plain parameter structs for platform calls that read and write raw memory by address, query
 * versions, set LEDs and an extension board ID, reboot, and get or set the LCD resolution.
 * Input-only structs carry just the request fields. Output and combined structs carry an
 * EAPI_STATUS field named hr for the call's result. Pointer fields mark where a value is written
 * back, so the memory they point to must stay valid until it is read.
 */
using System;

namespace Calleno.MMICommon.PlatformApiStruct
{
    public struct PAP_IOBitArrayParams_Out
    {
        public EAPI_STATUS hr;
        public UInt32 nIbitArray1;
        public UInt32 nIbitArray2;
    }

    public struct PAP_LEDSetStatusParams
    {
        public EAPI_STATUS hr;
        public int nID;
        public int nMode;
    }

    public struct PAP_PlatformApiVersionParams
    {
        public EAPI_STATUS hr;
        /// <summary>
        /// Declared unsafe, so any code that sets or reads this pointer must itself compile with
        /// unsafe code enabled.
        /// </summary>
        public unsafe UInt32* lpnApiVersion;
    }

    public struct PAP_PlatformVersionParams
    {
        public EAPI_STATUS hr;
        public unsafe UInt32* lpnVersion;
    }

    public struct PAP_RawMemReadByteParams_In
    {
        public UInt32 nAddr;
    }

    public struct PAP_RawMemReadByteParams_Out
    {
        public EAPI_STATUS hr;
        public unsafe Byte* lpnVal;
    }

    public struct PAP_RawMemReadLongParams
    {
        public EAPI_STATUS hr;
        public UInt32 nAddr;
        public unsafe UInt32* lpnVal;
    }

    public struct PAP_RawMemReadWordParams_In
    {
        public UInt32 nAddr;
    }

    public struct PAP_RawMemReadWordParams_Out
    {
        public EAPI_STATUS hr;
        public unsafe UInt16* lpnVal;
    }

    public struct PAP_RawMemWriteByteParams_In
    {
        public UInt32 nAddr;
        public Byte nVal;
    }

    public struct PAP_RawMemWriteByteParams_Out
    {
        public EAPI_STATUS hr;
    }

    public struct PAP_RawMemWriteLongParams
    {
        public EAPI_STATUS hr;
        public UInt32 nAddr;
        public UInt32 nVal;
    }

    public struct PAP_RawMemWriteWordParams_In
    {
        public UInt32 nAddr;
        public UInt16 nVal;
    }

    public struct PAP_RawMemWriteWordParams_Out
    {
        public EAPI_STATUS hr;
    }

    public struct PAP_RebootParams
    {
        public EAPI_STATUS hr;
    }

    public struct PAP_SetExtentionBoardIDParams
    {
        public EAPI_STATUS hr;
        /// <summary>
        /// lpBuffer and nIDLength together describe the ID bytes. The struct holds no managed
        /// array, so the buffer's lifetime is the caller's to keep.
        /// </summary>
        public IntPtr lpBuffer;
        public UInt32 nIDLength;
        public unsafe UInt32* lpnLengthWrite;
    }

    public struct TWMQ_GetLcdResolutionParams_Out
    {
        public EAPI_STATUS hr;
        public UInt32 nWidth;
        public UInt32 nHeight;
    }

    public struct TWMQ_SetLcdResolutionParams_In
    {
        public UInt32 nWidth;
        public UInt32 nHeight;
    }

    public struct TWMQ_SetLcdResolutionParams_Out
    {
        public EAPI_STATUS hr;
    }
}
