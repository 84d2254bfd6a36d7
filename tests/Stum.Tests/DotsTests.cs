// D1-D10: the Dots panel of the Main scene from the start's scene table, entered from the lobby and driven
// by console commands.
using System;
using System.IO;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>
/// Drives the Dots profile and friends panel of the Main scene end to end against the in-process
/// game server. Each test creates users in Game.Server.State, logs one in through the Login scene
/// into the lobby, and then plays console commands: tap, set, check, key, press, drag, release,
/// device, photo and alert. It then checks the pages shown, the labels, the stored user records and
/// the printed output of mail, toasts and device calls. Alert answers the open dialog with its
/// first button, and Items counts the visible entries of a grid.
/// </summary>
public class DotsTests
{
	public DotsTests()
	{
		// xUnit makes one instance per test, so this constructor runs before each test. It logs
		// out of the social services, drops the access token and clears the queued device answers
		// so that one test's sign-ins and contacts do not reach the next test.
		Game.Start();
		FacebookAndroid.logout();
		TwitterAndroid.logout();
		Facebook.instance.accessToken = null;
		AndroidJavaObject.answers.Clear();
	}

	/// <summary>
	/// Page instances are made from prefabs under Main/Dots, so their paths end in "(Clone)".
	/// </summary>
	const string Dots = "Main/Dots", Home = Dots + "/Home(Clone)", Account = Dots + "/Account(Clone)";

	static User NewUser(string name)
	{
		// Five hex characters from a new Guid keep the id unique across tests sharing one server.
		// The same id is passed as the first and last arguments of AddUser.
		string id = name + Guid.NewGuid().ToString("N").Substring(0, 5);
		User user = Game.Server.State.AddUser(id, "pass1234", id);
		// The user starts phone-verified. D6 turns this off in its setup to get the lobby's
		// verification prompt.
		user.PhoneVerified = true;
		return user;
	}

	/// <summary>A fresh user (name: 7 letters at most) logged in by the stored account, in the lobby (tutorial and attendance closed).</summary>
	static User Enter(string name, Action<User> setup = null)
	{
		User user = NewUser(name);
		// Setup runs before Game.Boot, so the user record, and any device command it plays, is in
		// place when the login happens.
		setup?.Invoke(user);
		ZGameApp.UserID = user.Name;
		ZGameApp.UserPW = "pass1234";
		Game.Boot();
		// The login uses the stored UserID and UserPW. The tutorial and attendance popups are
		// closed so the lobby buttons can be tapped.
		Game.Play("tap Login/touchBtn", "tap Main/totorialPanel/closeBtn", "tap Main/attendPanel/closeBtn");
		return user;
	}

	static void Befriend(User user, params User[] friends)
	{
		foreach (User f in friends) user.Friends.Add(f.Uid);
	}

	static string Alert()
	{
		// Fails the test if no dialog is open. It reads the dialog text before answering, and
		// answers with the first button.
		Assert.NotNull(EtceteraAndroid.openAlert);
		string text = EtceteraAndroid.lastAlert;
		EtceteraAndroid.answerAlert(EtceteraAndroid.openAlert[0]);
		return text;
	}

	static int Items(string grid)
	{
		int count = 0;
		// Enumerating a Transform yields its direct children. Only those with activeSelf are
		// counted, so hidden entries are left out.
		foreach (Transform t in Game.Find(grid).transform) if (t.gameObject.activeSelf) count++;
		return count;
	}

	[Fact]
	public void D1_the_panel_opens_in_portrait_pages_stack_and_go_back_home_returns_and_back_closes()
	{
		Enter("panel");
		Game.Play("tap Main/mainPannel/dotsBtn");
		// Opening the panel switches to portrait. Closing it with the last escape brings back
		// auto-rotation and the lobby.
		Assert.Equal(ScreenOrientation.Portrait, Screen.orientation);
		Assert.True(Game.Shown(Home));
		Assert.False(Game.Shown("Main/mainPannel"));

		Game.Play("tap " + Home + "/optionBtn", "tap " + Account + "/changeEmailBtn");
		Assert.True(Game.Shown(Dots + "/ChangeEmail(Clone)"));
		Assert.False(Game.Shown(Account) || Game.Shown(Home));
		// Escape removes the top page only, bringing back the Account page beneath it. The home
		// button instead destroys every stacked page and leaves Home.
		Game.Play("key escape");
		Assert.True(Game.Shown(Account));
		Assert.Null(Game.Find(Dots + "/ChangeEmail(Clone)"));

		Game.Play("tap " + Account + "/contactUsBtn", "tap " + Dots + "/homeBtn");
		Assert.True(Game.Shown(Home));
		Assert.Null(Game.Find(Account));
		Assert.Null(Game.Find(Dots + "/ContactUs(Clone)"));

		Game.Play("key escape");
		Assert.False(Game.Shown(Dots));
		Assert.True(Game.Shown("Main/mainPannel"));
		Assert.Equal(ScreenOrientation.AutoRotation, Screen.orientation);
		Game.Play("tap Main/mainPannel/dotsAccountBtn");
		Assert.True(Game.Shown(Account));
	}

