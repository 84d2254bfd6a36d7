/*
 * Screen for changing the account email and resending the verification mail. Each time it is
 * enabled it clears the inputs and requests account info. The reply fills the current email label
 * and shows either the resend button or the verified marker. Every request pushes a wait on this
 * object before its coroutine starts, and its callback pops that wait first. Escape only works
 * while no wait is pending, and the change and resend callbacks close the screen whatever the
 * result.
 */
using UnityEngine;
using System.Collections.Generic;

public class XDotsChangeEmail : XDots {
	public UILabel labelUserEmail;
	public GameObject sendVerifyButton;
	public GameObject completeVerifyObj;
	public UIInput inputNewEmail;
	public UIInput inputReEmail;
	public UIInput inputPassword;

	// Use this for initialization
	void Awake() {
		// Both start hidden; only OnNetAccountInfo turns either of them on, once the account reply
		// is known.
		sendVerifyButton.SetActive(false);
		completeVerifyObj.SetActive(false);
	}
	
	// Use this for initialization
	void Start() {
	}

	void OnEnable()
	{
		// Reset on every enable, not only on first open, so a reopened screen starts blank.
		inputNewEmail.text = string.Empty;
		inputReEmail.text = string.Empty;
		inputPassword.text = string.Empty;
		inputPassword.label.password = false;
		UpdateEmailVerify();
	}

	void OnDisable()
	{
		// Stops the request coroutines started from this behaviour when the screen is hidden.
		base.CancelInvoke();
		base.StopAllCoroutines();
	}

	// Update is called once per frame
	void Update() {
		// Escape acts as Back only while the manager has no wait pending, so the screen is not
		// closed while a request is in flight.
		if(Input.GetKeyDown(KeyCode.Escape) && XDotsManager.GetInstance().inputWait.isWait == false) {
			OnButtonBack();
		}
	}
	
	void OnButtonBack()
	{
		XDotsManager.GetInstance().CloseDots(base.gameObject);
	}

	void OnButtonVerify()
	{
		XDotsManager.GetInstance().PushWait(base.gameObject, string.Empty); // PopWait in OnNetEmailResend
		// The resend is keyed only by the player's uid; nothing typed on the screen is sent.
		Dictionary<string, string> kParam = new Dictionary<string, string>(){ { "useruid", ZGameApp.Player.uid.ToString() } };
		base.StartCoroutine(ZGameNet.ReqServer(ZGameURL.EmailcertResendURL, kParam, OnNetEmailResend));
	}
	
	void OnButtonChange()
	{
		// Checks stop at the first failure, each with its own alert, in this order: new email
		// empty, repeat empty, new email format, password empty, then the two emails differing.
		// Only the first email goes through CheckEmail; the equality check covers the repeat.
		if(string.IsNullOrEmpty(inputNewEmail.text)) {
			ZNativeSDK.ShowAlert("DOTS", "이메일을 입력하세요.", "확인", string.Empty);
			return;
		}
		
		if(string.IsNullOrEmpty(inputReEmail.text)) {
			ZNativeSDK.ShowAlert("DOTS", "이메일을 다시한번 입력하세요", "확인", string.Empty);
			return;
		}

		if (ZGameUtils.CheckEmail(inputNewEmail.text) == false)
		{
			ZNativeSDK.ShowAlert("DOTS", "올바른 이메일 형식이 아닙니다.\n다시 입력해 주세요.", "확인", string.Empty);
			return;
		}
		
		if(string.IsNullOrEmpty(inputPassword.text)) {
			ZNativeSDK.ShowAlert("DOTS", "DOT 계정 비밀번호를 입력해주세요.", "확인", string.Empty);
			return;
		}
		
		if(inputNewEmail.text != inputReEmail.text) {
			ZNativeSDK.ShowAlert("DOTS", "이메일이 일치하지 않습니다", "확인", string.Empty);
			return;
		}
		XDotsManager.GetInstance().PushWait(base.gameObject, string.Empty); // PopWait in OnNetChangeEmail
		// Both email fields are sent, though by this point they are already known to be equal.
		Dictionary<string, string> kParam = new Dictionary<string, string>(){ { "email1", inputNewEmail.text }, {"email2", inputReEmail.text }, {"passwd", inputPassword.text } };
		StartCoroutine(ZGameNet.ReqServer(ZGameURL.ChangeEmailURL, kParam, OnNetChangeEmail));
	}

