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
		Color[] pixels = texture.GetPixels();
		using (SKBitmap bmp = new SKBitmap(texture.width, texture.height, SKColorType.Rgba8888, SKAlphaType.Unpremul))
		{
			// rows bottom-up, as Unity keeps them
			for (int y = 0; y < texture.height; y++)
				for (int x = 0; x < texture.width; x++)
				{
					Color32 c = pixels[y * texture.width + x];
					bmp.SetPixel(x, texture.height - 1 - y, new SKColor(c.r, c.g, c.b, 255));
				}
			using (SKImage img = SKImage.FromBitmap(bmp))
				m_Bytes = img.Encode(SKEncodedImageFormat.Jpeg, (int)quality).ToArray();
		}
		isDone = true;
	}

	public byte[] GetBytes() { return m_Bytes; }
}
