/*
 * Builds a ZNoteTrack from two chart assets, a binary "xnt" chart and an "xne" XML effect list,
 * taken from an AssetBundle or from files in a local folder. ReadXnt runs first: it reads the
 * header and tracks, collects tempo changes, and sets the base tempo and beat that GetPlayTime
 * needs. It then creates the notes and loads the sound table. ReadXne adds effect notes on the
 * same time scale, and m_fPlayTime, the latest start or end time seen, becomes the track's
 * PlayTime before Finally is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using UnityEngine;

public class ZNoteReader
{
	/// <summary>
	/// These values match the track type byte read from the file: SOUND 0, NOTE 1, TEMPO 2, EFFECT
	/// 3.
	/// </summary>
	private enum eNoteTrackType : byte
	{
		SOUND,
		NOTE,
		TEMPO,
		EFFECT
	}

	/// <summary>
	/// Codes stored in iType for xne effects; ReadXne maps Type attribute names to them, and any
	/// nonzero code becomes an EVENT note.
	/// </summary>
	private enum eNoteInfoType : byte
	{
		BEAT,
		KEYEX,
		WRONG,
		TEMPO,
		SPEED,
		CAMERA,
		EVENT,
		SOLOSTART,
		SOLOEND,
		START
	}

	/// <summary>
	/// Four identity bytes, a two-byte version (major, minor) and the number of tracks that follow.
	/// </summary>
	private struct S_NOTEREADER_HEADER
	{
		public byte[] identity;
		public byte[] version;
		public byte nModes;
	}

	private struct S_NOTEREADER_TRACKINFO
	{
		public byte iType;
		public byte nPlayer;
		public byte nKey;
		public byte nTune;
		public byte nNote;
		public byte iDifficult;
		public byte nBeat1;
		public byte nBeat2;
		public float fTempo;
		public int nNoteCount;
	}

	/// <summary>
	/// Layout of one note record: type byte, bar Int16, grid Single, key byte, data Int16, link
	/// Int16 (absent in version 1.0) and tempo Single. That makes 16 bytes in version 2.0 and 14 in
	/// version 1.0.
	/// </summary>
	private struct S_NOTEREADER_NOTEINFO
	{
		public byte iType;
		public short nTune;
		public float fGrid;
		public byte iKey;
		public short nData;
		public short iLink;
		public float fTempo;
	}

	/// <summary>
	/// Version 1.0 is still accepted; it sets m_bOldVer and reads notes without the link field.
	/// </summary>
	private const int NOTE_FILE_OLD_VERSION_MAJOR = 1;

	private const int NOTE_FILE_OLD_VERSION_MINOR = 0;

	private const int NOTE_FILE_VERSION_MAJOR = 2;

	private const int NOTE_FILE_VERSION_MINOR = 0;

	/// <summary>
	/// Tempo changes in file order; GetPlayTime assumes they ascend by position.
	/// </summary>
	private List<S_NOTEREADER_NOTEINFO> m_vecTempo = new List<S_NOTEREADER_NOTEINFO>();

	private bool m_bOldVer;

	private int m_nBaseBeat;

	private float m_fBaseTempo;

	private float m_fPlayTime;

	private string m_assetPath;

	/// <summary>
	/// Notes that start a link chain, searched so that later link segments can be attached to them.
	/// </summary>
	private List<ZNoteData> m_vecLinkNote = new List<ZNoteData>();

	public string error
	{
		get;
		set;
	}

	public string warning
	{
		get;
		set;
	}

	/// <summary>
	/// The bundle is also passed to ReadXnt so that sounds load from it; any failure leaves a
	/// message in error and returns null.
	/// </summary>
	public ZNoteTrack CreateNoteTrack(AssetBundle bundle)
	{
		this.m_fPlayTime = 0f;
		ZNoteTrack track = new ZNoteTrack();
		TextAsset xntAsset = bundle.Load("xnt", typeof(TextAsset)) as TextAsset;
		if (xntAsset == null)
		{
			this.error = "bundle.Load(xnt)";
			return null;
		}
		using (BinaryReader br = new BinaryReader(new MemoryStream(xntAsset.bytes)))
		{
			if (!this.ReadXnt(track, br, bundle))
			{
				// The message ReadXnt wrote is kept, and the step name is appended after it.
				this.error += ", ReadXnt()";
				return null;
			}
		}
		TextAsset xneAsset = bundle.Load("xne", typeof(TextAsset)) as TextAsset;
		if (xneAsset == null)
		{
			this.error = "bundle.Load(xne)";
			return null;
		}
		using (XmlTextReader textReader = new XmlTextReader(new MemoryStream(xneAsset.bytes)))
		{
			if (!this.ReadXne(track, textReader))
			{
				this.error += ", ReadXne()";
				return null;
			}
		}
		track.PlayTime = this.m_fPlayTime;
		track.Finally();
		return track;
	}

	public ZNoteTrack CreateNoteTrack(string path)
	{
		this.m_fPlayTime = 0f;
		this.m_assetPath = "file://" + path + "\\";
		ZNoteTrack track = new ZNoteTrack();
		string xntURL = this.m_assetPath + "xnt.bytes";
		string xneURL = this.m_assetPath + "xne.bytes";
		WWW www = new WWW(xntURL);
		// Spins until the local read finishes, so this method blocks the calling thread.
		while (!www.isDone)
		{
		}
		if (!string.IsNullOrEmpty(www.error))
		{
			this.error = "WWW(xntURL)";
			return null;
		}
		using (BinaryReader br = new BinaryReader(new MemoryStream(www.bytes)))
		{
			// A null bundle makes ReadXnt load sounds from the same folder.
			if (!this.ReadXnt(track, br, null))
			{
				this.error += "ReadXnt()";
				return null;
			}
		}
		www = new WWW(xneURL);
		while (!www.isDone)
		{
		}
		if (!string.IsNullOrEmpty(www.error))
		{
			this.error = "WWW(xneURL)";
			return null;
		}
		using (XmlTextReader textReader = new XmlTextReader(new MemoryStream(www.bytes)))
		{
			if (!this.ReadXne(track, textReader))
			{
				this.error += "ReadXne()";
				return null;
			}
		}
		track.PlayTime = this.m_fPlayTime;
		track.Finally();
		return track;
	}

	private bool ReadXnt(ZNoteTrack track, BinaryReader reader, AssetBundle bundle)
	{
		ASCIIEncoding encoding = new ASCIIEncoding();
		float tempoGridTime = 0f;
		S_NOTEREADER_HEADER noteHeader = default(S_NOTEREADER_HEADER);
		noteHeader.identity = reader.ReadBytes(4);
		noteHeader.version = reader.ReadBytes(2);
		noteHeader.nModes = reader.ReadByte();
		// The first four bytes must equal a fixed identity before anything else is read.
		if (noteHeader.identity[0] != 88 || noteHeader.identity[1] != 78 || noteHeader.identity[2] != 79 || noteHeader.identity[3] != 84)
		{
			this.error += "dismatch xnot, ";
			return false;
		}
		if (noteHeader.version[0] != NOTE_FILE_VERSION_MAJOR || noteHeader.version[1] != NOTE_FILE_VERSION_MINOR)
		{
			if (noteHeader.version[0] != NOTE_FILE_OLD_VERSION_MAJOR || noteHeader.version[1] != NOTE_FILE_OLD_VERSION_MINOR)
			{
				this.error += "dismatch version, ";
				return false;
			}
			this.m_bOldVer = true;
		}
		// Skips three length-prefixed byte strings, each a count byte followed by that many bytes,
		// and then one more byte.
		for (int i = 0; i < 3; i++)
		{
			byte count = reader.ReadByte();
			if (count > 0)
			{
				reader.ReadBytes(count);
			}
		}
		reader.ReadByte();
		S_NOTEREADER_TRACKINFO trackInfo = default(S_NOTEREADER_TRACKINFO);
		for (int j = 0; j < noteHeader.nModes; j++)
		{
			trackInfo.iType = reader.ReadByte();
			trackInfo.nPlayer = reader.ReadByte();
			trackInfo.nKey = reader.ReadByte();
			trackInfo.nTune = reader.ReadByte();
			trackInfo.nNote = reader.ReadByte();
			trackInfo.iDifficult = reader.ReadByte();
			trackInfo.nBeat1 = reader.ReadByte();
			trackInfo.nBeat2 = reader.ReadByte();
			trackInfo.fTempo = reader.ReadSingle();
			trackInfo.nNoteCount = reader.ReadInt32();
			// Tempo records are only stored here. They become notes when the NOTE track is read,
			// so the tempo track must come before it for its changes to appear as notes and to
			// affect note times.
			if (trackInfo.iType == (byte)eNoteTrackType.TEMPO)
			{
				S_NOTEREADER_NOTEINFO noteInfos = default(S_NOTEREADER_NOTEINFO);
				for (int k = 0; k < trackInfo.nNoteCount; k++)
				{
					noteInfos.iType = reader.ReadByte();
					noteInfos.nTune = reader.ReadInt16();
					noteInfos.fGrid = reader.ReadSingle();
					noteInfos.iKey = reader.ReadByte();
					noteInfos.nData = reader.ReadInt16();
					noteInfos.iLink = (this.m_bOldVer ? (short)0 : reader.ReadInt16());
					noteInfos.fTempo = reader.ReadSingle();
					// Bar numbers are shifted down by one before any time is computed.
					noteInfos.nTune -= 1;
					this.m_vecTempo.Add(noteInfos);
				}
			}
			else
			{
				if (trackInfo.iType == (byte)eNoteTrackType.NOTE)
				{
					if (trackInfo.fTempo <= 0f)
					{
						this.error += "(trackInfo.fTempo<=0), ";
						return false;
					}
					this.m_nBaseBeat = trackInfo.nBeat1;
					this.m_fBaseTempo = trackInfo.fTempo;
					// A quarter of one beat in seconds; at 120 BPM, 60 / 120 / 4 = 0.125 s.
					tempoGridTime = 60f / this.m_fBaseTempo / 4f;
					track.BaseTempo = this.m_fBaseTempo;
					// Example: 4 beats per bar at 120 BPM gives 2 s per bar, so a quarter bar with
					// no earlier tempo change is 0.5 s.
					track.BeatTime = this.GetPlayTime(0, 1f / this.m_nBaseBeat);
					foreach (S_NOTEREADER_NOTEINFO tempoInfo in this.m_vecTempo)
					{
						ZNoteData noteData = new ZNoteData();
						noteData.iType = NoteType.TEMPO;
						noteData.iKey = NoteKey.KEY_0;
						noteData.fTempo = tempoInfo.fTempo;
						noteData.fPlayTime = this.GetPlayTime(tempoInfo.nTune, tempoInfo.fGrid);
						track.AddNote(noteData);
					}
					for (int tune = 0; tune < trackInfo.nTune; tune++)
					{
						for (int beat = 0; beat < this.m_nBaseBeat; beat++)
						{
							ZNoteData noteData = new ZNoteData();
							noteData.iType = NoteType.BEAT;
							noteData.iKey = NoteKey.KEY_0;
							noteData.fTempo = 0f;
							noteData.fPlayTime = this.GetPlayTime(tune, 1f * beat / this.m_nBaseBeat);
							track.AddNote(noteData);
						}
					}
				}
				int maxTune = 0;
				S_NOTEREADER_NOTEINFO noteInfos = default(S_NOTEREADER_NOTEINFO);
				for (int l = 0; l < trackInfo.nNoteCount; l++)
				{
					noteInfos.iType = reader.ReadByte();
					noteInfos.nTune = reader.ReadInt16();
					noteInfos.fGrid = reader.ReadSingle();
					noteInfos.iKey = reader.ReadByte();
					noteInfos.nData = reader.ReadInt16();
					noteInfos.iLink = (this.m_bOldVer ? (short)0 : reader.ReadInt16());
					noteInfos.fTempo = reader.ReadSingle();
					noteInfos.nTune -= 1;
					NoteType eNT = NoteType.NONE;
					switch (noteInfos.iType)
					{
					case 0:
						// Type 0 is a key on the NOTE track and a sound on any other track; every
						// other type becomes an event.
						eNT = ((trackInfo.iType != (byte)eNoteTrackType.NOTE) ? NoteType.SOUND : NoteType.KEY);
						break;
					default:
						eNT = NoteType.EVENT;
						break;
					}
					if (eNT != NoteType.NONE)
					{
						ZNoteData noteData = new ZNoteData();
						noteData.iType = eNT;
						noteData.iKey = ((eNT != NoteType.KEY) ? NoteKey.KEY_0 : ((NoteKey)noteInfos.iKey));
						noteData.iData = noteInfos.nData;
						noteData.iLink = noteInfos.iLink;
						float playTime = this.GetPlayTime(noteInfos.nTune, noteInfos.fGrid);
						// Key notes are pushed 0.11 s later, and their end time is pushed by the
						// same amount.
						noteData.fPlayTime = ((eNT != NoteType.KEY) ? playTime : (playTime + 0.11f));
						// A positive fTempo in a note record is a length in bars, which
						// GetLongTime turns into an absolute end time.
						if (noteInfos.fTempo > 0f)
						{
							float longTime = this.GetLongTime(noteInfos.nTune, noteInfos.fGrid, noteInfos.fTempo);
							noteData.fLongTime = ((eNT != NoteType.KEY) ? longTime : (longTime + 0.11f));
							if (noteData.iLink != 0)
							{
								// A link segment that joins an existing chain is not added as a
								// note of its own.
								if (!this.CheckLinkNote(noteData, tempoGridTime))
								{
									track.AddNote(noteData);
								}
							}
							else
							{
								track.AddNote(noteData);
							}
						}
						else
						{
							noteData.fLongTime = 0f;
							track.AddNote(noteData);
						}
						this.m_fPlayTime = ((noteData.fPlayTime <= this.m_fPlayTime) ? this.m_fPlayTime : noteData.fPlayTime);
						this.m_fPlayTime = ((noteData.fLongTime <= this.m_fPlayTime) ? this.m_fPlayTime : noteData.fLongTime);
						maxTune = ((noteInfos.nTune <= maxTune) ? maxTune : noteInfos.nTune);
					}
				}
			}
		}
		// Scoring ticks: a hold of at least three grid steps loses one step at its end. A tick
		// then goes at every step after the start, up to one step before the end. Example with
		// 0.125 s steps, start 1.0 and end 1.5: 0.5 ≥ 0.375, so the end becomes 1.375 and the
		// ticks are 1.125 and 1.25.
		foreach (ZNoteData noteData in track.m_NoteList)
		{
			if (noteData.IsLongNote())
			{
				if (noteData.fLongTime - noteData.fPlayTime >= tempoGridTime * 3f)
				{
					noteData.fLongTime -= tempoGridTime;
				}
				noteData.scoreTimes = new List<float>();
				for (float t = noteData.fPlayTime + tempoGridTime; t <= noteData.fLongTime - tempoGridTime; t += tempoGridTime)
				{
					noteData.scoreTimes.Add(t);
				}
			}
			else if (noteData.IsLinkNote())
			{
				// For link notes, the code walks to the last pair of the chain. The shortening
				// looks only at that last segment, while the ticks span from the head's start to
				// the tail's time.
				ZLinkData linkData = noteData.LinkData;
				ZLinkData lastData = linkData.nextLink;
				while (lastData.nextLink != null)
				{
					linkData = lastData;
					lastData = lastData.nextLink;
				}
				if (lastData.fPlayTime - linkData.fPlayTime >= tempoGridTime * 3f)
				{
					lastData.fPlayTime -= tempoGridTime;
				}
				noteData.scoreTimes = new List<float>();
				for (float t = noteData.fPlayTime + tempoGridTime; t <= lastData.fPlayTime - tempoGridTime; t += tempoGridTime)
				{
					noteData.scoreTimes.Add(t);
				}
			}
		}
		// Sound table: a count, then for each sound an Int32 id, an Int32 name length and that
		// many ASCII name bytes.
		int nSoundCount = reader.ReadInt32();
		if (nSoundCount > 0)
		{
			for (int k = 0; k < nSoundCount; k++)
			{
				int iData = reader.ReadInt32();
				int nLength = reader.ReadInt32();
				string fileName = encoding.GetString(reader.ReadBytes(nLength));
				AudioClip clip = null;
				if (bundle != null)
				{
					// Bundle assets are looked up by name without extension.
					fileName = Path.GetFileNameWithoutExtension(fileName);
					clip = bundle.Load(fileName, typeof(AudioClip)) as AudioClip;
				}
				else
				{
					WWW www = new WWW(this.m_assetPath + fileName);
					while (!www.isDone)
					{
					}
					if (string.IsNullOrEmpty(www.error))
					{
						clip = www.GetAudioClip(false, false);
					}
					else
					{
						// If the listed file can't be read, the same name with .mp3 is tried.
						fileName = Path.GetFileNameWithoutExtension(fileName);
						fileName += ".mp3";
						www = new WWW(this.m_assetPath + fileName);
						while (!www.isDone)
						{
						}
						if (string.IsNullOrEmpty(www.error))
						{
							clip = www.GetAudioClip(false, false);
						}
					}
				}
				if (clip != null)
				{
					track.AddSound(iData, clip);
				}
				else
				{
					// A missing sound doesn't fail the load; it only adds to warning.
					this.warning = this.warning + "can't create sound: " + this.m_assetPath + fileName + ", ";
				}
			}
		}
		return true;
	}

	private bool ReadXne(ZNoteTrack track, XmlTextReader reader)
	{
		S_NOTEREADER_NOTEINFO noteInfo = default(S_NOTEREADER_NOTEINFO);
		XmlDocument xml = new XmlDocument();
		try
		{
			reader.XmlResolver = null;
			xml.Load(reader);
			// Reading starts at the first EffectNote under the StageAndCameraEffect root and
			// continues through every following sibling, whatever its name; non-elements are
			// skipped.
			XmlNode xmlTop = xml["StageAndCameraEffect"];
			if (xmlTop != null)
			{
				XmlNode sectionNode = xmlTop["EffectNote"];
				while (sectionNode != null)
				{
					XmlElement elem = sectionNode as XmlElement;
					if (elem != null)
					{
						// The type is reset for each element, so an unknown or missing Type stays
						// 0 and becomes a SOUND note.
						noteInfo.iType = 0;
						string type = elem.GetAttribute("Type");
						if (type != null)
						{
							if (type != "Tempo")
							{
								if (type != "Camera")
								{
									if (type != "Stage")
									{
										if (type != "FeverTimeStart")
										{
											if (type != "FeverTimeEnd")
											{
												if (type == "MotionStart")
												{
													noteInfo.iType = (byte)eNoteInfoType.START;
												}
											}
											else
											{
												noteInfo.iType = (byte)eNoteInfoType.SOLOEND;
											}
										}
										else
										{
											noteInfo.iType = (byte)eNoteInfoType.SOLOSTART;
										}
									}
									else
									{
										noteInfo.iType = (byte)eNoteInfoType.EVENT;
									}
								}
								else
								{
									noteInfo.iType = (byte)eNoteInfoType.CAMERA;
								}
							}
							else
							{
								noteInfo.iType = (byte)eNoteInfoType.TEMPO;
							}
						}
						noteInfo.nTune = short.Parse(elem.GetAttribute("Tune"));
						// Grid is parsed with the invariant culture, while Tune and Data use the
						// current culture. A bad number throws rather than being caught below,
						// since only XmlException is handled.
						noteInfo.fGrid = float.Parse(elem.GetAttribute("Grid"), System.Globalization.CultureInfo.InvariantCulture);
						noteInfo.nData = short.Parse(elem.GetAttribute("Data"));
						noteInfo.iKey = 0;
						noteInfo.fTempo = 0f;
						if (noteInfo.iType != (byte)eNoteInfoType.TEMPO)
						{
							ZNoteData noteData = new ZNoteData();
							noteData.iType = ((noteInfo.iType != 0) ? NoteType.EVENT : NoteType.SOUND);
							noteData.iKey = NoteKey.KEY_0;
							noteData.iData = noteInfo.nData;
							noteData.fPlayTime = this.GetPlayTime(noteInfo.nTune, noteInfo.fGrid);
							track.AddNote(noteData);
							this.m_fPlayTime = ((noteData.fPlayTime <= this.m_fPlayTime) ? this.m_fPlayTime : noteData.fPlayTime);
						}
					}
					sectionNode = sectionNode.NextSibling;
				}
			}
		}
		catch (XmlException e)
		{
			e.ToString();
			return false;
		}
		return true;
	}

	/// <summary>
	/// Converts a bar position to seconds by summing the segments between tempo changes, each at
	/// its own seconds per bar. Example: 4 beats per bar at 120 BPM (2 s per bar) with a change to
	/// 60 BPM (4 s per bar) at bar 2.0; position 3.5 gives 2 × 2 + 1.5 × 4 = 10 s.
	/// </summary>
	private float GetPlayTime(int nTune, float fGrid)
	{
		float fChangeGrid = 0f;
		float fPrevGrid = 0f;
		float fGridTime = this.m_nBaseBeat * (60f / this.m_fBaseTempo);
		float fPlayTime = 0f;
		float fBar = nTune + fGrid;
		foreach (S_NOTEREADER_NOTEINFO noteInfo in this.m_vecTempo)
		{
			fChangeGrid = noteInfo.nTune + noteInfo.fGrid;
			// Changes are taken in list order, so the first one past the target ends the walk.
			if (fBar < fChangeGrid)
			{
				break;
			}
			fPlayTime += (fChangeGrid - fPrevGrid) * fGridTime;
			fPrevGrid = fChangeGrid;
			fGridTime = this.m_nBaseBeat * (60f / noteInfo.fTempo);
		}
		return fPlayTime + (fBar - fPrevGrid) * fGridTime;
	}

	/// <summary>
	/// Adds a length of fRatio bars to the start position, carrying the fraction into the bar
	/// count. Example: bar 3, grid 0.75 and ratio 1.5 give bar 4 and grid 1.25, which carries to
	/// bar 5, grid 0.25.
	/// </summary>
	private float GetLongTime(int nTune, float fGrid, float fRatio)
	{
		int offsetBar = (int)fRatio;
		float offsetGrid = fRatio - offsetBar;
		int tuneBar = nTune + offsetBar;
		float gridSum = fGrid + offsetGrid;
		if (gridSum >= 1f)
		{
			tuneBar++;
			gridSum -= 1f;
		}
		else if (gridSum < 0f)
		{
			tuneBar--;
			gridSum += 1f;
		}
		return this.GetPlayTime(tuneBar, gridSum);
	}

	/// <summary>
	/// Returns true when the note was merged into an existing chain, and false when it starts a new
	/// one that the caller must add.
	/// </summary>
	private bool CheckLinkNote(ZNoteData tarNote, float fGridTime)
	{
		// iLink 1 steps to the previous key and any other nonzero value to the next, wrapping
		// within 1 to 6; for example, key 1 with iLink 1 gives 0, which wraps to 6.
		int nReverseLink = (tarNote.iLink != 1) ? ((int)(tarNote.iKey + 1)) : ((int)tarNote.iKey - 1);
		if (nReverseLink < 1)
		{
			nReverseLink = 6;
		}
		if (nReverseLink > 6)
		{
			nReverseLink = 1;
		}
		ZLinkData reverseData = new ZLinkData();
		reverseData.iKey = (NoteKey)nReverseLink;
		reverseData.iData = 0;
		// The closing node sits on the neighbouring key at this note's end time.
		reverseData.fPlayTime = tarNote.fLongTime;
		reverseData.nextLink = null;
		foreach (ZNoteData node in this.m_vecLinkNote)
		{
			ZLinkData lastNode = node.GetLastLinkData();
			// A chain continues when its tail is on this note's key and within 0.3 s of this
			// note's start. The tail then takes this note's data and start time, and the new
			// closing node is appended after it.
			if (lastNode.iKey == tarNote.iKey && Mathf.Abs(lastNode.fPlayTime - tarNote.fPlayTime) < 0.3f)
			{
				lastNode.iData = tarNote.iData;
				lastNode.fPlayTime = tarNote.fPlayTime;
				lastNode.nextLink = reverseData;
				return true;
			}
		}
		ZLinkData linkData = new ZLinkData();
		linkData.iKey = tarNote.iKey;
		linkData.iData = tarNote.iData;
		linkData.fPlayTime = tarNote.fPlayTime;
		linkData.nextLink = reverseData;
		tarNote.LinkData = linkData;
		this.m_vecLinkNote.Add(tarNote);
		return false;
	}
}
