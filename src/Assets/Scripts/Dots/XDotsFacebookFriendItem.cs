/*
 * One row of the Facebook invite list. InitItem stores the friend's id, shows the name and starts
 * downloading the profile picture from the Graph API. Pressing invite uses SendMessage to pass the
 * stored id to the receiver, under the method name held in functionName.
 */
using UnityEngine;
using System.Collections;

public class XDotsFacebookFriendItem : MonoBehaviour {

	public UITexture imagePhoto;
	public UILabel labelUserName;

	public string functionName = "OnInviteFriend";
	
	private string m_facebookID;
	private GameObject m_receiverObj;
	// Use this for initialization
	void Awake () {
	}
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	void OnDestroy () {
		StopAllCoroutines();
	}
	
	public void InitItem(string facebookID, string userName, GameObject receiver)
	{
		m_facebookID = facebookID;
		labelUserName.text = userName;
		m_receiverObj = receiver;
		// OnDestroy stops this download if the row is destroyed before it finishes.
		StartCoroutine("ReqFacebookPicture");
	}
	
	void OnButtonInvite()
	{
		if(m_receiverObj != null) {
			m_receiverObj.SendMessage(functionName, m_facebookID);
		}
	}
	
	IEnumerator ReqFacebookPicture ()
	{
		string url = string.Format("https://graph.facebook.com/{0}/picture", m_facebookID);
		WWW www = new WWW(url);
		yield return www;
		
		// On error the photo keeps whatever texture it already had, and the error is only logged.
		if(www.error == null) {
			imagePhoto.mainTexture = www.texture;
		}
		else {
			Debug.Log (www.error);
		}
	}
}
