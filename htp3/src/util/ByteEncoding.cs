/*
 * ByteEncoding gives ids a Base64 form for display and a hex form for URLs and dictionary keys.
 */
using System;
using System.Text;

namespace htp3.util
{
	//! Text forms of ids
	public static class ByteEncoding
	{
		public static string BytesToBase64(byte[] bytes)
		{
			return Convert.ToBase64String(bytes);
		}

		//! lower-case hex, two digits a byte
		public static string BytesToHex(byte[] bytes)
		{
			StringBuilder hex = new StringBuilder(bytes.Length * 2);
			foreach (byte b in bytes)
				hex.Append(b.ToString("x2"));
			return hex.ToString();
		}

		public static byte[] HexToBytes(string hex)
		{
			// An odd-length string loses its last character: "abc" becomes one byte.
			byte[] bytes = new byte[hex.Length / 2];
			for (int i = 0; i < bytes.Length; i++)
				bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
			return bytes;
		}
	}
}
