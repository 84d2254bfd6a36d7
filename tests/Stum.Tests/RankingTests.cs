// M11-M15: the rankings, the user profile, watching a replay and registering a recommender in the Main
// scene from the start's scene table, driven by console commands; the scores are results the server
// stand-in stored.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using GameServer;
using UnityEngine;
using Xunit;
using Record = GameServer.Record;
using static MusicTests;

/// <summary>
/// Drives the Main scene through console commands to check the rankings panel, each song's ranking,
/// the user profile, paid replays and recommender registration. The data comes from users and
/// records seeded straight into the server's state. Each test seeds other users with records,
/// enters as its own user and opens a panel. It then asserts label texts, shown objects and the
/// clip place that show prints. It reads the server state and ZGameApp.Player back to prove side
/// effects, such as gold charged or a friend added.
/// </summary>
public class RankingTests
{
	public RankingTests()
	{
		// xUnit makes a new instance for every test, so Fresh runs before each one.
		Fresh();
	}

	const string Box = "Main/msgboxObj";
	const string Ranks = "Main/rankPanel";
	const string RankRows = Ranks + "/rankList";
	const string Song = "Main/musicRankPanel";
	/// <summary>
	/// The first top-three row under the first song item, whose info and replay buttons the profile
	/// and replay tests tap; OpenTop must run first to show it.
	/// </summary>
	const string Top = List + "/MusicItem 0000/rankingObj/RankUser 0000";

	/// <summary>Opens the song rows of the whole list and the first row's top 3.</summary>
	static void OpenTop()
	{
		Game.Play("tap Main/mainPannel/categoryPannel/buttonAll", "tap " + List + "/MusicItem 0000/openButton");
	}

	[Fact]
	public void A_profile_shows_the_players_statistics_adds_them_as_friend_and_closes_for_a_withdrawn_user()
	{
		// Two records: 101 with 8,000 and rank S, 102 with 2,000 and rank F; their sum of 10,000
		// is the total score asserted below, and only one clear is expected.
		User pro = Other("prouser", 101, 8000, 90, "S");
		pro.Records[102] = new Record { Score = 2000, Rank = "F" };
		pro.Level = 7;
		pro.LastScore = 6000;
		pro.Skills["GOLD_BONUS"] = 2;
		pro.Skills["LIFE_BONUS"] = 3;
		pro.Skills["STIME_BONUS"] = 1;
		// The judgement counts sum to 100 notes, so the first, 60, shows as 60.0% and sets the
		// great slider to 0.6, and the last, 5, shows as the 5.0% miss.
		new[] { 60, 20, 10, 5, 5 }.CopyTo(pro.Judgements, 0);
		// The rank counts sum to 4 plays; the second slot holds 2 of them, which gives the 50.0% S
		// share and the S average asserted below.
		new[] { 1, 2, 1, 0, 0, 0, 0 }.CopyTo(pro.RankCounts, 0);
		User me = Enter("viewer");
		OpenTop();
		Game.Play("tap " + Top + "/infoButton");

		const string Panel = "Main/userPanel/";
		Assert.True(Game.Shown("Main/userPanel") && Game.Shown("Main/blurPanel"));
		Assert.Equal(("PROUSER", "LV.7"), (Game.Label(Panel + "textUsername"), Game.Label(Panel + "textLevel")));
		// One clear out of 30 songs is 3.33%, shown as 3%.
		Assert.Equal("[FF9B00]전체 [BCFF00]30 [FF9B00]곡    클리어 [BCFF00]1 [FF9B00]곡   ([BCFF00]3[FF9B00]%)", Game.Label(Panel + "textClearCount"));
		Assert.Equal("[FF9B00]전체 [BCFF00]4 [FF9B00]플레이", Game.Label(Panel + "textPlayCount"));
		Assert.Equal(("[B9FE00]10 [FFFFFF]%", "[B9FE00]30 [FFFFFF]%", "[B9FE00]20 [FFFFFF]%"),
			(Game.Label(Panel + "textGoldBonus"), Game.Label(Panel + "textHPBonus"), Game.Label(Panel + "textStumTimeBonus")));
		Assert.Equal(("총 [FF8800]100 [FFFFFF]노트", "60.0%", "5.0%"), (Game.Label(Panel + "textTotalNote"), Game.Label(Panel + "textGreat"), Game.Label(Panel + "textMiss")));
		Assert.Equal(0.6f, Game.Find(Panel + "sliderGreat").GetComponent<UISlider>().sliderValue, 3);
		Assert.Equal(("평균 [FF8800]S [FFFFFF]랭크", "50.0%"), (Game.Label(Panel + "textAvgRank"), Game.Label(Panel + "textRankS")));
		// The 10,000 total against a LastScore of 6,000 gives the +4,000 in brackets.
		Assert.Equal("10,000 ( [BCFF00]+4,000[ffffff] )", Game.Label(Panel + "textTotalScore"));
		Assert.Equal("[FF9B00]현재 [BCFF00]1 [FF9B00]위", Game.Label(Panel + "textRanking"));

		// Adding the friend must update both the server's friend list and the local player, and
		// hide the button.
		Game.Play("tap " + Panel + "friendButton");
		Assert.Contains(pro.Uid, me.Friends);
		Assert.True(ZGameApp.Player.isFriend(pro.Uid));
		Assert.False(Game.Shown(Panel + "friendButton"));

		Game.Play("tap " + Panel + "closeBtn");
		// The user is withdrawn after the panel closes, so reopening the same row must show the
		// message box instead of the profile.
		Game.Server.State.Withdraw(pro);
		Game.Play("tap " + Top + "/infoButton");
		Assert.False(Game.Shown("Main/userPanel"));
		Assert.Equal("탈퇴한 유저입니다.", Game.Label(Box + "/labelDesc"));
	}

