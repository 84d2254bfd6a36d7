/*
 * Friend search by nickname. Submitting the input destroys all earlier rows, resets the results,
 * and asks the server for matching uids. OnNetFindID keeps only uids that are neither the player
 * nor already a friend. UpdateFriendList then shows them ten at a time, with a "more" row that
 * loads the next ten. m_ItemList tracks every row created, the more row included, so the next
 * search can destroy them all.
 */
using UnityEngine;
using System.Collections.Generic;

public class XDotsFindDotsID : XDots {
	
	public UIInput inputFindID;
	public GameObject friendItemPrefab;
	public GameObject friendMorePrefab;
	public UITable friendGrid;
	
	private List<int> m_FriendList = new List<int>();
	private List<GameObject> m_ItemList = new List<GameObject>();
	private int m_iLastUpdate = 0;
	private GameObject m_MoreItem;
	// Use this for initialization
	void Awake() {
	}
	
	// Use this for initialization
	void Start() {
	}
	
	// Update is called once per frame
	void Update() {
		if(Input.GetKeyDown(KeyCode.Escape) && XDotsManager.GetInstance().inputWait.isWait == false) {
			OnButtonBack();
		}
	}
	void OnDestroy () {
		StopAllCoroutines();
	}
	
	void UpdateFriendList()
	{
		if(m_MoreItem != null) {
			m_MoreItem.SetActive(false);
			GameObject.Destroy(m_MoreItem);
			// Also removed from m_ItemList, so OnInputSubmit does not try to destroy it again.
			m_ItemList.Remove(m_MoreItem);
			m_MoreItem = null;
		}
		
		// Example with 23 results: the first call shows rows 0–9 plus a more row, the second 10–19
		// plus a more row, and the third 20–22 alone.
		for(int i = 0; m_iLastUpdate < m_FriendList.Count && i < 10; ++i) {
			GameObject friendItem = GameObject.Instantiate(friendItemPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			friendItem.transform.parent = this.friendGrid.gameObject.transform;
			friendItem.transform.localPosition = Vector3.zero;
			friendItem.transform.localScale = Vector3.one;
			// Each row then fetches its own name, status and photo from the uid.
			friendItem.GetComponent<XDotsFriendItem>().InitItem(m_FriendList[m_iLastUpdate]);
			m_ItemList.Add(friendItem);
			m_iLastUpdate++;
		}
		
		if(m_iLastUpdate < m_FriendList.Count) {
			m_MoreItem = GameObject.Instantiate(friendMorePrefab, Vector3.zero, Quaternion.identity) as GameObject;
			m_MoreItem.transform.parent = this.friendGrid.gameObject.transform;
			m_MoreItem.transform.localPosition = Vector3.zero;
			m_MoreItem.transform.localScale = Vector3.one;
			m_ItemList.Add(m_MoreItem);
			UIButtonMessage message = m_MoreItem.AddComponent<UIButtonMessage>();
			message.target = this.gameObject;
			message.functionName = "UpdateFriendList";
		}
		
		friendGrid.Reposition();
	}
	
	void OnInputSubmit(string findID)
	{
		// Clearing comes before the empty check, so submitting an empty string just empties the
		// list without a request.
		foreach(GameObject obj in m_ItemList) {
			GameObject.Destroy(obj);
		}
		m_ItemList.Clear();
		m_FriendList.Clear();
		m_iLastUpdate = 0;
		friendGrid.Reposition();
		if(string.IsNullOrEmpty(findID)) {
			return;
		}
		XDotsManager.GetInstance().PushWait(this.gameObject, string.Empty);
		Dictionary<string, string> kParam = new Dictionary<string, string>(){ { "nickname", findID } };
		StartCoroutine(ZGameNet.ReqServer(ZGameURL.DotsFriendFindIDURL, kParam, OnNetFindID));
	}
	void OnButtonBack()
	{
		XDotsManager.GetInstance().CloseDots(this.gameObject);
	}
	
	void OnNetFindID(int result, LitJson.JsonData jsonData)
	{
		XDotsManager.GetInstance().PopWait(this.gameObject, string.Empty);
		if(result != ZGameNet.ZERROR_NONE) {
			return;
		}
		
		try {
			for(int i = 0; i < jsonData["friend"].Count; ++i) {
				int iUid = int.Parse(jsonData["friend"][i].ToString());
				// Skips the player's own uid and anyone already a friend; results keep the
				// server's order.
				if(iUid != ZGameApp.Player.uid && ZGameApp.Player.isFriend(iUid) == false) {
					m_FriendList.Add(iUid);
				}
			}
			UpdateFriendList();
		}
		catch(KeyNotFoundException e) {
			Debug.LogException(e);
			ZNativeSDK.ShowAlert("오류", e.ToString(), "OK", string.Empty);
		}
	}
}
