// L1-L5, L9, L10: the Login scene from the start's scene table, driven by console commands.
using System;
using System.IO;
using GameServer;
using UnityEngine;
using Xunit;

public class LoginTests
{
	/// <summary>
	/// xUnit builds a new instance for each fact, so this reset runs before every test.
	/// </summary>
	public LoginTests()
	{
		Game.Start();
	}

	/// <summary>
	/// Alerts and prompts all go to this one message box, whose labelDesc the tests read.
	/// </summary>
	const string Box = "Login/MessageBoxObject";

	[Fact]
	public void Boot_reads_the_settings_checks_the_version_and_loads_the_data_with_the_progress_bar()
	{
		// These prefs are set before Boot because boot reads the settings; bBGM 0 must leave the
		// visualizer's music at volume 0.
		PlayerPrefs.SetInt("bBGM", 0);
		PlayerPrefs.SetFloat("vis_glow", 2.5f);
		Game.Boot();

		Assert.False(ZGameApp.bBGM);
		Assert.Equal(2.5f, ZGameApp.vis_glow);
		Assert.Equal(0f, Game.Find("Login/visualizerObj").audio.volume);
		Assert.True(Game.Shown("Login/ScreenObject") && Game.Shown("Login/visualizerObj"));
		Assert.False(Game.Shown("Login/spAlremex"));
		Assert.NotNull(ZGameApp.dataAssetBundle);
		Assert.Equal(30, ZMusicDB.MusicList.Count);
		Assert.Equal("게임 데이타를 초기화 중입니다.", Game.Label("Login/loadingObject/labelLoadStatus"));
		// Compared to three decimal places: the bar must have reached full before the loading
		// object was hidden.
		Assert.Equal(1f, Game.Find("Login/loadingObject/sliderLoading").GetComponent<UISlider>().sliderValue, 3);
		Assert.False(Game.Shown("Login/loadingObject"));
		Assert.True(Game.Shown("Login/creaditBtn"));
	}

	[Fact]
	public void Stored_account_logs_in_by_itself_else_the_login_buttons_show()
	{
		Game.Boot();
		Assert.True(Game.Shown("Login/loginBtn") && Game.Shown("Login/registerBtn"));
		Assert.False(Game.Shown("Login/touchBtn"));

		// A second start inside the same test clears the session and prefs left by the first boot,
		// so the next boot starts from nothing.
		Game.Start();
		if (Game.Server.State.FindUser("auto") == null) Game.Server.State.AddUser("auto", "auto1234", "AutoNick");
		// Credentials stored before boot are what the scene uses to log in by itself and set the
		// session cookie.
		ZGameApp.UserID = "auto";
		ZGameApp.UserPW = "auto1234";
		Game.Boot();
		Assert.True(ZGameApp.IsSessionCookieSet);
		Assert.True(Game.Shown("Login/touchBtn"));
		Assert.False(Game.Shown("Login/loginBtn"));
	}

	[Fact]
	public void Login_popup_checks_the_lengths_and_shows_the_server_message_for_a_wrong_password()
	{
		User user = Game.Server.State.FindUser("popup") ?? Game.Server.State.AddUser("popup", "popup123", "Popper");
		Game.Boot();
		Game.Play("tap Login/loginBtn");
		Assert.True(Game.Shown("Login/LoginObject/contentsObj"));

		// "ab" is too short, so the client refuses it before asking the server; its text differs
		// from the server's wrong-password message checked below, which is how the two cases are
		// told apart.
		Game.Play("set Login/LoginObject/inputID ab", "set Login/LoginObject/inputPW popup123", "send Login/LoginObject OnButtonLogin");
		Assert.Equal("아이디와 비밀번호가 올바르지 않습니다.\n다시 한번 확인해 주세요.", Game.Label(Box + "/labelDesc"));
		Assert.True(Game.Shown("Login/LoginObject"));

		// The box is dismissed first; a wrong password from the server must leave the popup open
		// and set no session.
		Game.Play("tap " + Box + "/positiveButton", "set Login/LoginObject/inputID popup", "set Login/LoginObject/inputPW wrong123", "send Login/LoginObject OnButtonLogin");
		Assert.Equal("아이디와 암호가 올바르지 않습니다.\n다시한번 확인해 주세요.", Game.Label(Box + "/labelDesc"));
		Assert.True(Game.Shown("Login/LoginObject") && Game.Shown("Login/loginBtn"));
		Assert.False(ZGameApp.IsSessionCookieSet);

		// Only the password is reset; the ID "popup" typed before stays in its input.
		Game.Play("tap " + Box + "/positiveButton", "set Login/LoginObject/inputPW popup123", "send Login/LoginObject OnButtonLogin");
		Assert.Equal(user.Uid, ZGameApp.Player.uid);
		Assert.Equal("popup", ZGameApp.UserID);
		Assert.True(Game.Shown("Login/touchBtn"));
		Assert.False(Game.Shown("Login/LoginObject"));
	}

