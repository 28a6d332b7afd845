/*
 * Carries one object read from XML with the progress percentage reached, both set by the
 * constructor.
 */
using System;

namespace InOut
{
    public class XmlSerializableObjectReadEventArgs : EventArgs
    {
        public Object Object;
        public double ProgressPercentage;

        public XmlSerializableObjectReadEventArgs(Object o, double progress)
        {
            Object = o;
            ProgressPercentage = progress;
        }
    }
}
