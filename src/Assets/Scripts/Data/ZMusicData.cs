/*
 * Holds one catalogue song: the fields filled from the song XML, the player's total and weekly
 * records, and an album texture. It also provides comparison methods used with List.Sort and
 * builders for the song's download URLs.
 */
using System;
using UnityEngine;

public class ZMusicData : IDisposable
{
	public int musicID;
	public string assetName;
	public string title;
	public string artist;
	public string bpm;
	public string playtime;
	public int level;
	public string notes;
	public string date;
	public int version;
	public string pattern;
	public bool isNew;
	public bool isFavor;
	public int ranking;
	public int totalScore;
	public int totalPlayCount;
	public int weekScore;
	public int weekPlayCount;
	public Texture texIcon;
	public StumRank rank = StumRank.NONE;

	/// <summary>
	/// Returns the text before the first "(", so "Song (Remix)" gives "Song " with its trailing
	/// space.
	/// </summary>
	public string titleOnly
	{
		get
		{
			if (title.Contains("("))
			{
				return title.Substring(0, title.IndexOf("("));
			}
			return title;
		}
	}

	/// <summary>
	/// Only drops the texture reference; the Texture object itself is not destroyed here.
	/// </summary>
	public void Dispose()
	{
		if (texIcon != null)
		{
			texIcon = null;
		}
	}

	/// <summary>
	/// For example, assetName "abc" gives MusicPathURL followed by "abc.mp3".
	/// </summary>
	public string GetMp3FileURL()
	{
		return string.Format("{0}{1}.mp3", ZGameURL.MusicPathURL, assetName);
	}

	public string GetAssetBundleURL()
	{
		return string.Format("{0}{1}.unity3d", ZGameURL.AssetBundelURL, assetName);
	}

	public static int CompareByID(ZMusicData o1, ZMusicData o2)
	{
		return o1.musicID.CompareTo(o2.musicID);
	}

	public static int CompareByTitle(ZMusicData o1, ZMusicData o2)
	{
		return o1.title.CompareTo(o2.title);
	}

	public static int CompareByHot(ZMusicData o1, ZMusicData o2)
	{
		return o1.ranking.CompareTo(o2.ranking);
	}

	/// <summary>
	/// Sorts descending by date text, so dates order by time only if their text order matches;
	/// equal dates fall back to ascending musicID.
	/// </summary>
	public static int CompareByDate(ZMusicData o1, ZMusicData o2)
	{
		int cp = o2.date.CompareTo(o1.date);
		if (cp == 0)
		{
			return o1.musicID.CompareTo(o2.musicID);
		}
		return cp;
	}
}
