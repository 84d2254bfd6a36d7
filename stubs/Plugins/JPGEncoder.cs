// Replacement for JPGEncoder (the Unity wiki's JPEG encoder for a Texture2D): the JPEG is made at once
// through SkiaSharp.
using SkiaSharp;
using UnityEngine;

public class JPGEncoder
{
	readonly byte[] m_Bytes;

	public bool isDone { get; private set; }

	public JPGEncoder(Texture2D texture, float quality)
	{
		m_Bytes = texture.Encode(SKEncodedImageFormat.Jpeg, (int)quality);
		isDone = true;
	}

	public byte[] GetBytes() { return m_Bytes; }
}
