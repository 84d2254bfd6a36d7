/*
 * Renders a music entry's info panel (difficulty, rank badge, artist, title, scores, play counts,
 * ranking, album art) offscreen into a RenderTexture and caches it per music data object. Callers
 * enqueue requests through RenderMusicInfo and read finished textures through GetMusicInfo; the
 * queue and the cache are static, so every request shares them. Update takes one request at a
 * time, and the RenderMusic coroutine fills the UI, waits for it to draw, renders the camera into
 * the cached texture and calls back. Destroying the component, pausing the app or calling
 * ClearMusicInfo releases and destroys every cached texture and drops every queued request.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class XMusicInfoRender : MonoBehaviour {
	public Camera renderCamera;
	public GameObject contents;

	public UISprite imageNew;
	public UISprite imageCheck;

	public UISprite imageDifficult;

	public UILabel labelArtist;
	public UILabel labelTitle;
	public UILabel labelMyScore;
	public UILabel labelPlayed;
	public UILabel labelMusicRanking;

	public UITexture albumTexture;

	public GameObject musciRankingObj;

	/// <summary>
	/// One badge per rank in order P, S, A, B, C, D, F; BeginRender enables only the one matching
	/// the music's rank.
	/// </summary>
	public UISprite[] imageRank = new UISprite[7];

	public int renderWidth = 760;
	public int rednerHeight = 130;

	static Queue<RenderData> s_renderQueue = new Queue<RenderData>();
	static Dictionary<ZMusicData, RenderTexture> s_texDic = new Dictionary<ZMusicData, RenderTexture>();

	/// <summary>
	/// The request being rendered; while it is non-null Update starts no other render, so renders
	/// never overlap.
	/// </summary>
	private RenderData m_renderData = null;

	class RenderData {
		public ZMusicData musicData;
		public System.Action<Texture> onComplete;
	}

	void Awake() {
	}

	void Update() {
		if (m_renderData == null && s_renderQueue.Count > 0) {
			m_renderData = s_renderQueue.Dequeue ();
			StartCoroutine (RenderMusic ());
		}
	}

	void OnDestroy() {
		foreach (KeyValuePair <ZMusicData, RenderTexture> pair in s_texDic) {
			pair.Value.Release();

			Destroy(pair.Value);
		}

		s_texDic.Clear();
		s_renderQueue.Clear();
	}

	/// <summary>
	/// Pausing frees every cached texture and drops queued requests, whose callbacks are then never
	/// called.
	/// </summary>
	void OnApplicationPause(bool pauseStatus) {
		if(pauseStatus) {
			foreach (KeyValuePair <ZMusicData, RenderTexture> pair in s_texDic) {
				pair.Value.Release();
				
				Destroy(pair.Value);
			}
			
			s_texDic.Clear();
			s_renderQueue.Clear();
		}
	}

	public static void ClearMusicInfo() {
		foreach (KeyValuePair <ZMusicData, RenderTexture> pair in s_texDic) {
			pair.Value.Release();
			
			Destroy(pair.Value);
		}
		
		s_texDic.Clear();
		s_renderQueue.Clear();
	}

	public static RenderTexture GetMusicInfo(ZMusicData musicData) {
		if (s_texDic.ContainsKey(musicData))
			return s_texDic[musicData];

		return null;
	}

	public static void RenderMusicInfo(ZMusicData musicData, System.Action<Texture> onComplete) {
		RenderData renderData = new RenderData();

		renderData.musicData = musicData;
		renderData.onComplete = onComplete;

		s_renderQueue.Enqueue(renderData);
	}

	void BeginRender(ZMusicData musicData) {
		contents.SetActive(true);
		renderCamera.gameObject.SetActive (true);

		imageNew.gameObject.SetActive(musicData.isNew);
		imageCheck.gameObject.SetActive(musicData.isFavor);

        // Levels 1 to 5 pick a sprite; any other value leaves the sprite name from the previous
        // render.
        switch (ZGameUtils.DifficultToMusicLevel(musicData.level))
        {
            case 1:
                imageDifficult.spriteName = "main_music_Level01";
                break;
            case 2:
                imageDifficult.spriteName = "main_music_Level02";
                break;
            case 3:
                imageDifficult.spriteName = "main_music_Level03";
                break;
            case 4:
                imageDifficult.spriteName = "main_music_Level04";
                break;
            case 5:
                imageDifficult.spriteName = "main_music_Level05";
                break;
        }
		imageDifficult.MakePixelPerfect ();

		// All badges are hidden first so a badge from the previous render doesn't stay visible; a
		// rank outside the seven cases shows none.
		foreach (UISprite sprite in imageRank)
			sprite.enabled = false;

		switch (musicData.rank) {
		    case StumRank.RANK_P:
			    imageRank[0].enabled = true;
			    break;
	    
		    case StumRank.RANK_S:
			    imageRank[1].enabled = true;
			    break;
	
		    case StumRank.RANK_A:
			    imageRank[2].enabled = true;
			    break;
	
		    case StumRank.RANK_B:
			    imageRank[3].enabled = true;
			    break;
	
		    case StumRank.RANK_C:
			    imageRank[4].enabled = true;
			    break;
	    
		    case StumRank.RANK_D:
			    imageRank[5].enabled = true;
			    break;
	    
		    case StumRank.RANK_F:
			    imageRank[6].enabled = true;
			    break;
		}

		labelArtist.text = musicData.artist;
		labelTitle.text = musicData.titleOnly;

		// The weekly gain is shown in a colour tag and the colour then switches back, e.g. total
		// 1234567 and week 250 give "1,234,567 ( [BCFF00]+250[c2dbff] )", with group separators
		// from the current culture.
		if(musicData.weekScore > 0)
			labelMyScore.text = string.Format ("{0:N0} ( [BCFF00]+{1:N0}[c2dbff] )", musicData.totalScore, musicData.weekScore);
		else
			labelMyScore.text = string.Format ("{0:N0}", musicData.totalScore);
		
		if(musicData.weekPlayCount > 0)
			labelPlayed.text = string.Format ("{0:N0} ( [BCFF00]+{1:N0}[c2dbff] )", musicData.totalPlayCount, musicData.weekPlayCount);
		else
			labelPlayed.text = string.Format ("{0:N0}", musicData.totalPlayCount);

		// A ranking of 0 hides the ranking object, though the label is still set to "0".
		musciRankingObj.SetActive (musicData.ranking != 0);
		labelMusicRanking.text = musicData.ranking.ToString ();

		albumTexture.mainTexture = musicData.texIcon;
	}

	void EndRender() {
		RenderTexture texture;

		// A texture already cached for this music is drawn over again, so a re-render never adds a
		// second entry.
		if (s_texDic.ContainsKey (m_renderData.musicData))
			texture = s_texDic [m_renderData.musicData];
		else {
			texture = new RenderTexture(renderWidth, rednerHeight, 1, RenderTextureFormat.ARGB32);
			texture.generateMips = false;
			texture.useMipMap = false;
			texture.depth = (int)renderCamera.depth;
			s_texDic.Add (m_renderData.musicData, texture);
		}

		// The camera draws once into the texture and is then detached so it stops targeting the
		// cached texture.
		renderCamera.targetTexture = texture;
		renderCamera.Render ();
		renderCamera.targetTexture = null;

		contents.SetActive(false);
		renderCamera.gameObject.SetActive (false);
	}

	IEnumerator RenderMusic() {
		BeginRender (m_renderData.musicData);
		// One frame lets the UI rebuild with the new values, and the end-of-frame wait comes
		// before the manual render.
		yield return null;
		yield return new WaitForEndOfFrame();

		EndRender ();

		// The callback always gets the cached texture, which stays owned by the dictionary and is
		// destroyed on clear.
		m_renderData.onComplete(s_texDic[m_renderData.musicData]);
		// m_renderData is cleared one frame after the callback, so the next queued request starts
		// a frame later at the earliest.
		yield return null;

		m_renderData = null;
	}
}
