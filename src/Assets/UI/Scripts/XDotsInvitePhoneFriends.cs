/*
 * Builds a paged list of phone contacts to invite inside a UITable. InitFriend stores the name
 * list and optional phone list, then draws the first page of up to ten items. While names remain,
 * a "more" item is added whose button calls UpdateFriendList again for the next page.
 * m_iLastUpdate is the cursor into both lists across pages. Escape closes the dialog unless input
 * is blocked.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class XDotsInvitePhoneFriends : XDots
{
	public GameObject 		friendItemPrefab;
	public GameObject 		friendMorePrefab;

	public UILabel 			labelTitle;
	public UITable 			friendGrid;

	List<string> 			m_friendsName;				// 상대방의 닉네임 목록.
	List<string> 			m_friendsPhone;				// 상대방의 전화번호 목록.

	/// <summary>
	/// Index of the next name to turn into an item; it only grows.
	/// </summary>
	int 					m_iLastUpdate;
	GameObject				m_MoreItem;

	//=========================================================================
	void Awake ()
	{
	}

	//=========================================================================
	void Start ()
	{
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

	public void InitFriend(string title, List<string> friendsName, List<string> friendsPhone = null)
	{
		labelTitle.text = title;
		
		m_friendsName = friendsName;
		m_friendsPhone = friendsPhone;
		
		UpdateFriendList();
	}

	void UpdateFriendList()
	{
		// The old "more" item is removed first, so only one exists and it ends up after the newly
		// added items.
		if(m_MoreItem != null)
		{
			m_MoreItem.SetActive(false);
			Destroy (m_MoreItem);
			m_MoreItem = null;
		}
		
		// 친구 이름 목록과 전화번호 목록으로 항목을 만든다.
		for(int i = 0; (m_iLastUpdate < m_friendsName.Count)&& (i < 10); ++i) 
		{
			GameObject newFriend = Instantiate(friendItemPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			newFriend.transform.parent = friendGrid.gameObject.transform;
			newFriend.transform.localPosition = Vector3.zero;
			newFriend.transform.localScale = Vector3.one;
			
			// With no phone list, items get an empty number; otherwise the phone list must be at
			// least as long as the name list.
			newFriend.GetComponent<XDotsInvitePhoneFriendItem>().InitItem(m_friendsName[m_iLastUpdate], 
			                                                              m_friendsPhone != null ? m_friendsPhone[m_iLastUpdate] : string.Empty);
			
			++m_iLastUpdate;
		}
		
		// Example: 25 names give pages 0–9, 10–19 and 20–24, and only the first two pages end with
		// a "more" item.
		if(m_iLastUpdate < m_friendsName.Count)
		{
			m_MoreItem = Instantiate(friendMorePrefab, Vector3.zero, Quaternion.identity) as GameObject;
			m_MoreItem.transform.parent = friendGrid.gameObject.transform;
			m_MoreItem.transform.localPosition = Vector3.zero;
			m_MoreItem.transform.localScale = Vector3.one;
			
			// UIButtonMessage calls UpdateFriendList on this object by name, so renaming that
			// method stops the "more" button from working.
			UIButtonMessage messaageEvent = m_MoreItem.AddComponent<UIButtonMessage>();
			messaageEvent.target = this.gameObject;
			messaageEvent.functionName = "UpdateFriendList";
		}
		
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
