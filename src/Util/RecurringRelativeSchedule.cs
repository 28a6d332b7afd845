using System;
using System.Xml.Serialization;

namespace Util
{
	/// <summary>
	/// A schedule that recurs relative to the time it was last rescheduled from.
	/// </summary>
	public class RecurringRelativeSchedule:Schedule
	{
		protected DateTime mNextOccurence ;

		public enum RecurrenceType
		{
			/// <summary>
			/// Occur only once, ignore Span.
			/// </summary>
			OccurOnce,

			/// <summary>
			/// Occur every Span amount of time as defined on the Start time.
			/// </summary>
			RecurRelativeToStart
		}

		public static readonly RecurringRelativeSchedule EverySecond =
			new RecurringRelativeSchedule(
			TimeSpan.FromSeconds(1), RecurrenceType.RecurRelativeToStart);
		public static readonly RecurringRelativeSchedule EveryMinute =
			new RecurringRelativeSchedule(
			TimeSpan.FromMinutes(1), RecurrenceType.RecurRelativeToStart);
		public static readonly RecurringRelativeSchedule Hourly =
			new RecurringRelativeSchedule(
			TimeSpan.FromHours(1), RecurrenceType.RecurRelativeToStart);
		public static readonly RecurringRelativeSchedule Daily =
			new RecurringRelativeSchedule(
			TimeSpan.FromDays(1), RecurrenceType.RecurRelativeToStart);
		public static readonly RecurringRelativeSchedule Weekly =
			new RecurringRelativeSchedule(
			TimeSpan.FromDays(7), RecurrenceType.RecurRelativeToStart);

		/// <summary>
		/// The next scheduled occurrence of this schedule.
		/// </summary>
		public DateTime NextOccurence
		{
			get
			{
				return mNextOccurence ;
			}
		}
		
		/// <summary>
		/// How to recurr
		/// </summary>
		public RecurrenceType Recurrence;

		/// <summary>
		/// The start time this schedule started
		/// </summary>
		public DateTime Start;

		/// <summary>
		/// For instance, to occur on the hour, everyday, one
		/// would create a Schedule of "OccurRelativeToStart" using
		/// a day of value as below (as an example, on January 1 1980,
		/// at 02:35, to occur everyday at the following hours:
		///
		///  dueToAtHour = 02:35 timeSpan = 1 hour RecurrenceType
		///  = OccurRelativeToStart 
		///
		/// this would occurr every hour from 03:35 to 00:35 (except
		/// when schedule time "compeltes")
		///
		/// if you wanted to occurr "within" X hour, you would use a date
		/// time of the top of the hour (i.e. 02:00), except that it would
		/// occurr every hour from 03:00...23:00.
		/// </summary>
		public TimeSpan Span;

		/// <summary>
		/// Ctor
		/// </summary>
		public RecurringRelativeSchedule()
		{
		}

        /// <summary>
        /// Returns true if the scheduled time is greater than the Next SCheduled time as
        /// told to it by Reschedule (which of course can be called by ExecuteTask).
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public override bool Contains(DateTime dateTime)
        {
            // Strictly later than the next occurrence; a time equal to it is not contained.
            return dateTime > mNextOccurence;
        }
		
		/// <summary>
		/// Given the current schedule, scheudling something for any time, 
		/// returns when the next occurence would be, and causes the schedule
		/// to reschedule itself AS IF 'time' was the current point in the schedule. 
		/// </summary>
		/// <param name="fromTime">this time is considered the starting point for this schedule.</param>
		/// <returns></returns>
		public bool RescheduleFrom(DateTime fromTime)
		{
			switch(Recurrence)
			{
				case RecurrenceType.OccurOnce:
				{
					// since this task can't occurr again, the schedule
					// never occurs again
					mNextOccurence = DateTime.MaxValue;
					return false ;
				}
				case RecurrenceType.RecurRelativeToStart:
				{
					// Next occurrence is counted from the given time, not from Start, so drift
					// accumulates; e.g. a 1 hour span finished at 10:07 next fires after 11:07.
					mNextOccurence = fromTime + Span ;
					break ;
				}
			}
			return true ;
		}

		/// <summary>
		/// Copy ctor
		/// </summary>
		/// <param name="from">Creates a new RecurringSchedule from the passed one</param>
		public RecurringRelativeSchedule(RecurringRelativeSchedule from)
		{
			mNextOccurence = from.mNextOccurence ;
			Recurrence = from.Recurrence ;
			Span = from.Span ;
			Start = from.Start ;
		}

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="span">How often to have the schedule recurr</param>
		/// <param name="recurrence">how it should recurr</param>
		public RecurringRelativeSchedule( TimeSpan span, RecurrenceType recurrence)
		{
			Span = span ;
			Start = DateTime.Now ;
			Recurrence = recurrence ;
			// The first occurrence is one span after construction; the shared static instances
			// therefore take their start time from when the type is first initialised.
			mNextOccurence = Start + span;
		}

		/// <summary>
		/// Returns a string description of the schedule
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return Recurrence.ToString() + 
				" every " + Span.TotalSeconds + "s, Next=" + NextOccurence.ToString() ;
		}

	}
}
