/*
 * Runs the result screen shown after a song ends. Init takes the finished play's score and either
 * fills the labels from recorded replay data (OnReplayResult) or submits the result to the server
 * and fills them from the reply (OnNetResult). Both paths end in ShowResultContents, which starts
 * a chain of Invoke timers: capsule bonus, then HP bonus, then score count-up, then
 * ResultUpdateComplete. Each step cancels its own repeat and schedules the next. The counters
 * m_nCapsule, m_nCurHP and m_nLifeBonus are drained by that chain, and m_eventPopup holds
 * level-up, best-score and rank popups that are shown one at a time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using LitJson;


public class XResult : MonoBehaviour
{
	public GameObject gameManager;
	public GameObject contentsObj;
	public GameObject replyBtn, menuBtn, exitBtn;
	public GameObject levelUpObj;
	public GameObject musicRankObj;
	public GameObject rankUpObj;
	public GameObject bestScoreObj;

	public UILabel labelScore;
	public UILabel labelNewRecord;
	public UILabel labelMyBest, labelMyBestLabel;
	public UILabel labelStumBest, labelStumBestLabel;
	public UILabel labelFriendBest, labelFriendBestLabel;
	public UILabel labelLifeBonus, labelExp, labelGold;
	public UILabel labelMaxCombo, labelTotalHit;
	public UILabel labelGreat, labelCool, labelGood, labelBad, labelMiss;

	public UISprite spriteRank;
	public UISprite spriteCapsule;
	public UILabel labelCapsule;
	public UISlider sliderHP;

	public UICheckbox checkMyMusic;

	public AudioClip capsuleSound;
	public AudioClip scoreSound;
	public AudioClip rankSound;
	public AudioClip openSound;
	public AudioClip congratzSound;

	public GameObject musicInfo;
	public UITexture texMusicAlbum;
	public UILabel labelMusicTitle;
	public UILabel labelMusicArtist;
	public UISprite spriteMusicLevel;

	public UITexture texUserPhoto;
	public UILabel labelNickname;
	public UILabel labelPlayDate;
	
	/// <summary>
	/// Copy of the remaining HP, taken from the score in Init and lowered by one on each
	/// UpdateLifeBonus tick.
	/// </summary>
	int m_nCurHP;
	/// <summary>
	/// Copy of the capsule count, lowered by one on each UpdateCapsuleBonus tick.
	/// </summary>
	int m_nCapsule;
	
	/// <summary>
	/// Bonus pool for the animation: capsule and HP ticks raise it, then UpdateScore moves it into
	/// m_nTotalScore.
	/// </summary>
	int m_nLifeBonus;
	int m_nTotalScore;
	/// <summary>
	/// Bonus for one HP point or capsule: the life score divided by (HP + capsules), with integer
	/// division. For example, 1000 over 7 HP and 3 capsules gives 100 each.
	/// </summary>
	int m_nHpOneBonus;

	/// <summary>
	/// Best scores to compare against. The total is checked against each one, and each beaten label
	/// counts up.
	/// </summary>
	int m_nTopScore;
	int m_nMyBestScore;
	int m_nFriendBestScore;

	ZScore m_score;
	
	/// <summary>
	/// Popups waiting to show. The head of the queue is the one on screen, and OnEventPopupClose
	/// dequeues it and shows the next.
	/// </summary>
	Queue<GameObject> m_eventPopup = new Queue<GameObject>();

	/// <summary>
	/// Everything stays hidden until result data arrives. The buttons and checkbox appear only in
	/// ResultUpdateComplete.
	/// </summary>
	void Awake()
	{
		contentsObj.SetActive(false);
		labelNewRecord.enabled = false;
		replyBtn.SetActive(false);
		menuBtn.SetActive(false);
		exitBtn.SetActive(false);
		musicInfo.SetActive(false);
		checkMyMusic.gameObject.SetActive(false);
		spriteCapsule.enabled = false;
		labelCapsule.enabled = false;
	}

	// Use this for initialization
	void Start() {
	}

	// Update is called once per frame
	void Update() {
	}

	/// <summary>
	/// CancelInvoke stops the timer chain at whatever step it reached. Clearing the queue drops
	/// popups not yet shown. The HP slider is re-enabled because the capsule path hides it.
	/// </summary>
	void OnDisable()
	{
		CancelInvoke();
		
		m_eventPopup.Clear();

		contentsObj.SetActive(false);
		musicInfo.SetActive(false);
		sliderHP.gameObject.SetActive(true);

		labelNewRecord.enabled = false;
		replyBtn.SetActive(false);
		menuBtn.SetActive(false);
		exitBtn.SetActive(false);
		checkMyMusic.gameObject.SetActive(false);
		spriteCapsule.enabled = false;
		labelCapsule.enabled = false;
	}

	void OnDestroy()
	{ 
		// Stops any ReqServer coroutines still running on this component.
		StopAllCoroutines();
	}

	/// <summary>
	/// Must be called with the finished play's score. It resets the counters, then takes either the
	/// replay branch or the live branch.
	/// </summary>
	public void Init(ZScore sc)
	{
		m_score = sc;
		
		m_nTotalScore = sc.nScore;
		m_nLifeBonus = 0;
		m_nCurHP = sc.nCurHP;
		m_nCapsule = sc.nCapsule;
		m_nHpOneBonus = 0;

		m_nTopScore = 0;
		m_nMyBestScore = 0;
		m_nFriendBestScore = 0;

		// music info
		if (ZGameMusic.CurMusic.musicData != null)
		{
			labelMusicTitle.text = ZGameMusic.CurMusic.musicData.titleOnly;
			texMusicAlbum.mainTexture = ZGameMusic.CurMusic.musicData.texIcon;
			labelMusicArtist.text = ZGameMusic.CurMusic.musicData.artist;

			// A level outside 1..5 leaves the sprite name as it was.
			int musicLevel = ZGameUtils.DifficultToMusicLevel(ZGameMusic.CurMusic.musicData.level);
			switch (musicLevel)
			{
			case 1: spriteMusicLevel.spriteName = "main_music_Level01"; break;
			case 2: spriteMusicLevel.spriteName = "main_music_Level02"; break;
			case 3: spriteMusicLevel.spriteName = "main_music_Level03"; break;
			case 4: spriteMusicLevel.spriteName = "main_music_Level04"; break;
			case 5: spriteMusicLevel.spriteName = "main_music_Level05"; break;
			}

			spriteMusicLevel.MakePixelPerfect();
		}


		// rank

		string rank = "F";
		switch (sc.Rank)
		{
		case StumRank.RANK_P: rank = "P"; spriteRank.spriteName = "result_rankP"; break;
		case StumRank.RANK_S: rank = "S"; spriteRank.spriteName = "result_rankS"; break;
		case StumRank.RANK_A: rank = "A"; spriteRank.spriteName = "result_rankA"; break;
		case StumRank.RANK_B: rank = "B"; spriteRank.spriteName = "result_rankB"; break;
		case StumRank.RANK_C: rank = "C"; spriteRank.spriteName = "result_rankC"; break;
		case StumRank.RANK_D: rank = "D"; spriteRank.spriteName = "result_rankD"; break;
		case StumRank.RANK_F: rank = "F"; spriteRank.spriteName = "result_rankF"; break;
		}

		// Replay branch: shows the recorded player's photo, name, date and score, and sends
		// nothing to the server.
		if (ZGameMusic.CurMusic.isReplay)
		{
			ZUser user = ZUser.FindUser(ZGameMusic.CurMusic.loadData.userID);
			if (user != null && user.photoTexture != null)
			{
				texUserPhoto.mainTexture = user.photoTexture;
			}

			labelNickname.text = ZGameMusic.CurMusic.loadData.userName;
			labelPlayDate.text = string.Format("PLAY DATE : {0}", ZGameMusic.CurMusic.loadData.date);

			// The base score shown comes from the recorded data, not from sc.nScore.
			m_nTotalScore = ZGameMusic.CurMusic.loadData.gameScore;

			// The sum is checked before dividing so that no HP and no capsules gives a bonus of 0
			// rather than a division by zero.
			if ((m_score.nCurHP + m_score.nCapsule) > 0)
			{
				m_nHpOneBonus = ZGameMusic.CurMusic.loadData.lifeBonus / (m_score.nCurHP + m_score.nCapsule);
			}
			else
			{
				m_nHpOneBonus = 0;
			}

			OnReplayResult();
		}
		else
		{
			if (ZGameApp.Player.mainPhoto != null)
			{
				texUserPhoto.mainTexture = ZGameApp.Player.mainPhoto;
			}
			labelNickname.text = ZGameApp.Player.userName;
			labelPlayDate.text = string.Format("PLAY DATE : {0}", DateTime.Now.ToShortDateString());

			// The stored rank is replaced only when this play's rank compares lower, so the stored
			// value keeps the lowest one reached.
			if (sc.Rank < ZGameMusic.CurMusic.musicData.rank)
			{
				ZGameMusic.CurMusic.musicData.rank = sc.Rank;
			}

			ZGameMusic.CurMusic.musicData.totalPlayCount++;


			// Paired with the PopWait in OnNetResult that uses the same empty key.
			XPlayManager.instance.PushWait(gameObject, string.Empty);
			
			var param = new Dictionary<string, string>();
			param.Add("playkey", ZGameNet.netPlayKey);
			param.Add("musicid", ZGameMusic.CurMusic.musicData.musicID.ToString());
			param.Add("score", sc.nScore.ToString());
			param.Add("rank", rank.ToUpper());
			param.Add("combo", sc.nMaxCombo.ToString());
			param.Add("great", sc.nGreat.ToString());
			param.Add("cool", sc.nCool.ToString());
			param.Add("good", sc.nGood.ToString());
			param.Add("bad", sc.nBad.ToString());
			param.Add("miss", sc.missCount.ToString());
			// Remaining HP plus capsules, the same sum the life bonus is split over.
			param.Add("hp", (sc.nCurHP + sc.nCapsule).ToString());
			// Integer percent, truncated: a HitRate of 0.876 sends 87.
			param.Add("hitratio",((int)(sc.HitRate * 100.0f)).ToString());
			
			// The screen continues only in OnNetResult. If the request fails, that callback
			// returns early and ShowResultContents never runs.
			StartCoroutine(ZGameNet.ReqServer(ZGameURL.ResultURL, param, OnNetResult));
		}

		checkMyMusic.isChecked = ZGameMusic.CurMusic.musicData.isFavor;
	}

	/// <summary>
	/// Re-reads the stored favourite flag into the checkbox.
	/// </summary>
	public void OnUpdateMusicFavor()
	{
		checkMyMusic.isChecked = ZGameMusic.CurMusic.musicData.isFavor;
	}

	/// <summary>
	/// Last step of the timer chain, run 0.8s after the score count-up ends. Only the head popup is
	/// shown here; the rest follow through OnEventPopupClose.
	/// </summary>
	void ResultUpdateComplete()
	{
		musicInfo.SetActive(true);

		if (m_eventPopup.Count > 0)
		{
			var popup = m_eventPopup.Peek();
			popup.SetActive(true);
			audio.PlayOneShot(congratzSound);
		}

		if (ZGameMusic.CurMusic.isReplay)
		{
			exitBtn.SetActive(true);
			checkMyMusic.gameObject.SetActive(true);
		}
		else
		{
			replyBtn.SetActive(true);
			menuBtn.SetActive(true);
			checkMyMusic.gameObject.SetActive(true);
		}
	}

	#region Life Bonus

	/// <summary>
	/// Runs every 0.05s. Each tick uses one capsule and adds m_nHpOneBonus to the pool. When none
	/// are left, it stops the non-looping capsule clip and nulls the clip so UpdateLifeBonus can
	/// install its looping sound, then hands off to UpdateLifeBonus after 0.2s.
	/// </summary>
	void UpdateCapsuleBonus()
	{
		if (m_nCapsule > 0)
		{
			--m_nCapsule;
			m_nLifeBonus += m_nHpOneBonus;
			labelLifeBonus.text = string.Format("{0:N0}", m_nLifeBonus);
			labelCapsule.text = string.Format("x{0}", m_nCapsule);
			contentsObj.audio.Play();
		}
		else
		{
			spriteCapsule.enabled = false;
			labelCapsule.enabled = false;

			if (contentsObj.audio.clip != null)
			{
				contentsObj.audio.Stop();
				contentsObj.audio.clip = null;
			}
			CancelInvoke("UpdateCapsuleBonus");
			InvokeRepeating("UpdateLifeBonus", 0.2f, 0.04f);
		}
	}

	/// <summary>
	/// Runs once, 2s after the contents open. For each best that the current total exceeds, it
	/// starts that label's count-up from the old best to the total and replays its label's scale
	/// tween. During the bonus steps, UpdateScore keeps raising these labels with SetScore.
	/// </summary>
	void UpdateBestScore()
	{
		if (m_nTotalScore > m_nMyBestScore)
		{
			labelMyBest.GetComponent<XScoreCount>().InitScore(m_nMyBestScore, m_nTotalScore, 1.4f);
			labelMyBestLabel.GetComponent<TweenScale>().Reset();
			labelMyBestLabel.GetComponent<TweenScale>().Play(true);
		}

		if (m_nTotalScore > m_nTopScore)
		{
			labelStumBest.GetComponent<XScoreCount>().InitScore(m_nTopScore, m_nTotalScore, 1.4f);
			labelStumBestLabel.GetComponent<TweenScale>().Reset();
			labelStumBestLabel.GetComponent<TweenScale>().Play(true);
		}

		if (m_nTotalScore > m_nFriendBestScore)
		{
			labelFriendBest.GetComponent<XScoreCount>().InitScore(m_nFriendBestScore, m_nTotalScore, 1.4f);
			labelFriendBestLabel.GetComponent<TweenScale>().Reset();
			labelFriendBestLabel.GetComponent<TweenScale>().Play(true);
		}
	}

	/// <summary>
	/// Runs every 0.04s. Each tick takes one HP point into the bonus pool and moves the slider to
	/// the remaining fraction. For example, with nMaxHP 100 and 40 HP, one tick leaves 39 and the
	/// slider reads 0.39.
	/// </summary>
	void UpdateLifeBonus()
	{
		if (m_nCurHP > 0)
		{
			--m_nCurHP;
			m_nLifeBonus += m_nHpOneBonus;
			labelLifeBonus.text = string.Format("{0:N0}", m_nLifeBonus);
			// The slider is shown again because the capsule path hid it.
			sliderHP.gameObject.SetActive(true);
			sliderHP.sliderValue = (float)m_nCurHP / m_score.nMaxHP;

			// The clip is null only on the first tick, so the looping sound starts once rather
			// than restarting every tick.
			if (contentsObj.audio.clip == null)
			{
				contentsObj.audio.clip = scoreSound;
				contentsObj.audio.loop = true;
				contentsObj.audio.Play();
			}
		}
		else
		{	
			if (contentsObj.audio.clip != null)
			{
				contentsObj.audio.Stop();
				contentsObj.audio.clip = null;
			}
			// When HP runs out, the sound is stopped and the count-up starts after 0.2s.
			CancelInvoke("UpdateLifeBonus");
			InvokeRepeating("UpdateScore", 0.2f, 0.03f);
		}
	}
	
	/// <summary>
	/// Runs every 0.03s and moves the bonus into the total in steps that shrink as the pool
	/// empties. For example, a pool of 1500 goes 588, 325, 138, 50, 31, 12, 4, then 1 per tick down
	/// to 0.
	/// </summary>
	void UpdateScore()
	{
		if (m_nLifeBonus > 0)
		{
			int addPoint = 1;

			if (m_nLifeBonus >= 1200)			addPoint = 912;
			else if (m_nLifeBonus >= 1000)		addPoint = 634;
			else if (m_nLifeBonus >= 500)		addPoint = 263;
			else if (m_nLifeBonus >= 200)		addPoint = 187;
			else if (m_nLifeBonus >= 100)		addPoint = 88;
			else if (m_nLifeBonus >= 30)		addPoint = 19;
			else if (m_nLifeBonus >= 10)		addPoint = 8;

			// Clamps the step to what is left, so the pool ends at exactly 0.
			addPoint = addPoint > m_nLifeBonus ? m_nLifeBonus : addPoint;
			
			m_nLifeBonus -= addPoint;
			m_nTotalScore += addPoint;
			
			labelScore.text = string.Format("{0:N0}", m_nTotalScore);
			labelLifeBonus.text = string.Format("{0:N0}", m_nLifeBonus);

			// A best label is raised only once the total is above that best.
			if (m_nTotalScore > m_nMyBestScore)
			{
				labelMyBest.GetComponent<XScoreCount>().SetScore(m_nTotalScore);
			}

			if (m_nTotalScore > m_nTopScore)
			{
				labelStumBest.GetComponent<XScoreCount>().SetScore(m_nTotalScore);
			}

			if (m_nTotalScore > m_nFriendBestScore)
			{
				labelFriendBest.GetComponent<XScoreCount>().SetScore(m_nTotalScore);
			}

			if (contentsObj.audio.clip == null)
			{
				contentsObj.audio.clip = scoreSound;
				contentsObj.audio.loop = true;
				contentsObj.audio.Play();
			}
		}
		else
		{
			// When the pool is empty, record mode keeps the higher of this total and the song's
			// stored total. Replay mode swaps the counted value for the recorded total. For
			// example, a life score of 1000 split over 3 units counts up 999, while the recorded
			// total carries the full amount.
			if (ZGameMusic.CurMusic.isRecord)
			{
				if (m_nTotalScore > ZGameMusic.CurMusic.musicData.totalScore)
				{
					ZGameMusic.CurMusic.musicData.totalScore = m_nTotalScore;
				}
			}
			else if (ZGameMusic.CurMusic.isReplay)
			{
				m_nTotalScore = ZGameMusic.CurMusic.loadData.totalScore;
				labelScore.text = string.Format("{0:N0}", m_nTotalScore);
			}

			if (contentsObj.audio.clip != null)
			{
				contentsObj.audio.Stop();
				contentsObj.audio.clip = null;
			}
			CancelInvoke("UpdateScore");
			// Short pause before the buttons and popups appear.
			Invoke("ResultUpdateComplete", 0.8f);
		}
	}
	#endregion

	/// <summary>
	/// Hides the popup at the head of the queue. If another is waiting, it shows that one with the
	/// congratulations sound.
	/// </summary>
	void OnEventPopupClose()
	{
		var popup = m_eventPopup.Dequeue();
		popup.SetActive(false);
		
		if (m_eventPopup.Count > 0)
		{
			audio.PlayOneShot(congratzSound);
			var nextPopup = m_eventPopup.Peek();
			nextPopup.SetActive(true);
		}
	}

	/// <summary>
	/// Opens the contents and picks the first animation step. With capsules left it starts at
	/// UpdateCapsuleBonus, with HP left at UpdateLifeBonus, and otherwise it goes straight to
	/// UpdateScore. Each choice starts 2s after opening, together with UpdateBestScore.
	/// </summary>
	void ShowResultContents()
	{
		contentsObj.SetActive(true);
		// Repeats every 0.15s from 1s on until cancelled. StopOpenStound or CancelInvoke stops it.
		InvokeRepeating("PlayOpenSound", 1.0f, 0.15f);
		Invoke("PlayRankSound", 2.35f);

		// Every tween under the contents is reset and replayed so the opening animation runs each
		// time the screen is shown.
		var tweeners = contentsObj.GetComponentsInChildren<UITweener>();
		foreach (var t in tweeners)
		{
			t.enabled = true;
			t.Reset();
			t.Play(true);
		}

		if (m_nCapsule > 0)
		{
			spriteCapsule.enabled = true;
			labelCapsule.enabled = true;
			labelCapsule.text = string.Format("x{0}", m_nCapsule);
			// The HP slider stays hidden while capsules count. UpdateLifeBonus shows it again.
			sliderHP.gameObject.SetActive(false);

			// Non-looping capsule clip, played once per UpdateCapsuleBonus tick.
			contentsObj.audio.clip = capsuleSound;
			contentsObj.audio.loop = false;
			Invoke("UpdateBestScore", 2.0f);
			InvokeRepeating("UpdateCapsuleBonus", 2.0f, 0.05f);
		}
		else if (m_score.nCurHP > 0)
		{
			Invoke("UpdateBestScore", 2.0f);
			InvokeRepeating("UpdateLifeBonus", 2.0f, 0.04f);
		}
		else
		{
			Invoke("UpdateBestScore", 2.0f);
			InvokeRepeating("UpdateScore", 2.0f, 0.03f);
		}
	}

	void PlayRankSound()
	{
		audio.PlayOneShot(rankSound);
	}

	void PlayOpenSound()
	{
		audio.PlayOneShot(openSound);
	}

	void StopOpenStound()
	{
		CancelInvoke("PlayOpenSound");
	}

	/// <summary>
	/// A request goes out only when the checkbox differs from the stored flag. Setting the checkbox
	/// back to the stored value therefore sends nothing.
	/// </summary>
	public void OnBookmarkCheck(bool bCheck)
	{
		if (ZGameMusic.CurMusic.musicData.isFavor != bCheck)
		{
			Dictionary<string, string> param = new Dictionary<string, string>();
			param.Add("musicid", ZGameMusic.CurMusic.musicData.musicID.ToString());
			
			if (bCheck)
			{
				// The key string pairs this PushWait with the PopWait in OnNetBookMarkAdd.
				XPlayManager.instance.PushWait(gameObject, "FavoriteAddURL");
				StartCoroutine(ZGameNet.ReqServer(ZGameURL.FavoriteAddURL, param, OnNetBookMarkAdd));
			}
			else
			{
				XPlayManager.instance.PushWait(gameObject, "FavoriteDelURL");
				StartCoroutine(ZGameNet.ReqServer(ZGameURL.FavoriteDelURL, param, OnNetBookMarkDel));
			}
		}
	}
	
	/// <summary>
	/// Fills every label from the recorded loadData. The per-unit bonus is recomputed here from
	/// lifeScore, replacing the value Init derived from lifeBonus.
	/// </summary>
	void OnReplayResult()
	{
		var data = ZGameMusic.CurMusic.loadData;
		m_nLifeBonus = 0;
		
		int lifeScore = data.lifeScore;
		if ((m_score.nCurHP + m_score.nCapsule) > 0)
		{
			m_nHpOneBonus = lifeScore / (m_score.nCurHP + m_score.nCapsule);
		}
		else
		{
			m_nHpOneBonus = 0;
		}
		

		m_nTopScore = data.bestScore;
		m_nMyBestScore = data.myScore;
		m_nFriendBestScore = data.friendScore;

		labelScore.text = string.Format("{0:N0}", m_nTotalScore);

		labelMyBest.text = string.Format("{0:N0}", data.myScore);
		labelStumBest.text = string.Format("{0:N0}", data.bestScore);
		labelFriendBest.text = string.Format("{0:N0}", data.friendScore);

		labelLifeBonus.text = string.Format("{0:N0}", m_nLifeBonus);
		labelExp.text = string.Format("{0:N0}", data.gainExp);
		labelGold.text = string.Format("{0:N0}", data.gainGold);


		labelMaxCombo.text = m_score.nMaxCombo.ToString();
		labelTotalHit.text = string.Format("{0:F1}%", 100.0f * m_score.HitRate);

		labelGreat.text = m_score.nGreat.ToString();
		labelCool.text = m_score.nCool.ToString();
		labelGood.text = m_score.nGood.ToString();
		labelBad.text = m_score.nBad.ToString();

		// When missCount is above nMiss, the label shows nMiss with the extra in brackets: nMiss 5
		// and missCount 8 show "5 (+3)".
		if (m_score.missCount > m_score.nMiss)
		{
			labelMiss.text = string.Format("{0} (+{1})", m_score.nMiss, m_score.missCount - m_score.nMiss);
		}
		else
		{
			labelMiss.text = string.Format("{0}", m_score.missCount);
		}

		sliderHP.sliderValue = (float)m_score.nCurHP / m_score.nMaxHP;

		ShowResultContents();
	}

	/// <summary>
	/// Handles the reply to the result submission. The wait indicator is popped and the play key
	/// cleared on every reply, whether it succeeded or failed. Only a success fills the screen and
	/// starts the animation.
	/// </summary>
	void OnNetResult(int result, JsonData jsonData)
	{
		XPlayManager.instance.PopWait(gameObject, string.Empty);
		
		ZGameNet.netPlayKey = string.Empty;
		if (result != ZGameNet.ZERROR_NONE)
		{
			return;
		}
		
		try
		{
			m_nLifeBonus = 0;
			// The life bonus total comes from the server reply, not from local data.
			int lifeScore = int.Parse(jsonData["score"][0].ToString());

			if ((m_score.nCurHP + m_score.nCapsule) > 0)
			{
				m_nHpOneBonus = lifeScore / (m_score.nCurHP + m_score.nCapsule);
			}
			else
			{
				m_nHpOneBonus = 0;
			}

			// The gain array is read in this order: exp, gold, skill points.
			int nGainExp = int.Parse(jsonData["gain"][0].ToString());
			int nGainGold = int.Parse(jsonData["gain"][1].ToString());
			int nGainPt = int.Parse(jsonData["gain"][2].ToString());

			ZGameApp.Player.skillpoint += nGainPt;
			ZGameApp.Player.gold += nGainGold;
			
			int prevLevel = ZGameApp.Player.level;
			int curLevel = int.Parse(jsonData["user"][0].ToString());
			int curMusicRank = int.Parse( jsonData["user"][1].ToString());
			// Parsed with the invariant culture, then divided by 100: "45.5" becomes 0.455.
			float curExpFactor = float.Parse(jsonData["user"][2].ToString(), System.Globalization.CultureInfo.InvariantCulture) / 100.0f;

			ZGameApp.Player.exp = curExpFactor;
			ZGameApp.Player.freeEnergy = int.Parse(jsonData["user"][3].ToString());

			// The charge and full times are applied only when present.
			if (jsonData["user"][4] != null)
			{
				ZGameApp.Player.SetChargeTime(jsonData["user"][4].ToString());
			}
			if (jsonData["user"][5] != null)
			{
				ZGameApp.Player.SetFullTime(jsonData["user"][5].ToString());
			}

			// 친구 점수

			for (int i = 0; i < jsonData["friends"].Count; ++i)
			{
				// Each friend row is read from fixed positions: [0] score, [3] uid, [4] name. The
				// player's own row is skipped because the player is added once below.
				int score = int.Parse(jsonData["friends"][i][0].ToString());
				int uid = int.Parse(jsonData["friends"][i][3].ToString());
				string name = jsonData["friends"][i][4].ToString();

				if (uid != ZGameApp.Player.uid)
				{
					ZGameMusic.CurMusic.AddUserScore(uid, score, name);
				}
			}

			// The player is added with the song's stored best, which the best-score block below
			// raises only later, and then the list is sorted.
			ZGameMusic.CurMusic.AddUserScore(ZGameApp.Player.uid, ZGameMusic.CurMusic.musicData.totalScore, ZGameApp.Player.userName);
			ZGameMusic.CurMusic.SortScore();

			
			// "top" is used only when it has exactly two entries: [0] overall top and [1] friend
			// best, with a null entry read as 0. Any other shape sets both to 0. The personal best
			// comes from GetMyScore in both cases.
			if (jsonData["top"] != null && jsonData["top"].Count == 2)
			{
				if (jsonData["top"][0] != null)
				{
					m_nTopScore = int.Parse(jsonData["top"][0].ToString());
				}
				else
				{
					m_nTopScore = 0;
				}

				m_nMyBestScore = ZGameMusic.CurMusic.GetMyScore();

				if (jsonData["top"][1] != null)
				{
					m_nFriendBestScore = int.Parse(jsonData["top"][1].ToString());
				}
				else
				{
					m_nFriendBestScore = 0;
				}
			}
			else
			{
				m_nTopScore = 0;
				m_nMyBestScore = ZGameMusic.CurMusic.GetMyScore();
				m_nFriendBestScore = 0;
			}

			// Full total for this play: game score plus server life score. The best and rank
			// checks use it, while m_nTotalScore starts at the game score and reaches it through
			// the animation.
			int totalScore = m_score.nScore + lifeScore;

			if (ZGameMusic.CurMusic.isRecord)
			{
				// In record mode the results are stored in saveData, which is later sent as replay
				// data.
				ZGameMusic.CurMusic.saveData.gameScore = m_score.nScore;
				ZGameMusic.CurMusic.saveData.lifeScore = lifeScore;
				ZGameMusic.CurMusic.saveData.totalScore = m_score.nScore + lifeScore;
				ZGameMusic.CurMusic.saveData.bestScore = m_nTopScore;
				ZGameMusic.CurMusic.saveData.myScore = m_nMyBestScore;
				ZGameMusic.CurMusic.saveData.friendScore = m_nFriendBestScore;
				ZGameMusic.CurMusic.saveData.gainExp = nGainExp;
				ZGameMusic.CurMusic.saveData.gainGold = nGainGold;
			}


			// The order of the enqueues sets the order the popups appear: level-up, best score,
			// music rank, rank-up.
			if (curLevel > prevLevel)
			{
				levelUpObj.GetComponent<XResultLevelUp>().InitLevel(curLevel);
				m_eventPopup.Enqueue(levelUpObj);

				ZGameApp.Player.level = curLevel;
			}

			// The sum of every song's stored total is taken before this song's total is raised.
			// weekScore grows by the improvement: a best of 50,000 beaten by 62,000 adds 12,000.
			if (totalScore > 0 && totalScore > m_nMyBestScore)
			{
				long totalScore64 = 0L;
				foreach (ZMusicData data in ZMusicDB.MusicList)
				{
					totalScore64 += data.totalScore;
				}

				bestScoreObj.GetComponent<XResultBestScore>().InitScore(ZGameMusic.CurMusic.musicData, totalScore, m_nMyBestScore, totalScore64);
				m_eventPopup.Enqueue(bestScoreObj);

				ZGameMusic.CurMusic.musicData.weekScore += totalScore - m_nMyBestScore;
				ZGameMusic.CurMusic.musicData.totalScore = totalScore;
				ZGameMusic.MyRankCount++;
			}

			// 주간 최대 연습 횟수
			ZGameMusic.CurMusic.musicData.weekPlayCount++;

			if (curMusicRank > 0)
			{
				musicRankObj.GetComponent<XResultMusicRank>().InitRank(ZGameMusic.CurMusic.musicData, curMusicRank, totalScore);
				m_eventPopup.Enqueue(musicRankObj);
			}

			// prevMusicRank is the player's place in the sorted list built from the old best, and
			// curScoreRank is where the new total would place. 0 means no place. The popup is
			// queued only when the new place is numerically smaller, for example 5 to 2.
			int prevMusicRank = ZGameMusic.CurMusic.GetUserRank(ZGameApp.Player.uid);
			int curScoreRank = ZGameMusic.CurMusic.GetScoreRank(totalScore);

			if (prevMusicRank !=0 && curScoreRank != 0 && curScoreRank < prevMusicRank)
			{
				rankUpObj.GetComponent<XResultRankUp>().InitRank(prevMusicRank, curScoreRank, totalScore);
				m_eventPopup.Enqueue(rankUpObj);
			}

			labelScore.text = string.Format("{0:N0}", m_nTotalScore);

			labelMyBest.text = string.Format("{0:N0}", m_nMyBestScore);
			labelStumBest.text = string.Format("{0:N0}", m_nTopScore);
			labelFriendBest.text = string.Format("{0:N0}", m_nFriendBestScore);

			labelLifeBonus.text = string.Format("{0:N0}", m_nLifeBonus);
			labelExp.text = string.Format("{0:N0}", nGainExp);
			labelGold.text = string.Format("{0:N0}", nGainGold);


			labelMaxCombo.text = m_score.nMaxCombo.ToString();
			labelTotalHit.text = string.Format("{0:F1}%", 100.0f * m_score.HitRate);

			labelGreat.text = m_score.nGreat.ToString();
			labelCool.text = m_score.nCool.ToString();
			labelGood.text = m_score.nGood.ToString();
			labelBad.text = m_score.nBad.ToString();

			if (m_score.missCount > m_score.nMiss)
			{
				labelMiss.text = string.Format("{0} (+{1})", m_score.nMiss, m_score.missCount - m_score.nMiss);
			}
			else
			{
				labelMiss.text = string.Format("{0}", m_score.missCount);
			}

			sliderHP.sliderValue = (float)m_score.nCurHP / m_score.nMaxHP;
			
			// The contents open before the follow-up requests are sent, so the animation does not
			// wait on them.
			ShowResultContents();

			// In record mode the energy info is refreshed. When the server reports a song rank
			// from 1 to 3, saveData is also uploaded in its ToString form.
			if (ZGameMusic.CurMusic.isRecord)
			{
				XPlayManager.instance.PushWait(gameObject, "EnergyInfoURL");

				// 에너지
				var param1 = new Dictionary<string, string>();
				param1.Add("useruid", ZGameApp.Player.uid.ToString());

				StartCoroutine(ZGameNet.ReqServer(ZGameURL.EnergyInfoURL, param1, OnNetEnergy));

				// 순위 조건: 1 ~ 3
				if (curMusicRank >= 1 && curMusicRank <= 3)
				{
					XPlayManager.instance.PushWait(gameObject, "ReplayAddURL");

					var param2 = new Dictionary<string, string>();
					param2.Add("musicid", ZGameMusic.CurMusic.musicData.musicID.ToString());
					param2.Add("replay", ZGameMusic.CurMusic.saveData.ToString());

					StartCoroutine(ZGameNet.ReqServer(ZGameURL.ReplayAddURL, param2, OnNetReplayResult));
				}
			}
		}
		catch(KeyNotFoundException e)
		{
			UnityEngine.Debug.LogException(e);
			ZNativeSDK.ShowAlert("오류", e.ToString(), "OK", string.Empty);
		}
	}

	/// <summary>
	/// Reads the energy reply: user[0] is free energy, and [1] and [2] are the optional charge and
	/// full times.
	/// </summary>
	void OnNetEnergy(int result, JsonData jsonData)
	{
		XPlayManager.instance.PopWait(gameObject, "EnergyInfoURL");

		if (result != ZGameNet.ZERROR_NONE)
		{
			return;
		}

		try
		{
			ZGameApp.Player.freeEnergy = int.Parse(jsonData["user"][0].ToString());
			if (jsonData["user"][1] != null)
			{
				ZGameApp.Player.SetChargeTime(jsonData["user"][1].ToString());
			}

			if (jsonData["user"][2] != null)
			{
				ZGameApp.Player.SetFullTime(jsonData["user"][2].ToString());
			}
		}
		catch (KeyNotFoundException e)
		{
			UnityEngine.Debug.LogException(e);
		}
	}

	/// <summary>
	/// Pops the replay-upload wait and only logs the outcome.
	/// </summary>
	void OnNetReplayResult(int result, JsonData jsonData)
	{
		XPlayManager.instance.PopWait(gameObject, "ReplayAddURL");

		if (result != ZGameNet.ZERROR_NONE)
		{
			UnityEngine.Debug.Log("Replay data send failed.");
			return;
		}
		else
		{
			UnityEngine.Debug.Log("Replay data send success.");
			return;
		}
	}

	/// <summary>
	/// On failure the checkbox returns to the stored flag. On success the flag is set and a toast
	/// is shown.
	/// </summary>
	void OnNetBookMarkAdd(int result, JsonData data)
	{
		XPlayManager.instance.PopWait(gameObject, "FavoriteAddURL");
		
		if (result != ZGameNet.ZERROR_NONE)
		{
			checkMyMusic.isChecked = ZGameMusic.CurMusic.musicData.isFavor;
			return;
		}

		ZGameMusic.CurMusic.musicData.isFavor = true;

		ZNativeSDK.ShowToast("관심음악 리스트에 추가 되었습니다.", true);
	}

	/// <summary>
	/// Same as the add callback, but it clears the favourite flag on success.
	/// </summary>
	void OnNetBookMarkDel(int result, JsonData data)
	{
		XPlayManager.instance.PopWait(gameObject, "FavoriteDelURL");
		
		if (result != ZGameNet.ZERROR_NONE)
		{
			checkMyMusic.isChecked = ZGameMusic.CurMusic.musicData.isFavor;
			return;
		}

		ZGameMusic.CurMusic.musicData.isFavor = false;

		ZNativeSDK.ShowToast("관심음악 리스트에서 삭제 되었습니다.", true);
	}
}
