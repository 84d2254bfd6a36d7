// 안드로이드 플러그인 연결
public static class ZNativeSDK
{
	public static void InitSDK()
	{
		FacebookAndroid.init();
	}

	public static void ShowAlert(string title, string message, string positiveButton, string negativeButton = "")
	{
		EtceteraAndroid.showAlert(title, message, positiveButton, negativeButton);
	}

	public static void ShowToast(string message, bool bShort)
	{
		EtceteraAndroid.showToast(message, bShort);
	}

	public static void ShowProgress(string title, string message)
	{
		EtceteraAndroid.showProgressDialog(title, message);
	}

	public static void HideProgress()
	{
		EtceteraAndroid.hideProgressDialog();
	}

	public static int EnergyChargeNotification(long seconds)
	{
		return EtceteraAndroid.scheduleNotification(seconds, "STUM", "에너지가 모두 충전되었습니다.", "STUM", string.Empty);
	}

	public static void CancelNotification(int id)
	{
		EtceteraAndroid.cancelNotification(id);
	}

	// 사진 선택 (앨범 / 카메라): EtceteraAndroidManager 의 이벤트로 결과가 온다
	public static void AlbumImage(string fileName)
	{
		EtceteraAndroid.promptForPictureFromAlbum(fileName);
	}

	public static void TakePhoto(string fileName)
	{
		EtceteraAndroid.promptToTakePhoto(fileName);
	}

	// 페이스북
	public static bool FacebookIsValid()
	{
		return FacebookAndroid.isSessionValid();
	}

	public static void SetSessionLoginBehavior()
	{
		FacebookAndroid.setSessionLoginBehavior(FacebookSessionLoginBehavior.SSO_WITH_FALLBACK);
	}

	public static void FacebookLogin()
	{
		FacebookAndroid.login();
	}

	public static void FacebookLogout()
	{
		FacebookAndroid.logout();
	}

	// 트위터
	public static void TwitterInit()
	{
		TwitterAndroid.init("YOUR_TWITTER_CONSUMER_KEY", "YOUR_TWITTER_CONSUMER_SECRET");
	}

	public static bool TwitterIsValid()
	{
		return TwitterAndroid.isLoggedIn();
	}

	public static void TwitterLogin()
	{
		TwitterAndroid.showLoginDialog();
	}

	public static void TwitterLogout()
	{
		TwitterAndroid.logout();
	}
}
