using System;
using System.Collections;

namespace Util
{
	/// <summary>
	/// ReducingList is an <see cref="ArrayList">ArrayList</see>
	/// that has a maximum number of elements, and whose elements
	/// can be "reduced" to a single value.
	/// </summary>
	/// <remarks>
	/// <para>
	/// By default, there is no limit to the number of elements
	/// in a ReducingList.  The limit may be set using the
	/// <see cref="MaxElements"/> property.
	/// </para>
	/// <para>
	/// If you add elements that would cause the list to exceed
	/// its maximum size, the list will "forget" either the
	/// beginning or the end of the list depending on how you
	/// added the elements.  That is, if you add an element to
	/// the end of the list, the list will truncate off the first
	/// (oldest) element.  If you add to the beginning, the last
	/// (newest) element is dropped.  Should you choose to insert
	/// an element in the middle of the list, and thus exceed the
	/// maximum size (which fortunately is a rare event), the
	/// list will truncate off the last element.
	/// </para>
	/// <para>
	/// You can call the
	/// <see cref="GetValue()"/> method to "reduce" the elements
	/// of the list to a single value through a reducing
	/// function.  For instance, you could build a
	/// ReducingList containing many functions and find the average,
	/// or find the maximum value, through a single method call.
	/// </para>
	/// <para>
	/// Every new reducing function creates a new list - i.e.
	/// there is no way to "change" the reducing function once
	/// it's been set.  This eliminates the need to synchronize
	/// access or to handle a partially computed <see cref="GetValue()"/>
	/// values.  A ReducingList's <see cref="GetValue()"/> method
	/// results represent the value based on list contents
	/// at a given point in time, and no matter what you
	/// do to alter the ReducingList, those will still be
	/// the same results.  It's kind of cool - it's like
	/// copy-on-write at the reducing function level.  The
	/// original <see cref="GetValue()"/> results only go
	/// away when they are no longer referenced.
	/// </para>
	/// </remarks>
	public class ReducingList : CollectionBase, ICloneable
	{
		/// <summary>
		/// <para>
		/// A <see cref="ReducingList.Reduce">ReducingList.Reduce</see> is a function
		/// that returns the "reduced" value of a list
		/// of IComparable objects.
		/// </para>
		/// <para>
		/// <example>
		/// Example implementation of a ReducingList.Reduce function that
		/// averages a list of elements:
		/// <code>public static IComparable Average( IComparable[] values )
		/// {
		/// 	int numVals = values.Length;
		/// 	if ( numVals == 0 )
		/// 	{
		/// 		throw new ArgumentException( "Values collection is empty" );
		/// 	}
		/// 	int sum = 0;
		/// 	foreach ( int val in values )
		/// 	{
		/// 		sum += val;
		/// 	}
		/// 	return sum / numVals;
		/// }</code>
		/// </example>
		/// </para>
		/// <para>
		/// Note: There are several strongly type reduce functions
		/// built into ReducingList, such as <see cref="ReducingList.AverageInt32"/>,
		/// <see cref="ReducingList.AverageSingle"/> and <see cref="ReducingList.AverageDouble"/>.
		/// </para>
		/// </summary>
		public delegate IComparable Reduce( IComparable[] values );

