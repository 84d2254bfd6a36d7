/*
 * Facebook invite screen fed by InitFriend with parallel id and name lists. UpdateFriendList adds
 * rows to the table in pages of up to 20, then a "more" row whose button calls UpdateFriendList
 * again. Each row reports back through OnInviteFriend, which remembers the chosen id and asks the
 * server for a recommender code. The reply opens a Facebook feed dialog addressed to that friend,
 * with the code in its text.
 */
using UnityEngine;
using System.Collections.Generic;

public class XDotsFacebookFriends : XDots {

	public GameObject inviteFriendItemPrefab;
	public GameObject friendMorePrefab;
	public UITable friendGrid;

	/// <summary>
	/// Parallel lists: UpdateFriendList reads the id and name for a row at the same index.
	/// </summary>
	private List<string> m_facebookIDs;
	private List<string> m_facebookNames;
	/// <summary>
	/// Index of the next friend to show; it only grows, carrying the position from one page to the
	/// next.
	/// </summary>
	private int m_iLastUpdate = 0;
	private GameObject m_MoreItem;
	private string m_selectID;
	// Use this for initialization
	void Awake () {
	}
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		if(Input.GetKeyDown(KeyCode.Escape) && XDotsManager.GetInstance().inputWait.isWait == false) {
			OnButtonBack();
		}
	}
	
	void OnDestroy () {
		StopAllCoroutines();
	}
	
	void OnButtonBack()
	{
		XDotsManager.GetInstance().CloseDots(this.gameObject);
	}
	
	void OnInviteFriend(string facebookID)
	{
		if(ZNativeSDK.FacebookIsValid() == false) {
			return;
		}

		m_selectID = facebookID;
		// The wait is keyed by the callback name so it pairs with the PopWait in
		// OnNetFacebookPublish.
		XDotsManager.GetInstance().PushWait(this.gameObject, "OnNetFacebookPublish");
		Dictionary<string, string> kParam = new Dictionary<string, string>(){ { "useruid", ZGameApp.Player.uid.ToString() } };
		StartCoroutine(ZGameNet.ReqServer(ZGameURL.RecommanderPublishURL, kParam, OnNetFacebookPublish));
	}

	void OnNetFacebookPublish(int result, LitJson.JsonData jsonData)
	{
		XDotsManager.GetInstance().PopWait(this.gameObject, "OnNetFacebookPublish");
		
		if(result != ZGameNet.ZERROR_NONE) {
			return;
		}
		
		try {
			// Inserts a dash after the 4th, 8th and 12th characters only, since i = 15 fails i <
			// 15. Example: a 16-character code ABCDEFGHIJKLMNOP becomes ABCD-EFGH-IJKL-MNOP. A
			// 20-character code becomes ABCD-EFGH-IJKL-MNOPQRST.
			string src = jsonData["recommander"].ToString();
			string formatStr = string.Empty;
			for(int i = 0; i < src.Length; ++i) {
				formatStr += src[i];
				if(i < 15 && (i + 1) % 4 == 0) {
					formatStr += "-";
				}
			}
			Debug.Log(formatStr);
			string description = string.Format("{0}", "블록버스터 리듬액션 게임 STUM!!!  STUM의 음악은 세계최고의 EDM(Electronic Dance Music)음악, 세계최고의 DJ와 Producer들의 음악을 사용하고 있습니다. 가입후 발급된 쿠폰을 입력하시면 보상이 있습니다. " + "쿠폰번호:" + formatStr);
			Dictionary<string, string> kParam = new Dictionary<string, string>(){ { "to", m_selectID }, { "name", "STUM"}, {"description", description}, {"link", ZGameURL.StumDownURL}, {"picture", "http://www.promo.example/PR_image.jpg"} };
			// The dialog is addressed to m_selectID, the id saved when the invite was pressed.
			FacebookAndroid.showDialog("feed", kParam);

		}
		catch(KeyNotFoundException e) {
			Debug.LogException(e);
			ZNativeSDK.ShowAlert("오류", e.ToString(), "OK", string.Empty);
		}
	}

	public void InitFriend(List<string> friendsID, List<string> friendsName)
	{
		// The lists are stored by reference. m_iLastUpdate is not reset here, so rows continue
		// from the current index.
		m_facebookIDs = friendsID;
		m_facebookNames = friendsName;

		UpdateFriendList();
	}
	
	void UpdateFriendList()
	{
		// Deactivated as well as destroyed, because Destroy only takes effect at the end of the
		// frame.
		if(m_MoreItem != null) {
			m_MoreItem.SetActive(false);
			GameObject.Destroy(m_MoreItem);
			m_MoreItem = null;
		}
		
		// Adds at most 20 rows per call. Example with 45 friends: the first call shows 0–19 plus a
		// more row, the second 20–39 plus a more row, and the third 40–44 with no more row.
		for(int i = 0; m_iLastUpdate < m_facebookIDs.Count && i < 20; ++i) {
			GameObject friendItem = GameObject.Instantiate(inviteFriendItemPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			friendItem.transform.parent = this.friendGrid.gameObject.transform;
			friendItem.transform.localPosition = Vector3.zero;
			friendItem.transform.localScale = Vector3.one;
			friendItem.GetComponent<XDotsFacebookFriendItem>().InitItem(m_facebookIDs[m_iLastUpdate], m_facebookNames[m_iLastUpdate], this.gameObject);
			m_iLastUpdate++;
		}
		
		if(m_iLastUpdate < m_facebookIDs.Count) {
			m_MoreItem = GameObject.Instantiate(friendMorePrefab, Vector3.zero, Quaternion.identity) as GameObject;
			m_MoreItem.transform.parent = this.friendGrid.gameObject.transform;
			m_MoreItem.transform.localPosition = Vector3.zero;
			m_MoreItem.transform.localScale = Vector3.one;
			// The button is wired in code to send UpdateFriendList to this object, which loads the
			// next page.
			UIButtonMessage message = m_MoreItem.AddComponent<UIButtonMessage>();
			message.target = this.gameObject;
			message.functionName = "UpdateFriendList";
		}
		
		friendGrid.Reposition();
	}
}
