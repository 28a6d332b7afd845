using System;
using System.Reflection;
using System.Text;
using System.Collections;
using System.Threading;

using log4net;

using AldeVex.Util;

namespace Util
{	
	public class Task : ITaskDataSource {
		public event EventHandler Execute;
		
		private ITaskDataSource mTaskDataSource;
		private object mData;
		private object mSender;
		private string mName;
		
		public string Name {
		    get { return mName; }
		    set { mName = value; }
		}

		/// <summary>
		/// When another data source was given, this reads through to it, and a value set here is
		/// stored but not returned.
		/// </summary>
		public object TaskData {
		    get {
		        if (mTaskDataSource.Equals(this))
		            return mData;
		        else
		            return mTaskDataSource.TaskData; 
		    }
		    set { mData = value; }
		}

		public object Sender {
		    get {
		        if (mTaskDataSource.Equals(this))
		            return mSender;
		        else
		            return mTaskDataSource.Sender; 
		    }
		    set { mSender = value; }
		}
		
	    public void ExecuteNow() {
	        // The handler receives the data source's Sender, which is this task's own Sender
	        // unless another source was given. With no handler there is nothing to run.
	        if (Execute != null)
	            Execute(mTaskDataSource.Sender, new TaskEventArgs(this));
	    }
		
		public Task(string name) {
			mName = name;
			// A task that is its own source answers TaskData and Sender from its own fields.
			mTaskDataSource = this;
		}
		
		public Task(string name, EventHandler handler) {
			mName = name;
			Execute += handler;
			mTaskDataSource = this;
		}
		
		public Task(string name, EventHandler handler, object taskData) {
			mName = name;
			Execute += handler;
			mTaskDataSource = this;
			mData = taskData;
		}
		
		public Task(string name, EventHandler handler, ITaskDataSource source) {
			mName = name;
			Execute += handler;
			mTaskDataSource = source;
		}
		
		public override string ToString() {
			return string.Format("{0}(Sender={1},Data={2})", mName, Sender, TaskData);
		}
	}
	
	/// <summary>
	/// Executes tasks scheduled to run).
	/// At each clock ticks, it checks if the scheduled tasks need to be executed
	/// and executes them.
	/// </summary>
	/// <remarks>
	/// Resolution is 1 sec at the moment.
	/// 	System.Threading.Timer fires ticks at unpredictable intervals, sometimes
	/// 	delaying a timer callback. (see:
	/// 	http://msdn.microsoft.com/library/default.asp?url=/library/en-us/cpref/html/frlrfsystemthreadingtimerclasstopic.asp)
	/// 	(see:
	/// 	http://www.codeproject.com/csharp/Timer.asp)
	/// </remarks>
	public class Scheduler : IDisposable {
		protected Timer mTimer;
		protected ActiveQueue mTaskExecutor;
		protected ILogger mLogger;

		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		protected static readonly TimeSpan DefaultTimerPeriod = TimeSpan.FromSeconds(1);
		
		protected ArrayList mSchedule = new ArrayList();
		
		protected TimeSpan TimerPeriod = DefaultTimerPeriod;
		
		protected bool mDisposing = false;
		private bool mDisposed = false;
		
		/// <param name="useTimer">Allows for derived Schedulers to provide their own timer implementation.</param>
		protected Scheduler(ILogger logger, TimeSpan period, bool useTimer) {
			mLogger = logger;
			if(mLogger == null)
				throw new ArgumentNullException("logger", "Provide a logger instance.");
			
			TimerPeriod = period;
			// Only a positive period is accepted; zero or negative would leave the timer unable to
			// repeat.
			if(TimerPeriod <= TimeSpan.Zero || TimerPeriod > TimeSpan.MaxValue)
				throw new ArgumentOutOfRangeException(
					"period", "TimeSpan should be greater than zero and less than the max value.");
			
			//Finer grained name than scheduler type:
			string extra = ":" + DateTime.Now.ToString("yyyyMMdd.HHmmss.ffffff");
			// The timestamp suffix keeps executor names distinct when several schedulers are
			// created.
			mTaskExecutor = new ActiveQueue("TaskExecuter" + extra);
			mTaskExecutor.ObjectDequeued += new ActiveQueue.ObjectAvailableHandler(OnScheduledTaskDequeued);

			if (useTimer)
			{				
				log.Info("Creating Scheduler timer.");
				// Due time zero makes the first check run at once, then once per period (one
				// second by default).
				mTimer = new Timer(new TimerCallback(OnElapsed), null,
					TimeSpan.Zero, TimerPeriod);
			}
		}
		
		#region BackCompat-CTORS
		public Scheduler(ILogger logger, TimeSpan period) : this(logger, period, true) {}
		public Scheduler (ILogger logger) : this(logger, DefaultTimerPeriod) {}
		#endregion
		
		~Scheduler() {
			Dispose(false);
		}
		
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		public virtual void Dispose(bool disposing) {
			try
			{
				if (!mDisposed)
				{
					// Set first so timer callbacks and dequeued items still in flight return
					// without doing work.
					mDisposing = true;

					if (mTimer != null)
					{
						// Stops further ticks before the executor is torn down.
						Suspend();
						// On the finalizer path the timer is left alone, since managed objects may
						// already be finalized.
						if(disposing) {
							mTimer.Dispose();
						}
					}
				
					mTaskExecutor.Clear();
					mTaskExecutor.Dispose();
					mTaskExecutor = null;
				
					while(mSchedule.Count > 0)
						UnscheduleByIndex(0);
				}
			}
			catch {}
			finally
			{
				// Marked disposed even if teardown threw, so a second Dispose does nothing.
				mDisposed = true;
			}
		}
		
