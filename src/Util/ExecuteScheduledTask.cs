using System;

namespace Util
{
	/// <summary>
	/// Another connection to context that is eventually released, indicating that
	/// this task is executing, and to 'what' (i.e. which one of the many scheduled tasks
    /// by it's index).
	/// </summary>
	public class ExecuteScheduledTask
	{
        /// <summary>
        /// The index of the task associated with its position in the task list.
        /// </summary>
        private int mTaskIndex ;
        /// <summary>
        /// The time of the signal from the scheduler (i.e. it's tick)
        /// </summary>
        private DateTime mSignalTime ;
        /// <summary>
        /// The task to execute.
        /// </summary>
        private ScheduledTask mTaskToExecute ;

		/// <summary>
        /// Returns the index of the task in the tasks list.
        /// </summary>
        public int TaskIndex
		{
			get { return mTaskIndex ; }
		}
        /// <summary>
        /// Returns the time the signal was sent (i.e. presumably the 
        /// time that caused the signal to be sent)
        /// </summary>
        public DateTime SignalTime
        {
            get { return mSignalTime ; }
        }

        /// <summary>
        /// Returns the task to execute
        /// </summary>
		public ScheduledTask TaskToExecute
		{
			get { return mTaskToExecute ; }
		}
	
		/// <summary>
		/// The index is the task's position in the task list when the signal was raised; it only
		/// stays valid while that list is not reordered.
		/// </summary>
		public ExecuteScheduledTask(int index, DateTime signalTime, ScheduledTask taskToExecute)
		{
			mTaskIndex = index;
            mSignalTime = signalTime;
			mTaskToExecute = taskToExecute ;
		}
	}
}
