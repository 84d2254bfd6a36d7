/*
 * Collects a sender name, a recipient name and an email address, checks them locally and posts an
 * invite request. The inputs are cleared only when the server reports success; Escape closes the
 * panel unless an input wait is active.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class XDotsInviteEmail : XDots
{
	public UIInput 			inputFrom;
	public UIInput 			inputRecv;
	public UIInput 			inputEmail;

	//=========================================================================
	void Awake ()
	{
	}

	//=========================================================================
	void Start ()
	{
	}

	//=========================================================================
	void Update ()
	{
		if(Input.GetKeyDown(KeyCode.Escape) && (XDotsManager.GetInstance().inputWait.isWait != true))
		{
			OnButtonBack();
		}
	}

	//=========================================================================
	void OnDestroy ()
	{
		StopAllCoroutines();
	}

	#region Event Handler

	//=========================================================================
	void OnButtonBack ()
	{
		XDotsManager.GetInstance().CloseDots(this.gameObject);
	}

	void OnButttonSendEmail()
	{
		if(string.IsNullOrEmpty(inputFrom.text))
		{
			ZNativeSDK.ShowAlert("STUM", "보내는 사람의 이름을 입력하세요.", "확인");
			return;
		}

		if(string.IsNullOrEmpty(inputRecv.text))
		{
			ZNativeSDK.ShowAlert("STUM", "받는 사람의 이름을 입력하세요.", "확인");
			return;
		}

		string EmailPattern = @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$";
		if(System.Text.RegularExpressions.Regex.IsMatch ( inputEmail.text , EmailPattern ) == false)
		{
			ZNativeSDK.ShowAlert("STUM", "유효한 이메일주소가 아닙니다.\n다시 확인해 주세요.", "확인");
			return;
		}

		// Input stays blocked until OnNetInviteEmail pops the same empty key.
		XDotsManager.GetInstance().PushWait(this.gameObject, string.Empty);

		Dictionary<string, string> @params = new Dictionary<string, string>();
		@params.Add("from", inputFrom.text);
		@params.Add("recv", inputRecv.text);
		@params.Add("email", inputEmail.text);
		
		StartCoroutine(ZGameNet.ReqServer(ZGameURL.DotsInviteEmailURL, @params, OnNetInviteEmail));
	}

	//=========================================================================
	void OnNetInviteEmail(int result, JsonData jsonData)
	{
		XDotsManager.GetInstance().PopWait(this.gameObject, string.Empty);
		if(result != ZGameNet.ZERROR_NONE)
		{
			return;
		}
		
		ZNativeSDK.ShowAlert("STUM", "이메일을 통해 초대메시지를 보냈습니다", "확인");
		// Fields are cleared only here, so a failed send keeps what was typed.
		inputFrom.text = string.Empty;
		inputRecv.text = string.Empty;
		inputEmail.text = string.Empty;
	}	

	#endregion

	//=========================================================================
}
