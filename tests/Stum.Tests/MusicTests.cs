// M6-M10: the music list of the Main scene from the start's scene table (categories, search, song rows
// and their cards, artist, level, recommendation and favourite groups), driven by console commands.
using System;
using System.Linq;
using System.Reflection;
using GameServer;
using UnityEngine;
using Xunit;
using Record = GameServer.Record;

public class MusicTests
{
	/// <summary>
	/// The constructor runs Fresh before every test, so each test starts with no server users and
	/// with the list's and rankings' categories set back to their first values.
	/// </summary>
	public MusicTests()
	{
		Fresh();
	}

	/// <summary>A fresh start with no server users and the list's and rankings' first categories.</summary>
	internal static void Fresh()
	{
		Game.Start();
		// Clearing after Game.Start leaves the server with no users, so the users a test sees are
		// only the ones it adds through Enter and Other.
		Game.Server.State.Users.Clear();
		// The sort type is a private static field, so it is reset through reflection; Enum.Parse
		// against the field's own type turns the name into the value the field holds.
		FieldInfo sort = typeof(XMusicList).GetField("s_sortType", BindingFlags.NonPublic | BindingFlags.Static);
		sort.SetValue(null, Enum.Parse(sort.FieldType, "RECOMMEND"));
		// The ranking type is static as well, so without this reset one test's choice would carry
		// into the next.
		XMusicRankInfo.s_rankingType = MusicRankingType.TOTAL;
	}

	/// <summary>
	/// Path of the song list panel; its active children are the rows that Rows, Labels and Songs
	/// read.
	/// </summary>
	internal const string List = "Main/mainPannel/listPannel/musicList";
	const string Category = "Main/mainPannel/categoryPannel/";

	/// <summary>A server user, set up, logged in by the stored account at boot, in the lobby.</summary>
	internal static User Enter(string name, Action<User> setup = null)
	{
		// The nickname is the upper-cased name, which is why the labels checked later read, for
		// example, "ROWUSER" and "PAL".
		User user = Game.Server.State.AddUser(name, "pass1234", name.ToUpperInvariant());
		// These stored credentials are the ones Boot logs in with.
		ZGameApp.UserID = user.Name;
		ZGameApp.UserPW = "pass1234";
		// setup runs before Boot, so the records, favourites and friends it adds are already on
		// the server when the login loads the profile.
		setup?.Invoke(user);
		Game.Boot();
		// The login tap brings the lobby of the Main scene, where every test here starts.
		Game.Play("tap Login/touchBtn");
		return user;
	}

	/// <summary>
	/// A second user who is never logged in; with a song number it holds one record of that song
	/// with one play, which is what makes it appear in that song's rankings. With song 0 it has no
	/// record.
	/// </summary>
	internal static User Other(string name, int song = 0, int score = 0, int combo = 0, string rank = "A")
	{
		User user = Game.Server.State.AddUser(name, "pass1234", name.ToUpperInvariant());
		if (song != 0) user.Records[song] = new Record { Score = score, Combo = combo, Rank = rank, PlayCount = 1 };
		return user;
	}

