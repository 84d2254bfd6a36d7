/*
 * Runs the panel shown before replaying a chosen song, where the player picks play items and
 * starts the game. InitPannel fills the labels from the music data, and its open tween then
 * selects a default shop item. OnEnable and the price helpers read m_curMusic, so InitPannel must
 * run before the panel is enabled; OnDisable clears it again. Shop clicks, Buy and BuyAll add to
 * the m_invenItem list, and inventory clicks remove from it. Gold is never deducted here; Start
 * sends the paid items to the server, and on success StartGame runs after a delay and hands the
 * music to ZGameMusic.CurMusic.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using Prime31;


public class XReplayPannel : MonoBehaviour {

	/// <summary>
	/// Receives the "ReplayStart" message from StartGame.
	/// </summary>
	public GameObject managerObject;

	/// <summary>
	/// UpdateInvenItem fills these slots from the front and hides the slots it does not use.
	/// </summary>
	public XPlayInvenItem[] invenItem = new XPlayInvenItem[8];
	/// <summary>
	/// One icon per free energy unit: icon i is shown when i &lt; Player.freeEnergy, so 3 free
	/// energy shows icons 0 to 2.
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

	public GameObject energyEffect;
	public UICheckbox autoCheckBtn;

	/// <summary>
	/// Items chosen for this play. It can hold items that are free at this difficulty; those are
	/// shown in slots but not priced or sent to the server.
	/// </summary>
	private List<ITEM_ID>				m_invenItem = new List<ITEM_ID>();
	private ZGameMusic					m_curMusic;
	private float						m_fFadeTime;
	private AssetBundle					noteAssetBundle = null;

	/// <summary>
	/// NONE means nothing is selected, and OnButtonBuy then does nothing.
	/// </summary>
	private ITEM_ID						selectedItemID;
	

	void Awake()
	{
		// The auto-play checkbox stays hidden, and the energy effect shows only after a successful
		// start.
		autoCheckBtn.gameObject.SetActive(false);
		energyEffect.SetActive(false);
	}

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}

	void OnEnable()
	{
		itemDescObject.SetActive(false);
		selectedObject.SetActive(false);
		// Clears the shop selection so Buy does nothing until an item is clicked again.
		selectedItemID = ITEM_ID.NONE;

		m_invenItem.Clear();

		// Level 1 starts with both the capsule and revive, free. Level 2 starts with the capsule
		// only. Other levels start with an empty list.
		int diffLv = ZGameUtils.DifficultToMusicLevel(m_curMusic.musicData.level);
		if(diffLv == 1)
		{
			labelEventCapsule.enabled = true;
			labelEventRevive.enabled = true;
			m_invenItem.Add(ITEM_ID.LIFECAPSULE);
			m_invenItem.Add(ITEM_ID.REVIVE);
		}
		else if(diffLv == 2)
		{
			labelEventCapsule.enabled = true;
			labelEventRevive.enabled = false;
			m_invenItem.Add(ITEM_ID.LIFECAPSULE);
		}

		UpdateInvenItem();
	}

	void OnDisable()
	{
		m_curMusic = null;
		if(noteAssetBundle != null)
		{
			// Unload(true) also destroys any assets loaded from the bundle.
			noteAssetBundle.Unload(true);
			noteAssetBundle = null;
		}

		energyEffect.SetActive(false);
	}

	void OnDestroy()
	{
		// Stops request coroutines still running for this panel.
		StopAllCoroutines();
	}

	public void InitPannel(ZMusicData data)
	{
		// Keeps a new ZGameMusic wrapper for this panel. StartGame later makes it the current
		// music.
		m_curMusic = new ZGameMusic(data);

		labelTitle.text = data.title;
		labelArtist.text = data.artist;
		labelNotes.text	= data.notes;
		labelPattern.text = data.pattern;
		labelPlaytime.text = data.playtime;
		labelMyEnergy.text = string.Format("{0}", ZGameApp.Player.paidEnergy);
		for(int i = 0; i < freeEnergy.Length; i++)
		{
			freeEnergy[i].SetActive(i < ZGameApp.Player.freeEnergy);
		}
		// A level outside 1 to 5 leaves the previous sprite name unchanged.
		switch(ZGameUtils.DifficultToMusicLevel(data.level))
		{
		case 1:
			spriteDifficult.spriteName = "main_music_Level01";
			break;
		case 2:
			spriteDifficult.spriteName = "main_music_Level02";
			break;
		case 3:
			spriteDifficult.spriteName = "main_music_Level03";
			break;
		case 4:
			spriteDifficult.spriteName = "main_music_Level04";
			break;
		case 5:
			spriteDifficult.spriteName = "main_music_Level05";
			break;
		}
		spriteDifficult.MakePixelPerfect();
		// Both event labels start hidden; OnEnable shows them again for levels 1 and 2.
		labelEventCapsule.enabled = false;
		labelEventRevive.enabled = false;
		favorBtn.isChecked = data.isFavor;
		albumTex.mainTexture = data.texIcon;

		// When the open tween finishes, OnTweenOpenComplete selects the default shop item.
		GetComponent<TweenPosition>().eventReceiver = gameObject;
		GetComponent<TweenPosition>().callWhenFinished = "OnTweenOpenComplete";
		GetComponent<TweenPosition>().Play(true);
	}

	/// <summary>
	/// Sums every catalogue item except BUYALL and the items that are free at this level. For
	/// example, level 2 skips LIFECAPSULE but still charges for REVIVE.
	/// </summary>
	int GetTotalItemPrice()
	{
		int ret = 0;
		int diffLv = ZGameUtils.DifficultToMusicLevel(m_curMusic.musicData.level);
		for(Dictionary<ITEM_ID, ZPlayItem>.Enumerator it = ZPlayItem.GetEnumerator(); it.MoveNext(); )
		{ KeyValuePair<ITEM_ID, ZPlayItem> item = it.Current;
			if(item.Value.itemID == ITEM_ID.BUYALL)
				continue;
			if (item.Value.itemID == ITEM_ID.LIFECAPSULE && (diffLv == 1 || diffLv == 2))
				continue;
			if (item.Value.itemID == ITEM_ID.REVIVE && diffLv == 1)
				continue;
			ret += item.Value.price;
		}
		return ret;
	}

	/// <summary>
	/// Uses the same free rules as GetTotalItemPrice, but only over the chosen items. An ID not
	/// found in the catalogue adds nothing.
	/// </summary>
	int GetInvenItemPrice()
	{
		int price = 0;
		int diffLv = ZGameUtils.DifficultToMusicLevel(m_curMusic.musicData.level);
		foreach(ITEM_ID id in m_invenItem)
		{
			if(id == ITEM_ID.BUYALL)
				continue;
			if (id == ITEM_ID.LIFECAPSULE && (diffLv == 1 || diffLv == 2))
				continue;
			if (id == ITEM_ID.REVIVE && diffLv == 1)
				continue;
			ZPlayItem item = ZPlayItem.Find(id);
			if(item != null)
				price += item.price;
		}
		return price;
	}

	void UpdateInvenItem()
	{
		int invenIndex = 0;
		// Shows the gold that would remain after paying for the chosen items. For example, 1000
		// gold with 300 worth of items chosen shows 700.
		int leftGold = ZGameApp.Player.gold - GetInvenItemPrice();
		foreach(ITEM_ID id in m_invenItem)
		{
			if(id == ITEM_ID.BUYALL)
				continue;
			ZPlayItem item = ZPlayItem.Find(id);
			if(item != null)
			{
				invenItem[invenIndex].itemID = id;
				invenItem[invenIndex].GetComponent<UISprite>().spriteName = item.iconName;
				invenItem[invenIndex].gameObject.SetActive(true);
				invenIndex++;
			}
		}
		// Hides the slots after the last filled one.
		while(invenIndex < invenItem.Length)
			invenItem[invenIndex++].gameObject.SetActive(false);
		labelMyGold.text = string.Format("{0:N0}", leftGold);
	}

	public void OnClickShopItem(XPlayShopItem shopItem)
	{
		ZPlayItem item = ZPlayItem.Find(shopItem.itemID);
		if(item != null)
		{
			selectedItemID = shopItem.itemID;
			itemDescObject.SetActive(true);
			selectedObject.SetActive(true);
			labelItemName.text = item.name;
			labelItemEffect.text = item.effect;
			labelItemDesc.text = item.desc;
			spriteItemIcon.spriteName = item.iconName;

			int diffLv = ZGameUtils.DifficultToMusicLevel(m_curMusic.musicData.level);
			// The price label shows 0 and a note is added to the description for items that are
			// free at this level. The catalogue price itself is not changed.
			if(diffLv == 1 && (item.itemID == ITEM_ID.LIFECAPSULE || item.itemID == ITEM_ID.REVIVE))
			{
				labelItemPrice.text = "0";
				labelItemDesc.text = labelItemDesc.text + "\n[FFEE00]BEGINNER 난이도 음악에서는 무료입니다.";
			}
			else if(diffLv == 2 && item.itemID == ITEM_ID.LIFECAPSULE)
			{
				labelItemPrice.text = "0";
				labelItemDesc.text = labelItemDesc.text + "\n[FFEE00]EASY 난이도 음악에서는 무료입니다.";
			}
			else
			{
				labelItemPrice.text = item.price.ToString();
			}

			// Moves the highlight onto the clicked shop item.
			selectedObject.transform.localPosition = shopItem.transform.localPosition;
		}
	}

	public void OnClickInvenItem(XPlayInvenItem item)
	{
		// Removes the first matching entry. The shop selection is left as it is.
		m_invenItem.Remove(item.itemID);
		UpdateInvenItem();
	}

	public void OnButtonBuyAll()
	{
		// Checks gold against the full catalogue total, not against what is already chosen.
		int price = GetTotalItemPrice();
		itemDescObject.SetActive(false);
		selectedObject.SetActive(false);
		selectedItemID = ITEM_ID.NONE;
		if(ZGameApp.Player.gold < price)
		{
			XPlayManager.instance.PlaySound(XPlayManager.SND.WARNING);
			ZNativeSDK.ShowToast("골드가 부족하여 아이템을 구입할 수 없습니다.", true);
		}
		else
		{
			XPlayManager.instance.PlaySound(XPlayManager.SND.BUY_ITEM);
			// The list is cleared first, so the refill holds each catalogue item once, including
			// items that are free at this level.
			m_invenItem.Clear();
			for(Dictionary<ITEM_ID, ZPlayItem>.Enumerator it = ZPlayItem.GetEnumerator(); it.MoveNext(); )
			{ KeyValuePair<ITEM_ID, ZPlayItem> item = it.Current;
				if(item.Value.itemID != ITEM_ID.BUYALL)
					m_invenItem.Add(item.Value.itemID);
			}
			UpdateInvenItem();
		}
	}

	public void OnButtonBuy()
	{
		if(selectedItemID == ITEM_ID.NONE)
			return;

		if(selectedItemID == ITEM_ID.BUYALL)
		{
			OnButtonBuyAll();
		}
		else if(m_invenItem.Contains(selectedItemID))
		{
			XPlayManager.instance.PlaySound(XPlayManager.SND.WARNING);
			ZNativeSDK.ShowToast("이미 구입한 아이템입니다", true);
		}
		else
		{
			int price = GetInvenItemPrice();
			ZPlayItem selectedItem = ZPlayItem.Find(selectedItemID);
			int diffLv = ZGameUtils.DifficultToMusicLevel(m_curMusic.musicData.level);
			bool bFree = (selectedItemID == ITEM_ID.LIFECAPSULE && (diffLv == 1 || diffLv == 2)) || (selectedItemID == ITEM_ID.REVIVE && diffLv == 1);
			// Gold must cover the items already chosen plus the new one. For example, 500 gold
			// with 300 chosen and a new item at 250 needs 550, so a warning is shown.
			if(ZGameApp.Player.gold < price + (bFree ? 0 : selectedItem.price))
			{
				XPlayManager.instance.PlaySound(XPlayManager.SND.WARNING);
				ZNativeSDK.ShowToast("골드가 부족하여 아이템을 구입할 수 없습니다.", true);
			}
			else
			{
				XPlayManager.instance.PlaySound(XPlayManager.SND.BUY_ITEM);
				m_invenItem.Add(selectedItemID);
			}

			// Refreshes the slots and the gold label whether or not the purchase succeeded.
			UpdateInvenItem();
		}
	}

	public void OnButtonClose()
	{
	}

	public void OnButtonStart()
	{
		// Starting needs at least one unit of free or paid energy.
		if(ZGameApp.Player.freeEnergy + ZGameApp.Player.paidEnergy == 0)
		{
			XPlayManager.instance.MessageBox("에너지 드링크가 부족하여 게임을 시작할 수 없습니다.", "확인", null, null);
			return;
		}
		int diffLv = ZGameUtils.DifficultToMusicLevel(m_curMusic.musicData.level);
		List<Dictionary<string, string>> playItemList = new List<Dictionary<string, string>>();
		// Only paid items go into the request; free and BUYALL entries are skipped.
		foreach(ITEM_ID itemid in m_invenItem)
		{
			if(itemid == ITEM_ID.BUYALL)
				continue;
			if(itemid == ITEM_ID.LIFECAPSULE && (diffLv == 1 || diffLv == 2))
				continue;
			if(itemid == ITEM_ID.REVIVE && diffLv == 1)
				continue;
			int itemid_value = (int)itemid;
			Dictionary<string, string> itemRec = new Dictionary<string, string>()
			{
				{"id", itemid_value.ToString()}
			};
			playItemList.Add(itemRec);
		}

		var dict = new Dictionary<string, object>()
		{
			{"item", playItemList}
		};
		// For example, one item whose enum value is 3 encodes as {"item":[{"id":"3"}]}.
		string jsonString = Json.jsonEncode(dict);

		// The empty-key wait is popped by StartGame or by the error branches of OnNetGamePlay.
		XPlayManager.instance.PushWait(gameObject, string.Empty);
		Dictionary<string, string> param = new Dictionary<string, string>()
		{
			{"musicid", m_curMusic.musicData.musicID.ToString()},
			{"itemlist", jsonString} 
		};
		StartCoroutine(ZGameNet.ReqServer(ZGameURL.ReqPlayURL, param, OnNetGamePlay));
	}

	public void OnTweenOpenComplete()
	{
		// Selecting the default item makes the Buy button usable as soon as the panel opens.
		OnClickShopItem(defaultItemObject.GetComponent<XPlayShopItem>());
	}

	public void OnBookmarkCheck(bool bCheck)
	{
		// A request is sent only when the checkbox differs from the stored flag. The flag changes
		// only after the server confirms.
		if(m_curMusic.musicData.isFavor != bCheck)
		{
			Dictionary<string, string> param = new Dictionary<string, string>()
			{
				{"musicid", m_curMusic.musicData.musicID.ToString()}
			};
			if(bCheck)
			{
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
	/// Takes the note track from the previous ZGameMusic.CurMusic before replacing it with this
	/// panel's music and the chosen items. m_curMusic is then dropped so the panel no longer holds
	/// it.
	/// </summary>
	void StartGame()
	{
		XPlayManager.instance.PopWait(gameObject, string.Empty);
		m_curMusic.noteTrack = ZGameMusic.CurMusic.noteTrack;
		m_curMusic.SetPlayItems(m_invenItem);
		ZGameMusic.CurMusic = m_curMusic;
		ZGameMusic.AddPlayMusic(m_curMusic.musicData.musicID);
		this.m_curMusic = null;

		StopAllCoroutines();
		managerObject.SendMessage("ReplayStart");
	}

	void OnAutoPlayCheck(bool bCheck)
	{
		
	}

	void OnNetBookMarkAdd(int result, JsonData data)
	{
		XPlayManager.instance.PopWait(gameObject, "FavoriteAddURL");

		if(result != ZGameNet.ZERROR_NONE)
		{
			// On failure the checkbox goes back to the stored flag, undoing the player's toggle.
			favorBtn.isChecked = m_curMusic.musicData.isFavor;
			return;
		}

		m_curMusic.musicData.isFavor = true;
		ZNativeSDK.ShowToast("관심음악 리스트에 추가 되었습니다.", true);
	}

	void OnNetBookMarkDel(int result, JsonData data)
	{
		XPlayManager.instance.PopWait(gameObject, "FavoriteDelURL");

		if(result != ZGameNet.ZERROR_NONE)
		{
			favorBtn.isChecked = m_curMusic.musicData.isFavor;
			return;
		}

		m_curMusic.musicData.isFavor = false;
		ZNativeSDK.ShowToast("관심음악 리스트에서 삭제 되었습니다.", true);
	}

	/// <summary>
	/// On success, the "user" array supplies free energy, charge time, full time and the play key,
	/// in that order. "items" supplies id and count pairs, which replace the player's items after
	/// ItemReset.
	/// </summary>
	void OnNetGamePlay(int result, JsonData jsonData)
	{
		if(result == ZGameNet.ZERROR_NONE)
		{
			try
			{
				// Energy values from before the update decide where the spend effect starts.
				int paidEnergy = ZGameApp.Player.paidEnergy;
				int freeEnergy = ZGameApp.Player.freeEnergy;
				ZGameApp.Player.freeEnergy = int.Parse(jsonData["user"][0].ToString());
				if(jsonData["user"][1] != null)
					ZGameApp.Player.SetChargeTime(jsonData["user"][1].ToString());
				if(jsonData["user"][2] != null)
					ZGameApp.Player.SetFullTime(jsonData["user"][2].ToString());
				ZGameNet.netPlayKey = jsonData["user"][3].ToString();
				ZGameApp.Player.ItemReset();
				for(int idx = 0; idx < jsonData["items"].Count; idx++)
				{
					int itemId = int.Parse(jsonData["items"][idx][0].ToString());
					int restoreCnt = int.Parse(jsonData["items"][idx][1].ToString());
					ZGameApp.Player.AddItem(itemId, restoreCnt);
				}

				XPlayManager.instance.PlaySound(XPlayManager.SND.GAME_START);
				// If paid energy was available, the effect starts from its default position.
				// Otherwise the highest free icon is hidden; with 3 free energy that is icon 2.
				if(paidEnergy > 0)
				{
					energyEffect.GetComponent<XEnergyCost>().InitPos(null);
					labelMyEnergy.text = string.Format("{0}", ZGameApp.Player.paidEnergy);
				}
				else if(freeEnergy >= 1 && freeEnergy <= 5)
				{
					energyEffect.GetComponent<XEnergyCost>().InitPos(this.freeEnergy[freeEnergy-1].transform);
					this.freeEnergy[freeEnergy-1].SetActive(false);
				}
				energyEffect.SetActive(true);

				// The delay lets the energy effect play before the game starts. The wait indicator
				// stays up until StartGame pops it.
				Invoke("StartGame", 1.2f);
			}
			catch(System.Collections.Generic.KeyNotFoundException enf)
			{
				XPlayManager.instance.PopWait(gameObject, string.Empty);
				Debug.LogException(enf);
				ZNativeSDK.ShowAlert("오류", enf.ToString(), "OK", string.Empty);
			}
			catch(System.Exception ee)
			{
				XPlayManager.instance.PopWait(gameObject, string.Empty);
				Debug.LogException(ee);
				ZNativeSDK.ShowAlert("오류", ee.ToString(), "OK", string.Empty);
			}
		}
		else
		{
			// A non-zero result removes the wait and shows a message box instead of starting the
			// game.
			XPlayManager.instance.PopWait(gameObject, string.Empty);
			XPlayManager.instance.PlaySound(XPlayManager.SND.WARNING);
			Debug.LogWarning("you need open shop for crystal charge");
			XPlayManager.instance.MessageBox("알수없는 오류로 게임을 시작할 수 없습니다.", "확인", null, null);
		}
	}
}
