using System;

namespace InOut
{
    // Delegate definition for text read events.
    public delegate void XmlSerializableObjectReadEventHandler(object sender, XmlSerializableObjectReadEventArgs e);
}
