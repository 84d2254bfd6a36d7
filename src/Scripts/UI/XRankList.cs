/*
 * Shows a paged total ranking and a friend ranking in one NGUI grid, switching between them by tab
 * callbacks that set m_rankType and clear the rows. Each refresh starts server requests as
 * ZGameNet coroutines. Before each request it pushes a wait entry keyed by the callback's name,
 * and the callback pops that entry when the reply arrives. The total view requests the player's
 * own rank and page, the update dates and one page of rows. The friend view requests a reset date
 * and the whole friend list, which it ranks locally. Both views store a scroll value for the
 * player's row, so the my-rank button can jump to it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class XRankList : MonoBehaviour
{
	public GameObject rankItemPrefab;
	public GameObject prevMoreObj;
	public GameObject nextMoreObj;
	public GameObject myRankButton;

	public UILabel labelRanking;
	public UILabel labelData;
	public UIScrollBar scrollBar;
	public UILabel labelUpdateDate;
	public GameObject emptyObj;
	public UILabel labelNextDate;

	/// <summary>
	/// Rows built for the current view; ResetItemList destroys them before each reload so one
	/// page's rows do not pile onto the next.
	/// </summary>
	private List< GameObject > m_itemList = new List< GameObject >();

	/// <summary>
	/// Page of the total ranking now shown, starting at 1; the prev and first buttons only reload
	/// while it is above 1.
	/// </summary>
	private int m_curPage;
	/// <summary>
	/// Page holding the player's row, set by OnNetMyRanking; it stays 0 until that reply arrives.
	/// </summary>
	private int m_myPage;
	/// <summary>
	/// Scroll values, 0 being the top, that the my-rank buttons apply for the player's row in each
	/// view.
	/// </summary>
	private float m_myRankTotalPos;
	private float m_myRankFriendPos;

	/// <summary>
	/// Set when the my-rank button loads another page, so OnNetTotalRanking scrolls to the player's
	/// row once rows exist and then clears it.
	/// </summary>
	private bool m_bUpdateMyPos;

	private enum RankType
	{
		NONE = 0,
		TOTAL,
		FRIEND,
	}
	private RankType m_rankType;

	private DateTime m_resetDate;

	/// <summary>
	/// Friend row; Sort orders these by data, highest first, because CompareTo compares the other
	/// row's data against this one's.
	/// </summary>
	private class RankData : System.IComparable
	{
		public int rank;
		public long data;
		public int uid;
		public string username;

		int IComparable.CompareTo( object obj )
		{
			RankData rankData = obj as RankData;
			return rankData.data.CompareTo( data );
		}
	}

	// MonoBehaviour Methods

	void Awake()
	{
		// Names use ten zero-padded digits so name order matches rank order; the prev marker (0)
		// sorts before every rank row and the next marker (9999999999) after.
		prevMoreObj.name = string.Format( "rank {0:D10}", 0 );
		nextMoreObj.name = string.Format( "rank {0:D10}", 9999999999 );
		emptyObj.SetActive( false );

		m_curPage = 1;
		m_myPage = 0;
		m_myRankTotalPos = 0.0f;
		m_myRankFriendPos = 0.0f;
		// NONE keeps OnEnable from loading anything until a tab is first chosen.
		m_rankType = RankType.NONE;
	}

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}

	/// <summary>
	/// Re-entering the panel reloads whichever tab was last active, and the total view stays on its
	/// current page.
	/// </summary>
	void OnEnable()
	{
		ResetItemList();
		switch( m_rankType )
		{
		case RankType.TOTAL:
			UpdateTotalRanking( m_curPage );
			break;
		case RankType.FRIEND:
			UpdateFriendRanking();
			break;
		}

		scrollBar.scrollValue = 0.0f;
	}

	void OnDisable()
	{
		// The per-second countdown is only needed while the panel is visible.
		CancelInvoke( "OnUpdateResetTime" );
	}

	void OnDestroy()
	{
		StopAllCoroutines();
	}

	// Instance Methods

	private void UpdateTotalRanking( int page )
	{
		// Remembered so the prev, next and OnEnable reloads work relative to this page.
		m_curPage = page;

		prevMoreObj.SetActive( false );
		nextMoreObj.SetActive( false );
		emptyObj.SetActive( false );

		// Cleared until a reply shows that the player's row exists; OnNetMyRanking or
		// OnNetTotalRanking turns the button back on.
		m_myRankTotalPos = 0.0f;
		myRankButton.SetActive( false );

		// my rank
		XMainManager.instance.PushWait( gameObject, "OnNetMyRanking" );
		// Three independent requests follow; each pushes its own wait key, and each reply handler
		// pops the same key.
		Dictionary< string, string > userpost = new Dictionary< string, string >();
		userpost.Add( "type", "1" );
		userpost.Add( "useruid", ZGameApp.Player.uid.ToString() );
		StartCoroutine( ZGameNet.ReqServer( ZGameURL.RankingUserURL, userpost, OnNetMyRanking ) );

		// update date
		XMainManager.instance.PushWait( gameObject, "OnNetTotalUpdateDate" );
		Dictionary< string, string > datapost = new Dictionary< string, string >();
		datapost.Add( "useruid", ZGameApp.Player.uid.ToString() );
		StartCoroutine( ZGameNet.ReqServer( ZGameURL.RankingDateURL, datapost, OnNetTotalUpdateDate ) );

		// ranking
		XMainManager.instance.PushWait( gameObject, "OnNetTotalRanking" );
		Dictionary< string, string > rankingpost = new Dictionary< string, string >();
		rankingpost.Add( "type", "1" );
		rankingpost.Add( "page", page.ToString() );
		StartCoroutine( ZGameNet.ReqServer( ZGameURL.RankingURL, rankingpost, OnNetTotalRanking ) );
	}

	private void UpdateFriendRanking()
	{
		emptyObj.SetActive( false );
		// Stops any running countdown before a new reset date may start another, so repeats don't
		// stack.
		CancelInvoke( "OnUpdateResetTime" );

		// update date
		XMainManager.instance.PushWait( gameObject, "OnNetFriendReseteDate" );
		Dictionary< string, string > datapost = new Dictionary< string, string >();
		datapost.Add( "useruid", ZGameApp.Player.uid.ToString() );
		StartCoroutine( ZGameNet.ReqServer( ZGameURL.RankingDateURL, datapost, OnNetFriendReseteDate ) );

		// ranking
		XMainManager.instance.PushWait( gameObject, "OnNetFriendRanking" );
		Dictionary< string, string > rankingpost = new Dictionary< string, string >();
		rankingpost.Add( "useruid", ZGameApp.Player.uid.ToString() );
		StartCoroutine( ZGameNet.ReqServer( ZGameURL.RankingFriendScoreURL, rankingpost, OnNetFriendRanking ) );

	}

	/// <summary>
	/// Destroys the current rows and repositions the grid; callers then request fresh data.
	/// </summary>
	private void ResetItemList()
	{
		foreach( GameObject item in m_itemList )
		{
			Destroy( item );
		}

		m_itemList.Clear();
		GetComponent< UIGrid >().Reposition();
	}

	// Callback Methods

	private void OnTabTotalRanking( bool bChecked )
	{
		if( bChecked )
		{
			m_rankType = RankType.TOTAL;
			CancelInvoke( "OnUpdateResetTime" );

			// The shared my-rank button is pointed at the active tab's handler by setting its
			// message name.
			myRankButton.GetComponent< UIButtonMessage >().functionName = "OnButtonMyRankingTotal";
			ResetItemList();
			UpdateTotalRanking( m_curPage );
			scrollBar.scrollValue = 0.0f;
		}
	}

	private void OnTabFriendRanking( bool bChecked )
	{
		if( bChecked )
		{
			m_rankType = RankType.FRIEND;

			myRankButton.GetComponent< UIButtonMessage >().functionName = "OnButtonMyRankingFiirend";
			// The friend scroll target resets and is set again only if the player appears in the
			// friend list.
			m_myRankFriendPos = 0.0f;

			prevMoreObj.SetActive( false );
			nextMoreObj.SetActive( false );
			myRankButton.SetActive( false );

			ResetItemList();
			UpdateFriendRanking();
			scrollBar.scrollValue = 0.0f;
		}
	}

	private void OnButtonPrev()
	{
		// Page 1 has nothing before it.
		if( m_curPage > 1 )
		{
			ResetItemList();
			UpdateTotalRanking( m_curPage - 1 );
			scrollBar.scrollValue = 0.0f;
		}
	}

	private void OnButtonNext()
	{
		// No upper bound is checked here.
		ResetItemList();
		UpdateTotalRanking( m_curPage + 1 );
		scrollBar.scrollValue = 0.0f;
	}

	private void OnButtonFirst()
	{
		if( m_curPage > 1 )
		{
			ResetItemList();
			UpdateTotalRanking( 1 );
			scrollBar.scrollValue = 0.0f;
		}
		else
		{
			scrollBar.scrollValue = 0.0f;
		}
	}

	private void OnButtonTop()
	{
		scrollBar.scrollValue = 0.0f;
	}

	private void OnButtonMyRankingTotal()
	{
		// If the player's page is not loaded, it is reloaded and OnNetTotalRanking scrolls once
		// rows arrive; otherwise the list scrolls now to the stored position.
		if( m_curPage != m_myPage )
		{
			m_bUpdateMyPos = true;
			ResetItemList();
			scrollBar.scrollValue = 0.0f;
			UpdateTotalRanking( m_myPage );
		}
		else
		{
			scrollBar.scrollValue = m_myRankTotalPos;
		}
	}

	private void OnButtonMyRankingFiirend()
	{
		scrollBar.scrollValue = m_myRankFriendPos;
	}

	private void OnUpdateResetTime()
	{
		// Counts down once per second showing only minutes and seconds; OnNetFriendReseteDate
		// starts it only when less than an hour is left.
		TimeSpan ts = m_resetDate - DateTime.Now;
		if( ts.TotalSeconds > 0 )
			labelUpdateDate.text = string.Format( "초기화까지 남은시간 : {0:D2}:{1:D2}", ts.Minutes, ts.Seconds );
		else
		{
			labelUpdateDate.text = string.Format( "초기화까지 남은시간 : 00:00" );
			// Stops the repeat at zero so the label rests at 00:00.
			CancelInvoke( "OnUpdateResetTime" );
		}
	}


	private void OnNetMyRanking( int result, JsonData jsonData )
	{
		// Popped before the result check so a failed request still releases its wait.
		XMainManager.instance.PopWait( gameObject, "OnNetMyRanking" );

		if( result != ZGameNet.ZERROR_NONE ) return;

		try
		{
			// Reply fields by index: 0 rank, 3 score, 5 the player's page; a null rank or score
			// shows "-".
			if( jsonData[ "ranking" ] != null )
			{
				if( jsonData[ "ranking" ][ 0 ] != null )
				{
					labelRanking.text = string.Format( "{0:N0}", int.Parse( jsonData[ "ranking" ][ 0 ].ToString() ) );
				}
				else
				{
					labelRanking.text = "-";
				}

				if( jsonData[ "ranking" ][ 3 ] != null )
				{
					long data = long.Parse( jsonData[ "ranking" ][ 3 ].ToString() );
					labelData.text = string.Format( "{0:N0}", data );
				}
				else
				{
					labelData.text = "-";
				}

				// Feeds the page comparison in OnButtonMyRankingTotal.
				m_myPage = int.Parse( jsonData[ "ranking" ][ 5 ].ToString() );

				myRankButton.SetActive( true );
			}
			else
			{
				labelRanking.text = "-";
				labelData.text = "-";
			}
		}
		catch( KeyNotFoundException e )
		{
			// LitJson reports missing keys as KeyNotFoundException; they are logged and shown in
			// an alert.
			Debug.LogException( e );
			ZNativeSDK.ShowAlert( "오류", e.ToString(), "OK", string.Empty );
		}
	}

	private void OnNetTotalRanking( int result, JsonData jsonData )
	{
		XMainManager.instance.PopWait( gameObject, "OnNetTotalRanking" );

		if( result != ZGameNet.ZERROR_NONE ) return;

		try
		{
			// The prev marker appears on any page after the first.
			prevMoreObj.SetActive( m_curPage > 1 );

			if( ((IDictionary)jsonData).Contains( "ranking" ) && jsonData[ "ranking" ] != null )
			{
				int myPos = -1;
				int pos = 0;

				// An empty list shows the empty marker, and the steps below still run with no
				// rows.
				int count = jsonData[ "ranking" ].Count;
				if( count == 0 )
				{
					emptyObj.SetActive( true );
				}

				for( int i = 0 ; i < count ; ++i )
				{
					// Row layout by index: 0 rank, 1 a flag (1 means true), 2 and 4 ints passed
					// through, 3 score (null becomes 0), 5 uid, 6 name.
					int uid = int.Parse( jsonData[ "ranking" ][ i ][ 5 ].ToString() );
					int rank = int.Parse( jsonData[ "ranking" ][ i ][ 0 ].ToString() );

					long data = 0;
					if( jsonData[ "ranking" ][ i ][ 3 ] != null )
					{
						data = long.Parse( jsonData[ "ranking" ][ i ][ 3 ].ToString() );
					}

					GameObject item = ( GameObject )Instantiate( rankItemPrefab , new Vector3( 0.0f,0.0f,0.0f ), Quaternion.identity );
					item.name = string.Format( "rank {0:D10}", rank );
					item.transform.parent = transform;
					item.transform.localPosition = new Vector3( 0.0f,0.0f,0.0f );
					item.transform.localScale = Vector3.one;

					item.GetComponent< XMusicRankUser >().InitUserData(
						0,
						uid,
						rank,
						jsonData[ "ranking" ][ i ][ 6 ].ToString(),
						data.ToString(),
						0,
						string.Empty , 
						int.Parse( jsonData[ "ranking" ][ i ][ 1 ].ToString() ) == 1 ,
						int.Parse( jsonData[ "ranking" ][ i ][ 2 ].ToString() ),
						int.Parse( jsonData[ "ranking" ][ i ][ 4 ].ToString() ),
						true
					);

					m_itemList.Add( item );

					// Repositioned after each row so the grid lays out items as they are added.
					GetComponent< UIGrid >().Reposition();

					// Records the player's index in this page as the scroll target.
					if( uid == ZGameApp.Player.uid )
					{
						myPos = pos;
					}

					++pos;
				}


				// Indexes 0 to 3 keep the list at the top. Further down, the index is divided by
				// the row count minus 3; for example, 20 rows with the player at index 10 give
				// 10/17 ≈ 0.59.
				if( myPos > 0 )
				{
					myRankButton.SetActive( true );
					if( myPos <= 3 )
					{
						m_myRankTotalPos = 0.0f;
					}
					else
					{
						m_myRankTotalPos = (float)myPos / (float)( pos - 3 );
					}
				}
				else
				{
					m_myRankTotalPos = 0.0f;
				}

				if( m_bUpdateMyPos )
				{
					scrollBar.scrollValue = m_myRankTotalPos;
					m_bUpdateMyPos = false;
				}

				// A page of 20 or more rows is taken to have a following page, so the next marker
				// is shown and the grid is repositioned to include it.
				if( count >= 20 )
				{
					nextMoreObj.SetActive( true );
					GetComponent< UIGrid >().Reposition();
				}
			}
			else
			{
				// A reply without a ranking key counts as empty.
				emptyObj.SetActive( true );
			}
		}
		catch( KeyNotFoundException e )
		{
			Debug.LogException( e );
			ZNativeSDK.ShowAlert( "오류", e.ToString(), "OK", string.Empty );
		}
	}

	private void OnNetFriendRanking( int result, JsonData jsonData )
	{
		XMainManager.instance.PopWait( gameObject, "OnNetFriendRanking" );

		if( result != ZGameNet.ZERROR_NONE ) return;

		try
		{
			// Friend rows carry 0 score (null leaves 0), 1 uid and 2 name; ranks are computed here
			// rather than read.
			if( ((IDictionary)jsonData).Contains( "ranking" ) && jsonData[ "ranking" ] != null )
			{
				int myPos = -1;
				int count = jsonData[ "ranking" ].Count;

				List< RankData > rankList = new List< RankData >();

				for( int i = 0 ; i < count ; ++i )
				{
					RankData data = new RankData();

					data.rank = 0;
					if( jsonData[ "ranking" ][ i ][ 0 ] != null )
					{
						data.data = long.Parse( jsonData[ "ranking" ][ i ][ 0 ].ToString() );
					}
					data.uid = int.Parse( jsonData[ "ranking" ][ i ][ 1 ].ToString() );
					data.username = jsonData[ "ranking" ][ i ][ 2 ].ToString();

					rankList.Add( data );
				}

				rankList.Sort();

				// Dense ranking: equal scores share a rank and the next distinct score takes the
				// following number, so scores 500, 500, 300 get ranks 1, 1, 2.
				int rank = 0;
				long prevData = -1;
				foreach( RankData data in rankList )
				{
					if( data.data != prevData )
					{
						++rank;
						prevData = data.data;
					}
					data.rank = rank;
				}

				int pos = 0;
				foreach( RankData rankData in rankList )
				{

					GameObject item = ( GameObject )Instantiate( rankItemPrefab , new Vector3( 0.0f,0.0f,0.0f ), Quaternion.identity );
					item.name = string.Format( "rank {0:D10}", rankData.rank );
					item.transform.parent = transform;
					item.transform.localPosition = new Vector3( 0.0f,0.0f,0.0f );
					item.transform.localScale = Vector3.one;

					// The player's own row also fills the header labels with rank and score.
					if( rankData.uid == ZGameApp.Player.uid)
					{
						labelRanking.text = string.Format( "{0:N0}", rankData.rank );
						labelData.text = string.Format( "{0:N0}", rankData.data );
						myPos = pos;
					}
					++pos;

					item.GetComponent< XMusicRankUser >().InitUserData(
						0,
						rankData.uid,
						rankData.rank,
						rankData.username,
						rankData.data.ToString(),
						0,
						string.Empty , 
						true
					);

					m_itemList.Add( item );

					GetComponent< UIGrid >().Reposition();
				}

				// Same scroll mapping as the total view: indexes 0 to 3 stay at the top, otherwise
				// the value is index / (rows - 3).
				if( myPos >= 0 )
				{
					myRankButton.SetActive( true );
					if( myPos <= 3 )
					{
						m_myRankFriendPos = 0.0f;
					}
					else
					{
						m_myRankFriendPos = (float)myPos / (float)( pos - 3 );
					}
				}
			}
		}
		catch( KeyNotFoundException e )
		{
			Debug.LogException( e );
			ZNativeSDK.ShowAlert( "오류", e.ToString(), "OK", string.Empty );
		}
	}

	private void OnNetTotalUpdateDate( int result, JsonData jsonData )
	{
		XMainManager.instance.PopWait( gameObject, "OnNetTotalUpdateDate" );

		if( result != ZGameNet.ZERROR_NONE ) return;

		try
		{
			// date[0] is the last update and date[1] the next total refresh; the reply needs at
			// least two entries, otherwise both labels clear.
			if( jsonData[ "date" ] != null && jsonData[ "date" ].Count > 1 )
			{
				if( jsonData[ "date" ][ 0 ] != null )
				{
					// DateTime.Parse can throw FormatException, which is caught below.
					DateTime updateDate = DateTime.Parse( jsonData[ "date" ][ 0 ].ToString() );
					labelUpdateDate.text = string.Format( "최종 갱신일 : {0}.{1}.{2}", updateDate.Year, updateDate.Month, updateDate.Day );
				}
				else
				{
					labelUpdateDate.text = string.Empty;
				}

				if( jsonData[ "date" ][ 1 ] != null )
				{
					DateTime nextDate = DateTime.Parse( jsonData[ "date" ][ 1 ].ToString() );
					labelNextDate.text = string.Format( "전체랭킹 갱신일 : {0}.{1}.{2}", nextDate.Year, nextDate.Month, nextDate.Day );
				}
				else
				{
					labelNextDate.text = string.Empty;
				}
				// This return skips the clear at the end, which runs only when dates are missing
				// or an exception was caught.
				return;
			}

			labelUpdateDate.text = string.Empty;
			labelNextDate.text = string.Empty;
		}
		catch( KeyNotFoundException e )
		{
			Debug.LogException( e );
			ZNativeSDK.ShowAlert( "오류", e.ToString(), "OK", string.Empty );
		}
		catch( FormatException e )
		{
			Debug.LogException( e );
			ZNativeSDK.ShowAlert( "오류", e.ToString(), "OK", string.Empty );
		}

		labelUpdateDate.text = string.Empty;
	}

	private void OnNetFriendReseteDate( int result, JsonData jsonData )
	{
		XMainManager.instance.PopWait( gameObject, "OnNetFriendReseteDate" );

		if( result != ZGameNet.ZERROR_NONE ) return;

		try
		{
			if( jsonData[ "date" ] != null && jsonData[ "date" ].Count > 1 )
			{
				if( jsonData[ "date" ][ 1 ] != null )
				{
					// Picks the coarsest unit: days if a day or more remains, hours if an hour or
					// more, otherwise minutes:seconds plus a per-second countdown. For example,
					// 0:45:10 left shows 45:10 and starts OnUpdateResetTime.
					m_resetDate = DateTime.Parse( jsonData[ "date" ][ 1 ].ToString() );
					TimeSpan ts = m_resetDate - DateTime.Now;
					if( ts.Days > 0 )
					{
						labelUpdateDate.text = string.Format( "초기화까지 남은시간 : {0}일", ts.Days );
					}
					else if( ts.Hours > 0 )
					{
						labelUpdateDate.text = string.Format( "초기화까지 남은시간 : {0}시간", ts.Hours );
					}
					else
					{
						labelUpdateDate.text = string.Format( "초기화까지 남은시간 : {0}:{1}", ts.Minutes, ts.Seconds );
						InvokeRepeating( "OnUpdateResetTime", 1.0f, 1.0f );
					}
				}
				else
				{
					labelUpdateDate.text = string.Empty;
				}

				// Returns so the label keeps the text just set.
				return;
			}
		}
		catch( KeyNotFoundException e )
		{
			Debug.LogException( e );
			ZNativeSDK.ShowAlert( "오류", e.ToString(), "OK", string.Empty );
			// A missing key returns without clearing the label; a FormatException falls through
			// and clears it.
			return;
		}
		catch( FormatException e )
		{
			Debug.LogException( e );
			ZNativeSDK.ShowAlert( "오류", e.ToString(), "OK", string.Empty );
		}

		labelUpdateDate.text = string.Empty;
	}
}
