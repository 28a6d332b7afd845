namespace AldeVex.Util
{
	//---------------------------------------------------------------------
	using System;
	using System.Collections;

	//---------------------------------------------------------------------
	/// <summary>
	/// EquivalencyChecker class.
	/// </summary>
	public class EquivalencyChecker
	{
		//-----------------------------------------------------------------
		public static bool AreEqual(object lhs, object rhs) 
		{
			// Collections are compared by contents in any order, recursing into nested
			// collections. Everything else goes through Equals.
			bool equal = false;

			// Reference equality covers two nulls and the same instance. Past this branch at most
			// one side can be null.
			if (lhs == rhs) 
			{
				equal = true;
			} 
			else if (lhs is ICollection && rhs is ICollection) 
			{
				equal = AreEqual((ICollection)lhs, (ICollection)rhs);
			}
			else if (lhs is ICollection ^ rhs is ICollection) 
			{
				// Exactly one side is a collection, so the result is false even if Equals on the
				// other would say otherwise.
				equal = false;
			}
			else if (lhs != null && rhs != null) 
			{
				equal = lhs.Equals(rhs);
			}


			return equal;
		}

		//-----------------------------------------------------------------
		private static bool AreEqual(ICollection lhs, ICollection rhs) 
		{
			bool equal = true;
			if (lhs.Count != rhs.Count) 
			{
				equal = false;
			}
			else 
			{
				// Each lhs item takes its match out of a copy of rhs, so repeats count too.
				ArrayList rest = new ArrayList(rhs);
				foreach (object o in lhs) 
				{
					if (!Contains(o, rest)) 
					{
						equal = false;
						break;
					}
				}
			}
			return equal;

		}

		//-----------------------------------------------------------------
		// Takes the item that matches out of rhs, so it matches only once.
		private static bool Contains(object lhsItem, IList rhs) 
		{
			bool found = false;
			foreach (object o in rhs) 
			{
				if (AreEqual(lhsItem, o)) 
				{
					found = true;
					// Removing inside the foreach is possible only because the loop breaks right
					// after.
					rhs.Remove(o);
					break;
				}
			}
			return found;

		}


	}
}
