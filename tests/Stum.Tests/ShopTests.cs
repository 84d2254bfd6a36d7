// S1-S5, M17: the shop, billing, coupons, the skill points and the play panel of the Main scene, from the
// start's scene table, driven by console commands.
using System;
using System.Collections.Generic;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>
/// There is no Dispose, so each test cleans up any static state it changes, as the stum-time test
/// and the pending-order test do.
/// </summary>
public class ShopTests
{
	public ShopTests()
	{
		Game.Start();
	}

	const string Box = "Main/msgboxObj";
	const string Option = "Main/mainPannel/optionPannel";
	const string Store = Option + "/storeObj";
	const string Google = Store + "/purchaseGoogleObj";
	const string Item = Store + "/itemGrid/shopItemPrefab(Clone)";

	/// <summary>A fresh server user with a verified phone, set up, in the lobby with its first pop-ups closed.</summary>
	static User Enter(string name, Action<User> setup = null)
	{
		// Four hex digits of a new Guid keep the names unique; the password set here is the same
		// one the client logs in with below.
		User user = Game.Server.State.AddUser(name + Guid.NewGuid().ToString("N").Substring(0, 4), "pass1234", name);
		user.PhoneVerified = true;
		// setup runs before Boot, so the values it sets are on the server when the client logs in
		// and loads them.
		setup?.Invoke(user);
		ZGameApp.UserID = user.Name;
		ZGameApp.UserPW = "pass1234";
		Game.Boot();
		// This logs in, ticks the tutorial's notice checkbox, then closes the tutorial and the
		// attendance pop-ups, leaving the lobby free for the test's taps.
		Game.Play("tap Login/touchBtn", "check Main/totorialPanel/checkHelpNotice true", "tap Main/totorialPanel/closeBtn", "tap Main/attendPanel/closeBtn");
		return user;
	}

	/// <summary>Each listed shop item: count, price (won or crystals) and sale text.</summary>
	static string[] Items()
	{
		// For each child of itemGrid, the enabled labels among the four are joined with " | ". In
		// "x 10 | 1,100원 | ", three labels are enabled and the last one has empty text; a disabled
		// label adds nothing.
		return Game.Find(Store + "/itemGrid").transform.Cast<Transform>().Select(t => string.Join(" | ",
			new[] { "labelCount", "labelPrice", "labelCost", "labelDesc" }.Select(l => t.Find(l).GetComponent<UILabel>())
				.Where(l => l.enabled).Select(l => l.text))).ToArray();
	}

	[Fact]
	public void Shop_shows_the_balances_and_per_tab_the_items_with_count_price_and_sale()
	{
		// Gold is not set here, so the 1,000 shown is the value a new user starts with.
		Enter("shop", u => { u.Items[User.Crystal] = 1234; u.Items[User.Energy] = 3; u.SkillPoint = 2; u.PaidSkillPoint = 12; });
		Game.Play("tap Main/mainPannel/optionBtn", "tap " + Option + "/contentsObj/shopBtn");
		Assert.Equal(new[] { "1,234", "1,000", "3", "2" }, new[] { "labelCrystal", "labelGold", "labelEnergy", "labelSkill" }.Select(l => Game.Label(Store + "/" + l)));
		Assert.Equal(new[] { "x 10 | 1,100원 | ", "x 55 | 5,500원 | 10%\n+5 보너스" }, Items());

		Game.Play("check " + Store + "/checkSkillPoint true");
		Assert.Equal(new[] { "x 1 | 20 | " }, Items());
		// 18 points can still be bought: the cap of 30 checked below minus the 12 already bought.
		Assert.Equal("구입 가능 포인트 : [FFAA00]18", Game.Label(Store + "/labelPointDesc"));

		// the top bar's gold button opens the gold tab
		Game.Play("tap " + Option + "/closeBtn", "tap Main/topInfoObj/buyGoldBtn");
		Assert.True(Game.Find(Store + "/checkGold").GetComponent<UICheckbox>().isChecked);
		Assert.Equal(new[] { "x 1,000 | 10 | ", "x 5,500 | 50 | 10%\n+500 보너스" }, Items());
		Assert.False(Game.Shown(Store + "/labelPointDesc"));
	}

