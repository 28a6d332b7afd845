using System;

namespace SystemInfrastructure.MelnovelIO
{
	internal class HexCon
	{
		public HexCon()
		{
		}
		// These are conversions to take hex bytes to a string and
		// to take a string with hex formatted bytes and convert
		// it to an array of bytes.
		public static string ByteToString(byte[] InBytes) {
			string OutString = "";
			foreach (Byte InByte in InBytes) {
				OutString += string.Format("{0:X2} ", InByte);
			}
			return OutString;
		}
		
		public static byte[] StringToByte(string InString) {
			// ByteToString ends every byte with a space, so the last split token is empty and is
			// dropped. For example, "AB 0F " gives two bytes.
			string[] ByteStrings = InString.Split(" ".ToCharArray());
			byte[] ByteOut = new byte[ByteStrings.Length-1];
			for (int i=0;i<ByteStrings.Length-1;i++) {
				ByteOut[i] = Convert.ToByte("0x"+ByteStrings[i], 16);
			}
			return ByteOut;
		}
		
	}
}
