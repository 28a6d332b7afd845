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
			bool flag = false;

			if (lhs == rhs) 
			{
				flag = true;
			} 
			else if (lhs is ICollection && rhs is ICollection) 
			{
				flag = AreEqual((ICollection)lhs, (ICollection)rhs);
			}
			else if (lhs is ICollection ^ rhs is ICollection) 
			{
				flag = false;
			}
			else if (lhs != null && rhs != null) 
			{
				flag = lhs.Equals(rhs);
			}


			return flag;
		}

		//-----------------------------------------------------------------
		private static bool AreEqual(ICollection lhs, ICollection rhs) 
		{
			bool flag = true;
			if (lhs.Count != rhs.Count) 
			{
				flag = false;
			}
			else 
			{
				// Each lhs item takes its match out of a copy of rhs, so repeats count too.
				ArrayList rest = new ArrayList(rhs);
				foreach (object o in lhs) 
				{
					if (!Contains(o, rest)) 
					{
						flag = false;
						break;
					}
				}
			}
			return flag;

		}

		//-----------------------------------------------------------------
		// Takes the item that matches out of rhs, so it matches only once.
		private static bool Contains(object lhsItem, IList rhs) 
		{
			bool flag = false;
			foreach (object o in rhs) 
			{
				if (AreEqual(lhsItem, o)) 
				{
					flag = true;
					rhs.Remove(o);
					break;
				}
			}
			return flag;

		}


	}
}
