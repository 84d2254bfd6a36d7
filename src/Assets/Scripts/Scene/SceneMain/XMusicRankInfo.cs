/*
 * Shows the leaderboard panel for one piece of music. InitMusicRanking sets the music and selects
 * the total or friend tab. The tab and paging handlers clear the grid and start server requests,
 * and the matching OnNet callbacks build rank rows from the JSON replies and fill the best-score
 * panel. Each request pushes a wait entry on XMainManager under a string key, and its callback
 * pops the same key. The total ranking is paged by the server, while the friend ranking arrives as
 * one list that is sorted here. A countdown to the next ranking reset is fetched on enable.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class XMusicRankInfo : MonoBehaviour {
	public GameObject	rankItemPrefab;
	
	public GameObject	prevMoreObj;
	public GameObject	nextMoreObj;
	
	public UILabel		labelTitle;
	public UITexture	texMusicAlbum;
	
	public UICheckbox	checkTotal;
	public UICheckbox	checkFriend;
	
	public UIGrid		musicGrid;
	public UIScrollBar	scrollBar;
	
	/// <summary>
	/// This is static, so the last chosen tab carries over to the next opening of any ranking
	/// panel.
	/// </summary>
	public static MusicRankingType	s_rankingType = MusicRankingType.TOTAL;
	
	public GameObject	bestRankObj;
	public UILabel		labelBestName;
	public UILabel		labelBestScore;
	public UILabel		labelBestCombo;
	public UISprite		spriteBestRank;
	public UITexture	texBestPhoto;
	public GameObject	textBestPhotoBlend;
	
	public UILabel		labelResetDate;
	
	/// <summary>
	/// This is the 1-based page of the total ranking. The friend tab never changes it.
	/// </summary>
	private int			m_curPage;
	private int			m_musicID = 0;
	/// <summary>
	/// Set by the first InitMusicRanking call and never cleared here, so later calls can tell that
	/// the panel has been opened before.
	/// </summary>
	private bool		m_bOpened = false;
	/// <summary>
	/// Holds the uid of the best scorer, or 0 when none is known. OnNetMusciBestRank only fills it
	/// while it is 0, so the photo is looked up once per music.
	/// </summary>
	private int			m_bestUserID = 0;
	
	private DateTime	m_resetDate;
	
	/// <summary>
	/// Holds the rank rows this panel instantiated. ResetItemList destroys exactly these.
	/// </summary>
	private List<GameObject> m_itemList = new List<GameObject>();
	
	public GameObject	nextButton;
	public GameObject	nextStateObj;
	public GameObject	lastStateObj;
	
	// Use this for initialization
	void Awake() {
		// Names are zero-padded to ten digits, which keeps name order equal to rank order. The
		// previous-page marker sorts before rank 1 and the next-page marker after any rank.
		// XMusicRankUser also reads these names to detect the top three.
		prevMoreObj.name = string.Format("rank {0:D10}", 0);
		nextMoreObj.name = string.Format("rank {0:D10}", 9999999999);
		
		m_curPage = 1;
		m_musicID = 0;
		m_bOpened = false;
		m_bestUserID = 0;
	}
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	void OnEnable() {
		labelResetDate.text = string.Empty;
		
		// The wait key must match the one popped in OnNetReseteDate.
		XMainManager.instance.PushWait(gameObject, "OnNetReseteDate");
		Dictionary<string, string>  param = new Dictionary<string, string>() { { "useruid", ZGameApp.Player.uid.ToString() } };
		StartCoroutine(ZGameNet.ReqServer(ZGameURL.RankingDateURL, param, OnNetReseteDate));
	}
	void OnDisable() {
		// Stops the per-second countdown that OnNetReseteDate may have started.
		CancelInvoke("OnUpdateResetTime");
		
		// Clears everything InitMusicRanking and the callbacks filled, so the next opening starts
		// at page 1 with no best user and no photo.
		m_bestUserID = 0;
		bestRankObj.SetActive(false);
		ResetItemList();
		
		m_curPage = 1;
		m_musicID = 0;
		scrollBar.scrollValue = 0.0f;
		
		texBestPhoto.mainTexture = null;
		textBestPhotoBlend.SetActive(true);
		textBestPhotoBlend.GetComponent<TweenAlpha>().Reset();
		textBestPhotoBlend.GetComponent<TweenAlpha>().enabled = false;
	}
	void OnDestroy() {
		// Stops the ReqServer coroutines run on this object, so their callbacks cannot run after
		// it is destroyed.
		StopAllCoroutines();
	}
	
	public void InitMusicRanking(ZMusicData musicData) {
		m_musicID = musicData.musicID;
		m_curPage = 1;
		m_bestUserID = 0;
		texBestPhoto.mainTexture = null;
		textBestPhotoBlend.SetActive(true);
		labelTitle.text = musicData.titleOnly;
		
		if(musicData.texIcon != null) {
			texMusicAlbum.mainTexture = musicData.texIcon;
		}
		
		// When this tab is already checked on a panel opened before, the handler is called
		// directly to reload for the new music. Otherwise the checkbox is only set, and its own
		// checked handling is left to load the list.
		switch(s_rankingType) {
		case MusicRankingType.NONE:
		case MusicRankingType.TOTAL:
			if(checkTotal.isChecked && m_bOpened == true) {
				OnTabTotalRanking(true);
			} else {
				checkTotal.isChecked = true;
			}
			break;
		case MusicRankingType.FRIEND:
			if(checkFriend.isChecked && m_bOpened == true) {
				OnTabFriendRanking(true);
			} else {
				checkFriend.isChecked = true;
			}
			break;
		}
		
		m_bOpened = true;
	}
	
	private void UpdateTotalRanking(int page) {
		m_curPage = page;
		prevMoreObj.SetActive(false);
		nextMoreObj.SetActive(false);
		
		// Re-enabled on every page load because OnNetTotalRanking disables it on page 5.
		nextButton.collider.enabled = true;
		
		// The best-score request is sent, and the best panel shown, only for page 1.
		if(page == 1) {
			XMainManager.instance.PushWait(gameObject, "MusicBestScoreURL");
			Dictionary<string, string>	bestParam = new Dictionary<string, string>() { { "musicid", m_musicID.ToString() } };
			StartCoroutine(ZGameNet.ReqServer(ZGameURL.MusicBestScoreURL, bestParam, OnNetMusciBestRank));
			
			bestRankObj.SetActive(true);
		} else {
			bestRankObj.SetActive(false);
		}
		
		// This runs alongside the best-score request under its own wait key, so either reply may
		// arrive first.
		XMainManager.instance.PushWait(gameObject, "MusicTotalRankURL");
		Dictionary<string, string>	param = new Dictionary<string, string>() { { "musicid", m_musicID.ToString() }, { "page", page.ToString() } };
		StartCoroutine(ZGameNet.ReqServer(ZGameURL.MusicTotalRankURL, param, OnNetTotalRanking));
	}
	
	/// <summary>
	/// This sends no page parameter, since the friend list arrives as a single reply.
	/// </summary>
	private void UpdateFriendRanking() {
		bestRankObj.SetActive(false);
		
		XMainManager.instance.PushWait(gameObject, "MusicFriendRankURL");
		Dictionary<string, string>	param = new Dictionary<string, string>() { { "musicid", m_musicID.ToString() } };
		StartCoroutine(ZGameNet.ReqServer(ZGameURL.MusicFriendRankURL, param, OnNetFriendRanking));
	}
	
	private void ResetItemList() {
		foreach(GameObject item in m_itemList) {
			Destroy(item);
		}
		m_itemList.Clear();
		
		// Repositions the grid so the remaining children close up after the rows are removed.
		musicGrid.Reposition();
	}
	
	void OnTabTotalRanking(bool bChecked) {
		if(bChecked) {
			ResetItemList();
			// Reloads the current page, which is 1 after InitMusicRanking or OnDisable.
			UpdateTotalRanking(m_curPage);
			
			scrollBar.scrollValue = 0.0f;
			
			s_rankingType = MusicRankingType.TOTAL;
		}
	}
	
	void OnTabFriendRanking(bool bChecked) {
		if(bChecked) {
			prevMoreObj.SetActive(false);
			nextMoreObj.SetActive(false);
			
			ResetItemList();
			UpdateFriendRanking();
			
			scrollBar.scrollValue = 0.0f;
			
			s_rankingType = MusicRankingType.FRIEND;
		}
	}
	
	void OnButtonPrev() {
		// Does nothing on page 1, so the page never drops below 1.
		if(m_curPage > 1) {
			ResetItemList();
			UpdateTotalRanking(m_curPage - 1);
			
			scrollBar.scrollValue = 0.0f;
		}
	}
	
	/// <summary>
	/// This has no upper bound of its own. Past page 5 it is stopped only by OnNetTotalRanking
	/// disabling nextButton's collider.
	/// </summary>
	void OnButtonNext() {
		ResetItemList();
		UpdateTotalRanking(m_curPage + 1);
		
		scrollBar.scrollValue = 0.0f;
	}
	
	void OnButtonFirst() {
		// Reloads only when not already on page 1. In either case the list scrolls back to the
		// top.
		if(m_curPage > 1) {
			ResetItemList();
			UpdateTotalRanking(1);
			
			scrollBar.scrollValue = 0.0f;
		} else {
			scrollBar.scrollValue = 0.0f;
		}
	}
	
	void OnButtonTop() {
		scrollBar.scrollValue = 0.0f;
	}
	
	void OnButtonBestUserInfo() {
		// Does nothing while no best user has been received.
		if(m_bestUserID != 0) {
			XMainManager.instance.OpenUserPannel(m_bestUserID, labelBestName.text);
		}
	}
	
	/// <summary>
	/// Called every second through InvokeRepeating, and only once less than an hour remains. For
	/// example, 90 seconds left shows 01:30. At or past the reset time it shows 00:00 and stops
	/// itself.
	/// </summary>
	void OnUpdateResetTime() {
		TimeSpan	ts = m_resetDate - DateTime.Now;
		
		if(ts.TotalSeconds > 0) {
			labelResetDate.text = string.Format("초기화까지 남은시간 : {0:D2}:{1:D2}", ts.Minutes, ts.Seconds);
		} else {
			labelResetDate.text = string.Format("초기화까지 남은시간 : 00:00");
			CancelInvoke("OnUpdateResetTime");
		}
	}
	
	void OnNetReseteDate(int result, JsonData jsonData)
    {
		XMainManager.instance.PopWait(gameObject, "OnNetReseteDate");
		
        // On a failed request the label keeps the empty text set in OnEnable.
        if (result != ZGameNet.ZERROR_NONE)
        {
            return;
        }

        try
        {
            // The reset time is taken from the second element of the date array. A missing or
            // short array falls through to clearing the label.
            if (jsonData["date"] != null && jsonData["date"].Count>1 && jsonData["date"][1] != null)
            {
				m_resetDate = DateTime.Parse(jsonData["date"][1].ToString());
				
				TimeSpan	ts = m_resetDate - DateTime.Now;
				
				// Only the largest unit is shown: whole days, else whole hours. For example, 2
				// days 5 hours shows 2 days, and 3 hours 40 minutes shows 3 hours.
				if(ts.Days > 0) {
					labelResetDate.text = string.Format("초기화까지 남은시간 : {0}일", ts.Days);
				} else if(ts.Hours > 0) {
					labelResetDate.text = string.Format("초기화까지 남은시간 : {0}시간", ts.Hours);
				} else {
					// Under an hour, the per-second ticking starts. This first text is unpadded: 5
					// min 7 s reads 5:7 until the first tick a second later rewrites it padded.
					labelResetDate.text = string.Format("초기화까지 남은시간 : {0}:{1}", ts.Minutes, ts.Seconds);
					InvokeRepeating("OnUpdateResetTime", 1.0f, 1.0f);
				}
				return;
            }
        }
		catch(KeyNotFoundException e) {
			Debug.LogException(e);
			ZNativeSDK.ShowAlert("오류", e.ToString(), "OK", string.Empty);
			return;
		}
		catch(FormatException e) {
			Debug.LogException(e);
			ZNativeSDK.ShowAlert("오류", e.ToString(), "OK", string.Empty);
		}

		labelResetDate.text = string.Empty;
	}
	
	void OnNetMusciBestRank(int result, JsonData jsonData) {
		XMainManager.instance.PopWait(gameObject, "MusicBestScoreURL");
        if (result != ZGameNet.ZERROR_NONE)
        {
            return;
        }

        try
        {
            // The best array is laid out as 0 score, 1 combo, 2 grade string, 3 uid, 4 name. Any
            // null element shows "-" or hides the grade sprite.
            if (jsonData["best"].Count != 0)
            {
            	if(jsonData["best"][0] != null) {
					labelBestScore.text = string.Format("{0:N0}", int.Parse(jsonData["best"][0].ToString()));
				} else {
					labelBestScore.text = "-";
				}
				
				if(jsonData["best"][1] != null) {
		            labelBestCombo.text = string.Format("{0:N0}", int.Parse(jsonData["best"][1].ToString()));
				} else {
					labelBestCombo.text = "-";
				}
				
				int		bestuid = 0;
				if(jsonData["best"][3] != null) {
		            bestuid = int.Parse(jsonData["best"][3].ToString());
		        }
				
				if(jsonData["best"][4] != null) {
		            labelBestName.text = jsonData["best"][4].ToString();
		        } else {
		        	labelBestName.text = "-";
		        }
				
				if(jsonData["best"][2] != null) {
					spriteBestRank.enabled = true;
					
		            // Any grade that maps to none of the listed ranks shows the F sprite.
		            switch (ZGameUtils.StringToRank(jsonData["best"][2].ToString()))
		            {
		                case StumRank.RANK_P:
		                    spriteBestRank.spriteName = "main_music_RankP";
		                    break;
		                case StumRank.RANK_S:
		                    spriteBestRank.spriteName = "main_music_RankS";
		                    break;
		                case StumRank.RANK_A:
		                    spriteBestRank.spriteName = "main_music_RankA";
		                    break;
		                case StumRank.RANK_B:
		                    spriteBestRank.spriteName = "main_music_RankB";
		                    break;
		                case StumRank.RANK_C:
		                    spriteBestRank.spriteName = "main_music_RankC";
		                    break;
		                case StumRank.RANK_D:
		                    spriteBestRank.spriteName = "main_music_RankD";
		                    break;
		                case StumRank.RANK_F:
		                    spriteBestRank.spriteName = "main_music_RankF";
		                    break;
		                default:
		                    spriteBestRank.spriteName = "main_music_RankF";
		                    break;
		            }
				} else {
					spriteBestRank.enabled = false;
				}
				
				// The photo is chosen in this order: the player's own main photo, then a ZUser
				// cached texture, then a server request. A uid with no ZUser entry is only logged.
				if(m_bestUserID == 0 && bestuid != 0) {
					m_bestUserID = bestuid;
					if(m_bestUserID == ZGameApp.Player.uid && ZGameApp.Player.mainPhoto != null) {
						textBestPhotoBlend.SetActive(false);
						texBestPhoto.mainTexture = ZGameApp.Player.mainPhoto;
					} else {
						ZUser   user = ZUser.FindUser(m_bestUserID);
						if(user != null) {
							if(user.photoTexture != null) {
								textBestPhotoBlend.SetActive(false);
								texBestPhoto.mainTexture = user.photoTexture;
							} else {
								Dictionary<string, string>	param = new Dictionary<string, string>() { { "useruid", m_bestUserID.ToString() } };
								StartCoroutine(ZGameNet.ReqServer(ZGameURL.UserPhotoURL, param, OnNetUserPhoto));
							}
						} else {
							Debug.LogError("userid invalid : " + m_bestUserID);
						}
					}
				}
				
       		} else {
				// An empty best list clears the best user, so a later reply can set a new one.
				m_bestUserID = 0;
				labelBestScore.text = "-";
	            labelBestCombo.text = "-";
	            labelBestName.text = "-";
	            spriteBestRank.enabled = false;
			}
		}
		catch (KeyNotFoundException e) {
			Debug.LogException(e);
		}
	}
	
	void OnNetUserPhoto(int result, JsonData jsonData) {
        if (result == ZGameNet.ZERROR_NONE)
        {
            try
            {
                string  phototxt = jsonData["src"].ToString();
                // A src of "0" means there is no photo to fetch, so the blend overlay stays on.
                if (phototxt != "0") {
                    ZGameNet.ReqUserPhoto(phototxt, OnNetPhoto);
                    return;
                }
            }
            catch (KeyNotFoundException e)
            {
                Debug.LogException(e);
            }
        }
    }

    void OnNetPhoto(int result, Texture texPhoto) {
        if (result == ZGameNet.ZERROR_NONE && texPhoto != null)
        {
            // The cache is filled before the destroyed-object check, so the photo is kept even if
            // this panel is gone by then.
            ZUser.SetUserPhoto(m_bestUserID, texPhoto);
            if (this != null)   // async call에 대한 검사
            {
            	texBestPhoto.mainTexture = texPhoto;
            	
            	textBestPhotoBlend.GetComponent<TweenAlpha>().enabled = true;
            	textBestPhotoBlend.GetComponent<TweenAlpha>().Reset();
            	textBestPhotoBlend.GetComponent<TweenAlpha>().Play(true);
            }
        }
    }
	
	void OnNetTotalRanking(int result, JsonData jsonData) {
		XMainManager.instance.PopWait(gameObject, "MusicTotalRankURL");
        if (result != ZGameNet.ZERROR_NONE)
        {
            return;
        }
        
        try
        {
            // The previous-page marker shows only beyond page 1, even when the reply has no rows.
            prevMoreObj.SetActive(m_curPage>1);
        
            IDictionary	idict = jsonData;
            // Contains is checked first because indexing a missing key would throw
            // KeyNotFoundException.
            if (idict.Contains("ranking") && jsonData["ranking"] != null)
            {
                int     len = jsonData["ranking"].Count;
                
                for(int i = 0; i < len; i++) {
					// Each ranking entry is laid out as 0 rank, 1 score, 2 combo, 3 grade, 4 uid,
					// 5 name. Score and combo default to 0 when null.
					int		rank = int.Parse(jsonData["ranking"][i][0].ToString());
					int		score = 0;
                    if (jsonData["ranking"][i][1] != null)
                    {
                        score = int.Parse(jsonData["ranking"][i][1].ToString());
                    }
					
					int		combo = 0;
					if(jsonData["ranking"][i][2] != null) {
						combo = int.Parse(jsonData["ranking"][i][2].ToString());
					}
				
					GameObject		item = Instantiate(rankItemPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
					// The name is set before InitUserData, because that method reads it to decide
					// the top-three frame.
					item.name = string.Format("rank {0:D10}", rank);
					item.transform.parent = musicGrid.transform;
					item.transform.localPosition = Vector3.zero;
					item.transform.localScale = Vector3.one;
					item.GetComponent<XMusicRankUser>().InitUserData(m_musicID, 
                                                                    int.Parse(jsonData["ranking"][i][4].ToString()), 
																	rank, 
                                                                    jsonData["ranking"][i][5].ToString(), 
                                                                    score.ToString(), 
                                                                    combo, 
                                                                    jsonData["ranking"][i][3].ToString(), 
                                                                    true);
					
					m_itemList.Add(item);
					musicGrid.Reposition();
				}
				
				// A reply of 20 or more rows counts as a full page and shows the next-page marker.
				// On page 5 the next button is disabled and the last-page state is shown instead.
				if(len >= 20) {
					nextMoreObj.SetActive(true);
					if(m_curPage == 5) {
						nextButton.collider.enabled = false;
						nextStateObj.SetActive(false);
						lastStateObj.SetActive(true);
					} else {
						nextStateObj.SetActive(true);
						lastStateObj.SetActive(false);
					}
					musicGrid.Reposition();
				}
            }
		}
		catch (KeyNotFoundException e) {
			Debug.LogException(e);
			ZNativeSDK.ShowAlert("오류", e.ToString(), "OK", string.Empty);
        }
	}
    
    /// <summary>
    /// Holds one friend-ranking row while the list is sorted by score.
    /// </summary>
    class RankData : IComparable {
        public int     ranking;
        public int     score;
        public int     combo;
        public int     uid;
        public string  rank;
        public string  username;
        
        int IComparable.CompareTo(object obj) {
            RankData    rhs = obj as RankData;
            // Compares the other object's score against this one, which sorts in descending order.
            // For example, scores 500 and 800 sort to 800 first. Equal scores can come out in any
            // order, since List.Sort is not stable.
            return rhs.score.CompareTo(score);
        }
    }
    
    void OnNetFriendRanking(int result, JsonData jsonData) {
		XMainManager.instance.PopWait(gameObject, "MusicFriendRankURL");
        if (result != ZGameNet.ZERROR_NONE)
        {
            return;
        }

        try
        {
            IDictionary	idict = jsonData;
            if (idict.Contains("ranking") && jsonData["ranking"] != null)
            {
                int        len = jsonData["ranking"].Count;
                List<RankData>  list = new List<RankData>();
                
                for(int i = 0; i < len; i++) {
                    RankData    rdata = new RankData();
                    // Stays 0 here and is replaced after sorting by positions 1, 2, 3 and so on.
                    rdata.ranking = 0;
                    
                    // Each friend entry is laid out as 0 score, 1 combo, 2 grade, 3 uid, 4 name.
                    // Unlike the total list, it carries no rank.
                    if (jsonData["ranking"][i][0] != null)
                        rdata.score = int.Parse(jsonData["ranking"][i][0].ToString());
                    if (jsonData["ranking"][i][1] != null)
                        rdata.combo = int.Parse(jsonData["ranking"][i][1].ToString());
                    rdata.rank = jsonData["ranking"][i][2].ToString();
                    rdata.uid = int.Parse(jsonData["ranking"][i][3].ToString());
                    rdata.username = jsonData["ranking"][i][4].ToString();
                    
                    list.Add(rdata);
                }
                
                // Ranks are assigned in sorted order, so the highest friend score gets rank 1 and
                // the name rank 0000000001.
                list.Sort();
                int     ranking = 1;
                foreach(RankData rd in list) {
                    rd.ranking = ranking++;

                    GameObject      item = Instantiate(rankItemPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
                    item.name = string.Format("rank {0:D10}", rd.ranking);
                    item.transform.parent = musicGrid.transform;
                    item.transform.localPosition = Vector3.zero;
                    item.transform.localScale = Vector3.one;
                    item.GetComponent<XMusicRankUser>().InitUserData(m_musicID, 
                                                                    rd.uid, 
                                                                    rd.ranking, 
                                                                    rd.username, 
                                                                    rd.score.ToString(), 
                                                                    rd.combo, 
                                                                    rd.rank, 
                                                                    true);
					m_itemList.Add(item);
					musicGrid.Reposition();
				}           
        	}
		}
		catch (KeyNotFoundException e) {
			Debug.LogException(e);
			ZNativeSDK.ShowAlert("오류", e.ToString(), "OK", string.Empty);
		}
	}
}
