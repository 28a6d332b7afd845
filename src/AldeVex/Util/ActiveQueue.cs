using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Util;
using log4net;

namespace AldeVex.Util
{
	/// <summary>
	/// ActiveQueue represents a FIFO queue of Objects, fronted by a synchronized
	/// public Enqueue() method and a private Dequeue() method.  A worker thread
	/// encapsulated by ActiveQueue performs the Dequeuing, and signals a handler
	/// function provide by ActiveQueue upon Dequeuing of an object.  Also depends on
	/// an encapsulated BlockingQueue object.
	/// </summary>
	public class ActiveQueue : IDisposable
	{
        private static readonly ILog mLog = LogManager.GetLogger (MethodBase.GetCurrentMethod ().DeclaringType);

        private const string THREAD_NAME_DEFAULT = "Unnamed";
        private const int DEFAULT_THRESHOLD = 25;

		/// <summary>
		/// A BlockingQueue object that serves as the underlying FIFO queue.
		/// </summary>
        private BlockingQueue mBlockingQueue = null;

		/// <summary>
		/// The thread object encapsulated by this class
		/// </summary>
        private System.Threading.Thread mDequeingThread = null;

        /// <summary>
        /// The detector is created with LessThanThreshold as the normal condition and a threshold
        /// of 25. Its edge-triggered transitions drive ThresholdExceeded and ThresholdNormal.
        /// </summary>
        private global::Util.ThresholdDetector mThreshDetector = null;

        /// <summary>
		/// Triggered when an object is Dequeued from the mBlockingQueue, and
		/// provides the handler with the Dequeued object
		/// </summary>
        public event ObjectAvailableHandler ObjectDequeued;

        /// <summary>
        /// Triggered when the threshold is exceeded and we're handling backup
        /// </summary>
        public event ThresholdHandler ThresholdExceeded;

        /// <summary>
        /// Triggered when the queue size reaches a normal level
        /// </summary>
        public event ThresholdHandler ThresholdNormal;

        public event ExceptionHandler DequeueException;

        /// <summary>
		/// Default Constructor, sets up the queue and starts the Dequeuing thread.
		/// </summary>
		public ActiveQueue() : this (THREAD_NAME_DEFAULT) {}

		/// <summary>
		/// The worker thread starts before the constructor returns, so it can be waiting on the
		/// queue before any subscriber is attached. It is a background thread, so it does not keep
		/// the process alive.
		/// </summary>
		public ActiveQueue (string threadName) {
			this.mBlockingQueue = new BlockingQueue();
            this.mThreshDetector = new global::Util.ThresholdDetector( global::Util.ThresholdDetector.NormalCondition.LessThanThreshold, DEFAULT_THRESHOLD ); 
			this.mDequeingThread = new System.Threading.Thread (new System.Threading.ThreadStart (this.DequeueLoop));
            this.mDequeingThread.Name = this.GetType().Name + ": " + threadName;
            this.mDequeingThread.IsBackground = true;
			this.mDequeingThread.Start();
		}

        public int WarningThreshold {
            get { return (int) this.mThreshDetector.Threshold; }
            set { this.mThreshDetector.Threshold = value; }
        }

        public int Count {
            get { return this.mBlockingQueue.Count; }
        }

        /// <summary>
		/// Enqueues objects to the encapsulated BlockingQueue.
		/// </summary>
        public void Enqueue (Object o) {
            if (null == o)
                throw new ArgumentNullException ("Cannot add null to the ActiveQueue");

            // Dispose sets the thread reference to null. Enqueue uses that null to reject calls
            // after disposal.
            if (null == this.mDequeingThread)
                throw new ObjectDisposedException ("ActiveQueue is disposed");

            mBlockingQueue.Enqueue (o);

            // Only the transition into the exceeded state raises the event, so a steadily growing
            // backlog raises it once. The count is read again for the handler and may have changed
            // in between.
            ThresholdDetector.Transition t = this.mThreshDetector.DetectTransition (this.mBlockingQueue.Count);
            if (t == ThresholdDetector.Transition.Exceeded && ThresholdExceeded != null)
                ThresholdExceeded (this, this.mBlockingQueue.Count);
		}

