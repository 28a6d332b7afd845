/*
 * Represents a data rate as one whole number of bits per second, so equality, ordering and hashing
 * all come down to comparing that number. The factory methods convert larger units down to bits,
 * using 8 between bits and bytes and 1024 for each prefix step. The unit properties reverse this
 * with right shifts, so each larger unit is rounded down. ToString and Parse use the same eight
 * unit tokens, so text of the form "number unit" can be read and written. Three helpers relate the
 * rate to a byte count and a time span.
 */
namespace AldeVex.Util {
    using System;

    [Serializable]
    public struct Bitrate {
        /// <summary>
        /// The only state; a default-constructed struct holds 0, the same value as Zero.
        /// </summary>
        private ulong mBitsPerSecond;
        public Bitrate(ulong bitsPerSecond) {
            this.mBitsPerSecond = bitsPerSecond;
        }

        public static Bitrate FromBitsPerSecond(ulong bitsPerSecond) {
            return new Bitrate(bitsPerSecond);
        }

        public static Bitrate FromBytesPerSecond(ulong bytesPerSecond) {
            return FromBitsPerSecond((bytesPerSecond * 8));
        }

        public static Bitrate FromKilobitsPerSecond(double kilobitsPerSecond) {
            // Every double-based factory ends up here, so 1 Mbps becomes 1024 * 1024 = 1048576
            // bps. Convert.ToUInt64 rounds to the nearest whole bit, with ties going to the even
            // number, so 1.5 kbps becomes 1536 bps. It throws OverflowException for results that
            // are negative or too large.
            return FromBitsPerSecond(Convert.ToUInt64(kilobitsPerSecond * 1024));
        }

        public static Bitrate FromKilobytesPerSecond(double kilobytesPerSecond) {
            return FromKilobitsPerSecond(kilobytesPerSecond * 8);
        }

        public static Bitrate FromMegabitsPerSecond(double megabitsPerSecond) {
            return FromKilobitsPerSecond(megabitsPerSecond * 1024);
        }

        public static Bitrate FromMegabytesPerSecond(double megabytesPerSecond) {
            return FromMegabitsPerSecond(megabytesPerSecond * 8);
        }

        public static Bitrate FromGigabitsPerSecond(double gigabitsPerSecond) {
            return FromMegabitsPerSecond(gigabitsPerSecond * 1024);
        }

        public static Bitrate FromGigabytesPerSecond(double gigabytesPerSecond) {
            return FromGigabitsPerSecond(gigabytesPerSecond * 8);
        }

        public static Bitrate Zero {
            get {
                return new Bitrate(0);
            }
        }

        public static Bitrate MaxValue {
            get {
                return new Bitrate(ulong.MaxValue);
            }
        }

        public ulong BitsPerSecond {
            get {
                return this.mBitsPerSecond;
            }
        }

        public ulong BytesPerSecond {
            get {
                // A shift divides by a power of two and drops the remainder. For example, 12000
                // bps gives 1500 Bps, but only 11 kbps, since 12000 / 1024 is about 11.7.
                return (this.BitsPerSecond >> 3);
            }
        }

        public ulong KilobitsPerSecond {
            get {
                return (this.BitsPerSecond >> 10);
            }
        }

        public ulong KilobytesPerSecond {
            get {
                // Built from the kilobit figure, which is already rounded down, so 12000 bps
                // becomes 11 kbps and then 1 kBps.
                return (this.KilobitsPerSecond >> 3);
            }
        }

        public ulong MegabitsPerSecond {
            get {
                return (this.KilobitsPerSecond >> 10);
            }
        }

        public ulong MegabytesPerSecond {
            get {
                return (this.MegabitsPerSecond >> 3);
            }
        }

        public ulong GigabitsPerSecond {
            get {
                return (this.MegabitsPerSecond >> 10);
            }
        }

        public ulong GigabytesPerSecond {
            get {
                return (this.GigabitsPerSecond >> 3);
            }
        }

        public static bool operator ==(Bitrate b1, Bitrate b2) {
            return (b1.BitsPerSecond == b2.BitsPerSecond);
        }

        public static bool operator !=(Bitrate b1, Bitrate b2) {
            return !(b1 == b2);
        }

        public static bool operator <(Bitrate b1, Bitrate b2) {
            return (b1.BitsPerSecond < b2.BitsPerSecond);
        }

        public static bool operator <=(Bitrate b1, Bitrate b2) {
            // Built from the < and == operators, so every comparison depends only on
            // BitsPerSecond.
            return ((b1 < b2) || (b1 == b2));
        }

        public static bool operator >(Bitrate b1, Bitrate b2) {
            return (b1.BitsPerSecond > b2.BitsPerSecond);
        }

