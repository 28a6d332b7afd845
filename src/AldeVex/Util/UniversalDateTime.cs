/*
 * Keeps one DateTime meant to be in UTC and exchanges it as text in the fixed pattern
 * yyyy-MM-ddTHH:mm:ss.fffffffZ, with seven fractional digits and a literal T and Z. FromLocalTime
 * converts with ToUniversalTime. FromUtcTime and the protected constructor store the value
 * unchanged.
 */
using System;
using System.Globalization;

namespace AldeVex.Util
{
    public class UniversalDateTime
    {
        private DateTime mDateTime;

        public static UniversalDateTime FromLocalTime(DateTime localTime)
        {
            return new UniversalDateTime(localTime.ToUniversalTime());
        }

        public static UniversalDateTime FromUtcTime(DateTime utcTime)
        {
            return new UniversalDateTime(utcTime);
        }

        public static UniversalDateTime UtcNow
        {
            get
            {
                // Just an alias for FromUtcTime but without waiting for a UTC DT
                return new UniversalDateTime();
            }
        }

        protected UniversalDateTime(DateTime utcTime)
        {
            this.mDateTime = utcTime;
        }

        public UniversalDateTime()
        {
            this.mDateTime = DateTime.UtcNow;
        }

        public DateTime UtcDateTime
        {
            get
            {
                return this.mDateTime;
            }
        }

        public string UniversalDateTimeString
        {
            get
            {
                return this.mDateTime.ToString(FORMAT);
            }

            set
            {
                // ParseExact throws FormatException unless the text matches the pattern exactly,
                // including all seven fractional digits.
                this.mDateTime = DateTime.ParseExact(value, FORMAT, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AdjustToUniversal);
            }
        }

        private static string FORMAT = @"yyyy-MM-ddTHH:mm:ss.fffffffZ";
    }
}
