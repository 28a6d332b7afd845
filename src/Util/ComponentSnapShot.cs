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
            writer.NewLine = "\n"; 
            xs.Serialize(writer, this);
            writer.Close();
            return writer.ToString();
        }

        /// <param name="xml"></param>
        public void ReadXMLString(string xml)
        {
            ComponentSnapShot _data;
            XmlSerializer xs = new XmlSerializer(typeof(ComponentSnapShot));
            System.IO.StringReader reader = new StringReader(xml);
            _data = (ComponentSnapShot)xs.Deserialize(reader);
            reader.Close();
            this.TimeStamp = _data.TimeStamp;
            this.ComponentID = _data.ComponentID;
            this.ImageUrl = _data.ImageUrl;
        }

        public override string ToString()
        {
            string[] tempArray = new string[]{
                ComponentID.ToString(),
                this.TimeStamp.ToString(),
                this.ImageUrl                 
            };
            return string.Join(", ", tempArray);
        }
    }
}