	[Fact]
	public void D2_home_shows_my_profile_and_first_four_friends_then_all_and_stores_a_new_status()
	{
		User[] friends = new User[6];
		for (int i = 0; i < friends.Length; i++) friends[i] = NewUser("friend" + i);
		friends[0].Status = "hi there";
		User me = Enter("home", u => { u.Gender = "W"; u.Status = "busy"; u.FirstName = "Gil"; u.LastName = "Hong"; Befriend(u, friends); });
		Game.Play("tap Main/mainPannel/dotsBtn");
		Assert.Equal(me.Nickname, Game.Label(Home + "/labelUserID"));
		Assert.Equal("Gil Hong", Game.Label(Home + "/labelUserName"));
		Assert.Equal("dots_FemaleSymbol", Game.Find(Home + "/spriteGender").GetComponent<UISprite>().spriteName);
		Assert.Equal("busy", Game.Find(Home + "/inputStatus").GetComponent<UIInput>().text);
		// Six friends give five grid items: the first four friends plus a fifth item that opens
		// the full list and shows the total count.
		Assert.Equal(5, Items(Home + "/friendGrid"));
		Assert.Equal(friends[0].Nickname, Game.Label(Home + "/friendGrid/Friend Item 1/labelUserID"));
		Assert.Equal("hi there", Game.Label(Home + "/friendGrid/Friend Item 1/labelStatus"));
		Assert.Equal("전체보기 (6명)", Game.Label(Home + "/friendGrid/Friend Item 5/labelCount"));

		Game.Play("tap " + Home + "/friendGrid/Friend Item 5");
		Assert.Equal("나의 친구들", Game.Label(Dots + "/Friends(Clone)/labelTitle"));
		Assert.Equal(6, Items(Dots + "/Friends(Clone)/friendGrid"));

		// Setting the status to an empty text stores nothing: the record keeps "busy" and the
		// input shows it again. A non-empty status is stored and confirmed with an alert.
		Game.Play("key escape", "set " + Home + "/inputStatus ");
		Assert.Equal("busy", me.Status);
		Assert.Equal("busy", Game.Find(Home + "/inputStatus").GetComponent<UIInput>().text);
		Game.Play("set " + Home + "/inputStatus at work");
		Assert.Equal("[DOTS] 상태메시지가 변경되었습니다.", Alert());
		Assert.Equal("at work", me.Status);
	}

	/// <summary>A JPEG of one colour, as a stored photo.</summary>
	static byte[] Jpeg(Color color, int size)
	{
		// Fills every pixel of a square texture with one colour and encodes it at quality 90.
		Texture2D tex = new Texture2D(size, size);
		Color[] pixels = new Color[size * size];
		for (int i = 0; i < pixels.Length; i++) pixels[i] = color;
		tex.SetPixels(pixels);
		return new JPGEncoder(tex, 90f).GetBytes();
	}

	[Fact]
	public void D3_slots_show_their_photos_one_is_chosen_and_an_empty_one_uploads_a_cropped_resized_jpeg()
	{
		// Photo index 1 shows in the slot named photo2, so UI slot names are one higher than the
		// stored index. Tapping it makes index 1 the main photo.
		User me = Enter("photo", u => u.Photos[1] = Jpeg(Color.blue, 16));
		Game.Play("tap Main/mainPannel/dotsBtn");
		Assert.Equal(16, Game.Find(Home + "/photo2").GetComponent<UITexture>().mainTexture.width);
		Game.Play("tap " + Home + "/photo2");
		Assert.Equal("[DOTS] 프로필 사진이 변경되었습니다.", Alert());
		Assert.Equal(1, me.MainPhoto);
		Assert.Equal(16, ZGameApp.Player.mainPhoto.width);

		// a 600 x 400 picture, white with a red middle: the editor's square is in the red
		Texture2D picture = new Texture2D(600, 400);
		Color[] pixels = new Color[600 * 400];
		// i % 600 is the x and i / 600 the y. Pixels with |x - 300| < 120 and |y - 200| < 120 form
		// a red 240-by-240 square in the middle, so the editor's square lies inside it.
		for (int i = 0; i < pixels.Length; i++) pixels[i] = Math.Abs(i % 600 - 300) < 120 && Math.Abs(i / 600 - 200) < 120 ? Color.red : Color.white;
		picture.SetPixels(pixels);
		string file = Path.Combine(Application.persistentDataPath, "picture.png");
		File.WriteAllBytes(file, picture.EncodeToPNG());

		Game.Play("tap " + Home + "/photo3", "tap " + Account + "/choosePhotoBtn");
		Assert.Equal("album", EtceteraAndroid.openChooser);
		Game.Play("photo " + file);
		Assert.True(Game.Shown(Dots + "/photoEditor"));
		Game.Play("tap " + Dots + "/photoEditor/saveBtn");
		Assert.False(Game.Shown(Dots + "/photoEditor"));
		Texture2D stored = new Texture2D(1, 1);
		Assert.True(stored.LoadImage(me.Photos[2]));
		// The saved photo is scaled to 128 by 128. Its corner pixels (0,0) and (127,127) being red
		// shows the crop was taken from the red middle.
		Assert.Equal(128, stored.width);
		Assert.Equal(128, stored.height);
		Assert.True(stored.GetPixel(0, 0).r > 0.9f && stored.GetPixel(0, 0).g < 0.1f && stored.GetPixel(127, 127).g < 0.1f);
		Assert.Equal(2, me.MainPhoto);
		// Assert.Same requires the account slot, the home image and the home slot to show the very
		// texture object held by ZGameApp.Player.mainPhoto.
		Assert.Same(ZGameApp.Player.mainPhoto, Game.Find(Account + "/photoSlot3").GetComponent<UITexture>().mainTexture);

		Game.Play("tap " + Dots + "/homeBtn");
		Assert.Same(ZGameApp.Player.mainPhoto, Game.Find(Home + "/imagePhoto").GetComponent<UITexture>().mainTexture);
		Assert.Same(ZGameApp.Player.mainPhoto, Game.Find(Home + "/photo3").GetComponent<UITexture>().mainTexture);
	}

