/*
 * Writes objects of one type to a file, optionally compressed, with each Write serializing one
 * more complete XML document onto the same open stream, so the file holds consecutive documents.
 * Write does nothing for a null object or when no stream is open.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace InOut
{
	public class XmlSerializableObjectWriter : IDisposable
	{
		public long LogFrequency = 1;
		public bool DisposeObjects = false;
		private bool mDisposed = false;
		private Stream mStream = null;
		private XmlSerializer mSerializer = null;

		public XmlSerializableObjectWriter(Type type)
		{
			mSerializer = new XmlSerializer(type);
		}

		public XmlSerializableObjectWriter(Type type, string filename, bool compress)
			: this(type)
		{
            this.Open(filename, compress);
		}

		public void Open(string filename, bool compress)
		{
			// Closing first means a second Open finishes the earlier file instead of leaving its
			// stream open.
			Close();
			if (compress) mStream = SystemInfrastructure.Compression.OpenWrite(filename);
			else	mStream = File.Create(filename);
		}

		public void Close()
		{
			if (mStream != null)
			{
				mStream.Close();
				mStream = null;
			}
		}

		public void Write(object o)
		{
			if (o != null && mStream != null)
			{
				mSerializer.Serialize(mStream, o);
				// With DisposeObjects set, the object is disposed right after it is serialized, so
				// the caller must not use it afterwards.
				if (DisposeObjects && o is IDisposable)
				{
					((IDisposable)o).Dispose();
				}
			}
		}

		public void Dispose()
		{
			Dispose(true);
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

		~XmlSerializableObjectWriter()
		{
			Dispose(false);
		}
	}
}
