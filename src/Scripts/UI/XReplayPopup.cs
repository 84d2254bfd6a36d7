/*
 * Init stores the user and music IDs and fills both labels from the configured replay cost and the
 * given name; OnButtonReplay later hands those stored IDs to the main manager's replay loader and
 * hides the popup, so Init must run first.
 */
using UnityEngine;

public class XReplayPopup : MonoBehaviour {

	public UILabel labelCost;
	public UILabel labelUserName;

	private int m_userID;
	private int m_musicID;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void Init( int userID, int musicID, string userName )
	{
		m_userID = userID;
		m_musicID = musicID;

		labelCost.text = string.Format( "[FF8800]{0} 골드[FFFFFF]를 사용하여", ZGameApp.ReplayCost );
		labelUserName.text = string.Format( "{0} 님의 게임을 \n재생하시겠습니까 ?", userName );

	}

	private void OnButtonReplay()
	{
		XMainManager.instance.LoadReplayData( m_userID, m_musicID );
		gameObject.SetActive( false );
	}
}
