using System ;
using System.Diagnostics ;
using System.Reflection ;
using System.Threading ;
using log4net;

namespace Util
{
	public class DedicatedScheduler: Scheduler
	{
		private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
		#region members

		/// <summary>
		/// The thread processing the timer events
		/// </summary>
		private Thread mTimerThread ;

		private AutoResetEvent mStop = new AutoResetEvent(false);

		private volatile bool mSuspended = false;
		#endregion

		#region Ctor

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="logger"></param>
		/// <param name="period"></param>
		public DedicatedScheduler(ILogger logger, TimeSpan period) : base(logger, period, false)
		{
			// The timestamp makes each scheduler thread name distinct in debuggers and logs.
			string timestamp = ":" + DateTime.Now.ToString("yyyyMMdd.HHmmss.ffffff") ;

			mTimerThread = new Thread(
				new ThreadStart(TimerLoop) 
				);

            mTimerThread.Name = this.GetType().Name + timestamp;
			// A background thread does not keep the process alive if Dispose is never called.
			mTimerThread.IsBackground = true ;
			mTimerThread.Start() ;
			// Called after the thread starts; a Set from Dispose before this line could be
			// cleared, so Dispose must not run concurrently with construction.
			mStop.Reset() ;
		}
		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="logger"></param>
		public DedicatedScheduler(ILogger logger) : 
			this(logger, DefaultTimerPeriod)
		{
		}
		#endregion

		#region Destructors

		/// <summary>
		/// called from Scheduler's IDisposable implementation
		/// </summary>
		/// <param name="disposing"></param>
		public override void Dispose( bool disposing )
		{
			if( log.IsDebugEnabled )
				log.Debug("Disposing DedicatedScheduler...");

			try
			{
				mDisposing = true ;
				// Wakes the loop immediately instead of waiting out the rest of the timer period.
				mStop.Set();
				//Now wait for it to complete.
				mTimerThread.Join();
				mTimerThread = null;
			}
			catch{}
			finally
			{
				base.Dispose( disposing ) ;
			}
		}
		#endregion

		/// <summary>
		/// The loop keeps its thread while suspended, but runs no task until Resume.
		/// </summary>
		public override void Suspend()
		{
			mSuspended = true ;
		}

		public override void Resume()
		{
			mSuspended = false ;
		}

		#region internals

		private void TimerLoop()
		{
			do
			{
				// Runs once straight away, before the first wait, so the first tick happens at
				// construction rather than after one period.
				if( !mSuspended )
					this.OnElapsed(null) ;
			}
			while( !mStop.WaitOne(TimerPeriod,false) ) ;
			mLogger.WriteLine(this,"Dedicated Scheduling Stopped...");
		}

		#endregion
	}
}
