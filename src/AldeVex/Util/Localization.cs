namespace AldeVex.Util
{
	//---------------------------------------------------------------------
	using System;
	using System.IO;
    using System.Globalization;
    using System.Text.RegularExpressions;

	/// <summary>
	/// Summary description for Localization.
	/// </summary>
	public class Localization
	{
		// exact time format for video offline
		public const string ExactTimeFormat = "yyyyMMdd.HHmmss.fff";
	
		// common time range for video offline recordings
		public static readonly DateTime CommonMinDateTime = new DateTime(0, DateTimeKind.Utc);
		/// <summary>
		/// This is the last millisecond of year 9999, just below DateTime.MaxValue.
		/// </summary>
		public static readonly DateTime CommonMaxDateTime = new DateTime(9999, 12, 31, 23, 59, 59, 999, DateTimeKind.Utc);

        public static DateTime ParseAviFileName(string fname)
        {
            // First looks for exactly one "{...}" holding as many characters as ExactTimeFormat,
            // which is 19. Failing that, the whole file name without extension is parsed.
            // Otherwise CommonMinDateTime is returned.
            string format = ExactTimeFormat;
            bool parseResult = false;
            DateTime fileTimestampNew;
            try
            {
                // try to parse a timestamp from between { }
                MatchCollection mc = Regex.Matches(fname, @"\{.{" + format.Length + @"}\}");
                if (1 != mc.Count)
                    throw new Exception();
                string dateTimeString = mc[0].Value;
                dateTimeString = dateTimeString.TrimStart('{');
                dateTimeString = dateTimeString.TrimEnd('}');
                fileTimestampNew = ParseDateTimeString(dateTimeString, format);
                parseResult = true;
            }
            catch
            {
                fileTimestampNew = CommonMinDateTime;
                parseResult = false;
            }

            if (parseResult)
                return fileTimestampNew;

            // try to parse the time assuming the separators
            try
            {
                string dateTimeString = Path.GetFileNameWithoutExtension(fname);
                fileTimestampNew = ParseDateTimeString(dateTimeString, format);
            }
            catch
            {
                fileTimestampNew = CommonMinDateTime;
                parseResult = false;
            }
            return fileTimestampNew;
        }

        public static DateTime ParseDateTimeString(string s, string format)
        {
            DateTimeFormatInfo dateTimeFormatInfo = new DateTimeFormatInfo();
            dateTimeFormatInfo.FullDateTimePattern = format;
            // A new DateTimeFormatInfo uses the invariant culture, and "F" maps to the custom
            // pattern, so input must match the format exactly whatever the machine's culture.
            return DateTime.ParseExact(s, "F", dateTimeFormatInfo);
        }

		
        /// <summary>
        /// Convert a TimeSpan (difference) into a format representation of an
        /// absolute date and time -- useful for converting a length of time
        /// into a format that represents that length of time.  The format
        /// must be a .NET DateTime-compatible format.  See .NET SDK DateTime
        /// for more details.
        /// </summary>
        public static string TimeSpanToString(TimeSpan ts, string format)
        {
            // Adding to MinValue makes the span a time on day 1 of year 1. "HH:mm:ss" shows spans
            // under a day: a 26-hour span shows "02:00:00". A negative span throws.
            return (DateTime.MinValue + ts).ToString(format);
        }

    }
}
