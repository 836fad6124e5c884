/*
 * Output structs that the FMD counter methods fill through FMD_IOCTL: each starts with an hr
 * status, and the two getter structs place the counter value after it.
 */
using Calleno.MMICommon.Api.FMD_Enum;

namespace Calleno.MMICommon.Api.FMD_Struct
{
	/***** ClrReadCounterParams *****/

	public struct FMD_ClrReadCounterParams_Out
	{
		public FMD_STATUS hr;
	}

	/***** ClrWriteCounterParams *****/

	public struct FMD_ClrWriteCounterParams_Out
	{
		public FMD_STATUS hr;
	}

	/***** GetReadCounterParams *****/

	public struct FMD_GetReadCounterParams_Out
	{
		public FMD_STATUS hr;
		public uint nReadCounter;
	}

	/***** GetWriteCounterParams *****/

	public struct FMD_GetWriteCounterParams_Out
	{
		public FMD_STATUS hr;
		public uint nWriteCounter;
	}
}
