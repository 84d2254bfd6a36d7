// Stand-in for Prime31's EtceteraAndroid plugin (the device's native dialogs, toasts and notifications):
// they print to the console. An alert waits for an answer (the console's `alert BUTTON`), which
// EtceteraAndroidManager raises as the plugin's events.
using System;

public static class EtceteraAndroid
{
	static int s_NextNotification = 1;

	/// <summary>The buttons of the alert on screen, or null when none is open; the text of the last alert.</summary>
	public static string[] openAlert { get; private set; }
	public static string lastAlert { get; private set; }

	public static void showAlert(string title, string message, string positiveButton)
	{
		showAlert(title, message, positiveButton, string.Empty);
	}

	public static void showAlert(string title, string message, string positiveButton, string negativeButton)
	{
		openAlert = string.IsNullOrEmpty(negativeButton) ? new[] { positiveButton } : new[] { positiveButton, negativeButton };
		lastAlert = "[" + title + "] " + message;
		Console.WriteLine("[alert] " + lastAlert + " [" + string.Join("] [", openAlert) + "]");
	}

	/// <summary>Answers the open alert with a button, or with "cancel" (the Back key).</summary>
	public static void answerAlert(string button)
	{
		if (openAlert == null) throw new InvalidOperationException("no alert is open");
		openAlert = null;
		if (button == "cancel") EtceteraAndroidManager.alertCancelledEvent?.Invoke();
		else EtceteraAndroidManager.alertButtonClickedEvent?.Invoke(button);
	}

	public static void showToast(string text, bool useShortDuration)
	{
		Console.WriteLine("[toast] " + text);
	}

	public static void showProgressDialog(string title, string message)
	{
		Console.WriteLine("[progress] " + title + ": " + message);
	}

	public static void hideProgressDialog()
	{
		Console.WriteLine("[progress hidden]");
	}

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

public static class EtceteraAndroidManager
{
	public static Action<string> alertButtonClickedEvent;
	public static Action alertCancelledEvent;
}
