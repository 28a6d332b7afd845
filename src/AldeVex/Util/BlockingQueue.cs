using System;
using System.Collections;
using System.Threading;

namespace AldeVex.Util
{
	/// <summary>
	/// An implementation of Queue with a variant of .Dequeue() that takes a time parameter.
	/// All accesses are performed synchronously on the SyncRoot. Note that it still behaves
	/// like a regular queue, so if you intend to block, use one or more other synchronizers.
	/// </summary>
	public class BlockingQueue : Queue
	{
		/// <summary>
		/// The event starts signalled, so the first wait returns at once even on an empty queue.
		/// The loop then rechecks and waits again.
		/// </summary>
		private AutoResetEvent mWaitForData = new AutoResetEvent( true );
		private bool mRelease = false;
		private int mWaiters = 0;

        public BlockingQueue() : base()
		{
		}

		public override void Enqueue( object o )
		{
			// Null is refused because Dequeue uses a null result to mean a timeout or a release.
			if( o == null )
			{
				throw new ArgumentNullException("object", "null not allowed" );
			}

            lock( SyncRoot )
            {
                base.Enqueue( o );
			}

			// Each Set wakes at most one waiting Dequeue.
			mWaitForData.Set();
		}

		public object Dequeue( int maxWait )
		{
            object result = null;

			// This is guaranteed to work only for FIFO queues
			while( result == null )
			{
				lock( SyncRoot )
				{
					if( Count > 0 ) // Underlying queue could be written to elsewhere
					{
						result = base.Dequeue();
					}
				}

				// We will block here for dequeued, to be signaled only when data
                // may be available
				if( result == null )
				{
					Interlocked.Increment( ref mWaiters );
					// int.MaxValue means wait with no timeout.
					if( maxWait == int.MaxValue )
					{
						mWaitForData.WaitOne();
					}
					else
					{
						// If we timeout or are released, fall through and return null
						if( !mWaitForData.WaitOne( maxWait, false ) )
						{
							Interlocked.Decrement( ref mWaiters );
							break; // leave while loop
						}
					}

					// We were release()ed
					lock( SyncRoot )
					{
						// The waiter count is decremented under the lock so the release hand-off
						// sees a consistent number.
						bool othersWaiting = Interlocked.Decrement( ref mWaiters ) > 0;
						if( mRelease )
						{
							// The event wakes one waiter: it hands the release on to the next one
							// still waiting, and the last one clears the flag
							if( othersWaiting )
								mWaitForData.Set();
							else
								mRelease = false;
							break;
						}
					}
				}
			}

			return( result );
		}

		public override object Dequeue()
		{
			// Unlike Queue.Dequeue, this blocks on an empty queue instead of throwing.
			return Dequeue( int.MaxValue );
		}

        /// <summary>
        /// The number of items in the queue. Since a background thread may remove an item 
        /// between the time this property returns and the time a result is used, note that 
        /// guarding a block with this property's value is <b>not thread-safe</b>.
        /// </summary>
        public override int Count
        {
            get
            {
                int result;
                lock( SyncRoot )
                {
                    result = base.Count;
                }

                return result;
            }
        }

		/// <summary>
		/// Causes pending blocking Dequeue calls to return immediately, returns control to
		/// thread.
		/// </summary>
		public void Release()
		{
            lock( SyncRoot )
            {
                mRelease = true;
            }
			// If no one is waiting, the flag stays set, and the next Dequeue that has to wait
			// returns null after its first wake.
			mWaitForData.Set();
		}

		public override void Clear()
		{
			lock( SyncRoot )
			{
				base.Clear();
			}
		}
	}
}