	/// <summary>The shown rows under PATH, top to bottom.</summary>
	internal static Transform[] Rows(string path)
	{
		// Only active children count. Ordinal ordering by name gives top to bottom because row
		// names carry zero-padded numbers, so "MusicItem 0023" sorts after "MusicItem 0009".
		return Game.Find(path).transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).OrderBy(t => t.name, StringComparer.Ordinal).ToArray();
	}

	internal static string[] Labels(string path, string label)
	{
		// Rows without the label child are skipped, so in a list of mixed rows only those that
		// have the label give a text.
		return Rows(path).Where(r => r.Find(label) != null).Select(r => r.Find(label).GetComponent<UILabel>().text).ToArray();
	}

	/// <summary>The songs of the shown song rows under PATH, by the card each row shows.</summary>
	static int[] Songs(string path)
	{
		// A row's song is found by matching the texture its card shows against each song's
		// rendered info texture; a texture that matches no song gives 0. Rows without an
		// XMusicItem component add nothing, so group rows are left out.
		return Rows(path).SelectMany(r => r.GetComponents<XMusicItem>())
			.Select(r => ZMusicDB.MusicList.Find(m => XMusicInfoRender.GetMusicInfo(m) == r.infoTexture.mainTexture)?.musicID ?? 0).ToArray();
	}

	[Fact]
	public void Each_category_lists_its_songs_in_its_order_and_the_more_row_loads_the_next_batch()
	{
		// Week records drive the Hot category: 103 with 5 plays this week comes before 101 with 2,
		// and 102, which has no week record, is not in it.
		Enter("hotlist", u => { u.WeekRecords[103] = new Record { PlayCount = 5 }; u.WeekRecords[101] = new Record { PlayCount = 2 }; });

		// rows come in batches: the "more" row after the first 23 loads the rest (songs 104-130 are "Track 04"-"Track 30")
		UIDraggablePanel drag = Game.Find(List).GetComponent<UIDraggablePanel>();
		// The list fills over frames, so a second of waiting lets the first batch finish.
		Game.Play("tap " + Category + "buttonAll", "wait 1");
		// The first batch lists 23 songs, and the row after them, MusicItem 0023, shows the more
		// object.
		Assert.Equal(23, Songs(List).Length);
		Assert.True(Game.Shown(List + "/MusicItem 0023/moreObj"));
		Game.Play("tap " + List + "/MusicItem 0023", "wait 1");
		// After the tap all 30 songs are listed: 101, 103 and 102 first, then 104 to 130, the 27
		// songs of Enumerable.Range(104, 27), and row 0023 no longer shows the more object.
		Assert.Equal(new[] { 101, 103, 102 }.Concat(Enumerable.Range(104, 27)), Songs(List));
		Assert.False(Game.Shown(List + "/MusicItem 0023/moreObj"));
		// With no batch left, the panel's drag-finished callback is null.
		Assert.Null(drag.onDragFinished);

		Game.Play("tap " + Category + "buttonHot");
		Assert.Equal(new[] { 103, 101 }, Songs(List));
		Game.Play("tap " + Category + "buttonNew");
		Assert.Equal(new[] { 101, 102, 103 }, Songs(List).Take(3));
		// New shows 20 rows, its first three songs in number order.
		Assert.Equal(20, Rows(List).Length);
		Game.Play("tap " + Category + "buttonArtist");
		Assert.Equal(new[] { "Alremex", "Fenrir" }, Labels(List, "labelNameEng"));
		Game.Play("tap " + Category + "buttonDifficult");
		Assert.Equal(new[] { "BEGINNER", "EASY", "NORMAL", "HARD", "VERY HARD" }, Labels(List, "labelDifficult"));
		Game.Play("tap " + Category + "buttonFavor");
		// The Favor category lists three group rows: recently played, mine and friends'.
		Assert.Equal(new[] { "최근 플레이 음악 20", "나의 관심음악", "친구들의 관심음악" }, Labels(List, "labelTitle"));
		Game.Play("tap " + Category + "buttonRecommend");
		Assert.Equal(new[] { "Editor's Pick", "Level 3" }, Labels(List, "labelTitle"));
	}

	[Fact]
	public void Pulling_the_list_past_its_bottom_loads_the_next_batch_and_top_brings_it_back()
	{
		Enter("puller");
		Transform list = Game.Find(List).transform;
		Vector3 top = list.localPosition;
		Game.Play("tap " + Category + "buttonAll", "wait 1");
		// A short 300-unit pull gives 24 rows; the longer 1700-unit pull, with two seconds of
		// waiting, brings all 30 and hides the more object.
		Game.Play("press " + List, "drag " + List + " 0 300", "release " + List, "wait 1");
		Assert.Equal(24, Rows(List).Length);
		Game.Play("press " + List, "drag " + List + " 0 1700", "release " + List, "wait 2");
		Assert.Equal(30, Rows(List).Length);
		Assert.False(Game.Shown(List + "/MusicItem 0023/moreObj"));

		Game.Play("tap Main/mainPannel/listPannel/topBtn");
		// topBtn puts the list back at the position read before any drag, and sets the clip
		// range's y to -250.
		Assert.Equal(top, list.localPosition);
		Assert.Equal(-250f, list.GetComponent<UIPanel>().clipRange.y);
	}

	[Fact]
	public void Search_finds_part_of_a_title_artist_or_korean_artist_name_and_clear_restores_the_list()
	{
		Enter("search");
		const string Search = "Main/mainPannel/listPannel/searchObj/";
		// Each set replaces the search text and the list filters on part of a title or artist,
		// here one title match.
		Game.Play("tap " + Category + "buttonAll", "set " + Search + "inputSearch neon");
		Assert.Equal(new[] { 102 }, Songs(List));
		// The search text in capitals still finds both songs of that artist, so matching does not
		// depend on case.
		Game.Play("set " + Search + "inputSearch FENRIR");
		Assert.Equal(new[] { 103, 102 }, Songs(List));
		Game.Play("set " + Search + "inputSearch 알렘");
		Assert.Equal(new[] { 101, 103 }, Songs(List));
		Game.Play("tap " + Search + "clearBtn");
		Assert.Equal(new[] { 101, 103, 102 }, Songs(List).Take(3));
		// Clearing empties the input as well as restoring the list.
		Assert.Equal("", Game.Find(Search + "inputSearch").GetComponent<UIInput>().text);
	}

	[Fact]
	public void A_row_shows_its_card_opens_the_play_panel_its_top_three_total_and_among_friends_and_the_detail()
	{
		// The scores are added out of order, so the ranking must sort them: 9000, 8000 and 7000
		// make the top three and 6000 is left out. others[1], with 7000, becomes the only friend.
		User[] others = { Other("first", 101, 9000), Other("third", 101, 7000), Other("second", 101, 8000), Other("fourth", 101, 6000) };
		Enter("rowuser", u =>
		{
			u.Records[101] = new Record { Score = 5000, PlayCount = 3, Rank = "A" };
			// The card shows the total with the week's gain in coloured brackets: a total of 5000
			// with a week's 1200 gives "5,000 ( +1,200 )", and 3 plays with 2 this week gives "3 (
			// +2 )".
			u.WeekRecords[101] = new Record { Score = 1200, PlayCount = 2 };
			u.Friends.Add(others[1].Uid);
		});
		// Hot lists only 101, the one song with a week record.
		Game.Play("tap " + Category + "buttonHot");
		const string Card = "Main/musicInfoRender/";
		Assert.Equal(new[] { 101 }, Songs(List));
		Assert.Equal(("Blue Sky ", "Alremex", "1"), (Game.Label(Card + "labelTitle"), Game.Label(Card + "labelArtist"), Game.Label(Card + "labelMusicRanking")));
		Assert.Equal("5,000 ( [BCFF00]+1,200[c2dbff] )", Game.Label(Card + "labelMyScore"));
		Assert.Equal("3 ( [BCFF00]+2[c2dbff] )", Game.Label(Card + "labelPlayed"));
		// The total record's rank "A" turns on the A sprite and leaves the S sprite off.
		Assert.True(Game.Find(Card + "imageRankA").GetComponent<UISprite>().enabled);
		Assert.False(Game.Find(Card + "imageRankS").GetComponent<UISprite>().enabled);

		const string Row = List + "/MusicItem 0000";
		Game.Play("tap " + Row + "/openButton");
		// The names come from the upper-cased nicknames, in score order.
		Assert.Equal(new[] { "FIRST", "SECOND", "THIRD" }, Labels(Row + "/rankingObj", "textName"));
		Assert.Equal(new[] { "9,000", "8,000", "7,000" }, Labels(Row + "/rankingObj", "textData"));
		Assert.True(Game.Shown(Row + "/rankingObj/RankUser 0000/replayButton"));
		// Among friends the ranking holds the one friend (7000) and the player (5000); the
		// player's own row, RankUser 0001, shows no replay button.
		Game.Play("tap " + Row + "/checkFriend");
		Assert.Equal(new[] { "THIRD", "ROWUSER" }, Labels(Row + "/rankingObj", "textName"));
		Assert.False(Game.Shown(Row + "/rankingObj/RankUser 0001/replayButton"));
		Game.Play("tap " + Row + "/closeButton");
		Assert.False(Game.Shown(Row + "/rankingObj"));

		// The detail button opens the song's ranking panel; a tap on the row itself then opens the
		// play panel with the blur behind it.
		Game.Play("tap " + Row + "/detailBtn");
		Assert.True(Game.Shown("Main/musicRankPanel"));
		Assert.Equal("Blue Sky ", Game.Label("Main/musicRankPanel/labelTitle"));
		Game.Play("tap " + Row);
		Assert.True(Game.Shown("Main/playPanel") && Game.Shown("Main/blurPanel"));
		Assert.Equal("Blue Sky (Remix)", Game.Label("Main/playPanel/labelTitle"));
	}

	[Fact]
	public void Artist_level_and_recommendation_groups_list_their_songs_with_the_cleared_count()
	{
		// One record of 101 is enough for every group that holds 101 to count one cleared song.
		Enter("group", u => u.Records[101] = new Record { Score = 100, Rank = "B" });
		const string Artist = List + "/ArtistItem 0000";
		Game.Play("tap " + Category + "buttonArtist");
		// The first artist group counts 1 cleared of its 2 songs, 101 and 103.
		Assert.Equal(("알렘엑스", "1/2"), (Game.Label(Artist + "/labelNameKor"), Game.Label(Artist + "/labelCount")));
		Game.Play("tap " + Artist + "/openButton");
		Assert.Equal(new[] { 101, 103 }, Songs(Artist + "/musiicTable"));
		Game.Play("tap " + Artist);
		// A tap on the artist row opens the artist's info with its name and description.
		Assert.Equal(("Alremex", "Seoul producer.\nDebut 2012."), (Game.Label("Main/artistInfoObj/labelName"), Game.Label("Main/artistInfoObj/labelDesc")));

		Game.Play("tap " + Category + "buttonDifficult", "tap " + List + "/LevelItem 0003/openButton");
		// The level groups count cleared over total; the totals, 28, 0, 1, 0 and 1, add up to the
		// 30 songs, and 101 is the one cleared.
		Assert.Equal(new[] { "1/28", "0/0", "0/1", "0/0", "0/1" }, Labels(List, "labelCount"));
		Assert.Equal(new[] { 102 }, Songs(List + "/LevelItem 0003/musiicTable"));

		const string Pick = List + "/RecommnedItem 0000";
		Game.Play("tap " + Category + "buttonRecommend", "tap " + Pick + "/openButton");
		// The first recommendation group shows its update label and 1 cleared of its 2 songs.
		Assert.Equal(("업데이트 : 2013-05-01", "1/2"), (Game.Label(Pick + "/labelDate"), Game.Label(Pick + "/labelCount")));
		Assert.Equal(new[] { 101, 103 }, Songs(Pick + "/musiicTable"));
	}

	[Fact]
	public void Favourite_groups_list_the_recently_played_last_first_my_favourites_and_friends_favourites()
	{
		// pal has two favourites and a status; mute has neither, which gives the empty status
		// label checked below.
		User pal = Other("pal");
		pal.Favorites.AddRange(new[] { 102, 103 });
		pal.Status = "새벽 세 시의 연습";
		User mute = Other("mute");
		Enter("favor", u =>
		{
			u.Favorites.Add(103);
			u.Friends.AddRange(new[] { pal.Uid, mute.Uid });
			// Songs played 101, 102, 101 list as 101 then 102: a replayed song appears once, the
			// last played first.
			foreach (int song in new[] { 101, 102, 101 }) ZGameMusic.AddPlayMusic(song);
		});
		// Each group must be opened before its song table fills.
		Game.Play("tap " + Category + "buttonFavor", "tap " + List + "/favorItem 0000/openButton", "tap " + List + "/favorItem 0001/openButton");
		Assert.Equal(new[] { 101, 102 }, Songs(List + "/favorItem 0000/musiicTable"));
		Assert.Equal(new[] { 103 }, Songs(List + "/favorItem 0001/musiicTable"));

		const string Friends = List + "/favorItem 0002";
		Assert.Equal("2/2", Game.Label(Friends + "/labelCount"));
		Game.Play("tap " + Friends + "/openButton", "tap " + Friends + "/musiicTable/FriendItem 00000/openButton");
		Assert.Equal(new[] { "새벽 세 시의 연습", "" }, Labels(Friends + "/musiicTable", "labelStatus"));
		// The friends group's more object stays hidden.
		Assert.False(Game.Find(Friends).GetComponent<XFavorItem>().listMoreObj.activeSelf);
		// The friend's row counts 0 cleared of the friend's 2 favourites, which it lists.
		Assert.Equal(("PAL", "0/2"), (Game.Label(Friends + "/musiicTable/FriendItem 00000/labelName"), Game.Label(Friends + "/musiicTable/FriendItem 00000/labelCount")));
		Assert.Equal(new[] { 102, 103 }, Songs(Friends + "/musiicTable/FriendItem 00000/musiicTable"));
	}

	[Fact]
	public void A_favourite_marked_while_my_favourites_fill_lists_them_all_without_an_error()
	{
		Enter("refill", u => u.Favorites.AddRange(new[] { 101, 102 }));
		Game.Play("tap " + Category + "buttonFavor");
		// OnClick is sent directly with no frame run, so the group is still filling when the
		// update below arrives.
		Game.Find(List + "/favorItem 0001/openButton").SendMessage("OnClick");
		ZMusicData song = ZMusicDB.FindMusicData(103);
		// The song is marked a favourite and the list told of it, while the favourites group
		// fills.
		song.isFavor = true;
		System.IO.TextWriter stderr = Console.Error;
		System.IO.StringWriter errors = new System.IO.StringWriter();
		// Anything written to the error stream during the update and the next second is captured;
		// the finally block puts the stream back even when the update throws.
		Console.SetError(errors);
		try
		{
			Game.Find(List).GetComponent<XMusicList>().OnUpdateItem(song);
			Game.Play("wait 1");
		}
		finally
		{
			Console.SetError(stderr);
		}
		Assert.DoesNotContain("Exception", errors.ToString());
		// The new favourite 103 takes its place among 101 and 102 in the same order the All list
		// uses.
		Assert.Equal(new[] { 101, 103, 102 }, Songs(List + "/favorItem 0001/musiicTable"));
	}

	[Fact]
	public void A_list_hidden_while_it_fills_goes_on_filling_when_shown_again()
	{
		Enter("resume");
		GameObject panel = Game.Find("Main/mainPannel/listPannel");
		foreach (string category in new[] { "Artist", "Favor", "Recommend" })
		{
			// Each category is started, one frame is run so its fill is under way, and then the
			// panel is hidden for a second and shown again.
			Game.Find(Category + "button" + category).SendMessage("OnClick");
			PlayerLoop.Frame();
			panel.SetActive(false);
			Game.Play("wait 1");
			panel.SetActive(true);
			Game.Play("wait 1");
			// Favor fills three group rows; Artist and Recommend fill two.
			Assert.Equal(category == "Favor" ? 3 : 2, Rows(List).Length);
		}
	}
}
