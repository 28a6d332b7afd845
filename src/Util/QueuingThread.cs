/*
 * Runs data items and commands through one background worker thread, or inline on the calling
 * thread when built single-threaded. Callers put data in a locked queue and put commands in a
 * high-priority or normal-priority queue. A push sets an event that wakes the worker loop, which
 * handles high-priority commands before normal ones and hands each to a virtual hook that
 * subclasses override. The data queue raises a max event when its count reaches MaxDataThreshold
 * and a min event when it drops to MinDataThreshold; a shared flag keeps the two events in turn.
 * The constructor starts the thread and waits until it signals that it is ready, and Dispose shuts
 * it down.
 */
using System;
using System.Collections;
using System.Threading;


namespace Util
{
	/// <summary>
	/// Queuing version of Worker Thread.
	/// </summary>
	public class QueuingThread : IDisposable
	{
		public delegate void MaxDataThresholdEventHandler ();
		public delegate void MinDataThresholdEventHandler ();
		
		// Events
		public event MaxDataThresholdEventHandler MaxDataThresholdEvent;
		public event MinDataThresholdEventHandler MinDataThresholdEvent;
		
		public enum ThreadState
		{ 
			THREAD_STATE_RUNNING,
			THREAD_STATE_SHUTDOWN
		};
		
		public enum ThreadPriority : int
		{ 
			THREAD_PRIORITY_HIGH, 
			THREAD_PRIORITY_NORMAL 
		};
		
		public enum ThreadCommand : int
		{	
			THREAD_COMMAND_START, 
			THREAD_COMMAND_STOPPROCESSING, 
			THREAD_COMMAND_KILLPROCESSING, 
			THREAD_COMMAND_SHUTDOWN, 
			THREAD_COMMAND_PROCESSDATA, 
			THREAD_COMMAND_NOTHING,
			THREAD_COMMAND_USER_DEFINED
		};
		
		// Class internals
		private bool		mDisposed = false;
		private ThreadState	mState = ThreadState.THREAD_STATE_SHUTDOWN;
		private bool		mMultiThreaded = true;
		
		/// <summary>
		/// Does nothing when no logger was given, so every log call in the class may pass a null
		/// logger.
		/// </summary>
		private void WriteLog (string format, params object[] values)
		{
			if (mSystemLog != null)
			{
				mSystemLog.WriteLine (this, format, values);
			}
		}
		
		public QueuingThread (ILogger log) : this ("QueuingThread", log, true)
		{
		}
		
		public QueuingThread (string name, ILogger log) : this (name, log, true)
		{
		}
		
		/// <summary>
		/// mThreadName is set before CheckProcessingThread because that call names the new thread
		/// from it. The constructor does not return until the worker has signalled startup.
		/// </summary>
		public QueuingThread (string name, ILogger log, bool multiThreaded)
		{
			mThreadName = name;
			mSystemLog = log;
			mMultiThreaded = multiThreaded;
			
			CheckProcessingThread ();
		}
		
		public QueuingThread.ThreadState CurrentState
		{
			get
			{
				return mState;
			} 
		}
		
		public bool MultiThreaded
		{
			get
			{
				return mMultiThreaded;
			}
		}
		
		public string ThreadName
		{
			get
			{ 
				return mThreadName; 
			}
			set	
			{ 
				mThreadName = value; 
			}
		}
		
		/// <summary>
		/// Example with the defaults 1000 and 100: the max event fires once, when a push brings the
		/// count to 1000. It does not fire again until a pop leaves 100 or fewer items, which
		/// clears mQueueMaxReached and fires the min event.
		/// </summary>
		public int				MaxDataThreshold = 1000;
		
		public int				MinDataThreshold = 100;
		
		private bool			mQueueMaxReached = false;
		/// <summary>
		/// The second argument is the growth factor, so each queue doubles its capacity when it
		/// fills.
		/// </summary>
		private Queue			mHighPriorityCommandQueue = new Queue (50, 2);
		private Queue			mNormalPriorityCommandQueue = new Queue (500, 2);
		private Queue			mDataQueue = new Queue (200, 2);
		
		private DateTime		mLastItemBeganProcessing = DateTime.MinValue;
		
		private	ManualResetEvent	mEventStartupThread = new ManualResetEvent (false);
		private	ManualResetEvent	mEventNewCommand = new ManualResetEvent (false);
		/// <summary>
		/// Milliseconds, the Join timeout that ShutdownProcessing uses when asked to wait.
		/// </summary>
		private int				mWaitForExitTime = ( 3 * 1000 );
		private Thread			mMainThread = null;
		
		public void PushData (object Data)
		{
			PushData (Data, true);
		}
		
