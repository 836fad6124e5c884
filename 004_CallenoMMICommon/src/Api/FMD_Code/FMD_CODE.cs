/*
 * Builds the control codes the FMD wrapper passes to FMD_IOCTL, each from a function number
 * through CODE.
 */
namespace Calleno.MMICommon.Api.FMD_Code
{
	static class FMD_CODE
	{
		/// <summary>
		/// Addition binds before the shift and the shift before the OR, so the result is ((2016 +
		/// Function) &lt;&lt; 2) | 0x00070000; for GetReadCounter, 26 gives 2042 &lt;&lt; 2 =
		/// 0x1FE8, then 0x71FE8.
		/// </summary>
		static int CODE(int Function) { return 2016 + Function << 2 | 0x00070000; }

		public static readonly int ReadSector = CODE(16);
		public static readonly int WriteSector = CODE(17);
		public static readonly int EraseBlock = CODE(18);
		public static readonly int SetEccType = CODE(19);
		public static readonly int GetEccType = CODE(20);
		public static readonly int GetReadCounter = CODE(26);
		public static readonly int ClrReadCounter = CODE(27);
		public static readonly int GetWriteCounter = CODE(28);
		public static readonly int ClrWriteCounter = CODE(29);
	}
}
