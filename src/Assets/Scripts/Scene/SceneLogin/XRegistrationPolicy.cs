/*
 * Shows one of four policy pages inside this panel, or hides the panel. Each Open method activates
 * the panel and enables exactly one page object while disabling the other three. Pressing Escape
 * closes the panel, unless the login manager's input wait is active.
 */
using UnityEngine;

public class XRegistrationPolicy : MonoBehaviour
{
	public GameObject dotsPolicy = null;
	public GameObject gpsPolicy = null;
	public GameObject privacyPolicy = null;
	public GameObject usingPolicy = null;

	private void Update()
	{
		if( Input.GetKeyDown( KeyCode.Escape ) ) {
			if( !XLoginManager.instance.inputWait.isWait ) {
				OnButtonBack();
			}
		}
	}

	void OnButtonBack()
	{
		gameObject.SetActive( false );
	}

	/// <summary>
	/// All four page fields must be assigned, because every Open method calls SetActive on each of
	/// them.
	/// </summary>
	void OpenDotPolicy()
	{
		gameObject.SetActive( true );
		dotsPolicy.SetActive( true );
		gpsPolicy.SetActive( false );
		privacyPolicy.SetActive( false );
		usingPolicy.SetActive( false );
	}
	void OpenGpsPolicy()
	{
		gameObject.SetActive( true );
		dotsPolicy.SetActive( false );
		gpsPolicy.SetActive( true );
		privacyPolicy.SetActive( false );
		usingPolicy.SetActive( false );
	}
	void OpenPrivacyPolicy()
	{
		gameObject.SetActive( true );
		dotsPolicy.SetActive( false );
		gpsPolicy.SetActive( false );
		privacyPolicy.SetActive( true );
		usingPolicy.SetActive( false );
	}
	void OpenUsingPolicy()
	{
		gameObject.SetActive( true );
		dotsPolicy.SetActive( false );
		gpsPolicy.SetActive( false );
		privacyPolicy.SetActive( false );
		usingPolicy.SetActive( true );
	}

}
