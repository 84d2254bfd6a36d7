// Stand-in for Prime31's Facebook and Twitter plugins (the sign-in services): a sign-in is refused (the
// failure events are raised) and nothing is posted; what they would show prints to the console. Only a
// test's own call (signIn, not the plugins') signs in, with the friends it gives.
using System;
using System.Collections.Generic;

namespace Prime31
{
	public class P31Error
	{
		public string message;

		public P31Error(string message) { this.message = message; }

		public override string ToString() { return message; }
	}

	public static class Utils
	{
		public static void logObject(object obj) { UnityEngine.Debug.Log(Json.jsonEncode(obj)); }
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
	internal static object s_Friends;

	/// <summary>A test's sign-in, ended as a real one: the session opens; friends is the Graph API's answer to me/friends.</summary>
	public static void signIn(object friends)
	{
		s_SessionValid = true;
		s_Friends = friends;
		FacebookManager.sessionOpenedEvent?.Invoke();
	}

	public static void init() { }

	public static void setSessionLoginBehavior(FacebookSessionLoginBehavior loginBehavior) { }

	public static bool isSessionValid() { return s_SessionValid; }

	public static void login()
	{
		Console.WriteLine("[facebook] sign-in refused");
		FacebookManager.loginFailedEvent?.Invoke(new Prime31.P31Error("the sign-in was refused"));
	}

	public static void logout() { s_SessionValid = false; }

	public static string getAccessToken() { return s_SessionValid ? "stand-in-token" : null; }

	public static void showDialog(string dialogType, Dictionary<string, string> parameters)
	{
		if (!s_SessionValid) Console.WriteLine("[facebook] " + dialogType + " refused: not signed in");
		else Console.WriteLine("[facebook " + dialogType + "] " + string.Join(", ", parameters));
	}
}

/// <summary>The Graph API calls; without a session they get no token and no friends, and post nothing.</summary>
public class Facebook
{
	public static Facebook instance { get; } = new Facebook();

	public string accessToken;

	public void getAppAccessToken(string appId, string appSecret, Action<string> completionHandler)
	{
		completionHandler(FacebookAndroid.getAccessToken());
	}

	public void getFriends(Action<string, object> completionHandler)
	{
		if (FacebookAndroid.isSessionValid()) completionHandler(null, FacebookAndroid.s_Friends);
		else completionHandler("not signed in to Facebook", null);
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

	/// <summary>A test's sign-in, ended as a real one.</summary>
	public static void signIn(string username)
	{
		s_LoggedIn = true;
		TwitterManager.loginSucceededEvent?.Invoke(username);
	}

	public static void init(string consumerKey, string consumerSecret) { }

	public static bool isLoggedIn() { return s_LoggedIn; }

	public static void showLoginDialog()
	{
		Console.WriteLine("[twitter] sign-in refused");
		TwitterManager.loginFailedEvent?.Invoke("the sign-in was refused");
	}

	public static void logout() { s_LoggedIn = false; }

	public static void postStatusUpdate(string status)
	{
		Console.WriteLine(s_LoggedIn ? "[twitter] posted: " + status : "[twitter] post refused: not signed in");
	}
}
