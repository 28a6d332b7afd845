using System;
using System.Xml.Serialization;

namespace Util
{
	/// <summary>
	/// A schedule is responsible for saying when something should occur, however,
	/// scheduling systems largely fall into 2 classes:
	///
	/// absolute - when a schedule says 'occur once at X time'
	/// occur several times, every X minutes (not relative to a "last" occurence)
	///
	/// relative - says, occur X many times, every Y minutes, where the last time for
	/// X is computed relative to the start of a schedule
	///
	/// the initial implementation of schedule took the stance of absolute times,
	/// however various "task execution" systems, schedule time RELATIVE to 
	/// the previous occurence, if one existed.  So therefore 2 different types
	/// of schedules exist.
	/// </summary>
	[XmlInclude(typeof(WeeklySchedule)),XmlInclude(typeof(RecurringRelativeSchedule))]
	public abstract class Schedule : ISchedule
	{
		/// <summary>
		/// Checks if a schedule contains the given time.  Each schedule
		/// has its own semantic on how it determines if the time is TRUE, but
		/// in general the time must fall after the 'previous' occurence, and 
		/// before the next.
		/// </summary>
		/// <param name="dateTime">Checks if this DateTime falls within the schedule.</param>
		/// <returns></returns>
		public abstract bool Contains (DateTime dateTime);
	}
}
