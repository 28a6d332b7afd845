using System;
using System.IO;

namespace SystemInfrastructure
{
	/// <summary>
	/// FileCompressor provides a generic interface for a FileCompressor
	/// <remarks>
	/// Allows the simplified testing of various file compression/decompression
	/// methodologies.
	/// </remarks>
	/// </summary>
	public class FileCompressor
	{
		/// <summary>
		/// What is the compression requirement of the source file?
		/// </summary>
		public Compression.CompressionType SourceType = Compression.CompressionType.Raw;
		/// <summary>
		/// What Compression should be used when writing output
		/// </summary>
		public Compression.CompressionType TargetType = Compression.DefaultCompressionType;

		/// <summary>
		/// How long did the last transfer take?
		/// </summary>
		public TimeSpan LastProcessTime = TimeSpan.FromSeconds(0);

		/// <summary>
		/// Raw input to <paramref name="targetType"/> output
		/// </summary>
		/// <param name="targetType">How to output</param>
		public FileCompressor(Compression.CompressionType targetType)
		{
			TargetType = targetType;
		}

		/// <summary>
		/// Copies the source in blocks instead of byte by byte.
		/// </summary>
		public bool UseBlockCompression = true;
		public FileCompressor(Compression.CompressionType sourceType, Compression.CompressionType targetType)
		{
			SourceType = sourceType;
			TargetType = targetType;
		}

		/// <summary>
		/// Does a general compression operation from <paramref name="sourceFile"/> to
		/// <paramref name="targetFile"/> based on this compressor's parameters.
		/// </summary>
		/// <param name="sourceFile"></param>
		/// <param name="targetFile"></param>
		public void ProcessFile(string sourceFile, string targetFile)
		{
			// SourceType is used as given, with no detection; a mismatched type surfaces as an
			// exception from the decompressor.
			using(Stream source = Compression.OpenRead(sourceFile,SourceType))
			using(Stream target = Compression.OpenWrite(targetFile,TargetType))
			{
				DateTime start = DateTime.Now;
				
				if(UseBlockCompression)
				{
					source.CopyTo(target);
				}
				else
				{				
					int b;
					// ReadByte returns -1 only at end of stream.
					while(-1 != (b = source.ReadByte()))
					{
						target.WriteByte((byte)b);
					}
				}

				// Timing stops before the flush and close, so output written when the compressor
				// finishes is not counted.
				LastProcessTime = DateTime.Now - start;
				target.Flush();
				// Closing the target finishes the compressed output; disposal at the end of the
				// using blocks has no further effect.
				target.Close();
				source.Close();
			}

		}

		public override string ToString ()
		{
			return string.Format ("Compressor ({0}->{1})",SourceType.ToString(), TargetType.ToString());
		}

	}
}
