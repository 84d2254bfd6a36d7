// M1-M5, M16: the Main scene from the start's scene table, entered by touch-to-start after the stored
// account's login, driven by console commands.
using System;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>
/// Checks the Main scene after touch-to-start: week records, tutorial, phone prompt, attendance
/// rewards, mailbox, top-bar balances and energy timer, options and back key, and refusal for a
/// missing session or stale versions. Login makes a fresh server user, lets setup change it, stores
/// its credentials and boots Login so the start logs in by itself; tapping touchBtn then enters
/// Main. Reenter loads Main again with the session kept, to see what a later entry shows.
/// Server-side users are changed directly to make days pass or charges fall due.
/// </summary>
public class MainTests
{
	/// <summary>
	/// Runs before each fact, since xUnit builds a new instance per test.
	/// </summary>
	public MainTests()
	{
		Game.Start();
	}

	const string Box = "Main/msgboxObj";
	const string Mail = "Main/mailBoxPanel";

	/// <summary>A fresh server user, set up, logged in by the stored account at boot.</summary>
	static User Login(string name, Action<User> setup = null)
	{
		// Four hex characters of a new Guid are appended, so reruns against the shared server
		// never reuse a user; the nickname stays the plain name.
		User user = Game.Server.State.AddUser(name + Guid.NewGuid().ToString("N").Substring(0, 4), "pass1234", name);
		// Setup runs before boot so the login reply already carries the changes.
		setup?.Invoke(user);
		ZGameApp.UserID = user.Name;
		ZGameApp.UserPW = "pass1234";
		Game.Boot();
		return user;
	}

	/// <summary>
	/// Skips Login: the session from the earlier login is still set.
	/// </summary>
	static void Reenter()
	{
		PlayerLoop.LoadScene("Main");
		PlayerLoop.RunUntilIdle();
	}

	[Fact]
	public void Entering_loads_the_week_records_shows_the_tutorial_first_then_the_phone_prompt()
	{
		Login("week", u => { u.WeekRecords[101] = new GameServer.Record { PlayCount = 2, Score = 5000 }; u.FreeEnergy = 0; });
		Game.Play("tap Login/touchBtn");
		Assert.Equal("Main", PlayerLoop.loadedLevelName);
		Assert.Equal(5000, ZMusicDB.FindMusicData(101).weekScore);
		Assert.Equal(2, ZMusicDB.FindMusicData(101).weekPlayCount);
		Assert.True(Game.Shown("Main/totorialPanel"));
		Assert.False(Game.Shown(Box));

		// Checking the box before closing keeps the tutorial away on reentry, which lets the phone
		// prompt show instead.
		Game.Play("check Main/totorialPanel/checkHelpNotice true", "tap Main/totorialPanel/closeBtn");
		Reenter();
		Assert.False(Game.Shown("Main/totorialPanel"));
		Assert.StartsWith("아직 핸드폰인증을 하시지 않았습니다.", Game.Label(Box + "/labelDesc"));
		Game.Play("tap " + Box + "/positiveButton");
		Assert.True(Game.Shown("Main/Dots"));
	}

	[Fact]
	public void The_first_entry_of_a_day_shows_that_days_attendance_reward_the_next_does_not()
	{
		User user = Login("attend");
		Game.Play("tap Login/touchBtn");
		// The first entry grants 100 gold as a single mail in the server's inbox.
		Assert.Equal("출석 보상으로 [FF9900]100 골드[FFFFFF] 가 수신함에 지급 되었습니다.", Game.Label("Main/attendPanel/labelDesc"));
		Assert.True(Game.Shown("Main/attendPanel/attendItem1/checkObj"));
		Assert.Equal(100, Assert.Single(user.Mails).ItemCount);

		Game.Play("tap Main/attendPanel/closeBtn");
		Reenter();
		Assert.False(Game.Shown("Main/attendPanel"));

		// Moving the attendance date back one day makes the next entry a second consecutive day:
		// 200 gold and two checks.
		user.AttendDate = user.AttendDate.AddDays(-1);
		Reenter();
		Assert.Equal("연속출석 보상으로 [FF9900]200 골드[FFFFFF] 가 수신함에 지급 되었습니다.", Game.Label("Main/attendPanel/labelDesc"));
		Assert.True(Game.Shown("Main/attendPanel/attendItem1/checkObj") && Game.Shown("Main/attendPanel/attendItem2/checkObj"));
	}

