using UnityEngine;
using LitJson;
using System.Collections.Generic;

/// <summary>
/// Registration email screen. m_bSendEmail chooses between the entry form and the sent-confirmation
/// view each time the object is enabled.
/// </summary>
public class XRegistrationEmail : MonoBehaviour {
	public UIInput		inputNewEmail;
	public UIInput		inputReEmail;
	public UIButton 	sendEmailButton;
	public UIButton 	backButton;
	public UIButton 	skipButton;
	public UIButton 	nextButton;

	public GameObject 	reinputObj;
	public GameObject 	completeObj;
	
	bool m_bSendEmail;	//이메일 전송 처리Flag
	
	// Use this for initialization
	//-------------------------------------------------
	// @brief	Awake()
	void Awake () {
		m_bSendEmail = false;	//현재 이메일 승인 요청을 보내지 않은 상태에 해당하는 Flag값으로 초기화
	}	
	
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	//--------------------------------------------------
	// @brief	OnEnable()
	void OnEnable()
	{
		// The flag lives on this component, so it survives disable and enable. Once a change
		// request has succeeded, reopening always shows the locked, completed view.
		if(m_bSendEmail)	//이메일 승인 요청을 하였다면
			SetCompleteEmail();	//등록완료를 보여줌
		else	//이메일 승인 요청을 하지 않았다면
			SetNeedEmail();	//등록 UI를 표시
	}
	
	//-------------------------------------------------
	// @brief	OnButtonSendEmail()
	void OnButtonSendEmail()
	{
		//1.NULL check
		if(string.IsNullOrEmpty(inputNewEmail.text))
		{
			ZNativeSDK.ShowAlert("DOTS", "이메일을 입력하세요.", "확인", "");
			return;
		}
		
		if(string.IsNullOrEmpty(inputReEmail.text))
		{
			ZNativeSDK.ShowAlert("DOTS", "이메일을 다시한번 입력하세요", "확인", "");
			return;
		}
		
		//2.정상 Email check
		if( !ZGameUtils.CheckEmail(inputNewEmail.text) )
		{
			ZNativeSDK.ShowAlert("DOTS", "올바른 이메일 형식이 아닙니다.\n다시 입력해 주세요.", "확인", "");
			return;
		}
		
		//2.일치 check
		if( inputNewEmail.text != inputReEmail.text )
		{
			ZNativeSDK.ShowAlert("DOTS", "이메일이 일치하지 않습니다", "확인", "");
			return;
		}

		// Each response path in OnNetChangeEmail calls PopWait first, which balances this push.
		XLoginManager.instance.PushWait(this.gameObject, string.Empty);
		
		Dictionary<string,string> dicPost = new Dictionary<string, string>();
		
		dicPost.Add("email1", inputNewEmail.text);
		dicPost.Add("email2", inputReEmail.text);
		// The stored password is sent with both addresses.
		dicPost.Add("passwd", ZGameApp.UserPW);
		
		StartCoroutine(ZGameNet.ReqServer(ZGameURL.ChangeEmailURL, dicPost, OnNetChangeEmail));
	}

	//-------------------------------------------------
	// @brief	SetNeedEmail() : 등록 가능 상태 UI
	void SetNeedEmail()
	{
		reinputObj.SetActive(true);
		completeObj.SetActive(false);
		
		inputNewEmail.enabled = true;
		inputReEmail.enabled = true;
		
		sendEmailButton.isEnabled = true;
	}

	//-------------------------------------------------
	// @brief	SetCompleteEmail() : 등록(승인 요청 메일 발송) 완료 상태 UI
	void SetCompleteEmail()
	{
		reinputObj.SetActive(false);
		completeObj.SetActive(true);
		
		inputNewEmail.enabled = false;
		inputReEmail.enabled = false;
		
		sendEmailButton.isEnabled = false;
	}
	
