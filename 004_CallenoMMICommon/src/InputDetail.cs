/*
 * Holds one input field's settings in plain public fields, two integers and five strings, which
 * the constructor sets to zero or empty.
 */
#region using
using Calleno.MMICommon;
#endregion

namespace Calleno.MMICommon
{
	public class InputDetail
	{
		public int iBits;					
		public int iStartBits;
		public string strCaption;
		public string strFormat;
		public string strValue;
		public string strRange;
		public string strPermission;

		public InputDetail()
		{
			iBits = 0;
			iStartBits = 0;
			strCaption = "";
			strFormat = "";
			strValue = "";
			strRange = "";
			strPermission = "";
		}
	}
}
