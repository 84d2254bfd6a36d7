/*
 * Runs phone verification as a three-state form: needing verification, waiting for a code with a
 * countdown, and completed. Sending the number moves the form to the waiting state with a
 * five-minute deadline before the server answers, and a failed send drops it back. Confirming a
 * code either completes the form or returns it to waiting with the same deadline. Each state
 * method sets the flags and the controls together, and a once-a-second timer refreshes the
 * countdown until the deadline passes. The completed flag survives disabling, so reopening shows
 * the completed state again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class XRegistrationPhone : MonoBehaviour
{
	public UIInput[] inputNum = new UIInput[3];
	public UIInput inputVerify = null;
	public UIButton sendVerifyButton = null;
	public UIButton verifyButton = null;
	public UIButton skipButton = null;
	public UIButton nextButton = null;
	public GameObject completeObj = null;
	public UILabel labelRemainTime = null;

	bool m_bWaitVerify;
	bool m_bCompleteVerify;
	DateTime m_verifyEndTime;

	private void Awake()
	{
		m_bWaitVerify = false;
		m_bCompleteVerify = false;
		completeObj.SetActive( false );
	}

	private void Start()
	{
	}

	private void Update()
	{
	}

	private void OnEnable()
	{
		if( m_bCompleteVerify ) {
			SetCompleteVerify();
		}
		else {
			SetNeedVerify();
		}
	}

	private void OnDisable()
	{
	}

	/// <summary>
	/// Ignored while a code is pending or after completion. Each of the three number parts must be
	/// 3 or 4 characters, so "010", "1234", "5678" passes and "01" fails.
	/// </summary>
	void OnButtonSendVerify()
	{
		if( m_bWaitVerify || m_bCompleteVerify ) {
			return;
		}

		bool bPass = true;
		foreach( var input in inputNum ) {
			if( string.IsNullOrEmpty( input.text ) == true
				|| input.text.Length < 3
				|| input.text.Length > 4 ) {
				bPass = false;
				break;
			}
		}

		if( bPass ) {
			XLoginManager.instance.PushWait( gameObject, "" );
			Dictionary<string, string> args = new Dictionary<string, string>();
			args.Add( "phone1", inputNum[0].text );
			args.Add( "phone2", inputNum[1].text );
			args.Add( "phone3", inputNum[2].text );

			// The deadline starts before the server replies; OnNetPhoneCertRequest falls back to
			// SetNeedVerify if sending fails.
			SetWaitVerify( DateTime.Now.AddMinutes( 5 ) );
			StartCoroutine( ZGameNet.ReqServer( ZGameURL.PhoneCertRequestURL, args, OnNetPhoneCertRequest ) );
		}
		else {
			ZNativeSDK.ShowAlert( "STUM", "휴대전화 번호를 다시확인해 주세요.", "확인", "" );
		}
	}

	void OnButtonVerify()
	{
		if( false == m_bWaitVerify ) {
			return;
		}

		if( string.IsNullOrEmpty( inputVerify.text ) ) {
			ZNativeSDK.ShowAlert( "STUM", "휴대전화로 발송된 인증번호를 입력해 주세요.", "확인", "" );
			return;
		}

		// The input and button stay disabled until OnNetPhoneCertConfirm either re-enables them on
		// failure or completes the form.
		inputVerify.enabled = false;
		verifyButton.isEnabled = false;

		XLoginManager.instance.PushWait( gameObject, "" );
		Dictionary<string, string> args = new Dictionary<string, string>();
		args.Add( "certkey", inputVerify.text );
		StartCoroutine( ZGameNet.ReqServer( ZGameURL.PhoneCertConfirmURL, args, OnNetPhoneCertConfirm ) );
	}

	/// <summary>
	/// Called by name each second from SetWaitVerify. With 4 min 7 s left it shows "04:07"; once
	/// the time is up or waiting has ended, the form returns to needing verification.
	/// </summary>
	void UpdateRemainTime()
	{
		var remainTime = m_verifyEndTime - DateTime.Now;

		labelRemainTime.text = string.Format( "{0:D2}:{1:D2}", remainTime.Minutes, remainTime.Seconds );

		if( remainTime <= TimeSpan.Zero || false == m_bWaitVerify ) {
			// exceed
			SetNeedVerify();

			CancelInvoke( "UpdateRemainTime" );
		}
	}

	void SetNeedVerify()
	{
		CancelInvoke( "UpdateRemainTime" );
		m_bCompleteVerify = false;
		m_bWaitVerify = false;

		inputNum[0].enabled = true;
		inputNum[1].enabled = true;
		inputNum[2].enabled = true;

		inputVerify.enabled = false;
		sendVerifyButton.isEnabled = true;
		labelRemainTime.enabled = false;
		verifyButton.isEnabled = false;
		completeObj.SetActive( false );
		skipButton.isEnabled = true;
		nextButton.isEnabled = true;
	}

	/// <summary>
	/// Cancels any running countdown before scheduling a new one, so repeated calls never stack
	/// timers; the first update runs immediately.
	/// </summary>
	void SetWaitVerify( DateTime tm )
	{
		CancelInvoke( "UpdateRemainTime" );
		m_bWaitVerify = true;
		m_bCompleteVerify = false;

		inputNum[0].enabled = false;
		inputNum[1].enabled = false;
		inputNum[2].enabled = false;

		inputVerify.enabled = true;
		sendVerifyButton.isEnabled = false;
		verifyButton.isEnabled = true;
		labelRemainTime.enabled = true;
		skipButton.isEnabled = false;
		nextButton.isEnabled = false;
		completeObj.SetActive( false );

		m_verifyEndTime = tm;
		InvokeRepeating( "UpdateRemainTime", 0.0f, 1.0f );
	}

	/// <summary>
	/// Hides the code input, timer, verify and skip controls by deactivating their objects, leaving
	/// the next button enabled.
	/// </summary>
	void SetCompleteVerify()
	{
		CancelInvoke( "UpdateRemainTime" );
		m_bWaitVerify = false;
		m_bCompleteVerify = true;

		inputNum[0].enabled = false;
		inputNum[1].enabled = false;
		inputNum[2].enabled = false;

		sendVerifyButton.isEnabled = false;
		nextButton.isEnabled = true;

		inputVerify.gameObject.SetActive( false );
		labelRemainTime.gameObject.SetActive( false );
		verifyButton.gameObject.SetActive( false );
		skipButton.gameObject.SetActive( false );

		completeObj.SetActive( true );
	}

	void OnNetPhoneCertRequest( int result, LitJson.JsonData jsonData )
	{
		XLoginManager.instance.PopWait( gameObject, "" );

		switch( result ) {
			case ZGameNet.ZERROR_NONE:
				break;
			default:
				SetNeedVerify();
				ZNativeSDK.ShowAlert( "STUM", "인증번호 발송에 실패했습니다.", "확인", "" );
				break;
		}
	}

	void OnNetPhoneCertConfirm( int result, LitJson.JsonData jsonData )
	{
		XLoginManager.instance.PopWait( gameObject, "" );

		inputVerify.text = "";

		switch( result ) {
			case ZGameNet.ZERROR_NONE:
				ZGameApp.Player.isPhoneVerify = true;
				SetCompleteVerify();
				break;
			default:
				inputVerify.enabled = true;
				verifyButton.isEnabled = true;

				// Reuses the stored deadline, so a wrong code does not extend the five-minute
				// window.
				SetWaitVerify( m_verifyEndTime );
				ZNativeSDK.ShowAlert( "STUM", "입력된 인증번호가 올바르지 않습니다.", "확인", "" );
				break;
		}
	}

}
