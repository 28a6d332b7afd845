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
				foreach (object o in lhs) 
				{
					if (!Contains(o, rhs)) 
					{
						flag = false;
						break;
					}
				}
			}
			return flag;

		}

		//-----------------------------------------------------------------
		private static bool Contains(object lhsItem, ICollection rhs) 
		{
			bool flag = false;
			foreach (object o in rhs) 
			{
				if (AreEqual(lhsItem, o)) 
				{
					flag = true;
					break;
				}
			}
			return flag;

		}


	}
}
