/*
 * Password change screen that checks the old, new and repeated password fields locally and then
 * sends all three to the server. It hides itself by deactivating its own game object on Escape and
 * on success, rather than through CloseDots. The wait pushed before the request is popped at the
 * start of OnNetChangePass.
 */
using UnityEngine;
using System.Collections.Generic;

public class XDotsChangePassword : MonoBehaviour {
	public UIInput labelOldPass;
	public UIInput labelNewPass;
	public UIInput labelRePass;

	// Use this for initialization
	void Awake() {
	}
	
	// Use this for initialization
	void Start() {
	}
	
	// Update is called once per frame
	void Update() {
		if(Input.GetKeyDown(KeyCode.Escape) && XDotsManager.GetInstance().inputWait.isWait == false) {
			this.gameObject.SetActive(false);
		}
	}
	void OnEnable()
	{
	}
	
	void OnDisable()
	{
	}
	
	void OnButtonOK()
	{
		// Checks stop at the first failure: old empty, new empty, repeat empty, new and repeat
		// differing. Then length is checked, below ZGameApp.minUserPW or above maxUserPW. A length
		// equal to either bound passes.
		if(string.IsNullOrEmpty(labelOldPass.text)) {
			ZNativeSDK.ShowAlert("DOTS", "이전 암호를 입력하세요", "확인", string.Empty);
			return;
		}
		
		if(string.IsNullOrEmpty(labelNewPass.text)) {
			ZNativeSDK.ShowAlert("DOTS", "바꾸실 새암호를 입력하세요", "확인", string.Empty);
			return;
		}
		
		if(string.IsNullOrEmpty(labelRePass.text)) {
			ZNativeSDK.ShowAlert("DOTS", "다시한번 새암호를 입력하세요", "확인", string.Empty);
			return;
		}
		
		if(labelNewPass.text != labelRePass.text) {
			ZNativeSDK.ShowAlert("DOTS", "새암호가 일치하지 않습니다", "확인", string.Empty);
			return;
		}
		if (labelNewPass.text.Length < ZGameApp.minUserPW)
		{
			ZNativeSDK.ShowAlert("DOTS", "비밀번호가 너무 짧습니다.", "확인", string.Empty);
			return;
		}
		
		if(labelNewPass.text.Length > ZGameApp.maxUserPW) {
			ZNativeSDK.ShowAlert("DOTS", "비밀번호가 너무 깁니다.", "확인", string.Empty);
			return;
		}
		XDotsManager.GetInstance().PushWait(base.gameObject, string.Empty);
		Dictionary<string, string> kParam = new Dictionary<string, string>(){ { "old_passwd", labelOldPass.text }, { "new_passwd1", labelNewPass.text }, {"new_passwd2", labelRePass.text } };
		StartCoroutine(ZGameNet.ReqServer(ZGameURL.ChangePasswdURL, kParam, OnNetChangePass));
	}
	void OnNetChangePass(int result, LitJson.JsonData jsonData)
	{
		XDotsManager.GetInstance().PopWait(base.gameObject, string.Empty);
		if(result != ZGameNet.ZERROR_NONE) {
			return;
		}
		// The stored app password changes only after the server reports success. On failure the
		// screen stays open with its inputs unchanged and no alert from here.
		ZGameApp.UserPW = labelNewPass.text;
		ZNativeSDK.ShowAlert("DOTS", "암호가 변경되었습니다", "확인", string.Empty);
		this.gameObject.SetActive(false);
	}
}