	[Fact]
	public void Mailbox_lists_notices_and_gifts_reads_a_notice_and_claims_a_gift()
	{
		User user = Login("mail");
		Game.Play("tap Login/touchBtn");
		// Three new mails: two notices plus the attendance gift.
		Assert.Equal("3", Game.Label("Main/topInfoObj/newMailObj/labelNewMail"));
		Game.Play("tap Main/topInfoObj/mailBtn");
		Assert.Equal("2", Game.Label(Mail + "/noticeAlramObj/labelNoticeAlramCount"));
		Assert.Equal("1", Game.Label(Mail + "/giftAlramObj/labelGiftAlramCount"));
		const string notice = Mail + "/noticeObj/noticeTable/notice 0000000001";
		Assert.Equal("STUM 오픈 안내", Game.Label(notice + "/labelTitle"));
		Assert.True(Game.Shown(notice + "/newNotice"));

		Game.Play("tap " + notice + "/openBtn");
		Assert.Equal("STUM 이 오픈했습니다.\n많은 이용 부탁드립니다.", Game.Label(notice + "/noticeObj/labelDesc"));
		Assert.False(Game.Shown(notice + "/newNotice"));
		// Reading one notice lowers both counts by one: notices 2 to 1, the top bar 3 to 2.
		Assert.Equal("1", Game.Label(Mail + "/noticeAlramObj/labelNoticeAlramCount"));
		Assert.Equal("2", Game.Label("Main/topInfoObj/newMailObj/labelNewMail"));

		// Checking the gift tab hides the notice list.
		Game.Play("check " + Mail + "/checkGift true");
		const string gift = Mail + "/giftObj/giftTable/notice 0000000001";
		Assert.False(Game.Shown(Mail + "/noticeObj"));
		Assert.Equal("1일차 연속 출석을 했습니다.", Game.Label(gift + "/labelDesc"));
		Assert.Equal("x100", Game.Label(gift + "/labelItemCount"));
		Game.Play("tap " + gift + "/getBtn");
		// 1100 is the account's 1000 gold plus the claimed 100, on both client and server, and the
		// mail is gone.
		Assert.Equal(1100, ZGameApp.Player.gold);
		Assert.Equal(1100, user.Item(User.Gold));
		Assert.Empty(user.Mails);
		Assert.Null(Game.Find(gift));
		// The top bar formats gold with a thousands separator.
		Assert.Equal("1,100", Game.Label("Main/topInfoObj/labelGold"));
	}

	[Fact]
	public void Top_bar_shows_the_balances_and_the_recharge_timer_refreshes_the_energy_at_zero()
	{
		User user = Login("energy", u =>
		{
			u.PhoneVerified = true;
			u.FreeEnergy = 3;
			u.Items[User.Crystal] = 5;
			u.Items[User.Gold] = 1234;
			u.Items[User.Energy] = 2;
		});
		Game.Play("tap Login/touchBtn");
		Assert.Equal("5", Game.Label("Main/topInfoObj/lableCrystal"));
		Assert.Equal("1,234", Game.Label("Main/topInfoObj/labelGold"));
		Assert.Equal("2", Game.Label("Main/topInfoObj/labelEnergyCount"));
		Assert.False(Game.Shown("Main/topInfoObj/chargeInfoObj"));
		// Just after entry the recharge timer is a little under ten minutes.
		Assert.StartsWith("09:5", Game.Label("Main/topInfoObj/chargeTimeObj/labelRemainTime"));
		// With free energy 3, sprites energy1 to energy3 are on and energy4 is off.
		Assert.True(Game.Find("Main/topInfoObj/energy3").GetComponent<UISprite>().enabled);
		Assert.False(Game.Find("Main/topInfoObj/energy4").GetComponent<UISprite>().enabled);

		// ten minutes pass: the charge comes due on both sides
		user.ChargeFrom -= User.ChargeTime;
		// The client's charge time is one second in the past, so its timer hits zero during the
		// wait and it refreshes; the server grants the charge, free energy goes 3 to 4, and the
		// timer restarts near ten minutes.
		ZGameApp.Player.SetChargeTime(DateTime.Now.AddSeconds(-1).ToString("yyyy-MM-dd HH:mm:ss"));
		Game.Play("wait 2");
		Assert.Equal(4, ZGameApp.Player.freeEnergy);
		Assert.True(Game.Find("Main/topInfoObj/energy4").GetComponent<UISprite>().enabled);
		Assert.StartsWith("09:5", Game.Label("Main/topInfoObj/chargeTimeObj/labelRemainTime"));
	}

	[Fact]
	public void Back_key_asks_to_quit_and_the_option_panel_opens_the_shop_and_the_tutorial()
	{
		Login("option");
		// The tutorial and attendance panels are closed first, so the escape reaches the quit
		// prompt.
		Game.Play("tap Login/touchBtn", "tap Main/totorialPanel/closeBtn", "tap Main/attendPanel/closeBtn", "key escape");
		Assert.Equal("게임을 종료하시겠습니까?", Game.Label(Box + "/labelDesc"));
		Game.Play("tap " + Box + "/negativeButton");

		Game.Play("tap Main/mainPannel/optionBtn");
		Assert.True(Game.Shown("Main/mainPannel/optionPannel/contentsObj"));
		Assert.False(Game.Shown("Main/mainPannel/listPannel") || Game.Shown("Main/topInfoObj"));
		Game.Play("tap Main/mainPannel/optionPannel/contentsObj/shopBtn");
		Assert.True(Game.Shown("Main/mainPannel/optionPannel/storeObj"));

		// With the option panel open, escape closes it and restores the list and top bar instead
		// of asking to quit.
		Game.Play("key escape");
		Assert.False(Game.Shown("Main/mainPannel/optionPannel"));
		Assert.True(Game.Shown("Main/mainPannel/listPannel") && Game.Shown("Main/topInfoObj"));
		Assert.False(Game.Shown(Box));

		// The gold button opens the store inside the option panel directly.
		Game.Play("tap Main/topInfoObj/buyGoldBtn");
		Assert.True(Game.Shown("Main/mainPannel/optionPannel/storeObj"));
		Game.Play("tap Main/mainPannel/optionPannel/closeBtn", "tap Main/mainPannel/optionBtn", "tap Main/mainPannel/optionPannel/contentsObj/tutorialBtn");
		Assert.True(Game.Shown("Main/totorialPanel"));

		Game.Play("tap Main/mainPannel/optionPannel/closeBtn", "key escape", "tap " + Box + "/positiveButton");
		Assert.True(PlayerLoop.quitRequested);
	}

