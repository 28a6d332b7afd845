using System;

namespace Util
{
	public class ResilientOperationEventArgs : EventArgs
	{
		/// <summary>
		/// Operation being executed.
		/// </summary>
		public AtomicOperation Operation;
		/// <summary>
		/// Index into operations represented by Operation.  If Operation represents
		/// a ResilientOperation, then this is the index of the inner operation.
		/// </summary>
		public int CurrentOperationIndex;
		/// <summary>
		/// Exception class if there was one, or null, if there was none.
		/// </summary>
		public Exception Exception;
		/// <summary>
		/// Input passed into outer-most Operation if we're executing
		/// something within a <see cref="ResilientOperation" />,
		/// otherwise it holds the Output of the operation represented
		/// directly by Operation; this is the list of results generated
		/// by each <see cref="AtomicOperation" /> in
		/// the <see cref="ResilientOperation" /> chain up to the
		/// point in execution that this event was posted.
		/// </summary>
		/// <remarks>
		/// <para>
		/// To outer-most operation is the one in which you called Execute().
		/// </para>
		/// </remarks>
		public object Input;

		/// <summary>
		/// Exception is left null, which marks an event without a failure.
		/// </summary>
		public ResilientOperationEventArgs( AtomicOperation operation, int currentIndex, object input ) : base()
		{
			Operation = operation;
			CurrentOperationIndex = currentIndex;
			Input = input;
		}
		
		public ResilientOperationEventArgs( AtomicOperation operation, int currentIndex, object input, Exception exception ) : base()
		{
			Operation = operation;
			CurrentOperationIndex = currentIndex;
			Exception = exception;
			Input = input;
		}
		
		public override string ToString()
		{
			// A null Operation.Target is shown as "<unknown>" rather than throwing.
			return String.Format( "Operation[{0}]={1}:{2}",
			                      CurrentOperationIndex,
			                      ( Operation.Target == null ) ? "<unknown>" : Operation.Target.ToString(),
			                      ( Exception == null ) ? "Failed" : Exception.ToString() );
		}
	}
}