        #region IDisposable Members

        public void Dispose () {
            // A second Dispose finds the thread reference already cleared and does nothing.
            if (null == this.mDequeingThread)
                return;

            // Items still pending are discarded rather than handed to handlers.
            this.mBlockingQueue.Clear ();

            // The Dequeue thread may be blocked waiting for space in the
            //  mBlockingQueue.  Wake up the Dequeue thread so it drops out
            //  of the Enqueue and checks the kill flag.
            this.mBlockingQueue.Release ();

            // Join the Dequeueing thread to wait for it to die (and make
            // sure it doesn't have to wait on any other code that may also
            // be calling into this class.
            // But first make sure we're not trying to dispose ourselves.  Can happen when a log
            // entry obj causes an exception while being Dequued.  The exception goes to the log4net
            // logger which in turn causes Dispose to be invoked.
            if (! this.mDequeingThread.Equals (System.Threading.Thread.CurrentThread)) {
                ActiveQueue.mLog.Info ("ActiveQueue.Dispose(): DequeingThread != current thread - joining... (DequeingThread.HashCode = " + this.mDequeingThread.GetHashCode ().ToString () + "; current thread HashCode = " + System.Threading.Thread.CurrentThread.GetHashCode ().ToString () + ")");
                this.mDequeingThread.Join ();
            } else {
                ActiveQueue.mLog.Info ("ActiveQueue.Dispose(): DequeingThread is current thread - proceeding without joining... (DequeingThread.HashCode = " + this.mDequeingThread.GetHashCode ().ToString () + "; current thread HashCode = " + System.Threading.Thread.CurrentThread.GetHashCode ().ToString () + ")");
            }


            // Normally, when we get rid of a thread object, we should set it to null
            // Only exception to this is when ActiveQueue is owned by its own thread delegate
            // In that case, it still needs access to the thread object when calling
            // dispose.  In the DequeueLoop, we check for the presence of the kill
            // flag, which will prevent further threads from invoking DequeueLoop.
            // Consequently, we would only (while the thread is still alive) make it
            // to the join
            this.mDequeingThread = null;
        }

        #endregion

        public void Clear () {
            this.mBlockingQueue.Clear ();
        }

        /// <summary>
        /// Runs on the worker thread before the threshold check and before ObjectDequeued.
        /// Overrides see null as well, which ends the loop.
        /// </summary>
        protected virtual void ProcessDequeue (Object o) {}

		/// <summary>
		/// Worker thread loop - Dequeues from the encapsulated mBlockingQueue object and
		/// fires events to the parent classes delegate.
		/// </summary>
        private void DequeueLoop () {
            // The queue field is never set to null in the shown code, so the loop ends only
            // through the null item break.
            while (null != this.mBlockingQueue) {
                try {
                    Object o = this.mBlockingQueue.Dequeue();
                    this.ProcessDequeue (o);

                    ThresholdDetector.Transition t = this.mThreshDetector.DetectTransition (this.mBlockingQueue.Count);
                    // The Normal event is raised on the worker thread after processing, not at
                    // enqueue time. Handlers must marshal their work to the UI thread themselves.
                    if (ThresholdDetector.Transition.Normal == t && this.ThresholdNormal != null)
                        this.ThresholdNormal (this, this.mBlockingQueue.Count);

				    // A null item is the exit signal. It cannot come from Enqueue, which rejects
				    // null.
				    if (o != null && this.ObjectDequeued != null)
					    this.ObjectDequeued (this, o);
				    else if (o == null) break;

                }
                catch (Exception e) {
                    // An exception thrown by the DequeueException handler itself is swallowed, so
                    // the worker never dies from handler failures. The loop then goes on to the
                    // next item.
                    try {
                        if (null != this.DequeueException)
                            this.DequeueException (this, e);
                    }
                    // can happen sometimes when we're exiting, but we don't want to die because of it
                    catch {}
                }
            }
        }

        public delegate void ObjectAvailableHandler (ActiveQueue source, Object o);
        public delegate void ThresholdHandler (ActiveQueue source, int size);
        public delegate void ExceptionHandler (ActiveQueue source, Exception e);
    }
}
