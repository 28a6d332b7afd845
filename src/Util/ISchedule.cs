using System;

namespace Util
{
	/// <summary>
	/// A schedule that can tell whether it contains a point in time.
	/// </summary>
	public interface ISchedule
	{
		/// <summary>
		/// Takes a full DateTime, so a schedule may depend on the date as well as the time of day.
		/// </summary>
		bool Contains (DateTime dateTime);
	}
}
