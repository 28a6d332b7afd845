using System ;
#if !NETCFv1
using log4net;
#endif

namespace Util
{
	/// <summary>
	/// Argument sent to the EventHandlers of the ITaskSchedule interface.
	/// </summary>
	public class TaskEventArgs:EventArgs
	{
		/// <summary>
		/// The task
		/// </summary>
		public Task Task ;

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="task">The task being processed.</param>
		public TaskEventArgs(Task task)
		{
			Task = task ;
		}
	}

	/// <summary>
	/// A ShceduledTask contains the Schedule, and the Task to execute on that schedule.
	/// The semantics of a ScheduledTask state that the TaskScheduler will call the ExecuteTask
	/// method of the Schedule, passing the ScheduledTask to invoke at that time, as per
	/// the schedule `time`.
	/// </summary>
	public class ScheduledTask
	{
		/// <summary>
		/// A cache of the RecurringRelativeSchedule that was given to the ctor.
		/// </summary>
		public RecurringRelativeSchedule RecurringRelativeSchedule ;

		/// <summary>
		/// A cache of the time this task was last COMPLETED
		/// </summary>
		private DateTime mLastCompleted = DateTime.MinValue;

		/// <summary>
		/// A cache of the time this task was last STARTED
		/// </summary>
		private DateTime mLastStarted = DateTime.MinValue ;

		/// <summary>
		/// The task to process.
		/// </summary>
		public Task Task ;

		/// <summary>
		/// The initial ctor to use for vreating a scheduled task.
		/// </summary>
		/// <param name="scheduleTime">The time to schedule the task.</param>
		/// <param name="task">The task to schedule.</param>
		public ScheduledTask(RecurringRelativeSchedule scheduleTime, Task task) 
		{
			Task = task ;
			RecurringRelativeSchedule = new RecurringRelativeSchedule(scheduleTime) ;
		}

		#region Properties

		/// <summary>
		/// Returns when this task was last started
		/// </summary>
		public DateTime LastStarted
		{
			get { return mLastStarted ; }
		}

		/// <summary>
		/// Returns when this task last completed
		/// </summary>
		public DateTime LastCompleted
		{
			get { return mLastCompleted ; }
		}

		/// <summary>
		/// Gets a bool on whether or not a task has completed.
		/// </summary>
		public bool HasCompleted
		{
			get
			{
				return LastCompleted >= LastStarted ;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Notifies the ScheduledTask that it is currently being
		/// processed - it just keeps track of when notifications have occurred.
		/// </summary>
		public void NotifyStarting()
		{
			mLastStarted = DateTime.Now ;
		}

		/// <summary>
		/// Notifies the ScheduledTask that it has been processed, that it should
		/// now update it notion of a schedule.
		/// </summary>
		public void NotifyComplete()
		{
			mLastCompleted = DateTime.Now ;
			RecurringRelativeSchedule.RescheduleFrom(DateTime.Now) ;	
		}

		/// <summary>
		/// Gets the string representation of the task
		/// </summary>
		/// <returns>the string representation</returns>
		public override string ToString()
		{
			return Task.ToString() + " will " + RecurringRelativeSchedule.ToString();
		}
		#endregion
	}
}
