/// <summary>
/// Enumerations for note types, seven note keys, judgement grades, key events and note kinds.
/// </summary>
public enum NoteType
{
	NONE = 0,
	KEY,
	SOUND,
	TEMPO,
	BEAT,
	EVENT,
}

public enum NoteKey
{
	KEY_0 = 0,
	KEY_1,
	KEY_2,
	KEY_3,
	KEY_4,
	KEY_5,
	KEY_6,
}

public enum NoteDecide
{
	NONE = 0,
	GREAT,
	COOL,
	GOOD,
	BAD,
	MISS,
}

public enum KeyEvent
{
	KEY_DOWN = 0,
	KEY_UP,
	KEY_OUT,
	KEY_PASS,
}

public enum NoteKind
{
	NONE = 0,
	RING,
	LONG,
	LINK,
}
