// L6-L8, L11: registration, the verify panel, the policy texts and the visualizer options, through the console.
using System;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>
/// Drives the Login scene through console commands and direct calls to check registration's field
/// checks, the phone and email verify panel, the policy texts and the visualizer options. Each test
/// starts and boots the game. It then reads labels, shown objects, server users, ZGameApp values
/// and PlayerPrefs. Android alerts are read and answered through Alert. Users stay in the server
/// state between tests, so new names take GUID pieces and fixed ones are reused when they exist.
/// </summary>
public class RegistrationTests
{
	public RegistrationTests()
	{
		// Start and then Boot before each test; the visualizer test calls Boot again to check
		// saved options.
		Game.Start();
		Game.Boot();
	}

	const string Reg = "Login/RegistrationObject", Box = "Login/MessageBoxObject", Verify = "Login/verifyObject";

	[Fact]
	public void Register_checks_the_fields_locally_and_by_the_server_then_logs_in()
	{
		// An 8-character id starting with r, taken from a GUID so runs don't reuse an existing id.
		string name = "r" + Guid.NewGuid().ToString("N").Substring(0, 7);
		// Added only when missing, since the server state keeps users between tests.
		if (Game.Server.State.FindUser("takenid") == null) Game.Server.State.AddUser("takenid", "pass1234", "Taken");
		// Agreeing without the policy box checked must raise the message box.
		Game.Play("tap Login/registerBtn", "send " + Reg + " OnButtonAgreement");
		Assert.Equal("약관동의에 체크해 주세요.", Game.Label(Box + "/labelDesc"));

		// After the policy is checked, each id is judged as it is typed: a leading digit, an
		// underscore and an existing id each set their own description.
		Game.Play("tap " + Box + "/positiveButton", "check " + Reg + "/checkPolicy true", "send " + Reg + " OnButtonAgreement",
			"set " + Reg + "/inputID 9lives");
		Assert.Equal("숫자로 시작할 수 없습니다.", Game.Label(Reg + "/descID"));
		Game.Play("set " + Reg + "/inputID bad_id");
		Assert.Equal("특수문자를 사용할 수 없습니다.", Game.Label(Reg + "/descID"));
		Game.Play("set " + Reg + "/inputID takenid");
		Assert.Equal("이미 사용중인 아이디입니다.", Game.Label(Reg + "/descID"));
		Game.Play("set " + Reg + "/inputNickname Taken");
		Assert.Equal("이미 사용중인 닉네임입니다.", Game.Label(Reg + "/descNickname"));
		Game.Play("set " + Reg + "/inputNickname 닉*네임");
		Assert.Equal("특수문자를 사용할 수 없습니다.", Game.Label(Reg + "/descNickname"));

		// Mismatched passwords set the verify description and raise the box.
		Game.Play("set " + Reg + "/inputID " + name, "set " + Reg + "/inputPW pw12", "set " + Reg + "/inputPWVerify pw13",
			"send " + Reg + " OnButtonRegistration");
		Assert.Equal("비밀번호가 일치하지 않습니다.", Game.Label(Reg + "/descPWVerify"));
		Assert.Equal("비밀번호를 다시 확인해주세요.", Game.Label(Box + "/labelDesc"));

		// The nickname is a fixed prefix plus three characters of the random id.
		Game.Play("tap " + Box + "/positiveButton", "set " + Reg + "/inputPWVerify pw12", "set " + Reg + "/inputNickname 새싹" + name.Substring(1, 3),
			"send " + Reg + " OnButtonRegistration");
		Assert.Equal("아이디 : " + name, Game.Label(Reg + "/labelID"));
		// Register and then Complete must store the user with its password, log in as that user
		// and move on to the verify panel.
		Game.Play("send " + Reg + " OnButtonRegister", "send " + Reg + " OnButtonComplete");
		User user = Game.Server.State.FindUser(name);
		Assert.Equal("pw12", user.Password);
		Assert.Equal(user.Uid, ZGameApp.Player.uid);
		Assert.True(Game.Shown(Verify));
		Assert.False(Game.Shown(Reg));
	}

