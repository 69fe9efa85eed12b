/*
 * Package states as single-bit flags, so several combine with OR.
 */
using System;

namespace Garranix.Tools
{
	[Flags]
	public enum PackageStatus : int
	{
		None = 0,
		Start = 1,
		Disabled = 2,
		Hide = 4,
		Skipped = 8,
		Busy = 16,
		Failed = 32,
		Success = 64,
		Reboot = 128,
		Warning = 256
	}
}
