// C4 and C3 through the wire: encrypted requests, the queue, re-login, the network-lost alert, login,
// and the version check with the game data download.
using System;
using System.Collections.Generic;
using GameServer;
using LitJson;
using UnityEngine;
using Xunit;

public class NetTests
{
	public NetTests()
	{
		Game.Start();
		// An empty Login scene is registered so the restart to Login in the network-lost test has
		// a scene to load.
		PlayerLoop.RegisterScene("Login", () => { });
		Game.LoadCatalogue();
	}

	static Dictionary<string, string> Registration(string name)
	{
		return new Dictionary<string, string> { { "username", name }, { "nickname", name + "nick" }, { "passwd1", "pw1234" }, { "passwd2", "pw1234" } };
	}

	[Fact]
	public void Requests_are_encrypted_queued_and_answered_in_order()
	{
		// A random suffix gives names that are not yet on the server, whose users are not cleared
		// between these tests; b is built from a, so it is new too.
		string a = "a" + Guid.NewGuid().ToString("N").Substring(0, 6), b = "b" + a;
		List<string> answers = new List<string>();
		GameObject go = new GameObject("caller");
		MonoBehaviour caller = go.AddComponent<XCaller>();
		// All three requests start in the same frame; the queue answers them in start order, and
		// the second registration of the same name gets 3 rather than 0.
		caller.StartCoroutine(ZGameNet.ReqServer(ZGameURL.RegisterURL, Registration(a), (r, d) => answers.Add(a + ":" + r)));
		caller.StartCoroutine(ZGameNet.ReqServer(ZGameURL.RegisterURL, Registration(a), (r, d) => answers.Add("again:" + r)));
		caller.StartCoroutine(ZGameNet.ReqServer(ZGameURL.RegisterURL, Registration(b), (r, d) => answers.Add(b + ":" + r)));
		PlayerLoop.RunUntilIdle();

		Assert.Equal(new[] { a + ":0", "again:3", b + ":0" }, answers);
		Assert.NotNull(Game.Server.State.FindUser(b));
		// bRequest is false once the queue has emptied.
		Assert.False(ZGameNet.bRequest);
	}

	[Fact]
	public void Lost_session_logs_in_again_and_the_request_is_answered()
	{
		User user = Game.Login();
		// Ending the user's sessions on the server makes the next request find no session; the
		// request still ends with 0 and its latitude stored, and the re-login is no longer
		// running.
		Game.Server.State.EndSessions(user);
		ZGameApp.LocationLatitude = 0;
		int result = -2;
		Game.Run(ZGameNet.ReqServer(ZGameURL.PositionURL, new Dictionary<string, string> { { "latitude", "37.5" }, { "longitude", "127" } }, (r, d) => result = r));
		PlayerLoop.RunUntilIdle();

		Assert.Equal(0, result);
		Assert.Equal(37.5f, user.Latitude);
		Assert.False(ZReconnect.Instance.isLogging);
	}

	[Fact]
	public void Server_that_does_not_answer_ends_in_the_network_lost_alert_and_the_restart_drops_what_was_queued()
	{
		Game.Login();
		// The alert handlers are counted first so the test can check that exactly one more is
		// added.
		int handlers = EtceteraAndroidManager.alertButtonClickedEvent?.GetInvocationList().Length ?? 0;
		// The game server's host is pointed at a local port where nothing answers.
		Environment.SetEnvironmentVariable("WWW_HOSTS", "game-server.example=http://127.0.0.1:1");
		int result = -2, queued = -2;
		MonoBehaviour caller = new GameObject("caller").AddComponent<XCaller>();
		caller.StartCoroutine(ZGameNet.ReqServer(ZGameURL.LogoutURL, new Dictionary<string, string>(), (r, d) => result = r));
		caller.StartCoroutine(ZGameNet.ReqServer(ZGameURL.LogoutURL, new Dictionary<string, string>(), (r, d) => queued = r));
		// Up to 600 frames are run, stopping once the first request's callback has run.
		for (int i = 0; i < 600 && result == -2; i++) PlayerLoop.Frame();
		// The host setting is restored before the asserts, so a failing assert doesn't leave later
		// tests without the server.
		Environment.SetEnvironmentVariable("WWW_HOSTS", Game.Server.HostsSetting);
		Assert.Equal(-1, result);
		Assert.NotNull(EtceteraAndroid.openAlert);
		Assert.Equal(handlers + 1, EtceteraAndroidManager.alertButtonClickedEvent.GetInvocationList().Length);
		// Answering the alert restarts to the Login scene and clears the session cookie.
		EtceteraAndroid.answerAlert(EtceteraAndroid.openAlert[0]);
		PlayerLoop.Frame();
		Assert.Equal("Login", PlayerLoop.loadedLevelName);
		Assert.False(ZGameApp.IsSessionCookieSet);

		Game.Login();
		PlayerLoop.RunUntilIdle();
		// After a fresh login the second, queued request's callback has still not run, so it keeps
		// its -2.
		Assert.Equal(-2, queued);
	}

