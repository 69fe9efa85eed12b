/*
 * Short-backed registry root flags; HKLM | HKCU gives 1 + 2 = 3.
 */
using System;

namespace Garranix.Tools
{
	[Flags]
	public enum SearchRegRoot : short
	{
		None = 0,
		HKLM = 1,
		HKCU = 2
	}
}
