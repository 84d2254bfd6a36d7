// Replacement for CLZF2 (the LZF compressor the replay data uses): the same two calls, handing the
// work on to System.IO.Compression's deflate.
using System.IO;
using System.IO.Compression;

public static class CLZF2
{
	public static byte[] Compress(byte[] inputBytes)
	{
		using (MemoryStream output = new MemoryStream())
		{
			using (DeflateStream deflate = new DeflateStream(output, CompressionLevel.Optimal)) deflate.Write(inputBytes, 0, inputBytes.Length);
			return output.ToArray();
		}
	}

	public static byte[] Decompress(byte[] inputBytes)
	{
		using (DeflateStream deflate = new DeflateStream(new MemoryStream(inputBytes), CompressionMode.Decompress))
		using (MemoryStream output = new MemoryStream())
		{
			deflate.CopyTo(output);
			return output.ToArray();
		}
	}
}