	[Fact]
	public void D3_a_slot_hidden_before_its_photo_answers_leaves_the_input_free()
	{
		Enter("hidden");
		Game.Play("tap Main/mainPannel/dotsBtn");
		GameObject slot = Game.Find(Home + "/photo1");
		// Hiding the slot while its photo request is still under way, then showing and hiding it
		// again, must not leave the input blocked once the second of waiting has passed.
		slot.SetActive(false);
		slot.SetActive(true);
		slot.SetActive(false);
		Game.Play("wait 1");
		Assert.False(XDotsManager.GetInstance().inputWait.isWait);
		// the stopped request also leaves the one-request-at-a-time flag set (ZGameNet, left): clear it for the next tests
		ZGameNet.bRequest = false;
	}

	[Fact]
	public void D4_account_shows_and_stores_the_info_resends_withdraws_when_verified_refuses_sign_ins_and_logs_out()
	{
		User me = Enter("account", u => { u.FirstName = "Gil"; u.LastName = "Hong"; u.Gender = "M"; u.Email = "gil@example.com"; u.Phone = "010-1234-5678"; });
		Game.Play("tap Main/mainPannel/dotsAccountBtn");
		Assert.Equal("Gil", Game.Find(Account + "/inputFirstName").GetComponent<UIInput>().text);
		Assert.Equal("Hong", Game.Find(Account + "/inputLastName").GetComponent<UIInput>().text);
		Assert.True(Game.Find(Account + "/checkMale").GetComponent<UICheckbox>().isChecked);
		Assert.Equal("gil@example.com", Game.Label(Account + "/labelEmail"));
		// The phone is shown with the +82- prefix added before the stored number.
		Assert.Equal("+82-010-1234-5678", Game.Label(Account + "/labelPhone"));

		// Each set or check command is stored at once. Checking the female box stores "W" and
		// clears the male box.
		Game.Play("set " + Account + "/inputFirstName Kim", "check " + Account + "/checkFemale true");
		Assert.Equal("Kim", me.FirstName);
		Assert.Equal("W", me.Gender);
		Assert.False(Game.Find(Account + "/checkMale").GetComponent<UICheckbox>().isChecked);

		// Printed returns what the commands wrote, here the verification mail with its link, which
		// OpenLink then follows.
		string mail = Game.Printed("tap " + Account + "/emailResendBtn");
		Assert.StartsWith("[STUM] 이메일 인증키가 발송되었습니다.", Alert());
		// Withdrawal is refused until the email is verified. After verification the same button
		// sends a withdrawal mail instead.
		Game.Play("tap " + Account + "/withdrawBtn");
		Assert.Equal("[STUM] 이메일 인증을 하셔야 탈퇴가 가능합니다.", Alert());
		Assert.Contains("[mail to gil@example.com] STUM 이메일 인증: ", mail);
		Assert.Equal("이메일 인증이 완료되었습니다.", Game.OpenLink(mail));
		Assert.True(me.EmailVerified);
		mail = Game.Printed("tap " + Account + "/changeEmailBtn", "key escape", "tap " + Account + "/withdrawBtn");
		Assert.StartsWith("[STUM] 회원 탈퇴를 위한 인증메일이 이메일로 발송되었습니다.", Alert());
		Assert.Contains("[mail to gil@example.com] STUM 회원 탈퇴 확인: ", mail);

		string printed = Game.Printed("tap " + Account + "/facebookBtn", "tap " + Account + "/twitterBtn");
		Assert.Contains("[toast] 페이스북에 연결되지 않았습니다.", printed);
		Assert.Contains("[toast] 트위터에 연결되지 않았습니다.", printed);
		Assert.Equal("로그인", Game.Label(Account + "/labelFacebookStatus"));

		// Logging out loads the Login scene and clears the stored password. The withdrawal link
		// still works after that and removes the user, and a second use of it returns null.
		Game.Play("tap " + Account + "/logoutBtn");
		Assert.Equal("Login", PlayerLoop.loadedLevelName);
		Assert.Equal("", ZGameApp.UserPW);
		Assert.Equal("회원 탈퇴가 완료되었습니다.", Game.OpenLink(mail));
		Assert.Null(Game.Server.State.FindUser(me.Uid));
		Assert.Null(Game.OpenLink(mail));
	}