	[Fact]
	public void Buying_crystals_is_refused_unpaid_and_a_paid_order_is_validated_credited_and_consumed()
	{
		// The first buyButton tap comes before GoogleIAB.pay, so no paid purchase exists; the buy
		// is reported as cancelled, the panel closes and the crystals stay at 5,000.
		User user = Enter("crystal", u => u.Items[User.Crystal] = 5000);
		Game.Play("tap Main/topInfoObj/buyCrystalBtn", "tap " + Item);
		Assert.Equal("크리스탈 [0099FF]10개[FFFFFF]를 [FF8800]1,100원[FFFFFF] 에 구입하시겠습니까 ?", Game.Label(Google + "/labelDesc"));
		Assert.Equal("5,000", Game.Label(Store + "/labelCrystal"));
		Game.Play("tap " + Google + "/buyButton");
		Assert.Equal("아이템 구입이 취소되었습니다.", Game.Label(Box + "/labelDesc"));
		Assert.False(Game.Shown(Google));

		Game.Play("tap " + Box + "/positiveButton", "tap " + Item);
		// pay makes a paid purchase for product 101. The next buy validates it, credits 10
		// crystals (5,000 to 5,010), records its orderId in the server's Orders, and consumes it,
		// which leaves GoogleIAB.owned empty.
		GooglePurchase paid = GoogleIAB.pay("101");
		Game.Play("tap " + Google + "/buyButton");
		Assert.Equal("아이템 구입이 완료되었습니다.", Game.Label(Box + "/labelDesc"));
		Assert.Equal(5010, user.Item(User.Crystal));
		Assert.Contains(paid.orderId, Game.Server.State.Orders);
		Assert.Empty(GoogleIAB.owned);
		Assert.Equal("5,010", Game.Label(Store + "/labelCrystal"));
		// Once the purchase finishes, the lobby no longer waits for input.
		Assert.False(XMainManager.instance.inputWait.isWait);
	}

	[Fact]
	public void Crystals_buy_gold_and_skill_points_and_too_few_crystals_or_the_cap_are_refused()
	{
		// With 35 crystals, gold for 10 leaves 25 and raises the starting 1,000 gold to 2,000. A
		// skill point for 20 then leaves 5 crystals and brings PaidSkillPoint from 29 to the cap
		// of 30. Gold after that needs 10 crystals and is refused.
		User user = Enter("goods", u => { u.Items[User.Crystal] = 35; u.PaidSkillPoint = 29; });
		const string buy = Store + "/purchasePublicObj";
		Game.Play("tap Main/topInfoObj/buyGoldBtn", "tap " + Item);
		Assert.Equal("골드 [0099FF]1,000개[FFFFFF]를 크리스탈 [FF8800]10개[FFFFFF] 에 구입하시겠습니까 ?", Game.Label(buy + "/labelDesc"));
		Game.Play("tap " + buy + "/buyBtn");
		Assert.Equal("아이템 구입이 완료되었습니다.", Game.Label(Box + "/labelDesc"));
		Assert.Equal((25, 2000), (user.Item(User.Crystal), user.Item(User.Gold)));
		// The balance labels update later than the server does, so the test waits before reading
		// them.
		Game.Play("wait 3");
		Assert.Equal(("25", "2,000"), (Game.Label(Store + "/labelCrystal"), Game.Label(Store + "/labelGold")));

		Game.Play("check " + Store + "/checkSkillPoint true", "tap " + Item, "tap " + buy + "/buyBtn");
		Assert.Equal((5, 1, 30), (user.Item(User.Crystal), user.SkillPoint, user.PaidSkillPoint));
		Assert.Equal("1", Game.Label(Store + "/labelSkill"));
		Assert.Equal("구입 가능 포인트 : [FFAA00]0", Game.Label(Store + "/labelPointDesc"));
		Game.Play("tap " + Item);
		// At the cap, tapping the item shows only the limit message and no purchase panel.
		Assert.Equal("스킬포인트는 총30개 까지만 구입가능합니다\n\n총구입 포인트 : 30\n구입가능 포인트 : 0", Game.Label(Box + "/labelDesc"));
		Assert.False(Game.Shown(buy));

		Game.Play("check " + Store + "/checkGold true", "tap " + Item, "tap " + buy + "/buyBtn");
		Assert.Equal("크리스탈이 모자라 골드 구입이 취소되었습니다.", Game.Label(Box + "/labelDesc"));
		Assert.Equal((5, 2000), (user.Item(User.Crystal), user.Item(User.Gold)));
	}

	const string Coupon = Store + "/couponObj";

