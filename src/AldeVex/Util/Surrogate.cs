using System;
using System.Reflection;
using log4net;
namespace AldeVex.Util
{
	/// <summary>
	/// Takes event from one thread and raises it on the thread the surrugate was created on
	/// </summary>
	public class Surrogate : IDisposable
	{
		private static readonly ILog mLog = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private string              name;
		public class EventState
		{
			public object   Sender;
			public EventArgs EventArgs;
			public EventState(object sender, EventArgs e)
			{
				Sender = sender;
				EventArgs = e;
			}
		}

		/// <summary>
		/// Event Handler that launches the event on the surrogate thread.  Bind this method
		/// to an event.  When that event fires, the event will be raised on the thread the
		/// Surrogate was created on.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void EventHandler(object sender, EventArgs e)
		{
			
			// After Dispose, this throws ObjectDisposedException carrying the surrogate's name.
			CheckDisposed();
			// Only enqueues and returns. HandoffHandler is raised later, from the queue's
			// ObjectDequeued callback.
			handoffQueue.Enqueue(new EventState(sender, e));

		}

		private ActiveQueue handoffQueue;

		private bool disposed = false;

		public Surrogate(string name)
		{
			this.name = name;
			handoffQueue = new ActiveQueue(name);
			handoffQueue.ObjectDequeued += new ActiveQueue.ObjectAvailableHandler(handoffQueue_ObjectDequeued);
			handoffQueue.DequeueException += new ActiveQueue.ExceptionHandler(handoffQueue_DequeueException);
			handoffQueue.ThresholdExceeded += new ActiveQueue.ThresholdHandler(handoffQueue_ThresholdExceeded);
			handoffQueue.ThresholdNormal += new ActiveQueue.ThresholdHandler(handoffQueue_ThresholdNormal);
		}
		private void CheckDisposed()
		{
			if (disposed)
			{
				throw new ObjectDisposedException(name);
			}
		}

		protected void Dispose(bool disposing)
		{
			if (disposing)
			{
				// A second Dispose returns early. The finalizer path does nothing here.
				if (disposed)
				{
					return;
				}

				// Detached before the queue is disposed, so later dequeues no longer call back
				// into this object.
				handoffQueue.ObjectDequeued -= new ActiveQueue.ObjectAvailableHandler(handoffQueue_ObjectDequeued);
				handoffQueue.DequeueException -= new ActiveQueue.ExceptionHandler(handoffQueue_DequeueException);
				handoffQueue.Dispose();
				
				disposed = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		~Surrogate()
		{
			Dispose(false);
		}
		public event System.EventHandler HandoffHandler;
		private void handoffQueue_ObjectDequeued(ActiveQueue source, object o)
		{
			// With no subscribers, dequeued events are dropped.
			if (HandoffHandler != null)
			{
				// Only EventHandler enqueues, so every item is an EventState.
				EventState e = (EventState)o;
				HandoffHandler(e.Sender, e.EventArgs);
			}
		}

		/// <summary>
		/// Exceptions reported by the queue, such as one thrown by a HandoffHandler subscriber, are logged.
		/// </summary>
		private void handoffQueue_DequeueException(ActiveQueue source, Exception e)
		{
			// Exception dequeued from handoff queue, unlikely to happen
			mLog.Error("Surrogate " + name + ": handing off an event failed", e);
		}

		private void handoffQueue_ThresholdExceeded(ActiveQueue source, int size)
		{
			// internal queue to large
		}

		private void handoffQueue_ThresholdNormal(ActiveQueue source, int size)
		{
			// internal queue is below threshold
		}
	}
}