		/// <summary>
		/// Null data is logged and not queued, but Activate still queues PROCESSDATA. Both events
		/// are raised while the data queue lock is held, on the pushing thread.
		/// </summary>
		public void PushData (object Data, bool Activate)
		{
			try
			{
				if (Data == null)
				{
					WriteLog ("Error Pushed null data");
				}
				else
				{
					lock (mDataQueue.SyncRoot)
					{
					mDataQueue.Enqueue (Data);

					// mQueueMaxReached makes the event fire once per crossing, not on every push
					// above the limit.
					if (!mQueueMaxReached && mDataQueue.Count >= MaxDataThreshold)
					{
						WriteLog ("Data Queue Max Size {0} Reached in {1}, Raising Event (last item began processing at {2}, which was {3} ago)", 
							MaxDataThreshold, mThreadName, mLastItemBeganProcessing.ToString(), ( DateTime.Now - mLastItemBeganProcessing));
					
						mQueueMaxReached = true;
						
						if (MaxDataThresholdEvent != null)
						{
							MaxDataThresholdEvent ();
						}
					}
					}
				}
					
				if (Activate)
				{
					PushCommand (ThreadCommand.THREAD_COMMAND_PROCESSDATA, ThreadPriority.THREAD_PRIORITY_NORMAL);
				}
			}
			catch (System.Exception e)
			{
				WriteLog ("Error Pushing Data into Queue: {0}", e.ToString());
			}
		}
		
		/// <summary>
		/// In single-threaded mode ThreadProc runs on the caller and handles exactly one command.
		/// It takes that command from the high-priority queue first, so it may not be the command
		/// just pushed.
		/// </summary>
		private void PushCommand (ThreadCommand newCommand, ThreadPriority QueuePriority)
		{
			try
			{
				if (QueuePriority == ThreadPriority.THREAD_PRIORITY_NORMAL)
				{
					lock (mNormalPriorityCommandQueue.SyncRoot)
					{
						mNormalPriorityCommandQueue.Enqueue (newCommand);
					}
				}
				else
				{
					lock (mHighPriorityCommandQueue.SyncRoot)
					{
						mHighPriorityCommandQueue.Enqueue (newCommand);
					}
				}
				
				// If the thread is not multithreaded, process
				// all the available data.
				if (!mMultiThreaded)
				{
					ThreadProc ();
				}
				else
				{
					mEventNewCommand.Set ();
				}
			}
			catch (Exception e)
			{
				WriteLog ("Error Pushing Command: {0}", e.ToString());
			}
		}
		
		/// <summary>
		/// Enqueues without setting mEventNewCommand or running inline, so the command waits until
		/// a later push wakes the loop.
		/// </summary>
		private void PushCommand (ThreadCommand newCommand)
		{
			lock (mNormalPriorityCommandQueue.SyncRoot)
			{
			        mNormalPriorityCommandQueue.Enqueue (newCommand);
			}
		}
		
		public object PopData ()
		{
			return PopData (true);
		}
		
		/// <summary>
		/// On an empty queue, Dequeue or Peek throws; the exception is caught and logged and null
		/// is returned. A peek also checks the min threshold.
		/// </summary>
		public object PopData (bool RemoveItem)
		{
			object Data = null;
			try
			{
				lock (mDataQueue.SyncRoot)
				{
				if (RemoveItem)
				{
					Data = mDataQueue.Dequeue ();
				}
				else
				{
					Data = mDataQueue.Peek ();
				}

				if (mQueueMaxReached && mDataQueue.Count <= MinDataThreshold)
				{
					WriteLog ("Data Size Dropped Below {0} for: {1} Reached Raising Event",
						MinDataThreshold, mThreadName);
					
					mQueueMaxReached = false;
					
					if (MinDataThresholdEvent != null)
					{
						MinDataThresholdEvent ();
					}
				}
				}
			}
			catch (Exception e)
			{
				WriteLog ("Error Poping data: {0}", e.ToString());
			}
			
			return Data;
		}
		
		public void StartProcessing ()
		{
			PushCommand (ThreadCommand.THREAD_COMMAND_START, ThreadPriority.THREAD_PRIORITY_HIGH);
		}
		
		public void StopProcessing ()
		{
			PushCommand (ThreadCommand.THREAD_COMMAND_STOPPROCESSING, ThreadPriority.THREAD_PRIORITY_HIGH);
		}
		
