// Replacement for NGUI 2 (the UI library of the scenes): widgets hold their values; nothing is drawn.
// Event targets that the scene may leave unset are [HideInInspector], so they get no placeholder.
using UnityEngine;

public class UIRoot : MonoBehaviour { }

public class UIWidget : MonoBehaviour
{
	[SerializeField] Color mColor = Color.white;

	public Color color { get { return mColor; } set { mColor = value; } }

	public float alpha { get { return mColor.a; } set { mColor.a = value; } }

	public void MakePixelPerfect() { }
}

public class UILabel : UIWidget
{
	[SerializeField] string mText = "";

	public bool password;

	public string text { get { return mText; } set { mText = value ?? ""; } }

	/// <summary>The text's size in characters and lines (NGUI gives it relative to the font size).</summary>
	public Vector2 relativeSize
	{
		get
		{
			string[] lines = mText.Split('\n');
			int width = 0;
			foreach (string line in lines) width = Mathf.Max(width, line.Length);
			return new Vector2(width, lines.Length);
		}
	}
}

public class UISprite : UIWidget
{
	[SerializeField] string mSpriteName = "";

	public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }
}

public class UITexture : UIWidget
{
	public Texture mainTexture;
}

public static class NGUITools
{
	/// <summary>The device's clipboard, kept in memory.</summary>
	public static string clipboard { get; set; }

	/// <summary>Nothing is played.</summary>
	public static void PlaySound(AudioClip clip) { }
}
