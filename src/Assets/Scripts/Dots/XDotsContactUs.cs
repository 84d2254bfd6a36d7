/*
 * Inquiry form that checks a reply email and a message body, posts both to the inquiry URL and
 * then closes itself through the manager. The request is bracketed by a PushWait and the PopWait
 * in OnNetInquire, and Escape is ignored while a wait is pending.
 */
using UnityEngine;
using System.Collections.Generic;

public class XDotsContactUs : XDots {
	public UIInput inputEmail;
	public UIInput inputDesc;
	// Use this for initialization
	void Awake() {
	}
	
	// Use this for initialization
	void Start() {
	}
	
	// Update is called once per frame
	void Update() {
		if(Input.GetKeyDown(KeyCode.Escape) && XDotsManager.GetInstance().inputWait.isWait == false) {
			OnButtonBack();
		}
	}
	
	void OnDestroy () {
		StopAllCoroutines();
	}
	
	void OnButtonBack()
	{
		XDotsManager.GetInstance().CloseDots(this.gameObject);
	}
	
	void OnButtonSend()
	{
		// Checks run empty email, empty body, then email format; the first failure alerts and
		// returns without sending.
		if(string.IsNullOrEmpty(inputEmail.text)) {
			ZNativeSDK.ShowAlert("STUM", "수신받을 이메일을 입력해 주세요", "확인", string.Empty);
			return;
		}
		
		if(string.IsNullOrEmpty(inputDesc.text)) {
			ZNativeSDK.ShowAlert("STUM", "문의 내용을 입력해 주세요.", "확인", string.Empty);
			return;
		}

		if (ZGameUtils.CheckEmail(inputEmail.text) == false)
		{
			ZNativeSDK.ShowAlert("STUM", "잘못된 이메일 형식입니다.", "확인", string.Empty);
			return;
		}

		XDotsManager.GetInstance().PushWait(this.gameObject, string.Empty);
		Dictionary<string, string> kParam = new Dictionary<string, string>(){ { "email", inputEmail.text }, {"content", inputDesc.text} };
		StartCoroutine(ZGameNet.ReqServer(ZGameURL.InquireURL, kParam, OnNetInquire));
	}
	
	void OnNetInquire(int result, LitJson.JsonData jsonData)
	{
		XDotsManager.GetInstance().PopWait(this.gameObject, string.Empty);
		if(result == ZGameNet.ZERROR_NONE) {
			ZNativeSDK.ShowAlert("STUM", "문의 내용이 전송되었습니다.\n", "확인", string.Empty);
		}
		// Closes the form whether or not sending succeeded; only success shows a confirmation.
		XDotsManager.GetInstance().CloseDots(this.gameObject);
	}
}
