/*
 * Storm state read by the dialog; only this assembly sets it.
 */
namespace hudclock.src.model
{
	class StormData
	{
		public bool StormEnabled { get; internal set; }
		public bool NowActive { get; internal set; }
		public double DaysLeft { get; internal set; }
	}
}
