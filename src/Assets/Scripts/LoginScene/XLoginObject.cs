/*
 * Login popup for the login scene. It validates entered ID and password lengths before handing
 * them to XLoginManager.GameLogin, and sends find-ID and find-password requests once the email
 * passes a pattern check. Each request pushes a manager wait, which the matching OnNetFind
 * callback pops before it shows a result message. While the panel is enabled, its back handler
 * sits on the manager's back stack. Back from the find view returns to the login view; back from
 * the login view closes the panel.
 */
using LitJson;
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;

/** XLoginObject	
 * METHOD
 *   - OnButtonLogin()	
 *   - OnButtonFindID() 
 *   - OnButtonFindPW() 
 *   - OnNetFindPW()
 *   - OnNetFindID()
 */
public class XLoginObject : MonoBehaviour 
{
	public GameObject	contentsObj;	
	public TweenAlpha	tweenAlpha;	
	public UIInput		inputID;
	public UIInput		inputPW;
	public UIInput		inputEmailForID;	
	public UIInput		inputEmailForPW;
	public UIInput		inputIDForPW;
	public GameObject	loginObj;
	public GameObject	findObj;

	//-------------------------------------------------------------------------------------------
	void Awake()
	{
		// The contents stay hidden until OnBlurTweenComplete shows them.
		contentsObj.SetActive(false);
		loginObj.SetActive(true);
		findObj.SetActive(false);
	}

	//-------------------------------------------------------------------------------------------
	void OnEnable()
	{
		// Paired with the pop in OnDisable, so this panel's handler is on the manager's stack only
		// while the panel is active.
		XLoginManager.BackButtonPush(this.gameObject, OnPressBack);
	}

	//-------------------------------------------------------------------------------------------
	void OnDisable()
	{
		XLoginManager.BackButtonPop(this.gameObject);
	}

	//-------------------------------------------------------------------------------------------
	void OnDestroy()
	{
		StopAllCoroutines();
	}

	//-------------------------------------------------------------------------------------------
	void OnPressBack()
	{
		// The first back press leaves the find view; the next one closes the panel.
		if (findObj.activeSelf) {
			findObj.SetActive(false);
			loginObj.SetActive(true);
		}
		else {
			OnButtonClose();
		}
	}
	
	//-------------------------------------------------------------------------------------------
	void OnButtonClose()
	{
		// The tween is reset and re-enabled so it plays again the next time the panel is shown;
		// deactivating the GameObject fires OnDisable, which pops the back handler.
		tweenAlpha.Reset();
		tweenAlpha.enabled = true;
		contentsObj.SetActive(false);
		this.gameObject.SetActive(false);		

	}
	
	//-------------------------------------------------------------------------------------------
	void OnButtonLogin()
	{
	    // Uses the same ZGameApp length limits as the manager's auto-login, so a pair rejected
	    // here never reaches the server.
	    if ( inputID.text.Length < ZGameApp.minUserID || inputID.text.Length > ZGameApp.maxUserID ||
	         inputPW.text.Length < ZGameApp.minUserPW || inputPW.text.Length > ZGameApp.maxUserPW ) {
	        XLoginManager.instance.MessageBox("아이디와 비밀번호가 올바르지 않습니다.\n다시 한번 확인해 주세요.", "확인", null, null);
	    } else {
	        XLoginManager.instance.GameLogin(inputID.text, inputPW.text);	        
	        // The panel closes right away; the outcome of the login is handled by
	        // XLoginManager.OnNetLogin.
	        OnButtonClose();	        
	    }
	}
	
