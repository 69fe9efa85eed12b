/*
 * Flags Show and DontShow; None, zero, means neither is set.
 */
using System;

namespace Garranix.Tools
{
	[Flags]
	public enum PasswordFlags : int
	{
		None = 0,
		Show = 1,
		DontShow = 2
	}
}
