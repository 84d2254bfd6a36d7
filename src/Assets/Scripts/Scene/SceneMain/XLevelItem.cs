/*
 * Shows one difficulty level in the song list: InitItem sets the level label and sprite, counts
 * cleared songs and collects this level's songs sorted by title. OpenMusic shows a child table and
 * starts the UpdateList coroutine, which adds one song row at a time. Rows are created only the
 * first time they are needed and are kept in m_musicDic, so later openings reuse them. CloseMusic
 * stops the coroutine, hides the rows and relays out the outer table. Disabling the item collapses
 * an open list.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class XLevelItem : MonoBehaviour {
	public UILabel labelDifficult = null;
	public UILabel labelCount = null;
	public UISprite spriteLevel = null;
	/// <summary>
	/// Container whose UITable holds the song rows; OpenMusic activates it and CloseMusic
	/// deactivates it.
	/// </summary>
	public GameObject musiicTable = null;
	public GameObject musicItemPrefab = null;
	public GameObject openButton = null;
	public GameObject closeButton = null;

	/// <summary>
	/// Outer table that holds this item; it is repositioned whenever song rows appear or disappear
	/// so the items below move.
	/// </summary>
	private UITable m_mainTable;

	/// <summary>
	/// Indexed by difficulty minus one, so difficulties 1 to 5 need at least five entries.
	/// </summary>
	public Color[] colorLevel = new Color[5];


	/// <summary>
	/// Filled once by InitItem and sorted by title; UpdateList walks it in that order.
	/// </summary>
	private List<ZMusicData> m_musicList = new List<ZMusicData>();
	/// <summary>
	/// Song rows already created, keyed by song, so reopening the list does not instantiate them
	/// again.
	/// </summary>
	private Dictionary<ZMusicData, GameObject> m_musicDic = new Dictionary<ZMusicData, GameObject>();
	private bool m_bOpenList = false;

	/// <summary>
	/// Set when UpdateList starts and cleared only when it finishes, so it stays true if CloseMusic
	/// or disabling stops the coroutine part way.
	/// </summary>
	private bool m_bListUpdating = false;

	// Use this for initialization
	void Awake () {
	
	}
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void OnEnable() {
		// Restarts the fill only when the list is open and the last fill did not finish.
		if( m_bOpenList && m_bListUpdating ) {
			StartCoroutine( "UpdateList" );
		}
	}

	void OnDisable() {
		// Collapses an open list and puts the open and close buttons back in their closed state.
		OnResetOpenContents();
	}

	void OnDestroy() {
		StopAllCoroutines();
	}

	public void InitItem( int difficult, UITable table ) {
		m_mainTable = table;

		m_bListUpdating = false;
		m_bOpenList = false;

		// A value outside 1 to 5 leaves the label and sprite as they are in the prefab.
		switch( difficult ) {
		case 1:
			labelDifficult.text = "BEGINNER";
			labelDifficult.color = colorLevel[0];
			spriteLevel.spriteName = "main_music_Level01";
			break;

		case 2:
			labelDifficult.text = "EASY";
			labelDifficult.color = colorLevel[1];
			spriteLevel.spriteName = "main_music_Level02";
			break;

		case 3:
			labelDifficult.text = "NORMAL";
			labelDifficult.color = colorLevel[2];
			spriteLevel.spriteName = "main_music_Level03";
			break;

		case 4:
			labelDifficult.text = "HARD";
			labelDifficult.color = colorLevel[3];
			spriteLevel.spriteName = "main_music_Level04";
			break;

		case 5:
			labelDifficult.text = "VERY HARD";
			labelDifficult.color = colorLevel[4];
			spriteLevel.spriteName = "main_music_Level05";
			break;
		}

		spriteLevel.MakePixelPerfect();
		// Doubles the sprite's native size, so a 32x32 sprite becomes 64x64.
		spriteLevel.transform.localScale = spriteLevel.transform.localScale * 2.0f;

		int clearCount = 0;
		int totalCount = 0;

		foreach( ZMusicData item in ZMusicDB.MusicList ) {
			// Keeps only songs whose level maps to this difficulty.
			if( ZGameUtils.DifficultToMusicLevel(item.level) != difficult ) continue;

			// A song counts as cleared when it has any rank except NONE or RANK_F.
			if( item.rank != StumRank.NONE && item.rank != StumRank.RANK_F ) {
				clearCount++;
			}

			m_musicList.Add( item );

			totalCount++;
		}

		m_musicList.Sort( ZMusicData.CompareByTitle );

		// For example, 3 cleared songs out of 7 shows "3/7".
		labelCount.text = string.Format("{0}/{1}", clearCount, totalCount );

		// Tints the count when every song is cleared; this also happens for 0/0.
		if( clearCount == totalCount ) {
			labelCount.color = new Color32( 108, 132, 255, 255 );
		}
	}

	public void OpenMusic() {
		m_bOpenList = true;
		musiicTable.SetActive( true );

		// Started by name so that StopCoroutine("UpdateList") in CloseMusic can stop it.
		StartCoroutine( "UpdateList" );
	}

	public void CloseMusic() {
		m_bOpenList = false;
		StopCoroutine( "UpdateList" );

		foreach( KeyValuePair<ZMusicData, GameObject> keyItem in m_musicDic ) {
			keyItem.Value.SetActive(false);
		}

		musiicTable.SetActive( false );
		// Relays out the outer table so the items below close the gap left by the hidden rows.
		m_mainTable.Reposition();
	}

	public void OnResetOpenContents() {
		if( m_bOpenList ) {
			CloseMusic();
			openButton.SetActive(true);
			closeButton.SetActive(false);
			m_bOpenList = false;
		}
	}

	public void OnUpdateMusicItem( ZMusicData musicData ) {
		// Songs whose row has not been created yet are ignored.
		if( m_musicDic.ContainsKey( musicData) ) {
			m_musicDic[ musicData ].GetComponent<XMusicItem>().OnUpdateInfo();
		}
	}

	IEnumerator UpdateList() {
		m_bListUpdating = true;

		foreach( ZMusicData data in m_musicList ){
			if( !m_musicDic.ContainsKey( data ) ) {
				GameObject musicItem = GameObject.Instantiate( musicItemPrefab, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity ) as GameObject;
				musicItem.transform.parent = musiicTable.transform;
				musicItem.transform.localPosition = new Vector3(0, 0, 0 );
				musicItem.transform.localScale = Vector3.one;
				musicItem.GetComponent<XMusicItem>().InitItem( data, m_mainTable, musiicTable.GetComponent<UITable>(), null );
				m_musicDic.Add( data, musicItem );
			}

			// Reactivates rows that CloseMusic hid earlier, as well as new ones.
			m_musicDic[data].SetActive( true );
			musiicTable.GetComponent<UITable>().Reposition();
			m_mainTable.Reposition();

			// Waits about 0.02 s and then to the end of the frame between rows, so a 50-song list
			// takes at least about one second to fill.
			yield return new WaitForSeconds(0.02f);
			yield return new WaitForEndOfFrame();
		} // foreach

		m_bListUpdating = false;
	}
}
