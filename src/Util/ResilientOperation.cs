using System;
using System.Reflection;
using System.Threading;

namespace Util {
	/// <summary>
	/// The the Atomic invokation.  It is atomic because it has
	/// no immediate concept of being incomplete, it either succeeds, or it fails
	/// </summary>
	/// <param name="input">The object being processed.</param>
	/// <param name="result">The object that is the result of the operation</param>
	/// <returns>true if the operation succeeded message</returns>
	/// <remarks>The semantic of this operation prior to being introduced
	/// the operation was defined as "object Operation(object input)" meaning that
	/// on success, the result was returned, on failure, a null was returned.  However
	/// there was no inidication of HOW the operation failed, therefore this operation
	/// came into being.
	///</remarks>
	public delegate Boolean AtomicOperation(object input, out object result);

	/// <summary>
	/// A resilient operation is an operation that will execute without the caller
	/// needing to know HOW the whole operation succeeded.  The caller simply
	/// invokes the operation, and inspects its results to determine if the
	/// operation succeeded or failed.
	/// </summary>
	/// <remarks>The semantics of this operation prior to being introduced were
	/// as follows:
	///	<code>
	///	object Operation1(object input) ;
	///	object Operation1(object input) ;
	///
	///	object Result = null ;
	///	try
	///	{
	///		//Try the preferred way, if it succeeds you're done, else....
	///		Result = Operation1(inputForOperation1) ;
	///	}
	///	catch(Exception)
	///	{
	///	}
	///	if(  Result == null )
	///	{
	///		//Clearly we did not succeed in Operation1, perform next choice
	///		try
	///		{
	///			Result = Operation2(inputForOperation2) ;
	///		}
	///		catch(Exception)
	///		{
	///		}
	///		//If Operation 2 succeeded then we're done, else ....
	///	}
	///	if(  Result == null )
	///	{
	///		// Since we failed in the primary and secondary operation,
	///		// perform the operation in a chained world
	///		//
	///		try
	///		{
	///			// We'll pass the result of Operation1, to Operation3
	///			Result = Operation3(Operation1(inputForOperation1)) ;
	///		}
	///		catch(Exception)
	///		{
	///			try
	///			{
	///				// now try Operation4 - its just like Case 3
	///				Result = Operation4(Operation2(inputForOperation)) ;
	///			}
	///			catch(Exception)
	///			{
	///			}
	///		}
	///	}
	///	</code>
	///</remarks>
	public class ResilientOperation
	{
		/// <summary>
		/// These three fields are written by every attempt, so after Execute they describe only the
		/// last operation that ran; if all fail, result holds whatever the last operation set
		/// through its out parameter.
		/// </summary>
		protected Boolean succeeded = false ;
		protected object result = null ;
		protected Exception lastException = null ;

		/// <summary>
		/// Called when a <see cref="AtomicOperation"/> fails because it did not know how to
		/// handle an exception
		/// </summary>
		public event EventHandler SingleOperationFailed ;

		/// <summary>
		/// Called when a <see cref="AtomicOperation"/> fails because it generated an exception
		/// </summary>
		public event EventHandler SingleOperationExcepted ;

		/// <summary>
		/// The operations to perform
		/// </summary>
		/// <remarks>
		/// Presumed that the operations do not take too much time, and that we're in a synchronous
		/// world, meaning that the ResilientOperation is not intended to return to us rapidly,
		/// it Runs to completion.  For long running operations, or asynchronous world, we would
		/// cancel it.  This is a bridge to that point of evolution.
		/// </remarks>
		protected AtomicOperation [] operations ;

		public string [] OperationDescriptions
		{
			get
			{
				// Assumes the operations array and every element are non-null; a null element
				// throws here rather than being skipped.
				string [] result = new string [ operations.Length ] ;
				for (int i=0; i<operations.Length; i++)
				{
                    // Only the method name is reported, so two delegates bound to the same method
                    // on different targets look identical.
                    result[i] = operations[i].GetMethodInfo().Name;
                }
				return result ;
			}
		}

		public Exception LastEception
		{
			get{ return lastException ; }
		}

		public Boolean Succeeded
		{
			get{ return succeeded ; }
		}

		public object Result
		{
			get{ return result ; }
		}

		private int currentOperationIndex = 0 ;

