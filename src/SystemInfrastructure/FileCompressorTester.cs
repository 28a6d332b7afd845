using System;
using System.IO;

namespace SystemInfrastructure
{
	/// <summary>
	/// <c>FileCompressorTester</c> is an extension to the standard FileCompressor to aid in replicable
	/// testing.
	/// </summary>
	public class FileCompressorTester : FileCompressor
	{
		/// <summary>
		/// Customized FileCompressorTester; set source & test
		/// </summary>
		/// <param name="description"></param>
		/// <param name="sourceType"></param>
		/// <param name="targetType"></param>
		public FileCompressorTester(string description, Compression.CompressionType sourceType,  Compression.CompressionType targetType):base(sourceType,targetType)
		{
			Description = description;
		}

		/// <summary>
		/// Compress from <paramref name="source"/> to source+description+expected target extension (.gz, .bz, etc)
		/// </summary>
		/// <param name="source"></param>
		public void ProcessFile(string source)
		{
			// E.g. source C:\data\a.bmp with description SGzip and target SGzip gives
			// C:\data\SGzip - a.bmp.gz. Raw and Unknown add no extension.
			string target = Path.Combine(Path.GetDirectoryName(source),(Description+" - "+Path.GetFileName(source)+Compression.GetStandardExtensionForType(TargetType)));
			
			try
			{
				base.ProcessFile(source,target);
				LastOutputFile = target;
				FileCompressorTester.GetFileSize(source);
				FileCompressorTester.GetFileSize(target);
			}
			catch(Exception e)
			{
				// Failures are rethrown with both types and both paths, keeping the original as
				// the inner exception.
				throw new Exception(String.Format("Error processing {0} file '{1}' to {2} file '{3}'",this.SourceType.ToString(),source,this.TargetType.ToString(),target),e);
			}
		}
		/// <summary>
		/// Description of this compressor type
		/// </summary>
		public string Description = "";

		public string LastOutputFile = "";
		
		/// <summary>
		/// Customized FileCompressorTester; set source to raw and choose target.
		/// </summary>
		/// <param name="description"></param>
		/// <param name="targetType"></param>
		public FileCompressorTester(string description, Compression.CompressionType targetType):base(targetType)
		{
			Description = description;
		}

		/// <summary>
		/// Returns the file size, or -1 if it cannot be read
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		private static long GetFileSize(string path)
		{
			try
			{
				System.IO.FileInfo fInfo = new System.IO.FileInfo(path);
				return fInfo.Length;
			}
			catch(Exception)
			{
				// Any error while reading the size becomes -1 rather than an exception.
				return -1;
			}		

		}


		/// <summary>
		/// Does a simple comparison of the <see cref="rawSource"/> file compressed on a range of
		/// compression routines.
		/// </summary>
		public static void TestCompression()
		{
			Console.WriteLine("Preparing compressors:");
			System.Collections.ArrayList resultsList = new System.Collections.ArrayList();

			// One tester is built per enum value, Unknown included; Unknown writes raw output
			// through the default case.
			foreach(Compression.CompressionType c in Enum.GetValues(typeof(Compression.CompressionType)))
			{
				resultsList.Add(new FileCompressorTester(c.ToString(),c));
				Console.WriteLine("\t{0}",c.ToString());
			}
			foreach(FileCompressorTester tester in resultsList)
			{
				Console.WriteLine("{0}",tester.ToString());
				tester.ProcessFile(rawSource);
				long compressedBytes = FileCompressorTester.GetFileSize(tester.LastOutputFile);
				long uncompressedBytes = FileCompressorTester.GetFileSize(rawSource);
				// Printed as a percentage, e.g. 250000 of 1000000 bytes prints 25.00.
				double compRatio = (double)compressedBytes / (double)uncompressedBytes;
				// Output bytes per second, e.g. 500000 bytes in 2 s gives 250000. A zero elapsed
				// time gives Infinity.
				double avgKBperSec = compressedBytes / (tester.LastProcessTime.TotalSeconds);
				Console.WriteLine("{0} complete (took {1}, ratio:{2:0.00}, {3}kb/s)",tester.ToString(),tester.LastProcessTime.ToString(),compRatio*100,avgKBperSec);
			}
		}

		/// <summary>
		/// Decompresses a sample compressed file with each of the
		/// compression routines.
		/// </summary>
		public static void TestDecompression()
		{
			Console.WriteLine("Preparing compressors:");
			System.Collections.ArrayList resultsList = new System.Collections.ArrayList();

			foreach(Compression.CompressionType c in Enum.GetValues(typeof(Compression.CompressionType)))
			{
				// Each tester reads the sample as its own type and writes raw output, so the wrong
				// types are expected to fail.
				resultsList.Add(new FileCompressorTester("Decompressed "+c.ToString(),c,Compression.CompressionType.Raw));
				Console.WriteLine("\t{0}",c.ToString());
			}
			// A leading backslash resolves against the root of the current drive.
			string compressedFile = @"\test\CompareZips\020821103851Primitives(2387eea7-b25c-43cf-8db3-29594cdc9fd7).cprims";
			foreach(FileCompressorTester tester in resultsList)
			{
				Console.WriteLine("{0}",tester.ToString());
				// A failure is printed and the loop moves on to the next type.
				try
				{
					tester.ProcessFile(compressedFile);
					Console.WriteLine("{0} complete (took {1})",tester.ToString(),tester.LastProcessTime.ToString());
				}
				catch(Exception e)
				{
					Console.WriteLine("{0} failed\n{1}",tester.ToString(),e.ToString());
				}
			}
		}	
		/// <summary>
		/// Test the test
		/// </summary>
		public static void Test() 
		{
			try 
			{
				FileCompressorTester.TestCompression();
			}
			catch(Exception e)
			{
				Console.WriteLine(e.ToString());
			}
			finally
			{
				// Waits for Enter whether or not the test threw, keeping the console open.
				Console.ReadLine();
			}
		}
		/// <summary>
		/// A random raw  file for comparison
		/// </summary>
		public static string rawSource = @"\test\CompareZips\source.bmp";

	}
}