	//-------------------------------------------------------------------------------------------
	void OnButtonFindID()
	{
		if (string.IsNullOrEmpty(inputEmailForID.text)) {
			XLoginManager.instance.MessageBox("이메일을 입력해 주세요.", "확인", null, null);
			return;
		}

	    string emailRegex = @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$";
	    if (Regex.IsMatch(inputEmailForID.text, emailRegex) == false) {
			XLoginManager.instance.MessageBox("이메일 형식이 잘못되었습니다.\n확인 후 다시 입력해주세요.", "확인", null, null);
			return;
		}		

		// OnNetFindID pops this wait whatever the result.
		XLoginManager.instance.PushWait(this.gameObject);

		Dictionary<string,string> dicPost = new Dictionary<string, string>();
		dicPost.Add("email", inputEmailForID.text);
		StartCoroutine(ZGameNet.ReqServer(ZGameURL.FindIDURL, dicPost, OnNetFindID));
	}
	
	//-------------------------------------------------------------------------------------------
	void OnButtonFindPW()
	{
		if (string.IsNullOrEmpty(inputIDForPW.text)) {
			XLoginManager.instance.MessageBox("아이디를 입력해 주세요.", "확인", null, null);
			return;
		}
		
		if (string.IsNullOrEmpty(inputEmailForPW.text)) {
			XLoginManager.instance.MessageBox("이메일을 입력해 주세요.", "확인", null, null);
			return;
		}
		
		// Only the ID length is checked against limits; the email is checked by the pattern below.
		if (inputIDForPW.text.Length < ZGameApp.minUserID || inputIDForPW.text.Length > ZGameApp.maxUserID) {
			XLoginManager.instance.MessageBox("아이디를 다시 한번 확인해 주세요.", "확인", null, null);
			return;
		}

	    string emailRegex = @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$";
	    if (Regex.IsMatch(inputEmailForPW.text, emailRegex) == false) {
			XLoginManager.instance.MessageBox("이메일 형식이 잘못되었습니다.\n확인 후 다시 입력해주세요.", "확인", null, null);
			return;
		}		

		XLoginManager.instance.PushWait(this.gameObject);

		Dictionary<string,string> dicPost = new Dictionary<string, string>();
		dicPost.Add(  "username", inputIDForPW.text);		
		dicPost.Add(     "email", inputEmailForPW.text);
		StartCoroutine(ZGameNet.ReqServer(ZGameURL.FindPWURL, dicPost, OnNetFindPW));
	}
	
	//-------------------------------------------------------------------------------------------
	void OnBlurTweenComplete()
	{
		contentsObj.SetActive(true);
	}
	
	//-------------------------------------------------------------------------------------------
	public void OnNetFindID(int result, JsonData jsonData)
	{
		XLoginManager.instance.PopWait(this.gameObject);
		
		// Any result other than ZERROR_NONE shows the same no-match message, and the returned JSON
		// is never read.
		if (result == ZGameNet.ZERROR_NONE) {
			XLoginManager.instance.MessageBox("메일로 계정정보가 발송되었습니다.\n이메일 확인 후 다시 접속해주세요.", "확인", null, null);
		} else {       
			XLoginManager.instance.MessageBox("일치하는 계정정보가 없습니다.\n확인 후 다시 입력해주세요.\n\n[FF9900]이메일인증을 하지 않았다면\n아이디를 찾을 수 없습니다.", "확인", null, null);
		}
	}

	//-------------------------------------------------------------------------------------------
	public void OnNetFindPW(int result, JsonData jsonData)
	{
		XLoginManager.instance.PopWait(this.gameObject);
		
		// Same handling as OnNetFindID; only the wording of the failure message differs.
		if (result == ZGameNet.ZERROR_NONE) {
			XLoginManager.instance.MessageBox("메일로 계정정보가 발송되었습니다.\n이메일 확인 후 다시 접속해주세요.", "확인", null, null);
		} else {          
			XLoginManager.instance.MessageBox("일치하는 계정정보가 없습니다.\n확인 후 다시 입력해주세요.\n\n[FF9900]이메일인증을 하지 않았다면\n비밀번호를 찾을 수 없습니다.", "확인", null, null);
		}
	}
}
