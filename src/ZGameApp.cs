/*
 * Holds the client's process-wide static settings and state, shared by every scene: build
 * identifiers, account length limits, the login kept in PlayerPrefs, the session cookie, option
 * flags, play timing, scoring and charge constants, and the scene loads. The session cookie is set
 * with SetSessionCookie and read back as a header table through SessionCookie. ReconnectGame and
 * Logout clear that cookie before they load the Login scene.
 */
using System.Collections;
using UnityEngine;

public static class ZGameApp
{
	#region build
	public static bool bAdminMode = false;
	public const bool bTestServer = false;

	public static string GameID = "STUM";
	public static int VersionCode = 1;
	public static int VersionAssetData = 1;
	public static string DeviceUID = string.Empty;

	public static string FacebookAppID = "YOUR_FACEBOOK_APP_ID";
	public static string FacebookAppSecretCode = "YOUR_FACEBOOK_APP_SECRET";
	#endregion

	#region account
	public static int minUserID = 4;
	public static int maxUserID = 12;
	public static int minUserPW = 4;
	public static int maxUserPW = 12;
	public static int minNickname = 2;
	public static int maxNickname = 12;

	// 자동 로그인을 위해 저장
	public static string UserID
	{
		// An ID that was never saved reads as an empty string; the setter calls PlayerPrefs.Save
		// at once, so the value is written out without waiting for the application to quit.
		get { return PlayerPrefs.GetString("UserID", string.Empty); }
		set { PlayerPrefs.SetString("UserID", value); PlayerPrefs.Save(); }
	}

	public static string UserPW
	{
		// Kept the same way as UserID; Logout empties this value and leaves UserID stored.
		get { return PlayerPrefs.GetString("UserPW", string.Empty); }
		set { PlayerPrefs.SetString("UserPW", value); PlayerPrefs.Save(); }
	}

	public static ZPlayer Player = new ZPlayer();
	public static bool bRegisteUser = false;
	public static float LocationLatitude = 0f;
	public static float LocationLongitude = 0f;
	#endregion

	#region session
	static string s_sessionCookie = null;

	public static void SetSessionCookie(string cookie)
	{
		// Surrounding whitespace is trimmed, so "abc \r\n" is stored as "abc"; a null argument
		// throws here because Trim is called on it.
		s_sessionCookie = cookie.Trim();
	}

	public static void ClearSessionCookie()
	{
		s_sessionCookie = null;
	}

	public static bool IsSessionCookieSet
	{
		// A cookie that was all whitespace trims to "" and counts as not set, the same as after
		// ClearSessionCookie.
		get { return !string.IsNullOrEmpty(s_sessionCookie); }
	}

	public static Hashtable SessionCookie
	{
		get
		{
			// A new table is built on each read, so a caller that adds more headers changes only
			// its own copy; with no cookie set, the "Cookie" entry holds null.
			Hashtable headers = new Hashtable();
			headers.Add("Cookie", s_sessionCookie);
			return headers;
		}
	}
	#endregion

	#region option
	public static bool bBGM = true;
	public static bool bPreMusic = true;
	public static bool bVibration = true;
	public static bool bGyroSensor = false;
	public static bool bNoteGuide = true;
	public static bool bVisualizer = true;
	public static bool bPushAlram = true;
	public static bool bDataAlram = true;
	public static bool bWriteReview = false;
	public static bool bToolMode = false;
	public static bool bAutoPlay = false;

	public static int screen_width;
	public static int screen_height;

	public static float vis_brightness = 1f;
	public static float vis_glow = 1f;
	public static int vis_blur = 2;
	#endregion

	#region play
	public static AssetBundle dataAssetBundle = null;
	public static int ReplayCost = 0;

	// 판정 시간 (초)
	public static float GreatTime = 0.05f;
	/// <summary>
	/// Judgement windows in seconds, widening from GreatTime 0.05 to BadTime 0.2.
	/// </summary>
	public static float CoolTime = 0.1f;
	public static float GoodTime = 0.15f;
	public static float BadTime = 0.2f;
	public static float NoteShowTime = 1.5f;
	public static float NoteDecideRatio = 0f;
	public static float DecideBonusRatio = 0.01f;

	// 아이템 효과
	public static float itemShieldBonus = 15f;
	public static float itemTimeMachineBonus = 15f;
	public static float itemTimeMachineScale = 0.5f;
	public static float ItemDecideBonus = 0.1f;
	public static float itemBoosterBonus = 2f;
	public static float itemStumChargeBonus = 0.1f;

	// 점수
	public static int GreatScore = 100;
	public static int CoolScore = 70;
	public static int GoodScore = 40;
	public static int BadScore = 10;
	public static int ComboBonusScore = 10;
	public static int AddNoteScore = 10;
	public static int MaxHP = 100;

	// 스텀 타임
	public static float StumTimeDuration = 5f;	// a stum-time bonus second: the 20 % XStumPoint shows
	public static int StumChargeMax = 100;
	public static int StumChargeGreat = 4;
	public static int StumChargeCool = 3;
	public static int StumChargeGood = 2;
	public static int StumChargeBad = 0;
	public static int StumChargeMiss = -5;
	#endregion

	#region scene
	public static void LoadLoginScene()
	{
		// Application.LoadLevel replaces the current scene with the scene of that name, which must
		// be in the build's scene list.
		Application.LoadLevel("Login");
	}

	public static void LoadMainScene()
	{
		Application.LoadLevel("Main");
	}

	public static void LoadPlayScene()
	{
		Application.LoadLevel("Play");
	}

	public static void LoadStumPlayerScene()
	{
		Application.LoadLevel("StumPlayer");
	}

	// 세션을 끊고 처음부터 다시 접속
	public static void ReconnectGame()
	{
		// The cookie is cleared first, so the Login scene starts with IsSessionCookieSet false.
		ClearSessionCookie();
		ZReconnect.Instance.ClearRequest();
		LoadLoginScene();
	}

	public static void Logout()
	{
		// Only the password is emptied: the stored UserID survives the logout.
		UserPW = string.Empty;
		ReconnectGame();
	}
	#endregion
}
