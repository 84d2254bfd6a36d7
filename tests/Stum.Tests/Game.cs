// Test helpers: the server stand-in in-process on a free port, the client's hosts sent to it, a fresh
// PlayerPrefs folder, and coroutines run in the engine stand-in's frame loop.
using System;
using System.Collections;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Reflection;
using GameServer;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Game
{
	/// <summary>
	/// Port 0 takes a free port. This one server lives for the whole run and is shared by every
	/// test, so users added to its state stay there for later tests.
	/// </summary>
	public static readonly StumServer Server = new StumServer(0);
	static readonly StringWriter s_Output = new StringWriter();
	static readonly PlayerConsole s_Console = new PlayerConsole(s_Output);

	/// <summary>A fresh player start: no objects, no session, no device answers or position, fresh PlayerPrefs, the client's hosts sent
	/// to the server stand-in.</summary>
	public static void Start()
	{
		// Set again on every start because ServeChanged points the client at another server until
		// it is disposed.
		Environment.SetEnvironmentVariable("WWW_HOSTS", Server.HostsSetting);
		// A new GUID folder per start, so PlayerPrefs written by an earlier test are never read
		// back.
		Environment.SetEnvironmentVariable("STUM_DATA", Path.Combine(Path.GetTempPath(), "stum-tests-" + Guid.NewGuid()));
		PlayerLoop.Reset();
		ZGameApp.ClearSessionCookie();
		AndroidJavaObject.answers.Clear();
		ZGameApp.LocationLatitude = ZGameApp.LocationLongitude = 0f;
		ZGameApp.dataAssetBundle = null;
		ZMusicDB.Clear();
		// A private static reached by reflection; setting it to DateTime.MinValue keeps a time
		// left by an earlier test from carrying over.
		typeof(XMainManager).GetField("s_weekRecordUpdateTime", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new DateTime());
	}

	/// <summary>Starts the player as the start does: the scene table and the scene, run until idle.</summary>
	public static void Boot(string scene = "Login")
	{
		Scenes.Register();
		PlayerLoop.LoadScene(scene);
		PlayerLoop.RunUntilIdle();
	}

	/// <summary>Runs console commands; gives what they printed.</summary>
	public static string Play(params string[] commands)
	{
		// Cleared first, so the result holds only what these commands printed.
		s_Output.GetStringBuilder().Clear();
		foreach (string command in commands) s_Console.Execute(command);
		return s_Output.ToString();
	}

	/// <summary>What the commands printed on the console, the device's toasts and alerts and the server's mails included.</summary>
	public static string Printed(params string[] commands)
	{
		// Console.Out is swapped to catch the device's and the server's prints, and the finally
		// restores it even if a command throws.
		TextWriter console = Console.Out;
		StringWriter printed = new StringWriter();
		Console.SetOut(printed);
		try
		{
			return Play(commands) + printed;
		}
		finally
		{
			Console.SetOut(console);
		}
	}

	/// <summary>Fetches the last link that the printed mails hold, as a mail reader would: its text, or null.</summary>
	public static string OpenLink(string printed)
	{
		MatchCollection links = Regex.Matches(printed, @"http://127\.0\.0\.1:\d+/dots/mail/\w+");
		using (HttpClient http = new HttpClient())
		{
			// Blocks on the request; a link the server does not serve gives null, not an
			// exception.
			HttpResponseMessage answer = http.GetAsync(links[links.Count - 1].Value).Result;
			return answer.IsSuccessStatusCode ? answer.Content.ReadAsStringAsync().Result : null;
		}
	}

	public static GameObject Find(string path) { return PlayerConsole.Find(path); }

	public static bool Shown(string path) { GameObject go = Find(path); return go != null && go.activeInHierarchy; }

	public static string Label(string path) { return Find(path).GetComponent<UILabel>().text; }

	/// <summary>Sends the client's hosts to a second server whose data has these files changed, until disposed.</summary>
	public static IDisposable ServeChanged(params (string file, string text)[] changes)
	{
		string folder = Path.Combine(Path.GetTempPath(), "stum-data-" + Guid.NewGuid());
		// Copies the whole data folder and keeps subfolders through the relative path, so each
		// changed file is named relative to StumServer.DataFolder.
		foreach (string f in Directory.GetFiles(StumServer.DataFolder, "*", SearchOption.AllDirectories))
		{
			string to = Path.Combine(folder, Path.GetRelativePath(StumServer.DataFolder, f));
			Directory.CreateDirectory(Path.GetDirectoryName(to));
			File.Copy(f, to);
		}
		foreach (var (file, text) in changes) File.WriteAllText(Path.Combine(folder, file), text);
		return new Changed(new StumServer(0, folder));
	}

	sealed class Changed : IDisposable
	{
		readonly StumServer m_Server;

		public Changed(StumServer server)
		{
			m_Server = server;
			// Creating this switches the client's hosts; Dispose stops the second server, then
			// points the hosts back at the shared one.
			Environment.SetEnvironmentVariable("WWW_HOSTS", server.HostsSetting);
		}

		public void Dispose()
		{
			m_Server.Dispose();
			Environment.SetEnvironmentVariable("WWW_HOSTS", Server.HostsSetting);
		}
	}

	class Runner : MonoBehaviour { }

	/// <summary>Starts the routine on an object, as a script would, and runs frames until it ends.</summary>
	public static void Run(IEnumerator routine)
	{
		GameObject go = new GameObject("runner");
		Coroutine c = go.AddComponent<Runner>().StartCoroutine(routine);
		bool done = false;
		// A second routine yields on the first, so done turns true only once the routine under
		// test has ended.
		go.GetComponent<Runner>().StartCoroutine(Wait(c, () => done = true));
		// At most 3,600 frames (60 × 60); a routine still running then fails the assert below.
		for (int i = 0; i < 60 * 60 && !done; i++) PlayerLoop.Frame();
		// Destroyed before the assert, so a failed run leaves no runner object behind.
		UnityEngine.Object.DestroyImmediate(go);
		Assert.True(done, "the coroutine did not end");
	}

	static IEnumerator Wait(Coroutine c, Action onDone)
	{
		yield return c;
		onDone();
	}

	/// <summary>Loads the catalogue as the login scene does, with the game data bundle.</summary>
	public static void LoadCatalogue()
	{
		ZMusicDB.Clear();
		WWW data = new WWW(ZGameURL.GameDataAssetURL);
		Run(WaitFor(data));
		ZGameApp.dataAssetBundle = data.assetBundle;
		// A sentinel: a callback that never runs leaves it non-null and fails the Null check, just
		// as an error would.
		string error = "not called";
		Run(ZMusicDB.LoadMusicData(e => error = e, p => { }));
		Assert.Null(error);
	}

	/// <summary>A user the server stand-in knows, logged in through ZGameNet.ReqLogin.</summary>
	public static User Login(string name = "tester", string password = "pass1234")
	{
		// The server is shared, so an existing user is reused as it is, with its stored password
		// left unchanged.
		User user = Server.State.FindUser(name) ?? Server.State.AddUser(name, password, name.ToUpperInvariant());
		string error = "not called";
		Run(ZGameNet.ReqLogin(name, password, e => error = e));
		Assert.Null(error);
		return user;
	}

	static IEnumerator WaitFor(WWW www)
	{
		yield return www;
	}
}
