// The start's console: taps and typing as commands, one a line (see DESIGN.md, "The start"). After
// each command it runs frames until no WWW is in flight and one second of game time has passed.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

public sealed class PlayerConsole
{
	readonly TextWriter m_Out;

	public PlayerConsole(TextWriter output) { m_Out = output; }

	/// <summary>Finds an object by the names from its scene root, joined by '/', active or not.</summary>
	public static GameObject Find(string path)
	{
		string[] parts = path.Trim('/').Split('/', 2);
		foreach (GameObject root in PlayerLoop.RootObjects())
		{
			if (root.name != parts[0]) continue;
			if (parts.Length == 1) return root;
			Transform t = root.transform.Find(parts[1]);
			if (t != null) return t.gameObject;
		}
		return null;
	}

	static object Argument(string text)
	{
		if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) return i;
		if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) return f;
		if (text == "true" || text == "false") return text == "true";
		return text;
	}

	public void Execute(string line)
	{
		string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return;
		try
		{
			if (!Run(words)) m_Out.WriteLine("? " + line);
		}
		catch (Exception e) when (e is InvalidOperationException || e is ArgumentException || e is FormatException)
		{
			m_Out.WriteLine("! " + e.Message);
		}
		PlayerLoop.RunUntilIdle();
	}

	GameObject Target(string path)
	{
		GameObject go = Find(path);
		if (go == null) throw new ArgumentException("no object " + path);
		return go;
	}

	bool Run(string[] w)
	{
		string rest = w.Length > 2 ? w[2] : null;
		switch (w[0])
		{
			case "show":
				if (w.Length == 1) foreach (GameObject root in PlayerLoop.RootObjects()) Show(root, root.name);
				else Show(Target(line(w, 1)), line(w, 1).Trim('/'));
				return true;
			case "send":
				if (w.Length < 3) return false;
				string[] call = rest.Split(' ', 2);
				if (call.Length == 1) Target(w[1]).SendMessage(call[0]);
				else Target(w[1]).SendMessage(call[0], Argument(call[1]));
				return true;
			case "tap":
				GameObject button = Target(line(w, 1));
				if (Array.Exists(button.GetComponents<Collider>(), c => !c.enabled)) throw new InvalidOperationException(line(w, 1) + " is disabled");
				button.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
				return true;
			case "press": Target(line(w, 1)).SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver); return true;
			case "release": Target(line(w, 1)).SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver); return true;
			case "set":
				UIInput input = Target(w[1]).GetComponent<UIInput>();
				if (!input.enabled) throw new InvalidOperationException(w[1] + " is disabled");
				input.text = rest ?? "";
				input.Submit();
				return true;
			case "check": Target(w[1]).GetComponent<UICheckbox>().isChecked = rest == "true"; return true;
			case "key":
				if (w.Length < 2 || w[1] != "escape") return false;
				PlayerLoop.PressKey(KeyCode.Escape);
				return true;
			case "alert": EtceteraAndroid.answerAlert(line(w, 1)); return true;
			case "photo": EtceteraAndroid.answerPhoto(line(w, 1)); return true;
			case "device":
				if (w.Length < 3) return false;
				AndroidJavaObject.answers[w[1]] = rest;
				return true;
			case "wait": PlayerLoop.Run(float.Parse(w[1], CultureInfo.InvariantCulture)); return true;
		}
		return false;
	}

	static string line(string[] w, int from) { return string.Join(" ", w, from, w.Length - from); }

	void Show(GameObject go, string path)
	{
		if (!go.activeInHierarchy) return;
		StringBuilder sb = new StringBuilder(path);
		foreach (Component c in go.GetComponents<Component>())
		{
			if (c is UILabel label) sb.Append("  label=\"").Append(label.text.Replace("\n", "\\n")).Append('"');
			else if (c is UIInput input) sb.Append("  input=\"").Append(input.text).Append('"');
			else if (c is UICheckbox box) sb.Append("  checked=").Append(box.isChecked ? "true" : "false");
			else if (c is UISlider slider) sb.Append("  slider=").Append(slider.sliderValue.ToString("0.##", CultureInfo.InvariantCulture));
		}
		m_Out.WriteLine(sb.ToString());
		foreach (Transform child in go.transform) Show(child.gameObject, path + "/" + child.name);
	}
}
