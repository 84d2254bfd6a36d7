/*
 * Shows one notice row with its title, date and new marker. The open button asks the server for
 * the body. The callback fills in the body, grows the background to fit, marks the notice read and
 * tells the panel to refresh its badge. The close button hides the body again.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class XMailboxNoticeItem : MonoBehaviour {
	public GameObject noticeObj;
	public GameObject newNotice = null;
	public UILabel labelTitle = null;
	public UILabel labelDesc = null;
	public UILabel labelDate = null;
	public UISprite spBackFrame = null;

	XMailBoxPanel m_mainPanel = null;

	UITable m_mainTable = null;
	ZNoticeBox m_noticeItem = null;

	/// <summary>
	/// Background height at Awake; the body height is added to it.
	/// </summary>
	private float m_frameHeight = 0.0f;

	// Use this for initialization
	void Awake () {
		// Body stays hidden until the server reply is handled.
		noticeObj.SetActive(false);

		m_frameHeight = spBackFrame.transform.localScale.y;
	}
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void InitNoticeItem( XMailBoxPanel panel, UITable table, ZNoticeBox noticeItem ) {
		m_mainPanel = panel;

		m_mainTable = table;

		m_noticeItem = noticeItem;

		labelTitle.text = m_noticeItem.title;
		labelDate.text = m_noticeItem.postDate;

		newNotice.SetActive(m_noticeItem.isNewMail);
	}

	void OnButtonOpen() {
		XMainManager.instance.PushWait( gameObject, "NoticeReadURL" );
		
		Dictionary<string, string> parameters = new Dictionary<string, string>{
			{"noticeid", m_noticeItem.id.ToString()}
		};
		
		StartCoroutine( ZGameNet.ReqServer( ZGameURL.NoticeReadURL, parameters, OnNetNoticeRead ) );
	}

	void OnButtonClose() {
		noticeObj.SetActive(false);
		m_mainTable.Reposition();
	}

	void OnNetNoticeRead( int result, JsonData jsonData ) {
		// Popped before the result check, so failed requests also clear the wait marker.
		XMainManager.instance.PopWait( gameObject, "NoticeReadURL" );
		
		if( result != ZGameNet.ZERROR_NONE ) {
			return;
		}

		try {
			labelDesc.text = jsonData["notice"].ToString();

			Vector2 descSize = labelDesc.relativeSize;

			Vector3 backSize = spBackFrame.transform.localScale;
			// Adds the body height in pixels (relative size times scale), e.g. base 60 plus 3 × 20
			// gives 120.
			backSize.y = m_frameHeight + descSize.y * labelDesc.transform.localScale.y;
			spBackFrame.transform.localScale = backSize;

			newNotice.SetActive(false);
			ZNoticeBox.SetRead( m_noticeItem.id );
			m_mainPanel.OnUpdateNotice();
		} catch( KeyNotFoundException e ) {
			labelDesc.text = labelTitle.text;
			Debug.LogException( e );
		}

		noticeObj.SetActive(true);
		m_mainTable.Reposition();
	}
}
