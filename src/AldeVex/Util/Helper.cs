namespace AldeVex.Util
{
	//---------------------------------------------------------------------
	using System;
    using System.IO;
    using System.Text;
	using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Globalization;
    using System.Security.Cryptography;

	/// <summary>
	/// Various helper functions.
	/// </summary>
	public class Helper 
	{
		/// <summary>
		/// epsilon
		/// </summary>
		public const double EPSILON = 1e-07;
		
		//-----------------------------------------------------------------
		// String manipulation
		public static string[] SplitAndTrim(string stringToSplit, params char[] separator)
		{
			// Split keeps empty entries, so "1,,2" gives three items with "" in the middle.
			string[] retVal = stringToSplit.Split(separator);
			for (int i=0; i<retVal.Length; i++) 
			{                
				retVal[i] = retVal[i].Trim();                
			}
			return retVal;
		}
		//-----------------------------------------------------------------
		// reading tokens
		public static int[] ReadInts(string str, int n)
		{
            string[] buf = SplitAndTrim(str, ',');
			// The count must match n exactly. "1, 2, 3" with n = 2 throws rather than being cut
			// short.
			if (null == buf || n != buf.Length) 
				throw new Exception(string.Format("Reading ints from {0}",str));

			
			int[] rints = new int[n];

            int i;
			for (i=0; i<n; i++) 
			{
				rints[i] = Convert.ToInt32(buf[i]);
			}            
			return rints;
		}

		//-----------------------------------------------------------------
		// read n doubles from comma separated line
		public static double[] ReadDoubles(string str, int n)
		{
			string[] buf = SplitAndTrim(str, new char[] {','});
			if (null == buf || n != buf.Length) 
				throw new Exception(string.Format("Reading doubles from {0}",str));

			
			double[] doubles = new double[n];

            int i;
			for (i=0; i<n; i++) 
			{
				// Parsed with the current culture's number format.
				doubles[i] = Convert.ToDouble(buf[i]);
			}

			return doubles;
		}

		//-----------------------------------------------------------------
		// read bool
		public static bool ReadBool(string val)
		{
			// Only "true" and "false" in any letter case are accepted. "1" or "yes" throws.
			switch (val.ToLower())
			{
				case "true" : return true;
				case "false": return false;
				default     : throw new Exception("Illegal boolean value: " + val);
			}
		}     
		
		//-----------------------------------------------------------------
		public static string[] ReadLineFromFile(StreamReader file)
		{
			string line;
			// Returns the next meaningful line as a two-item key and value array, or null at end
			// of stream. Lines that are blank or start with '#' after trimming are skipped. A
			// value holding a colon, such as "t: 12:30", splits into three parts and throws.
			while (null != (line = file.ReadLine()))
			{
				// trim lightspace
				line = line.Trim();

				// ignore empty/comment line
				if (line.Length == 0 || '#' == line[0]) continue;

				// break line in two
				string[] lines = Helper.SplitAndTrim(line, new char[] {':'});

				if (null != lines) 
				{
					if (2 != lines.Length) 
						throw new Exception("Not column separated line: " + line);

					return lines;
				}
			}

			return null;
		}
		
		//-----------------------------------------------------------------
		public static string AddExtension(string filename, string extension)
		{
            FileInfo fi = new FileInfo(filename);

			// Extension is empty when the name has no dot. "report" with ".txt" becomes
			// "report.txt", while "report.csv" is returned unchanged.
			if (fi.Extension.Length > 0) 
			{
				return filename;
			}
			return filename + extension;
		}

		//-----------------------------------------------------------------
		public static string RemoveExtension(string filename)
		{
			int pos = filename.LastIndexOf('.');
			// pos > 0 keeps a name that only starts with a dot, such as ".hidden", whole.
			if (pos > 0) 
			{
				return filename.Substring(0,pos);
			}
			return filename;
		}

		//-----------------------------------------------------------------
		public static string ConvertStringCollectionToString(StringCollection collection)
		{
			// An empty collection gives "". Items are joined with ", ".
			string retVal = "";
			bool first = true;
			foreach (string s in collection) 
			{
				if (first) first = false;
				else retVal += ", ";
				retVal += s;
			}
			return retVal;
		}

        /// <summary>
        /// Constructs a single string from the key=value pairs of a dictionary using a separator between each one.
        /// </summary>
        /// <param name="separator">The separator to place between each element of the dictionary.</param>
        /// <param name="dict">The dictionary whose entries are concatenated.</param>
        public static string Join(string separator, IDictionary dict)
        {
            if (null == dict)
                return string.Empty;
            if (0 == dict.Count)
                return string.Empty;

            // Null keys and values are written as "<null>". For example a=1, b=null joined with
            // "&" gives "a=1&b=<null>", in dictionary enumeration order.
            string[] strings = new string[dict.Keys.Count];
            int i = 0;
            foreach (object key in dict.Keys)
            {
                string keyStr = key == null ? "<null>" : key.ToString();
                string valStr = dict[key] == null ? "<null>" : dict[key].ToString();
                strings[i++] = keyStr + "=" + valStr;
            }
            
            return string.Join(separator, strings);
        }

        /// <summary>
        /// Constructs a single string from a list of objects using a separator between each one.
        /// </summary>
        /// <param name="separator">The separator to place between each element of the list.</param>
        /// <param name="list">The list of objects to concatenate.</param>
        public static string Join(string separator, IList list)
        {
            if (null == list)
                return string.Empty;
            if (0 == list.Count)
                return string.Empty;

            string[] strings = new string[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                strings[i] = list[i] == null ? "<null>" : list[i].ToString();
            }

            return string.Join(separator, strings);
        }
		
		/// <summary>
		/// Converts an array to a string.  Format is:
		/// (list item 1, list item 2, ...)
		/// </summary>
		/// <param name="list">An ICollection to convert to a string.</param>
		/// <returns>Returns a string representing ICollection.</returns>
		public static string ConvertArrayToString (ICollection list)
		{
            StringBuilder sb = new StringBuilder();
            foreach (object o in list)
            {
                // A null item throws here.
                sb.Append(o.ToString());
                sb.Append(", ");
            }
            // TrimEnd strips every trailing comma and space, not just the final separator. An item
            // that itself ends in ',' or ' ' loses those characters too.
            return sb.ToString().TrimEnd(", ".ToCharArray());
		}

		//-----------------------------------------------------------------
		public static string ToTitleCase(string s)
		{
			// The invariant culture makes the result the same on every machine. Lowering first is
			// needed because ToTitleCase leaves all-capital words alone, so "HELLO WORLD" becomes
			// "Hello World" only after it.
			CultureInfo cultureInfo = new CultureInfo("");
			return cultureInfo.TextInfo.ToTitleCase(s.ToLower());			
		}

		//-----------------------------------------------------------------
		public static string CutBeforeUnderscore(string s)
		{
			// Only the first underscore counts, so "a_b_c" gives "b_c". Without an underscore the
			// input comes back unchanged.
			int pos = s.IndexOf('_');
			if (pos < 0) return s;
			return s.Substring(pos+1,s.Length - pos - 1);
		}

		//-----------------------------------------------------------------
		// Equal tests
		//-----------------------------------------------------------------
		public static bool IsEqual(ArrayList v1, ArrayList v2)
		{
			if (null == v1 && null == v2) return true;

			// v1 typecast assumes that the size of v2 is also of this type
			if (null == v1 || null == v2 || v1.Count != v2.Count) return false;

            // Each item of v1 takes one equal item out of a copy of v2, so repeats count too.
            ArrayList rest = new ArrayList(v2);
            // Order is ignored and repeats must match in number: [1,1,2] against [1,2,2] is false.
            for (int i = 0; i < v1.Count; i++)
            {
                if (!rest.Contains(v1[i]))
                    return false;
                rest.Remove(v1[i]);
            }

			return true;
		}

        //-----------------------------------------------------------------
        // Compare two arrays of the same type where their types are
        // not known at compile time.
        public static bool IsEqual(Array a1, Array a2)
        {
            if (null == a1 && null == a2) return true;

            // v1 typecast assumes that the size of v2 is also of this type
            if (null == a1 || null == a2) return false;

            if (a1.Length != a2.Length) return false;

            // Elements are compared in order through ObjectEquals. Nested arrays inside compare by
            // reference.
            for (int i = 0; i < a1.Length; i++)
            {
                if (!ObjectEquals(a1.GetValue(i), a2.GetValue(i)))
                    return false;
            }

            return true;
        }

        // epsilon
		public static bool IsEqual(double v1, double v2)
		{
			// The tolerance is absolute, not relative: 1.00000005 equals 1.0, but 1e9 and 1e9+1
			// differ.
			return Math.Abs(v1 - v2) < EPSILON;
		}

		//-----------------------------------------------------------------
		public static bool IsEqual(double[] a1, double[] a2) 
		{
			if (null == a1 && null == a2) return true;

			// v1 typecast assumes that the size of v2 is also of this type
			if (null == a1 || null == a2) return false;

			if (a1.Length != a2.Length) return false;

			for (int i=0; i<a1.Length; i++) 
			{
				if (!IsEqual(a1[i], a2[i])) return false; // epsilon
			}
			return true;            
		}

		//-----------------------------------------------------------------
		public static bool IsEqual(double[][] a1, double[][] a2) 
		{
			if (null == a1 && null == a2) return true;

			// v1 typecast assumes that the size of v2 is also of this type
			if (null == a1 || null == a2) return false;

			if (a1.Length != a2.Length) return false;

			for (int i=0; i<a1.Length; i++) 
			{
				if (!Helper.IsEqual(a1[i], a2[i])) return false; // epsilon
			}
			return true;            
		}
        
		//-----------------------------------------------------------------
		public static bool IsEqual(double[,] a1, double[,] a2) 
		{
			if (null == a1 && null == a2) return true;

			// v1 typecast assumes that the size of v2 is also of this type
			if (null == a1 || null == a2) return false;

			if (a1.GetLength(0) != a2.GetLength(0)) return false;
			if (a1.GetLength(1) != a2.GetLength(1)) return false;



			// Columns run in the outer loop. The order does not change the result.
			for (int i=0; i<a1.GetLength(1); i++) 
			{
				for (int j=0; j<a1.GetLength(0); j++) 
				{
					if (!Helper.IsEqual(a1[j,i], a2[j,i])) return false; // epsilon
				}
			}
			return true;            
		}

		//-----------------------------------------------------------------
		public static StringCollection SplitByPrefix(string s, string prefix, bool prependPrefix)
		{
			StringCollection sc = new StringCollection();

			int lastPos = 0;
			int pos = 0;

			while (lastPos != -1) 
			{
				// The first prefix.Length characters of s are skipped as if they were a prefix.
				// "#a#bc" with "#" gives "a" and "bc", or "#a" and "#bc" with prependPrefix.
				pos = s.IndexOf(prefix, lastPos + prefix.Length);

				string substring;

				if (-1 == pos)
				{
					substring = s.Substring(lastPos + prefix.Length);
				}
				else
				{
					substring = s.Substring(lastPos + prefix.Length, pos - lastPos - prefix.Length);
				}

				if (prependPrefix) substring = prefix + substring;

				sc.Add (substring);
				lastPos = pos;
			}

			return sc;
		}

        public static IList CollapseLinearDuplicates(IList list)
        {
            object last = null;
            IList retval = new ArrayList();
            foreach (object current in list)
            {
                // Only adjacent repeats collapse: [a,a,b,a] gives [a,b,a]. The Count test lets a
                // leading null be added.
                if (retval.Count == 0 || !object.Equals(last, current))
                {
                    retval.Add(current);
                    last = current;
                }
            }
            return retval;
        }

        /// <summary>
        /// Checks if two objects are equal allowing for nulls within the objects.
        /// </summary>
        /// <param name="a">The first of two objects to test.</param>
        /// <param name="b">A second object to test against the first.</param>
        /// <returns>Returns true iff the objects are equal.  Returns true if the objects
        /// are both null, and false if only one of them is null.</returns>
        public static bool ObjectEquals(object a, object b)
        {
            if (a == null && b == null)
                return true;
            if (a == null || b == null)
                return false;
            return a.Equals(b);
        }

        public static int GetNumberOfDays(DateTime start, DateTime end)
        {
            // Start is moved to hour 0 of its day and end to hour 23 of its day, with minutes
            // kept, and whole days are counted. Day 1 at 15:00 to day 3 at 09:00 spans 2 days 23
            // hours, giving 2. The same day gives 0.
            return (int)(end.Add(TimeSpan.FromHours(23 - end.Hour))
                            - start.Add(TimeSpan.FromHours(-1 * start.Hour))).TotalDays;
        }
		
	}
}
