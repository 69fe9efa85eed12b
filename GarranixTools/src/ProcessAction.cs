/*
 * Flags Install and Copy combine with OR; None is zero.
 */
using System;

namespace Garranix.Tools
{
	[Flags]
	public enum ProcessAction : int
	{
		None = 0,
		Install = 1,
		Copy = 2
	}
}
