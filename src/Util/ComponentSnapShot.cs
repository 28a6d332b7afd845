/*
 * Holds an image URL, a timestamp and a component GUID, and converts them to and from XML text
 * with XmlSerializer. ReadXMLString deserializes into a temporary object and copies the three
 * fields onto this instance.
 */
using System;

using System.Xml.Serialization;
using System.IO;
using System.Runtime.InteropServices;

namespace Util
{
    /// <summary>
    /// Character of a video component
    /// </summary>
    public class ComponentSnapShot
    {
        public string ImageUrl;

        public DateTime TimeStamp;

        public Guid ComponentID;

        public string WriteXMLString()
        {
            XmlSerializer xs = new XmlSerializer(typeof(ComponentSnapShot));
            StringWriter writer = new StringWriter();
            // Makes the generated XML use "\n" line endings regardless of the platform default.
            writer.NewLine = "\n"; 
            xs.Serialize(writer, this);
            writer.Close();
            return writer.ToString();
        }

        /// <param name="xml"></param>
        public void ReadXMLString(string xml)
        {
            ComponentSnapShot snapShot;
            XmlSerializer xs = new XmlSerializer(typeof(ComponentSnapShot));
            System.IO.StringReader reader = new StringReader(xml);
            snapShot = (ComponentSnapShot)xs.Deserialize(reader);
            reader.Close();
            // Deserialize builds a separate object, so each field is copied over; a field added to
            // the class must also be copied here.
            this.TimeStamp = snapShot.TimeStamp;
            this.ComponentID = snapShot.ComponentID;
            this.ImageUrl = snapShot.ImageUrl;
        }

        public override string ToString()
        {
            string[] fields = new string[]{
                ComponentID.ToString(),
                this.TimeStamp.ToString(),
                this.ImageUrl                 
            };
            // Fields are joined as "id, timestamp, url". The timestamp uses the current culture's
            // format, and a null ImageUrl becomes an empty string.
            return string.Join(", ", fields);
        }
    }
}
