/*
 * Shows a daily attendance reward panel. Each item displays the reward configured for its day. The
 * panel marks the days already attended, then after a short delay animates today's item and writes
 * a reward description. InitPanel must be called with the day, reward type and count; AttendEffect
 * runs 0.7 seconds later and uses what InitPanel stored.
 */
using UnityEngine;

public class XAttendItem : MonoBehaviour
{
	public int attendDay = 0;

	public UILabel labelCount = null;
	public UISprite spriteItem = null;
	public TweenColor tweenColor = null;
	public TweenScale tweenScale = null;

	public GameObject checkObj = null;

	private void Awake()
	{
		checkObj.SetActive( false );
	}


	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{

	}

	/// <summary>
	/// Looks up its day in ZAttendTable each time it is enabled. Crystal and gold use a 96 by 96
	/// sprite scale and energy uses 59 by 100; unknown reward types or days are only logged.
	/// </summary>
	private void OnEnable()
	{
		var attendData = ZAttendTable.Find( attendDay );

		if( attendData != null ) {

			switch( attendData.itemID ) {
				case ZPlayer.ITEM_CRYSTAL:
					spriteItem.spriteName = "main_option_shop_Cristal";
					spriteItem.gameObject.transform.localScale = new Vector3( 96, 96, 1 );
					break;
				case ZPlayer.ITEM_ENERGY:
					spriteItem.spriteName = "main_Energy";
					spriteItem.gameObject.transform.localScale = new Vector3( 59, 100, 1 );
					break;
				case ZPlayer.ITEM_GOLD:
					spriteItem.spriteName = "main_Gold";
					spriteItem.gameObject.transform.localScale = new Vector3( 96, 96, 1 );
					break;
				default:
					Debug.LogError( "Invalid attend itemID" );
					break;
			}

			labelCount.text = "X " + attendData.quantity;
		}
		else {
			Debug.LogError( "Invalid attend id" );
		}
	}

	public void SetAttendCheck( bool bCheck )
	{
		checkObj.SetActive( bCheck );
	}

	public void SetAttendToday()
	{
		checkObj.SetActive( true );
		tweenColor.enabled = true;
		tweenColor.Play( true );
		tweenScale.enabled = true;
		tweenScale.Play( true );
	}

}

public class XAttendPanel : MonoBehaviour
{
	public UILabel labelDesc = null;

	public XAttendItem[] attendItems = null;

	public AudioClip openSound = null;
	public AudioClip attendSound = null;

	XAttendItem m_todayItem = null;
	int m_attendID = 0;
	int m_itemID = 0;
	int m_itemCount = 0;

	private void Awake()
	{
	}

	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{

	}

	void OnDisable()
	{
		m_todayItem = null;
		m_itemID = 0;
		m_itemCount = 0;
	}

	/// <summary>
	/// Only days 1 through 10 are processed. For example, day 3 checks the items for days 1 and 2,
	/// remembers the day 3 item and schedules its effect, while an out-of-range day only plays the
	/// open sound.
	/// </summary>
	public void InitPanel( int attendID, int itemID, int count )
	{
		if( attendID >= 1 && attendID <= 10 ) {
			foreach( var item in attendItems ) {
				if( item.attendDay < attendID ) {
					item.SetAttendCheck( true );
				}
				if( item.attendDay == attendID ) {
					m_todayItem = item;
				}
			}

			m_attendID = attendID;
			m_itemID = itemID;
			m_itemCount = count;

			Invoke( "AttendEffect", 0.7f );
		}

		NGUITools.PlaySound( openSound );
	}

	void AttendEffect()
	{
		if( m_todayItem != null ) {
			m_todayItem.SetAttendToday();
			NGUITools.PlaySound( attendSound );

			// Days after the first use the consecutive-attendance wording.
			if( m_attendID > 1 ) {
				labelDesc.text = "연속출석 ";
			}
			else {
				labelDesc.text = "출석 ";
			}

			switch( m_itemID ) {
				case ZPlayer.ITEM_CRYSTAL:
					labelDesc.text += string.Format( "보상으로 [44FFFF]크리스탈 {0}개[FFFFFF]가 수신함에 지급 되었습니다.", m_itemCount );
					break;
				case ZPlayer.ITEM_ENERGY:
					labelDesc.text += string.Format( "보상으로 [00BBFF]에너지 드링크 {0}개[FFFFFF]가 수신함에 지급 되었습니다.", m_itemCount );
					break;
				case ZPlayer.ITEM_GOLD:
					labelDesc.text += string.Format( "보상으로 [FF9900]{0} 골드[FFFFFF] 가 수신함에 지급 되었습니다.", m_itemCount );
					break;
				default:
					Debug.LogError( "Invalid attend itemID" );
					break;
			}

			// Cleared so the effect plays only once per InitPanel call.
			m_todayItem = null;
		}
	}

}
