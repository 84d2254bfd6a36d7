// Stand-in for Prime31's EtceteraAndroid plugin (the device's native dialogs, toasts and notifications):
// they print to the console. An alert waits for an answer (the console's `alert BUTTON`), which
// EtceteraAndroidManager raises as the plugin's events; the album or camera chooser waits for an image file
// (the console's `photo FILE`). The image helpers work on files through SkiaSharp.
using System;
using System.IO;
using SkiaSharp;
using UnityEngine;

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

	/// <summary>The photo chooser on screen ("album" or "camera"), or null when none is open.</summary>
	public static string openChooser { get; private set; }
	static string s_PhotoName;

	public static void promptForPictureFromAlbum(string name) { Choose("album", name); }

	public static void promptToTakePhoto(string name) { Choose("camera", name); }

	static void Choose(string kind, string name)
	{
		openChooser = kind;
		s_PhotoName = name;
		Console.WriteLine("[photo " + kind + "] choose an image");
	}

	/// <summary>Answers the open chooser with an image file, which the device copies into the app's folder under
	/// the asked name, or with "cancel".</summary>
	public static void answerPhoto(string file)
	{
		if (openChooser == null) throw new InvalidOperationException("no photo chooser is open");
		if (file != "cancel" && !File.Exists(file)) throw new ArgumentException("no file " + file);
		bool album = openChooser == "album";
		openChooser = null;
		if (file == "cancel")
		{
			(album ? EtceteraAndroidManager.albumChooserCancelledEvent : EtceteraAndroidManager.photoChooserCancelledEvent)?.Invoke();
			return;
		}
		string path = Path.Combine(Application.persistentDataPath, s_PhotoName);
		File.Copy(file, path, true);
		(album ? EtceteraAndroidManager.albumChooserSucceededEvent : EtceteraAndroidManager.photoChooserSucceededEvent)?.Invoke(path);
	}

	public static Vector2 getImageSizeAtPath(string filePath)
	{
		using (SKCodec codec = SKCodec.Create(filePath))
			return new Vector2(codec.Info.Width, codec.Info.Height);
	}

	/// <summary>Scales the image file in place (written as JPEG).</summary>
	public static void scaleImageAtPath(string filePath, float scale)
	{
		using (SKBitmap bmp = SKBitmap.Decode(filePath))
		using (SKBitmap scaled = bmp.Resize(new SKImageInfo((int)(bmp.Width * scale), (int)(bmp.Height * scale)), new SKSamplingOptions(SKFilterMode.Linear)))
		using (SKImage img = SKImage.FromBitmap(scaled))
			File.WriteAllBytes(filePath, img.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray());
	}

	public static Texture2D textureFromFileAtPath(string filePath)
	{
		Texture2D tex = new Texture2D(1, 1);
		return tex.LoadImage(File.ReadAllBytes(filePath)) ? tex : null;
	}

	public static void showToast(string text, bool useShortDuration)
	{
		// useShortDuration is ignored here, while the plugin shows a short or a long toast by it.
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
		// The notification is only printed and never fires, and tickerText and extraData are
		// ignored, unlike the plugin, which posts it on the device.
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
	public static Action<string> albumChooserSucceededEvent, photoChooserSucceededEvent;
	public static Action albumChooserCancelledEvent, photoChooserCancelledEvent;
}
