using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;

namespace AldeVex.Util
{
	/// <summary>
	/// Static helpers for binary serialization and reading/writing bytes to files.
	/// </summary>
	public class Serializer
	{

		/// <summary>
		/// Serialize an object into a byte array.
		/// </summary>
		/// <param name="obj">Object to serialize</param>
		/// <returns>Serialized bytes</returns>
		public static byte[] BinarySerialize(object obj)
		{
			// No Binder is assigned here or in BinaryDeserialize, so types resolve by their exact
			// recorded names.
			IFormatter f = new BinaryFormatter();
			MemoryStream ms = new MemoryStream();
			f.Serialize(ms, obj);

			return ms.ToArray();
		}

		/// <summary>
		/// Deserialize an object from a byte array.
		/// </summary>
		/// <param name="bytes">Serialized bytes</param>
		/// <returns>Deserialized object</returns>
		public static object BinaryDeserialize(byte[] bytes)
		{
			IFormatter f = new BinaryFormatter();
			MemoryStream ms = new MemoryStream(bytes);
			return f.Deserialize(ms);
		}


		/// <summary>
		/// Write a byte array to a file, replacing any existing file.
		/// </summary>
		/// <param name="bytes">Bytes to write</param>
		/// <param name="filename">Target file</param>
		public static void WriteBytesToFile(byte[] bytes, string filename)
		{
			// FileMode.Create truncates an existing file or creates a missing one.
			using(FileStream fs = new FileStream(filename, FileMode.Create)) {
				fs.Write(bytes, 0, bytes.Length);
			}
		}

		/// <summary>
		/// Read the contents of a file into a byte array.
		/// </summary>
		/// <param name="filename">Source file</param>
		/// <returns>File contents</returns>
		public static byte[] ReadBytesFromFile(string filename)
		{
			using(FileStream fs = new FileStream(filename, FileMode.Open)) {
				// The buffer is sized from the file length at open time.
				byte[] bytes = new byte[fs.Length];
				fs.Read(bytes, 0, (int)fs.Length);
				return bytes;
			}
		}
	}
}
