// The start's console: taps and typing as commands, one a line (see DESIGN.md, "The start"). After
// each command that acts on the UI it runs frames until no WWW is in flight and one second has passed,
// or until a song has run its first frame;
// show and the touches and waits of the play scene (press, release, drag X Y, wait) take no more time
// than they say, since notes are timed. Same-named siblings (pooled notes) are told apart as NAME[i],
// the i-th of that name, as show prints them; show gives a note's key and time and the play's time.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// Runs one command line at a time against the live scene. It writes "? line" for an unknown or
/// malformed command and "! message" for the failures the commands throw.
/// </summary>
public sealed class PlayerConsole
{
	readonly TextWriter m_Out;

	/// <summary>
	/// Execute skips the settle only when the first word is one of these. Every other line settles,
	/// even one that failed or was not understood.
	/// </summary>
	static readonly string[] Timed = { "show", "press", "release", "drag", "wait" };

	public PlayerConsole(TextWriter output) { m_Out = output; }

	/// <summary>Finds an object by the names from its scene root, joined by '/', active or not.</summary>
	public static GameObject Find(string path)
	{
		// Splits into at most two: the root's name and the rest of the path. The rest is split
		// again, one name per level.
		string[] parts = path.Trim('/').Split('/', 2);
		// Roots may share a name, so each root of that name is tried until one holds the whole
		// path.
		foreach (GameObject root in PlayerLoop.RootObjects())
		{
			if (root.name != parts[0]) continue;
			if (parts.Length == 1) return root;
			Transform t = root.transform;
			foreach (string part in parts[1].Split('/'))
				if (t != null) t = Child(t, part);
			if (t != null) return t.gameObject;
		}
		return null;
	}

	// NAME, or NAME[i]: the i-th child of that name
	static Transform Child(Transform parent, string part)
	{
		// Only a trailing "[...]" is an index. NAME[i] counts from 0 among the children named
		// NAME, in child order, so "note[2]" is the third child named "note". A non-number inside
		// the brackets throws FormatException, which Execute reports.
		int at = part.EndsWith("]") ? part.LastIndexOf('[') : -1;
		if (at < 0) return parent.Find(part);
		int index = int.Parse(part.Substring(at + 1, part.Length - at - 2), CultureInfo.InvariantCulture);
		foreach (Transform child in parent)
			if (child.name == part.Substring(0, at) && index-- == 0) return child;
		return null;
	}

