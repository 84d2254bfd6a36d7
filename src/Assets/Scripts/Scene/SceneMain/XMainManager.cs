/*
 * Runs the main menu scene as a single static instance. Awake fixes landscape orientation and
 * fills the sound table. Start sends a player with no session cookie to the login scene. Otherwise
 * it refreshes the weekly music records when due and starts a version check. A passed check fires
 * the attendance, notice and mailbox requests, each guarded by a named input wait that its
 * callback pops. The class also opens the popup panels, fades the background music and runs the
 * replay flow: gold check, replay info request, replay data download, then the play scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using LitJson;



public class XMainManager : MonoBehaviour {

	public enum SND {
		WARNING,
		ITEM_BUY,
	}
	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so instance is null before this object wakes and
	/// after it is destroyed.
	/// </summary>
	static XMainManager s_instance = null;
	public static XMainManager instance { get { return s_instance; } }

	public XInputWait inputWait;
	public GameObject msgboxObj;
	public GameObject musicList;
	public GameObject blurPanel;
	public GameObject playPanel;
	public GameObject userPanel;
	public GameObject replayPanel;
	public GameObject artistInfoObj;
	public GameObject totorialPanel;
	public GameObject musicRankPanel;

	public XMainTopInfo topInfoObj;
	public GameObject attendPanel;

	private TweenVolume tweenVol;
	/// <summary>
	/// Holds only the two clips added in Awake; PlaySound indexes it directly, so a key not added
	/// there throws KeyNotFoundException.
	/// </summary>
	Dictionary<SND, AudioClip> m_soundDic = new Dictionary<SND, AudioClip>();

	public AudioClip warningSound;
	public AudioClip buySound;

	void Awake() {
		tweenVol = GetComponent<TweenVolume>();
		s_instance = this;

		ZGameUtils.ScreenWidthAdjustment(gameObject);
		Screen.orientation = ScreenOrientation.AutoRotation;
		Screen.autorotateToLandscapeLeft = true;
		Screen.autorotateToLandscapeRight = true;
		Screen.autorotateToPortrait = false;
		Screen.autorotateToPortraitUpsideDown = false;

		// Cleared on entering the scene; ReqReplayData sets it again just before loading the play
		// scene.
		ZGameMusic.CurMusic = null;

		m_soundDic.Add(SND.WARNING, warningSound);
		m_soundDic.Add(SND.ITEM_BUY, buySound);
	}

	// Use this for initialization
	void Start() {
		// The early return keeps any server request from going out without a session.
		if (ZGameApp.IsSessionCookieSet == false) {
			ZGameApp.LoadLoginScene();
			return;
		}

		// The static time starts at DateTime.MinValue, so the first visit always asks the server;
		// once OnNetWeekRecord parses the server date, later visits skip the request until that
		// time has passed.
		if (s_weekRecordUpdateTime <= System.DateTime.Now) {
			Dictionary<string, string> param = new Dictionary<string, string>() {
				{ "useruid",	ZGameApp.Player.uid.ToString()	}
			};
			StartCoroutine(ZGameNet.ReqServer(ZGameURL.ReqWeekRecordURL, param, OnNetWeekRecord));
		} else {
			// Both branches end with InitMusic, since OnNetWeekRecord sends the same message
			// whatever the result.
			musicList.SendMessage("InitMusic");
		}

		// Runs alongside the weekly record request; neither waits for the other.
		StartCoroutine(ReqCheckVersion());
	}

	/// <summary>
	/// Fades the background music in each time the scene object is enabled, if music is on.
	/// </summary>
	void OnEnable() {
		if (ZGameApp.bBGM == true) {
			tweenVol.Play(true);
		}
	}

	void OnDisable() {
		XMusicInfoRender.ClearMusicInfo();
	}

	// Update is called once per frame
	void Update() {
	}
	void OnDestroy() {
		StopAllCoroutines();
		s_instance = null;
	}

	/// <summary>
	/// Static so the next refresh time outlives scene reloads; see Start and OnNetWeekRecord.
	/// </summary>
	static System.DateTime s_weekRecordUpdateTime = new System.DateTime();

	// Message MsgBox 
	public void MessageBox(string desc, string positiveButton, string negativeButton, System.Action<bool> eventHandle) {
		msgboxObj.SetActive(true);
		msgboxObj.GetComponent<XMessageBox>().MessageBox(desc, positiveButton, negativeButton, eventHandle);
	}

	/// <summary>
	/// The wait ID lets several waits on one object be told apart: ReqCheckVersion pushes named
	/// waits that the network callbacks pop, while the replay flow uses the default ID.
	/// </summary>
	public void PushWait(GameObject obj, string waitID = "") {
		inputWait.PushWait(obj, waitID);
	}
	public void PopWait(GameObject obj, string waitID = "") {
		inputWait.PopWait(obj, waitID);
	}
	public void RemoveWait(GameObject obj) {
		inputWait.RemoveWait(obj);
	}
	public bool HasWait(GameObject obj, string waitID) {
		return inputWait.HasWait(obj, waitID);
	}

	public void OpenPhoneVerifyMessageBox() {
		MessageBox("아직 핸드폰인증을 하시지 않았습니다.\n핸드폰 인증을 하시면 무료로 게임플레이를 할 수 있는 에너지 드링크가 자동으로 충전됩니다.",
			"인증하기",
			"취소",
			OnPhoneVerifyMsgEvent
		);
	}

	/// <summary>
	/// Only a positive answer acts; it sets the method name the button tween calls on finishing,
	/// then plays the tween.
	/// </summary>
	void OnPhoneVerifyMsgEvent(bool bResult) {
		if (bResult == true) {
			UIButtonTween btnTween = GetComponent<UIButtonTween>();
			btnTween.callWhenFinished = "OnTweenOpenChangePhone";
			btnTween.enabled = true;
			btnTween.Play(true);
		}
	}

	/// <summary>
	/// Stores the flag under a per-user key and saves at once, so the review prompt in
	/// ReqCheckVersion stays off after a restart as well as in this session.
	/// </summary>
	void OnReviewMsgEvent(bool bResult) {
		if (bResult == true) {
			string key = ZGameApp.UserID + "_" + "bWriteReview";
			PlayerPrefs.SetInt(key, 1);
			PlayerPrefs.Save();
			ZGameApp.bWriteReview = true;

			Application.OpenURL(ZGameURL.StumDownURL);
		}
	}

	void OnDotsAddFriend() {
		UIButtonTween btnTween = GetComponent<UIButtonTween>();
		btnTween.callWhenFinished = "OnTweenOpenAddFriend";
		btnTween.enabled = true;
		btnTween.Play(true);
	}

	/// <summary>
	/// Writes the same per-user key that ReqCheckVersion reads; a stored 1 stops the tutorial panel
	/// from opening automatically.
	/// </summary>
	void OnHelpNoticeCheckBox(bool bChecked) {
		if (bChecked == true) {
			string key = ZGameApp.UserID + "_" + "bHelpNotice";
			PlayerPrefs.SetInt(key, 1);
		} else {
			string key = ZGameApp.UserID + "_" + "bHelpNotice";
			PlayerPrefs.SetInt(key, 0);
		}
	}

	void OnNetAttend(int result, JsonData jsonData) {
		// Popped before the result check so the wait is cleared even when the request fails.
		instance.PopWait(gameObject, "AttendURL");

		switch (result) {
			case ZGameNet.ZERROR_NONE: {
					try {
						// The attend array is read by position: 0 is the attend value, 1 the item
						// id, 2 the item count; the panel opens only when the attend value is
						// above zero.
						int attend = int.Parse(jsonData["attend"][0].ToString());
						int itemID = int.Parse(jsonData["attend"][1].ToString());
						int itemCount = int.Parse(jsonData["attend"][2].ToString());
						if (attend > 0) {
							attendPanel.SetActive(true);
							attendPanel.GetComponent<XAttendPanel>().InitPanel(attend, itemID, itemCount);

							topInfoObj.UpdateInfo();
						}
					} catch (KeyNotFoundException e) {
						Debug.LogException(e);
					}
					break;
				}
		}
	}

	void OnReconnectMsgEvent(bool bResult) {
		ZGameApp.ReconnectGame();
	}

	void OnNetNotice(int result, JsonData jsonData) {
		instance.PopWait(gameObject, "NoticeURL");

		switch (result) {
			case ZGameNet.ZERROR_NONE: {
					try {
						// Clears the cached notices first, so the list holds only what this
						// response sent; each row is id, title, post date.
						ZNoticeBox.Clear();
						for (int i = 0; i < jsonData["notice"].Count; ++i) {
							ZNoticeBox data = new ZNoticeBox();
							data.id = int.Parse(jsonData["notice"][i][0].ToString());
							data.title = jsonData["notice"][i][1].ToString();
							data.postDate = jsonData["notice"][i][2].ToString();
							ZNoticeBox.Add(data.id, data);
						}

						topInfoObj.UpdateInfo();
					} catch (KeyNotFoundException e) {
						Debug.LogException(e);
					}
					break;
				}
		}
	}


	void OnNetMailBox(int result, JsonData jsonData) {
		instance.PopWait(gameObject, "MailBoxURL");

		switch (result) {
			case ZGameNet.ZERROR_NONE: {
					try {
						ZMailBox.Clear();
						// Each row is read by position: id, type, sender name, outcome, item id,
						// item count and expiry; a null expiry becomes an empty string.
						for (int i = 0; i < jsonData["mailbox"].Count; ++i) {
							ZMailBox data = new ZMailBox();
							data.id = int.Parse(jsonData["mailbox"][i][0].ToString());
							data.type = int.Parse(jsonData["mailbox"][i][1].ToString());
							data.sendName = jsonData["mailbox"][i][2].ToString();
							data.outcome = int.Parse(jsonData["mailbox"][i][3].ToString());
							data.itemID = int.Parse(jsonData["mailbox"][i][4].ToString());
							data.itemCount = int.Parse(jsonData["mailbox"][i][5].ToString());
							if (jsonData["mailbox"][i][6] != null) {
								data.expireData = jsonData["mailbox"][i][6].ToString();
							} else {
								data.expireData = string.Empty;
							}
							ZMailBox.Add(data.id, data);
						}

						topInfoObj.UpdateInfo();
					} catch (KeyNotFoundException e) {
						Debug.LogException(e);
					}
					break;
				}
		}
	}

	void OnNetWeekRecord(int result, JsonData jsonData) {
		switch (result) {
			case ZGameNet.ZERROR_NONE: {
					try {
						if (jsonData["weekrecords"] != null) {
							// Records are reset only when the key is present, so a response
							// without it keeps the previous data.
							ZMusicDB.ResetWeekMusicRecord();
							for (int i = 0; i < jsonData["weekrecords"].Count; ++i) {
								int musicID = int.Parse(jsonData["weekrecords"][i][0].ToString());
								int count = int.Parse(jsonData["weekrecords"][i][1].ToString());
								int totalScore = int.Parse(jsonData["weekrecords"][i][2].ToString());
								// The row order is music id, count, total score, but the setter
								// takes total score before count.
								ZMusicDB.SetWeekMusicRecord(musicID, totalScore, count);
							}
						}

						if (jsonData["date"] != null) {
							Debug.Log(jsonData["date"].ToString());
							try {
								// On a parse failure the old time stays; if it was still the
								// initial minimum, the next Start requests the records again.
								s_weekRecordUpdateTime = System.DateTime.Parse(jsonData["date"].ToString());
							} catch (System.FormatException fe) {
								Debug.LogException(fe);
							}
						}
					} catch (KeyNotFoundException e) {
						Debug.LogException(e);
					}
					break;
				}
		}
		// Outside the switch, so the music list is built whatever the server answered.
		musicList.SendMessage("InitMusic");
	}

	//----------------------------------------------------//
	void OnNetReplay(int result, JsonData jsonData) {
		switch (result) {
			case ZGameNet.ZERROR_NONE: {
					try {
						string url = jsonData["src"].ToString();
						// A source of "0" means no replay is available. Otherwise the player's
						// items are replaced by the listed id and count pairs and the download
						// starts.
						if (url != "0") {
							ZGameApp.Player.ItemReset();
							for (int i = 0; i < jsonData["items"].Count; ++i) {
								ZGameApp.Player.AddItem(int.Parse(jsonData["items"][i][0].ToString()), int.Parse(jsonData["items"][i][1].ToString()));
							}
							StartCoroutine(ReqReplayData(url));
							// Returns without PopWait; ReqReplayData pops the wait that
							// LoadReplayData pushed once the download ends. Every other path pops
							// it below.
							return;
						} else {
							MessageBox("죄송합니다.\n재생정보 오류로 인해 재생할 수 없습니다.", "확인", null, null);
						}
					} catch (KeyNotFoundException e) {
						Debug.LogException(e);
					}
					break;
				}
			default: {
					MessageBox("죄송합니다.\n재생정보 오류로 인해 재생할 수 없습니다.", "확인", null, null);
					break;
				}
		}
		PopWait(gameObject);
	}



	public void OpenPlayPannel(ZMusicData data) {
		blurPanel.SetActive(true);
		// The panel is initialised before it is activated, then the music fades out while it is
		// open.
		playPanel.GetComponent<XPlayPannel>().InitPannel(data);
		playPanel.SetActive(true);

		if (ZGameApp.bBGM == true) {
			BGMFadeOut();
		}
	}

	public void OpenMusicRankPanel(ZMusicData data) {
		musicRankPanel.SetActive(true);
		musicRankPanel.GetComponent<XMusicRankInfo>().InitMusicRanking(data);
	}

	public void PlaySound(SND snd) {
		NGUITools.PlaySound(m_soundDic[snd]);
	}

	/// <summary>
	/// Plays the warning only while this object's own audio source is playing.
	/// </summary>
	public void PlayWarningSound() {
		if (audio.isPlaying == true) {
			PlaySound(SND.WARNING);
		}
	}



	/// <summary>
	/// Only the blur and music are restored here; the play panel itself is not deactivated by this
	/// method.
	/// </summary>
	public void OnClosePlayPannel() {
		blurPanel.SetActive(false);
		if (ZGameApp.bBGM == true) {
			BGMFadeIn();
		}
	}

	public void OpenUserPannel(int userID, string userName) {
		blurPanel.SetActive(true);
		userPanel.SetActive(true);

		userPanel.GetComponent<XUserInfo>().InitUser(userID, userName);
	}

	public void OpenReplayPannel(int userID, int musicID, string userName) {
		replayPanel.SetActive(true);
		replayPanel.GetComponent<XReplayPopup>().Init(userID, musicID, userName);
	}

	public void LoadReplayData(int userID, int musicID) {
		// Gold is only compared against the replay cost here, not deducted. Example: 90 gold
		// against a cost of 100 shows the message and sends nothing.
		if (ZGameApp.Player.gold < ZGameApp.ReplayCost) {
			MessageBox("골드가 모자랍니다", "확인", null, null);
		} else {
			PushWait(gameObject);

			Dictionary<string, string> param = new Dictionary<string, string>() {
				{ "musicid",	musicID.ToString()	},
				{ "useruid",	userID.ToString()	}
			};
			StartCoroutine(ZGameNet.ReqServer(ZGameURL.ReplayURL, param, OnNetReplay));
		}
	}

	public void OnCloseUserPannel() {
		blurPanel.SetActive(false);
		userPanel.SetActive(false);
	}


	IEnumerator ReqReplayData(string url) {
		WWWForm form = new WWWForm();
		// Posts the player uid with the session cookie headers to the URL the replay info response
		// supplied.
		form.AddField("useruid", ZGameApp.Player.uid);

		WWW www = new WWW(url, form.data, ZGameApp.SessionCookie);
		yield return www;
		if (www.error == null) {
			XPlayLoadData loadData = new XPlayLoadData();
			// A replay counts only if it parses and its music id exists in the local music DB;
			// every failure shows the same message.
			if (loadData.FromString(www.text) == true) {
				ZMusicData musicData = ZMusicDB.FindMusicData(loadData.musicID);
				if (musicData != null) {
					ZGameMusic.CurMusic = new ZGameMusic(musicData, loadData);
					// Stops this object's other coroutines before leaving for the play scene.
					StopAllCoroutines();
					ZGameApp.LoadPlayScene();
				} else {
					MessageBox("죄송합니다.\n재생정보 오류로 인해 재생할 수 없습니다.", "확인", null, null);
				}
			} else {
				MessageBox("죄송합니다.\n재생정보 오류로 인해 재생할 수 없습니다.", "확인", null, null);
			}
		} else {
			MessageBox("죄송합니다.\n재생정보 오류로 인해 재생할 수 없습니다.", "확인", null, null);
		}
		// Balances the PushWait made in LoadReplayData.
		PopWait(gameObject);
	}

	public IEnumerator ReqCheckVersion() {
		WWW www = new WWW(ZGameURL.VersionURL);
		yield return www;
		if (www.error == null) {
			XmlDocument xmlDoc = new XmlDocument();
			// Without a resolver the document cannot pull in external entities or DTDs.
			xmlDoc.XmlResolver = null;

			try {
				byte[] byteData = Encoding.UTF8.GetBytes(www.text);
				MemoryStream ms = new MemoryStream(byteData);
				xmlDoc.Load(ms);
			} catch (XmlException e) {
				Debug.LogException(e);
			}

			XmlNode root = xmlDoc.SelectSingleNode("STUM");
			if (root != null) {
				// Missing elements stay 0, so a document without CHECK never reports maintenance.
				int version_code = 0;
				int asset_version = 0;
				int check_server = 0;

				if (root.SelectSingleNode("VERSION_CODE") != null)
					version_code = int.Parse(root.SelectSingleNode("VERSION_CODE").InnerText);

				if (root.SelectSingleNode("CHECK") != null)
					check_server = int.Parse(root.SelectSingleNode("CHECK").InnerText);

				if (root.SelectSingleNode("ASSET_VERSION") != null)
					asset_version = int.Parse(root.SelectSingleNode("ASSET_VERSION").InnerText);

				// Checks run in priority order: maintenance, then app version, then asset version.
				// Example: local VersionCode 10 against VERSION_CODE 12 shows the update prompt
				// even if ASSET_VERSION also differs.
				if (check_server == 1) {
					MessageBox("서버점검으로 어플리케이션을 다시 시작합니다.", "확인", null, OnReconnectMsgEvent);
				} else if (ZGameApp.VersionCode < version_code) {
					MessageBox("새버전이 있습니다.\n앱스토어를 통해 업데이트가 필요합니다.", "업데이트", "게임종료", OnUpdateMsgBox);
				} else if (ZGameApp.VersionAssetData != asset_version) {
					MessageBox("새로운 데이타를 다운로드 하기 위해 어플리케이션을 다시 시작합니다.", "확인", null, OnReconnectMsgEvent);
				} else {
					// The three requests run concurrently, each under its own wait ID so each
					// callback pops only its own wait.
					instance.PushWait(gameObject, "AttendURL");
					Dictionary<string, string> param = new Dictionary<string, string>() {
						{ "useruid",	ZGameApp.Player.uid.ToString()	}
					};
					StartCoroutine(ZGameNet.ReqServer(ZGameURL.AttendURL, param, OnNetAttend));

					instance.PushWait(gameObject, "NoticeURL");
					param = new Dictionary<string, string>() {
						{ "useruid",	ZGameApp.Player.uid.ToString()	}
					};
					StartCoroutine(ZGameNet.ReqServer(ZGameURL.NoticeURL, param, OnNetNotice));

					instance.PushWait(gameObject, "MailBoxURL");
					param = new Dictionary<string, string>() {
						{ "useruid",	ZGameApp.Player.uid.ToString()	}
					};
					StartCoroutine(ZGameNet.ReqServer(ZGameURL.MailBoxURL, param, OnNetMailBox));

					string key = ZGameApp.UserID + "_" + "bHelpNotice";
					// An unset key reads as 0, so a new user sees the tutorial first and gets no
					// other prompt on that visit.
					int helpNoticeOpen = PlayerPrefs.GetInt(key, 0);

					if (helpNoticeOpen == 0) {
						totorialPanel.SetActive(true);
					} else {
						// The phone prompt shows only for an unverified player with zero free and
						// paid energy combined. The review prompt shows only if no review is
						// written and the rank counter is above 5.
						if (ZGameApp.Player.isPhoneVerify == false && (ZGameApp.Player.freeEnergy + ZGameApp.Player.paidEnergy) == 0) {
							OpenPhoneVerifyMessageBox();
						} else if (ZGameApp.bWriteReview == false && ZGameMusic.MyRankCount > 5) {
							// Resetting the counter means the review prompt returns only after it
							// climbs past 5 again.
							ZGameMusic.MyRankCount = 0;
							MessageBox("즐겁게 STUM을 즐기고 계신가요?\n\n지금 STUM에 관한 소중한 리뷰를 적어주시면 보다 나은 서비스로 보답하겠습니다.", "리뷰작성", "취소", OnReviewMsgEvent);
						}
					}
				}
			} else {
				ZGameApp.ReconnectGame();
			}
		} else {
			ZGameApp.ReconnectGame();
		}
	}

	void OnUpdateMsgBox(bool bOK) {
		if (bOK) {
			Application.OpenURL(ZGameURL.StumAppStoreURL);
		} else {
			// Invoke calls AppQuit by name after half a second, so renaming that method breaks the
			// exit.
			Invoke("AppQuit", 0.5f);
		}
	}

	void AppQuit() {
		Application.Quit();
	}

	public void OpenArtistInfo(int artistID) {
		artistInfoObj.SetActive(true);
		artistInfoObj.GetComponent<XArtistInfo>().Init(artistID);
	}

	//------------------------------------------//
	public void BGMFadeOut() {
		tweenVol.Play(false); //소리줄이기
	}

	public void BGMFadeIn() {
		tweenVol.Play(true); //소리키우기
	}

	/// <summary>
	/// Called with the volume tween; restarts the audio source only when the volume is above zero
	/// and music is on.
	/// </summary>
	void OnTweenSound(TweenVolume tween) {
		if (tween.volume > 0.0f && ZGameApp.bBGM == true) {
			audio.Play();
		}
	}


}