	[Fact]
	public void Total_ranking_pages_by_twenty_with_my_rank_and_the_friend_ranking_shares_ranks_and_counts_down()
	{
		// Creates 24 users with song 101 scores falling from 10,000 by 100 each, so player20 has
		// 8,000 and player21 has 7,900.
		User[] others = Enumerable.Range(0, 24).Select(i => Other("player" + i, 101, 10000 - i * 100)).ToArray();
		// Ties player21 with player20 at 8,000, which the friend tab must show as a shared rank.
		others[21].Records[101].Score = others[20].Records[101].Score;
		// Player0 was third last time with 9,000; now first with 10,000, its row shows +1,000 and
		// an up arrow of 2.
		others[0].LastRank = 3;
		others[0].LastScore = 9000;
		Enter("ranker", u =>
		{
			u.Records[102] = new Record { Score = 5000 };
			u.Friends.AddRange(new[] { others[20].Uid, others[21].Uid });
		});
		// Kept so the finally block can put the server's ranking update time back after the friend
		// tab moves it.
		DateTime update = Game.Server.State.RankingUpdate;
		try
		{
			Game.Play("tap Main/mainPannel/rankBtn", "tap " + Ranks + "/tabs/tabTotal");
			// The ranker's only score, 5,000 on song 102, is below all 24 others, so it ranks
			// 25th.
			Assert.Equal(("25", "5,000"), (Game.Label(Ranks + "/labelRanking"), Game.Label(Ranks + "/labelData")));
			// The date has no zero padding: Year, Month and Day are joined as they are.
			Assert.Equal("최종 갱신일 : " + update.Year + "." + update.Month + "." + update.Day, Game.Label(Ranks + "/labelUpdateDate"));
			Assert.Equal(20, Labels(RankRows, "textName").Length);
			// Rows are named by a ten-digit rank; rank 0000000000 and rank 9999999999 are the rows
			// that go back a page and forward a page.
			const string First = RankRows + "/rank 0000000001";
			Assert.Equal(("PLAYER0", "10,000  [FFAA44](+1,000)", "result_arrowUp", "2"), (Game.Label(First + "/textName"), Game.Label(First + "/textData"),
				Game.Find(First + "/spriteUpdown").GetComponent<UISprite>().spriteName, Game.Label(First + "/labelUpdown")));
			// The row for player1, which was given no last rank, carries the new label.
			Assert.True(Game.Find(RankRows + "/rank 0000000002/labelNew").GetComponent<UILabel>().enabled);
			Assert.False(Game.Shown(First + "/replayButton"));
			Assert.False(Game.Shown(RankRows + "/rank 0000000000"));

			// Page two holds ranks 21 to 25 and is the last page, so it has no next row.
			Game.Play("tap " + RankRows + "/rank 9999999999");
			Assert.Equal(new[] { "21", "22", "23", "24", "25" }, Labels(RankRows, "textRank"));
			Assert.False(Game.Shown(RankRows + "/rank 9999999999"));
			Game.Play("tap " + RankRows + "/rank 0000000000");
			Assert.Equal("1", Labels(RankRows, "textRank")[0]);
			// My rank jumps to the page that holds the ranker, where it is the last row.
			Game.Play("tap " + Ranks + "/myRankButton");
			Assert.Equal("RANKER", Labels(RankRows, "textName").Last());
			Game.Play("tap " + Ranks + "/firstBtn");
			Assert.Equal("PLAYER0", Labels(RankRows, "textName")[0]);

			// the reset in half an hour: the friend tab counts it down by the second
			Game.Server.State.RankingUpdate = DateTime.Now.AddDays(-7).AddMinutes(30).AddSeconds(30);
			Game.Play("tap " + Ranks + "/tabs/tabFriend");
			// The friends are the two tied players plus the ranker; both 8,000 rows share rank 1,
			// and the ranker follows as 2, not 3.
			Assert.Equal(new[] { "PLAYER20", "PLAYER21", "RANKER" }, Labels(RankRows, "textName"));
			Assert.Equal(new[] { "8,000", "8,000", "5,000" }, Labels(RankRows, "textData"));
			Assert.Equal(new[] { "rank 0000000001", "rank 0000000001", "rank 0000000002" }, Rows(RankRows).Where(r => r.Find("textName") != null).Select(r => r.name));
			Assert.Equal(("2", "5,000"), (Game.Label(Ranks + "/labelRanking"), Game.Label(Ranks + "/labelData")));
			// The reset falls seven days after the update time, here about 30:30 from now, so the
			// label reads 30 minutes and under 30 seconds; it still matches after the 3-second
			// wait.
			Assert.Matches("^초기화까지 남은시간 : 30:[0-2][0-9]$", Game.Label(Ranks + "/labelUpdateDate"));
			Game.Play("wait 3");
			Assert.Matches("^초기화까지 남은시간 : 30:[0-2][0-9]$", Game.Label(Ranks + "/labelUpdateDate"));
		}
		finally
		{
			// Restored even when an assert fails, so other tests read the original update time.
			Game.Server.State.RankingUpdate = update;
		}
	}

