using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using AldeVex.IO;

namespace Util
{
    /// <summary>
    /// Wraps a System.Drawing.Bitmap so that its image data can be serialized.
    /// </summary>
    public class SerializableBitmap : IDisposable
    {
        /// <summary>
        /// Default format to use to serialize image data as a byte array.
        /// To be converted to a settable property as necessary.
        /// </summary>
        private static ImageFormat IMAGE_FORMAT = ImageFormat.Jpeg;
        /// <summary>
        /// This static state is shared by every instance in the process. Changing it affects how
        /// all instances serialize from then on, including ones already created.
        /// </summary>
        private static bool mGlobalSerializeAsURIFlag = false;
        private static string mGlobalSerializeAsURIPrefix = null;
        private static TemporaryFileManager mTemporaryFileManager = null;

        /// <summary>
        /// Disposed by Dispose and by the Data setter. The constructor stores the caller's bitmap
        /// without copying it, so the caller and this wrapper share one instance.
        /// </summary>
        private Bitmap mBitmap;

        /// <summary>
        /// Deactivates serialization as URI by clearing the global serialization
        /// as URI flag.
        /// </summary>
        public static void DeactivateSerializationAsURI()
        {
            // Only the flag is cleared. The prefix and the temporary file manager stay set.
            mGlobalSerializeAsURIFlag = false;
        }

        /// <summary>
        /// If set to true, Data for all SerializableBitmaps will be empty and
        /// ImageURI will be created as a URI to a temporary file.
        /// </summary>
        static public bool GlobalSerializeAsURIFlag
        {
            get
            {
                return mGlobalSerializeAsURIFlag;
            }
            set
            {
                mGlobalSerializeAsURIFlag = value;
            }
        }

        /// <summary>
        /// Prefix used for temporary URI's when GlobalSerializeAsURIFlag is set to true.
        /// This instance must be the same across all SerializableBitmaps in order to
        /// utilize the URI schema.
        /// </summary>
        static public string GlobalSerializeAsURIPrefix
        {
            get
            {
                return mGlobalSerializeAsURIPrefix;
            }
            set
            {
                mGlobalSerializeAsURIPrefix = value;
            }
        }


        /// <summary>
        /// TemporaryFileManager to use when serializing data as URI's.
        /// </summary>
        static public TemporaryFileManager GlobalSerializeAsURITemporaryFileManager
        {
            get 
            { 
                return mTemporaryFileManager; 
            }
            set
            {
                mTemporaryFileManager = value;
            }
        }

        /// <summary>
        /// This property will serialize as a byte[] unless GlobalSerializeAsURIFlag
        /// is set to true
        /// </summary>
        public byte[] Data
        {
            get
            {
                // The flag is read when serialization happens. While it is set, the XML carries no
                // image bytes, only ImageURI.
                if (mGlobalSerializeAsURIFlag)
                {
                    return new byte[0];
                }
                // JPEG is lossy, so a round trip through Data does not reproduce exact pixels.
                // With no bitmap held, this is an empty array.
                return (ToByteArray(IMAGE_FORMAT));
            }
            set
            {
                // The previous bitmap is disposed before it is replaced. A null value throws in
                // FromByteArray after that disposal.
                if (mBitmap != null)
                {
                    mBitmap.Dispose();
                }
                // Data written while GlobalSerializeAsURIFlag was set, or with no bitmap, is empty
                // and reads back as no bitmap.
                mBitmap = value != null && value.Length == 0 ? null : FromByteArray(value);
            }
        }

        /// <summary>
        /// When GlobalSerializeAsURIFlag is set, this serializes as a URI to a temporary
        /// file holding the bitmap data; otherwise it is empty.  Setting it has no effect.
        /// </summary>
        public string ImageURI
        {
            get
            {
                if (mGlobalSerializeAsURIFlag)
                {
                    if (mTemporaryFileManager == null)
                    {
                        throw new ApplicationException("SerializableBitmap.ImageURI: GlobalSerializeAsURIFlag is set to true, but no TemporaryFileManager has been provided");
                    }
                    // Each read calls AddBitmap again with the current bitmap, which may be null.
                    return (mTemporaryFileManager.AddBitmap(mBitmap, IMAGE_FORMAT, GlobalSerializeAsURIPrefix));
                }
                return string.Empty;
            }
            // A deserialized URI is discarded, and the bitmap is not reloaded from it.
            set
            {
            }
        }

