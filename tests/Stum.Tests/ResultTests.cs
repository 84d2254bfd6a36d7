// R1-R4: the result screen after a song played to its end: the result sent with the play key, the numbers
// and the life-bonus count-up, the pop-ups, the energy refresh, the replay upload, favourite, retry and exit.
using System;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test gets a fresh instance, so the constructor logs in a new user every time; Dispose runs
/// after each test because ZGameMusic is static and would otherwise carry the song from Start into
/// the next test.
/// </summary>
public class ResultTests : IDisposable
{
	const string R = "Play/objResult/";
	User m_User;

	public ResultTests()
	{
		Game.Start();
		// The six hex digits of a new Guid make each login name different, so tests sharing the
		// one game server never reuse a user and its records.
		m_User = Game.Login("result" + Guid.NewGuid().ToString("N").Substring(0, 6));
		Game.LoadCatalogue();
	}

	public void Dispose()
	{
		ZGameMusic.Reset();
	}

	// as the play request does: a play key, the song, then the Play scene until the song starts
	static void Start(User user, int musicId)
	{
		// The same key goes to the server user and to the client in one chained assignment, so the
		// result that is sent matches the play the server expects; the first test checks that the
		// key is cleared afterwards.
		user.PlayKey = ZGameNet.netPlayKey = Guid.NewGuid().ToString("N");
		ZGameMusic.CurMusic = new ZGameMusic(ZMusicDB.FindMusicData(musicId));
		Scenes.Register();
		PlayerLoop.LoadScene("Play");
		// The do-while runs at least one frame, then keeps going until objGamePlay is shown and no
		// GameStart call is still waiting on Invoke, so the tests begin with the song actually
		// running.
		do PlayerLoop.Frame(); while (!Game.Shown("Play/objGamePlay") || XPlayManager.instance.IsInvoking("GameStart"));
	}

	[Fact]
	public void Result_is_sent_and_shown_with_the_life_bonus_counted_into_the_score()
	{
		Start(m_User, 102);
		// One ring is hit at 0.1 s, then 11.5 s lets the song end; the result counts 1 great and 7
		// misses, eight notes in all.
		Game.Play("wait 0.1", "press Play/noteManager/RingNotePrefab(Clone)[1]", "wait 11.5");
		Assert.True(Game.Shown("Play/objResult"));
		Assert.Equal("1", Game.Label(R + "labelMaxCombo"));
		Assert.Equal("1", Game.Label(R + "labelGreat"));
		Assert.Equal("7", Game.Label(R + "labelMiss"));
		Assert.Equal("result_rankF", Game.Find(R + "spriteRank").GetComponent<UISprite>().spriteName);

		// The score and life bonus count up on screen over time, so 10 s pass before the final
		// numbers are read.
		Game.Play("wait 10");
		GameServer.Record record = m_User.Records[102];
		Assert.Equal(1, record.PlayCount);
		// 400 is the 100 for the single hit plus 300 of life bonus, written as 30 * 10; the
		// life-bonus label has counted down to 0 and the score label now shows 400.
		Assert.Equal(100 + 30 * 10, record.Score);
		Assert.Equal("400", Game.Label(R + "labelScore"));
		Assert.Equal("0", Game.Label(R + "labelLifeBonus"));
		Assert.Equal(400, ZMusicDB.FindMusicData(102).totalScore);
		Assert.Equal((1, 400), (m_User.WeekRecords[102].PlayCount, m_User.WeekRecords[102].Score));
		Assert.Equal("8", Game.Label(R + "labelGold"));
		Assert.True(Game.Shown(R + "replyBtn") && Game.Shown(R + "menuBtn"));
		// The server clears the play key once it accepts the result.
		Assert.Null(m_User.PlayKey);
	}

