// 안드로이드 플러그인 연결
public static class ZNativeSDK
{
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

	// 구글 결제: 결과는 GoogleIABManager 이벤트로 온다
	public static void StartBilling()
	{
		GoogleIAB.init();
	}

	public static void EndBilling()
	{
		GoogleIAB.unbindService();
	}

	public static void QueryInventory(string[] products)
	{
		GoogleIAB.queryInventory(products);
	}

	public static void PurchaseProduct(string productID)
	{
		GoogleIAB.purchaseProduct(productID);
	}

	public static void ConsumeProduct(string productID)
	{
		GoogleIAB.consumeProduct(productID);
	}
}
