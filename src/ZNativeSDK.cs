// 안드로이드 플러그인 연결
using UnityEngine;

public static class ZNativeSDK
{
	/// <summary>
	/// Starts only the Facebook plugin. Billing and Twitter have their own start calls below.
	/// </summary>
	public static void InitSDK()
	{
		FacebookAndroid.init();
	}

	/// <summary>
	/// An omitted negative button goes to the plugin as an empty string.
	/// </summary>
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

	/// <summary>
	/// Schedules the notice the given number of seconds ahead. The returned id is what
	/// CancelNotification needs to withdraw it.
	/// </summary>
	public static int EnergyChargeNotification(long seconds)
	{
		return EtceteraAndroid.scheduleNotification(seconds, "STUM", "에너지가 모두 충전되었습니다.", "STUM", string.Empty);
	}

	public static void CancelNotification(int id)
	{
		EtceteraAndroid.cancelNotification(id);
	}

	// 구글 결제: 결과는 GoogleIABManager 이벤트로 온다
	public static void StartBilling()
	{
		GoogleIAB.init();
	}

	/// <summary>
	/// Unbinds the billing service that StartBilling bound.
	/// </summary>
	public static void EndBilling()
	{
		GoogleIAB.unbindService();
	}

	/// <summary>
	/// Takes product ID strings, such as those from ZShopItem.GetCrystalProducts. The owned
	/// purchases arrive through the inventory event.
	/// </summary>
	public static void QueryInventory(string[] products)
	{
		GoogleIAB.queryInventory(products);
	}

	public static void PurchaseProduct(string productID)
	{
		GoogleIAB.purchaseProduct(productID);
	}

	/// <summary>
	/// On Google Play a bought consumable must be consumed before the same product can be bought
	/// again.
	/// </summary>
	public static void ConsumeProduct(string productID)
	{
		GoogleIAB.consumeProduct(productID);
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
		// Uses single sign-on through the installed Facebook app and falls back to a web login
		// when the app is missing.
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

	public static bool FacebookHasAccessToken()
	{
		// A null or empty token both count as no token.
		return !string.IsNullOrEmpty(Facebook.instance.accessToken);
	}

	// 친구 목록 (설치 여부, 점수 포함)
	public static void FacebookFriends(System.Action<string, object> completionHandler)
	{
		// The handler receives the plugin's error string and its result object.
		Facebook.instance.getFriends(completionHandler);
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

	// 문자 보내기: 플러그인이 SMS 작성 화면을 연다
	public static void SMSComposer(string message, string phoneNumber)
	{
		// Gets the current activity from UnityPlayer and the plugin's singleton through its static
		// instance(), then calls ShowSMSComposer with the phone number ahead of the message, the
		// reverse of this method's parameters. Each using block disposes its Java reference.
		using (AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		using (AndroidJavaObject obj_Activity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
		using (AndroidJavaClass cls_StumUnityPlugin = new AndroidJavaClass("com.alremex.stumplugin.StumUnityPluginActivity"))
		using (AndroidJavaObject obj_StumUnityPlugin = cls_StumUnityPlugin.CallStatic<AndroidJavaObject>("instance"))
		{
			obj_StumUnityPlugin.Call("ShowSMSComposer", obj_Activity, phoneNumber, message);
		}
	}
}