	[Fact]
	public void D5_email_password_and_inquiry_are_checked_then_stored()
	{
		User me = Enter("change", u => u.Email = "old@example.com");
		const string Email = Dots + "/ChangeEmail(Clone)", Password = Account + "/ChangePassword", Contact = Dots + "/ContactUs(Clone)";
		Game.Play("tap Main/mainPannel/dotsAccountBtn", "tap " + Account + "/changeEmailBtn");
		Assert.Equal("old@example.com", Game.Label(Email + "/labelUserEmail"));
		Assert.True(Game.Shown(Email + "/sendVerifyButton"));
		// The two new addresses differ, so the first attempt is refused. The second try matches
		// them, stores the new address and closes the page.
		Game.Play("set " + Email + "/inputNewEmail new@example.com", "set " + Email + "/inputReEmail now@example.com",
			"set " + Email + "/inputPassword pass1234", "tap " + Email + "/changeBtn");
		Assert.Equal("[DOTS] 이메일이 일치하지 않습니다", Alert());
		Game.Play("set " + Email + "/inputReEmail new@example.com", "tap " + Email + "/changeBtn");
		Assert.StartsWith("[DOTS] 등록하신 이메일로 인증 요청메일이 발송되었습니다.", Alert());
		Assert.Equal("new@example.com", me.Email);
		Assert.Null(Game.Find(Email));

		// The ChangePassword page is a child of Account, not a clone under Dots. On success both
		// the server record and ZGameApp.UserPW hold the new password.
		Game.Play("tap " + Account + "/changePasswordBtn", "set " + Password + "/labelOldPass pass1234", "set " + Password + "/labelNewPass secret99",
			"set " + Password + "/labelRePass secret98", "tap " + Password + "/okBtn");
		Assert.Equal("[DOTS] 새암호가 일치하지 않습니다", Alert());
		Game.Play("set " + Password + "/labelRePass secret99", "tap " + Password + "/okBtn");
		Assert.Equal("[DOTS] 암호가 변경되었습니다", Alert());
		Assert.Equal("secret99", me.Password);
		Assert.Equal("secret99", ZGameApp.UserPW);
		Assert.False(Game.Shown(Password));

		Game.Play("tap " + Account + "/contactUsBtn");
		Assert.Equal("new@example.com", Game.Find(Contact + "/inputEmail").GetComponent<UIInput>().text);
		// Sending with an empty description is refused. A sent inquiry is stored as the email, a
		// colon and the text.
		Game.Play("tap " + Contact + "/sendBtn");
		Assert.Equal("[STUM] 문의 내용을 입력해 주세요.", Alert());
		Game.Play("set " + Contact + "/inputDesc 노래를 더 넣어 주세요", "tap " + Contact + "/sendBtn");
		Assert.Equal("[STUM] 문의 내용이 전송되었습니다.\n", Alert());
		Assert.Equal("new@example.com: 노래를 더 넣어 주세요", Assert.Single(me.Inquiries));
		Assert.Null(Game.Find(Contact));
	}

	[Fact]
	public void D6_the_lobby_prompt_opens_phone_verification_which_confirms_the_code_and_refreshes_the_energy()
	{
		// The setup turns phone verification off and sets the free energy to 0, so the lobby shows
		// a prompt whose positive button opens the phone page.
		User me = Enter("phone", u => { u.PhoneVerified = false; u.FreeEnergy = 0; PlayerPrefs.SetInt(u.Name + "_bHelpNotice", 1); });
		const string Phone = Dots + "/ChangePhone(Clone)";
		Game.Play("tap Main/msgboxObj/positiveButton");
		Assert.True(Game.Shown(Phone + "/contentsObj"));
		Game.Play("set " + Phone + "/contentsObj/inputNum0 010", "set " + Phone + "/contentsObj/inputNum1 2222", "set " + Phone + "/contentsObj/inputNum2 3333",
			"tap " + Phone + "/sendVerifyButton");
		Assert.True(Game.Shown(Phone + "/waitVerifyObj"));
		// Just after the code is sent, the countdown reads just under five minutes, so the label
		// starts with 04:5.
		Assert.StartsWith("남은시간 : 04:5", Game.Label(Phone + "/labelRemainTime"));
		Game.Play("set " + Phone + "/inputVerify " + me.PhoneCode, "tap " + Phone + "/okVerifyButton");
		Assert.True(me.PhoneVerified && ZGameApp.Player.isPhoneVerify);
		Assert.Equal("010-2222-3333", me.Phone);
		Assert.True(Game.Shown(Phone + "/completeVerifyObj"));
		// Completing the verification refreshes the energy timer, which now reads 9 whole minutes.
		ZGameApp.Player.GetRemainTime(out int minutes, out int seconds);
		Assert.Equal(9, minutes);
	}

