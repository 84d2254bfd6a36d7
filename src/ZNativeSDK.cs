// 안드로이드 플러그인 연결
public static class ZNativeSDK
{
	public static int EnergyChargeNotification(long seconds)
	{
		return EtceteraAndroid.scheduleNotification(seconds, "STUM", "에너지가 모두 충전되었습니다.", "STUM", string.Empty);
	}

	public static void CancelNotification(int id)
	{
		EtceteraAndroid.cancelNotification(id);
	}
}