		/// <summary>
		/// The index of the successful executing AtomicOperation
		/// </summary>
		public int SuccessfulOperationIndex
		{
			get
			{
				// Execute increments the index after the successful call, so the winner sits one
				// position back; e.g. success on the first operation leaves the index at 1 and
				// reports 0.
				return Succeeded ? (currentOperationIndex-1) : -1 ;
			}
		}

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="operations">The operations to execute sequentially, until one succeeds.</param>
		public ResilientOperation( params AtomicOperation [] operations )
		{
			this.operations = operations ;
		}
		
		protected virtual void PerformOperation( object input, AtomicOperation operation )
		{
			if( operation == null )
				throw new ArgumentNullException("operation", "cannot be null") ;

			try
			{
				// Cleared before each attempt so that an exception from an earlier operation is
				// not reported after a later one succeeds.
				lastException = null;
				// An exception thrown here leaves result with whatever the operation assigned
				// before throwing.
				succeeded = operation(input,out result) ;
				// Returning false without throwing is treated as a normal failure; the chain moves
				// to the next operation.
				if( !succeeded && SingleOperationFailed != null )
				{
					SingleOperationFailed( this, new ResilientOperationEventArgs(operation, currentOperationIndex, input) ) ;
				}
			}
			catch(Exception ex)
			{
				lastException = ex;
				succeeded = false ;
				if( SingleOperationExcepted != null )
				{
					SingleOperationExcepted( this, new ResilientOperationEventArgs(operation, currentOperationIndex, input, ex) ) ;
				}
			}
		}

		/// <summary>
		/// Executes the operations
		/// </summary>
		public virtual void Execute()
		{
			Execute(null) ;
		}

		/// <summary>
		/// Executes the operations
		/// </summary>
		public virtual void Execute( object input )
		{
			// Reset so the instance can be executed again; result and lastException are not reset
			// and keep values from the previous run until the first attempt overwrites them.
			succeeded = false ;
			currentOperationIndex = 0 ;
			// With an empty operations array the loop never runs and Succeeded stays false.
			while( !Succeeded && currentOperationIndex < operations.Length )
			{
				PerformOperation( input, operations[currentOperationIndex]) ;
                currentOperationIndex += 1;
			}
		}

		public override String ToString()
		{
			String[] parameterizedValues = new String[]{
					"Succeeded=" + Succeeded,
					"Result=" + Result,
					"SuccessfulOperationIndex=" + SuccessfulOperationIndex,
					"LastException=" + LastEception } ;
            return string.Format("{0}({1})", this.GetType().Name, string.Join(",", parameterizedValues));
		}

		/// <summary>
		/// Executes the passed operations until one succeeds.
		/// </summary>
		/// <param name="input">Value passed to operations during execution</param>
		/// <param name="operations">Operations to execute</param>
		/// <returns>The result returned from the first successful operation, null otherwise.</returns>
		public static object Execute( object input, params AtomicOperation [] operations )
		{
			// Returns null both on failure and when the successful operation produced null, so
			// callers cannot tell those apart from the return value alone.
			ResilientOperation ro = new ResilientOperation(operations) ;
			ro.Execute(input) ;
			if( ro.Succeeded )
				return ro.Result ;
			return null ;
		}

	}

	/// <summary>
	/// A resilient operation that limits itself in terms of both number of retries, 
	/// amount of time per anyone attempt, as well as proscribing an amount of time to 
	/// delay between retries.
	/// </summary>
	public class BoundedResilientOperation : ResilientOperation
	{
		protected TimeSpan retryDelay = TimeSpan.Zero ;
		protected TimeSpan maxTimePerOperation = TimeSpan.MaxValue ;
		/// <summary>
		/// Start and finish are per operation; they are reset for each operation in the chain, so
		/// ElapsedTime reflects only the last operation attempted.
		/// </summary>
		protected DateTime operationStarted = DateTime.MinValue;
		protected DateTime operationFinished = DateTime.MinValue;
		/// <summary>
		/// Zero means no retry limit: the loop then ends only on success or when the time bound is
		/// passed.
		/// </summary>
		protected long maxRetries = 0 ;
		protected long currentRetry = 0;

		/// <summary>
		/// The number of retries performed, as to how many times each AtomicOperation
		/// was perofmed after failing the initial attempt.
		/// </summary>
		public long RetryCount
		{
			get { return currentRetry ; }
		}