	[Fact]
	public void Verify_panel_confirms_the_phone_code_and_registers_an_email()
	{
		User taken = Game.Server.State.FindUser("mailer") ?? Game.Server.State.AddUser("mailer", "pass1234", "Mailer");
		taken.Email = "taken@example.com";
		User user = Game.Server.State.AddUser("v" + Guid.NewGuid().ToString("N").Substring(0, 7), "pass1234", "V" + Guid.NewGuid().ToString("N").Substring(0, 6));
		// Logs in directly as the new unverified user; the wait lets the login finish and the
		// verify panel open.
		Game.Find("Login").GetComponent<XLoginManager>().GameLogin(user.Name, "pass1234", true);
		Game.Play("wait 1");
		Assert.True(Game.Shown(Verify));

		// A two-digit middle part is rejected with an alert, while four digits are accepted and
		// start the timer at 04:59.
		Game.Play("set " + Verify + "/inputNum0 010", "set " + Verify + "/inputNum1 12", "set " + Verify + "/inputNum2 5678", "send " + Verify + " OnButtonSendVerify");
		Assert.Equal("[STUM] 휴대전화 번호를 다시확인해 주세요.", Alert());
		Game.Play("set " + Verify + "/inputNum1 1234", "send " + Verify + " OnButtonSendVerify");
		Assert.Equal("04:59", Game.Label(Verify + "/labelRemainTime"));
		Game.Play("set " + Verify + "/inputVerify 000000", "send " + Verify + " OnButtonVerify");
		Assert.Equal("[STUM] 입력된 인증번호가 올바르지 않습니다.", Alert());
		Assert.False(user.PhoneVerified);
		// Only the server's stored code verifies; it sets the server's flag and the player's, and
		// stores the joined number.
		Game.Play("set " + Verify + "/inputVerify " + user.PhoneCode, "send " + Verify + " OnButtonVerify");
		Assert.True(user.PhoneVerified && ZGameApp.Player.isPhoneVerify);
		Assert.Equal("010-1234-5678", user.Phone);
		Assert.True(Game.Shown(Verify + "/completeObj"));

		// Typing a taken email raises the alert at once, without a send.
		Game.Play("set " + Verify + "/inputNewEmail taken@example.com");
		Assert.Equal("[DOTS] 이미 사용중인 이메일 입니다.\n다시 입력해 주세요.", Alert());
		// A differing re-entry raises an alert; a matching one stores the email and hides the
		// re-input box.
		Game.Play("set " + Verify + "/inputNewEmail me@example.com", "set " + Verify + "/inputReEmail you@example.com", "send " + Verify + " OnButtonSendEmail");
		Assert.Equal("[DOTS] 이메일이 일치하지 않습니다", Alert());
		Game.Play("set " + Verify + "/inputReEmail me@example.com", "send " + Verify + " OnButtonSendEmail");
		Assert.Equal("me@example.com", user.Email);
		Assert.False(Game.Shown(Verify + "/reinputObj"));

		Game.Play("tap " + Verify + "/nextButton");
		Assert.False(Game.Shown(Verify));
		Assert.True(Game.Shown("Login/touchBtn"));
	}

	/// <summary>
	/// Fails if no alert is open, otherwise returns its text and answers with its first button so
	/// the next alert can be read.
	/// </summary>
	static string Alert()
	{
		Assert.NotNull(EtceteraAndroid.openAlert);
		string text = EtceteraAndroid.lastAlert;
		EtceteraAndroid.answerAlert(EtceteraAndroid.openAlert[0]);
		return text;
	}

	[Fact]
	public void Policy_texts_open_and_close()
	{
		Game.Play("tap Login/registerBtn", "tap " + Reg + "/policyObj/openGpsPolicy");
		Assert.True(Game.Shown("Login/PolicyObject/gpsPolicy"));
		Assert.False(Game.Shown("Login/PolicyObject/dotsPolicy"));
		Game.Play("send Login/PolicyObject OnButtonBack", "tap " + Reg + "/policyObj/openUsingPolicy");
		Assert.True(Game.Shown("Login/PolicyObject/usingPolicy"));
		Game.Play("key escape");
		Assert.False(Game.Shown("Login/PolicyObject"));
	}

