/*
 * Parameter blocks for platform calls covering backlight, device base address, FPGA download, FRAM
 * access, bootloader version, board and hardware IDs, CPU information and IO bits. Every block
 * except the IO bit input begins with an EAPI_STATUS hr result. Values are exchanged through
 * pointer fields or an IntPtr buffer paired with a length, and the FRAM array blocks add a start
 * address and a size.
 */
using System;

namespace Calleno.MMICommon.PlatformApiStruct
{
	//Back light, LCM VAO infomation

	public struct PAP_BackLightOffParams
	{
		public EAPI_STATUS hr;
	}

	public struct PAP_BackLightOnParams
	{
		public EAPI_STATUS hr;
	}

	//Device Base address

	public unsafe struct PAP_DeviceBaseAddrParams
	{
		public EAPI_STATUS hr;
		public uint nDeviceID;
		public uint* lpDeviceBaseAddr;
	}

	//Bios dll

	public struct PAP_FPGADownloadParams
	{
		public EAPI_STATUS hr;
		/// <summary>
		/// Declared as IntPtr rather than a typed pointer, so memory from Marshal allocation or a
		/// pinned array can be passed without unsafe code.
		/// </summary>
		public IntPtr lpBuffer;
		public uint nBufferLength;
	}

	//FRAM access

	public struct PAP_FramLockParams
	{
		public EAPI_STATUS hr;
	}

	public unsafe struct PAP_FramLockStatusParams
	{
		public EAPI_STATUS hr;
		public uint* lpbLockStatus;
	}

	public unsafe struct PAP_FramReadByteArrayParams
	{
		public EAPI_STATUS hr;
		public uint nAddr;
		public uint nSize;
		public byte* lpBuffer;
	}

	public unsafe struct PAP_FramReadByteParams
	{
		public EAPI_STATUS hr;
		public uint nAddr;
		public byte* lpnVal;
	}

	public unsafe struct PAP_FramReadLongArrayParams
	{
		public EAPI_STATUS hr;
		public uint nAddr;
		public uint nSize;
		public uint* lpBuffer;
	}

	public unsafe struct PAP_FramReadLongParams
	{
		public EAPI_STATUS hr;
		public uint nAddr;
		public uint* lpnVal;
	}

	public unsafe struct PAP_FramSizeParams
	{
		public EAPI_STATUS hr;
		public uint* lpnSize;
	}

	public struct PAP_FramUnlockParams
	{
		public EAPI_STATUS hr;
	}

	public unsafe struct PAP_FramWriteByteArrayParams
	{
		public EAPI_STATUS hr;
		public uint nAddr;
		public uint nSize;
		public byte* lpBuffer;
	}

	public struct PAP_FramWriteByteParams
	{
		public EAPI_STATUS hr;
		public uint nAddr;
		public byte nVal;
	}

	public unsafe struct PAP_FramWriteLongArrayParams
	{
		public EAPI_STATUS hr;
		public uint nAddr;
		public uint nSize;
		public uint* lpBuffer;
	}

	public struct PAP_FramWriteLongParams
	{
		public EAPI_STATUS hr;
		public uint nAddr;
		public uint nVal;
	}

	public unsafe struct PAP_GetBLVerParams
	{
		public EAPI_STATUS hr;
		public uint* lpnBLVersion;
	}

	//Board ID
	public unsafe struct PAP_GetBaseBoardIDParams
	{
		public EAPI_STATUS hr;
		/// <summary>
		/// The caller supplies a buffer and its capacity in nBufferLength, and lpnLengthRead points
		/// to where the length actually read is stored.
		/// </summary>
		public IntPtr lpBuffer;
		public uint nBufferLength;
		public uint* lpnLengthRead;
	}

	//CPU infomation

	public unsafe struct PAP_GetCpuClockParams
	{
		public EAPI_STATUS hr;
		public uint* lpnCpuClock;
	}

	public unsafe struct PAP_GetCpuTempertureParams
	{
		public EAPI_STATUS hr;
		public uint* lpnCpuTemperture;
	}

	public unsafe struct PAP_GetExtentionBoardIDParams
	{
		public EAPI_STATUS hr;
		public IntPtr lpBuffer;
		public uint nBufferLength;
		public uint* lpnLengthRead;
	}

	public unsafe struct PAP_GetHW_IDParams
	{
		public EAPI_STATUS hr;
		public uint* lpnHW_ID;
	}

	//IO bit

	public struct PAP_IOBitArrayParams_In
	{
		/// <summary>
		/// Unlike the other blocks this one has no hr field; it carries only the two 32-bit bit
		/// arrays.
		/// </summary>
		public uint nObitArray1;
		public uint nObitArray2;
	}
}