	/// <summary>
	/// UseCoupon types the code into the input, taps accept and returns the message box text, which
	/// callers compare with the expected answer.
	/// </summary>
	static string UseCoupon(string code)
	{
		Game.Play("set " + Coupon + "/inputCoupon0 " + code, "tap " + Coupon + "/acceptBtn");
		return Game.Label(Box + "/labelDesc");
	}

	[Fact]
	public void A_coupon_adds_its_items_once_expired_or_unknown_ones_are_refused_and_a_STUM_code_opens_the_recommender()
	{
		User friend = Game.Server.State.AddUser("friend" + Guid.NewGuid().ToString("N").Substring(0, 4), "pass1234", "Friend");
		User user = Enter("coupon");
		Game.Play("tap Main/mainPannel/optionBtn", "tap " + Option + "/contentsObj/shopBtn", "check " + Store + "/checkCoupon true");
		Assert.False(Game.Shown(Store + "/itemGrid"));
		// The coupon gives 5 crystals, 2 energy and 500 gold, which takes the starting 1,000 gold
		// to 1,500.
		Assert.Equal("쿠폰이 등록되었습니다.\n\n크리스탈 : +5\n에너지드링크 : +2\n골드 : +500", UseCoupon("GIFT-2014-OPEN-0001"));
		Assert.Equal((5, 2, 1500), (user.Item(User.Crystal), user.Item(User.Energy), user.Item(User.Gold)));
		Game.Play("wait 3");
		Assert.Equal(("5", "1,500"), (Game.Label(Store + "/labelCrystal"), Game.Label(Store + "/labelGold")));
		// A coupon that is accepted clears the input field.
		Assert.Equal("", Game.Find(Coupon + "/inputCoupon0").GetComponent<UIInput>().text);

		// The same code without hyphens counts as already used, so hyphens do not change which
		// coupon a code means; the next line uses spaces.
		Assert.Equal("이미 등록된 번호입니다.", UseCoupon("GIFT2014OPEN0001"));
		Assert.Equal("기간이 만료된 번호입니다.", UseCoupon("GIFT 2013 XMAS 0001"));
		// An unknown code prints no toast; the answer comes in the message box, and the gold stays
		// at 1,500.
		Assert.DoesNotContain("[toast]", Game.Printed("set " + Coupon + "/inputCoupon0 GIFT-0000-0000-0000", "tap " + Coupon + "/acceptBtn"));
		Assert.Equal("유효하지 않은 번호입니다.", Game.Label(Box + "/labelDesc"));
		Assert.Equal(1500, user.Item(User.Gold));

		// A Uid is padded to 12 digits, and hyphens are inserted at 8 and then at 4, because
		// inserting at 4 first would move the second position. For example, 42 becomes
		// "000000000042", then "00000000-0042", then "0000-0000-0042".
		Assert.Equal("자신이 발급한 추천인 쿠폰은 등록할 수 없습니다.", UseCoupon("STUM-" + user.Uid.ToString("D12").Insert(8, "-").Insert(4, "-")));
		UseCoupon("STUM-" + friend.Uid.ToString("D12").Insert(8, "-").Insert(4, "-"));
		Assert.Equal("[00BBFF]Friend[FFFFFF] 님이 발급한 게임초대 쿠폰입니다.", Game.Label("Main/recommendRegObj/labelDesc1"));
	}

