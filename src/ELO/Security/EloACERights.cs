/*
 * Access rights are bit flags, so they combine: Read with Write gives 3.
 */
using System;

namespace Belveza.DMS.EloNativeClient.ELO.Security
{
	[Flags]
	public enum EloACERights
	{
		None = 0,
		Read = 1,
		Write = 2,
		Delete = 4,
		EditDoc = 8,
		List = 16,
		Grant = 32
	}
}
