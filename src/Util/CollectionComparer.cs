/*
 * Compares two sequences position by position with Equals, whether they are lists or arrays. Two
 * nulls count as equal and exactly one null as different, both for the sequences and for their
 * elements. The ArrayList overload copies both lists to arrays and reuses the Array comparison.
 */
using System;
using System.Collections;
using System.Xml.Serialization;

namespace Util
{
	public class CollectionComparer
	{
		public static bool ContentsEqual(IList list1, IList list2)
		{
			if (list1 == null && list2 == null)
			{
				return true;
			}

			if ((list1 == null && list2 != null) || (list1 != null && list2 == null))
			{
				return false;
			}

			if (list1.Count != list2.Count)
			{
				return false;
			}

			for (int i=0; i<list1.Count; ++i)
			{
				if ((list1[i] == null && list2[i] != null) || (list1[i] != null && list2[i] == null))
				{
					return false;
				}

				if (list1[i] != null && !list1[i].Equals(list2[i]))
				{
					return false;
				}
			}

			return true;
		}

		public static bool ContentsEqual(Array array1, Array array2)
		{
			if (array1 == null && array2 == null)
			{
				return true;
			}

			if (array1 == null && array2 != null)
			{
				return false;
			}

			if (array1 != null && array2 == null)
			{
				return false;
			}

			if (array1.Length != array2.Length)
			{
				return false;
			}

			for (int i=0; i<array1.Length; i++)
			{
				if (!object.Equals(array1.GetValue(i), array2.GetValue(i)))
				{
					return false;
				}
			}

			return true;
		}

		public static bool ContentsEqual(ArrayList list1, ArrayList list2)
		{
			if (list1 == null && list2 == null)
			{
				return true;
			}

			if (list1 == null && list2 != null)
			{
				return false;
			}

			if (list1 != null && list2 == null)
			{
				return false;
			}

			// ToArray yields object[], which binds to the Array overload because Array is more
			// specific than IList.
			return ContentsEqual(list1.ToArray(), list2.ToArray());
		}
	}
}
