using System;
using System.Collections.Generic;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.OBControl
{
	class MappingList : List<MappingRtoL>
	{
		//use the component name to search the mapping list
		// if there is a match return the position in the list
		// otherwise return -1
		public int SearchName(string str)
		{
			int index;
			try
			{
				 for (index=0; index<this.Count; index++)
					 if (this[index].ComponentName == str) return index;
				 return -1;
			}
			catch (Exception ee) { return -2; }
		}
	}
}
