// Stand-in for Prime31's EtceteraAndroid plugin (the device's native dialogs and notifications):
// it prints to the console.
using System;

public static class EtceteraAndroid
{
	static int s_NextNotification = 1;

	public static int scheduleNotification(long secondsFromNow, string title, string subtitle, string tickerText, string extraData)
	{
		int id = s_NextNotification++;
		Console.WriteLine("[notification " + id + " in " + secondsFromNow + " s] " + title + ": " + subtitle);
		return id;
	}

	public static void cancelNotification(int notificationId)
	{
		Console.WriteLine("[notification " + notificationId + " cancelled]");
	}
}