	[Fact]
	public void D7_my_friends_page_by_ten_a_profile_shows_their_friends_and_a_friend_is_removed_and_added_again()
	{
		User[] friends = new User[12];
		for (int i = 0; i < friends.Length; i++) friends[i] = NewUser("pal" + i);
		Befriend(friends[0], friends[1], friends[2], friends[3], friends[4], friends[5]);
		User me = Enter("pals", u => Befriend(u, friends));
		const string List = Dots + "/Friends(Clone)", User = Dots + "/User(Clone)";
		Game.Play("tap Main/mainPannel/dotsBtn", "tap " + Home + "/friendGrid/Friend Item 5");
		// Twelve friends are paged by ten: ten items plus the FriendMore item make 11. Tapping it
		// adds the last two and removes FriendMore.
		Assert.Equal(11, Items(List + "/friendGrid"));
		Game.Play("tap " + List + "/friendGrid/FriendMore(Clone)");
		Assert.Equal(12, Items(List + "/friendGrid"));
		Assert.Null(Game.Find(List + "/friendGrid/FriendMore(Clone)"));

		Game.Play("tap " + List + "/friendGrid/FriendItem(Clone)");
		Assert.Equal(friends[0].Nickname, Game.Label(User + "/labelUserID"));
		// friends[0] was given five friends before the login, so its profile lists 5 and offers
		// removal because it is one of mine.
		Assert.Equal(friends[0].Nickname + " 님의 친구들 (5명)", Game.Label(User + "/labelFriendCount"));
		Assert.Equal(5, Items(User + "/friendGrid"));
		Assert.True(Game.Shown(User + "/buttonFriendRemove"));

		Game.Play("tap " + User + "/buttonFriendRemove");
		Assert.DoesNotContain(friends[0].Uid, me.Friends);
		Assert.False(ZGameApp.Player.isFriend(friends[0].Uid));
		Assert.True(Game.Shown(User + "/buttonFriendAdd"));
		Game.Play("tap " + User + "/buttonFriendAdd");
		Assert.Contains(friends[0].Uid, me.Friends);
		Assert.True(Game.Shown(User + "/buttonFriendRemove"));
	}

	[Fact]
	public void D8_the_location_service_sends_the_login_position_and_the_radar_lists_only_users_nearby()
	{
		// Each device location command runs inside the setup before its own login, so each user's
		// login sends that position. Only near, about 0.01 degrees away, is listed; far, at 35.9,
		// 128.6, is left out, and so is the searching user.
		User near = Enter("near", u => Game.Play("device location 33.51 126.54"));
		Enter("far", u => Game.Play("device location 35.9 128.6"));
		Enter("radar", u => Game.Play("device location 33.5 126.53"));
		const string List = Dots + "/Friends(Clone)/friendGrid";
		Game.Play("tap Main/mainPannel/dotsBtn", "tap " + Home + "/addFriendBtn", "tap " + Dots + "/AddFriend(Clone)/findRadarBtn");
		Assert.Equal(1, Items(List));
		Assert.Equal(near.Nickname, Game.Label(List + "/FriendItem(Clone)/labelUserID"));
	}

	[Fact]
	public void D8_finds_recommended_users_by_nickname_contacts_nearby_and_followers_but_not_me_or_my_friends()
	{
		// The random word keeps this test's nicknames apart from users made by other tests. The
		// random number is a contact that only the stranger's phone matches.
		string word = "z" + Guid.NewGuid().ToString("N").Substring(0, 4), number = "010" + new System.Random().Next(10000000, 99999999);
		User friend = NewUser("f"), stranger = NewUser("s"), near = NewUser("n"), follower = NewUser("w");
		// These five friends of my friend become the recommendations. theirs[0] has an 8-pixel
		// photo, so recommend1 showing an 8-wide texture shows it is first.
		User[] theirs = { NewUser("g"), NewUser("g"), NewUser("g"), NewUser("g"), NewUser("g") };
		Befriend(friend, theirs);
		theirs[0].Photos[0] = Jpeg(Color.red, 8);
		friend.Nickname = word + "Friend";
		// Upper case in the stranger's nickname shows the search ignores case. The nicknames of my
		// friend and of me also contain the word but are left out.
		stranger.Nickname = "The" + word.ToUpper();
		// The stored phone is split 3-4-4 with dashes, while the contact number has none, so the
		// match must ignore the dashes.
		stranger.Phone = number.Substring(0, 3) + "-" + number.Substring(3, 4) + "-" + number.Substring(7);
		near.Latitude = 35.11f;
		near.Longitude = 129.01f;
		User me = Enter("finder", u => { u.Nickname = word + "Me"; u.Latitude = 35.1f; u.Longitude = 129f; Befriend(u, friend); });
		Befriend(follower, me);
		Befriend(friend, me);
		const string Add = Dots + "/AddFriend(Clone)", List = Dots + "/Friends(Clone)", Find = Dots + "/FindDotsID(Clone)";
		Game.Play("tap Main/mainPannel/dotsBtn", "tap " + Home + "/addFriendBtn");
		Assert.True(Game.Shown(Add + "/recommend4"));
		Assert.Equal(8, Game.Find(Add + "/recommend1").GetComponent<UITexture>().mainTexture.width);
		Game.Play("tap " + Add + "/recommend1");
		Assert.Equal(theirs[0].Nickname, Game.Label(Dots + "/User(Clone)/labelUserID"));
		Game.Play("key escape", "tap " + Add + "/recommendMoreBtn");
		Assert.Equal("STUM 추천 유저", Game.Label(List + "/labelTitle"));
		Assert.Equal(theirs[0].Nickname, Game.Label(List + "/friendGrid/FriendItem(Clone)/labelUserID"));

		Game.Play("key escape", "tap " + Add + "/findDotsIDBtn", "set " + Find + "/inputFindID " + word);
		Assert.Equal(1, Items(Find + "/friendGrid"));
		Assert.Equal(stranger.Nickname, Game.Label(Find + "/friendGrid/FriendItem(Clone)/labelUserID"));

		Game.Play("key escape", "device contacts {\"data\":[{\"name\":\"Kim\",\"number\":\"" + number + "\"},{\"name\":\"Lee\",\"number\":\"01000000000\"}]}",
			"tap " + Add + "/findContactsBtn");
		Assert.Equal("연락처에 있는 유저", Game.Label(List + "/labelTitle"));
		Assert.Equal(1, Items(List + "/friendGrid"));
		Assert.Equal("Kim " + number, Game.Label(List + "/friendGrid/FriendItem(Clone)/labelStatus"));

		Game.Play("key escape", "tap " + Add + "/findRadarBtn");
		Assert.Equal(1, Items(List + "/friendGrid"));
		Assert.Equal(near.Nickname, Game.Label(List + "/friendGrid/FriendItem(Clone)/labelUserID"));
		Game.Play("key escape", "tap " + Add + "/findFollowBtn");
		Assert.Equal(1, Items(List + "/friendGrid"));
		Assert.Equal(follower.Nickname, Game.Label(List + "/friendGrid/FriendItem(Clone)/labelUserID"));
	}