	void UpdateEmailVerify()
	{
		XDotsManager.GetInstance().PushWait(base.gameObject, string.Empty); // PopWait in OnNetAccountInfo
		Dictionary<string, string> kParam = new Dictionary<string, string>(){ { "useruid", ZGameApp.Player.uid.ToString() } };
		StartCoroutine(ZGameNet.ReqServer(ZGameURL.DotsAccountInfoURL, kParam, OnNetAccountInfo));
	}

	void OnNetAccountInfo(int result, LitJson.JsonData jsonData)
	{
		// Popped before the result check, so the wait from UpdateEmailVerify is released on
		// failure as well.
		XDotsManager.GetInstance().PopWait(base.gameObject, string.Empty);
		if(result != ZGameNet.ZERROR_NONE) {
			return;
		}
		
		try {
			// The user array is read by position: index 4 is the email and index 5 the
			// verification flag. Example: a flag of "1" shows the verified marker and hides
			// resend. Any other flag hides the marker and shows resend only if index 4 is
			// non-null.
			if(jsonData["user"][4] != null) {
				this.labelUserEmail.text = jsonData["user"][4].ToString();
			}
			if(jsonData["user"][5].ToString() == "1") {
				sendVerifyButton.SetActive(false);
				completeVerifyObj.SetActive(true);
			} else {
				if(jsonData["user"][4] != null) {
					sendVerifyButton.SetActive(true);
				}
				else {
					sendVerifyButton.SetActive(false);
				}
				completeVerifyObj.SetActive(false);
			}
		}
		catch(KeyNotFoundException e) {
			Debug.LogException(e);
			ZNativeSDK.ShowAlert("오류", e.ToString(), "OK", string.Empty);
		}
	}

	void OnNetChangeEmail(int result, LitJson.JsonData jsonData)
	{
		XDotsManager.GetInstance().PopWait(base.gameObject, string.Empty);

		switch (result) {
		case ZGameNet.ZERROR_NONE:
			ZNativeSDK.ShowAlert("DOTS", "등록하신 이메일로 인증 요청메일이 발송되었습니다.\n이메일을 확인하시고 인증하기를 클릭해 주세요.\n이메일 확인이 되지 않는 경우 스팸편지함을 다시 한번 확인해 주시기 바랍니다", "확인", string.Empty);
			// On success the label takes the typed address at once, without a new account-info
			// request.
			labelUserEmail.text = inputNewEmail.text;
			break;
		default:
			ZNativeSDK.ShowAlert("DOTS", "입력된 정보가 잘못되었습니다.\n다시 확인해 주세요.", "확인", string.Empty);
			break;
		}
		// Runs after both outcomes, so a rejected change also closes the screen and must be
		// reopened to retry.
		OnButtonBack();
	}

	void OnNetEmailResend(int result, LitJson.JsonData jsonData)
	{
		XDotsManager.GetInstance().PopWait(base.gameObject, string.Empty);

		switch (result) {
		case ZGameNet.ZERROR_NONE:
			ZNativeSDK.ShowAlert("STUM", "등록하신 이메일로 인증 요청메일이 발송되었습니다.\n이메일을 확인하시고 인증하기를 클릭해 주세요.\n이메일 확인이 되지 않는 경우 스팸편지함을 다시 한번 확인해 주시기 바랍니다.", "확인", string.Empty);
			break;
		default:
			break;
		}
		// The screen closes after a resend too; a failed resend closes it without any alert.
		OnButtonBack();
	}

}
