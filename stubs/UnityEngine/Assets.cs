// Stand-in for the Unity engine (UnityEngine.dll): assets. Textures keep their pixels (PNG and JPEG
// through SkiaSharp), audio clips a name and a length, asset bundles are zip archives.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using SkiaSharp;

namespace UnityEngine
{
	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public enum RenderTextureFormat { ARGB32 = 0 }

	/// <summary>A texture a camera draws into; nothing is drawn here.</summary>
	public class RenderTexture : Texture
	{
		public int depth;
		public bool generateMips, useMipMap;

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width;
			this.height = height;
			this.depth = depth;
		}

		/// <summary>
		/// Frees nothing in this stub, whereas Unity's Release frees the texture's memory on the
		/// graphics card.
		/// </summary>
		public void Release() { }
	}

	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public class Texture2D : Texture
	{
		Color[] m_Pixels;

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
			m_Pixels = new Color[width * height];
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { this.format = format; }

		public TextureFormat format { get; private set; } = TextureFormat.ARGB32;

		public Color[] GetPixels() { return (Color[])m_Pixels.Clone(); }

		/// <summary>The block from (x, y), rows bottom-up.</summary>
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			Color[] block = new Color[blockWidth * blockHeight];
			for (int row = 0; row < blockHeight; row++)
				System.Array.Copy(m_Pixels, (y + row) * width + x, block, row * blockWidth, blockWidth);
			return block;
		}

		public void SetPixels(Color[] colors) { m_Pixels = (Color[])colors.Clone(); }

		public Color GetPixel(int x, int y)
		{
			x = Mathf.Clamp(x, 0, width - 1);
			y = Mathf.Clamp(y, 0, height - 1);
			return m_Pixels[y * width + x];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < width && y < height) m_Pixels[y * width + x] = color;
		}

		/// <summary>
		/// Does nothing in this stub, because SetPixel and SetPixels already write to the array
		/// that GetPixels reads; Unity needs Apply to upload changed pixels to the graphics card.
		/// </summary>
		public void Apply() { }

		// rows bottom-up, as Unity keeps them
		public bool LoadImage(byte[] data)
		{
			using (SKBitmap bmp = SKBitmap.Decode(data))
			{
				if (bmp == null) return false;
				width = bmp.Width;
				height = bmp.Height;
				m_Pixels = new Color[width * height];
				for (int y = 0; y < height; y++)
					for (int x = 0; x < width; x++)
					{
						SKColor c = bmp.GetPixel(x, height - 1 - y);
						m_Pixels[y * width + x] = new Color32(c.Red, c.Green, c.Blue, c.Alpha);
					}
			}
			return true;
		}

		// rows top-down for the encoder; a JPEG keeps no alpha, so its pixels are made opaque
		internal byte[] Encode(SKEncodedImageFormat format, int quality)
		{
			bool opaque = format == SKEncodedImageFormat.Jpeg;
			using (SKBitmap bmp = new SKBitmap(width, height, SKColorType.Rgba8888, SKAlphaType.Unpremul))
			{
				for (int y = 0; y < height; y++)
					for (int x = 0; x < width; x++)
					{
						Color32 c = m_Pixels[y * width + x];
						bmp.SetPixel(x, height - 1 - y, new SKColor(c.r, c.g, c.b, opaque ? (byte)255 : c.a));
					}
				using (SKImage img = SKImage.FromBitmap(bmp))
					return img.Encode(format, quality).ToArray();
			}
		}

		public byte[] EncodeToPNG() { return Encode(SKEncodedImageFormat.Png, 100); }
	}

	public sealed class AudioClip : Object
	{
		public float length { get; private set; }

		internal static AudioClip New(string name, float length) { return new AudioClip { name = name, length = length }; }

		// any file is a clip of that name; a WAV file gives its real length
		internal static AudioClip FromFile(string name, byte[] data)
		{
			float length = 0f;
			if (data.Length >= 44 && Encoding.ASCII.GetString(data, 0, 4) == "RIFF")
			{
				int byteRate = BitConverter.ToInt32(data, 28);
				if (byteRate > 0) length = (data.Length - 44) / (float)byteRate;
			}
			return New(name, length);
		}
	}

	public class TextAsset : Object
	{
		internal TextAsset() { }

		// a text the project held as an asset (given by a scene)
		public TextAsset(string text) { bytes = Encoding.UTF8.GetBytes(text); }

		public byte[] bytes { get; internal set; }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
	}

	public class Material : Object { }

	public sealed class AssetBundle : Object
	{
		readonly Dictionary<string, byte[]> m_Entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

		internal static AssetBundle FromZip(byte[] data)
		{
			AssetBundle bundle = new AssetBundle();
			try
			{
				using (ZipArchive zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
					foreach (ZipArchiveEntry e in zip.Entries)
					{
						if (e.Name.Length == 0) continue;
						string key = Path.GetFileNameWithoutExtension(e.Name);
						using (MemoryStream ms = new MemoryStream())
						{
							using (Stream s = e.Open()) s.CopyTo(ms);
							bundle.m_Entries[key] = ms.ToArray();
						}
					}
			}
			catch (InvalidDataException)
			{
				return null;
			}
			return bundle;
		}

		public bool Contains(string name) { return m_Entries.ContainsKey(name); }

		public Object Load(string name, Type type)
		{
			if (!m_Entries.TryGetValue(name, out byte[] data)) return null;
			if (type == typeof(TextAsset)) return new TextAsset { name = name, bytes = data };
			if (type == typeof(Texture) || type == typeof(Texture2D))
			{
				Texture2D tex = new Texture2D(2, 2) { name = name };
				return tex.LoadImage(data) ? tex : null;
			}
			if (type == typeof(AudioClip)) return AudioClip.FromFile(name, data);
			return null;
		}

		/// <summary>
		/// The argument is ignored: the entries are cleared either way, and textures, clips and
		/// texts already loaded stay usable, whereas Unity with true also destroys the objects
		/// loaded from the bundle.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects) { m_Entries.Clear(); }
	}

	public static class Resources
	{
		/// <summary>
		/// Frees nothing in this stub, unlike Unity, which unloads assets nothing refers to.
		/// </summary>
		public static void UnloadUnusedAssets() { }
	}
}
