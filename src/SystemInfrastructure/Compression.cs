namespace SystemInfrastructure
{
	using System;
	using System.IO;
	using System.Collections;

	using ICSharpCode.SharpZipLib.GZip;
	using ICSharpCode.SharpZipLib.BZip2;
	

	/// <summary>
	/// <c>Compression</c> loads various compression streams, or attempts to auto-detect them
	/// to load a decompression stream.
	/// </summary>
	public class Compression
	{
		public static CompressionType DefaultCompressionType = CompressionType.SGzip;
		/// <summary>
		/// Unknown has no entry, so GetStandardExtensionForType returns null for it.
		/// </summary>
		private static SortedList DefaultExtensions = new SortedList();
		/// <summary>
		/// Number of bytes read from each candidate decompressor during detection.
		/// </summary>
		public static int DetectionBuffer = 16;

		static Compression()
		{
			DefaultExtensions[CompressionType.Raw] = "";
			DefaultExtensions[CompressionType.SBzip] = ".bz";
			DefaultExtensions[CompressionType.SGzip] = ".gz";
		}

	
		public static string GetStandardExtensionForType(CompressionType type)
		{
			return DefaultExtensions[type] as string;
		}

		/// <summary>
		/// Returns a suitable stream to be compatible with type.
		/// </summary>
		/// <param name="type"></param>
		/// <param name="targetStream"></param>
		/// <returns></returns>
		public static Stream GetCompressorStream(CompressionType type, Stream targetStream)
		{
			switch(type)
			{
				case CompressionType.SGzip:
					return new GZipOutputStream(targetStream);

				case CompressionType.SBzip:
					return new BZip2OutputStream(targetStream);

				// Unknown falls through to here and gets the stream back unchanged, so the caller
				// keeps working with that same stream.
				default:
				case CompressionType.Raw:
					return targetStream;
			}
		}



		/// <summary>
		/// Returns a suitable stream to be compatible with type.
		/// </summary>
		/// <param name="type"></param>
		/// <param name="sourceStream"></param>
		/// <returns></returns>
		public static Stream GetDecompressorStream(CompressionType type, Stream sourceStream)
		{
			switch(type)
			{
				case CompressionType.SGzip:
					return new GZipInputStream(sourceStream);

				case CompressionType.SBzip:
					return new BZip2InputStream(sourceStream);

				default:
				case CompressionType.Raw:
					return sourceStream;
			}
		}
		
		/// <summary>
		/// Returns the estimated source compression based on a preview of the <paramref name="path"/> contents
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public static CompressionType DetectCompression(string path)
		{
			// Candidates are tried in enum order, SGzip before SBzip. Raw is never detected, so an
			// uncompressed file yields Unknown.
			foreach(CompressionType type in Enum.GetValues(typeof(CompressionType)))
			{
				Stream rs, fs = null;
				if(type == CompressionType.Raw || type == CompressionType.Unknown) 
					continue;

				bool good = false;

				try
				{		
					// The file is reopened for every candidate so that each one starts at byte
					// zero.
					fs = File.OpenRead(path);
					rs = GetDecompressorStream(type, fs);
					byte[] buffer = new byte[DetectionBuffer];
					// A type counts as found when opening and reading raise no exception; the
					// number of bytes actually read is not checked.
					rs.Read(buffer, 0, DetectionBuffer);
					rs.Close();
					good = true;

				}
				catch(Exception)
				{}
				finally
				{
					if(fs != null) fs.Close();
				}

				if(good)
					return type;
			}
			return CompressionType.Unknown;
		}
	
		/// <summary>
		/// Opens a write stream w/ the <see cref="DefaultCompressionType"/> type.
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public static Stream OpenWrite(string path)
		{
			// File.Create truncates an existing file.
			return GetCompressorStream(DefaultCompressionType, File.Create(path));
		}
		/// <summary>
		/// Attempts to determine correct source type automatically, and returns a 
		/// decompression stream based on it.
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public static Stream OpenRead(string path)
		{
			CompressionType t = DetectCompression(path);

			// Uncompressed input always lands here, because detection never reports Raw.
			if(t == CompressionType.Unknown)
				throw new Exception(String.Format("Cannot determine appropriate decompressor for {0}. It may be uncompressed, corrupted, or zero-length.",path));

			return GetDecompressorStream(t,File.OpenRead(path));
		}
		/// <summary>
		/// Creates a compression stream of type; used for encoding
		/// </summary>
		/// <param name="path"></param>
		/// <param name="type"></param>
		/// <returns></returns>
		public static Stream OpenWrite(string path, CompressionType type)
		{
			return GetCompressorStream(type, File.Create(path));
		}

		/// <summary>
		/// Creates a decompression stream of type; used for decoding
		/// </summary>
		/// <param name="path"></param>
		/// <param name="type"></param>
		/// <returns></returns>
		public static Stream OpenRead(string path, CompressionType type)
		{
			return GetDecompressorStream(type, File.OpenRead(path));
		}

		
		/// <summary>
		/// Lists the available formats for compression/decompression
		/// </summary>
		public enum CompressionType
		{
			Unknown,
			Raw,
			SGzip,
			SBzip
		}

	}
}
