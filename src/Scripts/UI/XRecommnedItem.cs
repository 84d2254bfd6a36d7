/*
 * One row of a recommended-music list. InitItem binds it by id to a ZRecommendMusic and shows its
 * title, date and cleared count; a click opens the artist info for that id. Opening the row builds
 * its song items one at a time in a coroutine and caches each in m_musicDic keyed by ZMusicData.
 * Closing stops the build and hides the items, so reopening reuses them. Both this row's table and
 * the outer table are repositioned so the row's height follows the list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class XRecommnedItem : MonoBehaviour {

	public UILabel labelTitle;
	public UILabel labelDate;
	public UILabel labelCount;
	public GameObject musiicTable;
	public GameObject musicItemPrefab;

	public GameObject openButton;
	public GameObject closeButton;

	private UITable m_mainTable;

	private ZRecommendMusic m_recommend;

	private bool m_bOpenList;
	private bool m_bListUpdating;
	/// <summary>
	/// Holds one item per song; items are hidden on close, not destroyed. OnUpdateMusicItem
	/// refreshes an item only if it has been built.
	/// </summary>
	private Dictionary< ZMusicData, GameObject > m_musicDic = new Dictionary< ZMusicData, GameObject >();

	// Use this for initialization
	void Awake () {
	}
	
	void Start () {
	
	}

	// Update is called once per frame
	void Update () {
	
	}

	void OnEnable()
	{
		if( m_bOpenList && m_bListUpdating )
		{
			StartCoroutine( "UpdateList" );
		}
	}

	private void OnClick()
	{
		XMainManager.instance.OpenArtistInfo( m_recommend.id );
	}

	void OnDisable()
	{
		OnResetOpenContents();
	}

	void OnDestroy()
	{
		StopAllCoroutines();
	}

	public void InitItem( int recommID, UITable table )
	{
		m_recommend = ZRecommendMusic.Find( recommID );
		if( m_recommend == null )
		{
			Debug.LogError( "can't found artist data" );
			return;
		}

		m_mainTable = table;

		labelTitle.text = m_recommend.name;
		labelDate.text = "업데이트 : " + m_recommend.date;

		m_bListUpdating = false;
		m_bOpenList = false;

		int count = 0;
		foreach( ZMusicData data in m_recommend.musicList )
		{
			// Counts songs ranked other than NONE or RANK_F, so 3 of 5 shows "3/5"; when every
			// song counts, the label turns blue.
			if( data.rank != StumRank.NONE && data.rank != StumRank.RANK_F )
			{
				count++;
			}
		}

		labelCount.text = string.Format( "{0}/{1}", count, m_recommend.musicList.Count );
		if( count == m_recommend.musicList.Count )
			labelCount.color = new Color32( 108, 132, 255, 255 );
	}

	private void OpenMusic()
	{
		m_bOpenList = true;
		musiicTable.SetActive( true );

		// Started by name so that the by-name StopCoroutine in CloseMusic can halt it.
		StartCoroutine( "UpdateList" );
	}

	private void CloseMusic()
	{
		m_bOpenList = false;
		StopCoroutine( "UpdateList" );

		foreach( KeyValuePair< ZMusicData, GameObject > pair in m_musicDic ) 
		{
			pair.Value.SetActive( false );
		}

		musiicTable.SetActive( false );
		// Repositions the outer table so the collapsed row no longer leaves space.
		m_mainTable.Reposition();
	}

	public void OnResetOpenContents()
	{
		if( m_bOpenList )
		{
			CloseMusic();
			openButton.SetActive( true );
			closeButton.SetActive( false );
			m_bOpenList = false;
		}
	}

	public void OnUpdateMusicItem( ZMusicData musicData )
	{
		if( m_musicDic.ContainsKey( musicData ) )
		{
			m_musicDic[ musicData ].GetComponent< XMusicItem >().OnUpdateInfo();
		}
	}

	private IEnumerator UpdateList()
	{
		m_bListUpdating = true;

		foreach( ZMusicData data in m_recommend.musicList )
		{
			if( !m_musicDic.ContainsKey( data ) )
			{
				GameObject obj = ( GameObject )Instantiate( musicItemPrefab , new Vector3( 0.0f,0.0f,0.0f ), Quaternion.identity );
				obj.transform.parent = musiicTable.transform;
				obj.transform.localPosition = new Vector3( 0.0f,0.0f,0.0f );
				obj.transform.localScale = Vector3.one;

				obj.GetComponent< XMusicItem >().InitItem( data, m_mainTable, musiicTable.GetComponent< UITable >(), null );

				m_musicDic.Add( data, obj );
			}
			m_musicDic[ data ].SetActive( true );
			musiicTable.GetComponent< UITable >().Reposition();
			m_mainTable.Reposition();

			// Pauses after each song so items appear one by one instead of all in one frame.
			yield return new WaitForSeconds( 0.02f );
			yield return new WaitForEndOfFrame();
		}

		m_bListUpdating = false;
	}
}
