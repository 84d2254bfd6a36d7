/*
 * Builds the scrolling song-selection list inside an NGUI UITable, with seven views: hot, new,
 * total (with text search), artist, difficulty level, favorite and recommended. Each view button
 * stops the running view's coroutine and hides its items through StopUpdateList, records the new
 * view in the static s_sortType, and starts a coroutine. The coroutine reactivates items cached in
 * that view's dictionary and instantiates new ones in capped batches, spread over frames. When a
 * batch hits the cap, a "more" object and a drag-finished callback are armed, so dragging past the
 * end loads the next batch. The hot view first asks the server for rankings and only builds the
 * list in the reply callback. OnEnable and OnDisable pause and restart a half-finished build.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class XMusicList : MonoBehaviour
{
	public UIDraggablePanel dragPanel;
	public XMenuSelect menuSelect;
	public GameObject musicItemPrefab;
	public GameObject artistItemPrefab;
	public GameObject levelItemPrefab;
	public GameObject recommItemPrefab;
	public GameObject favorItemPrefab;
	public GameObject listMoreObj;
	public GameObject searchObj;
	public UIScrollBar scrollBar;
	public UIInput inputSearch;

    /// <summary>
    /// Batch cap on newly instantiated items per pass; because the counter is pre-incremented and
    /// compared with &gt;=, a pass creates at most 23 new items (counts 1 to 23 instantiate, count
    /// 24 breaks), and reaching 24 is what arms the "more" object.
    /// </summary>
    public static int musicLoadCount = 24;
    /// <summary>
    /// Static, so the chosen view outlives this component; InitMusic reads it to restore the same
    /// view, and on first use that is the recommended view.
    /// </summary>
    static SortType s_sortType = SortType.RECOMMEND;

	/// <summary>
	/// True while a build coroutine is running; OnDisable leaves it true when it stops the
	/// coroutine midway, which is how OnEnable knows to restart it.
	/// </summary>
	bool m_bListUpdating = false;
	UITable m_mainTable;
	/// <summary>
	/// Guards OnDragFinished so one drag past the end starts only one extra batch; the build
	/// coroutine clears it when it completes.
	/// </summary>
	bool m_bDragUpdating = false;
	bool m_bSearchMode = false;
	string m_searchText = null;
	/// <summary>
	/// Holds the delegate once so the build coroutines can assign or withhold the same callback on
	/// the drag panel.
	/// </summary>
	UIDraggablePanel.OnDragFinished m_onDragFinished;

	/// <summary>
	/// Item caches keyed by song, artist, recommendation group, difficulty and favorite type; items
	/// are only hidden, never destroyed, and are reused when their view comes back.
	/// </summary>
	Dictionary<ZMusicData, GameObject> m_musicDic = new Dictionary<ZMusicData, GameObject>();
	Dictionary<ZArtist, GameObject> m_artistDic = new Dictionary<ZArtist, GameObject>();
	Dictionary<ZRecommendMusic, GameObject> m_recommDic = new Dictionary<ZRecommendMusic, GameObject>();
	Dictionary<int, GameObject> m_levelDic = new Dictionary<int, GameObject>();
	Dictionary<int, GameObject> m_favorDic = new Dictionary<int, GameObject>();

	enum SortType
	{
		NONE,
		HOT,
		NEW,
		TOTAL,
		ARTIST,
		LEVEL,
		FAVOR,
		RECOMMEND,
	}
	
    /// <summary>
    /// OnButtonRecommend does nothing if the recommended view is already active, but the menu
    /// highlight is still set.
    /// </summary>
    public void ResetCategory()
    {
        OnButtonRecommend();
        menuSelect.OnButtonRecommend();
    }

	//! function
	void Awake()
	{
		m_mainTable = GetComponent<UITable>();
		m_onDragFinished = OnDragFinished;
		
		// component initialize
		searchObj.SetActive(false);
		listMoreObj.SetActive(false);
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
		// StopCoroutine leaves the flag set, so a build interrupted by deactivation is started
		// again here from the beginning of its list with bStart false; cached items are reused and
		// only missing ones are created.
		if (m_bListUpdating)
		{
			switch (s_sortType)
			{
			case SortType.HOT:
			case SortType.NEW:
			case SortType.TOTAL:
				// Coroutines are started by name so the matching StopCoroutine(string) calls can
				// stop them.
				StartCoroutine("UpdateList", false);
				break;
			case SortType.FAVOR:
				StartCoroutine("UpdateFavoriteList", false);
				break;
			case SortType.ARTIST:
				StartCoroutine("UpdateArtistList", false);
				break;
			case SortType.LEVEL:
				StartCoroutine("UpdateLevelList");
				break;
			case SortType.RECOMMEND:
				StartCoroutine("UpdateRecommendList", false);
				break;
			}
		}
		else
		{
			// No build was pending, so only the table layout is refreshed.
			m_mainTable.Reposition();
		}
    }

    /// <summary>
    /// Stops only the coroutine of the current view; m_bListUpdating stays true so OnEnable can
    /// resume.
    /// </summary>
    void OnDisable()
    {
		if (m_bListUpdating)
		{
			switch (s_sortType)
			{
			case SortType.HOT:
			case SortType.NEW:
			case SortType.TOTAL:
				StopCoroutine("UpdateList");
				break;
			case SortType.FAVOR:
				StopCoroutine("UpdateFavoriteList");
				break;
			case SortType.ARTIST:
				StopCoroutine("UpdateArtistList");
				break;
			case SortType.LEVEL:
				StopCoroutine("UpdateLevelList");
				break;
			case SortType.RECOMMEND:
				StopCoroutine("UpdateRecommendList");
				break;
			}
		}
    }

	void OnDestroy()
	{
		StopAllCoroutines();
	}
	
	public void InitMusic()
	{
		// Clearing the view to NONE makes the matching button handler pass its "already active"
		// guard and rebuild; StopUpdateList(NONE) matches no case, so the previous view's items
		// stay active and are reused by the rebuild.
		m_bListUpdating = false;
		
		SortType prevType = s_sortType;
		s_sortType = SortType.NONE;

		// With a previous view of NONE no case matches and nothing is built.
		switch (prevType)
		{
		case SortType.TOTAL:
			OnButtonTotal();
			menuSelect.OnButtonAll();
			break;
		case SortType.NEW:
			OnButtonNew();
			menuSelect.OnButtonNew();
			break;
		case SortType.HOT:
			OnButtonHot();
			menuSelect.OnButtonHot();
			break;
		case SortType.FAVOR:
			OnButtonFavorite();
			menuSelect.OnButtonFavor();
			break;
		case SortType.ARTIST:
			OnButtonArtist();
			menuSelect.OnButtonArtist();
			break;
		case SortType.LEVEL:
			OnButtonLevel();
			menuSelect.OnButtonDifficult();
			break;
		case SortType.RECOMMEND:
			OnButtonRecommend();
			menuSelect.OnButtonRecommend();
			break;
		}
	}

	//! sort button event
	public void OnButtonHot()
	{
		if (s_sortType != SortType.HOT)
		{
			// Hides the old view and disarms paging before the request, so the list stays empty
			// until the ranking reply arrives.
			StopUpdateList(s_sortType);
			s_sortType = SortType.HOT;
			// Shows a wait indicator; OnNetMusicRanking pops it whatever the result.
			XMainManager.instance.PushWait(gameObject, string.Empty);
			
			Dictionary<string, string> form = new Dictionary<string, string>()
			{
				{ "useruid", ZGameApp.Player.uid.ToString() },
			};
			StartCoroutine(ZGameNet.ReqServer(
				ZGameURL.PopularMusicURL,
				form,
				OnNetMusicRanking
			));
		}
	}

	public void OnButtonNew()
	{
		if (s_sortType != SortType.NEW)
		{
			StopUpdateList(s_sortType);
			s_sortType = SortType.NEW;
			// The global song list is sorted in place, so UpdateList walks it in date order.
			ZMusicDB.MusicList.Sort(ZMusicData.CompareByDate);
			StartCoroutine("UpdateList", true);
		}
	}

	public void OnButtonTotal()
	{
		if (s_sortType != SortType.TOTAL)
		{
			StopUpdateList(s_sortType);
			s_sortType = SortType.TOTAL;
			ZMusicDB.MusicList.Sort(ZMusicData.CompareByTitle);
			// StopUpdateList hides the search box, so it is reactivated after the stop with an
			// empty field.
			inputSearch.text = string.Empty;
			searchObj.SetActive(true);
			StartCoroutine("UpdateList", true);
		}
	}

	public void OnButtonArtist()
	{
		if (s_sortType != SortType.ARTIST)
		{
			StopUpdateList(s_sortType);
			s_sortType = SortType.ARTIST;
			StartCoroutine("UpdateArtistList", true);
		}
	}

	public void OnButtonLevel()
	{
		if (s_sortType != SortType.LEVEL)
		{
			StopUpdateList(s_sortType);
			s_sortType = SortType.LEVEL;
			StartCoroutine("UpdateLevelList");
		}
	}

	public void OnButtonFavorite()
	{
		if (s_sortType != SortType.FAVOR)
		{
			StopUpdateList(s_sortType);
			s_sortType = SortType.FAVOR;
			ZMusicDB.MusicList.Sort(ZMusicData.CompareByTitle);
			StartCoroutine("UpdateFavoriteList", true);
		}
	}

	public void OnButtonRecommend()
	{
		if (s_sortType != SortType.RECOMMEND)
		{
			StopUpdateList(s_sortType);
			s_sortType = SortType.RECOMMEND;
			StartCoroutine("UpdateRecommendList", true);
		}
	}

	/// <summary>
	/// Loads the next batch of the current view; bStart is false, so the table is repositioned once
	/// at the end instead of after every item.
	/// </summary>
	void OnButtonMore()
	{
		switch (s_sortType)
		{
		case SortType.HOT:
		case SortType.NEW:
		case SortType.TOTAL:
			StartCoroutine("UpdateList", false);
			break;
		case SortType.FAVOR:
			StartCoroutine("UpdateFavoriteList", false);
			break;
		case SortType.ARTIST:
			StartCoroutine("UpdateArtistList", false);
			break;
		case SortType.LEVEL:
			StartCoroutine("UpdateLevelList");
			break;
		case SortType.RECOMMEND:
			StartCoroutine("UpdateRecommendList", false);
			break;
		}
	}

	void OnButtonTop()
	{
		// Zero is the top end of the scroll bar.
		scrollBar.scrollValue = 0.0f;
	}

	//! search event
	void OnSearchMusic(string text)
	{
		// StopUpdateList clears m_bSearchMode and m_searchText, so they must be set after this
		// call, not before.
		StopUpdateList(s_sortType);
		s_sortType = SortType.TOTAL;
		ZMusicDB.MusicList.Sort(ZMusicData.CompareByTitle);
		// An empty or null query runs a normal total list with the batch cap instead of a search.
		m_bSearchMode = !string.IsNullOrEmpty(text);
		m_searchText = text;
		searchObj.SetActive(true);
		StartCoroutine("UpdateList", true);
	}

	void OnSearchClear()
	{
		inputSearch.text = string.Empty;
		m_searchText = string.Empty;

		// A full rebuild is needed only when a filtered list is showing; otherwise clearing the
		// field is enough.
		if (m_bSearchMode == true)
		{
			StopUpdateList(s_sortType);
			s_sortType = SortType.TOTAL;
			ZMusicDB.MusicList.Sort(ZMusicData.CompareByTitle);
			m_bSearchMode = false;
			searchObj.SetActive(true);
			StartCoroutine("UpdateList", true);
		}
	}

	//! list update
	public void OnUpdateItem(ZMusicData musicData)
	{
		// update music item
		if (m_musicDic.ContainsKey(musicData) == true)
		{
			m_musicDic[musicData].GetComponent<XMusicItem>().OnUpdateInfo();
		}
		// update artist item
		foreach (var iter in m_artistDic)
		{
			iter.Value.GetComponent<XArtistItem>().OnUpdateMusicItem(musicData);
		}
		// update level item
		foreach (var iter in m_levelDic)
		{
			iter.Value.GetComponent<XLevelItem>().OnUpdateMusicItem(musicData);
		}
		// update recommned item
		foreach (var iter in m_recommDic)
		{
			iter.Value.GetComponent<XRecommnedItem>().OnUpdateMusicItem(musicData);
		}
		// update favor item
		foreach (var iter in m_favorDic)
		{
			iter.Value.GetComponent<XFavorItem>().OnUpdateMusicItem(musicData);
		}
	}

	//! callback
	void OnDragFinished()
	{
		// CalculateConstrainOffset returns the shift that would put the content back inside the
		// panel; a negative y is the case this code treats as dragged past the bottom.
		Vector3 vecOffset = dragPanel.panel.CalculateConstrainOffset(
			dragPanel.bounds.min, dragPanel.bounds.max);

		if (vecOffset.y > 0.0f)
		{
		}
		else if (vecOffset.y < 0.0f && m_bDragUpdating == false)
		{
			m_bDragUpdating = true;
			// Looping the "more" object's tweens animates it while the batch loads; the build
			// coroutine switches them back to Once when it finishes.
			UITweener[] tweens = listMoreObj.GetComponentsInChildren<UITweener>();
			foreach (UITweener tw in tweens)
			{
				tw.style = UITweener.Style.Loop;
				tw.Reset();
				tw.Play(true);
			}
			OnButtonMore();
		}
	}

	//! list update
	void StopUpdateList(SortType type)
	{
		// Tears down the given view: stops its coroutine, hides its cached items, resets the
		// "more" tweens, hides the search box, clears search state, disarms paging and scrolls
		// back to the top.
		m_bListUpdating = false;

		switch (type)
		{
		case SortType.HOT:
		case SortType.NEW:
		case SortType.TOTAL:
			StopCoroutine("UpdateList");
			foreach (var iter in m_musicDic)
			{
				iter.Value.SetActive(false);
			}
			break;
		case SortType.FAVOR:
			StopCoroutine("UpdateFavoriteList");
			foreach (var iter in m_favorDic)
			{
				iter.Value.SetActive(false);
			}
			break;
		case SortType.ARTIST:
			StopCoroutine("UpdateArtistList");
			foreach (var iter in m_artistDic)
			{
				iter.Value.SetActive(false);
			}
			break;
		case SortType.LEVEL:
			StopCoroutine("UpdateLevelList");
			foreach (var iter in m_levelDic)
			{
				iter.Value.SetActive(false);
			}
			break;
		case SortType.RECOMMEND:
			StopCoroutine("UpdateRecommendList");
			foreach (var iter in m_recommDic)
			{
				iter.Value.SetActive(false);
			}
			break;
		}

		if (listMoreObj.activeSelf == true)
		{
			UITweener[] tweens = listMoreObj.GetComponentsInChildren<UITweener>();
			foreach (UITweener tw in tweens)
			{
				tw.Reset();
				tw.style = UITweener.Style.Once;
			}
		}

		listMoreObj.SetActive(false);
		searchObj.SetActive(false);
		m_bSearchMode = false;
		m_searchText = string.Empty;

		m_mainTable.Reposition();

		// Paging stays off until a build that hits the batch cap re-arms it.
		dragPanel.onDragFinished = null;
		dragPanel.verticalScrollBar.barSize = 0.0f;
		dragPanel.verticalScrollBar.scrollValue = 0.0f;
	}
	
	/// <summary>
	/// Builds song items for the hot, new and total views from ZMusicDB.MusicList in its current
	/// order; bStart true repositions after each item so the list visibly grows from empty.
	/// </summary>
	IEnumerator UpdateList(bool bStart)
	{
		m_bListUpdating = true;

		int itemID = 0;
		int itemCount = 0;

		foreach (ZMusicData data in ZMusicDB.MusicList)
		{
			switch (s_sortType)
			{
			case SortType.TOTAL:
				if (m_bSearchMode == true)
				{
					// Search is case-insensitive for title, artist and pattern; the artist's
					// nameKor is compared as stored, without lowering.
					string searchText = m_searchText.ToLower();
					if (data.title.ToLower().Contains(searchText) == true)
						break;
					if (data.artist.ToLower().Contains(searchText) == true)
						break;
					if (data.pattern.ToLower().Contains(searchText) == true)
						break;

					ZArtist artist = ZArtist.Find(data);
					if (artist != null && artist.nameKor.Contains(searchText) == true)
						break;

					// A song matching none of the fields is skipped without a yield.
					continue;
				}
				break;

			case SortType.HOT:
				// Ranking 0 marks songs absent from the last server ranking, so the hot view shows
				// only ranked songs.
				if (data.ranking == 0)
					continue;
				break;

			case SortType.NEW:
				if (data.isNew == false)
					continue;
				break;

			case SortType.FAVOR:
				if (data.isFavor == false)
					continue;
				break;
			}

			if (m_musicDic.ContainsKey(data) == true)
			{
				GameObject newObj = m_musicDic[data];
				// Zero-padded numbers give names that compare in list order, e.g. "MusicItem 0007"
				// before "MusicItem 0010".
				newObj.name = string.Format("MusicItem {0:D4}", itemID++);
				newObj.SetActive(true);
			}
			else
			{
				// Only newly instantiated items count toward the cap, and search results are never
				// capped, so a search builds every match and never shows the "more" object.
				if (m_bSearchMode == false)
				{
					if (++itemCount >= musicLoadCount)
						break;
				}

				GameObject newObj = Instantiate(
					musicItemPrefab, Vector3.zero, Quaternion.identity) as GameObject;
				newObj.name = string.Format("MusicItem {0:D4}", itemID++);
				newObj.transform.parent = this.transform;
				newObj.transform.localPosition = Vector3.zero;
				newObj.transform.localScale = Vector3.one;
				newObj.GetComponent<XMusicItem>().mainPanel = dragPanel.panel;
				newObj.GetComponent<XMusicItem>().InitItem(data, m_mainTable, null, null);

				m_musicDic.Add(data, newObj);
			}

			if (bStart == true)
				m_mainTable.Reposition();

			// Waiting between items spreads the instantiation cost over frames.
			yield return new WaitForSeconds(0.02f);
			yield return new WaitForEndOfFrame();
		}

		if (listMoreObj.activeSelf == true)
		{
			UITweener[] tweens = listMoreObj.GetComponentsInChildren<UITweener>();
			foreach (UITweener tw in tweens)
			{
				tw.Reset();
				tw.style = UITweener.Style.Once;
			}
		}

		listMoreObj.SetActive(false);

		// The "more" object takes the next number so its name compares after every item shown.
		if (itemCount >= musicLoadCount)
		{
			listMoreObj.name = string.Format("MusicItem {0:D4}", itemID++);
			listMoreObj.SetActive(true);
		}

		dragPanel.onDragFinished = itemCount >= musicLoadCount ? m_onDragFinished : null;

		m_mainTable.Reposition();

		m_bListUpdating = false;

		// Releases the drag guard so the next drag past the end can request another batch.
		if (m_bDragUpdating)
			m_bDragUpdating = false;
	}

	/// <summary>
	/// Same batching scheme as UpdateList, over ZArtist.artistList, skipping artists with no songs.
	/// </summary>
	IEnumerator UpdateArtistList(bool bStart)
	{
		m_bListUpdating = true;

		int itemID = 0;
		int itemCount = 0;

		foreach (ZArtist artist in ZArtist.artistList)
		{
			if (artist.musicList.Count == 0)
				continue;

			if (m_artistDic.ContainsKey(artist) == true)
			{
				GameObject newObj = m_artistDic[artist];
				newObj.name = string.Format("ArtistItem {0:D4}", itemID++);
				newObj.SetActive(true);
			}
			else
			{
				if (++itemCount >= musicLoadCount)
					break;

				GameObject newObj = Instantiate(
					artistItemPrefab, Vector3.zero, Quaternion.identity) as GameObject;
				newObj.name = string.Format("ArtistItem {0:D4}", itemID++);
				newObj.transform.parent = this.transform;
				newObj.transform.localPosition = Vector3.zero;
				newObj.transform.localScale = Vector3.one;
				newObj.GetComponent<XArtistItem>().InitItem(artist.id, m_mainTable);

				m_artistDic.Add(artist, newObj);
			}

			if (bStart == true)
				m_mainTable.Reposition();

			yield return new WaitForSeconds(0.02f);
		}

		if (listMoreObj.activeSelf == true)
		{
			UITweener[] tweens = listMoreObj.GetComponentsInChildren<UITweener>();
			foreach (UITweener tw in tweens)
			{
				tw.Reset();
				tw.style = UITweener.Style.Once;
			}
		}

		listMoreObj.SetActive(false);

		if (itemCount >= musicLoadCount)
		{
			listMoreObj.name = string.Format("ArtistItem {0:D4}", itemID++);
			listMoreObj.SetActive(true);
		}

		dragPanel.onDragFinished = itemCount >= musicLoadCount ? m_onDragFinished : null;

		m_mainTable.Reposition();

		m_bListUpdating = false;

		if (m_bDragUpdating)
			m_bDragUpdating = false;
	}

    /// <summary>
    /// Always builds five fixed difficulty items with no cap, no "more" object and no paging
    /// callback, and repositions after each one.
    /// </summary>
    IEnumerator UpdateLevelList()
	{
		m_bListUpdating = true;
		for (int difficult = 1; difficult <= 5; ++difficult)
		{
			if (m_levelDic.ContainsKey(difficult) == true)
			{
				m_levelDic[difficult].SetActive(true);
			}
			else
			{
				GameObject newObj = Instantiate(
					levelItemPrefab, Vector3.zero, Quaternion.identity) as GameObject;
				// Names use the difficulty number, so they compare in order 1 to 5.
				newObj.name = string.Format("LevelItem {0:D4}", difficult);
				newObj.transform.parent = this.transform;
				newObj.transform.localPosition = Vector3.zero;
				newObj.transform.localScale = Vector3.one;
				newObj.GetComponent<XLevelItem>().InitItem(difficult, m_mainTable);
				m_levelDic.Add(difficult, newObj);
			}

			m_mainTable.Reposition();

			yield return new WaitForSeconds(0.02f);
		}

		m_bListUpdating = false;
	}

	IEnumerator UpdateFavoriteList(bool bStart)
	{
		m_bListUpdating = true;

		int itemID = 0;
		int itemCount = 0;

		// Three fixed favorite types; itemCount can reach only 3, below musicLoadCount, so this
		// view never arms paging.
		for (int favorType = 1; favorType <= 3; ++favorType)
		{
			if (m_favorDic.ContainsKey(favorType) == true)
			{
				GameObject newObj = m_favorDic[favorType];
				newObj.name = string.Format("favorItem {0:D4}", itemID++);
				newObj.SetActive(true);
			}
			else
			{
				if (++itemCount >= musicLoadCount)
					break;

				GameObject newObj = Instantiate(
					favorItemPrefab, Vector3.zero, Quaternion.identity) as GameObject;
				newObj.name = string.Format("favorItem {0:D4}", itemID++);
				newObj.transform.parent = this.transform;
				newObj.transform.localPosition = Vector3.zero;
				newObj.transform.localScale = Vector3.one;
				newObj.GetComponent<XFavorItem>().InitItem(favorType, m_mainTable);

				m_favorDic.Add(favorType, newObj);
			}

			if (bStart == true)
				m_mainTable.Reposition();

			yield return new WaitForSeconds(0.02f);
		}

		if (listMoreObj.activeSelf == true)
		{
			UITweener[] tweens = listMoreObj.GetComponentsInChildren<UITweener>();
			foreach (UITweener tw in tweens)
			{
				tw.Reset();
				tw.style = UITweener.Style.Once;
			}
		}

		listMoreObj.SetActive(false);

		if (itemCount >= musicLoadCount)
		{
			listMoreObj.name = string.Format("favorItem {0:D4}", itemID++);
			listMoreObj.SetActive(true);
		}

		dragPanel.onDragFinished = itemCount >= musicLoadCount ? m_onDragFinished : null;

		m_mainTable.Reposition();

		m_bListUpdating = false;

		if (m_bDragUpdating)
			m_bDragUpdating = false;
	}

	/// <summary>
	/// Same batching scheme as UpdateArtistList, over ZRecommendMusic.recommnedList, skipping
	/// groups with no songs.
	/// </summary>
	IEnumerator UpdateRecommendList(bool bStart)
	{
		m_bListUpdating = true;

		int itemID = 0;
		int itemCount = 0;

		foreach (ZRecommendMusic recomm in ZRecommendMusic.recommnedList)
		{
			if (recomm.musicList.Count == 0)
				continue;

			if (m_recommDic.ContainsKey(recomm) == true)
			{
				GameObject newObj = m_recommDic[recomm];
				newObj.name = string.Format("RecommnedItem {0:D4}", itemID++);
				newObj.SetActive(true);
			}
			else
			{
				if (++itemCount >= musicLoadCount)
					break;

				GameObject newObj = Instantiate(
					recommItemPrefab, Vector3.zero, Quaternion.identity) as GameObject;
				newObj.name = string.Format("RecommnedItem {0:D4}", itemID++);
				newObj.transform.parent = this.transform;
				newObj.transform.localPosition = Vector3.zero;
				newObj.transform.localScale = Vector3.one;
				newObj.GetComponent<XRecommnedItem>().InitItem(recomm.id, m_mainTable);

				m_recommDic.Add(recomm, newObj);
			}

			if (bStart == true)
				m_mainTable.Reposition();

			yield return new WaitForSeconds(0.02f);
		}

		if (listMoreObj.activeSelf == true)
		{
			UITweener[] tweens = listMoreObj.GetComponentsInChildren<UITweener>();
			foreach (UITweener tw in tweens)
			{
				tw.Reset();
				tw.style = UITweener.Style.Once;
			}
		}

		listMoreObj.SetActive(false);

		if (itemCount >= musicLoadCount)
		{
			listMoreObj.name = string.Format("RecommnedItem {0:D4}", itemID++);
			listMoreObj.SetActive(true);
		}

		dragPanel.onDragFinished = itemCount >= musicLoadCount ? m_onDragFinished : null;

		m_mainTable.Reposition();

		m_bListUpdating = false;

		if (m_bDragUpdating)
			m_bDragUpdating = false;
	}

	//! network msg
	void OnNetMusicRanking(int result, JsonData jsonData)
	{
		// Popped before the result check so the wait indicator from OnButtonHot always closes; on
		// failure no list is built and the hot view stays empty.
		XMainManager.instance.PopWait(gameObject, string.Empty);

		if (result == ZGameNet.ZERROR_NONE)
		{
			// backup
			Dictionary<int, int> rankingDic = new Dictionary<int, int>();
			foreach (ZMusicData musicData in ZMusicDB.MusicList)
			{
				rankingDic.Add(musicData.musicID, musicData.ranking);
				musicData.ranking = 0;
			}
			
			// Rankings are numbered in reply order and advance only for known songs; for IDs [5,
			// unknown, 7], song 5 gets 1 and song 7 gets 2.
			int rankingOrder = 1;
			for (int index = 0; index < jsonData["music"].Count; ++index)
			{
                try
                {
				    int musicID = int.Parse(jsonData["music"][index].ToString());
				    ZMusicData musicData = ZMusicDB.FindMusicData(musicID);

				    if (musicData != null)
				    {
					    musicData.ranking = rankingOrder++;
					    // Only existing items whose ranking changed are refreshed here; the
					    // rebuild below reuses them.
					    if (rankingDic.ContainsKey(musicData.musicID) == true && 
						    musicData.ranking != rankingDic[musicData.musicID])
					    {
						    if (m_musicDic.ContainsKey(musicData) == true)
						    {
							    GameObject musicObj = m_musicDic[musicData];
							    musicObj.GetComponent<XMusicItem>().OnUpdateInfo();
						    }
					    }
				    }
				    else
				    {
					    Debug.LogWarning("invalid music id : " + musicID);
				    }
                }
                catch (KeyNotFoundException e)
                {
                    Debug.LogException(e);
                }
			}

			// Sorts by the new rankings before building, because UpdateList walks the list in its
			// stored order.
			ZMusicDB.MusicList.Sort(ZMusicData.CompareByHot);
			StartCoroutine("UpdateList", true);
		}
	}
}