	[Fact]
	public void Pop_ups_show_one_by_one_level_up_best_score_song_rank_and_rank_up_over_a_friend()
	{
		// The friend's 300 on song 103 is below the 7,500 this play reaches, so the rank-up pop-up
		// names this friend.
		User friend = Game.Server.State.AddUser("friend" + Guid.NewGuid().ToString("N").Substring(0, 6), "pw1234", "Friend" + m_User.Uid);
		friend.Records[103] = new GameServer.Record { Score = 300, Rank = "C" };
		m_User.Friends.Add(friend.Uid);
		m_User.Exp = 90f;
		Start(m_User, 103);
		PlayTests.Press(1, 60);
		Game.Play("wait 12");

		// 22.5 + 75 exp: 25 for level 2, 50 for level 3, 22.5 of 75 left
		Assert.Equal((3, 2, 0.3f), (ZGameApp.Player.level, ZGameApp.Player.skillpoint, ZGameApp.Player.exp));
		// The pop-ups come one after another, and closing one shows the next: level up, best
		// score, song rank, then rank up.
		Assert.Equal("LEVEL 3", Game.Label(R + "levelUpObj/labelLevel1"));
		Assert.True(Game.Shown(R + "levelUpObj"));
		Game.Play("tap " + R + "levelUpObj/closeBtn");
		Assert.True(Game.Shown(R + "bestScoreObj"));
		Assert.Equal("7,500", Game.Label(R + "bestScoreObj/labelScore1"));
		Game.Play("tap " + R + "bestScoreObj/closeBtn");
		// Users rank ahead when their score on 103 is higher, or equal with a smaller Uid; for
		// example, another 7,500 with a lower Uid counts as ahead, and the expected rank is ahead
		// + 1.
		int ahead = Game.Server.State.Users.Count(u => u.Records.TryGetValue(103, out GameServer.Record r) && (r.Score > 7500 || r.Score == 7500 && u.Uid < m_User.Uid));
		Assert.Equal("[FF8800]\"" + (ahead + 1) + "위\"[FFFFFF]를 달성하셨습니다.", Game.Label(R + "musicRankObj/labelDesc"));
		Game.Play("tap " + R + "musicRankObj/closeBtn");
		Assert.True(Game.Shown(R + "rankUpObj"));
		Assert.Equal(friend.Nickname, Game.Label(R + "rankUpObj/labelUserName2"));
		Game.Play("tap " + R + "rankUpObj/closeBtn");
		Assert.False(Game.Shown(R + "rankUpObj"));
	}

	[Fact]
	public void Energy_is_refreshed_and_a_top_three_play_uploads_its_replay_a_worse_play_keeps_and_whose_result_shows_its_numbers()
	{
		m_User.PhoneVerified = true;
		// Server energy 3 and client energy 5 differ on purpose: after the play the client shows
		// 3, so the result refreshed it from the server.
		m_User.FreeEnergy = 3;
		ZGameApp.Player.freeEnergy = 5;
		Start(m_User, 103);
		Game.Play("wait 0.1", "press Play/noteManager/RingNotePrefab(Clone)[1]", "wait 21.5");
		Assert.Equal(3, ZGameApp.Player.freeEnergy);
		XPlayLoadData load = new XPlayLoadData();
		// FromString must parse the uploaded replay, whose game score and total score are both
		// 100.
		Assert.True(load.FromString(m_User.Replays[103]));
		Assert.Equal((100, 100), (load.gameScore, load.totalScore));
		string best = m_User.Replays[103];
		Start(m_User, 103);
		Game.Play("wait 21.5");
		// The second play hits nothing and scores worse, so the stored replay keeps the first
		// play.
		Assert.Equal(best, m_User.Replays[103]);

		// Passing the parsed replay to ZGameMusic plays it back. Its result shows the replay's
		// numbers, offers exit instead of retry, and adds no play count.
		ZGameMusic.CurMusic = new ZGameMusic(ZMusicDB.FindMusicData(103), load);
		int plays = m_User.Records[103].PlayCount;
		Scenes.Register();
		PlayerLoop.LoadScene("Play");
		Game.Play("wait 25");
		Assert.Equal("100", Game.Label(R + "labelScore"));
		Assert.Equal("1", Game.Label(R + "labelGreat"));
		Assert.True(Game.Shown(R + "exitBtn"));
		Assert.False(Game.Shown(R + "replyBtn"));
		Assert.Equal(plays, m_User.Records[103].PlayCount);
		Game.Play("tap " + R + "exitBtn");
		Assert.Equal("Main", PlayerLoop.loadedLevelName);
	}

	[Fact]
	public void Favourite_is_stored_retry_plays_the_song_again_and_the_menu_goes_back_to_the_lobby()
	{
		Start(m_User, 101);
		Game.Play("wait 21.5", "check " + R + "checkMyMusic true");
		Assert.Contains(101, m_User.Favorites);
		Assert.True(ZMusicDB.FindMusicData(101).isFavor);

		int energy = m_User.FreeEnergy;
		Game.Play("tap " + R + "replyBtn");
		Assert.True(Game.Shown("Play/objReplayPannel"));
		Assert.Equal(ZMusicDB.FindMusicData(101).title, Game.Label("Play/objReplayPannel/labelTitle"));
		Game.Play("tap Play/objReplayPannel/startBtn");
		// Right after start, the note clock equals one frame's time to four digits, so the song
		// restarted from zero.
		Assert.Equal(PlayerLoop.FrameTime, XNoteManager.currentTime, 4);
		Game.Play("wait 2");
		Assert.Equal(energy - 1, m_User.FreeEnergy);
		Assert.NotNull(m_User.PlayKey);
		Assert.True(Game.Shown("Play/objGamePlay"));
		Assert.False(Game.Shown("Play/objResult"));

		Game.Play("wait 21.5");
		Assert.Equal(2, m_User.Records[101].PlayCount);
		Game.Play("tap " + R + "menuBtn");
		Assert.Equal("Main", PlayerLoop.loadedLevelName);
	}
}
