/*
 * Reads single bits and small unsigned bit fields from a byte array, numbering bits
 * least-significant first within each byte.
 */
using System;
using System.Security.Cryptography;

namespace Privobex.Licensing
{
	public static class BitReader
	{
		/// <summary>
		/// Bit index maps to byte index/8 and bit index%8; for example index 10 tests byte 1
		/// against mask 0x04.
		/// </summary>
		public static bool GetBoolean(byte[] data, int index)
		{
			if (data == null || data.Length < (index / 8) + 1)
				throw new ArgumentException();

			return (data[index / 8] & 0x1 << (index % 8)) != 0x00;
		}
		/// <summary>
		/// Assembles bits startIndex to startIndex+length-1 into the result, first bit lowest; bits
		/// 3 to 6 of byte 0x58 give 1+2+8 = 11. The guard asks for four bytes from the starting
		/// byte, whatever length is.
		/// </summary>
		public static int GetInt32(byte[] data, int startIndex, int length)
		{
			if (data == null || data.Length < (startIndex / 8) + 4)
				throw new ArgumentException();

			int endBitIndex = startIndex + length;

			int value = 0;

			for (int i = startIndex; i < endBitIndex; i++)
			{
				byte n = (byte)Math.Pow(2, i % 8);

				if ((data[i / 8] & n) != 0x00)
					value |= (1 << (i - startIndex));
			}

			return value;
		}
	}
}