	[Fact]
	public void D8_a_second_nickname_search_lists_only_its_own_users()
	{
		string word = "y" + Guid.NewGuid().ToString("N").Substring(0, 4);
		// Twelve users match the first search and one the second. Only the second search's single
		// user may remain in the grid afterwards.
		for (int i = 0; i < 12; i++) NewUser("m").Nickname = word + "Many" + i;
		User one = NewUser("o");
		one.Nickname = word + "One";
		Enter("seeker");
		const string Find = Dots + "/FindDotsID(Clone)";
		Game.Play("tap Main/mainPannel/dotsBtn", "tap " + Home + "/addFriendBtn", "tap " + Dots + "/AddFriend(Clone)/findDotsIDBtn",
			"set " + Find + "/inputFindID " + word + "Many", "set " + Find + "/inputFindID " + word + "One");
		Assert.Equal(1, Items(Find + "/friendGrid"));
		Assert.Equal(one.Nickname, Game.Label(Find + "/friendGrid/FriendItem(Clone)/labelUserID"));
	}

	[Fact]
	public void D8_facebook_friends_are_refused_without_a_sign_in_and_listed_when_they_play()
	{
		User player = NewUser("fbuser");
		Enter("fbme");
		const string Add = Dots + "/AddFriend(Clone)", List = Dots + "/Friends(Clone)";
		Game.Play("tap Main/mainPannel/dotsBtn", "tap " + Home + "/addFriendBtn", "tap " + Add + "/findFacebookBtn");
		Assert.Equal("[STUM] 개인정보 수정화면에서 페이스북에 로그인해 주세요", Alert());

		// The first friend has the game installed and a score for the game's app id equal to the
		// player's uid. The second has neither, so only the first is listed.
		object score = new { score = player.Uid, application = new { id = ZGameApp.FacebookAppID } };
		FacebookAndroid.signIn(new { data = new object[] {
			new { id = "100", name = "Fb Kim", installed = true, scores = new { data = new[] { score } } },
			new { id = "101", name = "Fb Lee" } } });
		Game.Play("tap " + Add + "/findFacebookBtn");
		Assert.Equal("STUM을 즐기는 페이스북 친구들", Game.Label(List + "/labelTitle"));
		Assert.Equal(1, Items(List + "/friendGrid"));
		Assert.Equal("Fb Kim", Game.Label(List + "/friendGrid/FriendItem(Clone)/labelStatus"));
	}

	[Fact]
	public void D9_invitations_kakao_facebook_twitter_url_sms_and_email()
	{
		User me = Enter("invite");
		const string Add = Dots + "/AddFriend(Clone)", Email = Dots + "/InviteEmail(Clone)";
		Game.Play("tap Main/mainPannel/dotsBtn", "tap " + Home + "/addFriendBtn", "tap " + Add + "/inviteKakaoBtn");
		Assert.Equal("[STUM] 카카오톡앱을 찾을 수 없습니다.", Alert());
		// Worked example of the invite code: uid 42 gives 000000000042, inserting at 8 gives
		// 00000000-0042, and inserting at 4 gives STUM-0000-0000-0042. Inserting at 8 first keeps
		// index 4 valid.
		string code = "STUM-" + me.Uid.ToString("D12").Insert(8, "-").Insert(4, "-");
		// Without a device answer the messenger app is reported missing. After "device kakao true"
		// the link opens with the download URL, and the next tap sends the code.
		Assert.Contains("[device] openKakaoLink(currentActivity, " + ZGameURL.StumDownURL, Game.Printed("device kakao true", "tap " + Add + "/inviteKakaoBtn"));
		Assert.Contains(code, Game.Printed("tap " + Add + "/inviteKakaoBtn"));

		foreach (string button in new[] { "inviteFacebookBtn", "facebookPostingBtn", "twitterPostingBtn" })
		{
			Game.Play("tap " + Add + "/" + button);
			Assert.EndsWith("에 로그인해 주세요", Alert());
		}
		Game.Play("tap " + Add + "/inviteCopyURLBtn");
		Assert.Equal(ZGameURL.StumDownURL, NGUITools.clipboard);

		Game.Play("device contacts {\"data\":[{\"name\":\"Kim\",\"number\":\"010-1111-2222\"}]}", "tap " + Add + "/inviteContactsBtn");
		Assert.Equal("Kim", Game.Label(Dots + "/InvitePhone(Clone)/friendGrid/InvitePhoneItem(Clone)/labelName"));
		Assert.Contains("[device] ShowSMSComposer(currentActivity, 010-1111-2222, STUM 으로 당신을 초대합니다.",
			Game.Printed("tap " + Dots + "/InvitePhone(Clone)/friendGrid/InvitePhoneItem(Clone)/inviteBtn"));

		Game.Play("key escape", "tap " + Add + "/inviteEmailBtn", "set " + Email + "/inputFrom Gil", "set " + Email + "/inputRecv Kim",
			"set " + Email + "/inputEmail kim@", "tap " + Email + "/sendEmailBtn");
		Assert.Equal("[STUM] 유효한 이메일주소가 아닙니다.\n다시 확인해 주세요.", Alert());
		Assert.Contains("[mail to kim@example.com]", Game.Printed("set " + Email + "/inputEmail kim@example.com", "tap " + Email + "/sendEmailBtn"));
		Assert.Equal("[STUM] 이메일을 통해 초대메시지를 보냈습니다", Alert());
		Assert.Equal("", Game.Find(Email + "/inputEmail").GetComponent<UIInput>().text);
	}

