/*
 * Holds a TimeSpan as its TotalMilliseconds double in a public field so XmlSerializer can write
 * it. It rebuilds the value with TimeSpan.FromMilliseconds and converts implicitly in both
 * directions.
 */
using System;

namespace Util
{
    public class XmlSerializableTimeSpan
    {
        public XmlSerializableTimeSpan() {}

        public XmlSerializableTimeSpan(TimeSpan ts)
        {
            this.TotalMilliseconds = ts.TotalMilliseconds;
        }

        public TimeSpan ToTimeSpan()
        {
            return TimeSpan.FromMilliseconds(this.TotalMilliseconds);
        }

        /// <summary>
        /// A null instance throws NullReferenceException here.
        /// </summary>
        public static implicit operator TimeSpan(XmlSerializableTimeSpan xts)
        {
            return xts.ToTimeSpan();
        }

        public static implicit operator XmlSerializableTimeSpan(TimeSpan ts)
        {
            return new XmlSerializableTimeSpan(ts);
        }

        public double TotalMilliseconds;

        public override string ToString()
        {
            return this.ToTimeSpan().ToString();
        }
    }
}
