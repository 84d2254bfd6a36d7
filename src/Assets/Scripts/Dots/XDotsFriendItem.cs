/*
 * One friend row that fills itself either from the server or from given text. InitItem(int)
 * requests name and status, then reuses a cached ZUser photo or asks for the photo source and
 * downloads it. InitItem(int, string, string) takes name and status directly and only does the
 * photo part. Each request pushes a wait under its own key, popped by its callback. OnDisable
 * clears any waits still held, and clicking the row opens a user screen for the stored uid.
 */
using UnityEngine;
using System.Collections.Generic;

public class XDotsFriendItem : MonoBehaviour {
	public UITexture imagePhoto;
	public UILabel labelUserID;
	public UILabel labelStatus;
	public GameObject UserPrefab;
	
	private int m_uid;
	public int userID {
		get {
			return m_uid;
		}
	}
	// Use this for initialization
	void Awake() {
	}
	
	// Use this for initialization
	void Start() {
	}
	
	// Update is called once per frame
	void Update() {
	}
	
	void OnClick()
	{
		// AddDots creates the screen from UserPrefab; InitUser then loads this row's uid into it.
		GameObject objUser = XDotsManager.GetInstance().AddDots(UserPrefab);
		objUser.GetComponent<XDotsUser>().InitUser(m_uid);
	}
	
	void OnDisable()
	{
		// Removes this row's waits from the manager when the row is hidden, even if their requests
		// are still in flight.
		XDotsManager.GetInstance().inputWait.RemoveWait(this.gameObject);
	}
	
	public void InitItem(int uid)
	{
		m_uid = uid;
		// The info request is sent before the photo check, so the early return below leaves it
		// running.
		XDotsManager.GetInstance().PushWait(this.gameObject, "OnNetUserInfo");
		Dictionary<string, string> kParam = new Dictionary<string, string>(){ { "useruid", m_uid.ToString() } };
		StartCoroutine(ZGameNet.ReqServer(ZGameURL.DotsUserInfoURL, kParam, OnNetUserInfo));

		ZUser user = ZUser.FindUser(uid);
		// A cached texture is reused and no photo request is made.
		if(user != null && user.photoTexture != null) {
			imagePhoto.mainTexture = user.photoTexture;
			return;
		}

		XDotsManager.GetInstance().PushWait(this.gameObject, "UserPhotoURL");
		kParam = new Dictionary<string, string>(){ { "useruid", m_uid.ToString() } };
		StartCoroutine(ZGameNet.ReqServer(ZGameURL.UserPhotoURL, kParam, OnNetUserPhoto));
	}
	
	public void InitItem(int uid, string userName, string userStatus)
	{
		m_uid = uid;
		if(string.IsNullOrEmpty(userName) == false) {
			labelUserID.text = userName;
		} else {
			labelUserID.text = string.Empty;
		}
		
		if(string.IsNullOrEmpty(userStatus) == false) {
			labelStatus.text = userStatus;
		} else {
			labelStatus.text = string.Empty;
		}

		ZUser user = ZUser.FindUser(uid);
		if(user != null && user.photoTexture != null) {
			imagePhoto.mainTexture = user.photoTexture;
			return;
		}
		
		// Only the photo is fetched here; name and status came from the arguments.
		XDotsManager.GetInstance().PushWait(this.gameObject, "UserPhotoURL");
		Dictionary<string, string> kParam = new Dictionary<string, string>(){ { "useruid", m_uid.ToString() } };
		StartCoroutine(ZGameNet.ReqServer(ZGameURL.UserPhotoURL, kParam, OnNetUserPhoto));
	}

	void OnNetUserPhoto(int result, LitJson.JsonData jsonData)
	{
		// Popped before the result check so the "UserPhotoURL" wait is released on failure too.
		XDotsManager.GetInstance().PopWait(this.gameObject, "UserPhotoURL");
		if(result == ZGameNet.ZERROR_NONE) {
			try {
				string src = jsonData["src"].ToString();
				// A src of "0" skips the download and keeps the current image.
				if(src != "0") {
					ZGameNet.ReqUserPhoto(src, OnNetPhoto);
				}
			}
			catch(KeyNotFoundException e) {
				Debug.LogException(e);
			}
		}
	}

	void OnNetPhoto(int result, Texture texPhoto)
	{
		if(result == ZGameNet.ZERROR_NONE && texPhoto != null)
		{
			// Cached in ZUser first, so later rows for the same uid skip the request. The Unity
			// null check on this skips the texture update if the row was destroyed meanwhile.
			ZUser.SetUserPhoto(m_uid, texPhoto);

			if(this != null) {
				imagePhoto.mainTexture = texPhoto;
			}
		}
	}

	void OnNetUserInfo(int result, LitJson.JsonData jsonData)
	{
		XDotsManager.GetInstance().PopWait(this.gameObject, "OnNetUserInfo");
		
		if(result != ZGameNet.ZERROR_NONE) {
			return;
		}
		
		try {
			// Read by position: index 0 is the displayed name and index 2 the status. A null user
			// entry gets an alert instead.
			if(jsonData["user"] != null) {
				labelUserID.text = jsonData["user"][0].ToString();
				if(jsonData["user"][2] != null) {
					labelStatus.text = jsonData["user"][2].ToString();
				}
				else {
					labelStatus.text = string.Empty;
				}
			}
			else {
				ZNativeSDK.ShowAlert("오류", "탈퇴한 유저입니다.", "OK", string.Empty);
			}
		}
		catch(KeyNotFoundException e) {
			Debug.LogException(e);
			ZNativeSDK.ShowAlert("오류", e.ToString(), "OK", string.Empty);
		}
	}
}
