/*
 * Drives the panel shown before playing one song. InitPannel fills the song labels and energy
 * icons from a ZMusicData and tweens the panel in. When the tween ends, a preview plays from the
 * cached asset bundle or a streamed MP3, and the default shop item is selected. The player picks
 * items into a local list, priced against gold, with some items free at the two lowest levels.
 * Start sends that list to the server; on success it updates energy and items, plays the energy
 * effect and loads the play scene after a delay. Many methods read m_curMusic, so InitPannel must
 * run before the panel is enabled, and OnDisable clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using Prime31;

public class XPlayPannel : MonoBehaviour
{
	public GameObject managerObject;
	/// <summary>
	/// Slots filled in order from index 0 by UpdateInvenItem; slots after the last picked item are
	/// hidden.
	/// </summary>
	public XPlayInvenItem[] invenItem = new XPlayInvenItem[8];
	/// <summary>
	/// One icon per free energy point; InitPannel and OnEnergyCharge show the first freeEnergy
	/// icons and index exactly five entries.
	/// </summary>
	public GameObject[] freeEnergy = new GameObject[5];
	public UITexture albumTex;
	public UILabel labelTitle;
	public UILabel labelArtist;
	public UILabel labelNotes;
	public UILabel labelPattern;
	public UILabel labelPlaytime;
	public UICheckbox favorBtn;
	public UISprite spriteDifficult;
	public GameObject defaultItemObject;
	public GameObject selectedObject;
	public GameObject itemDescObject;
	public UISprite spriteItemIcon;
	public UILabel labelItemName;
	public UILabel labelItemPrice;
	public UILabel labelItemEffect;
	public UILabel labelItemDesc;
	public UILabel labelMyEnergy;
	public UILabel labelMyGold;
	public UILabel labelEventCapsule;
	public UILabel labelEventRevive;
	public AudioClip startSound;
	public AudioClip buySound;
	public AudioClip warningSound;
	public GameObject energyEffect;
	public UICheckbox autoCheckBtn;
	public XMusicList	musicList;
	/// <summary>
	/// Item IDs picked for the coming play, including the free ones added by OnEnable; BUYALL is
	/// skipped wherever the list is priced, shown or sent.
	/// </summary>
	List<ITEM_ID> m_invenItem = new List<ITEM_ID>();
	ZGameMusic m_curMusic = null;
	bool m_bFadeOut = false;
	float m_fFadeTime = 0.0f;
	/// <summary>
	/// Bundle holding the preview clip; it stays loaded while the clip plays and is unloaded with
	/// its assets in OnDisable.
	/// </summary>
	AssetBundle	noteAssetBundle = null;
	/// <summary>
	/// NONE means nothing is selected, and OnButtonBuy then returns at once.
	/// </summary>
	ITEM_ID selectedItemID = ITEM_ID.NONE;

	void Awake()
	{
		autoCheckBtn.gameObject.SetActive(false);
		energyEffect.SetActive(false);
	}

	void Start()
	{}
	
	void Update ()
	{
		if (m_bFadeOut)
		{
			m_fFadeTime -= Time.deltaTime;
			if (m_fFadeTime < 0.0f) 
			{
				m_fFadeTime = 0.0f;
				// After the fade ends, waits for the position tween to finish before stopping the
				// audio and deactivating, so the slide-out is not cut off.
				if (GetComponent<TweenPosition>().enabled == false)
				{
					audio.Stop();
		    		audio.clip = null;
					m_bFadeOut = false;
					gameObject.SetActive(false);
				}
			} 
			else if (audio.isPlaying)
			{
				// Volume falls linearly from 1 to 0 over the 0.5 s set by OnButtonClose; for
				// example, 0.25 s left gives volume 0.5.
				audio.volume = m_fFadeTime * 2.0f;
			}
		}
		
		// Escape is ignored while XMainManager's input wait is active; otherwise the panel fades
		// out its audio, plays the tween in reverse, and managerObject receives OnClosePlayPannel
		// when the tween ends.
		if (Input.GetKeyDown(KeyCode.Escape) && XMainManager.instance.inputWait.isWait == false)
		{
			OnButtonClose();
			GetComponent<TweenPosition>().enabled = true;
			GetComponent<TweenPosition>().eventReceiver = managerObject;
			GetComponent<TweenPosition>().callWhenFinished = "OnClosePlayPannel";
			GetComponent<TweenPosition>().Play(false);
		}
	}
	
	void OnEnable()
	{
		itemDescObject.SetActive(false);
		selectedObject.SetActive(false);
		selectedItemID = ITEM_ID.NONE;

		// Rebuilds the free items for this song's level: level 1 gets the life capsule and revive,
		// level 2 only the capsule, and higher levels nothing.
		m_invenItem.Clear();
		// m_curMusic must already have been set by InitPannel, because OnDisable clears it.
		int nLevel = ZGameUtils.DifficultToMusicLevel(m_curMusic.musicData.level);
		if (nLevel == 1)
		{
			labelEventCapsule.enabled = true;
			labelEventRevive.enabled = true;
			m_invenItem.Add(ITEM_ID.LIFECAPSULE);
			m_invenItem.Add(ITEM_ID.REVIVE);
		}
		else if (nLevel == 2)
		{
			labelEventCapsule.enabled = true;
			labelEventRevive.enabled = false;
			m_invenItem.Add(ITEM_ID.LIFECAPSULE);
		}
		UpdateInvenItem();
		// The delegate is assigned rather than added, so this panel is the only listener while it
		// is enabled; OnDisable sets it back to null.
		XMainTopInfo.energyChargeEvent = OnEnergyCharge;
	}

	void OnDisable()
	{
		XMainTopInfo.energyChargeEvent = null;
		m_curMusic = null;
		if (noteAssetBundle != null)
		{
			// Unload(true) also destroys the assets loaded from the bundle, such as the preview
			// clip.
			noteAssetBundle.Unload(true);
			noteAssetBundle = null;
		}
		energyEffect.SetActive (false);
	}
	
	void OnDestroy()
	{
		StopAllCoroutines();
	}

	public void InitPannel(ZMusicData data)
	{
		m_curMusic = new ZGameMusic(data);
		labelTitle.text = data.title;
		labelArtist.text = data.artist;
		labelNotes.text = data.notes;
		labelPattern.text = data.pattern;
		labelPlaytime.text = data.playtime;
		labelMyEnergy.text = string.Format("{0}", ZGameApp.Player.paidEnergy);
		for (int i=0; i<5; i++)
		{
			// With freeEnergy 3, icons 0–2 are shown and icons 3–4 are hidden.
			freeEnergy[i].SetActive(i < ZGameApp.Player.freeEnergy);
		}
		
		int nLevel = ZGameUtils.DifficultToMusicLevel(data.level);		// 이벤트 아이템 때문에 레벨을 (1,2,3,4,5)로 구분한다.
		// A level outside 1–5 leaves the previous sprite name in place.
		switch(nLevel)
		{
			case 1: spriteDifficult.spriteName = "main_music_Level01";	break;
			case 2: spriteDifficult.spriteName = "main_music_Level02";	break;
			case 3: spriteDifficult.spriteName = "main_music_Level03";	break;
			case 4: spriteDifficult.spriteName = "main_music_Level04";	break;
			case 5: spriteDifficult.spriteName = "main_music_Level05";	break;
		}
		spriteDifficult.MakePixelPerfect();

		// Event labels start hidden here; OnEnable shows them for levels 1 and 2.
		labelEventCapsule.enabled = false;
		labelEventRevive.enabled = false;

		favorBtn.isChecked = data.isFavor;
		albumTex.mainTexture = data.texIcon;
		
		GetComponent<TweenPosition>().eventReceiver = gameObject;
		GetComponent<TweenPosition>().callWhenFinished = "OnTweenOpenComplete";
		GetComponent<TweenPosition>().Play(true);
	}

	int GetTotalItemPrice()
	{
		// Prices the whole catalog except BUYALL and the items that are free at this level; at
		// level 2, for example, the life capsule is skipped but revive is charged. This total is
		// the Buy All cost.
		int totalItemPrice = 0;
		int nMusicLevel = ZGameUtils.DifficultToMusicLevel(m_curMusic.musicData.level);
		for(Dictionary<ITEM_ID, ZPlayItem>.Enumerator it = ZPlayItem.GetEnumerator(); it.MoveNext(); )
		{ KeyValuePair<ITEM_ID, ZPlayItem> pair = it.Current;
			if (pair.Value.itemID == ITEM_ID.BUYALL)		continue;
			if (pair.Value.itemID == ITEM_ID.LIFECAPSULE && (nMusicLevel == 1 || nMusicLevel == 2))	continue;
			if (pair.Value.itemID == ITEM_ID.REVIVE && nMusicLevel == 1)								continue;
			totalItemPrice += pair.Value.price;
		}
		return totalItemPrice;
	}

	int GetInvenItemPrice()
	{
		// Cost of the picked items under the same free-item rules; IDs missing from the catalog
		// add nothing.
		int totalItemPrice = 0;
		int nMusicLevel = ZGameUtils.DifficultToMusicLevel(m_curMusic.musicData.level);
		foreach(ITEM_ID itemID in m_invenItem)
		{
			if (itemID == ITEM_ID.BUYALL)	continue;
			if (itemID == ITEM_ID.LIFECAPSULE && (nMusicLevel == 1 || nMusicLevel == 2))	continue;
			if (itemID == ITEM_ID.REVIVE && nMusicLevel == 1)								continue;
			ZPlayItem item = ZPlayItem.Find(itemID);
			if (item != null)
				totalItemPrice += item.price;
		}
		return totalItemPrice;
	}

	void UpdateInvenItem()
	{
		int nInvenID = 0;
		// The gold shown is a preview, current gold minus the cost of the picked items; no gold is
		// deducted here.
		int myGold = ZGameApp.Player.gold - GetInvenItemPrice();
		foreach(ITEM_ID id in m_invenItem)
		{
			if (id == ITEM_ID.BUYALL)	continue;
			ZPlayItem item = ZPlayItem.Find(id);
			if (item != null)
			{
				invenItem[nInvenID].itemID = id;
				invenItem[nInvenID].GetComponent<UISprite>().spriteName = item.iconName;
				invenItem[nInvenID].gameObject.SetActive(true);
				nInvenID++;
			}
		}
		while (nInvenID < invenItem.Length)
			invenItem[nInvenID++].gameObject.SetActive(false);
		
		labelMyGold.text = string.Format("{0:N0}", myGold);
	}

	public void OnClickShopItem(XPlayShopItem shopItem)
	{
		ZPlayItem item = ZPlayItem.Find(shopItem.itemID);
		if (item != null)
		{
			selectedItemID = shopItem.itemID;
			itemDescObject.SetActive(true);
			selectedObject.SetActive(true);
			spriteItemIcon.spriteName = item.iconName;
			labelItemName.text = item.name;
			labelItemEffect.text = item.effect;
			labelItemDesc.text = item.desc;
			int nMusicLevel = ZGameUtils.DifficultToMusicLevel(m_curMusic.musicData.level);
			// The free cases match the pricing rules: at level 1 the capsule and revive, and at
			// level 2 only the capsule, show price 0 with a note appended.
			if (nMusicLevel == 1 && (item.itemID == ITEM_ID.LIFECAPSULE || item.itemID == ITEM_ID.REVIVE)) 
			{
				labelItemPrice.text = "0";
				labelItemDesc.text += "\n[FFEE00]BEGINNER 난이도 음악에서는 무료입니다.";
			}
			else if (nMusicLevel == 2 && item.itemID == ITEM_ID.LIFECAPSULE)
			{
				labelItemPrice.text = "0";
				labelItemDesc.text += "\n[FFEE00]EASY 난이도 음악에서는 무료입니다.";
			}
			else
			{
				labelItemPrice.text = item.price.ToString();
			}
			selectedObject.transform.localPosition = shopItem.transform.localPosition;
		}
	}

	public void OnClickInvenItem(XPlayInvenItem item)
	{		
		// Removes the first matching entry, free items included; nothing is refunded because
		// nothing was charged.
		m_invenItem.Remove(item.itemID);
		UpdateInvenItem();
	}

	public void OnButtonBuyAll()
	{
		// Checked against the whole catalog price, not against what has already been picked.
		int totalPrice = GetTotalItemPrice();
		itemDescObject.SetActive(false);
		selectedObject.SetActive(false);
		selectedItemID = ITEM_ID.NONE;		
		if (ZGameApp.Player.gold < totalPrice)
		{
			audio.PlayOneShot(warningSound);
			Debug.Log (totalPrice);
			ZNativeSDK.ShowToast("골드가 부족하여 아이템을 구입할 수 없습니다.", true);
			return;
		}
		audio.PlayOneShot(buySound);
		// Replaces the list with every catalog item except BUYALL, so the free items are included
		// again.
		m_invenItem.Clear();
		for(Dictionary<ITEM_ID, ZPlayItem>.Enumerator it = ZPlayItem.GetEnumerator(); it.MoveNext(); )
		{ KeyValuePair<ITEM_ID, ZPlayItem> pair = it.Current;
			if (pair.Value.itemID == ITEM_ID.BUYALL)	continue;
			m_invenItem.Add(pair.Value.itemID);
		}
		UpdateInvenItem();
	}

	public void OnButtonBuy()
	{
		if (selectedItemID == ITEM_ID.NONE)
		{
			return;
		}
		if (selectedItemID == ITEM_ID.BUYALL)
		{
			OnButtonBuyAll();
		}
		else if (m_invenItem.Contains(selectedItemID))
		{
			audio.PlayOneShot(warningSound);
			ZNativeSDK.ShowToast("이미 구입한 아이템입니다", true);
		}
		else
		{
			int totalPrice = GetInvenItemPrice();
			ZPlayItem item = ZPlayItem.Find(selectedItemID);
			int nMusicLevel = ZGameUtils.DifficultToMusicLevel(m_curMusic.musicData.level);
			bool bFree = (selectedItemID == ITEM_ID.LIFECAPSULE && (nMusicLevel == 1 || nMusicLevel == 2)) || (selectedItemID == ITEM_ID.REVIVE && nMusicLevel == 1);
			// Counts the items already picked plus this one, with free items adding 0: gold 500
			// with 300 picked and a 250 item needs 550, so the buy is refused.
			if (ZGameApp.Player.gold < totalPrice + (bFree ? 0 : item.price))
			{
				audio.PlayOneShot(warningSound);
				ZNativeSDK.ShowToast("골드가 부족하여 아이템을 구입할 수 없습니다.", true);
			}
			else
			{
				audio.PlayOneShot(buySound);
				// Only the local list grows; the items reach the server in OnButtonStart.
				m_invenItem.Add(selectedItemID);
			}
			UpdateInvenItem();
		}
	}

	public void OnButtonClose()
	{
		// Stopping by name works because ReqPlaySound is started by name; the fade then runs in
		// Update.
		StopCoroutine("ReqPlaySound");
		m_fFadeTime = 0.5F;
		m_bFadeOut = true;
	}
	
	public void OnButtonStart()
	{
		// At least one free or paid energy point is needed to start.
		if ((ZGameApp.Player.freeEnergy + ZGameApp.Player.paidEnergy) == 0)
		{
			XMainManager.instance.MessageBox("에너지 드링크가 부족하여 게임을 시작할 수 없습니다.", "확인", null, null);
			return;
		}
		int nLevel = ZGameUtils.DifficultToMusicLevel(m_curMusic.musicData.level);
		List<Dictionary<string, string>> itemlist = new List<Dictionary<string,string>>();
		foreach(ITEM_ID pair in m_invenItem)
		{
			if (pair == ITEM_ID.BUYALL)	continue;
			if (pair == ITEM_ID.LIFECAPSULE && (nLevel == 1 || nLevel == 2))	continue;
			if (pair == ITEM_ID.REVIVE && nLevel == 1)	continue;
			
			int idx = (int)pair;
			Dictionary<string, string> item = new Dictionary<string, string>();
			// Each entry holds the enum value as a string, so the body looks like
			// {"item":[{"id":"3"}]}.
			item.Add("id", idx.ToString());
			itemlist.Add(item);
		}
		
		Dictionary<string, object> jsonItemList = new Dictionary<string, object>();
		jsonItemList.Add("item", itemlist);
		string itemstr 		= Json.jsonEncode(jsonItemList);
		// The wait is popped in StartGame on success, or in OnNetGamePlay on failure.
		XMainManager.instance.PushWait(gameObject, string.Empty);
		
		Dictionary<string, string> parameter = new Dictionary<string, string>();
		parameter.Add ("musicid", m_curMusic.musicData.musicID.ToString());
		parameter.Add ("itemlist", itemstr);
		
		StartCoroutine(ZGameNet.ReqServer(ZGameURL.ReqPlayURL, parameter, OnNetGamePlay));
	}

	public void OnTweenOpenComplete()
	{
		if (ZGameApp.bPreMusic == true)
		{
			// Prefers the cached bundle for this version and streams the MP3 otherwise; nothing
			// plays while bPreMusic is false.
			if (Caching.IsVersionCached(m_curMusic.musicData.GetAssetBundleURL(), m_curMusic.musicData.version))
			{
				StartCoroutine(LoadFromCache());
			}
			else if (ZGameApp.bPreMusic == true)
			{
				StartCoroutine("ReqPlaySound");
			}
		}
		OnClickShopItem(defaultItemObject.GetComponent<XPlayShopItem>());
	}

	IEnumerator LoadFromCache()
	{
		WWW www = WWW.LoadFromCacheOrDownload(m_curMusic.musicData.GetAssetBundleURL (), m_curMusic.musicData.version);
        yield return www;
		// A download error is only logged; a bundle that comes back null falls back to streaming.
		if (www.error == null)
        {
	        noteAssetBundle = www.assetBundle;
	        if (noteAssetBundle != null)
	        {
				audio.volume = 1.0F;
	    		audio.clip = noteAssetBundle.Load (m_curMusic.musicData.assetName, typeof(AudioClip)) as AudioClip;
	    		audio.Play ();
	        } 
			else if (ZGameApp.bPreMusic == true)
			{
				StartCoroutine("ReqPlaySound");
			}
	    }
	    else
	    {
	    	Debug.LogError(www.error);
	    }
	}
	
	public void OnBookmarkCheck(bool bCheck)
	{
		// Sends a request only when the checkbox differs from the stored flag, so setting
		// isChecked back to that flag, as the failure handlers do, starts no new request.
		if (m_curMusic.musicData.isFavor != bCheck)
		{
			Dictionary<string,string> parameter = new Dictionary<string, string> { {"musicid", m_curMusic.musicData.musicID.ToString()} };
			if (bCheck == true)
			{
				XMainManager.instance.PushWait(gameObject, "FavoriteAddURL");
				StartCoroutine(ZGameNet.ReqServer(ZGameURL.FavoriteAddURL, parameter, OnNetBookMarkAdd));
			}
			else
			{
				XMainManager.instance.PushWait(gameObject, "FavoriteDelURL");
				StartCoroutine(ZGameNet.ReqServer(ZGameURL.FavoriteDelURL, parameter, OnNetBookMarkDel));
			}
		}
	}

	void StartGame()
	{
		StopAllCoroutines();
		XMainManager.instance.PopWait(gameObject, string.Empty);
		// Hands the picked items to the song, makes it the current music and records it as played;
		// m_curMusic is cleared before the play scene loads.
		m_curMusic.SetPlayItems(m_invenItem);
		ZGameMusic.CurMusic = m_curMusic;
		ZGameMusic.AddPlayMusic(ZGameMusic.CurMusic.musicData.musicID);
		m_curMusic = null;
		ZGameApp.LoadPlayScene();
	}

	void OnAutoPlayCheck(bool bCheck)
	{
	}

	public void OnEnergyCharge()
	{
		for (int i=0; i<5; i++)
		{
			freeEnergy[i].SetActive(i < ZGameApp.Player.freeEnergy);
		}
	}
	
	IEnumerator ReqPlaySound()
	{
		WWW www = new WWW(m_curMusic.musicData.GetMp3FileURL());
		yield return www;
		if (www.error == null)
		{
			AudioClip clip = www.GetAudioClip(false);
			if (clip != null)
			{
				audio.volume = 1.0F;
		    	audio.clip = clip;
		    	audio.Play();
		 	}
		}
		else
		{
			Debug.LogError("sound download failed.");
		}
	}
	
	void OnNetBookMarkAdd(int result, JsonData data)
	{
		XMainManager.instance.PopWait(gameObject, "FavoriteAddURL");
		if (result != ZGameNet.ZERROR_NONE)
		{
			// On failure the checkbox returns to the stored flag.
			favorBtn.isChecked = m_curMusic.musicData.isFavor;
			return;
		}
		m_curMusic.musicData.isFavor = true;
		ZNativeSDK.ShowToast("관심음악 리스트에 추가 되었습니다.", true);
		if (musicList != null)
		{
			musicList.OnUpdateItem(m_curMusic.musicData);
		}
	}
	
	void OnNetBookMarkDel(int result, JsonData data)
	{
		XMainManager.instance.PopWait(gameObject, "FavoriteDelURL");
		if (result != ZGameNet.ZERROR_NONE)
		{
			favorBtn.isChecked = m_curMusic.musicData.isFavor;
			return;
		}
		m_curMusic.musicData.isFavor = false;
		ZNativeSDK.ShowToast("관심음악 리스트에서 삭제 되었습니다.", true);
		if (musicList != null)
		{
			musicList.OnUpdateItem(m_curMusic.musicData);
		}
	}

	void OnNetGamePlay(int result, JsonData jsonData)
	{
		// On success, reads the user fields [0] free energy, [1] charge time, [2] full time and
		// [3] play key. It then resets the player's items and adds the [id, count] pairs from
		// items, plays the start sound and energy effect, and calls StartGame 1.3 s later.
		switch (result)
		{
			case ZGameNet.ZERROR_NONE:		// success
				try
				{
	    			int oldPaidEnergy = ZGameApp.Player.paidEnergy;
					int oldFreeEnergy = ZGameApp.Player.freeEnergy;
					
					// get user info
					ZGameApp.Player.freeEnergy = int.Parse(jsonData["user"][0].ToString());
					if (jsonData["user"][1] != null)
						ZGameApp.Player.SetChargeTime(jsonData["user"][1].ToString());
					if (jsonData["user"][2] != null)
						ZGameApp.Player.SetFullTime(jsonData["user"][2].ToString());
					ZGameNet.netPlayKey = jsonData["user"][3].ToString();
	    			
					// update item count
					ZGameApp.Player.ItemReset();
					for (int i=0; i<jsonData["items"].Count; ++i)
					{
						int playItemID = int.Parse(jsonData["items"][i][0].ToString());
						int playItemCnt = int.Parse(jsonData["items"][i][1].ToString());
						ZGameApp.Player.AddItem(playItemID, playItemCnt);
					}
					
					if (audio.isPlaying == true)
					{
		    			audio.Stop();
		    			audio.clip = null;
					}
					    			
					audio.PlayOneShot(startSound);
					// The effect starts from its default position if paid energy existed before
					// the request; otherwise it starts at the last lit free icon, so 3 free points
					// hide icon 2.
					if (oldPaidEnergy > 0)
					{
						energyEffect.GetComponent<XEnergyCost>().InitPos(null);
						// update energy
						labelMyEnergy.text = string.Format("{0}", ZGameApp.Player.paidEnergy);
					}
					else if (oldFreeEnergy >= 1 && oldFreeEnergy <= 5)
					{
						energyEffect.GetComponent<XEnergyCost>().InitPos(freeEnergy[oldFreeEnergy - 1].transform);
						freeEnergy[oldFreeEnergy - 1].SetActive(false);
					}
					energyEffect.SetActive(true);
	    			Invoke("StartGame", 1.3F);
				}
				catch (KeyNotFoundException e)
				{
    				XMainManager.instance.PopWait(gameObject, string.Empty);
					Debug.LogException(e);
					ZNativeSDK.ShowAlert("오류", e.ToString(), "OK", String.Empty);
					return;
				}
				catch (Exception e)
				{
    				XMainManager.instance.PopWait(gameObject, string.Empty);
					Debug.LogException(e);
					ZNativeSDK.ShowAlert("오류", e.ToString(), "OK", String.Empty);
					return;
				}
				break;
				
			// Any result other than success pops the wait, plays a warning and shows an error box.
			default:
    			XMainManager.instance.PopWait(gameObject, string.Empty);
    			audio.PlayOneShot(warningSound);
				Debug.LogWarning("you need open shop for crystal charge");
				XMainManager.instance.MessageBox("알수없는 오류로 게임을 시작할 수 없습니다.", "확인", null, null);
				break;
		}
	}
}