		/// <summary>
		/// <para>
		/// A built-in <see cref="Reduce" /> function for averaging
		/// the Int32 values in a ReducingList.
		/// </para>
		/// <para>
		/// The values <b>must</b> be Int32 types.
		/// </para>
		/// </summary>
		public static IComparable AverageInt32( IComparable[] values )
		{
			// Throwing on empty input keeps the division below from dividing by zero.
			int numVals = values.Length;
			if ( numVals == 0 )
			{
				throw new ArgumentException( "Values collection is empty" );
			}
			int sum = 0;
			// Each element is unboxed as Int32, so any other boxed type throws
			// InvalidCastException here.
			foreach ( int val in values )
			{
				sum += val;
			}
			// This is integer division, so the mean truncates toward zero; for example, 1, 2 and 2
			// average to 1.
			return sum / numVals;
		}
		/// <summary>
		/// <para>
		/// A built-in <see cref="Reduce" /> function for averaging
		/// the Single values in a ReducingList.
		/// </para>
		/// <para>
		/// The values <b>must</b> be Single types.
		/// </para>
		/// </summary>
		public static IComparable AverageSingle( IComparable[] values )
		{
			int numVals = values.Length;
			if ( numVals == 0 )
			{
				throw new ArgumentException( "Values collection is empty" );
			}
			float sum = 0;
			// The unbox must match exactly; a boxed Int32 or Double here throws
			// InvalidCastException.
			foreach ( float val in values )
			{
				sum += val;
			}
			return sum / numVals;
		}
		/// <summary>
		/// <para>
		/// A built-in <see cref="Reduce" /> function for averaging
		/// the Double values in a ReducingList.
		/// </para>
		/// <para>
		/// The values <b>must</b> be Double types.
		/// </para>
		/// </summary>
		public static IComparable AverageDouble( IComparable[] values )
		{
			int numVals = values.Length;
			if ( numVals == 0 )
			{
				throw new ArgumentException( "Values collection is empty" );
			}
			double sum = 0;
			// The unbox must match exactly; a boxed Int32 or Single here throws
			// InvalidCastException.
			foreach ( double val in values )
			{
				sum += val;
			}
			return sum / numVals;
		}

		/// <summary>
		/// Constructs and returns a new ReducingList that computes average
		/// of numeric values of Int32s.
		/// </summary>
		public static ReducingList CreateAveragingInt32List()
		{
			return new ReducingList( new Reduce( AverageInt32 ) );
		}
		/// <summary>
		/// Constructs and returns a new ReducingList that computes average
		/// of numeric values of Singles.
		/// </summary>
		public static ReducingList CreateAveragingSingleList()
		{
			return new ReducingList( new Reduce( AverageSingle ) );
		}
		/// <summary>
		/// Constructs and returns a new ReducingList that computes average
		/// of numeric values of Doubles.
		/// </summary>
		public static ReducingList CreateAveragingDoubleList()
		{
			return new ReducingList( new Reduce( AverageDouble ) );
		}

		/// <summary>
		/// This defaults to int.MaxValue through the constructor, which in practice means no limit.
		/// </summary>
		private int mMaxElements;
		/// <summary>
		/// Sets and returns the maximum number of elements
		/// held by the ReducingList.
		/// </summary>
		/// <remarks>
		/// If set to a value less than the number of elements,
		/// then this will remove some and reset the ReducingList
		/// value.
		/// </remarks>
		public int MaxElements
		{
			get { return mMaxElements; }
			set
			{
				if ( value < 1 )
				{
					throw new ArgumentOutOfRangeException( "Minimum MaxElements is 1" );
				}
				if ( value < Count )
				{
					// Clears the cached value before trimming, because removing elements through
					// InnerList bypasses OnRemove.
					Reset();
					int numToRemove = Count - value;
					// Trims from the front, so the oldest elements go and the newest value
					// elements remain.
					for ( int ctr = 0; ctr < numToRemove; ctr++ )
					{
						InnerList.RemoveAt( 0 );
					}
				}
				mMaxElements = value;
			}
		}
		
		private Reduce mReducer;
		private IComparable mValue;
		
		/// <summary>
		/// Constructs a new ReducingList that can have an infinite number
		/// of elements.
		/// </summary>
		/// <param name="reducer">The <see cref="Reduce"/> function which will
		/// reduce the elements to a single value.</param>
		public ReducingList( Reduce reducer )
		{
			mReducer = reducer;
			// This goes through the setter so the minimum-of-1 check applies; with Count 0 nothing
			// is trimmed.
			MaxElements = int.MaxValue;
		}
		
