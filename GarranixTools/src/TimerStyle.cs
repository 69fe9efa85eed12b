namespace Garranix.Tools
{
	/// <summary>
	/// Types of measuring time
	/// </summary>
	public enum TimerStyle
	{
		/// <summary>
		/// Continuous is 0, the default for an unassigned TimerStyle.
		/// </summary>
		Continuous,
		Countdown,
		Cooldown
	}
}
