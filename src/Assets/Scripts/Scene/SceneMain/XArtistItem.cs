/*
 * Drives one expandable artist row. InitItem fills the labels and a count of ranked songs.
 * OpenMusic builds or re-shows per-song rows through the UpdateList coroutine, and CloseMusic
 * hides them again and repositions the parent table. Song rows are cached in m_musicDic by song
 * data and reused on later opens. Disabling the object closes an open list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class XArtistItem : MonoBehaviour
{
	public UILabel labelNameEng = null;
	public UILabel labelNameKor = null;
	public UILabel labelCount = null;

	public UITexture artistTexture = null;
	
	public GameObject musiicTable = null;
	public GameObject musicItemPrefab = null;

	public GameObject openButton = null;
	public GameObject closeButton = null;

	UITable m_mainTable = null;

	ZArtist m_artist = null;

	/// <summary>
	/// Song rows keyed by their song data; entries are only ever added, so each song's row is
	/// instantiated once and then toggled.
	/// </summary>
	Dictionary<ZMusicData, GameObject> m_musicDic = new Dictionary<ZMusicData, GameObject>();

	bool m_bOpenList = false;
	/// <summary>
	/// Set when UpdateList starts and cleared only after its loop ends, so it stays true if the
	/// coroutine is stopped partway.
	/// </summary>
	bool m_bListUpdating = false;

	void Awake()
	{

	}

	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{

	}

    void OnEnable()
    {
		// Restarts the build only if the list is marked open and a previous build never finished.
		if( m_bOpenList && m_bListUpdating ) {
            StartCoroutine( "UpdateList" );
		}
    }

    void OnClick()
    {
        XMainManager.instance.OpenArtistInfo(m_artist.id);
    }

    void OnDisable()
    {
		OnResetOpenContents();
    }

	void OnDestroy()
	{
		StopAllCoroutines();
	}

	public void InitItem( int artistID, UITable table )
	{
		m_artist = ZArtist.Find( artistID );

		if( m_artist == null ) {
			Debug.LogError( "can't found artist data" );
			return;
		}

		m_mainTable = table;

		labelNameEng.text = m_artist.name;
		labelNameKor.text = m_artist.nameKor;

		m_bListUpdating = false;
		m_bOpenList = false;

		artistTexture.mainTexture = m_artist.texIcon;

		// Songs ranked RANK_F or NONE are not counted; for example, 5 songs with one RANK_F and
		// one NONE show "3/5".
		int cnt = 0;
		foreach( var music in m_artist.musicList ) {
			if( music.rank == StumRank.RANK_F ) {
				continue;
			}

			if( music.rank != StumRank.NONE ) {
				cnt++;
			}
		}

		labelCount.text = string.Format( "{0}/{1}", cnt, m_artist.musicList.Count );
		// The highlight color is set only when every song counts.
		if( cnt == m_artist.musicList.Count ) {
			labelCount.color = new Color32( 108, 132, 255, 255 );
		}
	}

	public void OpenMusic()
	{
		m_bOpenList = true;

		musiicTable.SetActive( true );
		StartCoroutine( "UpdateList" );
	}

	public void CloseMusic()
	{
		m_bOpenList = false;

		// Stopped by name, matching the string form of StartCoroutine used to start it.
		StopCoroutine( "UpdateList" );
		foreach( var music in m_musicDic ) {
			music.Value.SetActive( false );
		}

		musiicTable.SetActive( false );
		// The outer table is repositioned so the rows below move up into the space the hidden list
		// leaves.
		m_mainTable.Reposition();
	}

	public void OnResetOpenContents()
	{
		if( m_bOpenList ) {
			CloseMusic();
			openButton.SetActive( true );
			closeButton.SetActive( false );
			m_bOpenList = false;
		}
	}

	public void OnUpdateMusicItem( ZMusicData musicData )
	{
		if( true == m_musicDic.ContainsKey( musicData ) ) {
			m_musicDic[musicData].GetComponent<XMusicItem>().OnUpdateInfo();
		}
	}


	IEnumerator UpdateList()
	{
		m_bListUpdating = true;

		foreach( var data in m_artist.musicList ) {
			if( false == m_musicDic.ContainsKey( data ) ) {
				GameObject obj = Instantiate( musicItemPrefab, new Vector3( 0, 0, 0 ), Quaternion.identity ) as GameObject;

				obj.transform.parent = musiicTable.transform;
				obj.transform.localPosition = new Vector3( 0, 0, 0 );
				obj.transform.localScale = Vector3.one;

				obj.GetComponent<XMusicItem>().InitItem( data, m_mainTable, musiicTable.GetComponent<UITable>(), null );
				
				m_musicDic.Add( data, obj );
			}

			// Rows appear one at a time, with both tables repositioned after each, then a 0.02 s
			// wait and the end of the frame before the next song.
			m_musicDic[data].SetActive( true );

			musiicTable.GetComponent<UITable>().Reposition();
			m_mainTable.Reposition();
			yield return new WaitForSeconds( 0.02f );
			yield return new WaitForEndOfFrame();
		}


		m_bListUpdating = false;
	}
}