	[Fact]
	public void Raising_a_skill_spends_its_points_not_enough_is_refused_and_reset_returns_them_for_gold()
	{
		// Two raises of the gold bonus use 3 of the 4 points, 1 and then 2, so the third raise,
		// which needs 3, is refused with 1 point left.
		User user = Enter("skill", u => u.SkillPoint = 4);
		const string point = Option + "/stumPointObj";
		Game.Play("tap Main/mainPannel/optionBtn", "tap " + Option + "/contentsObj/skillBtn");
		Assert.Equal("4 포인트", Game.Label(point + "/textStumPoint"));
		Game.Play("tap " + point + "/imgPlusGoldButton", "tap " + point + "/imgPlusGoldButton");
		Assert.Equal("1 포인트", Game.Label(point + "/textStumPoint"));
		Assert.Equal("[B9FE00]10 [FFFFFF]%  ([B9FE00]2[FFFFFF]/5)", Game.Label(point + "/textGoldBonus"));
		// Only the button that was raised switches to the second sprite; the experience button
		// keeps the plain one.
		Assert.Equal("main_top_PlusButton2", Game.Find(point + "/imgPlusGoldButton").GetComponent<UISprite>().spriteName);
		Assert.Equal("main_top_PlusButton", Game.Find(point + "/imgPlusExpButton").GetComponent<UISprite>().spriteName);
		Assert.Equal((1, 2), (user.SkillPoint, user.Skills["GOLD_BONUS"]));

		Game.Play("tap " + point + "/imgPlusGoldButton");
		Assert.Equal("스킬포인트가 모자랍니다.\n필요포인트 : 3", Game.Label(Box + "/labelDesc"));
		Assert.Equal(2, user.Skills["GOLD_BONUS"]);

		Game.Play("tap " + point + "/resetBtn");
		Assert.Equal("스킬을 초기화하시겠습니까?\n\n보유골드 : 1000\n필요골드 : 20", Game.Label(Box + "/labelDesc"));
		Game.Play("tap " + Box + "/positiveButton");
		// The reset returns all 4 points, takes 20 of the 1,000 gold and leaves no skills.
		Assert.Equal((4, 980), (user.SkillPoint, user.Item(User.Gold)));
		Assert.Empty(user.Skills);
		Assert.Equal("4 포인트", Game.Label(point + "/textStumPoint"));
		Assert.Equal("[B9FE00]0 [FFFFFF]%  ([B9FE00]0[FFFFFF]/5)", Game.Label(point + "/textGoldBonus"));
	}

	[Fact]
	public void A_raised_life_or_stum_time_skill_shows_the_bonus_that_play_uses()
	{
		// Each of the two points raises one skill by one level: 10 % life and 20 % stum time.
		Enter("bonus", u => u.SkillPoint = 2);
		const string point = Option + "/stumPointObj", S = "Play/objGamePlay/playStatus/";
		Game.Play("tap Main/mainPannel/optionBtn", "tap " + Option + "/contentsObj/skillBtn", "tap " + point + "/imgPlusLifeButton", "tap " + point + "/imgPlusStumTimeButton");
		Assert.StartsWith("[B9FE00]10 [FFFFFF]%", Game.Label(point + "/textHPBonus"));
		Assert.StartsWith("[B9FE00]20 [FFFFFF]%", Game.Label(point + "/textStumTimeBonus"));

		// song 101: 110 HP less the two first rings missed; then stum time of 5 s + 20 %, a second later
		ZGameMusic.CurMusic = new ZGameMusic(ZMusicDB.FindMusicData(101));
		PlayTests.Load();
		Game.Play("wait 2");
		// The two missed rings cost 20 of the 110 HP; the slider is compared to three digits.
		Assert.Equal(90f / 110, Game.Find(S + "sliderHP").GetComponent<UISlider>().sliderValue, 3);
		PlayTests.Hit(7);
		Game.Play("tap " + S + "stumTimeButton");
		Assert.StartsWith("04:9", Game.Label(S + "labelStumTimer"));
		// This class has no Dispose, so the song set above is reset here.
		ZGameMusic.Reset();
	}

	const string Play = "Main/playPanel";

