/*
 * Reads a file, optionally compressed, that holds several XML-serialized objects in a row, splits
 * its text at each XML declaration, and deserializes every piece with the single XmlSerializer
 * built for the given type. Each object is reported through ReadEvent along with a progress
 * fraction. Open must come before Read, and Read consumes the whole file and then closes it, so a
 * second Read does nothing until Open is called again.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Specialized;
using System.Security.Permissions;

namespace InOut
{
	public class XmlSerializableObjectReader : IDisposable
	{
		public XmlSerializableObjectReadEventHandler	ReadEvent;
		private bool mDisposed = false;
		private Stream mStream = null;
		private StreamReader mReader = null;
		private XmlSerializer mSerializer = null;

		public XmlSerializableObjectReader(Type type)
		{
			mSerializer = new XmlSerializer(type);
		}

		public XmlSerializableObjectReader(Type type, string filename, bool compressed)
			: this(type)
		{
			this.Open(filename, compressed);
		}

		public void Open(string filename, bool compressed)
		{
			this.Close();
			if(compressed)
				mStream = SystemInfrastructure.Compression.OpenRead(filename);
			else
				mStream = File.OpenRead(filename);
			mReader = new StreamReader(mStream, Encoding.UTF8);
		}

		public void Close()
		{
			if (mReader != null)
			{
				mReader.Close();
				mReader = null;
				// mStream is only dropped here, not closed separately, because closing the
				// StreamReader also closes the stream it wraps.
				mStream = null;
			}
		}

		public void Read()
		{
			if (mStream == null || mReader == null) return;
			XmlDocument doc = new XmlDocument();
			XmlDeclaration xd = doc.CreateXmlDeclaration("1.0", null, null);
			// The separator is the declaration with only the version, since both optional
			// arguments are null.
			string seperator = xd.OuterXml;

			string xmls = mReader.ReadToEnd();
			StringCollection objects = AldeVex.Util.Helper.SplitByPrefix(xmls, seperator, true);
			for(int i = 0; i < objects.Count; i++)
			{
				// normalize
				double progressPercentage = (double)i / (double)objects.Count;
				// For 4 objects the values are 0, 0.25, 0.5 and 0.75, the share done before each
				// object, so it never reaches 1; an empty result raises no event.
				this.OnOneObjectRead(objects[i], progressPercentage);
			}
			this.Close();
		}

		private void OnOneObjectRead(string xml, double progressPercentage)
		{
			MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(xml));
			object o = mSerializer.Deserialize(stream);
			if (ReadEvent != null) ReadEvent(
				this, new XmlSerializableObjectReadEventArgs(o, progressPercentage));
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		public virtual void Dispose(bool disposedManaged)
		{
			if (mDisposed == false)
			{
				if (disposedManaged == true)
				{
					this.Close();
				}
			}
			mDisposed = true;
		}

		~XmlSerializableObjectReader()
		{
			Dispose(false);
		}
	}
}
