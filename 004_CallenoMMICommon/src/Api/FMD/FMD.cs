/*
 * Exposes clear and read operations for a disk's read and write counters through a device-control
 * call. Every public operation first checks the ready flag and returns S_FAIL when it is clear. It
 * then prefills an output struct's hr with S_NOSUPPORT and passes the struct's address and
 * marshalled size to FMD_IOCTL with the matching FMD_CODE value. A false return from that call is
 * mapped to S_NOSUPPORT; otherwise the method returns whatever status the call left in hr. The
 * getters also copy the counter field into the caller's ref argument, and the finalizer calls
 * Uninit only while the ready flag is set.
 */
using System.Runtime.CompilerServices;
using Calleno.MMICommon.Api.FMD;
using Calleno.MMICommon.Api.FMD_Code;
using Calleno.MMICommon.Api.FMD_Enum;
using Calleno.MMICommon.Api.FMD_Struct;
using System.Runtime.InteropServices;

namespace Calleno.MMICommon.Api.FMD
{
    public class FMD
    {
        const int SOK = 0;
        const uint E_FAIL = 0x80004005;
        const uint GENERIC_READ = 0x80000000;
        const uint GENERIC_WRITE = 0x40000000;
        const uint OPEN_EXISTING = 3;
        const uint ERROR_SUCCESS = 0;

        /// <summary>
        /// Gates every public operation; the finalizer also reads it to decide whether Uninit runs,
        /// then clears it.
        /// </summary>
        private bool m_bFmdReady;
        private FMD_DISK m_DiskName;

        /// <summary>
        /// Only records the disk and starts not ready; no device work happens here.
        /// </summary>
        public FMD(FMD_DISK DiskName)
        {
            m_bFmdReady = false;
            m_DiskName = DiskName;
        }

        ~FMD()
        {
            if (m_bFmdReady)
            {
                Uninit();
                m_bFmdReady = false;
            }
        }

        public bool Init()
        {
            return m_bFmdReady;
        }

        /// <summary>
        /// No input buffer is passed (null, size 0); only the output struct carries the result.
        /// </summary>
        public unsafe FMD_STATUS ClearReadCounter()
        {
            if (m_bFmdReady == false) return FMD_STATUS.S_FAIL;

            FMD_ClrReadCounterParams_Out aFMD_ClrReadCounterParams_Out = new FMD_ClrReadCounterParams_Out();
            //-------------------------
            aFMD_ClrReadCounterParams_Out.hr = FMD_STATUS.S_NOSUPPORT;

            // hr is prefilled with S_NOSUPPORT because the struct's default is 0, which is S_OK; a
            // call that returns true without writing hr therefore reports unsupported, not
            // success.
            bool bRet = FMD_IOCTL(FMD_CODE.ClrReadCounter, null, 0, (int*)(&aFMD_ClrReadCounterParams_Out), Marshal.SizeOf(aFMD_ClrReadCounterParams_Out));
            // A failed control call is reported as S_NOSUPPORT; S_FAIL is returned only when the
            // wrapper is not ready.
            if (bRet == false) return FMD_STATUS.S_NOSUPPORT;
            //-------------------------
            return aFMD_ClrReadCounterParams_Out.hr;
        }

        public unsafe FMD_STATUS ClearWriteCounter()
        {
            if (m_bFmdReady == false) return FMD_STATUS.S_FAIL;

            FMD_ClrWriteCounterParams_Out aFMD_ClrWriteCounterParams_Out = new FMD_ClrWriteCounterParams_Out();
            //-------------------------
            aFMD_ClrWriteCounterParams_Out.hr = FMD_STATUS.S_NOSUPPORT;

            bool bRet = FMD_IOCTL(FMD_CODE.ClrWriteCounter, null, 0, (int*)(&aFMD_ClrWriteCounterParams_Out), Marshal.SizeOf(aFMD_ClrWriteCounterParams_Out));
            if (bRet == false) return FMD_STATUS.S_NOSUPPORT;
            //-------------------------
            return aFMD_ClrWriteCounterParams_Out.hr;
        }

        public unsafe FMD_STATUS GetReadCounter(ref uint nVal)
        {
            if (m_bFmdReady == false) return FMD_STATUS.S_FAIL;

            FMD_GetReadCounterParams_Out aFMD_GetReadCounterParams_Out = new FMD_GetReadCounterParams_Out();
            //-------------------------
            aFMD_GetReadCounterParams_Out.hr = FMD_STATUS.S_NOSUPPORT;
            bool bRet = FMD_IOCTL(FMD_CODE.GetReadCounter, null, 0, (int*)(&aFMD_GetReadCounterParams_Out), Marshal.SizeOf(aFMD_GetReadCounterParams_Out));
            // nVal is assigned only after the control call returns true; on both early returns the
            // caller's value is left as it was.
            if (bRet == false) return FMD_STATUS.S_NOSUPPORT;
            //-------------------------
            nVal = aFMD_GetReadCounterParams_Out.nReadCounter;
            return aFMD_GetReadCounterParams_Out.hr;
        }

        /// <summary>
        /// Same flow as GetReadCounter, using the write-counter code and struct.
        /// </summary>
        public unsafe FMD_STATUS GetWriteCounter(ref uint nVal)
        {
            if (m_bFmdReady == false) return FMD_STATUS.S_FAIL;

            FMD_GetWriteCounterParams_Out aFMD_GetWriteCounterParams_Out = new FMD_GetWriteCounterParams_Out();
            //-------------------------
            aFMD_GetWriteCounterParams_Out.hr = FMD_STATUS.S_NOSUPPORT;

            bool bRet = FMD_IOCTL(FMD_CODE.GetWriteCounter, null, 0, (int*)(&aFMD_GetWriteCounterParams_Out), Marshal.SizeOf(aFMD_GetWriteCounterParams_Out));
            if (bRet == false) return FMD_STATUS.S_NOSUPPORT;
            //-------------------------
            nVal = aFMD_GetWriteCounterParams_Out.nWriteCounter;
            return aFMD_GetWriteCounterParams_Out.hr;
        }

        private unsafe bool FMD_IOCTL(int dwIoControlCode, int* pBuffer, int nBufferSize)
        {
            return false;
        }

        /// <summary>
        /// Takes a control code, an optional input buffer with its size, and an output buffer with
        /// its size; the counter methods pass a stack struct's address as the output buffer.
        /// </summary>
        private unsafe bool FMD_IOCTL(int dwIoControlCode, int* pBufferIn, int nBufferInSize, int* pBufferOut, int nBufferOutSize)
        {
            return false;
        }

        private void Uninit()
        {
        }
    }
}
