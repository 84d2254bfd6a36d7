/*
 * Drives one row of a music list: it shows the pre-rendered info texture for its music and a
 * collapsible top-3 ranking section. Update requests the texture lazily, only when the row is
 * within 256 units of its panel's clip area, and the wait icon blocks repeat requests until
 * OnMusicTexture arrives. Opening the ranking picks the total or friend tab from the static
 * XMusicRankInfo.s_rankingType, sends a server request, builds up to three rank-user rows from the
 * reply and repositions the nested tables. InitItem must be called before Update, clicks or
 * ranking requests use the music data. Disabling the row or pausing the app clears its texture so
 * it is fetched again later.
 */
using UnityEngine;
using System.Collections.Generic;

public class XMusicItem : MonoBehaviour {
	public UIPanel mainPanel;

	/// <summary>
	/// Enclosing tables, repositioned whenever the ranking section's height changes; m_subTable and
	/// m_subTable2 may be null.
	/// </summary>
	UITable m_mainTable;
	UITable m_subTable;
	UITable m_subTable2;

	ZMusicData m_musicData;

	public UITexture infoTexture;
	public GameObject rankingObj;

	public GameObject rankUserPrefab;

	public UICheckbox checkTotal;
	public UICheckbox checkFriend;

	/// <summary>
	/// Tab whose data is shown now; NONE after closing forces the next check to request again.
	/// </summary>
	MusicRankingType m_curRankType;

	/// <summary>
	/// Slots for the three rank-user rows, indexed by rank minus one.
	/// </summary>
	GameObject[] m_rankUser = new GameObject[3];

	public GameObject openButton;
	public GameObject closeButton;
	public GameObject waitIcon;

	/// <summary>
	/// m_bOpenRank: section open now; m_bOpened: it has been opened at least once.
	/// </summary>
	bool m_bOpenRank;
	bool m_bOpened;

	void Awake() {
		infoTexture.alpha = 0;
		m_curRankType = MusicRankingType.NONE;
		waitIcon.SetActive (false);
		m_bOpened = false;
	}

	void OnClick() {
	    XMainManager.instance.OpenPlayPannel(m_musicData);
	}

	void Update() {
		if (infoTexture.mainTexture == null && m_musicData != null) {
			if(waitIcon.activeSelf) return;

			if (mainPanel != null) {
				// clipRange holds the centre in y and the height in w, e.g. y 0 and w 800 allow
				// local y from -656 to 656.
				if (transform.localPosition.y > mainPanel.clipRange.y + mainPanel.clipRange.w / 2 + 256)
					return;
				
				if (transform.localPosition.y < mainPanel.clipRange.y - mainPanel.clipRange.w / 2 - 256)
					return;
			}
			Texture texture = XMusicInfoRender.GetMusicInfo(m_musicData);
			if(texture != null) {
				infoTexture.alpha = 1;
				infoTexture.mainTexture = texture;
			}
			else {
				waitIcon.SetActive(true);
				XMusicInfoRender.RenderMusicInfo(m_musicData, OnMusicTexture);
			}
		}
	}

	void OnEnable() {
	}

	/// <summary>
	/// Clearing the texture makes Update fetch it again when the row is re-enabled, and any open
	/// ranking section is closed.
	/// </summary>
	void OnDisable() {
		infoTexture.alpha = 0;
		infoTexture.mainTexture = null;

		OnResetOpenContents ();
	}

	void OnDestroy() {
		infoTexture.alpha = 0;
		infoTexture.mainTexture = null;

		StopAllCoroutines ();
	}

	/// <summary>
	/// The renderer destroys its textures on pause, so the reference is dropped then and a fresh
	/// render is queued on resume.
	/// </summary>
	void OnApplicationPause(bool pauseStatus) {
		if (pauseStatus) {
			infoTexture.alpha = 0;
			infoTexture.mainTexture = null;
		}
		else {
			OnUpdateInfo();
		}
	}

	public void InitItem(ZMusicData data, UITable mainTable, UITable subTable, UITable subTable2 = null) {
		m_musicData = data;
		m_mainTable = mainTable;
		m_subTable = subTable;
		m_subTable2 = subTable2;
		
		if (infoTexture.mainTexture == null && m_musicData != null) {
			Texture texture = XMusicInfoRender.GetMusicInfo(m_musicData);
			if(texture != null) {
				infoTexture.alpha = 1;
				infoTexture.mainTexture = texture;
			}
			else {
				waitIcon.SetActive(true);
				XMusicInfoRender.RenderMusicInfo(m_musicData, OnMusicTexture);
			}
		}
	}

