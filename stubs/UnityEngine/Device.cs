// Stand-in for the Unity engine (UnityEngine.dll): the device. A fixed screen held landscape, no vibrator:
// the Back key comes from the console (PlayerLoop.PressKey). The device's Java side, its acceleration
// ("X Y Z") and its location ("LAT LON"; the location service is not enabled by the user while unset)
// answer from a table of named answers (the console's `device NAME VALUE`).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	public enum KeyCode { None = 0, Escape = 27 }

	public static class Input
	{
		internal static KeyCode s_Key;
		internal static int s_KeyFrame = -1;

		public static bool GetKeyDown(KeyCode key) { return key == s_Key && Time.frameCount == s_KeyFrame; }

		public static LocationService location { get; } = new LocationService();

		public static Vector3 acceleration { get { float[] v = Answer("acceleration", 3); return new Vector3(v[0], v[1], v[2]); } }

		// an answer of the device's table as numbers, zeros while unset
		internal static float[] Answer(string name, int count)
		{
			string[] words = AndroidJavaObject.answers.GetValueOrDefault(name, "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
			float[] v = new float[count];
			for (int i = 0; i < count && i < words.Length; i++) v[i] = float.Parse(words[i], CultureInfo.InvariantCulture);
			return v;
		}

		public static DeviceOrientation deviceOrientation { get { return DeviceOrientation.LandscapeLeft; } }
	}

	public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }

	public static class Handheld
	{
		public static void Vibrate() { }
	}

	public enum LocationServiceStatus { Stopped, Initializing, Running, Failed }

	public struct LocationInfo
	{
		public float latitude;
		public float longitude;
	}

	public sealed class LocationService
	{
		LocationServiceStatus m_Status;

		public bool isEnabledByUser { get { return AndroidJavaObject.answers.ContainsKey("location"); } }
		public LocationServiceStatus status { get { return m_Status; } }
		public LocationInfo lastData
		{
			get { float[] at = Input.Answer("location", 2); return m_Status == LocationServiceStatus.Running ? new LocationInfo { latitude = at[0], longitude = at[1] } : new LocationInfo(); }
		}
		public void Start() { if (isEnabledByUser) m_Status = LocationServiceStatus.Running; }
		public void Stop() { m_Status = LocationServiceStatus.Stopped; }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = 3 }

	public static class Screen
	{
		public static int width { get { return orientation == ScreenOrientation.Portrait ? 720 : 1280; } }
		public static int height { get { return orientation == ScreenOrientation.Portrait ? 1280 : 720; } }
		public static int sleepTimeout;
		public static ScreenOrientation orientation = ScreenOrientation.LandscapeLeft;
		public static bool autorotateToLandscapeLeft, autorotateToLandscapeRight, autorotateToPortrait, autorotateToPortraitUpsideDown;
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier { get { return "stum-player-device"; } }
	}

	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Color = 2, Depth = 3, Nothing = 4 }

	/// <summary>An object of the device's Java side. A call is answered from the table of named answers, by the
	/// call's name (the game plugin's contacts and Kakao calls by the short names "contacts" and "kakao"); an
	/// unset answer is the type's default, and a call for a Java object gives that object. A call for nothing prints.</summary>
	public class AndroidJavaObject : IDisposable
	{
		public static readonly Dictionary<string, string> answers = new Dictionary<string, string>();
		static readonly Dictionary<string, string> s_Names = new Dictionary<string, string> { { "GetContactsPhoneData", "contacts" }, { "isAvailableIntent", "kakao" } };
		readonly string m_Name;

		public AndroidJavaObject(string className, params object[] args) { m_Name = className; }

		public T Call<T>(string methodName, params object[] args) { return Answer<T>(methodName); }

		public void Call(string methodName, params object[] args)
		{
			Console.WriteLine("[device] " + methodName + "(" + string.Join(", ", args) + ")");
		}

		public T CallStatic<T>(string methodName, params object[] args) { return Answer<T>(methodName); }

		public T GetStatic<T>(string fieldName) { return Answer<T>(fieldName); }

		static T Answer<T>(string name)
		{
			if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(name);
			return answers.TryGetValue(s_Names.GetValueOrDefault(name, name), out string value) ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture) : default(T);
		}

		public override string ToString() { return m_Name; }

		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
