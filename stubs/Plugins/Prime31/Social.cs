// Stand-in for Prime31's Facebook and Twitter plugins (the sign-in services): a sign-in is refused (the
// failure events are raised) and nothing is posted; what they would show prints to the console.
using System;

namespace Prime31
{
	public class P31Error
	{
		public string message;

		public P31Error(string message) { this.message = message; }

		public override string ToString() { return message; }
	}
}

public enum FacebookSessionLoginBehavior { SSO_WITH_FALLBACK }

public static class FacebookManager
{
	public static Action sessionOpenedEvent;
	public static Action<Prime31.P31Error> loginFailedEvent;
}

public static class FacebookAndroid
{
	static bool s_SessionValid;

	public static void init() { }

	public static void setSessionLoginBehavior(FacebookSessionLoginBehavior loginBehavior) { }

	public static bool isSessionValid() { return s_SessionValid; }

	public static void login()
	{
		Console.WriteLine("[facebook] sign-in refused");
		FacebookManager.loginFailedEvent?.Invoke(new Prime31.P31Error("the sign-in was refused"));
	}

	public static void logout() { s_SessionValid = false; }
}

/// <summary>The Graph API calls; without a session they get no token and post nothing.</summary>
public class Facebook
{
	public static Facebook instance { get; } = new Facebook();

	public void getAppAccessToken(string appId, string appSecret, Action<string> completionHandler)
	{
		completionHandler(null);
	}

	public void postScore(int score, Action<bool> completionHandler)
	{
		completionHandler(FacebookAndroid.isSessionValid());
	}
}

public static class TwitterManager
{
	public static Action<string> loginSucceededEvent;
	public static Action<string> loginFailedEvent;
}

public static class TwitterAndroid
{
	static bool s_LoggedIn;

	public static void init(string consumerKey, string consumerSecret) { }

	public static bool isLoggedIn() { return s_LoggedIn; }

	public static void showLoginDialog()
	{
		Console.WriteLine("[twitter] sign-in refused");
		TwitterManager.loginFailedEvent?.Invoke("the sign-in was refused");
	}

	public static void logout() { s_LoggedIn = false; }
}