	/// <summary>The place of the clipped rows at PATH, as show prints it.</summary>
	static string Place(string path)
	{
		// Runs show on the path and returns the text after clip=, the scroll place that the scroll
		// test compares as a string.
		return Regex.Match(Game.Play("show " + path), "clip=(\\S+)").Groups[1].Value;
	}

	[Fact]
	public void My_rank_scrolls_the_rankings_to_my_row_and_top_and_a_drag_of_the_songs_ranking_are_undone_by_top()
	{
		User[] others = Enumerable.Range(1, 5).Select(i => Other("scroller" + i, 101, i * 1000)).ToArray();
		// The lowest score is 100, and the ranker is friends with scrollers 2 to 5, so the total
		// tab has six rows and the friend tab has five.
		Enter("lowest", u => { u.Records[101] = new Record { Score = 100 }; u.Friends.AddRange(others.Skip(1).Select(o => o.Uid)); });
		Game.Play("tap Main/mainPannel/rankBtn", "tap " + Ranks + "/tabs/tabTotal");
		// -100 is the place at the top of the list.
		Assert.Equal("-100", Place(RankRows));
		// my row is the sixth of six: past the bottom, so the list's bottom
		Game.Play("tap " + Ranks + "/myRankButton");
		Assert.Equal("-300", Place(RankRows));
		Game.Play("tap " + Ranks + "/topBtn");
		Assert.Equal("-100", Place(RankRows));
		Game.Play("tap " + Ranks + "/tabs/tabFriend", "tap " + Ranks + "/myRankButton");
		// In the friend tab the ranker is the fifth of five rows, so my rank scrolls only to -200
		// instead of the six-row bottom of -300.
		Assert.Equal(("LOWEST", "-200"), (Labels(RankRows, "textName")[4], Place(RankRows)));

		const string Grid = Song + "/musicGrid";
		// Closes the rankings, opens the first song's ranking, and drags its grid by 150 between
		// press and release, moving the place from -100 to -250.
		Game.Play("tap " + Ranks + "/closeBtn", "tap Main/mainPannel/categoryPannel/buttonAll", "tap " + List + "/MusicItem 0000/detailBtn",
			"press " + Grid, "drag " + Grid + " 0 150", "release " + Grid);
		Assert.Equal("-250", Place(Grid));
		Game.Play("tap " + Song + "/topBtn");
		Assert.Equal("-100", Place(Grid));
	}

