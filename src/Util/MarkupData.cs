using System;
using System.Xml.Serialization;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

namespace Util
{
	/// <summary>
	/// Utility class to handle conversion of Base64 encoded strings back into an image (or metafile)
	/// </summary>
	public class MarkupData : IDisposable
	{
		/// <summary>
		/// The source stream
		/// </summary>
		private MemoryStream ms;
		private bool disposed = false;

		/// <summary>
		/// Creates a new stream for writing
		/// </summary>
		public MarkupData()
		{
			ms = new MemoryStream();
		}
		
		/// <summary>
		/// Read only constructor
		/// </summary>
		public MarkupData(MemoryStream Data)
		{
			// The stream is used as given, and Dispose closes it, so the caller hands over
			// ownership.
			ms = Data;
		}

        /// <summary>
        /// Sets or Gets the data at once
        /// </summary>
        public byte[] Data
        {
            set
            {
                if (ms != null)
                {
                    // The previous stream is closed before being replaced by one over the new
                    // bytes.
                    ms.Close();
                }
                ms = FromByteArray(value);
            }
            get
            {
                return ToByteArray();
            }
        }

		/// <summary>
		/// The stored memory stream
		/// </summary>
		public Image ToMetafile()
		{
			return CreateMetafileFromStream(ms);
		}

		/// <summary>
		/// The stored memory stream
		/// </summary>
		public Bitmap ToBitmap()
		{
			return CreateBitmapFromStream(ms);
		}

		/// <summary>
		/// The stored memory stream
		/// </summary>
		public Image ToImage(int width,int height)
		{
			return CreateNewMetafileFromStream(ms,width,height);
		}

		/// <summary>
		/// Returns a byte[] as a base 64 encoded string
		/// </summary>
		/// <returns>Base64 string</returns>
		public string ToBase64String()
		{
			byte[] bData = ToByteArray();
			// Data of 3 bytes or fewer yields null rather than a base64 string.
			if (bData.Length > 3)
			{
				return Convert.ToBase64String(bData);
			}
			return null;
		}

        /// <summary>
        /// Hash code
        /// </summary>
        public override int GetHashCode()
        {
            // Built from the bytes, as Equals compares them, so equal holders hash alike.
            int hash = 0;
            foreach (byte b in ToByteArray())
            {
                hash = hash * 31 + b;
            }
            return hash;
        }

        /// <summary>
        /// Implements equals method
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            // Exact type match, so a subclass instance never equals a base instance.
            if (this.GetType() != obj.GetType())
                return false;

            MarkupData target = obj as MarkupData;
            if (target == null)
                return false;

            // Both sides are copied out and compared byte by byte.
            return CollectionComparer.ContentsEqual(target.Data, this.Data);
        }
		
		/// <summary>
		/// Decodes a string containing a Base64 encoded string of MarkupData
		/// </summary>
		/// <param name="data">Base64 encoded MarkupData</param>
		/// <returns>MarkupData</returns>
		public static MarkupData FromBase64String(string data)
		{
			if (data == null)
			{
				// Null input gives an empty, writable holder instead of an error.
				return new MarkupData();
			}
			// Strings shorter than 4 characters are rejected before decoding is attempted.
			if (data.Length < 4) 
			{
				throw new ArgumentException("Source string is too short to Base64 decode","data");
			}
			MemoryStream stream = FromByteArray(Convert.FromBase64String(data));
			return new MarkupData(stream);
		}

		/// <summary>
		/// Returns a memory stream from a byte array
		/// </summary>
		/// <param name="bytes">Array of bytes</param>
		/// <returns>MemoryStream</returns>
		private static MemoryStream FromByteArray(byte[] bytes)
		{
			if (bytes == null)
			{
				throw new Exception("Source byte[] is null");
			}
			// The stream wraps the given array without copying it and cannot be written to.
			return new MemoryStream(bytes,false);
		}

		/// <summary>
		/// Creates an image from a memory stream
		/// </summary>
		public static Image CreateMetafileFromStream(MemoryStream stream)
		{
            if (stream == null)
            {
                throw new Exception("Source stream is null");
            }
            // GDI+ needs the source stream open for as long as the returned image is in use, so
            // keep this holder undisposed until then.
            return Image.FromStream(stream);
		}

        /// <summary>
        /// Creates an image from a memory stream
        /// This function will automatically resize it to a new image specified
        /// by the dimensions
        /// </summary>
        public static Image CreateNewMetafileFromStream(MemoryStream stream, int width, int height)
        {
            if (stream == null)
            {
                throw new Exception("Source stream is null");
            }
            Bitmap bitmap = ImageFactory.CreateBitmap();
            Graphics g = Graphics.FromImage(bitmap);

            IntPtr hdc = g.GetHdc();
            Rectangle frame = new Rectangle(0, 0, width, height);
            Metafile metafile;
            try
            {
                // The frame sets the bounds in pixels, so a width of 200 and a height of 100 give a
                // 200 by 100 frame at the origin; the bitmap's device context serves only as the
                // reference device. The new metafile records into a stream of its own.
                metafile = new Metafile(new MemoryStream(), hdc, frame, System.Drawing.Imaging.MetafileFrameUnit.Pixel);
            }
            finally
            {
                // The device context must be released before the Graphics object is disposed.
                g.ReleaseHdc(hdc);
                g.Dispose();
                bitmap.Dispose();
            }
            // The source image is read from the given stream and drawn into the frame.
            using (Image source = Image.FromStream(stream))
            using (Graphics metafileGraphics = Graphics.FromImage(metafile))
            {
                metafileGraphics.DrawImage(source, frame);
            }
            return metafile;
        }

		/// <summary>
		/// Creates an image from a memory stream
		/// </summary>
		public static Bitmap CreateBitmapFromStream(MemoryStream stream)
		{
            if (stream == null)
            {
                throw new Exception("Source stream is null");
            }
            Image tmp = Image.FromStream(stream);
            // Output is always ImageFactory.ImageSize, and the source is stretched to fill it
            // whatever its own size.
            Bitmap image = new Bitmap(ImageFactory.ImageSize.Width, ImageFactory.ImageSize.Height);
            Graphics g = Graphics.FromImage(image);
            g.DrawImage(tmp, 0, 0, ImageFactory.ImageSize.Width, ImageFactory.ImageSize.Height);
            g.Save();
            g.Dispose();
            tmp.Dispose();
            return image;
		}

		/// <summary>
		/// Returns a byte[] from a memory stream
		/// </summary>
		/// <returns>byte[]</returns>
		private byte[] ToByteArray()
		{
			return ms.ToArray();
		}

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // Release managed resources
                if (disposing)
                {
                    ms.Close();
                }
                
                disposed = true;
                GC.SuppressFinalize(this);
            }
        }

        ~MarkupData()
        {
            // Passes false so the stream is not touched from the finalizer.
            Dispose(false);
        }
    }
}