		/// <summary>
		/// SHUTDOWN goes to the high-priority queue so it comes before pending normal work. With
		/// wait, this joins for at most mWaitForExitTime; without it, the thread is aborted. mState
		/// becomes SHUTDOWN in every case, even when the thread has not exited yet.
		/// </summary>
		public void ShutdownProcessing (bool wait)
		{
			WriteLog ("ShutdownProcessing entered");
			
			try
			{
				PushCommand (ThreadCommand.THREAD_COMMAND_SHUTDOWN, ThreadPriority.THREAD_PRIORITY_HIGH);
				
				if( mMainThread != null )
				{
					if( mState == ThreadState.THREAD_STATE_RUNNING 
						&& mMainThread.IsAlive )
					{
						if (wait && MultiThreaded)
						{
							mMainThread.Join (mWaitForExitTime);
						}
						else if (!wait && MultiThreaded)
						{
							mMainThread.Abort ();
							mMainThread = null;
						}
					}
				}
			}
			catch (System.Exception e)
			{
				WriteLog ("ShutdownProcessing exiting with exception: " + e.ToString());
			}
			mState = ThreadState.THREAD_STATE_SHUTDOWN;
			WriteLog ("ShutdownProcessing exiting successfully");
		}
		
		public void ProcessData (bool wait)
		{
			PushCommand (ThreadCommand.THREAD_COMMAND_PROCESSDATA, ThreadPriority.THREAD_PRIORITY_NORMAL);
		}
		
		
		/// <summary>
		/// The outer loop waits for a wake-up. The inner loop then drains both queues until nothing
		/// is left, which gives the NOTHING command.
		/// </summary>
		private void ThreadProc ()
		{
		    try
		    {   
			if (MultiThreaded)
			{
				WriteLog ("ThreadProc starting for thread {0} with thread id {1}", mMainThread.Name, AppDomain.GetCurrentThreadId());
			}

			// Releases CheckProcessingThread, which blocks until the worker has reached this
			// point.
			mEventStartupThread.Set ();
			
			bool				fThreadKilled = false;

			while (!fThreadKilled)
			{
				try
				{
					if (MultiThreaded)
					{
						mEventNewCommand.WaitOne ();
						// Resetting before the drain loses no work: each command is queued before
						// the event is set, so the drain below finds it.
						mEventNewCommand.Reset ();
					}
					
					bool fDone = false;
					
					while (!fDone)
					{
						// PushData reports this timestamp when the queue reaches its maximum, to
						// show how long the worker has spent on the current item.
						mLastItemBeganProcessing = DateTime.Now;

						ThreadCommand newCommand = ThreadCommand.THREAD_COMMAND_NOTHING;
						
						bool fProcessLowPriorityCommands = true;
						lock (mHighPriorityCommandQueue.SyncRoot)
						{
							if (mHighPriorityCommandQueue.Count > 0)
							{
								try
								{
									newCommand = (ThreadCommand) mHighPriorityCommandQueue.Dequeue ();
									// When a high-priority command was found, the normal queue is
									// skipped for this turn, so every pending high-priority
									// command runs before any normal one.
									fProcessLowPriorityCommands = false;
								}
								catch (Exception e)
								{
									WriteLog ("Error in High Priority Queue: {0}", e.ToString());
								}
							}
						}
						
						if (fProcessLowPriorityCommands)
						{
							lock (mNormalPriorityCommandQueue.SyncRoot)
							{
								if (mNormalPriorityCommandQueue.Count > 0)
								{
									try
									{
									 	lock (mNormalPriorityCommandQueue.SyncRoot)
									 	{
										newCommand = (ThreadCommand) mNormalPriorityCommandQueue.Dequeue ();
									 	}
									}
									catch (Exception e)
									{
										WriteLog ("Error in Low Priority Queue: {0}", e.ToString());
									}
								}
							}
						}
						
						switch (newCommand)
						{
							case ThreadCommand.THREAD_COMMAND_PROCESSDATA:
							{
								ProcessAvailableData ();
								break;
							}

							case ThreadCommand.THREAD_COMMAND_NOTHING:
							{
								fDone = true;
								break;
							}

							case ThreadCommand.THREAD_COMMAND_START:
							{
								InitializeComponent ();

								break;
							}

							// Ends the current drain but keeps the thread alive. Commands still
							// queued wait for the next wake-up.
							case ThreadCommand.THREAD_COMMAND_STOPPROCESSING:
							{
								fThreadKilled = false;
								fDone = true;
								break;
							}

							case ThreadCommand.THREAD_COMMAND_KILLPROCESSING:
							{
								fThreadKilled = true;
								fDone = true;
								break;
							}

							// Clears all three queues, so pending commands and unprocessed data
							// are discarded.
							case ThreadCommand.THREAD_COMMAND_SHUTDOWN:
							{
								fThreadKilled = true;
								fDone = true;
								lock (mNormalPriorityCommandQueue.SyncRoot)
								{
									mNormalPriorityCommandQueue.Clear ();
								}

								lock (mHighPriorityCommandQueue.SyncRoot)
								{
									mHighPriorityCommandQueue.Clear ();
								}
								lock (mDataQueue.SyncRoot)
								{
									mDataQueue.Clear ();
								}
								break;
							}

							// Commands with no case of their own, including USER_DEFINED, go to
							// ProcessOtherCommands.
							default:
							{
								ProcessOtherCommands (newCommand);
								break;
							}
						}
						
						// In single-threaded mode this also marks the loop as killed, so
						// ThreadShutdownComplete runs after every inline command.
						if (!MultiThreaded)
						{
							fDone = true;
							fThreadKilled = true;
						}
					}

					// Called on the worker thread, before the loop exits.
					if (fThreadKilled)
					{
						ThreadShutdownComplete ();
					}
				}
				catch (Exception e)
				{
					WriteLog ("Exception in Thread {0} Exception: {1}", mThreadName, e.ToString());
				}
			}

			if (MultiThreaded)
			{
				WriteLog ("ThreadProc exiting for thread " + mMainThread.Name);
				// Setting the field to null lets CheckProcessingThread see that no thread exists.
				mMainThread = null;
			}
		    }
		    catch (Exception e)
		    {
		        WriteLog ("Caught and exception Shutting Down for {0}", e.ToString());
		    }
		}
		