		/// <summary>
		/// Schedule a task.
		/// </summary>
		/// <param name="task"></param>
		public void Schedule(ScheduledTask task) {
			lock(mSchedule.SyncRoot) {
				// Duplicates are detected by Equals and only logged, never added twice.
				if(mSchedule.Contains(task)) {
					mLogger.WriteLine(this, "WARNING: ScheduleTask already added: {0}", task.Task.Name);
					return;
				}
				mSchedule.Add(task);
			}
		}
		
		/// <summary>
		/// Remove from the schedule.
		/// </summary>
		/// <param name="task"></param>
		public void Unschedule(ScheduledTask task) {
			lock(mSchedule.SyncRoot) {
				mSchedule.Remove(task);
			}
		}
		
		public void UnscheduleByIndex(int index) {
			lock(mSchedule.SyncRoot) {
				mSchedule.RemoveAt(index);
			}
		}
		
		public ScheduledTask[] ScheduledTasks {
		    get {
	            ScheduledTask[] ret;
			    lock(mSchedule.SyncRoot) {
			        ret = (ScheduledTask[])mSchedule.ToArray(typeof(ScheduledTask));
			    }
			    return ret;
			}
		}
		
		public int TaskCount {
		    get { return mSchedule.Count; }
		}
		
		protected void OnElapsed(object stateInfo) {
			if(mDisposing)
				return;
			
			try {
				lock(mSchedule.SyncRoot) {
					int i = 0;
					// One timestamp per tick, so every task queued in this pass shares the same
					// signal time.
					DateTime now = DateTime.Now;
					foreach(ScheduledTask scheduled in (ArrayList)mSchedule.Clone()) {
						// Position is 1-based and only used in log lines.
						i++;
						// A due task stays due until its run reschedules it, so a task already
						// queued or running is not queued again until that run completes.
						if(now >= scheduled.RecurringRelativeSchedule.NextOccurence && scheduled.HasCompleted) {
							log.Debug(string.Format("Start task#:[{0}/{1}] - {2}", i, TaskCount, scheduled.Task.Name));
							scheduled.NotifyStarting();
							mTaskExecutor.Enqueue(new ExecuteScheduledTask(i, now, scheduled));
						}
					}
				}
			}
			catch(Exception ex) {
				
				mLogger.WriteLine(this, "Exception while running scheduled task:{0}", ex.ToString());
				// exceptions from timer callback kills the scheduler.
				// this will prevent that:
			}
		}
		
		public void OnScheduledTaskDequeued(ActiveQueue queue, Object o) {
			if(mDisposing)
				return;
			ExecuteScheduledTask t = o as ExecuteScheduledTask;
			// Anything that is not an ExecuteScheduledTask reaches ProcessScheduledTask as null
			// and is rejected there.
			ProcessScheduledTask(t);
		}
		
		protected virtual void ProcessScheduledTask(ExecuteScheduledTask t) {
			
			if(t != null) {
				try {
					t.TaskToExecute.Task.ExecuteNow();
					log.Debug(string.Format("Done task#:[{0}/{1}] - {2}", t.TaskIndex, TaskCount, t.TaskToExecute.Task.Name));
				}
				catch(Exception ex) {
					mLogger.WriteLine(this,
						"Exception while running task {0}: {1}",
						t.TaskToExecute.Task.Name,
						ex.ToString());
				}
				finally {
					// no matter what happens, we need to reschedule, from the time the run
					// completed; under the lock, so a tick sees the task either running or rescheduled:
					lock(mSchedule.SyncRoot) {
						t.TaskToExecute.NotifyComplete();
					}
				}
			}
			else
			{
				throw new ArgumentException("Invalid ExecuteScheduledTask.");
			}
		}


		/// <summary>
		/// Used to disable execute of scheduled tasks while some other operations are ongoing.
		/// (eg. while saving configution).
		/// This allows for a dedicated thread to: save synch and suspend, work asynch and release synch, resume.
		/// </summary>
		public virtual void Suspend() {
			if (mTimer != null)
			{
				// Both due time and period are set to infinite, so no further ticks fire until
				// Resume.
				mTimer.Change(Timeout.Infinite, Timeout.Infinite);
			}
		}
		
		/// <summary>
		/// Called after Suspend to enable execute of scheduled tasks.
		/// </summary>
		public virtual void Resume() {
			if (mTimer != null)
			{
				// Due tasks are checked immediately on resume rather than after one period.
				mTimer.Change(TimeSpan.Zero, TimerPeriod);
			}					
		}
		
		public override string ToString() {
			StringBuilder b = new StringBuilder(this.GetType().Name + "\n");
			int i = 0;
			foreach(ScheduledTask s in ScheduledTasks) {
				b.AppendFormat("{0}: {1}\n", i, s.ToString());
				i++;
			}
			return b.ToString();
		}
	}
}
