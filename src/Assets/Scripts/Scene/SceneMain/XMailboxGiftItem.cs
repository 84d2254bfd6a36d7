/*
 * Shows one gift mail row. InitGiftItem fills the title and description by mail type, the icon by
 * item ID and the item count. If the expiry date parses, it starts a countdown that ticks once a
 * second. The claim button hands the row to the panel, which reads maildID to send the request.
 */
using UnityEngine;
using LitJson;

public class XMailboxGiftItem : MonoBehaviour {
	public UILabel labelTitle;
	public UILabel labelDesc;
	public UILabel labelRemoveDate;
	public UILabel labelItemCount;
	public UISprite spItemIcon;

	public GameObject newMailObj;

	private XMailBoxPanel m_mailBoxPanel;
	private ZMailBox m_mailItem;

	private System.DateTime m_expireDate;

	/// <summary>
	/// Returns 0 before InitGiftItem has run.
	/// </summary>
	public int maildID { get { return (m_mailItem != null) ? m_mailItem.id : 0; } }

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void InitGiftItem( XMailBoxPanel panel, ZMailBox mailItem ) {
		m_mailBoxPanel = panel;
		m_mailItem = mailItem;

		// Types other than 1 and 2 keep the prefab's title and description.
		switch( m_mailItem.type ) {
		case 1:
			labelTitle.text = "출석 보상 선물 도착";
			labelDesc.text = string.Format("{0}일차 연속 출석을 했습니다.", m_mailItem.outcome);
			break;
		case 2:
			labelTitle.text = "추천인 보상 선물 도착";
			labelDesc.text = string.Format("\"{0}\" 님께서 {1}레벨을 달성하셨습니다.", m_mailItem.sendName, m_mailItem.outcome);
			break;
		}

		try {
			if(!string.IsNullOrEmpty( m_mailItem.expireData ) ) {
				Debug.Log( m_mailItem.expireData );
				m_expireDate = System.DateTime.Parse( m_mailItem.expireData );
				// Runs immediately, then once every second.
				InvokeRepeating("UpdateExpireDate", 0.0f, 1.0f );
			} else {
				labelRemoveDate.text = "-";
			}
		} catch( System.FormatException e ) {
			Debug.LogException( e );

			labelRemoveDate.text = "-";
		}

		newMailObj.SetActive( m_mailItem.isNewMail );

		switch( m_mailItem.itemID ) {
		case ZPlayer.ITEM_CRYSTAL:
			spItemIcon.spriteName = "main_option_shop_Cristal";
			spItemIcon.transform.localScale = new Vector3( 80, 80, 1 );
			break;

		case ZPlayer.ITEM_ENERGY:
			spItemIcon.spriteName = "main_Energy";
			spItemIcon.transform.localScale = new Vector3( 50, 80, 1 );
			break;

		case ZPlayer.ITEM_GOLD:
			spItemIcon.spriteName = "main_Gold";
			spItemIcon.transform.localScale = new Vector3( 80, 80, 1 );
			break;
		}


		// N0 adds digit grouping, e.g. 12000 becomes "x12,000" in cultures that use commas.
		labelItemCount.text = string.Format("x{0:N0}", m_mailItem.itemCount );
	}

	void UpdateExpireDate() {
		System.TimeSpan subDate = m_expireDate - System.DateTime.Now;

		// When a day or more remains, or an hour or more, the text is written once and the timer
		// stops; e.g. 2.7 days shows 2 days and is not updated again. Under an hour it keeps
		// updating every second.
		if( subDate.TotalDays >= 1.0f ) {
			labelRemoveDate.text = string.Format("{0}일 남았습니다.", (int)subDate.TotalDays );
			CancelInvoke("UpdateExpireDate");
		} else if( subDate.TotalHours >= 1.0f ) {
			labelRemoveDate.text = string.Format("{0}시간 남았습니다.", (int)subDate.TotalHours );
			CancelInvoke("UpdateExpireDate");
		} else if( subDate.TotalMinutes >= 1.0f ) {
			labelRemoveDate.text = string.Format("{0}분 남았습니다.", (int)subDate.TotalMinutes );
		} else if( subDate.TotalSeconds >= 1.0f ) {
			labelRemoveDate.text = string.Format("{0}초 남았습니다.", (int)subDate.TotalSeconds );
		} else {
			// Past the expiry time the timer keeps running and rewrites this text each second.
			labelRemoveDate.text = string.Format("사용 기한이 만료되었습니다.");
		}
	}

	void OnButtonGetItem() {
		m_mailBoxPanel.OnItemClick( this );
	}
}
