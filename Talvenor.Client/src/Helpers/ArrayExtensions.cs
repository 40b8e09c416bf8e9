/*
 * Copies a range of a byte array into a new array.
 */
using System;

namespace Talvenor.Client.Helpers
{
	public static class ArrayExtensions
	{
		public static byte[] Slice(this byte[] source, uint start, uint length)
		{
			if (start > source.Length)
			{
				throw new ArgumentOutOfRangeException();
			}

			// The length is cut at the end of the source: 10 bytes with start 8 and length 5 gives
			// 2 bytes.
			var realLength = start + length > source.Length ? (uint)source.Length - start : length;
			var dest = new byte[realLength];
			Array.Copy(source, start, dest, 0, realLength);
			return dest;
		}
	}
}