	[Fact]
	public void Visualizer_options_change_preset_reset_cancel_save_and_open_the_credits_over_the_visualizer()
	{
		const string Vis = "Login/VisualizerOption";
		// The brightness before the test, compared after cancel to prove cancel restores it.
		float before = ZGameApp.vis_brightness;
		// The glow slider at 1 maps to glow 3 and reaches the camera's GlowEffect, and the blur
		// slider at 0 gives 0.
		Game.Play("tap Login/ScreenObject/optionBtn", "set " + Vis + "/sliderGlow 1", "set " + Vis + "/sliderBlur 0");
		Assert.Equal(3f, ZGameApp.vis_glow);
		Assert.Equal(0, ZGameApp.vis_blur);
		Assert.Equal(3f, Game.Find("Login/mainCamera").GetComponent<GlowEffect>().glowIntensity);
		// The preset sets glow to 57% of the 0 to 3 range and brightness to 0.6, and checks its
		// box.
		Game.Play("check " + Vis + "/checkEx2 true");
		Assert.Equal(Mathf.Lerp(0, 3, 0.57f), ZGameApp.vis_glow);
		Assert.Equal(0.6f, ZGameApp.vis_brightness);
		Assert.True(Game.Find(Vis + "/checkEx2").GetComponent<UICheckbox>().isChecked);
		// Moving a slider by hand unchecks the preset, and brightness 0 shows as the off label.
		Game.Play("set " + Vis + "/sliderBright 0");
		Assert.Equal("꺼짐", Game.Label(Vis + "/labelBright"));
		Assert.False(Game.Find(Vis + "/checkEx2").GetComponent<UICheckbox>().isChecked);
		// Reset writes defaults to PlayerPrefs at once, including brightness 0.62, which cancel
		// then undoes.
		Game.Play("tap " + Vis + "/resetBtn");
		Assert.Equal(0.62f, PlayerPrefs.GetFloat("vis_brightness"));
		Game.Play("tap " + Vis + "/cancelBtn");
		Assert.Equal(before, PlayerPrefs.GetFloat("vis_brightness"));
		GlowEffect glow = Game.Find("Login/mainCamera").GetComponent<GlowEffect>();
		Assert.Equal((ZGameApp.vis_glow, ZGameApp.vis_blur), (glow.glowIntensity, glow.blurIterations));
		// The blend alpha is one minus the brightness, so restoring the brightness also restores
		// the image.
		Assert.Equal(1f - before, Game.Find(Vis + "/imgBlend").GetComponent<UISprite>().alpha);
		Assert.Equal(CameraClearFlags.SolidColor, Game.Find("Login/mainCamera").GetComponent<Camera>().clearFlags);
		Assert.False(Game.Shown(Vis));
		Assert.True(Game.Shown("Login/visualizerObj"));

		// Saving 0.4 must survive a reboot: the slider reads 0.4 when the options open again.
		Game.Play("tap Login/ScreenObject/optionBtn", "set " + Vis + "/sliderBright 0.4", "tap " + Vis + "/saveBtn");
		Assert.False(Game.Shown(Vis));
		Assert.True(Game.Shown("Login/visualizerObj"));
		Game.Boot();
		Game.Play("tap Login/ScreenObject/optionBtn");
		Assert.Equal(0.4f, Game.Find(Vis + "/sliderBright").GetComponent<UISlider>().sliderValue);

		AudioSource music = Game.Find("Login/visualizerObj").audio;
		// Credits swap the visualizer's clip to the credit sound and play it, and closing swaps
		// the clip back and keeps the visualizer shown.
		Game.Play("tap " + Vis + "/creditBtn");
		Assert.Equal("creditSound", music.clip.name);
		Assert.True(music.time > 0f);
		Game.Play("tap Login/OptionCredit/closeBtn");
		Assert.False(Game.Shown("Login/OptionCredit"));
		Assert.NotEqual("creditSound", music.clip?.name);
		Assert.True(Game.Shown("Login/visualizerObj") && Game.Shown(Vis + "/visObject"));
	}
}