	public void OnMusicTexture(Texture tex) {
		waitIcon.SetActive (false);
		infoTexture.alpha = 1;
		infoTexture.mainTexture = tex;
	}

	public void OpenRanking() {
		m_bOpenRank = true;

		// When that tab was already checked on an earlier open, the handler is called directly;
		// CloseRanking set m_curRankType to NONE, so it requests again.
		switch (XMusicRankInfo.s_rankingType) {
		    case MusicRankingType.NONE:
		    case MusicRankingType.TOTAL:
			    if (checkTotal.isChecked && m_bOpened)
				    OnTotalCheckActive(true);
			    else
				    checkTotal.isChecked = true;
			    break;
		
		    case MusicRankingType.FRIEND:
			    if (checkFriend.isChecked && m_bOpened)
				    OnFriendCheckActive(true);
			    else
				    checkFriend.isChecked = true;
			    break;
		}

		m_bOpened = true;
		rankingObj.SetActive (true);
	}

	public void CloseRanking() {
		m_bOpenRank = false;

		// Rows are destroyed and their slots cleared so a later reply fills empty slots.
		for(int i=0; i<3; i++) {
			if(m_rankUser[i] != null) {
				Destroy(m_rankUser[i]);
			}
			
			m_rankUser[i] = null;
		}
		
		rankingObj.SetActive(false);

		if(m_subTable2 != null)
		    m_subTable2.Reposition ();

		if(m_subTable != null)
			m_subTable.Reposition ();

		m_mainTable.Reposition();
		
		m_curRankType = MusicRankingType.NONE;
	}

	void OnResetOpenContents() {
		if(m_bOpenRank) {
			CloseRanking ();
			
			openButton.SetActive(true);
			closeButton.SetActive(false);

			m_bOpenRank = false;
		}
	}

	void OnButtonDetail() {
		XMainManager.instance.OpenMusicRankPanel (m_musicData);
	}

	public void OnUpdateInfo() {
		waitIcon.SetActive(true);
		XMusicInfoRender.RenderMusicInfo(m_musicData, OnMusicTexture);
	}

	public void OnTotalCheckActive(bool bChecked) {
		// Unchecking does nothing, and re-checking the tab already shown sends no new request.
		if (bChecked && m_curRankType != MusicRankingType.TOTAL) {
			for (int i = 0; i < 3; i++) {
				if (m_rankUser [i] != null) {
					Destroy (m_rankUser [i]);
				}
				
				m_rankUser [i] = null;
			}
			
			rankingObj.GetComponent<UIGrid> ().Reposition ();

            // This wait key must equal the one OnNetTop3Rank pops.
            XMainManager.instance.PushWait(gameObject, "OnNetTop3Rank");
            
			Dictionary<string, string> param;
			param = new Dictionary<string, string> ();
			param.Add ("musicid", m_musicData.musicID.ToString ());
			
			StartCoroutine (ZGameNet.ReqServer (ZGameURL.MusicTopRankURL, param, OnNetTop3Rank));
			
			m_curRankType = MusicRankingType.TOTAL;
			
			// Stored statically so other rows open on the same tab.
			XMusicRankInfo.s_rankingType = MusicRankingType.TOTAL;
		}
	}

	public void OnFriendCheckActive(bool bChecked) {
		if (bChecked && m_curRankType != MusicRankingType.FRIEND) {
			for (int i = 0; i < 3; i++) {
				if (m_rankUser [i] != null) {
					Destroy (m_rankUser [i]);
				}
				
				m_rankUser [i] = null;
			}
			
			rankingObj.GetComponent<UIGrid> ().Reposition ();

			// Paired with the PopWait in OnNetFriendRank by this same key string.
			XMainManager.instance.PushWait(gameObject, "MusicFriendRankURL");
			
			Dictionary<string, string> param;
			param = new Dictionary<string, string> ();
			param.Add ("musicid", m_musicData.musicID.ToString ());
			
			StartCoroutine (ZGameNet.ReqServer (ZGameURL.MusicFriendRankURL, param, OnNetFriendRank));
			
			m_curRankType = MusicRankingType.FRIEND;
			
			XMusicRankInfo.s_rankingType = MusicRankingType.FRIEND;
		}
	}