	[Fact]
	public void A_songs_ranking_shows_its_best_player_with_photo_five_pages_at_most_and_the_friends_replays()
	{
		// 105 players on song 101 with score i*10, combo i and rank B, so songfan105 is best with
		// 1,050 points and a combo of 105.
		User[] players = Enumerable.Range(1, 105).Select(i => Other("songfan" + i, 101, i * 10, i, "B")).ToArray();
		// Only the best player has a photo; the 8-pixel width asserted below shows it was loaded
		// for the best row.
		players[104].Photos[0] = new Texture2D(8, 8).EncodeToPNG();
		User me = Enter("songview", u => u.Friends.AddRange(new[] { players[0].Uid, players[9].Uid }));
		// songfan10, a friend, gets a stored replay built from song 101's save data, which the
		// friend-only list then plays.
		players[9].Replays[101] = new ZGameMusic(ZMusicDB.FindMusicData(101)).saveData.ToString();
		Game.Play("tap Main/mainPannel/categoryPannel/buttonAll", "tap " + List + "/MusicItem 0000/detailBtn");
		Assert.Equal(("Blue Sky ", "SONGFAN105", "1,050", "105"), (Game.Label(Song + "/labelTitle"), Game.Label(Song + "/bestRankObj/labelBestName"),
			Game.Label(Song + "/bestRankObj/labelBestScore"), Game.Label(Song + "/bestRankObj/labelBestCombo")));
		Assert.Equal("main_music_RankB", Game.Find(Song + "/bestRankObj/spriteBestRank").GetComponent<UISprite>().spriteName);
		Assert.Equal(8, Game.Find(Song).GetComponent<XMusicRankInfo>().texBestPhoto.mainTexture.width);
		Assert.Equal(20, Labels(Song + "/musicGrid", "textName").Length);
		Assert.Equal(("SONGFAN105", "1,050"), (Labels(Song + "/musicGrid", "textName")[0], Labels(Song + "/musicGrid", "textData")[0]));

		const string Next = Song + "/musicGrid/rank 9999999999/nextButton";
		// Four next taps reach page five, ranks 81 to 100; ranks past 100 are not listed, and the
		// next button's collider is off.
		Game.Play("tap " + Next, "tap " + Next, "tap " + Next, "tap " + Next);
		Assert.Equal("81", Labels(Song + "/musicGrid", "textRank")[0]);
		Assert.False(Game.Find(Next).GetComponent<Collider>().enabled);
		// Past page one, the best-player box gives way to the last-state box.
		Assert.True(Game.Shown(Song + "/lastStateObj"));
		Assert.False(Game.Shown(Song + "/bestRankObj"));

		// The friend filter leaves songfan10 with 100 above songfan1 with 10.
		Game.Play("tap " + Song + "/checkFriend");
		Assert.Equal(new[] { "SONGFAN10", "SONGFAN1" }, Labels(Song + "/musicGrid", "textName"));
		PlayerLoop.RegisterScene("Play", () => { });
		// Play is registered as an empty scene so loading it can be checked by name.
		Game.Play("tap " + Song + "/musicGrid/rank 0000000001/replayButton", "tap Main/replayPanel/okBtn");
		// Gold falls from 1,000 to 900, the 100 replay cost.
		Assert.Equal(("Play", 101, 900), (PlayerLoop.loadedLevelName, ZGameMusic.CurMusic.musicData.musicID, me.Item(User.Gold)));
	}