	//----------------------------------------	
	// @brief	OnSubmitEmail()
	public void OnSubmitEmail(string inputText)
	{
		
		//Email check
		if( ZGameUtils.CheckEmail(inputNewEmail.text) )
		{
			XLoginManager.instance.PushWait(this.gameObject, string.Empty);
				
			Dictionary<string,string> dicPost = new Dictionary<string, string>();
				
			dicPost.Add("email", inputText);
				
			StartCoroutine(ZGameNet.ReqServer(ZGameURL.CheckEmailURL, dicPost, OnNetCheckEmail));
		}
		else {
			ZNativeSDK.ShowAlert("DOTS", "올바른 이메일 형식이 아닙니다.\n다시 입력해 주세요.", "확인", "");
		}
	}
	
	//-------------------------------------------------
	// @brief	OnNetChangeEmail() : 이메일 변경(승인 요청 메일 발송 요청) 반응
	// 	@check
	//	0: 성공
	//	3007: 해당 이메일은 사용할 수 없습니다. (피키지 서버에서 이메일 관련 에러)
	//	-300: 입력된 정보가 잘못 되었습니다.
	//	40000: 서버가 응답하지 않습니다.
	void OnNetChangeEmail(int result, JsonData jsonData)
	{
		XLoginManager.instance.PopWait(this.gameObject);
		
		switch(result)
		{
			case ZGameNet.ZERROR_NONE :	//성공
				//1.이메일 변경 요청에 성공
				//-> UI를 전송 완료로 바꾸기
				SetCompleteEmail();
				// The flag is set only on the success code. Any other result leaves the form
				// editable for another try.
				m_bSendEmail = true;
				
				//2.승인 요청 메일 발송 확인 메시지를 띄움
				ZNativeSDK.ShowAlert("DOTS", "등록하신 이메일로 인증 요청메일이 발송되었습니다.\n이메일을 확인하시고 인증하기를 클릭해 주세요.\n이메일 확인이 되지 않는 경우 스팸편지함을 다시 한번 확인해 주시기 바랍니다", "확인", "");
				break;

			case 3007 :
			case -300 :
			case 40000 :
			// 3007, -300, 40000 and any unlisted code all show the same alert and leave the state
			// unchanged.
			default :	//확인되지 않은 값
				ZNativeSDK.ShowAlert("DOTS", "입력된 정보가 잘못되었습니다.\n다시 확인해 주세요.", "확인", "");
				break;
		}
	}
	
	//-------------------------------------------------
	// @brief	OnNetCheckEmail() : 이메일 사용 가능 여부 확인 반응
	void OnNetCheckEmail(int result, JsonData jsonData)
	{
		XLoginManager.instance.PopWait(this.gameObject);
		
		switch(result)
		{
			case ZGameNet.ZERROR_NONE :	//성공
				//JSON message
				//-> {"result":"OK","resultCode":0,"use":"1"||"0","email":"Entered Email"}
				//1.확인된 이메일 주소 존재여부 값을 참조
				bool bUse =	false;
				
				try
				{
					// Only "1" counts as in use. If the key is missing, bUse stays false and the
					// address is treated as available.
					bUse = int.Parse( jsonData["use"].ToString() ) == 1;	//1:사용 중인 이메일(다시 입력), 0:사용 가능 이메일 
				}
				catch(System.Collections.Generic.KeyNotFoundException e)	//API에서 use key값을 정해주지 않는 경우
				{
					UnityEngine.Debug.LogException(e);
				}	

				// When the address is available, nothing is shown. When it is in use, both fields
				// are cleared so the user must type the address again.
				if (bUse) 
				{
					ZNativeSDK.ShowAlert("DOTS", "이미 사용중인 이메일 입니다.\n다시 입력해 주세요.", "확인", "");
					inputNewEmail.text = string.Empty;
					inputReEmail.text = string.Empty;
				}

				break;

			// -211 and every other non-success code share one alert.
			case -211 :
			default :	//확인되지 않은 값
				ZNativeSDK.ShowAlert("DOTS", "사용할 수 없는 이메일입니다.\n다시 입력해 주세요.", "확인", "");
				break;
		}
	}	
}
