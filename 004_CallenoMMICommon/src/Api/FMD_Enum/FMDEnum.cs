/*
 * Defines the disk selector and the status codes the FMD wrapper returns.
 */
namespace Calleno.MMICommon.Api.FMD_Enum
{
	public enum FMD_DISK
	{
		DiskC = 0x0,
		DiskA
	}

	public enum FMD_STATUS
	{
		S_NOSUPPORT = -1,
		S_OK = 0,
		S_FALSE = 1,
		S_FAIL = unchecked((int)0x80004005)
	}
}