	[Fact]
	public void Another_songs_ranking_opened_over_a_later_page_starts_at_page_one_with_its_own_best_player()
	{
		// 25 players on 101 make two pages; the best, pager25, has a photo.
		User[] players = Enumerable.Range(1, 25).Select(i => Other("pager" + i, 101, i * 10)).ToArray();
		players[24].Photos[0] = new Texture2D(8, 8).EncodeToPNG();
		// The best and only record on song 102.
		Other("neonbest", 102, 500);
		Enter("switcher");
		XMusicRankInfo panel = Game.Find(Song).GetComponent<XMusicRankInfo>();
		// Opens 101's ranking and moves to page two, so a later song must start again at page one.
		Game.Play("tap Main/mainPannel/categoryPannel/buttonAll", "tap " + List + "/MusicItem 0000/detailBtn", "tap " + Song + "/musicGrid/rank 9999999999/nextButton");
		Assert.NotNull(panel.texBestPhoto.mainTexture);
		// 103 has no record: page one, with the dashes
		Game.Play("tap " + List + "/MusicItem 0001/detailBtn");
		Assert.True(Game.Shown(Song + "/bestRankObj"));
		Assert.Equal("-", Game.Label(Song + "/bestRankObj/labelBestName"));
		// 102 after 101: its own best player, without 101's best photo
		Game.Play("tap " + List + "/MusicItem 0000/detailBtn", "tap " + List + "/MusicItem 0002/detailBtn", "tap " + Song + "/bestRankObj/infoBtn");
		// The best photo is cleared when 102 opens, so 101's photo is not left over; the info
		// button opens neonbest's profile.
		Assert.Null(panel.texBestPhoto.mainTexture);
		Assert.Equal("NEONBEST", Game.Label("Main/userPanel/textUsername"));
	}

	[Fact]
	public void Watching_a_replay_charges_its_gold_loads_it_and_starts_the_play_scene_not_without_the_gold()
	{
		User star = Other("replaystar", 101, 9000);
		// 150 gold pays one 100-gold replay and leaves 50, which is too little for a second.
		User me = Enter("watcher", u => u.Items[User.Gold] = 150);
		star.Replays[101] = new ZGameMusic(ZMusicDB.FindMusicData(101)).saveData.ToString();
		PlayerLoop.RegisterScene("Play", () => { });
		OpenTop();
		Game.Play("tap " + Top + "/replayButton");
		Assert.Equal(("[FF8800]100 골드[FFFFFF]를 사용하여", "REPLAYSTAR 님의 게임을 \n재생하시겠습니까 ?"),
			(Game.Label("Main/replayPanel/labelCost"), Game.Label("Main/replayPanel/labelUserName")));
		Game.Play("tap Main/replayPanel/okBtn");
		Assert.Equal("Play", PlayerLoop.loadedLevelName);
		Assert.True(ZGameMusic.CurMusic.isReplay);
		Assert.Equal(101, ZGameMusic.CurMusic.musicData.musicID);
		// The charge shows both in the server's items and on the local player.
		Assert.Equal((50, 50), (me.Item(User.Gold), ZGameApp.Player.gold));

		// Returns to Main and runs until idle so the scene is built before the second attempt.
		PlayerLoop.LoadScene("Main");
		PlayerLoop.RunUntilIdle();
		OpenTop();
		Game.Play("tap " + Top + "/replayButton", "tap Main/replayPanel/okBtn");
		// With too little gold the scene stays Main and the message box reports it.
		Assert.Equal("Main", PlayerLoop.loadedLevelName);
		Assert.Equal("골드가 모자랍니다", Game.Label(Box + "/labelDesc"));
	}