	void OnNetTop3Rank(int result, LitJson.JsonData jsonData) {
        // The wait is popped before the result check so it is released on errors too.
        XMainManager.instance.PopWait(gameObject, "OnNetTop3Rank");

		if(result != ZGameNet.ZERROR_NONE) return;
		
		try {
            // An empty ranking only repositions the tables so the section takes its empty height.
            if (jsonData["ranking"].Count == 0)
            {
                if (m_subTable2 != null)
                    m_subTable2.Reposition();

                if (m_subTable != null)
                    m_subTable.Reposition();

                m_mainTable.Reposition();

                return;
            }

			for (int j=0; j<jsonData["ranking"].Count; j++) {
				// Field 0 is a 1-based rank; e.g. "2" becomes slot 1 and a row named "RankUser
				// 0001". Ranks outside 1 to 3 add no row.
				int rank = int.Parse(jsonData["ranking"][j][0].ToString())-1;

				if(rank >= 0 && rank < 3) {
					GameObject newRankUser = Instantiate(rankUserPrefab, Vector3.zero, Quaternion.identity) as GameObject;
					newRankUser.name = string.Format("RankUser {0:D4}", rank);
					newRankUser.transform.parent = rankingObj.transform;
					newRankUser.transform.localPosition = Vector3.zero;
					newRankUser.transform.localScale = Vector3.one;

					// Fields 4, 5, 1 and 3 fill the positions that the friend call fills with uid,
					// name, score and rank text, with combo passed as 0.
					newRankUser.GetComponent<XMusicRankUser>().InitUserData(m_musicData.musicID, int.Parse(jsonData["ranking"][j][4].ToString()), rank+1, jsonData["ranking"][j][5].ToString(), jsonData["ranking"][j][1].ToString(), 0, jsonData["ranking"][j][3].ToString(), true);
					
					m_rankUser[rank] = newRankUser;

					rankingObj.GetComponent<UIGrid> ().Reposition ();
				}

				if(m_subTable2 != null)
					m_subTable2.Reposition ();

				if(m_subTable != null)
			    	m_subTable.Reposition ();

				m_mainTable.Reposition();
			}
		}
		catch(KeyNotFoundException exception) {
			Debug.LogException(exception);
		}
	}

	struct FriendData {
		public int uid;
		public string name;
		public int score;
		public int combo;
		public string rank;

		/// <summary>
		/// Reversed comparison sorts by descending score, e.g. 1200 before 900.
		/// </summary>
		public static int CompareByScore(FriendData o1, FriendData o2) {
			return o2.score.CompareTo(o1.score);
		}
	}

	void OnNetFriendRank(int result, LitJson.JsonData jsonData) {
        XMainManager.instance.PopWait(gameObject, "MusicFriendRankURL");

		if(result != ZGameNet.ZERROR_NONE) return;
		
		try {
			List<FriendData> list = new List<FriendData>();
			for (int j=0; j<jsonData["ranking"].Count; j++) {
				FriendData data;

				data = new FriendData();

				// A null score or combo keeps the default 0.
				if(jsonData["ranking"][j][0] != null)
					data.score = int.Parse(jsonData["ranking"][j][0].ToString());

				if(jsonData["ranking"][j][1] != null)
					data.combo = int.Parse(jsonData["ranking"][j][1].ToString());

				data.rank = jsonData["ranking"][j][2].ToString();
				data.uid = int.Parse(jsonData["ranking"][j][3].ToString());
				data.name = jsonData["ranking"][j][4].ToString();

				list.Add(data);
			}

			if(list.Count == 0) {
				rankingObj.GetComponent<UIGrid> ().Reposition ();

                if (m_subTable2 != null)
                    m_subTable2.Reposition();

                if (m_subTable != null)
                    m_subTable.Reposition();

                m_mainTable.Reposition();

				return;
			}

			// Friends are ranked by their position after the score sort, not by a rank sent from
			// the server.
			list.Sort(FriendData.CompareByScore);

			int count = 0;
			foreach (FriendData data in list) {
				// Only the three highest scores become rows, in slots 0 to 2.
				if(count >= 3) break;

				GameObject newRankUser = Instantiate(rankUserPrefab, Vector3.zero, Quaternion.identity) as GameObject;
				newRankUser.name = string.Format("RankUser {0:D4}", count+1);
				newRankUser.transform.parent = rankingObj.transform;
				newRankUser.transform.localPosition = Vector3.zero;
				newRankUser.transform.localScale = Vector3.one;
				
				newRankUser.GetComponent<XMusicRankUser>().InitUserData(m_musicData.musicID, data.uid, count+1, data.name, data.score.ToString(), data.combo, data.rank, true);
				
				// Friend rows hide the replay button.
				newRankUser.GetComponent<XMusicRankUser>().ShowReplayButton(false);
				m_rankUser[count] = newRankUser;

				rankingObj.GetComponent<UIGrid> ().Reposition ();

				if(m_subTable2 != null)
					m_subTable2.Reposition ();

				if(m_subTable != null)
					m_subTable.Reposition ();

				m_mainTable.Reposition();

				count++;
			}
		}
		catch(KeyNotFoundException exception) {
			Debug.LogException(exception);
		}
	}
}