	/// <summary>Opens the play panel of a song as its music row does (an empty Play scene if the table has none yet).</summary>
	static void OpenPlayPanel(int musicID)
	{
		// s_Scenes is private and static, so it is read through reflection; TryAdd leaves an
		// already registered Play scene in place.
		Dictionary<string, Action> scenes = (Dictionary<string, Action>)typeof(PlayerLoop).GetField("s_Scenes", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
		scenes.TryAdd("Play", () => { });
		XMainManager.instance.OpenPlayPannel(ZMusicDB.FindMusicData(musicID));
		Game.Play("wait 1");
	}

	static string[] Reserved()
	{
		// The test checks invenItem1 to invenItem8 and returns, in order, the sprite name of each
		// slot that is shown.
		return Enumerable.Range(1, 8).Select(i => Play + "/invenItem" + i).Where(Game.Shown).Select(p => Game.Find(p).GetComponent<UISprite>().spriteName).ToArray();
	}

	[Fact]
	public void Play_panel_inspects_reserves_and_removes_items_stores_the_favourite_and_Start_loads_the_song()
	{
		User user = Enter("play", u => { u.FreeEnergy = 3; u.Items[User.Gold] = 3000; });
		OpenPlayPanel(101);
		Assert.Equal("Blue Sky (Remix)", Game.Label(Play + "/labelTitle"));
		Assert.Equal("main_music_Level01", Game.Find(Play + "/spriteDifficult").GetComponent<UISprite>().spriteName);
		// Three free energy means three of the five energy icons are shown.
		Assert.Equal(new[] { true, true, true, false, false }, Enumerable.Range(1, 5).Select(i => Game.Shown(Play + "/freeEnergy" + i)));
		Assert.Equal(new[] { "icon_LifeCapsul", "icon_Revival" }, Reserved());
		Assert.Equal("3,000", Game.Label(Play + "/labelMyGold"));
		Assert.Equal(("스텀타임 스타터", "500"), (Game.Label(Play + "/labelItemName"), Game.Label(Play + "/labelItemPrice")));

		Game.Play("tap " + Play + "/REVIVE");
		// On a BEGINNER song the revive item costs 0 and its description says why.
		Assert.Equal("0", Game.Label(Play + "/labelItemPrice"));
		Assert.EndsWith("\n[FFEE00]BEGINNER 난이도 음악에서는 무료입니다.", Game.Label(Play + "/labelItemDesc"));
		Game.Play("tap " + Play + "/SHIELD", "tap " + Play + "/buyBtn");
		Assert.Equal(new[] { "icon_LifeCapsul", "icon_Revival", "icon_Shield" }, Reserved());
		// Reserving the shield takes 300 gold, 3,000 to 2,700; tapping its slot removes it again.
		Assert.Equal("2,700", Game.Label(Play + "/labelMyGold"));
		Game.Play("tap " + Play + "/invenItem3");
		Assert.Equal(2, Reserved().Length);
		Game.Play("tap " + Play + "/BUYALL", "tap " + Play + "/buyBtn");
		Assert.Equal(8, Reserved().Length);
		Assert.Equal("800", Game.Label(Play + "/labelMyGold"));

		Game.Play("check " + Play + "/favorBtn true");
		Assert.Contains(101, user.Favorites);
		Assert.True(ZMusicDB.FindMusicData(101).isFavor);

		// the answer comes before the next frame; the song starts 1.3 s later
		Game.Find(Play + "/startBtn").SendMessage("OnClick");
		PlayerLoop.Run(0.5f);
		// Starting uses one free energy, 3 to 2, and no gold: gold stays at the 800 left after the
		// items were bought.
		Assert.Equal((2, 800), (user.FreeEnergy, user.Item(User.Gold)));
		Assert.False(Game.Shown(Play + "/freeEnergy3"));
		Assert.True(Game.Shown(Play + "/energyEffect"));
		Game.Play("wait 1");
		Assert.Equal("Play", PlayerLoop.loadedLevelName);
		Assert.Equal(101, ZGameMusic.CurMusic.musicData.musicID);
		Assert.Equal(8, ZGameMusic.CurMusic.playItems.Count);
		// The play key the server issued is the one the client will send with its result.
		Assert.Equal(user.PlayKey, ZGameNet.netPlayKey);
		Assert.Equal(2, ZGameApp.Player.freeEnergy);
	}

	static void Reenter()
	{
		// Reloading Main and running until idle brings the lobby back between plays, so the next
		// panel opens in a fresh scene.
		PlayerLoop.LoadScene("Main");
		PlayerLoop.RunUntilIdle();
	}

	[Fact]
	public void Play_request_spends_paid_energy_first_then_free_charges_only_paid_items_and_needs_energy()
	{
		// Level 2 makes song 102 EASY, so the life capsule is free; the revive costs 500 of the
		// 1,000 gold.
		User user = Enter("energy", u => { u.FreeEnergy = 1; u.Items[User.Energy] = 1; });
		ZMusicDB.FindMusicData(102).level = 2;
		OpenPlayPanel(102);
		Assert.Equal(new[] { "icon_LifeCapsul" }, Reserved());
		Game.Play("tap " + Play + "/LIFECAPSULE");
		Assert.Equal("0", Game.Label(Play + "/labelItemPrice"));
		Assert.EndsWith("\n[FFEE00]EASY 난이도 음악에서는 무료입니다.", Game.Label(Play + "/labelItemDesc"));
		Game.Play("tap " + Play + "/REVIVE", "tap " + Play + "/buyBtn");
		Assert.Equal("500", Game.Label(Play + "/labelMyGold"));
		Game.Find(Play + "/startBtn").SendMessage("OnClick");
		PlayerLoop.Run(0.5f);
		// Paid energy is spent first: the one paid energy goes and the free energy stays at 1.
		Assert.Equal((1, 0, 500), (user.FreeEnergy, user.Item(User.Energy), user.Item(User.Gold)));
		Assert.Equal("0", Game.Label(Play + "/labelMyEnergy"));
		Assert.True(Game.Shown(Play + "/freeEnergy1"));
		Game.Play("wait 1");
		// Only the two reserved items go into the play.
		Assert.Equal(new[] { ITEM_ID.LIFECAPSULE, ITEM_ID.REVIVE }, ZGameMusic.CurMusic.playItems);

		Reenter();
		OpenPlayPanel(103);
		Assert.Empty(Reserved());
		Game.Find(Play + "/startBtn").SendMessage("OnClick");
		PlayerLoop.Run(0.5f);
		// With no paid energy left, the free energy pays, 1 to 0.
		Assert.Equal((0, 0), (user.FreeEnergy, user.Item(User.Energy)));
		Assert.False(Game.Shown(Play + "/freeEnergy1"));
		Game.Play("wait 1");

		Reenter();
		OpenPlayPanel(103);
		Game.Play("tap " + Play + "/startBtn");
		// With no energy of either kind, the start is refused and the lobby stays loaded.
		Assert.Equal("에너지 드링크가 부족하여 게임을 시작할 수 없습니다.", Game.Label(Box + "/labelDesc"));
		Assert.Equal("Main", PlayerLoop.loadedLevelName);
	}

	[Fact]
	public void A_paid_order_left_unconsumed_is_credited_when_the_shop_opens_and_an_order_already_credited_stays_pending()
	{
		User user = Enter("pending");
		// The purchase is paid before the shop opens. Opening the crystal tab credits it, 0 to 55
		// crystals, and consumes it, while the purchase panel stays open.
		GoogleIAB.pay("102");
		Game.Play("tap Main/topInfoObj/buyCrystalBtn", "tap " + Item, "wait 3");
		Assert.Equal(55, user.Item(User.Crystal));
		Assert.Empty(GoogleIAB.owned);
		Assert.Equal("55", Game.Label(Store + "/labelCrystal"));
		Assert.True(Game.Shown(Google + "/buyButton"));

		GooglePurchase paid = GoogleIAB.pay("101");
		// The server already has this orderId, so the buy is refused, nothing is credited and the
		// purchase stays owned.
		Game.Server.State.Orders.Add(paid.orderId);
		Game.Play("tap " + Google + "/buyButton");
		Assert.Equal("아이템을 구입할 수 없습니다.", Game.Label(Box + "/labelDesc"));
		Assert.Equal(55, user.Item(User.Crystal));
		Assert.Equal(new[] { paid }, GoogleIAB.owned);
		// GoogleIAB.owned is static, so it is emptied here.
		GoogleIAB.owned.Clear();
	}

	[Fact]
	public void Coupons_used_up_or_needing_a_phone_empty_boxes_and_a_second_recommender_are_refused()
	{
		User other = Game.Server.State.AddUser("other" + Guid.NewGuid().ToString("N").Substring(0, 4), "pass1234", "Other");
		other.Coupons.Add("GIFTONLY1USE0001");
		Enter("rules", u => { u.PhoneVerified = false; u.Recommender = other.Uid; });
		Game.Play("tap Main/mainPannel/optionBtn", "tap " + Option + "/contentsObj/shopBtn", "check " + Store + "/checkCoupon true");
		// Accepting with an empty input asks for a number.
		Game.Play("tap " + Coupon + "/acceptBtn");
		Assert.Equal("쿠번 번호를 입력해 주세요.", Game.Label(Box + "/labelDesc"));
		Assert.Equal("사용횟수가 만료된 번호입니다.", UseCoupon("giftonly1use0001"));
		Assert.Equal("휴대폰 번호인증 후에 사용하시기 바랍니다.", UseCoupon("GIFTPHONE0000001"));
		// The user already has a recommender, so a STUM code is refused even without hyphens, and
		// no register panel opens.
		Assert.StartsWith("추천인 등록을 위한 쿠폰입니다.", UseCoupon("STUM" + other.Uid.ToString("D12")));
		Assert.False(Game.Shown(Store + "/recommendRegObj"));
	}
}