        /// <summary>
        /// Get a local System.Drawing.Bitmap from this SerializableBitmap.
        /// </summary>
        /// <returns>Local System.Drawing.Bitmap</returns>
        /// <example>
        /// Here is an example of how to use this method:
        /// <code>   SerializableBitmap myBitmap = new SerializableBitmap(someOtherBitmap);
        ///   Bitmap someBitmap = myBitmap.ToBitmap();</code>
        /// </example>
        public Bitmap ToBitmap()
        {
            // Returns the held instance, not a copy. Disposing this wrapper disposes the returned
            // bitmap too.
            return (mBitmap);
        }
        
        /// <summary>
        /// Get a Base64-encoded string from this SerializableBitmap to view its encoded content.
        /// This will create an uncompressed, Bmp-formatted image inside of the structure
        /// before Base64-encoding it.  Will throw FormatExceptions or other
        /// exceptions if Base64 encoding fails for some reason, or if the image and/or resulting
        /// string were too large.
        /// </summary>
        /// <returns>Base64-encoded string.</returns>
        public string ToBase64String()
        {
            // Bmp is uncompressed. A 320x240 24bpp image is 320*240*3 = 230,400 bytes plus header,
            // which grows by 4/3 to about 307,000 Base64 characters.
            byte[] data = ToByteArray(ImageFormat.Bmp);
            return (Convert.ToBase64String(data));
        }
        
        /// <summary>
        /// Get a Base64-encoded string from this SerializableBitmap to view its encoded content.
        /// This will create an image using the specified format inside of the structure.
        /// before Base64-encoding it. Will throw FormatExceptions or other
        /// exceptions if Base64 encoding fails for some reason, or if the image and/or resulting
        /// string were too large.
        /// </summary>
        /// <param name="format">The format</param>
        /// <returns>Base64-encoded string.</returns>
        public string ToBase64String(ImageFormat format)
        {
            byte[] data = ToByteArray(format);
            return (Convert.ToBase64String(data));
        }
        
        /// <summary>
        /// Create a SerializableBitmap from a Base64-encoded string of image data.
        /// </summary>
        /// <param name="data">Base64-encoded string with possible bitmap data</param>
        /// <returns>Serializable bitmap with bitmap data</returns>
        public static SerializableBitmap FromBase64String(string data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data", "source string is null");
            }
            
            // Four characters is the smallest Base64 block. Shorter input fails here with
            // ArgumentException instead of FormatException.
            if (data.Length < 4)
            {
                throw new ArgumentException("source string is too short to Base64 decode", "data");
            }

            // Invalid Base64 characters throw FormatException. Bytes that are not an image throw
            // from the Bitmap constructor.
            Bitmap bitmap = FromByteArray(Convert.FromBase64String(data));
            return (new SerializableBitmap(bitmap));
        }
        
        static private Bitmap FromByteArray(byte[] bytes)
        {
            if (bytes == null)
            {
                throw new Exception("Source byte[] is null");
            }
            
            // The stream is deliberately left open. A Bitmap built from a stream needs that stream
            // for its whole lifetime.
            MemoryStream ms = new MemoryStream(bytes, false);
            return (new Bitmap(ms));
        }
        
        private byte[] ToByteArray()
        {
            MemoryStream ms = new MemoryStream();

            if ( mBitmap != null )
            {
                mBitmap.Save(ms, ImageFormat.Bmp);
            }
            return (ms.ToArray());
        }


        /// <summary>
        /// With no bitmap held, this returns an empty array, which the Data setter reads back as no
        /// bitmap.
        /// </summary>
        private byte[] ToByteArray(ImageFormat format)
        {
            MemoryStream ms = new MemoryStream();
            if (mBitmap != null)
            {
                mBitmap.Save(ms, format);
            }
            return (ms.ToArray());
        }

        /// <summary>
        /// Cleans up underlying bitmap and resources.
        /// </summary>
        public void Dispose()
        {
            // A second call finds mBitmap null and only repeats SuppressFinalize.
            if (mBitmap != null)
            {
                mBitmap.Dispose();
                mBitmap = null;
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Editable default constructor
        /// </summary>
        public SerializableBitmap() { }
        
        /// <summary>
        /// Constructor with System.Drawing.Bitmap
        /// </summary>
        /// <param name="bitmap">Bitmap to hold</param>
        public SerializableBitmap(Bitmap bitmap) 
        {
            // Ownership passes to this wrapper, and Dispose will dispose the caller's bitmap.
            mBitmap = bitmap;
        }

    }
}