		public void KillCurrentThreadProcess ()
		{
			WriteLog ("Killing the Current Thread Process!");
			
			if( mMainThread != null )
			{
				if( mMainThread.IsAlive )
				{	
					mMainThread.Abort();
					mMainThread = null;
				}		
			}
		}
		
		/// <summary>
		/// Creates and starts a thread only when none exists or the old one is dead. In
		/// single-threaded mode it only marks the state as running.
		/// </summary>
		private void CheckProcessingThread ()
		{
			try
			{
				bool	ResetThread = false;
				
				if (mMainThread == null)
				{
					ResetThread = true;
				}
				else if (!mMainThread.IsAlive)
				{
					ResetThread = true;
				}
					
				if (MultiThreaded && ResetThread != false)
				{
					mMainThread = new Thread (new ThreadStart (ThreadProc));
					mMainThread.Name = mThreadName;
					mMainThread.Start ();

					// allow thread to start
					mEventStartupThread.WaitOne ();
					mEventStartupThread.Reset ();
					mState = ThreadState.THREAD_STATE_RUNNING;
				}
				else if (!MultiThreaded)
				{
					mState = ThreadState.THREAD_STATE_RUNNING;
				}
			}
			catch( System.Exception e )
			{
				WriteLog ("Error Checking Processing : {0}", e.ToString ());
			}
		}
		
		/// <summary>
		/// Runs on the worker thread when START is handled.
		/// </summary>
		public virtual void InitializeComponent ()
		{
		}
		
		public virtual void ProcessOtherCommands (ThreadCommand newCommand)
		{
		}
		
		/// <summary>
		/// Runs on the worker thread for each PROCESSDATA command. Overrides are expected to take
		/// items with PopData.
		/// </summary>
		public virtual void ProcessAvailableData ()
		{
		}
		
		public virtual void ThreadShutdownComplete ()
		{
		}
		
		public void Dispose ()
		{
			Dispose (true);
			System.GC.SuppressFinalize (this);
		}
		
		/// <summary>
		/// Throw an exception if this object has been disposed.  This should be called by all subclass methods,
		/// to ensure that no one re-uses a disposed object.
		/// </summary>
		/// <exception cref="ApplicationException">If this object has been disposed.</exception>
		protected void CheckDisposed ()
		{
			if (mDisposed)
			{
				throw new ApplicationException ("This object (QueuingThread or one of its subclasses) has been disposed.  It should no longer be referenced or called.");
			}
		}

		/// <summary>
		/// Implements the recommended dispose pattern, overridable.
		/// By default, it calls ShutdownProcessing (true) and closes its wait handles.
		/// </summary>
		/// <param name="disposing">True if it's an intentional close, in which case managed and unmanaged objects should be
		/// deleted.  If it's not an intentional close, only unmanaged objects should be deleted.</param>
		protected virtual void Dispose (bool disposing)
		{
			// The mDisposed guard makes repeated Dispose calls do nothing.
			if (!mDisposed)
			{
				if (disposing)
				{
					// Get rid of managed resources.
					ShutdownProcessing (true);
					mEventStartupThread.Close ();
					mEventNewCommand.Close ();
				}
				
				// Get rid of unmanaged resources.  (nothing here)
				
				mDisposed = true;
			}
		}

		protected ILogger mSystemLog;
		private string mThreadName;
	}
}
