/*
 * Typed list of LineSegment built on CollectionBase. The indexer and Add cast through the untyped
 * inner List, so callers get LineSegment back without casting.
 */
namespace Util
{
	//---------------------------------------------------------------------
	using System;
	using System.Collections;

	/// <summary>
	/// A collection of LineSegments.
	/// </summary>
	[Serializable]
	public class LineSegmentCollection : CollectionBase
	{
		public LineSegmentCollection()
		{
		}

		public LineSegment this[int index]
		{
			get { return (LineSegment)this.List[index]; }  
			set { this.List[index] = value; } 
		}

		public void Add(LineSegment data)
		{
			this.List.Add(data);
		}

		/// <summary>
		/// Each item goes through List.Add, so CollectionBase's insert hooks run once per segment.
		/// </summary>
		public void AddRange(LineSegmentCollection collection)
		{
			foreach(LineSegment item in collection)
			{
				this.List.Add(item);
			}
		}

		public override string ToString()
		{
			return String.Format("Name: LineSegmentCollection; Size={0}",Count);
		}
	}
}