		/// <summary>
		/// <para>
		/// Reduces the elements in the list using its <see cref="Reduce"/>
		/// function. Cache's return value, and uses cached value next
		/// call to this method.
		/// </para>
		/// <para>
		/// Note: Cached value is only cleared when you perform an
		/// operation that affects the contents of the list, such as
		/// an add or remove.
		/// </para>
		/// </summary>
		/// <returns>The reduced value of the list.</returns>
		/// <exception cref="InvalidOperationException">If the list is empty.</exception>
		public IComparable GetValue()
		{
			if ( Count == 0 )
			{
				throw new InvalidOperationException( "Unable to compute value with no elements" );
			}
			// A null mValue means nothing is cached, so a reducer that returns null is called
			// again on every request.
			if ( mValue == null )
			{
				// The reducer receives a snapshot array, so it cannot alter the list's contents.
				mValue = mReducer( ToArray() );
			}
			return mValue;
		}
		
		/// <summary>
		/// The explicit interface member returns the strongly typed Clone below.
		/// </summary>
		object System.ICloneable.Clone()
		{
			return Clone();
		}
		
		public ReducingList Clone()
		{
			ReducingList newList = new ReducingList( mReducer );
			newList.MaxElements = mMaxElements;
			// This copies element references into the new list's storage without going through
			// OnInsert.
			newList.InnerList.AddRange( InnerList );
			return newList;
		}

		/// <summary>
		/// Gets and sets an element in the list.
		/// </summary>
		/// <param name="index">Index of element to get or set.</param>
		/// <returns>IComparable object at that index.</returns>
		public IComparable this[ int index ]
		{
			get { return ( IComparable )List[ index ]; }
			set { List[ index ] = value; }
		}
		
		/// <summary>
		/// Adds an element to the end of the list.  If the list already is
		/// at <see cref="MaxElements"/>, it will throw away the first
		/// element before adding this one.
		/// </summary>
		/// <param name="obj">Element to add.</param>
		/// <returns>Index of element.</returns>
		public int Add( IComparable obj )
		{
			return List.Add( obj );
		}
		/// <summary>
		/// Inserts an element into the list at a given index.  The
		/// list will truncate off elements if too many are in it.
		/// </summary>
		/// <param name="index">Index to insert element.</param>
		/// <param name="obj">Element to insert.</param>
		public void Insert( int index, IComparable obj )
		{
			// An index equal to Count appends; on a full list OnInsert drops the oldest element
			// first, after which that index would lie past the end.
			if ( index == Count )
			{
				List.Add( obj );
				return;
			}
			List.Insert( index, obj );
		}
		/// <summary>
		/// Returns an array containing all the elements.
		/// </summary>
		public IComparable[] ToArray()
		{
			return ( IComparable[] )InnerList.ToArray( typeof( IComparable ) );
		}
		
		/// <summary>
		/// Runs before the element is placed, so making room here keeps Count from exceeding
		/// mMaxElements.
		/// </summary>
		protected override void OnInsert( int index, object obj )
		{
			Reset();
			if ( Count == mMaxElements )
			{
				// An index equal to Count means an append, so the front element is dropped; any
				// other position drops the last element.
				if ( index == Count )
				{
					// drop oldest
					InnerList.RemoveAt( 0 );
				}
				else
				{
					// drop newest
					InnerList.RemoveAt( Count - 1 );
				}
			}
		}

		protected override void OnSet( int index, object oldObj, object newObj )
		{
			Reset();
		}

		protected override void OnClear()
		{
			Reset();
		}

		protected override void OnRemove( int index, object obj )
		{
			Reset();
		}

		/// <summary>
		/// Every add, insert and set passes through here, so the list only ever holds IComparable
		/// elements.
		/// </summary>
		protected override void OnValidate( object obj )
		{
			base.OnValidate( obj );
			if ( !( obj is IComparable ) )
			{
				throw new ArgumentException( "Only IComparable objects are allowed" );
			}
		}
		
		private void Reset()
		{
			mValue = null;
		}
	}
}
