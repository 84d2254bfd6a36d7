/*
 * Runs a phone-number verification screen as a three-state machine: need verification, waiting for
 * a code, and verified. Start picks the state from the static wait flag and the player's verified
 * flag, then UpdatePhoneVerify fetches account info. Only when that reply arrives is the content
 * shown, the stored number filled in and the matching Set method applied to the widgets. Sending a
 * number moves to waiting with a five-minute deadline that counts down each second, and confirming
 * the code moves to verified and refreshes energy. Each request pushes a wait entry on
 * XDotsManager that its callback pops.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class XDotsPhoneVerify : XDots
{
	/// <summary>
	/// Each state has one Set method that enables and shows the widgets for it, and m_verifyState
	/// decides which button handlers act.
	/// </summary>
	enum VerifyState
	{
		NEED_VERIFY = 0,	
		WAIT_VERIFY,		
		COMPLETE_VERIFY,	
	};
	
	/// <summary>
	/// The phone number's three parts, in order. They are sent as phone1 to phone3 and compared
	/// with m_phoneNum.
	/// </summary>
	public UIInput[] inputNum = new UIInput[3];

	public UIInput inputVerify;

	public GameObject contentsObj;
	public GameObject completeVerifyObj;
	public GameObject waitVerifyObj;
	public GameObject sendVerifyButton;
	public UIButton okVerifyButton;
	public UILabel labelRemainTime;

	private VerifyState m_verifyState;

	/// <summary>
	/// Number last loaded from account info, used to refuse re-sending the number that is already
	/// verified.
	/// </summary>
	private string[] m_phoneNum = new string[3];

	/// <summary>
	/// Static so a pending verification and its deadline outlive this screen: reopening it within
	/// the five minutes resumes the countdown instead of asking for a new code.
	/// </summary>
	private static bool s_bWaitVerify = false;
	private static DateTime s_verifyEndTime;

	private void Awake()
	{
		// Hidden until OnNetAccountInfo succeeds, so the widgets are not shown before a state has
		// been applied to them.
		contentsObj.SetActive (false);
	}

	private void Start()
	{
		if (s_bWaitVerify)
		{
			m_verifyState = VerifyState.WAIT_VERIFY;
		}
		else if (ZGameApp.Player.isPhoneVerify)
		{
			m_verifyState = VerifyState.COMPLETE_VERIFY;
		}
		else
		{
			m_verifyState = VerifyState.NEED_VERIFY;
		}

		UpdatePhoneVerify ();
	}

	private void OnDisable()
	{
		// Stops the countdown and drops any pending request coroutine. The static wait flag and
		// deadline stay set for the next opening.
		CancelInvoke ();
		StopAllCoroutines ();
	}

	// Update is called once per frame
	void Update () 
	{
		// Back closes the screen only while no request wait is active.
		if (Input.GetKeyDown (KeyCode.Escape) && !XDotsManager.GetInstance().inputWait.isWait)
		{
			OnButtonBack();
		}
	}

	void OnButtonBack()
	{
		XDotsManager.GetInstance ().CloseDots (gameObject);
	}

	private void OnButtonSendVerify()
	{
		if (m_verifyState != VerifyState.NEED_VERIFY)
			return;

		// Each of the three parts must be 3 or 4 characters. For example, "010", "1234", "5678"
		// passes, while a part "12" or an empty part fails and shows the re-check alert.
		bool bInputPhone = true;
		foreach (UIInput input in inputNum)
		{
			if (string.IsNullOrEmpty(input.text) || input.text.Length < 3 || input.text.Length > 4)
			{
				bInputPhone = false;
				break;
			}
		}

		if (bInputPhone)
		{
			if(ZGameApp.Player.isPhoneVerify)
			{
				// If the player is already verified and the entered number equals the loaded one,
				// the code alerts and sends nothing. A changed number is sent as a new request.
				if(m_phoneNum[0] == inputNum[0].text && m_phoneNum[1] == inputNum[1].text && m_phoneNum[2] == inputNum[2].text)
				{
					ZNativeSDK.ShowAlert ("STUM", "이미 인증된 번호입니다.", "확인", string.Empty);
					return;
				}
			}
				
			XDotsManager.GetInstance().PushWait(gameObject);

			Dictionary<string, string> param = new Dictionary<string, string>{
				{"phone1", inputNum[0].text},
				{"phone2", inputNum[1].text},
				{"phone3", inputNum[2].text},
			};

			StartCoroutine(ZGameNet.ReqServer(ZGameURL.PhoneCertRequestURL, param, OnNetPhoneCertRequest));
		}
		else
		{
			ZNativeSDK.ShowAlert ("STUM", "휴대전화 번호를 다시확인해 주세요.", "확인", string.Empty);
		}
	}

	private void OnButtonOkVerify()
	{
		if (m_verifyState != VerifyState.WAIT_VERIFY)
			return;

		// An empty code is rejected locally without a request.
		if (string.IsNullOrEmpty(inputVerify.text))
		{
			ZNativeSDK.ShowAlert ("STUM", "휴대전화로 발송된 인증번호를 입력해 주세요.", "확인", string.Empty);
			return;
		}

		// Locked while the confirm request is pending so the code cannot be sent twice. The
		// failure branch of the callback re-enables them.
		inputVerify.enabled = false;
		okVerifyButton.isEnabled = false;

		XDotsManager.GetInstance().PushWait(gameObject);

		Dictionary<string, string> param = new Dictionary<string, string>{
			{"certkey", inputVerify.text},
		};

		StartCoroutine(ZGameNet.ReqServer(ZGameURL.PhoneCertConfirmURL, param, OnNetPhoneCertConfirm));
	}

	private void UpdatePhoneVerify()
	{
		// Uses a named wait key, popped with the same key in OnNetAccountInfo.
		XDotsManager.GetInstance().PushWait(gameObject, "DotsAccountInfoURL");

		Dictionary<string, string> param = new Dictionary<string, string>{
			{"useruid", ZGameApp.Player.uid.ToString()},
		};
		
		StartCoroutine(ZGameNet.ReqServer(ZGameURL.DotsAccountInfoURL, param, OnNetAccountInfo));
	}

	private void UpdateRemainTime()
	{
		// Called every second by InvokeRepeating from SetWaitVerify. With a deadline five minutes
		// after sending, 90 seconds later the label reads 03:30. Once the remaining time reaches
		// zero, or the state is no longer waiting, it falls back to the need state and stops
		// repeating.
		TimeSpan verifyRemainTime = s_verifyEndTime - DateTime.Now;

		labelRemainTime.text = string.Format ("남은시간 : {0:D2}:{1:D2}", verifyRemainTime.Minutes, verifyRemainTime.Seconds);
		
		if (verifyRemainTime <= TimeSpan.Zero || m_verifyState != VerifyState.WAIT_VERIFY)
		{
			SetNeedVerify();
			CancelInvoke ("UpdateRemainTime");
		}
	}

	private void SetCompleteVerify()
	{
		// Verified state: the number parts stay editable so OnInputNumSumit can start over, the
		// send button and timer are hidden, and the static wait flag is cleared.
		CancelInvoke ("UpdateRemainTime");
		
		m_verifyState = VerifyState.COMPLETE_VERIFY;
		
		inputNum[0].enabled = true;
		inputNum[1].enabled = true;
		inputNum[2].enabled = true;
		
		inputVerify.enabled = false;
		
		completeVerifyObj.SetActive(true);
		waitVerifyObj.SetActive(false);
		sendVerifyButton.SetActive(false);
		okVerifyButton.isEnabled = false;
		
		labelRemainTime.enabled = false;
		
		s_bWaitVerify = false;
	}
	
	private void SetWaitVerify(DateTime tm)
	{
		// Waiting state: the number is locked, and code entry and OK are enabled. Cancelling first
		// keeps only one countdown running, and the zero delay fills the label at once.
		CancelInvoke ("UpdateRemainTime");
		
		m_verifyState = VerifyState.WAIT_VERIFY;
		
		inputNum[0].enabled = false;
		inputNum[1].enabled = false;
		inputNum[2].enabled = false;
		
		inputVerify.enabled = true;
		
		completeVerifyObj.SetActive(false);
		waitVerifyObj.SetActive(true);
		sendVerifyButton.SetActive(false);
		okVerifyButton.isEnabled = true;
		
		labelRemainTime.enabled = true;
		
		s_verifyEndTime = tm;
		s_bWaitVerify = true;
		
		InvokeRepeating ("UpdateRemainTime", 0f, 1f);
	}
	
	private void SetNeedVerify()
	{
		// Need state: the number is editable, the send button is shown, and code entry and the
		// timer are hidden. The static wait is cleared so a later opening does not resume it.
		CancelInvoke ("UpdateRemainTime");

		Debug.Log("SetNeedVerify");
		
		m_verifyState = VerifyState.NEED_VERIFY;
		
		inputNum[0].enabled = true;
		inputNum[1].enabled = true;
		inputNum[2].enabled = true;
		
		inputVerify.enabled = false;
		
		completeVerifyObj.SetActive(false);
		waitVerifyObj.SetActive(false);
		sendVerifyButton.SetActive(true);
		okVerifyButton.isEnabled = false;
		
		labelRemainTime.enabled = false;
		
		s_bWaitVerify = false;
	}

	private void OnInputNumSumit()
	{
		// Editing the number after verification returns to the need state so a new number can be
		// sent.
		if (m_verifyState == VerifyState.COMPLETE_VERIFY)
		{
			SetNeedVerify();
		}
	}

	/////////////////////////////////////////////////////////////

	private void ReqEnergyInfo()
	{
		// Fetches the player's energy after a successful confirmation. OnNetEnergy handles the
		// reply.
		XDotsManager.GetInstance().PushWait(gameObject);
		
		Dictionary<string, string> param = new Dictionary<string, string>{
			{"useruid", ZGameApp.Player.uid.ToString()},
		};
		
		StartCoroutine(ZGameNet.ReqServer(ZGameURL.EnergyInfoURL, param, OnNetEnergy));
	}

	private void OnNetAccountInfo(int result, LitJson.JsonData jsonData)
	{
		XDotsManager.GetInstance().PopWait(gameObject, "DotsAccountInfoURL");
		
		if (result == ZGameNet.ZERROR_NONE)
		{
			try
			{
				// Elements 6 to 8 of the user array hold the three number parts, which fill both
				// the inputs and m_phoneNum.
				if (	jsonData["user"][6] != null && 
				    	jsonData["user"][7] != null && 
				    	jsonData["user"][8] != null )
				{
					inputNum[0].text = jsonData["user"][6].ToString();
					inputNum[1].text = jsonData["user"][7].ToString();
					inputNum[2].text = jsonData["user"][8].ToString();
					m_phoneNum[0] = inputNum[0].text;
					m_phoneNum[1] = inputNum[1].text;
					m_phoneNum[2] = inputNum[2].text;
				}
				
				contentsObj.SetActive (true);
				
				// Applies the state chosen in Start. A resumed wait keeps the earlier static
				// deadline rather than starting a new one.
				switch(m_verifyState)
				{
				case VerifyState.NEED_VERIFY:
					SetNeedVerify();
					break;
				case VerifyState.WAIT_VERIFY:
					SetWaitVerify(s_verifyEndTime);
					break;
				case VerifyState.COMPLETE_VERIFY:
					SetCompleteVerify();
					break;
				}
			}
			catch(KeyNotFoundException e)
			{
				Debug.LogException (e);
				
				ZNativeSDK.ShowAlert("오류", e.ToString(), "OK", string.Empty);
			}
		}
	}

	private void OnNetPhoneCertRequest(int result, LitJson.JsonData jsonData)
	{
		XDotsManager.GetInstance().PopWait(gameObject);
		
		switch (result)
		{
		case ZGameNet.ZERROR_NONE:	// 요청 성공
			// A null second element means the code was sent, so waiting starts with a deadline
			// five minutes from now. Otherwise that element holds a time string shown in the
			// send-limit alert, and the state returns to need.
			if(jsonData["user"][1] == null)
			{
				SetWaitVerify(DateTime.Now.AddMinutes(5));
				
				ZNativeSDK.ShowToast("인증번호가 발송되었습니다.", true);
			}
			else
			{
				SetNeedVerify();
				
				try
				{
					string strAlert = string.Format("인증번호 발송 횟수를 초과했습니다.\n24시간동안 3회만 가능합니다.\n가능시간 : {0}",
					                                jsonData["user"][1].ToString());
					
					ZNativeSDK.ShowAlert ("STUM", strAlert, "확인", string.Empty);
				}
				catch(KeyNotFoundException e)
				{
					Debug.LogException (e);
				}
			}
			break;
			
		default:	// 그외 요청 오류
			SetNeedVerify();
			ZNativeSDK.ShowAlert ("STUM", "인증번호 발송에 실패했습니다.", "확인", string.Empty);
			break;
		}
	}

	private void OnNetPhoneCertConfirm(int result, LitJson.JsonData jsonData)
	{
		XDotsManager.GetInstance().PopWait(gameObject);
		
		// The entered code is cleared on every reply, success or not.
		inputVerify.text = string.Empty;
		
		switch (result)
		{
		case ZGameNet.ZERROR_NONE:	// 요청 성공
			// Marking the player verified makes later openings start in the verified state.
			ZGameApp.Player.isPhoneVerify = true;
			SetCompleteVerify();
			
			ReqEnergyInfo();
			break;
			
		default:	// 그외 요청 오류
			// On failure the countdown restarts with the same deadline, so a wrong code does not
			// extend the time left.
			inputVerify.enabled = true;
			okVerifyButton.isEnabled = true;
			SetWaitVerify(s_verifyEndTime);
			
			ZNativeSDK.ShowAlert ("STUM", "입력된 인증번호가 올바르지 않습니다.", "확인", string.Empty);
			break;
		}
	}

	private void OnNetEnergy(int result, LitJson.JsonData jsonData)
	{
		XDotsManager.GetInstance().PopWait(gameObject);
		
		switch(result)
		{
		case ZGameNet.ZERROR_NONE: // 요청 성공
			try
			{
				// Element 0 is parsed as the free energy count. Elements 1 and 2 are optional and
				// applied only when present.
				ZGameApp.Player.freeEnergy = int.Parse(jsonData["user"][0].ToString());
				
				if(jsonData["user"][1] != null)
				{
					ZGameApp.Player.SetChargeTime(jsonData["user"][1].ToString());
				}
				
				if(jsonData["user"][2] != null)
				{
					ZGameApp.Player.SetFullTime(jsonData["user"][2].ToString());
				}
			}
			catch(KeyNotFoundException e)
			{
				Debug.LogException (e);
			}
			break;
		default:	// 그외 요청 오류
			
			break;
		}
	}
}