        public static bool operator >=(Bitrate b1, Bitrate b2) {
            return ((b1 > b2) || (b1 == b2));
        }

        public override bool Equals(object value) {
            // A boxed Bitrate compares by value; null or a value of any other type gives false.
            if (value == null) {
                return false;
            }
            return ((value is Bitrate) && (this == ((Bitrate)(value))));
        }

        public override int GetHashCode() {
            // Hashes the same field that == compares, so equal rates get equal hash codes.
            return this.mBitsPerSecond.GetHashCode();
        }

        public override string ToString() {
            return this.ToString("bps");
        }

        public string ToString(string format) {
            string result;
            // Tokens are matched case-sensitively, so "kbps" and "kBps" select different units.
            // Any other string, including null, falls to the default branch and throws
            // FormatException.
            switch (format) {
                case "bps":
                    result = (this.BitsPerSecond.ToString() + " bps");
                    break;
                case "Bps":
                    result = (this.BytesPerSecond.ToString() + " Bps");
                    break;
                case "kbps":
                    result = (this.KilobitsPerSecond.ToString() + " kbps");
                    break;
                case "kBps":
                    result = (this.KilobytesPerSecond.ToString() + " kBps");
                    break;
                case "Mbps":
                    result = (this.MegabitsPerSecond.ToString() + " Mbps");
                    break;
                case "MBps":
                    result = (this.MegabytesPerSecond.ToString() + " MBps");
                    break;
                case "Gbps":
                    result = (this.GigabitsPerSecond.ToString() + " Gbps");
                    break;
                case "GBps":
                    result = (this.GigabytesPerSecond.ToString() + " GBps");
                    break;
                default:
                    throw new System.FormatException(format + " is not a valid format pattern for " + this.GetType().ToString());
            }
            return result;
        }

        // Getting the bitrate without knowing what the underlying format is for the Bitrate
        public static Bitrate Parse(string s) {
            string[] splits;
            ulong value;
            Bitrate result;
            // Splitting on a single space requires exactly one separator. "10  kbps" with two
            // spaces gives three parts and is rejected, and a null s throws NullReferenceException
            // here.
            splits = s.Split(new char[] { ' ' });
            if (2 != splits.Length) {
                throw new FormatException(s + " has an invalid format for " + typeof(Bitrate).ToString());
            }

            try {
                // Only whole non-negative numbers parse. For example, "1.5 kbps" fails ulong.Parse
                // and is reported as FormatException, the same as the other bad inputs.
                value = ulong.Parse(splits[0]);
            } catch {
                throw new FormatException(s + " has an invalid format for " + typeof(Bitrate).ToString());
            }
            // Output from ToString parses back, but not always to the same rate: 1536 bps written
            // as "1 kbps" parses to 1024 bps.
            switch (splits[1]) {
                case "bps":
                    result = FromBitsPerSecond(value);
                    break;
                case "Bps":
                    result = FromBytesPerSecond(value);
                    break;
                case "kbps":
                    result = FromKilobitsPerSecond(value);
                    break;
                case "kBps":
                    result = FromKilobytesPerSecond(value);
                    break;
                case "Mbps":
                    result = FromMegabitsPerSecond(value);
                    break;
                case "MBps":
                    result = FromMegabytesPerSecond(value);
                    break;
                case "Gbps":
                    result = FromGigabitsPerSecond(value);
                    break;
                case "GBps":
                    result = FromGigabytesPerSecond(value);
                    break;
                default:
                    throw new FormatException(s + " has an invalid format for " + typeof(Bitrate).ToString());
            }
            return result;
        }

        public static Bitrate GetBitrate(TimeSpan duration, ulong totalBytes) {
            // Uses floating-point division, so fractions of a second count. For example, 1000
            // bytes over 4 seconds gives 250 Bps, which is 2000 bps. A zero duration gives
            // infinity, and Convert.ToUInt64 then throws OverflowException.
            return FromBytesPerSecond(Convert.ToUInt64(totalBytes / duration.TotalSeconds));
        }

        public TimeSpan GetDuration(ulong bytesAvailable) {
            // Both operands are ulong, so the result is whole seconds, rounded down: 1000 bytes at
            // 300 Bps gives 3 seconds, not 3.33. A rate below 8 bps has a BytesPerSecond of 0 and
            // throws DivideByZeroException.
            return TimeSpan.FromSeconds(bytesAvailable / this.BytesPerSecond);
        }

        public ulong GetTotalBytes(TimeSpan duration) {
            // Multiplies the rounded-down byte rate by fractional seconds and then rounds the
            // product. For example, 250 Bps for 1.5 seconds gives 375 bytes.
            return Convert.ToUInt64(this.BytesPerSecond * duration.TotalSeconds);
        }
    }
}
