/*
 * Shows one user's friends in a table, adding at most ten entries per call and appending a "more"
 * entry while entries remain. A caller picks an InitFriend overload, with bare uids or with uid,
 * name and status records; both feed UpdateFriendList, which keeps its place in m_iLastUpdate
 * between batches. On the local player's own list, uids no longer counted as friends are skipped
 * when built and hidden again on re-enable.
 */
using UnityEngine;
using System.Collections.Generic;

public class XDotsFriends : XDots
{
	public GameObject 		friendItemPrefab;
	public GameObject 		friendMorePrefab;

	public UILabel 			labelTitle;
	public UITable 			friendGrid;

	public UILabel 			labelNoData;

	List<GameObject>		m_friendList = new List<GameObject>();

	int m_userID;
	bool m_bInit;
	List<int> 			m_friendsID;				// 상대방 uid 목록.
	List<UserFriendData> 	m_friendsData;
	/// <summary>
	/// Index of the next source entry to show; it carries over between batches so each "more" click
	/// resumes where the last batch stopped.
	/// </summary>
	int 					m_iLastUpdate;
	/// <summary>
	/// The current "more" entry, or null once every entry has been shown.
	/// </summary>
	GameObject				m_MoreItem;

	//=========================================================================
	void Awake ()
	{
		m_userID = 0;
		m_bInit = false;
	}

	//=========================================================================
	void Start ()
	{
	}

	void OnEnable()
	{
		// Only after a first build and only on the player's own list: entries whose uid is no
		// longer a friend are deactivated rather than destroyed, then the table is laid out again.
		if(m_bInit && m_userID == ZGameApp.Player.uid)
		{
			foreach(GameObject go in m_friendList)
			{
				if(!ZGameApp.Player.isFriend(go.GetComponent<XDotsFriendItem>().userID))
				{
					go.SetActive(false);
				}
			}
			friendGrid.Reposition();

			return;
		}
	}

	//=========================================================================
	void Update ()
	{
		if(Input.GetKeyDown(KeyCode.Escape) && (XDotsManager.GetInstance().inputWait.isWait != true))
		{
			OnButtonBack();
		}
	}

	//=========================================================================
	void OnDestroy ()
	{
		StopAllCoroutines();
	}

	public void InitFriend(string title, int userID, List<int> friendsID)
	{
		labelTitle.text = title;

		m_userID = userID;
		
		m_friendsID = friendsID;

		labelNoData.gameObject.SetActive(friendsID.Count == 0);

		UpdateFriendList();
	}

	public void InitFriend(string title, int userID, List<UserFriendData> friends)
	{
		labelTitle.text = title;
		
		m_userID = userID;
		
		m_friendsData = friends;

		labelNoData.gameObject.SetActive(friends.Count == 0);

		UpdateFriendList();
	}

	/// <summary>
	/// Called by both InitFriend overloads and, through the "more" entry's button message, by name,
	/// so renaming it breaks that button.
	/// </summary>
	void UpdateFriendList()
	{
		// The old "more" entry goes first so any new one lands after the items added below.
		if(m_MoreItem != null)
		{
			m_MoreItem.SetActive(false);
			Destroy (m_MoreItem);
			m_MoreItem = null;
		}

		// 대상 유저의 친구수.
		int count = 0;

		// 대상 유저의 uid 목록을 가지고 있는 경우.
		if(m_friendsID != null)
		{
			count = m_friendsID.Count;

			// When m_friendsID is set it takes priority over m_friendsData.
			for(int i = 0; (m_iLastUpdate < count)&& (i < 10); ++i) 
			{
				// 본인 uid 를 확인하는 경우에는 차단 친구를 보여주지 않는다.
				if((m_userID == ZGameApp.Player.uid)
				   && !ZGameApp.Player.isFriend(m_friendsID[m_iLastUpdate]))
				{
					++m_iLastUpdate;
					// Undoing the loop step keeps skipped uids out of the ten; with 3 non-friends
					// among the first 13 uids, one batch still adds 10 items and leaves
					// m_iLastUpdate at 13.
					--i;
					continue;
				}

				GameObject newFriend = Instantiate(friendItemPrefab, Vector3.zero, Quaternion.identity) as GameObject;
				newFriend.transform.parent = friendGrid.gameObject.transform;
				newFriend.transform.localPosition = Vector3.zero;
				newFriend.transform.localScale = Vector3.one;

				newFriend.GetComponent<XDotsFriendItem>().InitItem(m_friendsID[m_iLastUpdate]);

				m_friendList.Add(newFriend);
				
				++m_iLastUpdate;
			}
		}
		// 대상 유저의 닉네임, 상태메세지 목록을 가지고 있는 경우.
		else if(m_friendsData != null)
		{
			count = m_friendsData.Count;
			
			for(int i = 0; (m_iLastUpdate < count)&& (i < 10); ++i) 
			{
				// 본인 uid 를 확인하는 경우에는 차단 친구를 보여주지 않는다.
				if((m_userID == ZGameApp.Player.uid)
				   && !ZGameApp.Player.isFriend(m_friendsData[m_iLastUpdate].uid))
				{
					++m_iLastUpdate;
					--i;
					continue;
				}

				GameObject newFriend = Instantiate(friendItemPrefab, Vector3.zero, Quaternion.identity) as GameObject;
				newFriend.transform.parent = friendGrid.gameObject.transform;
				newFriend.transform.localPosition = Vector3.zero;
				newFriend.transform.localScale = Vector3.one;
				
				newFriend.GetComponent<XDotsFriendItem>().InitItem(m_friendsData[m_iLastUpdate].uid, 
				                                                   m_friendsData[m_iLastUpdate].name, 
				                                                   m_friendsData[m_iLastUpdate].status);

				m_friendList.Add(newFriend);

				++m_iLastUpdate;
			}
		}

		// With 25 entries and none skipped, m_iLastUpdate is 10 after the first batch, so a "more"
		// entry is added; after the third it is 25 and none is.
		if(m_iLastUpdate < count)
		{
			m_MoreItem = Instantiate(friendMorePrefab, Vector3.zero, Quaternion.identity) as GameObject;
			m_MoreItem.transform.parent = friendGrid.gameObject.transform;
			m_MoreItem.transform.localPosition = Vector3.zero;
			m_MoreItem.transform.localScale = Vector3.one;
			
			UIButtonMessage messaageEvent = m_MoreItem.AddComponent<UIButtonMessage>();
			messaageEvent.target = this.gameObject;
			messaageEvent.functionName = "UpdateFriendList";
		}

		m_bInit = true;

		friendGrid.Reposition();
	}
	#region Event Handler

	//=========================================================================
	void OnButtonBack ()
	{
		XDotsManager.GetInstance().CloseDots(this.gameObject);
	}
	
	#endregion
	//=========================================================================
}
