using System;
using System.Text;

namespace Licence
{
	/// <summary>
	/// http://www.fileformat.info/tool/base32.htm
	/// Base 32 encoder/decoder implementation, as described by RFC
    /// 4648. Will full padding as prescribed by the previously described
    /// RFC. Encoder does not insert any additional characters into the
    /// return string, i.e. no "link breaking" functionality!
	/// </summary>
	public static class Base32_2
	{
		// No Padding
        public static string ValidChars = "ABCDEFGHJKLMNPQRTVWXYZ0123456789";

		/// <summary>
		/// Encodes a byte array to a base32 string.
		/// </summary>
		/// <param name="bytes">Byte array which needs to be encoded.</param>
		/// <returns>Returns string which is byte array encoded into base32 format.</returns>
		public static string ToBase32String(byte[] bytes)
		{
			// Same packing as Base32.ToBase32String; only the alphabet differs.
			var sb = new StringBuilder();
			int index;
			// Output length is ceil(8n / 5) characters, e.g. 12 bytes give 96 bits, which is 20
			// characters.
			int hi = 5;
			int i = 0;

			while (i < bytes.Length)
			{
				if (hi > 8)
				{
					index = (byte)(bytes[i++] >> (hi - 5));
					// For the last byte there is no next byte, so the group keeps only its
					// remaining high bits, with zeros above.
					if (i != bytes.Length)
						index = (byte)(((byte)(bytes[i] << (16 - hi)) >> 3) | index);
					hi -= 3;
				}
				else if (hi == 8)
				{
					index = (byte)(bytes[i++] >> 3);
					hi -= 3;
				}
				else
				{
					index = (byte)((byte)(bytes[i] << (8 - hi)) >> 3);
					hi += 5;
				}
				// ValidChars has no I, O, S or U, so those letters never appear in output.
				sb.Append(ValidChars[index]);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Decodes a string.
		/// </summary>
		/// <param name="str">Base32 encoded string, with or without padding.</param>
		/// <returns>Returns decoded byte array.</returns>
		public static byte[] FromBase32String(string str)
		{
			// Only whole bytes are produced, e.g. 20 characters give 100 bits, which is 12 bytes
			// with 4 bits dropped.
			int numBytes = str.Length*5/8;
			byte[] bytes = new byte[numBytes];

			// all UPPERCASE chars
			str = str.ToUpper();

            // swapping characters, which may be "misread" by operator
            str = str.Replace('I', '1');
            // Letters missing from ValidChars are mapped to characters that are in it.
            str = str.Replace('O', '0');
            str = str.Replace('S', '5');

            // swapping char, which can't be transfered by .NET compiler into C#
            string str0 = str.Substring(0, str.Length - 2);
            // The last two characters are left out of the U to V swap. A string shorter than two
            // characters makes Substring throw ArgumentOutOfRangeException.
            string str1 = str.Substring(str.Length - 2);
            str0 = str0.Replace('U', 'V');
            str = str0 + str1;

			if (str.Length < 3)
			{
				bytes[0] = (byte)(ValidChars.IndexOf(str[0]) | ValidChars.IndexOf(str[1]) << 5);
				return bytes;
			}
			// Create a byte array from the input string.
			int i = ValidChars.IndexOf(str[0]) | ValidChars.IndexOf(str[1]) << 5, index;
			// Start bit position.
			int bitPos = 10;
			index = 2;
			for (int byteIndex = 0; byteIndex < bytes.Length; byteIndex++)
			{
				// Set new array value from current 16bit value.
				bytes[byteIndex] = (byte)i;
				// Increment the bit pos by a byte.
				i >>= 8;
				// bitPos counts the undelivered bits still held in i. Characters are ORed in above
				// them until at least 8 are available.
				bitPos -= 8;
				// if the bit position is less than a byte away from the next character
				// append the next character bits at the end
				for (; bitPos < 8 && index < str.Length; bitPos += 5)
					i |= ValidChars.IndexOf(str[index++]) << bitPos;
			}
			return bytes;
		}
	}
}
