/*
 * Keeps the game's music catalogue in static memory. LoadMusicData is a coroutine that downloads
 * three XML documents in order: artists, then songs, then recommendation lists. It fills ZArtist,
 * this class's list and ID dictionary, and ZRecommendMusic, and reports progress from 0 to 1. It
 * ends by calling completeHandle with null on success or with an error text, after which the later
 * phases are skipped. Recommendations must load after songs because they resolve song IDs through
 * FindMusicData and match levels against the loaded list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public static class ZMusicDB
{
	/// <summary>
	/// Loaded songs; after a load the list is sorted by title, with isNew already set from a date
	/// ordering.
	/// </summary>
	private static List<ZMusicData> m_MusicList = new List<ZMusicData>();

	/// <summary>
	/// Same entries keyed by musicID; Add throws on a duplicate INDEX in the song XML.
	/// </summary>
	private static Dictionary<int, ZMusicData> m_MusicDic = new Dictionary<int, ZMusicData>();

	/// <summary>
	/// Set only when all three phases succeed; while true, LoadMusicData reports completion at once
	/// without downloading.
	/// </summary>
	private static bool m_bLoaded = false;
	
	public static List<ZMusicData> MusicList
	{
		get
		{
			return m_MusicList;
		}
	}

	/// <summary>
	/// ZArtist and ZRecommendMusic are cleared too, since they hold references to entries from this
	/// list.
	/// </summary>
	public static void Clear()
	{
		ZArtist.Clear();
		ZRecommendMusic.Clear();
		using (List<ZMusicData>.Enumerator enumerator = m_MusicList.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				ZMusicData current = enumerator.Current;
				current.Dispose();
			}
		}
		m_MusicDic.Clear();
		m_MusicList.Clear();
		m_bLoaded = false;
	}

	/// <summary>
	/// Returns null for an ID that was never loaded, which includes disabled songs.
	/// </summary>
	public static ZMusicData FindMusicData(int musicID)
	{
		if (m_MusicDic.ContainsKey(musicID))
		{
			return m_MusicDic[musicID];
		}
		return null;
	}

	/// <summary>
	/// The rank text goes through ZGameUtils.StringToRank; an unknown ID changes nothing and only
	/// logs a warning.
	/// </summary>
	public static void SetTotalMusicRecord(int musicID, int score, string rank, int playcount)
	{
		if (m_MusicDic.ContainsKey(musicID))
		{
			m_MusicDic[musicID].totalScore = score;
			m_MusicDic[musicID].rank = ZGameUtils.StringToRank(rank);
			m_MusicDic[musicID].totalPlayCount = playcount;
		}
		else
		{
			UnityEngine.Debug.LogWarning("can't found music id : " + musicID);
		}
	}

	/// <summary>
	/// Zeroes weekly score and play count on every loaded song, so songs with no later
	/// SetWeekMusicRecord call show zero.
	/// </summary>
	public static void ResetWeekMusicRecord()
	{
		using (List<ZMusicData>.Enumerator enumerator = m_MusicList.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				ZMusicData current = enumerator.Current;
				current.weekPlayCount = 0;
				current.weekScore = 0;
			}
		}
	}

	public static void SetWeekMusicRecord(int musicID, int score, int playcount)
	{
		if (m_MusicDic.ContainsKey(musicID))
		{
			m_MusicDic[musicID].weekScore = score;
			m_MusicDic[musicID].weekPlayCount = playcount;
		}
		else
		{
			UnityEngine.Debug.LogWarning("can't found music id : " + musicID);
		}
	}

	/// <summary>
	/// Each phase yields on its download and then once per parsed item, spreading the work over
	/// fixed updates. Progress weights are 0.3 for artists, 0.6 for songs and 0.1 for
	/// recommendations, so the last item reports 1.
	/// </summary>
	public static IEnumerator LoadMusicData(Action<string> completeHandle, Action<float> onLoadUpdate)
	{
		bool bContinue = true;
		if (m_bLoaded)
		{
			bContinue = false;
			completeHandle(null);
		}
		if (bContinue)
		{
			onLoadUpdate(0f);
		}
		if (bContinue)
		{
			// Example: with 10 artists, the fifth one reports 5 / 10 * 0.3 = 0.15.
			float fLoadRatio = 0.3f;
			WWW www = new WWW(ZGameURL.ArtistDataURL);
			yield return www;
			if (www.error == null)
			{
				XmlDocument xmlDoc = new XmlDocument();
				// With no resolver, DTDs or external entities referenced by the document are not
				// fetched.
				xmlDoc.XmlResolver = null;
				try
				{
					byte[] byteData = System.Text.Encoding.UTF8.GetBytes(www.text);
					System.IO.MemoryStream ms = new System.IO.MemoryStream(byteData);
					xmlDoc.Load(ms);
				}
				catch (XmlException e)
				{
					UnityEngine.Debug.LogException(e);
					bContinue = false;
					// Later phases test bContinue, so after this callback nothing more loads and
					// m_bLoaded stays false.
					completeHandle("artistdata.xml load error");
				}
				if (bContinue)
				{
					int nCount = 0;
					int nTotal = xmlDoc.SelectNodes("ARTISTDATA/ARTIST").Count;
					foreach (XmlNode node in xmlDoc.SelectNodes("ARTISTDATA/ARTIST"))
					{
						int id = int.Parse(node.SelectSingleNode("ID").InnerText);
						string desc = node.SelectSingleNode("DESC").InnerText;
						// Turns the two-character sequence backslash-n in the description into a
						// real line break.
						ZArtist.Add(id, node.SelectSingleNode("NAME").InnerText, node.SelectSingleNode("NAMEKOR").InnerText, desc.Replace("\\n", "\n"));
						nCount++;
						onLoadUpdate((float)nCount / nTotal * fLoadRatio);
						yield return new WaitForFixedUpdate();
					}
				}
			}
			else
			{
				bContinue = false;
				completeHandle(www.error);
			}
		}
		if (bContinue)
		{
			WWW www = new WWW(ZGameURL.MusicDataURL);
			yield return www;
			if (www.error == null)
			{
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.XmlResolver = null;
				try
				{
					byte[] byteData = System.Text.Encoding.UTF8.GetBytes(www.text);
					System.IO.MemoryStream ms = new System.IO.MemoryStream(byteData);
					xmlDoc.Load(ms);
				}
				catch (XmlException e)
				{
					UnityEngine.Debug.LogException(e);
					bContinue = false;
					completeHandle("musicdata.xml load error");
				}
				if (bContinue)
				{
					float fLoadRatio = 0.6f;
					int nCount = 0;
					int nTotal = 0;
					// The first pass counts only enabled songs, so the progress denominator
					// matches the songs actually added.
					foreach (XmlNode node in xmlDoc.SelectNodes("MUSICDATA/MUSIC"))
					{
						if (int.Parse(node.SelectSingleNode("ENABLE").InnerText) != 0)
						{
							nTotal++;
						}
					}
					foreach (XmlNode node in xmlDoc.SelectNodes("MUSICDATA/MUSIC"))
					{
						// ENABLE of 0 drops the song entirely: it gets no list entry, no
						// dictionary key and no artist link.
						if (int.Parse(node.SelectSingleNode("ENABLE").InnerText) != 0)
						{
							ZMusicData musicData = new ZMusicData();
							musicData.musicID = int.Parse(node.SelectSingleNode("INDEX").InnerText);
							musicData.assetName = node.SelectSingleNode("ID").InnerText;
							musicData.title = node.SelectSingleNode("TITLE").InnerText;
							musicData.artist = node.SelectSingleNode("ARTISTNAME").InnerText;
							musicData.bpm = node.SelectSingleNode("BPM").InnerText;
							musicData.pattern = node.SelectSingleNode("PATTERN").InnerText;
							musicData.playtime = node.SelectSingleNode("PLAYTIME").InnerText;
							musicData.level = int.Parse(node.SelectSingleNode("LEVEL").InnerText);
							musicData.notes = node.SelectSingleNode("NOTES").InnerText;
							musicData.date = node.SelectSingleNode("DATE").InnerText;
							musicData.version = int.Parse(node.SelectSingleNode("VERSION").InnerText);
							// Level 0 is stored as 1, so a recommendation LEVEL value of 0 matches
							// no song.
							if (musicData.level == 0)
							{
								musicData.level = 1;
							}
							// When the data bundle has no texture under the asset name, texIcon is
							// left unset.
							Texture texAlbum = ZGameApp.dataAssetBundle.Load(musicData.assetName, typeof(Texture)) as Texture;
							if (texAlbum != null)
							{
								musicData.texIcon = texAlbum;
							}
							m_MusicList.Add(musicData);
							m_MusicDic.Add(musicData.musicID, musicData);
							// ARTIST holds comma-separated artist IDs; entries of 0 are skipped,
							// so one song can be listed under several artists.
							string[] artistArray = node.SelectSingleNode("ARTIST").InnerText.Split(',');
							for (int i = 0; i < artistArray.Length; i++)
							{
								string artist = artistArray[i];
								int artistID = int.Parse(artist);
								if (artistID != 0)
								{
									ZArtist.AddMusic(artistID, musicData);
								}
							}
							nCount++;
							// Example: with 40 enabled songs, the twentieth one reports 0.3 + 20 /
							// 40 * 0.6 = 0.6.
							onLoadUpdate(0.3f + (float)nCount / nTotal * fLoadRatio);
							yield return new WaitForFixedUpdate();
						}
					}
					ZArtist.Sort();
					if (MusicList.Count > 0)
					{
						// CompareByDate puts the newest date first, with ties by ascending ID, so
						// MusicList[0] carries the latest date.
						MusicList.Sort(ZMusicData.CompareByDate);
						int dateCount = 0;
						string date = MusicList[0].date;
						// Every song sharing the newest date is marked new, however many there
						// are.
						foreach (ZMusicData data in MusicList)
						{
							if (data.date == date)
							{
								data.isNew = true;
								dateCount++;
							}
						}
						// The next newest songs are then marked until 20 are new. Example: 3 songs
						// on the newest date lead to 17 more being marked; if 25 share that date,
						// the first unmarked song hits the limit and the loop stops.
						foreach (ZMusicData data in MusicList)
						{
							if (data.isNew) continue;
							if (dateCount < 20)
							{
								data.isNew = true;
								dateCount++;
							}
							else
							{
								break;
							}
						}
						// Restores title order, which is the order MusicList callers see.
						MusicList.Sort(ZMusicData.CompareByTitle);
					}
				}
			}
			else
			{
				bContinue = false;
				completeHandle(www.error);
			}
		}
		if (bContinue)
		{
			float fLoadRatio = 0.1f;
			WWW www = new WWW(ZGameURL.RecommnedMusicDataURL);
			yield return www;
			if (www.error == null)
			{
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.XmlResolver = null;
				try
				{
					byte[] byteData = System.Text.Encoding.UTF8.GetBytes(www.text);
					System.IO.MemoryStream ms = new System.IO.MemoryStream(byteData);
					xmlDoc.Load(ms);
				}
				catch (XmlException e)
				{
					UnityEngine.Debug.LogException(e);
					bContinue = false;
					completeHandle("artistdata.xml load error");
				}
				if (bContinue)
				{
					int nCount = 0;
					int nTotal = xmlDoc.SelectNodes("RECOMMENDLIST/RECOMMEND").Count;
					foreach (XmlNode node in xmlDoc.SelectNodes("RECOMMENDLIST/RECOMMEND"))
					{
						int id = int.Parse(node.SelectSingleNode("INDEX").InnerText);
						ZRecommendMusic.Add(id, node.SelectSingleNode("TITLE").InnerText, node.SelectSingleNode("DATE").InnerText);
						// MUSIC lists song IDs; IDs of 0, and IDs not in the dictionary because
						// they are disabled or unknown, are skipped.
						string[] musicArray = node.SelectSingleNode("MUSIC").InnerText.Split(',');
						for (int i = 0; i < musicArray.Length; i++)
						{
							string musicIndex = musicArray[i];
							int musicID = int.Parse(musicIndex);
							if (musicID != 0)
							{
								ZMusicData data = FindMusicData(musicID);
								if (data != null)
								{
									ZRecommendMusic.AddMusic(id, data);
								}
							}
						}
						// Each LEVEL value adds every loaded song whose level equals it.
						string[] levelArray = node.SelectSingleNode("LEVEL").InnerText.Split(',');
						for (int j = 0; j < levelArray.Length; j++)
						{
							string level = levelArray[j];
							foreach (ZMusicData musicData in m_MusicList)
							{
								if (musicData.level == int.Parse(level))
								{
									ZRecommendMusic.AddMusic(id, musicData);
								}
							}
						}
						nCount++;
						// Progress starts at 0.9, so this phase fills the last tenth of the bar.
						onLoadUpdate(0.9f + (float)nCount / nTotal * fLoadRatio);
						yield return new WaitForFixedUpdate();
					}
				}
			}
			else
			{
				bContinue = false;
				completeHandle(www.error);
			}
		}
		if (bContinue)
		{
			m_bLoaded = true;
			completeHandle(null);
		}
	}
}