	static object Argument(string text)
	{
		// Integers are tried before floats, so "3" goes as an int. Only lowercase "true" and
		// "false" become bools; anything else stays a string.
		if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) return i;
		if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) return f;
		if (text == "true" || text == "false") return text == "true";
		return text;
	}

	public void Execute(string line)
	{
		// At most three words: the command, the target, and the rest with its spaces kept.
		string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return;
		try
		{
			// Run returns false for an unknown command or one with too few words.
			if (!Run(words)) m_Out.WriteLine("? " + line);
		}
		catch (Exception e) when (e is InvalidOperationException || e is ArgumentException || e is FormatException)
		{
			m_Out.WriteLine("! " + e.Message);
		}
		if (Array.IndexOf(Timed, words[0]) < 0) PlayerLoop.RunUntilIdle(1f, SongStarted());
	}

	// a song's notes are timed from its start: the settle ends with the song's first frame, after GameStart
	static Func<bool> SongStarted()
	{
		// waiting latches once GameStart is seen pending. The settle can end early only after that
		// Invoke has fired and the note clock has passed zero; a scene that starts no song settles
		// on time alone.
		bool waiting = false;
		return () => XPlayManager.instance != null && (waiting |= XPlayManager.instance.IsInvoking("GameStart"))
			&& !XPlayManager.instance.IsInvoking("GameStart") && XNoteManager.currentTime > 0f;
	}

	GameObject Target(string path)
	{
		GameObject go = Find(path);
		if (go == null) throw new ArgumentException("no object " + path);
		return go;
	}

	// a touch reaches only an object whose colliders are on
	GameObject Touched(string path)
	{
		GameObject go = Target(path);
		// A target with any disabled collider is refused. One with no colliders at all passes.
		if (Array.Exists(go.GetComponents<Collider>(), c => !c.enabled)) throw new InvalidOperationException(path + " is disabled");
		return go;
	}

	bool Run(string[] w)
	{
		// The third word onward, or null when the line has only two words.
		string rest = w.Length > 2 ? w[2] : null;
		switch (w[0])
		{
			case "show":
				if (w.Length == 1) foreach (GameObject root in PlayerLoop.RootObjects()) Show(root, root.name);
				else Show(Target(WordsFrom(w, 1)), WordsFrom(w, 1).Trim('/'));
				return true;
			case "send":
				if (w.Length < 3) return false;
				// The method name, then at most one argument, converted by Argument.
				string[] call = rest.Split(' ', 2);
				if (call.Length == 1) Target(w[1]).SendMessage(call[0]);
				else Target(w[1]).SendMessage(call[0], Argument(call[1]));
				return true;
			case "tap":
				Touched(WordsFrom(w, 1)).SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
				return true;
			case "press":
				UICamera.currentTouch.pos = Vector2.zero; // a touch starts where it hits (UICamera.lastHit)
				Touched(WordsFrom(w, 1)).SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
				return true;
			case "release": Touched(WordsFrom(w, 1)).SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver); return true;
			case "drag":
				// The target is a single word here. The delta must be exactly two numbers.
				string[] by = (rest ?? "").Split(' ');
				if (by.Length != 2) return false;
				Vector2 delta = new Vector2(float.Parse(by[0], CultureInfo.InvariantCulture), float.Parse(by[1], CultureInfo.InvariantCulture));
				// The touch position moves before OnDrag, so handlers read the new position.
				UICamera.currentTouch.pos += delta;
				Touched(w[1]).SendMessage("OnDrag", delta, SendMessageOptions.DontRequireReceiver);
				return true;
			case "set":
				if (w.Length < 2) return false;
				// Only an object with exactly one slider takes the value. Otherwise the target is
				// treated as an input. With no value, float.Parse(null) throws an
				// ArgumentException, which Execute reports.
				if (Target(w[1]).GetComponents<UISlider>() is [UISlider slider])
				{
					slider.sliderValue = float.Parse(rest, CultureInfo.InvariantCulture);
					return true;
				}
				UIInput input = Target(w[1]).GetComponent<UIInput>() ?? throw new ArgumentException(w[1] + " has no input");
				if (!input.enabled) throw new InvalidOperationException(w[1] + " is disabled");
				// With no value the input submits empty text. The text is set before Submit, so
				// the receiver reads the new text.
				input.text = rest ?? "";
				input.Submit();
				return true;
			// Anything but "true", including no value at all, unchecks the box.
			case "check": if (w.Length < 2) return false; (Target(w[1]).GetComponent<UICheckbox>() ?? throw new ArgumentException(w[1] + " has no checkbox")).isChecked = rest == "true"; return true;
			case "key":
				if (w.Length < 2 || w[1] != "escape") return false;
				PlayerLoop.PressKey(KeyCode.Escape);
				return true;
			case "alert": EtceteraAndroid.answerAlert(WordsFrom(w, 1)); return true;
			case "photo": EtceteraAndroid.answerPhoto(WordsFrom(w, 1)); return true;
			case "device":
				if (w.Length < 3) return false;
				// Stores the answer under the key w[1]. It is the rest of the line with its spaces
				// kept.
				AndroidJavaObject.answers[w[1]] = rest;
				return true;
			case "wait": if (w.Length < 2) return false; PlayerLoop.Run(float.Parse(w[1], CultureInfo.InvariantCulture)); return true;
		}
		return false;
	}

	/// <summary>
	/// Rejoins with single spaces, so a run of spaces between the second and third words becomes
	/// one.
	/// </summary>
	static string WordsFrom(string[] w, int from) { return string.Join(" ", w, from, w.Length - from); }

	void Show(GameObject go, string path)
	{
		// An inactive object and its whole subtree are left out. Find still reaches them.
		if (!go.activeInHierarchy) return;
		StringBuilder sb = new StringBuilder(path);
		foreach (Component c in go.GetComponents<Component>())
		{
			// Newlines are escaped so each object stays on one output line.
			if (c is UILabel label) sb.Append("  label=\"").Append(label.text.Replace("\n", "\\n")).Append('"');
			else if (c is UIInput input) sb.Append("  input=\"").Append(input.text).Append('"');
			else if (c is UICheckbox box) sb.Append("  checked=").Append(box.isChecked ? "true" : "false");
			else if (c is UISlider slider) sb.Append("  slider=").Append(slider.sliderValue.ToString("0.##", CultureInfo.InvariantCulture));
			else if (c is UIPanel panel) sb.Append("  clip=").Append(panel.clipRange.y.ToString("0.##", CultureInfo.InvariantCulture));
			else if (c is XNoteManager) sb.Append("  time=").Append(XNoteManager.currentTime.ToString("0.000", CultureInfo.InvariantCulture));
			else if (c is XBaseNote note && note.isActive) sb.Append("  note=").Append(note.noteKey).Append(' ').Append(NoteTime(note.noteID));
		}
		m_Out.WriteLine(sb.ToString());
		// The counts come first, so "[i]" is added only to names that repeat. The index counts
		// inactive siblings too, as Child does, even though show does not print them.
		Dictionary<string, int> count = new Dictionary<string, int>(), seen = new Dictionary<string, int>();
		foreach (Transform child in go.transform) count[child.name] = count.GetValueOrDefault(child.name) + 1;
		foreach (Transform child in go.transform)
		{
			// The count starts from -1, so the first sibling of a name is [0].
			int i = seen[child.name] = seen.GetValueOrDefault(child.name, -1) + 1;
			Show(child.gameObject, path + "/" + child.name + (count[child.name] > 1 ? "[" + i + "]" : ""));
		}
	}

	// a key note's time in the song, from its number in the chart
	static string NoteTime(int noteID)
	{
		// Only chart entries whose IsNote() is true are matched by noteID.
		ZNoteData data = ZGameMusic.CurMusic.noteTrack.m_NoteList.Find(n => n.IsNote() && n.noteID == noteID);
		return data.fPlayTime.ToString("0.000", CultureInfo.InvariantCulture);
	}
}
