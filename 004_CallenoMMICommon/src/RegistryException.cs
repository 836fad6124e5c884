/*
 * Declares an exception type whose only member is a parameterless constructor.
 */
using System;

namespace Calleno.MMICommon
{
	public class RegistryException:Exception
	{
		public RegistryException()
		{
		}
	}
}
