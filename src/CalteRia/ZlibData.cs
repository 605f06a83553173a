/*
 * Compresses or decompresses a byte array with zlib and returns the result in a new MemoryStream,
 * which is left positioned at its end.
 */
using System.IO;
using Ionic.Zlib;

namespace CalteRia
{
	public static class ZlibData
	{
		public static MemoryStream GetStream(byte[] input, bool isCompress)
		{
			MemoryStream ms1 = new MemoryStream();
			byte[] lpCompress = null;
			if (isCompress == true)
			{
				lpCompress = ZlibStream.CompressBuffer(input);
			}
			else
			{
				lpCompress = ZlibStream.UncompressBuffer(input);
			}
			BinaryWriter writer = new BinaryWriter(ms1);
			writer.Write(lpCompress);
			return ms1;
		}
	}
}