	[Fact]
	public void A_recommenders_code_is_registered_once_with_its_reward_and_never_ones_own()
	{
		User owner = Other("recommender");
		User me = Enter("newcomer");
		XRecommendRegiste panel = Game.Find("Main/recommendRegObj").GetComponent<XRecommendRegiste>();
		// Shows the panel for the given user's uid, nickname and code, then runs wait 0 so the
		// panel has updated before the asserts.
		void Open(User by)
		{
			panel.gameObject.SetActive(true);
			panel.InitPanel(by.Uid, by.Nickname, by.RecommendCode);
			Game.Play("wait 0");
		}

		Open(owner);
		Assert.Equal("[00BBFF]RECOMMENDER[FFFFFF] 님이 발급한 게임초대 쿠폰입니다.", Game.Label("Main/recommendRegObj/labelDesc1"));
		Game.Play("tap Main/recommendRegObj/okBtn");
		Assert.Equal("추천인이 정상적으로 등록되었습니다.", Game.Label(Box + "/labelDesc"));
		// The reward raises gold from 1,000 to 1,500 on the server and the local player, and the
		// recommender's uid is stored.
		Assert.Equal((owner.Uid, 1500, 1500), (me.Recommender, me.Item(User.Gold), ZGameApp.Player.gold));
		Assert.False(Game.Shown("Main/recommendRegObj"));

		// A second registration is refused because one is already stored, and opening with my own
		// code is refused too.
		Open(owner);
		Game.Play("tap Main/recommendRegObj/okBtn");
		Assert.Equal("이미 추천인이 등록되었습니다.\n추천인은 한명만 등록할 수 있습니다.", Game.Label(Box + "/labelDesc"));
		Open(me);
		Game.Play("tap Main/recommendRegObj/okBtn");
		Assert.Equal("자신을 추천인으로 등록할 수 없습니다.", Game.Label(Box + "/labelDesc"));
		// Neither refusal changed the gold.
		Assert.Equal(1500, me.Item(User.Gold));
	}

	[Fact]
	public void Without_records_or_a_stored_replay_the_rank_shows_dashes_and_the_replay_its_error_charging_nothing()
	{
		// The other user has a record but no stored replay, and the viewer has no record.
		Other("noreplay", 101, 9000);
		User me = Enter("beginner");
		Game.Play("tap Main/mainPannel/rankBtn", "tap " + Ranks + "/tabs/tabTotal");
		// With no record of my own, the rank and score show dashes and my rank button is hidden.
		Assert.Equal(("-", "-"), (Game.Label(Ranks + "/labelRanking"), Game.Label(Ranks + "/labelData")));
		Assert.False(Game.Shown(Ranks + "/myRankButton"));

		Game.Play("tap " + Ranks + "/closeBtn");
		OpenTop();
		Game.Play("tap " + Top + "/replayButton", "tap Main/replayPanel/okBtn");
		Assert.Equal("죄송합니다.\n재생정보 오류로 인해 재생할 수 없습니다.", Game.Label(Box + "/labelDesc"));
		// The failed replay charges nothing: gold stays at the 1,000 a new user holds, and the
		// scene stays Main.
		Assert.Equal((1000, 1000), (me.Item(User.Gold), ZGameApp.Player.gold));
		Assert.Equal("Main", PlayerLoop.loadedLevelName);
	}
}
