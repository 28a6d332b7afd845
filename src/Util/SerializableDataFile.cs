using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

using AldeVex.IO;
namespace Util
{
    /// <summary>
    /// Summary description for SerializableDataFile.
    /// </summary>
    public class SerializableDataFile : IXmlSerializable , IDisposable
    {
        /// <summary>
        /// This stays null until a constructor, FromBase64String, FromFile or a read sets it.
        /// ToBase64String, ToFile and WriteXml throw while it is null.
        /// </summary>
        private byte[] mFileData;
        public byte[] FileData
        {
            get { return mFileData; }
            set { mFileData = value; }
        }
        /// <summary>
        /// Get a Base64-encoded string from this SerializableDataFile to view its encoded content.
        /// </summary>
        /// <returns>Base64-encoded string of the file data</returns>
        public string ToBase64String()
        {
            return (Convert.ToBase64String(mFileData));
        }

        /// <summary>
        /// Set the file data of this SerializableDataFile from a Base64-encoded string.
        /// </summary>
        /// <param name="data">Base64-encoded string with file data</param>
        public void FromBase64String(string data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data", "source string is null");
            }

            // Four characters is the smallest Base64 block, so shorter input is rejected before
            // decoding.
            if (data.Length < 4)
            {
                throw new ArgumentException("source string is too short to Base64 decode", "data");
            }

            mFileData = Convert.FromBase64String(data);
        }

        /// <summary>
        /// Write the data of this SerializableDataFile to a file.
        /// </summary>
        /// <param name="path">File to write the data to</param>
        /// <example>
        /// Here is an example of how to use this method:
        /// <code>   SerializableDataFile myDataFile = new SerializableDataFile(byte[]data);
        /// myDataFile.ToFile(path);</code>
        /// </example>
        public void ToFile(string path)
        {
            // File.Create overwrites an existing file.
            using (FileStream fs = File.Create(path))
            {
                fs.Write(mFileData, 0, mFileData.Length);
            }
        }

        /// <summary>
        /// Read the data of this SerializableDataFile from a file.
        /// </summary>
        /// <param name="path">file to read data from</param>
        /// <example>
        /// Here is an example of how to use this method:
        /// <code>   SerializableDataFile myDataFile = new SerializableDataFile();
        /// myDataFile.FromFile(path);</code>
        /// </example>
        public void FromFile(string path)
        {
            using (FileStream fs = File.OpenRead(path))
            {
                // The buffer is sized from the file length at open time.
                mFileData = new byte[fs.Length];
                fs.Read(mFileData, 0, (int)fs.Length);
            }
        }

        /// <summary>
        /// Write this DataFile as an XML string.
        /// </summary>
        /// <returns>XML string holding the Base64-encoded data</returns>
        /// <example>
        /// Here is an example of how to use this method:
        /// <code>   
        /// SerializableDataFile myDataFile = new SerializableDataFile(String path);
        /// String someDataFileString = myDataFile.WriteXMLString();</code>
        /// </example>
        public string WriteXMLString()
        {
            // Because the class implements IXmlSerializable, this goes through WriteXml. The root
            // element holds only Base64 text.
            XmlSerializer serializer = new XmlSerializer(typeof(SerializableDataFile));
            StringWriter sw = new StringWriter();

            serializer.Serialize(sw, this);
            // Closing a StringWriter keeps its buffer, so ToString still returns the XML.
            sw.Close();

            return (sw.ToString());
        }
        /// <summary>
        /// Reads the serialized data and assigns it to the current file.
        /// </summary>
        /// <param name="SettingsXML">XML string of a data file</param>
        /// <example>
        /// Here is an example of how to use this method:
        /// <code>   
        /// SerializableDataFile myDataFile = new SerializableDataFile(String path);
        /// String someDataFileString = myDataFile.WriteXMLString();
        /// myDataFile.ReadXMLString(someDataFileString);
        /// </code>
        /// </example>
        public void ReadXMLString(string SettingsXML)
        {
            SerializableDataFile temp;

            XmlSerializer deserializer = new XmlSerializer(typeof(SerializableDataFile));
            StringReader reader = new StringReader(SettingsXML);
            // The serializer builds a fresh instance with the default constructor and fills it
            // through ReadXml. Only its byte array is taken over, by reference.
            temp = (SerializableDataFile)deserializer.Deserialize(reader);
            reader.Close();
            mFileData = temp.mFileData;
        }
        /// <summary>
        /// Read an XmlReader containing a string representing a file
        /// </summary>
        /// <param name="reader">reader</param>
        public void ReadXml(XmlReader reader)
        {
            // ReadElementString consumes the whole wrapper element and returns its text. Child
            // elements inside it throw.
            mFileData = Convert.FromBase64String(reader.ReadElementString());
        }
         /// <summary>
         /// Write to an XmlWriter
         /// </summary>
         /// <param name="writer">writer</param>
        public void WriteXml(XmlWriter writer)
        {
            byte[] data = mFileData;
            // Writes Base64 text inside the element the serializer has already opened, so WriteXml
            // must not write its own start or end tag.
            writer.WriteBase64(data, 0, data.Length);
        }
        
        /// <summary>
        /// Returns a schema identified as SerializableDataFile.
        /// </summary>
        /// <returns>The schema</returns>
        public XmlSchema GetSchema()
        {
            // Only an Id is set. The schema declares no elements.
            XmlSchema returnSchema = new XmlSchema();
            returnSchema.Id = "SerializableDataFile";
            return (returnSchema);
        }

        /// <summary>
        /// Cleans up resources.
        /// </summary>
        public void Dispose()
        {
            // Only the reference is dropped. Other holders of the array keep their contents.
            if (mFileData != null)
            {
                mFileData = null;
            }
        }
        /// <summary>
        /// Editable Constructor.
        /// </summary>
        public SerializableDataFile()
        {
        }

       /// <summary>
       /// Constructor with file name.
       /// </summary>
       /// <param name="path">Name of data file</param>
        public SerializableDataFile(string path)
        {
            FileStream fs = File.OpenRead(path);
            // The whole file is read at construction. A missing file throws here.
            mFileData = new byte[fs.Length];
            fs.Read(mFileData, 0, (int)fs.Length);
            fs.Close();
        }

        /// <summary>
        /// Constructor with passed byte[].
        /// </summary>
        /// <param name="data">File data to copy</param>
        public SerializableDataFile(byte[] data)
        {
            // The array is copied, so later changes to the caller's array do not affect this
            // instance. Null data throws.
            mFileData = new byte[data.Length];
            data.CopyTo(mFileData, 0);
        }
    }
}
