/*
 * Runs the mailbox panel, with a notice tab and a gift tab. On enable it builds a row for each
 * stored notice and gift mail and shows badges with the new counts. On disable it marks all gifts
 * read and destroys the rows, so each opening rebuilds them from current data. To claim a gift, a
 * gift row calls OnItemClick, which remembers the row, shows a wait marker and sends the request.
 * OnNetMailBoxConfirm then adds the received items and removes the mail and its row. Notice rows
 * call OnUpdateNotice after they are read.
 */
using UnityEngine;
using LitJson;
using System.Collections.Generic;

public class XMailBoxPanel : MonoBehaviour {
	public GameObject noticeItemPrefab = null;
	public GameObject giftItemPrefab = null;
	public GameObject noticeObj = null;
	public GameObject giftObj = null;
	public UITable noticeTable = null;
	public UITable giftTable = null;
	public XMainTopInfo mainTopInfo = null;
	public GameObject noticeAlramObj = null;
	public GameObject giftAlramObj = null;
	public UILabel labelNoticeAlramCount = null;
	public UILabel labelGiftAlramCount = null;

	/// <summary>
	/// The gift row whose claim request is pending. A second click before the reply arrives
	/// replaces it.
	/// </summary>
	XMailboxGiftItem m_confirmItem = null;

	/// <summary>
	/// Rows created in OnEnable and destroyed in OnDisable.
	/// </summary>
	List<GameObject> m_noticeList = new List<GameObject>();
	List<GameObject> m_giftList = new List<GameObject>();

	// Use this for initialization
	void Awake () {
		// Badges stay hidden until OnEnable counts the new entries.
		noticeAlramObj.SetActive(false);
		giftAlramObj.SetActive(false);
	}
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void OnEnable() {
		int noticeNewCount = ZNoticeBox.GetNewCount();
		if( noticeNewCount > 0 ) {
			noticeAlramObj.SetActive(true);
			labelNoticeAlramCount.text = noticeNewCount.ToString();
		} else {
			noticeAlramObj.SetActive(false);
		}

		// Numbers row names with ten-digit zero padding, e.g. the first becomes "notice
		// 0000000001", so names sort as strings in creation order.
		int boardSeq = 1;

		// Rows are created in the dictionary's enumeration order.
		for( Dictionary<int, ZNoticeBox>.Enumerator it = ZNoticeBox.GetEnumerator(); it.MoveNext(); ) { KeyValuePair<int, ZNoticeBox> item = it.Current;
			ZNoticeBox noticeItem = item.Value;

			GameObject itemObj = GameObject.Instantiate( noticeItemPrefab, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity ) as GameObject;
			itemObj.name = string.Format("notice {0:D10}", boardSeq++ );
			itemObj.transform.parent = noticeTable.transform;
			itemObj.transform.localPosition = Vector3.zero;
			itemObj.transform.localScale = Vector3.one;
			itemObj.GetComponent<XMailboxNoticeItem>().InitNoticeItem( this, noticeTable, noticeItem );
			m_noticeList.Add( itemObj );
		}

		noticeTable.Reposition();

		int giftNewCount = ZMailBox.GetNewCount();
		if( giftNewCount > 0 ) {
			giftAlramObj.SetActive(true);
			labelGiftAlramCount.text = giftNewCount.ToString();
		} else {
			giftAlramObj.SetActive(false);
		}

		boardSeq = 1;

		for( Dictionary<int, ZMailBox>.Enumerator it = ZMailBox.GetEnumerator(); it.MoveNext(); ) { KeyValuePair<int, ZMailBox> item = it.Current;
			ZMailBox mailItem = item.Value;

			GameObject itemObj = GameObject.Instantiate( giftItemPrefab, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity ) as GameObject;
			itemObj.name = string.Format("notice {0:D10}", boardSeq++ );
			itemObj.transform.parent = giftTable.transform;
			itemObj.transform.localPosition = Vector3.zero;
			itemObj.transform.localScale = Vector3.one;
			itemObj.GetComponent<XMailboxGiftItem>().InitGiftItem( this, mailItem );
			m_giftList.Add( itemObj );
		}

		giftTable.Reposition();
	}

