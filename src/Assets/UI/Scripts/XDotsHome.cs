/*
 * Builds the player's home panel: profile fields, a status message editor and a short friend strip
 * with a "show all" item. Each enable clears old items and starts a chain of requests, user info
 * then friend uids then details for the first few friends, each sent only from the previous
 * callback. Every request is wrapped by PushWait and released in its callback by PopWait with the
 * same key. The "show all" item fetches details for every friend and opens an XDotsFriends panel
 * with them.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using Prime31;

public class XDotsHome : XDots
{
	/// <summary>
	/// Friend items shown here; beyond this count a "show all" item is added instead of more rows.
	/// </summary>
	static int MAX_FRIEND_ITEM = 4;

	public UILabel 			labelUserID;
	public UIInput 			inputStatus;
	public UILabel 			labelUserName;
	public UISprite 		spriteGender;
	public UITexture 		imagePhoto;

	public UIGrid 			friendGrid;

	public GameObject 		FriendItemPrefab;
	public GameObject 		FriendAllPrefab;

	public GameObject 		AccountPrefab;
	public GameObject 		FriendsPrefab;
	public GameObject 		AddFriendPrefab;

	/// <summary>
	/// Items built by OnNetFriendInfo; destroyed and cleared on each enable before the data is
	/// fetched again.
	/// </summary>
	List<GameObject> 		m_ItemList = new List<GameObject>();

	/// <summary>
	/// Last status the server returned or accepted; put back into the input when a new entry is
	/// rejected locally.
	/// </summary>
	string 					m_originStatus;

	//=========================================================================
	void Awake ()
	{
	}

	//=========================================================================
	void Start ()
	{
		if(ZGameApp.Player.mainPhoto != null)
		{
			imagePhoto.mainTexture = ZGameApp.Player.mainPhoto;
		}
	}

	//=========================================================================
	void Update ()
	{
	}

	//=========================================================================
	void OnEnable ()
	{
		if(ZGameApp.Player.mainPhoto != null)
		{
			imagePhoto.mainTexture = ZGameApp.Player.mainPhoto;
		}

		if(m_ItemList.Count > 0)
		{
			for(int i = 0; i < m_ItemList.Count; ++i)
			{
				Destroy (m_ItemList[i]);
			}
			m_ItemList.Clear();
			friendGrid.Reposition();
		}

		XDotsManager.GetInstance().PushWait(this.gameObject, "DotsUserInfoURL");

		Dictionary<string, string> @params = new Dictionary<string, string>();
		@params.Add("useruid", ZGameApp.Player.uid.ToString());
		
		StartCoroutine(ZGameNet.ReqServer(ZGameURL.DotsUserInfoURL, @params, OnNetUserInfo));
	}

	//=========================================================================
	void OnDisable ()
	{
	}

	//=========================================================================
	void OnDestroy ()
	{
		StopAllCoroutines();
	}

	void OnButtonOption()
	{
		var dots = XDotsManager.GetInstance().AddDots(AccountPrefab);	// Create AccountPrefab
		var script = dots.GetComponent<XDotsAccount>();
		script.InitAccount(0);
	}

	void OnButtonAllFriends()
	{
		// With no friends no request is sent; only a toast is shown.
		if(ZGameApp.Player.friends.Count > 0)
		{
			var json = new Dictionary<string, object>();
			// Sends every friend uid the player holds, not just the four on the panel;
			// OnNetFriendAll builds the full list from the reply.
			json.Add("friend", ZGameApp.Player.friends);

			XDotsManager.GetInstance().PushWait(this.gameObject, "OnNetFriendAll");

			string friendStr = Prime31.Json.jsonEncode(json);

			Dictionary<string, string> @params = new Dictionary<string, string>();
			@params.Add("friendlist", friendStr);

			StartCoroutine(ZGameNet.ReqServer(ZGameURL.DotsFriendInfoURL, @params, OnNetFriendAll));
		}
		else
		{
			ZNativeSDK.ShowToast("등록된 친구가 없습니다.", true);
		}
	}

	void OnButtonAddFriend()
	{
		XDotsManager.GetInstance().AddDots(AddFriendPrefab);	// Create AddFriendPrefab
	}

	void OnChangePhoto(Texture2D texture)
	{
		if(texture != null)
		{
			imagePhoto.mainTexture = texture;
			ZGameApp.Player.mainPhoto = texture;
		}
		ZNativeSDK.ShowAlert("DOTS", "프로필 사진이 변경되었습니다.", "확인", string.Empty);
	}

	/// <summary>
	/// Opens the account panel on the given photo slot; OnButtonOption does the same with slot 0.
	/// </summary>
	void OnUploadPhoto(int photoSlot)
	{
		var dots = XDotsManager.GetInstance().AddDots(AccountPrefab);	// Create AccountPrefab
		var script = dots.GetComponent<XDotsAccount>();
		script.InitAccount(photoSlot);
	}

	void OnStatusChange(string str)
	{
		// Empty or disallowed text restores the last accepted status, so the field never keeps a
		// rejected value.
		if(string.IsNullOrEmpty(str))
        {
            inputStatus.text = m_originStatus;
            ZNativeSDK.ShowToast("상태메시지를 입력해주세요", true);
            return;
        }

        if(!ZGameUtils.IsAllowedUserStatus(str))
        {
        	inputStatus.text = m_originStatus;
            ZNativeSDK.ShowToast("사용할 수 없는 문자가 포함되어 있습니다. 다시 입력해 주세요.", true);
            return;
        }

        XDotsManager.GetInstance().PushWait(this.gameObject, string.Empty);

        Dictionary<string, string> @params = new Dictionary<string, string>();
		@params.Add("message", str);
		
		StartCoroutine(ZGameNet.ReqServer(ZGameURL.DotsChangeStatusURL, @params, OnNetChangeStatus));
	}

	void OnNetUserInfo(int result, JsonData jsonData)
	{
		XDotsManager.GetInstance().PopWait(this.gameObject, "DotsUserInfoURL");
		// On a failed request the callback only releases its wait and leaves the panel as it was.
		if(result != ZGameNet.ZERROR_NONE)
		{
			return;
		}

		try
		{
			if(jsonData["user"] != null)
			{
				// The user entry is read as an array: 0 id, 1 gender, 2 status, 3 first name, 4
				// last name; a missing last name leaves the first name followed by a space.
				labelUserID.text = jsonData["user"][0].ToString();

				if(jsonData["user"][2] != null)
				{
					inputStatus.text = jsonData["user"][2].ToString();
				}
				else
				{
					inputStatus.text = string.Empty;
				}
				m_originStatus = inputStatus.text;
				
				string firstName = string.Empty;
				if(jsonData["user"][3] != null)
				{
					firstName = jsonData["user"][3].ToString();
				}
				
				string lastName = string.Empty;
				if(jsonData["user"][4] != null)
				{
					lastName = jsonData["user"][4].ToString();
				}

				labelUserName.text = string.Format("{0} {1}", firstName, lastName);
				
				if(jsonData["user"][1] != null)
				{
					spriteGender .enabled = true;

					// Only "M" and "W" pick a symbol; any other value hides the sprite.
					switch(jsonData["user"][1].ToString())
					{
					case "M":
						spriteGender.spriteName = "dots_MaleSymbol";
						break;
					case "W":
						spriteGender.spriteName = "dots_FemaleSymbol";
						break;
					default:
						spriteGender.enabled = false;
						break;
					}
					spriteGender.MakePixelPerfect();
				}
				else
				{
					spriteGender.enabled = false;
				}



				// The friend request is sent only after user info succeeds, which keeps the steps
				// in order.
				XDotsManager.GetInstance().PushWait(this.gameObject, "OnNetFriends");
				
				Dictionary<string, string> @params = new Dictionary<string, string>();
				@params.Add("useruid", ZGameApp.Player.uid.ToString());
				
				StartCoroutine(ZGameNet.ReqServer(ZGameURL.DotsFriendURL, @params, OnNetFriends));
			}
			else
			{
				ZNativeSDK.ShowAlert("오류", "탈퇴한 유저입니다.", "OK");//KOR	
			}
		}
		catch(System.Collections.Generic.KeyNotFoundException e)
		{
			Debug.LogException(e);
			ZNativeSDK.ShowAlert("오류", e.ToString(), "OK");
		}
	}

	void OnNetFriends(int result, JsonData jsonData)
	{
		XDotsManager.GetInstance().PopWait(this.gameObject, "OnNetFriends");
		if(result != ZGameNet.ZERROR_NONE)
		{
			return;
		}

		try
		{
			int count = jsonData["friends"].Count;
			List<int> friendUIDs = new List<int>();
			// The player's friend set is cleared and rebuilt from this reply, holding every
			// returned uid while only the first MAX_FRIEND_ITEM go into the detail request.
			ZGameApp.Player.ResetFriend();
			
			for(int i = 0; i < count; ++i)
			{
				int uid = int.Parse(jsonData["friends"][i].ToString());
				if(i < MAX_FRIEND_ITEM)
				{
					friendUIDs.Add(uid);
				}
				ZGameApp.Player.AddFriend(uid);
			}
			
			var json = new Dictionary<string, object>();
			json.Add("friend", friendUIDs);
			
			XDotsManager.GetInstance().PushWait(this.gameObject, "OnNetFriendInfo");
			
			string friendStr = Prime31.Json.jsonEncode(json);
			
			Dictionary<string, string> @params = new Dictionary<string, string>();
			@params.Add("useruid", ZGameApp.Player.uid.ToString());
			@params.Add("friendlist", friendStr);
			
			StartCoroutine(ZGameNet.ReqServer(ZGameURL.DotsFriendInfoURL, @params, OnNetFriendInfo));
		}
		catch(System.Collections.Generic.KeyNotFoundException e)
		{
			Debug.LogException(e);
			ZNativeSDK.ShowAlert("오류", e.ToString(), "OK");
		}
	}

	void OnNetFriendInfo(int result, JsonData jsonData)
	{
		XDotsManager.GetInstance().PopWait(this.gameObject, "OnNetFriendInfo");
		if(result != ZGameNet.ZERROR_NONE)
		{
			return;
		}
		
		try
		{
			// Items are numbered from 1 and the show-all item takes the next number, e.g. "Friend
			// Item 5" after four friends.
			int itemIndex = 1;
			int friendCount = jsonData["friend"].Count;
			for(int i = 0; i < friendCount; ++i)
			{
				int uid = int.Parse(jsonData["friend"][i][0].ToString());
				string name = jsonData["friend"][i][1].ToString();
				string status = jsonData["friend"][i][2].ToString();

				// Rows beyond MAX_FRIEND_ITEM are parsed but produce no item.
				if(i < MAX_FRIEND_ITEM)
				{
					// Friend Image & PhotoSlot
					GameObject newItem = Instantiate(FriendItemPrefab, Vector3.zero, Quaternion.identity) as GameObject;
					newItem.transform.parent = friendGrid.gameObject.transform;
					newItem.transform.localPosition = Vector3.zero;
					newItem.transform.localScale = Vector3.one;
					newItem.transform.localRotation = Quaternion.identity;
					newItem.name = "Friend Item " + itemIndex++;

					newItem.GetComponent<XDotsFriendItem>().InitItem(uid, name, status);

					m_ItemList.Add(newItem);
				}
			}

			// Decides on the show-all item, and fills its label, from the full friend count set in
			// OnNetFriends, not from the length of this reply.
			if(ZGameApp.Player.GetFriendCount() > MAX_FRIEND_ITEM)
			{
				GameObject newItem = Instantiate(FriendAllPrefab, Vector3.zero, Quaternion.identity) as GameObject;
				newItem.transform.parent = friendGrid.gameObject.transform;
				newItem.transform.localPosition = Vector3.zero;
				newItem.transform.localScale = Vector3.one;
				newItem.transform.localRotation = Quaternion.identity;
				newItem.name = "Friend Item " + itemIndex++;

				newItem.GetComponentInChildren<UILabel>().text = string.Format("전체보기 ({0}명)", ZGameApp.Player.GetFriendCount());
				
				// A click calls OnButtonAllFriends by name on this object.
				UIButtonMessage messaageEvent = newItem.AddComponent<UIButtonMessage>();
				messaageEvent.target = this.gameObject;
				messaageEvent.functionName = "OnButtonAllFriends";
				
				m_ItemList.Add(newItem);
			}

			friendGrid.Reposition();
		}
		catch(System.Collections.Generic.KeyNotFoundException e)
		{
			Debug.LogException(e);
			ZNativeSDK.ShowAlert("오류", e.ToString(), "OK");
		}
	}

	void OnNetFriendAll(int result, JsonData jsonData)
	{
		XDotsManager.GetInstance().PopWait(this.gameObject, "OnNetFriendAll");
		if(result != ZGameNet.ZERROR_NONE)
		{
			return;
		}
		
		try
		{
			List<UserFriendData> friendList = new List<UserFriendData>();
			int friendCount = jsonData["friend"].Count;
			for(int i = 0; i < friendCount; ++i)
			{
				UserFriendData data = new UserFriendData();
				data.uid = int.Parse(jsonData["friend"][i][0].ToString());
				data.name = jsonData["friend"][i][1].ToString();
				data.status = jsonData["friend"][i][2].ToString();
				friendList.Add(data);
			}

			var dots = XDotsManager.GetInstance().AddDots(FriendsPrefab);
			var script = dots.GetComponent<XDotsFriends>();
			// Opened for the player's own uid, so XDotsFriends leaves out anyone no longer a
			// friend.
			script.InitFriend("나의 친구들", ZGameApp.Player.uid, friendList);
		}
		catch(System.Collections.Generic.KeyNotFoundException e)
		{
			Debug.LogException(e);
			ZNativeSDK.ShowAlert("오류", e.ToString(), "OK");
		}
	}

	void OnNetChangeStatus(int result, JsonData jsonData)
	{
		XDotsManager.GetInstance().PopWait(this.gameObject, string.Empty);
		if(result != ZGameNet.ZERROR_NONE)
		{
			return;
		}

		// The new status becomes the fallback only once the server confirms it.
		m_originStatus = inputStatus.text;
		ZNativeSDK.ShowAlert("DOTS", "상태메시지가 변경되었습니다.", "확인", string.Empty);
	}

	//=========================================================================
}