	[Fact]
	public void Reply_without_a_numeric_result_ends_the_login_and_the_request_with_an_error()
	{
		string login = ZGameURL.LoginURL, reply = ZGameURL.AssetBundelURL + "reply.txt", error = "not called";
		int result = -2;
		// The reply is encrypted with the game's own encoder and carries the non-numeric result
		// "busy".
		using (Game.ServeChanged(("reply.txt", ZGameNet.aesEncoder.Encrypt("{\"seq\":\"1\",\"result\":\"busy\"}"))))
		{
			// The static login URL is pointed at the reply and put back in finally, so other tests
			// log in as before.
			ZGameURL.LoginURL = reply;
			try { Game.Run(ZGameNet.ReqLogin("tester", "pass1234", e => error = e)); }
			finally { ZGameURL.LoginURL = login; }
			Game.Run(ZGameNet.ReqServer(reply, new Dictionary<string, string>(), (r, d) => result = r));
		}
		Assert.StartsWith("죄송합니다.알 수 없는 오류가 발생했습니다.", error);
		Assert.Equal(-1, result);
		Assert.False(ZGameNet.bRequest);
	}

	[Fact]
	public void Login_sets_the_session_and_the_profile()
	{
		User user = Game.Login();
		user.Items[User.Gold] = 4321;
		// The second login picks up the gold changed on the server after the first.
		Game.Login();
		Assert.True(ZGameApp.IsSessionCookieSet);
		Assert.Equal("tester", ZGameApp.UserID);
		Assert.Equal((user.Uid, "TESTER", 4321), (ZGameApp.Player.uid, ZGameApp.Player.userName, ZGameApp.Player.gold));
		// The shield's price of 300 comes from the catalogue.
		Assert.Equal(300, ZPlayItem.Find(ITEM_ID.SHIELD).price);
	}

	[Fact]
	public void Version_check_asks_for_an_update_or_reports_the_check()
	{
		List<(ZReqVersion.RESULT, string)> results = new List<(ZReqVersion.RESULT, string)>();
		string stum = "<STUM><VERSION_CODE>{0}</VERSION_CODE><CHECK>{1}</CHECK><ASSET_VERSION>1</ASSET_VERSION></STUM>";
		// A served VERSION_CODE of 2 gives UPDATE; VERSION_CODE 1 with CHECK 1 gives CHECK.
		using (Game.ServeChanged(("stum.xml", string.Format(stum, 2, 0))))
			Game.Run(ZReqVersion.ReqVersion((r, e) => results.Add((r, e)), w => { }));
		using (Game.ServeChanged(("stum.xml", string.Format(stum, 1, 1))))
			Game.Run(ZReqVersion.ReqVersion((r, e) => results.Add((r, e)), w => { }));
		Assert.Equal(ZReqVersion.RESULT.UPDATE, results[0].Item1);
		Assert.Equal(ZReqVersion.RESULT.CHECK, results[1].Item1);
	}

	class XCaller : MonoBehaviour { }
}
