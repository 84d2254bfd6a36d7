/*
 * Describes one timed item of a track (a key, sound, tempo, beat or event) with its time in
 * seconds. It sorts by fPlayTime. Hold notes keep an end time in fLongTime, and linked ones also
 * keep a chain of ZLinkData.
 */
using System;
using System.Collections.Generic;

public class ZNoteData : IComparable
{
	public int noteID;
	public NoteType iType;
	public NoteKey iKey;
	public short iData;
	public short iLink;
	public float fTempo;
	public float fPlayTime;
	public float fLongTime;
	public float fFlashTime;
	public ZLinkData LinkData;
	public List<float> scoreTimes;

	public bool IsNote()
	{
		return iType == NoteType.KEY;
	}

	public bool IsSound()
	{
		return iType == NoteType.SOUND;
	}

	public bool IsTempo()
	{
		return iType == NoteType.TEMPO;
	}

	public bool IsBeat()
	{
		return iType == NoteType.BEAT;
	}

	public bool IsEvent()
	{
		return iType == NoteType.EVENT;
	}

	/// <summary>
	/// fLongTime holds an absolute end time; iLink 0 marks a plain hold, and a nonzero value marks
	/// a link note.
	/// </summary>
	public bool IsLongNote()
	{
		return this.fLongTime > 0f && this.iLink == 0;
	}

	public bool IsLinkNote()
	{
		return this.fLongTime > 0f && this.iLink != 0;
	}

	public int CompareTo(object obj)
	{
		ZNoteData other = obj as ZNoteData;
		return this.fPlayTime.CompareTo(other.fPlayTime);
	}

	/// <summary>
	/// Walks nextLink from LinkData to the tail of the chain; LinkData must be set.
	/// </summary>
	public ZLinkData GetLastLinkData()
	{
		ZLinkData linkData = LinkData;
		for (ZLinkData nextData = LinkData.nextLink; nextData != null; nextData = nextData.nextLink)
		{
			linkData = nextData;
		}
		return linkData;
	}
}
