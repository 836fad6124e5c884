using System;
using System.Windows.Forms;

using Calleno.OpenCNC;

namespace Calleno.MMICommon.OBControl
{
	/// <summary>
	/// Pairs a component name with an R register number and an L/registry index taken from text
	/// such as "R01400".
	/// </summary>
	class MappingRtoL
	{
		private string _ComponentName;
	    private int _RIndex;
		private int _LIndex;
		// property
		public string ComponentName 
		{
			get { return _ComponentName; }
		}
		public int RRegister 
		{
			get { return _RIndex; }
		}
		public int LRegisry 
		{
			get { return _LIndex; }
		}
		//function
		public MappingRtoL(string name,string R,string L)
		{
			// Parse failures are swallowed, so the indexes can stay at 0.
			try
			{
				// component name value
				_ComponentName = name;
				// remove "R" from R index ex: R01400
				_RIndex = Utility.FastIntParse(R.Replace("R",""));
				// remove "L" from L index ex: L01400
				_LIndex = Utility.FastIntParse(L.Replace("L",""));
			}
			catch (Exception ee){ } 
		}

	}
}
