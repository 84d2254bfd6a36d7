/*
 * Drives a sign-up dialog through four pages held in sibling objects: the policy agreement, the
 * input form, a confirmation page and a completion page, with one shown at a time. Each field is
 * checked locally when it is submitted. When the local rules pass, the server checks it again, and
 * its callback can overturn the result; four pass flags hold the latest outcome for each field.
 * Registration from the confirmation page sends all fields at once, and on success the stored
 * credentials let the completion page log the user in. The back button handler is registered while
 * the dialog is enabled and removed when it is disabled.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class XRegistrationObject : MonoBehaviour
{
	/// <summary>
	/// Kept hidden until OnBlurTweenComplete shows it, so the page contents appear only after that
	/// call.
	/// </summary>
	public GameObject contentsObj = null;
	public TweenAlpha tweenAlpha = null;

	public GameObject policyObj = null;
	// registration contents
	public GameObject inputObj = null;
	public GameObject verifyObj = null;
	public GameObject completeObj = null;

	/// <summary>
	/// Cleared each time the user moves past the policy page, so returning to that page requires
	/// ticking it again.
	/// </summary>
	public UICheckbox checkPolicy = null;

	public UIInput inputID = null;
	public UIInput inputPW = null;
	public UIInput inputPWVerify = null;
	public UIInput inputNickname = null;

	public UILabel descID = null;
	public UILabel descPW = null;
	public UILabel descPWVerify = null;
	public UILabel descNickname = null;


	public UILabel labelID = null;
	public UILabel labelNickname = null;


	/// <summary>
	/// Starts every instance on the policy page with the contents container hidden.
	/// </summary>
	private void Awake()
	{
		contentsObj.SetActive( false );
		policyObj.SetActive( true );
		inputObj.SetActive( false );
		verifyObj.SetActive( false );
		completeObj.SetActive( false );
	}

	private void Start()
	{
	}

	/// <summary>
	/// Pass flags read by OnButtonRegistration. Each is set by the local check and then overwritten
	/// by the matching server callback, so the last answer to arrive decides.
	/// </summary>
	bool m_bPassID = false;
	bool m_bPassPW = false;
	bool m_bPassPWVerify = false;
	bool m_bPassNickname = false;


	/// <summary>
	/// Each time the dialog opens, the inputs, hints and pass flags return to their initial state,
	/// so a reopened dialog never carries over an earlier check.
	/// </summary>
	private void OnEnable()
	{
		inputID.text = "";
		inputPW.text = "";
		inputPW.label.password = false;
		inputPWVerify.text = "";
		inputPWVerify.label.password = false;
		inputNickname.text = "";

		descID.text = "아이디를 입력해 주세요.";
		descID.color = new Color( 1, 1, 1 );
		descPW.text = "비밀번호를 입력해 주세요.";
		descPW.color = new Color( 1, 1, 1 );
		descPWVerify.text = "비밀번호를 입력해 주세요.";
		descPWVerify.color = new Color( 1, 1, 1 );
		descNickname.text = "닉네임을 입력해 주세요.";
		descNickname.color = new Color( 1, 1, 1 );


		m_bPassID = false;
		m_bPassPW = false;
		m_bPassPWVerify = false;
		m_bPassNickname = false;

		// Pushed here and popped in OnDisable, so the handler is registered only while this dialog
		// is active.
		XLoginManager.BackButtonPush( gameObject, OnPressBack );
	}

	private void OnDisable()
	{
		XLoginManager.BackButtonPop( gameObject );
	}

	private void OnDestroy()
	{
		StopAllCoroutines();
	}

	/// <summary>
	/// Sets the hint to the success text first and lets each failing rule replace it. The first
	/// failing rule, checked in the order length, leading digit, non-alphanumeric character,
	/// decides the message.
	/// </summary>
	private bool CheckID( string currentText )
	{
		descID.color = new Color( 1, 1, 1 );
		descID.text = "사용가능 합니다.";
		m_bPassID = true;

		if( currentText.Length < ZGameApp.minUserID ) {
			descID.color = new Color( 1, 0.3f, 0.3f );
			descID.text = "아이디가 너무 짧습니다.";
			m_bPassID = false;
		}
		else if( currentText.Length > ZGameApp.maxUserID ) {
			descID.color = new Color( 1, 0.3f, 0.3f );
			descID.text = "아이디가 너무 깁니다.";
			m_bPassID = false;
		}
		else {
			// The length has already passed the minimum here, so the first character is read only
			// for strings that reached this branch.
			char[] chars = currentText.ToCharArray();

			if( chars[0] >= '0' && chars[0] <= '9' ) {
				descID.color = new Color( 1, 0.3f, 0.3f );
				descID.text = "숫자로 시작할 수 없습니다.";
				m_bPassID = false;
			}
			else {
				// Only ASCII letters and digits pass: "ab_12" stops at '_', and a Hangul character
				// also fails.
				foreach( var c in chars ) {
					if( ( c < 'a' || c > 'z' ) &&
						( c < 'A' || c > 'Z' ) &&
						( c < '0' || c > '9' ) ) {
						descID.color = new Color( 1, 0.3f, 0.3f );
						descID.text = "특수문자를 사용할 수 없습니다.";
						m_bPassID = false;
						break;
					}
				}
			}
		}

		return m_bPassID;
	}

	/// <summary>
	/// Checks only the length range; anything further is left to the server check started by
	/// OnSubmitPW.
	/// </summary>
	private bool CheckPW( string currentText )
	{
		descPW.color = new Color( 1, 1, 1 );
		descPW.text = "사용가능 합니다.";
		m_bPassPW = true;

		if( currentText.Length < ZGameApp.minUserPW ) {
			descPW.color = new Color( 1, 0.3f, 0.3f );
			descPW.text = "비밀번호가 너무 짧습니다.";
			m_bPassPW = false;
		}
		else if( currentText.Length > ZGameApp.maxUserPW ) {
			descPW.color = new Color( 1, 0.3f, 0.3f );
			descPW.text = "비밀번호가 너무 깁니다.";
			m_bPassPW = false;
		}

		return m_bPassPW;
	}

	/// <summary>
	/// An empty confirmation clears the flag without changing the hint, so the prompt text stays.
	/// Otherwise the two fields must match exactly.
	/// </summary>
	private bool CheckPWVerify()
	{
		if( inputPWVerify.text.Length > 0 ) {
			if( inputPW.text == inputPWVerify.text ) {
				descPWVerify.color = new Color( 1, 1, 1 );
				descPWVerify.text = "사용가능 합니다.";
				m_bPassPWVerify = true;
			}
			else {
				descPWVerify.color = new Color( 1, 0.3f, 0.3f );
				descPWVerify.text = "비밀번호가 일치하지 않습니다.";
				m_bPassPWVerify = false;
			}
		}
		else {
			m_bPassPWVerify = false;
		}

		return m_bPassPWVerify;
	}

	/// <summary>
	/// On the completion page back is ignored, so the user leaves only through OnButtonComplete. On
	/// the confirmation page it returns to the input form instead of closing.
	/// </summary>
	void OnPressBack()
	{
		if( completeObj.activeSelf ) {
			// block
		}
		else if( verifyObj.activeSelf ) {
			verifyObj.SetActive( false );
			inputObj.SetActive( true );
		}
		else {
			OnButtonClose();
		}
	}

	/// <summary>
	/// Restores the page layout set in Awake before hiding the dialog, and resets and re-enables
	/// the tween so it replays from the start on the next opening.
	/// </summary>
	void OnButtonClose()
	{
		tweenAlpha.Reset();
		tweenAlpha.enabled = true;
		policyObj.SetActive( true );
		inputObj.SetActive( false );
		verifyObj.SetActive( false );
		completeObj.SetActive( false );
		contentsObj.SetActive( false );
		gameObject.SetActive( false );
	}

	void OnBlurTweenComplete()
	{
		contentsObj.SetActive( true );
	}
	void OnButtonAgreement()
	{
		if( false == checkPolicy.isChecked ) {
			XLoginManager.instance.MessageBox( "약관동의에 체크해 주세요.", "확인", null, null );
		}
		else {
			checkPolicy.isChecked = false;
			policyObj.SetActive( false );
			inputObj.SetActive( true );
		}
	}

	/// <summary>
	/// Flags are checked in the order ID, password, confirmation, nickname, and only the first
	/// failure is reported. When all pass, the confirmation page shows the ID and nickname to be
	/// registered.
	/// </summary>
	void OnButtonRegistration()
	{
		if( false == m_bPassID ) {
			XLoginManager.instance.MessageBox( "아이디를 다시 확인해주세요.", "확인", null, null );
		}
		else if( false == m_bPassPW ) {
			XLoginManager.instance.MessageBox( "비밀번호를 다시 확인해주세요.", "확인", null, null );
		}
		else if( false == m_bPassPWVerify ) {
			XLoginManager.instance.MessageBox( "비밀번호를 다시 확인해주세요.", "확인", null, null );
		}
		else if( false == m_bPassNickname ) {
			XLoginManager.instance.MessageBox( "닉네임을 다시 확인해주세요.", "확인", null, null );
		}
		else {
			labelID.text = string.Format( "아이디 : {0}", inputID.text );
			labelNickname.text = string.Format( "닉네임 : {0}", inputNickname.text );

			inputObj.SetActive( false );
			verifyObj.SetActive( true );
		}
	}

	/// <summary>
	/// The server request is sent only if the local rules pass; the wait indicator pushed here is
	/// popped in OnNetCheckID.
	/// </summary>
	public void OnSubmitID( string inputText )
	{
		if( true == CheckID( inputText ) ) {
			XLoginManager.instance.PushWait( gameObject, "" );
			Dictionary<string, string> args = new Dictionary<string, string>();
			args.Add( "username", inputText );
			StartCoroutine( ZGameNet.ReqServer( ZGameURL.CheckIDURL, args, OnNetCheckID ) );
		}
	}

	public void OnSubmitPW( string inputText )
	{
		if( true == CheckPW( inputText ) ) {
			XLoginManager.instance.PushWait( gameObject, "" );
			Dictionary<string, string> args = new Dictionary<string, string>();
			args.Add( "passwd", inputText );
			StartCoroutine( ZGameNet.ReqServer( ZGameURL.CheckPWURL, args, OnNetCheckPW ) );
		}
	}

	public void OnSubmitPWVerify( string inputText )
	{
		CheckPWVerify();
	}

	/// <summary>
	/// Length is the count of non-zero bytes in the UTF-16 little-endian encoding: "ab" gives bytes
	/// 61 00 62 00 and counts 2, while a character whose two bytes are both non-zero counts 2 by
	/// itself.
	/// </summary>
	public void OnSubmitNickname( string inputText )
	{
		UnicodeEncoding unicode = new UnicodeEncoding();
		byte[] bytes = unicode.GetBytes( inputText );
		int nCount = 0;
		foreach( byte b in bytes ) {
			if( b != 0 )
				nCount++;
		}

		if( nCount < ZGameApp.minNickname ) {
			descNickname.color = new Color( 1, 0.3f, 0.3f );
			descNickname.text = "닉네임이 너무 짧습니다.";
			m_bPassNickname = false;
		}
		else if( nCount > ZGameApp.maxNickname ) {
			descNickname.color = new Color( 1, 0.3f, 0.3f );
			descNickname.text = "닉네임이 너무 깁니다.";
			m_bPassNickname = false;
		}
		else if( false == ZGameUtils.IsAllowedNickname( inputText ) ) {
			descNickname.color = new Color( 1, 0.3f, 0.3f );
			descNickname.text = "특수문자를 사용할 수 없습니다.";
			m_bPassNickname = false;
		}
		else {
			descNickname.color = new Color( 1, 1, 1 );
			descNickname.text = "사용가능 합니다.";
			m_bPassNickname = true;

			// Reached only if an empty string passed the length and character checks. The flag
			// then stays true, but the prompt is restored and no request is sent.
			if( string.IsNullOrEmpty( inputText ) ) {
				descNickname.text = "닉네임을 입력해 주세요.";
				descNickname.color = new Color( 1, 1, 1 );
			}
			else {
				XLoginManager.instance.PushWait( gameObject, "" );
				Dictionary<string, string> args = new Dictionary<string, string>();
				args.Add( "nickname", inputText );
				StartCoroutine( ZGameNet.ReqServer( ZGameURL.CheckNicknameURL, args, OnNetCheckNickname ) );
			}
		}
	}


	/// <summary>
	/// Sends the confirmation field as a second password value alongside the first, so the server
	/// receives both.
	/// </summary>
	void OnButtonRegister()
	{
		XLoginManager.instance.PushWait( gameObject, "" );
		Dictionary<string, string> args = new Dictionary<string, string>();
		args.Add( "username", inputID.text );
		args.Add( "nickname", inputNickname.text );
		args.Add( "passwd1", inputPW.text );
		args.Add( "passwd2", inputPWVerify.text );
		StartCoroutine( ZGameNet.ReqServer( ZGameURL.RegisterURL, args, OnNetRegister ) );
	}

	/// <summary>
	/// Logs in with the credentials stored by OnNetRegister, then closes the dialog.
	/// </summary>
	void OnButtonComplete()
	{
		XLoginManager.instance.GameLogin( ZGameApp.UserID, ZGameApp.UserPW, true );
		OnButtonClose();
	}

	void OnNetCheckID( int result, LitJson.JsonData jsonData )
	{
		XLoginManager.instance.PopWait( gameObject, "" );

		switch( result ) {
			case ZGameNet.ZERROR_NONE:
				bool bUsed = false;

				// A missing "use" key is logged and leaves bUsed false, so the ID is treated as
				// available.
				try { bUsed = int.Parse( jsonData["use"].ToString() ) == 1; }
				catch( KeyNotFoundException e ) { Debug.LogException( e ); }

				if( bUsed ) {
					descID.color = new Color( 1, 0.3f, 0.3f );
					descID.text = "이미 사용중인 아이디입니다.";
					m_bPassID = false;
				}
				else {
					descID.color = new Color( 1, 1, 1 );
					descID.text = "사용가능 합니다.";
					m_bPassID = true;
				}
				break;
			default:
				descID.color = new Color( 1, 0.3f, 0.3f );
				descID.text = "사용할 수 없는 아이디입니다.";
				m_bPassID = false;
				break;
		}
	}

	void OnNetCheckPW( int result, LitJson.JsonData jsonData )
	{
		XLoginManager.instance.PopWait( gameObject, "" );

		switch( result ) {
			case ZGameNet.ZERROR_NONE:
				descPW.color = new Color( 1, 1, 1 );
				descPW.text = "사용가능 합니다.";
				m_bPassPW = true;

				// A newly accepted password may now match or differ from the confirmation field,
				// so that flag is recomputed.
				CheckPWVerify();
				break;
			default:
				descPW.color = new Color( 1, 0.3f, 0.3f );
				descPW.text = "사용할 수 없습니다.";
				m_bPassPW = false;
				break;
		}
	}

	void OnNetCheckNickname( int result, LitJson.JsonData jsonData )
	{
		XLoginManager.instance.PopWait( gameObject, "" );

		switch( result ) {
			case ZGameNet.ZERROR_NONE:
				bool bUsed = false;

				// As in OnNetCheckID, a missing "use" key leaves the nickname treated as
				// available.
				try { bUsed = int.Parse( jsonData["use"].ToString() ) == 1; }
				catch( KeyNotFoundException e ) { Debug.LogException( e ); }

				if( bUsed ) {
					descNickname.color = new Color( 1, 0.3f, 0.3f );
					descNickname.text = "이미 사용중인 닉네임입니다.";
					m_bPassNickname = false;
				}
				else {
					descNickname.color = new Color( 1, 1, 1 );
					descNickname.text = "사용가능 합니다.";
					m_bPassNickname = true;
				}
				break;
			default:
				descNickname.color = new Color( 1, 0.3f, 0.3f );
				descNickname.text = "사용할 수 없는 닉네임입니다.";
				m_bPassNickname = false;
				break;
		}
	}

	/// <summary>
	/// On success the credentials are kept in ZGameApp for OnButtonComplete. On failure the user
	/// goes back to the input form with the entered values still in place.
	/// </summary>
	void OnNetRegister( int result, LitJson.JsonData jsonData )
	{
		XLoginManager.instance.PopWait( gameObject, "" );

		switch( result ) {
			case ZGameNet.ZERROR_NONE:
				ZGameApp.UserID = inputID.text;
				ZGameApp.UserPW = inputPW.text;

				verifyObj.SetActive( false );
				completeObj.SetActive( true );
				break;
			default:
				XLoginManager.instance.MessageBox( "등록정보가 올바르지 않습니다.\n확인 후 다시 시도해 주세요.", "확인", null, null );

				verifyObj.SetActive( false );
				inputObj.SetActive( true );
				break;
		}
	}
}
