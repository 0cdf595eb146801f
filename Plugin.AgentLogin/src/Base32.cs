/*
 * Turns a byte array into a string of 5-bit symbols taken from ValidChars, and back again. Bits
 * are packed least-significant first: the first symbol holds bits 0-4 of the first byte, and the
 * next holds bits 5-7 plus bits 0-1 of the second byte. ToBase32String writes ceil(bits/5) symbols
 * and FromBase32String rebuilds floor(symbols*5/8) bytes, so the two round-trip: 3 bytes give 5
 * symbols, and 5 symbols give 3 bytes.
 */
using System;
using System.Linq;
using System.Text;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Config;
using Evvilix.eShop.Lib;
using Evvilix.Sys.Lib.Cryptography;
using System.Web;

namespace Plugin.AgentLogin
{
	public sealed class Base32
	{
		private static string ValidChars = "QAZ2WSX3EDC4RFV5TGB6YHN7UJM8K9LP";
		public static string ToBase32String(byte[] bytes)
		{
			StringBuilder base32 = new StringBuilder();
			// index is the bit position just past the next 5-bit group, counted from the low end
			// of bytes[i]; above 8 the group spans two bytes.
			int i = 0, index = 5;
			int current_byte, next_byte;
			while (i < bytes.Length)
			{
				if (index > 8) // Current number spans a byte
				{
					current_byte = bytes[i++] >> (index - 5);
					if (i != bytes.Length) // there is still another byte
					{
						next_byte = (byte)(bytes[i] << (16 - index)) >> 3;
						current_byte = next_byte | current_byte;
					}
					index = index - 3;
				}
				else if (index == 8)
				{
					current_byte = bytes[i++] >> 3;
					index = index - 3;
				}
				else // Fits in current byte
				{
					current_byte = ((byte)(bytes[i] << (8 - index))) >> 3;
					index = index + 5;
				}
				base32.Append(ValidChars[current_byte]);  // Write to base 32 string
			}
			return base32.ToString();
		}
		public static byte[] FromBase32String(string str)
		{
			int num_bytes = str.Length * 5 / 8 ;
			byte[] bytes = new Byte[num_bytes];
			// All UPPERCASE.
			str = str.ToUpper();
			// ERROR CHECK: Length == 1 IMPOSSIBLE!
			if ((str.Length) < 3) // Only 1 byte was encoded
			{
				// For the single byte 0xFF the encoder writes symbols 31 and 7, and 31 | 7 << 5
				// gives 255 back; a one-character string reaches str[1] and throws
				// IndexOutOfRangeException.
				bytes[0] = (byte)(ValidChars.IndexOf(str[0]) | ValidChars.IndexOf(str[1]) << 5);
				return bytes;
			}
			int buffer = ValidChars.IndexOf(str[0]) | (ValidChars.IndexOf(str[1]) << 5);
			int next_byte;
			int bits_left = 10; // buffer size
			next_byte = 2;
			for (int i = 0; i < bytes.Length; ++i)
			{
				bytes[i] = (byte)buffer;
				buffer >>= 8;
				bits_left = bits_left - 8;
				while (bits_left < 8 && next_byte < str.Length)
				{
					buffer = buffer | ValidChars.IndexOf(str[next_byte++]) << bits_left;
					bits_left += 5;
				}
			}
			return bytes;
		}
		}
	}