	[Fact]
	public void D10_the_policy_pages_open_and_close()
	{
		Enter("policy");
		Game.Play("tap Main/mainPannel/dotsAccountBtn");
		foreach (string policy in new[] { "DotsPolicy", "GPSPolicy", "PrivacyPolicy", "UsingPolicy" })
		{
			// Button names lower-case the first letter of the page name, for example
			// dotsPolicyBtn, except GPSPolicy, whose button is gpsPolicyBtn.
			Game.Play("tap " + Account + "/" + (policy == "GPSPolicy" ? "gpsPolicy" : char.ToLower(policy[0]) + policy.Substring(1)) + "Btn");
			Assert.True(Game.Shown(Dots + "/" + policy + "(Clone)"));
			Game.Play("tap " + Dots + "/" + policy + "(Clone)/backBtn");
			Assert.Null(Game.Find(Dots + "/" + policy + "(Clone)"));
			Assert.True(Game.Shown(Account));
		}
	}

	[Fact]
	public void A_photo_needs_a_chosen_slot_and_a_cancelled_chooser_or_crop_uploads_nothing()
	{
		User me = Enter("nophoto");
		string file = Path.Combine(Application.persistentDataPath, "picture.jpg");
		File.WriteAllBytes(file, Jpeg(Color.green, 300));
		Game.Play("tap Main/mainPannel/dotsAccountBtn", "tap " + Account + "/choosePhotoBtn");
		// With no slot chosen, the photo button opens no chooser.
		Assert.Null(EtceteraAndroid.openChooser);

		Game.Play("tap " + Account + "/photoSlot2", "tap " + Account + "/takePhotoBtn");
		Assert.Equal("camera", EtceteraAndroid.openChooser);
		// Cancelling the chooser shows a toast and no editor. Cancelling the editor afterwards
		// leaves every stored photo null.
		Assert.Contains("[toast] 사진등록이 취소되었습니다", Game.Printed("photo cancel"));
		Assert.False(Game.Shown(Dots + "/photoEditor"));
		Game.Play("tap " + Account + "/choosePhotoBtn", "photo " + file);
		Assert.True(Game.Shown(Dots + "/photoEditor"));
		Game.Play("tap " + Dots + "/photoEditor/cancelBtn");
		Assert.False(Game.Shown(Dots + "/photoEditor"));
		Assert.All(me.Photos, Assert.Null);
	}

	[Fact]
	public void The_crop_square_moves_with_its_drag_and_shrinks_with_a_corner_drag()
	{
		User me = Enter("crop");
		// 600 x 400, red only in a band right of the middle: the centred square lies outside it
		Texture2D picture = new Texture2D(600, 400);
		Color[] pixels = new Color[600 * 400];
		// Pixels whose x is 375 to 524 are red: a 150-wide band right of the middle, which the
		// centred crop square misses.
		for (int i = 0; i < pixels.Length; i++) pixels[i] = i % 600 >= 375 && i % 600 < 525 ? Color.red : Color.white;
		picture.SetPixels(pixels);
		string file = Path.Combine(Application.persistentDataPath, "band.png");
		File.WriteAllBytes(file, picture.EncodeToPNG());
		const string Rect = Dots + "/photoEditor/resizePhoto/tRect", Corner = Dots + "/photoEditor/resizePhoto/tRightTop";
		// Dragging the square 200 right moves it onto the band. Dragging the top-right corner by
		// -100, -100 shrinks it to fit inside, so all four corners of the saved photo are red.
		Game.Play("tap Main/mainPannel/dotsAccountBtn", "tap " + Account + "/photoSlot1", "tap " + Account + "/choosePhotoBtn", "photo " + file,
			"press " + Rect, "drag " + Rect + " 200 0", "release " + Rect, "press " + Corner, "drag " + Corner + " -100 -100", "release " + Corner,
			"tap " + Dots + "/photoEditor/saveBtn");
		Texture2D stored = new Texture2D(1, 1);
		Assert.True(stored.LoadImage(me.Photos[0]));
		Assert.All(new[] { stored.GetPixel(0, 0), stored.GetPixel(127, 0), stored.GetPixel(0, 127), stored.GetPixel(127, 127) }, c => Assert.True(c.r > 0.9f && c.g < 0.1f));
	}

