/*
 * Shows one contact's name and phone number in a list item; its invite button opens the native SMS
 * composer with a fixed invitation message.
 */
using UnityEngine;
using Prime31;

public class XDotsInvitePhoneFriendItem : MonoBehaviour
{
	public UILabel 			labelName;
	public UILabel 			labelPhoneNumber;

	int						m_uid;
	string					m_userStatus;

	void Awake()	{}
	void Start()	{}
	void Update()	{}

	public void InitItem(string name, string phoneNumber)
	{
		labelName.text = name;
		labelPhoneNumber.text = phoneNumber;
	}

	void OnButtonInvite()
	{
		string mesg = "STUM 으로 당신을 초대합니다. http://www.invite-service.example/form/register.php";
		// The recipient is read back from the label, so it is whatever InitItem last set.
		ZNativeSDK.SMSComposer(mesg, labelPhoneNumber.text);
	}
}
