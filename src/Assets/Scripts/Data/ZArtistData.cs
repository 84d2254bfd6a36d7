/*
 * Keeps a static registry of artists, each with its textures and music entries. Add registers an
 * artist and loads its textures from the data asset bundle. AddMusic attaches music only to an
 * artist already added, so artists must be added first. Sort orders each music list by title and
 * the registry by name, and Clear disposes every artist before emptying the registry.
 */
using UnityEngine;
using System.Collections.Generic;


public class ZArtist : System.IDisposable
{
#region variable

	public int id;
	public string name;
	public string nameKor;
	public string desc;
	public Texture texIcon;
	public Texture texImage;
	public List<ZMusicData> musicList  = new List<ZMusicData>();

	static public List<ZArtist> artistList = new List<ZArtist>();

#endregion


#region function

	static public int CompareByName(ZArtist o1, ZArtist o2)
	{
		return o1.name.CompareTo(o2.name);
	}
	

	// interface IDisposable //////////////////////////////////////
	public void Dispose()
	{
		musicList.Clear();

		if(texIcon != null) { texIcon = null; }
		if(texImage != null) { texImage = null; }
	}


	static public void Clear()
	{
		foreach(ZArtist zArtist in artistList) { zArtist.Dispose(); }
		artistList.Clear();
	}


	/// <summary>
	/// Linear search that returns the first match, or null when no artist has the ID.
	/// </summary>
	static public ZArtist Find(int artistID)
	{
		foreach(ZArtist zArtist in artistList)
		{
			if(zArtist.id != artistID) continue;
			return zArtist;
		}
		return null;
	}

	/// <summary>
	/// Returns the first artist whose music list contains this entry, or null.
	/// </summary>
	static public ZArtist Find(ZMusicData musicData)
	{
		foreach(ZArtist zArtist in artistList)
		{
			if(!zArtist.musicList.Contains(musicData)) continue;
			return zArtist;
		}
		return null;
	}


	static public void Add(int artistID, string name, string nameKor, string desc)
	{
		if(Find(artistID) != null)
		{
			Debug.LogError("Artist ID is duplicate");
			return;
		}

		ZArtist zArtist = new ZArtist();

		zArtist.id = artistID;
		zArtist.name = name;
		zArtist.nameKor = nameKor;
		zArtist.desc = desc;

		// Asset keys pad the ID to four digits, so ID 7 loads "A0007" and "B0007". A result that
		// is not a Texture leaves the field null.
		zArtist.texIcon = ZGameApp.dataAssetBundle.Load(string.Format("A{0:D4}", artistID), typeof(Texture)) as Texture;
		zArtist.texImage = ZGameApp.dataAssetBundle.Load(string.Format("B{0:D4}", artistID), typeof(Texture)) as Texture;

		artistList.Add(zArtist);
	}

	static public void AddMusic(int artistID, ZMusicData data)
	{
		ZArtist zArtist = Find(artistID);
		if(zArtist != null)
		{
			// A repeated entry is skipped, so the same data is listed only once.
			if (!zArtist.musicList.Contains(data)) { zArtist.musicList.Add(data); }
			return;
		}
		
		Debug.LogError("can't found artisID : "+artistID);
	}

	static public void Sort()
	{
		foreach(ZArtist zArtist in artistList)
		{
			zArtist.musicList.Sort(ZMusicData.CompareByTitle);
		}
		artistList.Sort(CompareByName);
	}

#endregion
}
