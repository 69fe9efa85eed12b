/*
 * Seven plain, non-flag actions, numbered upward from None as zero.
 */
using System;

namespace Garranix.Tools
{
	public enum Action
	{
		None,
		Check,
		UnCheck,
		Disable,
		Enable,
		Hide,
		Show
	}
}
