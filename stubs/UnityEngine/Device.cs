// Stand-in for the Unity engine (UnityEngine.dll): the device. A fixed screen held landscape, no sensors
// and no vibrator: the Back key comes from the console (PlayerLoop.PressKey), the location service is
// not enabled by the user.
namespace UnityEngine
{
	public enum KeyCode { None = 0, Escape = 27 }

	public static class Input
	{
		internal static KeyCode s_Key;
		internal static int s_KeyFrame = -1;

		public static bool GetKeyDown(KeyCode key) { return key == s_Key && Time.frameCount == s_KeyFrame; }

		public static LocationService location { get; } = new LocationService();

		public static Vector3 acceleration { get { return Vector3.zero; } }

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
		public bool isEnabledByUser { get { return false; } }
		public LocationServiceStatus status { get { return LocationServiceStatus.Stopped; } }
		public LocationInfo lastData { get { return new LocationInfo(); } }
		public void Start() { }
		public void Stop() { }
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
}