		/// <summary>
		/// Total time spent on EACH AtomicOperation
		/// </summary>
		public TimeSpan ElapsedTime
		{
			get { return operationFinished-operationStarted ; }
		}

		/// <summary>
		/// Specifies a bounded set of retries that a resilient operation will
		/// use to achieve success.
		/// </summary>
		/// <param name="maxRetries">The number of TOTAL retries an operation may perform</param>
		/// <param name="delayBeforeRetry">The time BETWEEN retries </param>
		/// <param name="operations">The operations to perform</param>
		public BoundedResilientOperation( long maxRetries, TimeSpan delayBeforeRetry, params AtomicOperation [] operations ):base(operations)
		{
			this.maxRetries = maxRetries ;
			this.retryDelay= delayBeforeRetry ;
		}

		/// <summary>
		/// Specifies a bounded set of retries that a resilient operation will
		/// use to achieve success.  EACH operation will participate in having a TIME BOUND
		/// for retries.
		/// </summary>
		/// <param name="maxTimePerOperation">The total time that all operations will take, overall</param>
		/// <param name="delayBetweenOperations">the time BETWEEN retries in each operation</param>
		/// <param name="operations">The operations to perform</param>
		public BoundedResilientOperation( TimeSpan maxTimePerOperation, TimeSpan delayBetweenOperations, params AtomicOperation [] operations ):base(operations)
		{
			// maxRetries stays zero here, so retries are bounded by time alone.
			this.maxTimePerOperation = maxTimePerOperation ;
			this.retryDelay = delayBetweenOperations ;
		}

		protected override void PerformOperation(object input, AtomicOperation operation)
		{
			// The retry counter and the clock restart for each operation, so each operation gets
			// its own full budget.
			currentRetry = 0;
			operationStarted = DateTime.UtcNow ;
		
			do
			{
				// this will set the members succeeds and result
				base.PerformOperation (input, operation);

				if (this.Succeeded) // no need to retry, it didnt need too
				{
					// the operation was performed successfully
					this.operationFinished = DateTime.UtcNow;
					break;
				}

				// The time check runs after the attempt but before sleeping, so total time can
				// exceed the bound by one attempt plus nothing else; the delay is never slept once
				// the bound is passed.
				TimeSpan elapsedTime = DateTime.UtcNow - this.operationStarted;
				bool exceedsMaxWait = elapsedTime > maxTimePerOperation;
				if (exceedsMaxWait) // we've exceeded our total wait time
				{
					this.operationFinished = DateTime.UtcNow;
					break; // exit the loop, we've exceeded our allowable time
				}
				// Sleeping happens even before the final allowed retry fails the loop test, so a
				// failed last attempt still waits retryDelay before giving up. With
				// TimeSpan.MaxValue as the time bound and maxRetries 0, a failing operation
				// repeats indefinitely.
				Thread.Sleep(this.retryDelay);
				// With maxRetries 3 the operation runs up to 3 times in total: attempts at
				// currentRetry 0, 1 and 2.
				currentRetry++;
			}while (this.maxRetries == 0 || this.currentRetry < this.maxRetries);
			// Every way out of the loop comes here, the retry count too.
			this.operationFinished = DateTime.UtcNow;
		}

		public static object Execute( int retries, TimeSpan retryDelay, object input, params AtomicOperation [] operations )
		{
			// A retries value of 0 means unlimited retries with no time bound, since this
			// constructor leaves maxTimePerOperation at TimeSpan.MaxValue.
			BoundedResilientOperation ro = new BoundedResilientOperation(retries,retryDelay,operations) ;
			ro.Execute(input) ;
			if( ro.Succeeded )
				return ro.Result ;
			return null ;
		}

		public override String ToString()
		{
			String[] parameterizedValues = new String[]{
					"Succeeded=" + Succeeded,
					"Result=" + Result,
					"SuccessfulOperationIndex=" + SuccessfulOperationIndex,
					"LastException=" + LastEception,
					"RetryCount=" + RetryCount,
					"ElapsedTime=" + ElapsedTime,
					"maxRetries=" + maxRetries,
					"maxTimePerOperation=" + maxTimePerOperation,
					"operationStarted="        + operationStarted,
					"operationFinished="       + operationFinished} ;
            return string.Format("{0}({1})", this.GetType().Name, string.Join(",", parameterizedValues));
		}

		
	}
}
