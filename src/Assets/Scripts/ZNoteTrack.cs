/*
 * Holds one chart's notes and sound clips. AddNote and AddSound fill it, and Finally must run once
 * loading ends to sort the notes, number them and compute NoteCount. Notes within 0.01 of the
 * previous note's play time form a pair that shares an earlier flash time.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class ZNoteTrack
{
	private float m_fPlayTime =0.0f;
	private float m_fBeatTime = 0.0f;
	private float m_fBaseTempo = 0.0f;
	
	private int m_nNoteCount = 0;
	
	public List<ZNoteData> m_NoteList = new List<ZNoteData>();
	public Dictionary<int, AudioClip> m_SoundMap = new Dictionary<int, AudioClip>();

    public ZNoteTrack()
	{
	}

    public int NoteCount
    {
        get { return m_nNoteCount; }
    }

    public float PlayTime
	{
		get { return m_fPlayTime; }
		set { m_fPlayTime= value; }
	}

	public float BeatTime
	{
		get { return m_fBeatTime; }
		set { m_fBeatTime= value; }
	}

	public float BaseTempo
	{
		get { return m_fBaseTempo; }
		set { m_fBaseTempo= value; }
	}

    public void AddNote(ZNoteData kNote)
	{
		m_NoteList.Add( kNote );
	}
	
	public void AddSound(int id,AudioClip sound)
	{
		// Dictionary.Add throws ArgumentException on a repeated id.
		m_SoundMap.Add(id, sound);		
	}
	
	public void Finally()
	{
		if(m_NoteList.Count > 0)
		{
            int instanceID = 0;
			m_nNoteCount = 0;

			// Sorting first makes kPrevNote the neighbor in play order for the pair check.
			m_NoteList.Sort();
			ZNoteData kPrevNote = null;

            foreach (ZNoteData _note in m_NoteList)
            {
                if (_note.IsNote())
                {
                    _note.noteID = ++instanceID;
                    if (_note.IsLongNote())
                    {
                        // Long and link notes count twice toward NoteCount and other notes once,
                        // so one long note and two plain notes give 4.
                        m_nNoteCount += 2;
                    }
                    else if (_note.IsLinkNote())
                    {
                        m_nNoteCount += 2;
                    }
                    else
                    {
                        m_nNoteCount++;
                    }
                    // Check Twin Note
                    if (kPrevNote != null && Mathf.Abs(_note.fPlayTime - kPrevNote.fPlayTime) < 0.01f)	// Twin Check
                    {
                        // Example: NoteShowTime 1.0 and play time 10 give both notes a flash time
                        // of 9.3.
                        _note.fFlashTime = _note.fPlayTime - ZGameApp.NoteShowTime*0.7f;
                        kPrevNote.fFlashTime = _note.fFlashTime;
                    }

                    kPrevNote = _note;
                }
            }
		}	
	}
	
	public AudioClip GetSound(int id)
	{
		if( m_SoundMap.ContainsKey(id) )
		{
			return m_SoundMap[id];
		}
		
		return null;	
	}
}