	void OnDisable() {
		// Closing the panel marks every gift mail read and refreshes the top info, so the gift
		// count drops.
		ZMailBox.SetAllRead();
		mainTopInfo.UpdateInfo();
		
		foreach( GameObject itemObj in m_noticeList ) {
			Destroy( itemObj );
		}
		m_noticeList.Clear();

		foreach( GameObject itemObj in m_giftList ) {
			Destroy( itemObj );
		}
		m_giftList.Clear();

		noticeTable.Reposition();
		giftTable.Reposition();

		noticeAlramObj.SetActive(false);
		giftAlramObj.SetActive(false);

	}

	/// <summary>
	/// Tab toggle handler: shows or hides the notice content and relays out its table.
	/// </summary>
	void OnCheckNotice( bool bCheck ) {
		noticeObj.SetActive(bCheck);
		noticeTable.Reposition();
	}

	void OnCheckGift( bool bCheck ) {
		giftObj.SetActive(bCheck);
		giftTable.Reposition();
	}

	public void OnUpdateNotice() {
		int noticeNewCount = ZNoticeBox.GetNewCount();
		if( noticeNewCount > 0 ) {
			noticeAlramObj.SetActive(true);
			labelNoticeAlramCount.text = noticeNewCount.ToString();
		} else {
			noticeAlramObj.SetActive(false);
		}

		mainTopInfo.UpdateInfo();
	}

	public void OnItemClick( XMailboxGiftItem mailItem ) {
		m_confirmItem = mailItem;

		// The wait key must match the PopWait in OnNetMailBoxConfirm.
		XMainManager.instance.PushWait( gameObject, "MailBoxConfirmURL");

		Dictionary<string, string> parameters = new Dictionary<string, string>{
			{"mailid", m_confirmItem.maildID.ToString()}
		};

		StartCoroutine( ZGameNet.ReqServer( ZGameURL.MailBoxConfirmURL, parameters, OnNetMailBoxConfirm ) );
	}

	void OnNetMailBoxConfirm( int result, JsonData jsonData ) {
		// Popped before the result check, so failed requests also clear the wait marker.
		XMainManager.instance.PopWait( gameObject, "MailBoxConfirmURL");
		
		if( result != ZGameNet.ZERROR_NONE ) {
			return;
		}

		try {
			if( m_confirmItem != null ) {
				// With expire set to 1 a message box is shown and no items are added, but the mail
				// is still removed below.
				if( int.Parse(jsonData["expire"].ToString()) == 1 ) {
					XMainManager.instance.MessageBox("아이템 수신 가능 경과일이 지났습니다.", "확인", null, null );
				} else {
					// Each "items" entry is an [itemId, count] pair, e.g. [3, 500] calls
					// AddItem(3, 500).
					for( int i=0; i<jsonData["items"].Count; i++ ) {
						ZGameApp.Player.AddItem( int.Parse( jsonData["items"][i][0].ToString()), int.Parse( jsonData["items"][i][1].ToString()) );
					}
				}

				XMainManager.instance.PlaySound(XMainManager.SND.ITEM_BUY);

				ZMailBox.Remove( m_confirmItem.maildID );
				// Removed from the list before destruction so OnDisable does not destroy it a
				// second time.
				m_giftList.Remove( m_confirmItem.gameObject );
				Destroy( m_confirmItem.gameObject );
				m_confirmItem = null;

				int giftNewCount = ZMailBox.GetNewCount();
				if( giftNewCount > 0 ) {
					giftAlramObj.SetActive(true);
					labelGiftAlramCount.text = giftNewCount.ToString();
				} else {
					giftAlramObj.SetActive(false);
				}

				// Repositioning is delayed 0.1 s because Destroy takes effect only at the end of
				// the frame, and the removed row would otherwise still count in the layout.
				Invoke("UpdateTable", 0.1f);

				mainTopInfo.UpdateInfo();
			} else {
				Debug.LogError("Invalid mail item");
			}
		} catch( KeyNotFoundException e ) {
			Debug.LogException( e );
		}
	}

	void UpdateTable() {
		giftTable.Reposition();
	}
}