	[Fact]
	public void Tutorial_pages_forward_and_back_with_the_end_buttons_hidden()
	{
		Login("tutor");
		Game.Play("tap Login/touchBtn");
		Assert.True(Game.Shown("Main/totorialPanel/page1"));
		Assert.False(Game.Shown("Main/totorialPanel/buttonLeft"));
		// Three right taps go from page 1 to page 4, where the right button hides, as the left one
		// does on page 1.
		Game.Play("tap Main/totorialPanel/buttonRight", "tap Main/totorialPanel/buttonRight", "tap Main/totorialPanel/buttonRight");
		Assert.True(Game.Shown("Main/totorialPanel/page4"));
		Assert.False(Game.Shown("Main/totorialPanel/page3") || Game.Shown("Main/totorialPanel/buttonRight"));
		Game.Play("tap Main/totorialPanel/buttonLeft");
		Assert.True(Game.Shown("Main/totorialPanel/page3") && Game.Shown("Main/totorialPanel/buttonRight"));
		Assert.False(Game.Shown("Main/totorialPanel/page4"));
	}

	[Fact]
	public void Entry_without_a_session_an_old_client_or_new_data_does_not_reach_the_lobby()
	{
		// Booting straight into Main with no session sends the player back to Login.
		Game.Boot("Main");
		Assert.Equal("Login", PlayerLoop.loadedLevelName);

		try
		{
			Login("oldapp");
			// Version code 0 makes the client fail the version check, so the lobby panels must not
			// open and the negative button quits.
			ZGameApp.VersionCode = 0;
			Game.Play("tap Login/touchBtn");
			Assert.Equal("새버전이 있습니다.\n앱스토어를 통해 업데이트가 필요합니다.", Game.Label(Box + "/labelDesc"));
			Assert.False(Game.Shown("Main/attendPanel") || Game.Shown("Main/totorialPanel"));
			Game.Play("tap " + Box + "/negativeButton");
			Assert.True(PlayerLoop.quitRequested);

			// A second start and restored version code give the stale-data case a clean run.
			Game.Start();
			ZGameApp.VersionCode = 1;
			Login("olddata");
			// With asset data version 0 the positive button sends the player back to Login to load
			// data.
			ZGameApp.VersionAssetData = 0;
			Game.Play("tap Login/touchBtn", "tap " + Box + "/positiveButton");
			Assert.Equal("Login", PlayerLoop.loadedLevelName);
			Assert.True(Game.Shown("Login/touchBtn"));
		}
		finally
		{
			// Versions are static, so they are restored even when an assert fails, or later tests
			// would see them.
			ZGameApp.VersionCode = 1;
			ZGameApp.VersionAssetData = 1;
		}
	}

	[Fact]
	public void An_expired_gift_is_refused_and_removed()
	{
		// A friend's level-10 gift of 5 crystals that expired a minute ago; its id takes the next
		// number from the server's counter.
		User user = Login("expire", u => u.Mails.Add(new GameServer.Mail { Id = ++Game.Server.State.LastMailId, Type = 2, SendName = "Friend", Outcome = 10,
			ItemId = User.Crystal, ItemCount = 5, Expire = DateTime.Now.AddMinutes(-1) }));
		const string gift = Mail + "/giftObj/giftTable/notice 0000000001";
		Game.Play("tap Login/touchBtn", "tap Main/topInfoObj/mailBtn", "check " + Mail + "/checkGift true");
		Assert.Equal("\"Friend\" 님께서 10레벨을 달성하셨습니다.", Game.Label(gift + "/labelDesc"));
		Assert.Equal("사용 기한이 만료되었습니다.", Game.Label(gift + "/labelRemoveDate"));
		Game.Play("tap " + gift + "/getBtn");
		Assert.Equal("아이템 수신 가능 경과일이 지났습니다.", Game.Label(Box + "/labelDesc"));
		// The claim grants nothing on either side; the server keeps the mail while the client
		// removes the row.
		Assert.Equal(0, ZGameApp.Player.crystal);
		Assert.Equal(0, user.Item(User.Crystal));
		Assert.Single(user.Mails);
		Assert.Null(Game.Find(gift));
	}
}