	[Fact]
	public void Find_id_and_password_by_email()
	{
		User user = Game.Server.State.FindUser("finder") ?? Game.Server.State.AddUser("finder", "finder12", "Finder");
		// An unverified mail address must not find the account; once verified, the same request
		// sends a mail.
		user.Email = "finder@example.com";
		user.EmailVerified = false;
		Game.Boot();
		Game.Play("tap Login/loginBtn", "set Login/LoginObject/inputEmailForID finder@example.com", "send Login/LoginObject OnButtonFindID");
		Assert.StartsWith("일치하는 계정정보가 없습니다.", Game.Label(Box + "/labelDesc"));
		Assert.EndsWith("아이디를 찾을 수 없습니다.", Game.Label(Box + "/labelDesc"));
		user.EmailVerified = true;
		Assert.Contains("[mail to finder@example.com] STUM 아이디: finder", Game.Printed("send Login/LoginObject OnButtonFindID"));
		Assert.StartsWith("메일로 계정정보가 발송되었습니다.", Game.Label(Box + "/labelDesc"));

		Game.Play("set Login/LoginObject/inputIDForPW finder", "set Login/LoginObject/inputEmailForPW finder@example.com");
		string mail = Game.Printed("send Login/LoginObject OnButtonFindPW");
		// user.Password is read after the call, so it holds the temporary password the server set,
		// which must differ from the old one.
		Assert.Contains("[mail to finder@example.com] STUM 아이디 finder 의 임시 비밀번호: " + user.Password, mail);
		Assert.NotEqual("finder12", user.Password);
		Assert.StartsWith("메일로 계정정보가 발송되었습니다.", Game.Label(Box + "/labelDesc"));
		// A right ID with a different address finds nothing, and a malformed address is refused by
		// the format check.
		Game.Play("set Login/LoginObject/inputEmailForPW other@example.com", "send Login/LoginObject OnButtonFindPW");
		Assert.EndsWith("비밀번호를 찾을 수 없습니다.", Game.Label(Box + "/labelDesc"));
		Game.Play("set Login/LoginObject/inputEmailForPW bad-email", "send Login/LoginObject OnButtonFindPW");
		Assert.StartsWith("이메일 형식이 잘못되었습니다.", Game.Label(Box + "/labelDesc"));
	}

	[Fact]
	public void After_login_the_account_panel_the_data_notice_once_and_touch_to_start()
	{
		User user = Game.Server.State.FindUser("photo") ?? Game.Server.State.AddUser("photo", "photo123", "Photographer");
		// An 8x8 PNG as the first photo lets the test check that the player's main photo was
		// decoded at width 8.
		Texture2D tex = new Texture2D(8, 8);
		user.Photos[0] = tex.EncodeToPNG();
		ZGameApp.UserID = "photo";
		ZGameApp.UserPW = "photo123";
		Game.Boot("Login");
		Assert.Equal("Photographer", Game.Label("Login/AccoutObject/labelUserName"));
		Assert.Equal(8, ZGameApp.Player.mainPhoto.width);
		Assert.StartsWith("와이파이(Wi-fi)가 아닌 이동통신망에", Game.Label(Box + "/labelDesc"));
		// The default of 1 means the test only passes if the notice wrote 0, so it shows once.
		Assert.Equal(0, PlayerPrefs.GetInt("bDataAlram", 1));
		Game.Play("wait 3");
		Assert.False(Game.Shown("Login/AccoutObject"));

		Game.Play("tap " + Box + "/positiveButton", "tap Login/touchBtn");
		Assert.Equal("Main", PlayerLoop.loadedLevelName);

		// Loading Login again with the session kept: the data notice must not return and
		// touch-to-start shows directly.
		PlayerLoop.LoadScene("Login");
		PlayerLoop.RunUntilIdle();
		Assert.False(Game.Shown(Box));
		Assert.True(Game.Shown("Login/touchBtn"));
	}

	[Fact]
	public void Console_refuses_a_command_without_its_object_or_number_and_an_object_without_the_widget()
	{
		Game.Boot();
		// An object with no input or checkbox makes set and check fail with "!", while commands
		// missing their arguments print "?".
		new GameObject("plain");
		string printed = Game.Play("set", "check", "wait", "set plain text", "check plain true");
		Assert.Equal(new[] { "? set", "? check", "? wait", "! plain has no input", "! plain has no checkbox" }, printed.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
	}

	[Fact]
	public void Back_key_asks_to_quit_writing_the_settings_and_the_credits_open_and_close_with_their_sound()
	{
		Game.Boot();
		AudioSource music = Game.Find("Login/visualizerObj").audio;
		// The main clip is kept to check that closing the credits puts it back.
		AudioClip main = music.clip;
		Game.Play("tap Login/creaditBtn");
		Assert.True(Game.Shown("Login/CreditObject"));
		Assert.False(Game.Shown("Login/ScreenObject"));
		Assert.Equal("creaditSound", music.clip.name);

		// The first escape only closes the credits; the quit prompt needs a second one.
		Game.Play("key escape");
		Assert.False(Game.Shown("Login/CreditObject"));
		Assert.True(Game.Shown("Login/ScreenObject"));
		Assert.Equal(main, music.clip);
		Assert.False(Game.Shown(Box));

		Game.Play("key escape");
		Assert.Equal("STUM을 종료하시겠습니까?", Game.Label(Box + "/labelDesc"));
		Game.Play("tap " + Box + "/negativeButton");
		Assert.False(PlayerLoop.quitRequested);
		// Brightness is changed and saved before quitting, so the written PlayerPrefs.json must
		// hold 0.35, stored as a string.
		Game.Play("tap Login/ScreenObject/optionBtn", "set Login/VisualizerOption/sliderBright 0.35", "tap Login/VisualizerOption/saveBtn");
		Game.Play("key escape", "tap " + Box + "/positiveButton");
		Assert.True(PlayerLoop.quitRequested);
		Assert.Contains("\"vis_brightness\":\"0.35\"", File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.json")));
	}
}