	[Fact]
	public void Each_new_crop_preview_and_a_cancel_release_the_last_preview()
	{
		Enter("preview");
		string file = Path.Combine(Application.persistentDataPath, "picture.jpg");
		File.WriteAllBytes(file, Jpeg(Color.green, 300));
		const string Rect = Dots + "/photoEditor/resizePhoto/tRect";
		UITexture preview = Game.Find(Dots + "/photoEditor/resizePhoto/previewTex").GetComponent<UITexture>();
		Game.Play("tap Main/mainPannel/dotsAccountBtn", "tap " + Account + "/photoSlot1", "tap " + Account + "/choosePhotoBtn", "photo " + file);
		// No preview exists before the square is first dragged. After a drag and a short wait, one
		// does.
		Texture first = preview.mainTexture;
		Game.Play("press " + Rect, "drag " + Rect + " 20 0", "release " + Rect, "wait 0.1");
		Texture second = preview.mainTexture;
		Assert.True(first == null && second != null);
		Game.Play("tap " + Dots + "/photoEditor/cancelBtn");
		// The UnityEngine.Object equality operator reports a destroyed object as equal to null, so
		// this shows the cancel destroyed the last preview.
		Assert.True(second == null);
	}

	[Fact]
	public void Refused_or_incomplete_changes_keep_what_is_stored()
	{
		User me = Enter("refuse", u => u.FirstName = "Gil");
		const string Password = Account + "/ChangePassword";
		// Clearing the first-name field is refused with an alert, and the stored name stays.
		Game.Play("tap Main/mainPannel/dotsAccountBtn", "set " + Account + "/inputFirstName ");
		Assert.Equal("[STUM] 성을 입력해 주세요.", Alert());
		Assert.Equal("Gil", me.FirstName);

		// A three-letter password is refused as too short. A wrong old password changes nothing
		// and leaves the page open.
		Game.Play("tap " + Account + "/changePasswordBtn", "set " + Password + "/labelOldPass pass1234", "set " + Password + "/labelNewPass abc",
			"set " + Password + "/labelRePass abc", "tap " + Password + "/okBtn");
		Assert.Equal("[DOTS] 비밀번호가 너무 짧습니다.", Alert());
		Game.Play("set " + Password + "/labelOldPass wrong99", "set " + Password + "/labelNewPass secret99", "set " + Password + "/labelRePass secret99",
			"tap " + Password + "/okBtn");
		Assert.Equal("pass1234", me.Password);
		Assert.Equal("pass1234", ZGameApp.UserPW);
		Assert.True(Game.Shown(Password));
	}

	[Fact]
	public void My_friend_list_hides_a_friend_removed_from_their_profile()
	{
		User pal = NewUser("pal");
		Enter("lister", u => Befriend(u, pal, NewUser("w"), NewUser("x"), NewUser("y"), NewUser("z")));
		const string List = Dots + "/Friends(Clone)";
		Game.Play("tap Main/mainPannel/dotsBtn", "tap " + Home + "/friendGrid/Friend Item 5", "tap " + List + "/friendGrid/FriendItem(Clone)",
			"tap " + Dots + "/User(Clone)/buttonFriendRemove", "key escape");
		// After the removal and return, the list has four visible items. The first
		// FriendItem(Clone) is still the removed friend's item, now hidden rather than destroyed.
		Assert.Equal(4, Items(List + "/friendGrid"));
		Assert.Equal(pal.Nickname, Game.Label(List + "/friendGrid/FriendItem(Clone)/labelUserID"));
		Assert.False(Game.Shown(List + "/friendGrid/FriendItem(Clone)"));
	}

	[Fact]
	public void Posts_go_out_only_signed_in_and_confirmed_and_missing_contacts_are_reported()
	{
		User me = Enter("poster");
		const string Add = Dots + "/AddFriend(Clone)";
		// The constructor cleared the device answers, so there are no contacts to read.
		Game.Play("tap Main/mainPannel/dotsBtn", "tap " + Home + "/addFriendBtn", "tap " + Add + "/findContactsBtn");
		Assert.Equal("[STUM] 연락처 정보를 가져올 수 없습니다.", Alert());

		TwitterAndroid.signIn("gil");
		FacebookAndroid.signIn(new { data = new object[0] });
		Game.Play("tap " + Add + "/twitterPostingBtn");
		// Posting asks to confirm first. Cancelling posts nothing, and confirming posts and then
		// alerts.
		Assert.Equal(new[] { "확인", "취소" }, EtceteraAndroid.openAlert);
		Assert.DoesNotContain("[twitter]", Game.Printed("alert 취소"));
		Game.Play("tap " + Add + "/twitterPostingBtn");
		Assert.Contains("[twitter] posted: 블록버스터 리듬액션 게임 STUM 으로 당신을 초대합니다.", Game.Printed("alert 확인"));
		Assert.Equal("[STUM] 트위터에 포스팅되었습니다.", Alert());
		Assert.Contains("[facebook stream.publish]", Game.Printed("tap " + Add + "/facebookPostingBtn"));
	}
}
