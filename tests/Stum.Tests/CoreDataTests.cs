// C1-C3, C5, C6: the catalogue, note charts, the login answer, replays and the played-song and score lists.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using GameServer;
using LitJson;
using UnityEngine;
using Xunit;

/// <summary>
/// Checks the game's data layer against the data the game server serves: the catalogue load with
/// its progress callbacks, note charts read from a bundle and from a folder, the login answer that
/// fills the player and the game tables, the replay text, the played-song list and score ranking.
/// xUnit builds a new instance for each test, so the constructor's Game.Start runs before every
/// test. ZMusicDB, ZGameApp and ZGameMusic are used through static members, so each test first
/// loads or clears the state it checks. Some checks are repeated under a culture that writes
/// decimals with a comma.
/// </summary>
public class CoreDataTests
{
	public CoreDataTests()
	{
		Game.Start();
	}

	[Fact]
	public void Catalogue_loads_songs_artists_new_marks_and_recommendations()
	{
		ZMusicDB.Clear();
		// The data bundle is fetched and handed to ZGameApp.dataAssetBundle before LoadMusicData
		// runs, which reads the catalogue from that bundle. The error starts as a non-null marker,
		// so the later Assert.Null shows the callback ran and reported no error.
		WWW data = new WWW(ZGameURL.GameDataAssetURL);
		Game.Run(Wait(data));
		ZGameApp.dataAssetBundle = data.assetBundle;
		List<float> progress = new List<float>();
		string error = "not called";
		Game.Run(ZMusicDB.LoadMusicData(e => error = e, progress.Add));

		Assert.Null(error);
		Assert.Equal(new[] { "Blue Sky (Remix)", "Crystal Rain", "Neon Road", "Track 04" }, ZMusicDB.MusicList.Take(4).Select(m => m.title));
		ZMusicData blue = ZMusicDB.FindMusicData(101);
		// titleOnly keeps the trailing space before the bracketed part of "Blue Sky (Remix)". The
		// assertion expects exactly that, so trimming it would fail this test.
		Assert.Equal("Blue Sky ", blue.titleOnly);
		Assert.True(ZMusicDB.MusicList.All(m => m.texIcon != null));
		// Exactly the ids 101 to 120 carry the new mark. Enumerable.Range(101, 20) yields those
		// twenty ids, and Order sorts the found ids so list order does not matter.
		Assert.Equal(Enumerable.Range(101, 20), ZMusicDB.MusicList.Where(m => m.isNew).Select(m => m.musicID).Order());
		Assert.EndsWith("/S101.unity3d", blue.GetAssetBundleURL());
		ZArtist alremex = ZArtist.Find(1);
		Assert.Equal(new[] { 101, 103 }, alremex.musicList.Select(m => m.musicID));
		Assert.Equal("Seoul producer.\nDebut 2012.", alremex.desc);
		Assert.NotNull(alremex.texImage);
		Assert.Equal(2, ZArtist.Find(ZMusicDB.FindMusicData(102)).id);
		Assert.Equal(new[] { 101, 103 }, ZRecommendMusic.Find(1).musicList.Select(m => m.musicID));
		Assert.Equal(new[] { 102 }, ZRecommendMusic.Find(2).musicList.Select(m => m.musicID));
		// The progress reports must start at 0, end within three decimals of 1 and never go down.
		// Zip pairs each value with the next one, so every adjacent pair must satisfy a <= b.
		Assert.Equal(0f, progress[0]);
		Assert.Equal(1f, progress[progress.Count - 1], 3);
		Assert.True(progress.Zip(progress.Skip(1), (a, b) => a <= b).All(x => x));
	}

	[Fact]
	public void Catalogue_reports_a_broken_music_list()
	{
		Game.LoadCatalogue();
		// The using block limits the changed musicdata.xml, which has an unclosed tag, to this
		// load. ZMusicDB is cleared before and after it so the partly read catalogue does not stay
		// in the static state.
		using (Game.ServeChanged(("musicdata.xml", "<MUSICDATA><MUSIC>")))
		{
			ZMusicDB.Clear();
			string error = null;
			Game.Run(ZMusicDB.LoadMusicData(e => error = e, p => { }));
			Assert.Equal("musicdata.xml load error", error);
		}
		ZMusicDB.Clear();
	}

	/// <summary>
	/// Wraps the request in a one-step iterator so it can be passed to Game.Run like the other
	/// coroutines.
	/// </summary>
	static IEnumerator Wait(WWW www)
	{
		yield return www;
	}

	// as on a device whose locale writes decimals with a comma
	static void OnCommaLocale(Action run)
	{
		// The current culture is restored in finally, so a failing assertion inside run cannot
		// leave the comma culture set for later tests.
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
		try { run(); }
		finally { CultureInfo.CurrentCulture = culture; }
	}

	/// <summary>
	/// Expects 8 notes in the chart, but only 6 of them pass IsNote. Play times are rounded to
	/// three places before comparing so float noise does not matter. BeatTime 0.5 equals 60 /
	/// BaseTempo 120.
	/// </summary>
	static void AssertChart(ZNoteTrack track)
	{
		Assert.Equal(8, track.NoteCount);
		Assert.Equal(11f, track.PlayTime, 3);
		Assert.Equal(120f, track.BaseTempo);
		Assert.Equal(0.5f, track.BeatTime, 3);
		List<ZNoteData> keys = track.m_NoteList.Where(n => n.IsNote()).ToList();
		Assert.Equal(new[] { 0.11f, 0.11f, 2.11f, 4.11f, 8.11f, 9.61f }, keys.Select(n => (float)Math.Round(n.fPlayTime, 3)));
		Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, keys.Select(n => n.noteID));
		// Worked number for the expected flash time: 0.11 - 1.5 * 0.7 = 0.11 - 1.05 = -0.94. The
		// first two keys share a play time, so they also share a flash time.
		Assert.Equal(0.11f - 1.5f * 0.7f, keys[0].fFlashTime, 3);
		Assert.Equal(keys[0].fFlashTime, keys[1].fFlashTime);

		ZNoteData hold = keys[2];
		Assert.True(hold.IsLongNote());
		Assert.Equal(NoteKey.KEY_3, hold.iKey);
		Assert.Equal(2.785f, hold.fLongTime, 3);
		// The hold note on key 3 starts at 2.11 and has four score times. The first one, 2.235,
		// falls 0.125 after the note starts.
		Assert.Equal(4, hold.scoreTimes.Count);
		Assert.Equal(2.235f, hold.scoreTimes[0], 3);

		ZNoteData slide = keys[3];
		Assert.True(slide.IsLinkNote());
		Assert.Equal(2, slide.LinkData.LinkCount);
		Assert.Equal(NoteKey.KEY_5, slide.LinkData.nextLink.iKey);
		Assert.Equal(NoteKey.KEY_6, slide.GetLastLinkData().iKey);
		Assert.Equal(5.085f, slide.GetLastLinkData().fPlayTime, 3);
		Assert.Equal(6, slide.scoreTimes.Count);

		Assert.Equal(new[] { 5f, 10f, 11f }, track.m_NoteList.Where(n => n.IsEvent()).Select(n => (float)Math.Round(n.fPlayTime, 3)));
		Assert.Equal(32, track.m_NoteList.Count(n => n.IsBeat()));
		Assert.Equal(8f, track.m_NoteList.Single(n => n.IsTempo()).fPlayTime, 3);
		Assert.Equal(12f, track.GetSound(1).length, 2);
		Assert.Equal("k1", track.GetSound(2).name);
	}

	[Fact]
	public void Chart_is_read_from_a_served_bundle_and_from_a_folder()
	{
		WWW www = new WWW(new ZMusicData { assetName = "S101" }.GetAssetBundleURL());
		Game.Run(Wait(www));
		ZNoteReader reader = new ZNoteReader();
		// The same AssertChart must hold for the bundle and for the folder under S101 in
		// StumServer.DataFolder, and again for the folder under the comma culture.
		AssertChart(reader.CreateNoteTrack(www.assetBundle));
		Assert.Null(reader.warning);

		AssertChart(new ZNoteReader().CreateNoteTrack(Path.Combine(StumServer.DataFolder, "S101")));
		OnCommaLocale(() => AssertChart(new ZNoteReader().CreateNoteTrack(Path.Combine(StumServer.DataFolder, "S101"))));
	}

	[Fact]
	public void Chart_with_a_bad_header_or_without_effects_is_refused()
	{
		// The Guid gives each run its own temporary folder. The three cases copy the valid S101
		// chart and break one thing at a time.
		string folder = Path.Combine(Path.GetTempPath(), "stum-chart-" + Guid.NewGuid());
		Directory.CreateDirectory(folder);
		byte[] xnt = File.ReadAllBytes(Path.Combine(StumServer.DataFolder, "S101", "xnt.bytes"));
		// Byte 3 belongs to the header tag. Changing it to 'X' must fail with the header-mismatch
		// error, and the next case puts 'T' back.
		xnt[3] = (byte)'X';
		File.WriteAllBytes(Path.Combine(folder, "xnt.bytes"), xnt);
		File.WriteAllText(Path.Combine(folder, "xne.bytes"), "<StageAndCameraEffect/>");
		ZNoteReader reader = new ZNoteReader();
		Assert.Null(reader.CreateNoteTrack(folder));
		Assert.Contains("dismatch xnot", reader.error);

		xnt[3] = (byte)'T';
		// With the tag restored, byte 4 is the version. Version 3 is refused, and the third case
		// writes 2 back so that only the unclosed effects XML causes its failure.
		xnt[4] = 3;
		File.WriteAllBytes(Path.Combine(folder, "xnt.bytes"), xnt);
		reader = new ZNoteReader();
		Assert.Null(reader.CreateNoteTrack(folder));
		Assert.Contains("dismatch version", reader.error);

		xnt[4] = 2;
		File.WriteAllBytes(Path.Combine(folder, "xnt.bytes"), xnt);
		File.WriteAllText(Path.Combine(folder, "xne.bytes"), "<StageAndCameraEffect>");
		reader = new ZNoteReader();
		Assert.Null(reader.CreateNoteTrack(folder));
		Assert.Contains("ReadXne()", reader.error);
	}

	/// <summary>
	/// In the user array, the name is followed by the ten numbers that line up with uid through
	/// chargeBonus, then "1550", read as exp 15.5. Next come the two verify flags, the free energy
	/// of 4, and the two time placeholders. Items 1, 2 and 3 fill crystal, gold and paid energy,
	/// and 1006 is an item count.
	/// </summary>
	public const string LoginAnswer = @"{""seq"":""1"",""result"":0,
		""user"":[""Tester"",7,3,5,2,10,20,30,40,50,60,""1550"",1,1,4,""{next}"",""{full}""],
		""records"":[[101,95000,""S"",12]],
		""items"":[[1,50],[2,1200],[3,2],[1006,3]],
		""favorites"":[102],
		""skills"":[[""GOLD_BONUS"",2]],
		""shoptable"":[[1,10001,100,1100,0.99,0,0,0,0],[2,20001,1000,0,0,10,0,2,1]],
		""itemtable"":[[1,""SHIELD"",0,300,0],[2,""REPLAY"",0,500,0],[3,""TIMEMACHINE"",0,200,1]],
		""skilltable"":[[""GOLD_BONUS"",1,0,5,1,0,100],[""GOLD_BONUS"",2,0,10,2,0,200]],
		""saletable"":[[1,""10% more"",10]],
		""attendtable"":[[1,2,100],[2,1,5]]}";

	[Fact]
	public void Login_answer_fills_the_profile_and_the_game_tables()
	{
		Game.LoadCatalogue();
		ZGameApp.UserID = "tester";
		ZGameApp.bPushAlram = true;
		// The next-energy time is set 5 minutes ahead, so GetRemainTime gives 4 whole minutes once
		// a few moments have passed. The full time is set 20 minutes ahead.
		string answer = LoginAnswer
			.Replace("{next}", DateTime.Now.AddMinutes(5).ToString("yyyy-MM-dd HH:mm:ss"))
			.Replace("{full}", DateTime.Now.AddMinutes(20).ToString("yyyy-MM-dd HH:mm:ss"));
		ZPlayer player = ZGameApp.Player;
		Assert.True(player.SetPlayerInfo(JsonMapper.ToObject(answer)));

		Assert.Equal("Tester", player.userName);
		Assert.Equal(new[] { 7, 3, 5, 2, 10, 20, 30, 40, 50, 60 }, new[] { player.uid, player.level, player.skillpoint, player.paidSkillPoint,
			player.goldBonus, player.expBonus, player.lifeBonus, player.lineBonus, player.stumtimeBonus, player.chargeBonus });
		Assert.Equal(15.5f, player.exp);
		Assert.True(player.isEmailVerify && player.isPhoneVerify);
		Assert.Equal(4, player.freeEnergy);
		player.GetRemainTime(out int min, out int sec);
		Assert.Equal(4, min);
		// The -1 default shows that the login scheduled an energy notification and stored its id
		// under the user's key.
		Assert.NotEqual(-1, PlayerPrefs.GetInt("tester_EnergyNotifyID", -1));

		ZMusicData blue = ZMusicDB.FindMusicData(101);
		Assert.Equal((95000, StumRank.RANK_S, 12), (blue.totalScore, blue.rank, blue.totalPlayCount));
		Assert.True(ZMusicDB.FindMusicData(102).isFavor);
		Assert.Equal((50, 1200, 2, 3), (player.crystal, player.gold, player.paidEnergy, player.GetItem(1006)));
		Assert.Equal(2, player.GetSkillLevel(SKILL_ID.GOLD_BONUS));
		Assert.Equal(200, player.GetSkillResetCost());
		Assert.Equal(new[] { "10001" }, ZShopItem.GetCrystalProducts());
		Assert.Equal(300, ZPlayItem.Find(ITEM_ID.SHIELD).price);
		// The itemtable has no BUYALL row. Only the REPLAY row costs 500, and these asserts expect
		// both BUYALL's price and ReplayCost to come from it.
		Assert.Equal(500, ZPlayItem.Find(ITEM_ID.BUYALL).price);
		Assert.Equal(500, ZGameApp.ReplayCost);
		Assert.Equal(10, ZSkill.Find(SKILL_ID.GOLD_BONUS, 2).bonus);
		Assert.Equal(10, ZSaleTable.Find(1).quantity);
		Assert.Equal(1, ZAttendTable.Find(2).itemID);
		OnCommaLocale(() => Assert.True(player.SetPlayerInfo(JsonMapper.ToObject(answer))));
	}

	[Fact]
	public void Malformed_login_answer_is_refused()
	{
		Game.LoadCatalogue();
		// The placeholders are emptied here. Each changed answer must then be refused: one renames
		// the records key, the other names an item type the table does not know.
		string answer = LoginAnswer.Replace("{next}", "").Replace("{full}", "");
		Assert.False(ZGameApp.Player.SetPlayerInfo(JsonMapper.ToObject(answer.Replace("\"records\"", "\"record\""))));
		Assert.False(ZGameApp.Player.SetPlayerInfo(JsonMapper.ToObject(answer.Replace("\"TIMEMACHINE\"", "\"WARP\""))));
	}

	[Fact]
	public void Replay_round_trips_and_refuses_another_version()
	{
		Game.LoadCatalogue();
		ZGameApp.Player.userName = "Tester";
		ZGameApp.Player.uid = 7;
		ZMusicData music = ZMusicDB.FindMusicData(102);
		ZGameMusic play = new ZGameMusic(music);
		play.SetPlayItems(new List<ITEM_ID> { ITEM_ID.SHIELD, ITEM_ID.TIMEMACHINE });
		XPlaySaveData save = play.saveData;
		// One entry of each kind is recorded, then each is read back by its key. The item is
		// stored as (int)ITEM_ID.SHIELD and read back as 1006.
		save.AddDown(1, 0.5f);
		save.AddUp(2, 1.25f);
		save.AddOut(3, 2f);
		save.AddItem((int)ITEM_ID.SHIELD, 3.5f);
		save.AddScoreTime(4f);
		save.AddStum(5f);
		save.gameScore = 1234;
		save.totalScore = 1500;
		save.gainGold = 30;
		string text = save.ToString();

		XPlayLoadData load = new XPlayLoadData();
		Assert.True(load.FromString(text));
		Assert.Equal((102, 7, "Tester"), (load.musicID, load.userID, load.userName));
		Assert.Equal((1234, 1500, 30), (load.gameScore, load.totalScore, load.gainGold));
		Assert.Equal((0.5f, 1.25f, 2f, 3.5f), (load.GetDownTime(1), load.GetUpTime(2), load.GetOutTime(3), load.GetItemTime(1006)));
		Assert.Equal(new[] { 4f }, load.GetAddScoreTime());
		Assert.Equal(new[] { 5f }, load.GetStumTime());
		ZGameMusic replay = new ZGameMusic(music, load);
		Assert.True(replay.isReplay && replay.HasItem(ITEM_ID.TIMEMACHINE));
		Assert.Equal((ZGameApp.BadTime, ZGameApp.MaxHP), (replay.badTime, replay.maxLife));

		// The replay text is Base64 of CLZF2-compressed bytes. Changing the first byte to 4 and
		// packing it again must make FromString refuse it, and so must text that is not Base64 at
		// all.
		byte[] raw = CLZF2.Decompress(Convert.FromBase64String(text));
		raw[0] = 4;
		Assert.False(load.FromString(Convert.ToBase64String(CLZF2.Compress(raw))));
		Assert.False(load.FromString("not a replay"));
	}

	[Fact]
	public void Played_songs_keep_the_last_twenty_per_user()
	{
		Game.LoadCatalogue();
		ZGameApp.UserID = "tester";
		ZGameMusic.PlayMusic.Clear();
		// Adding ids 1 to 25 keeps only the last twenty, 6 to 25.
		for (int id = 1; id <= 25; id++) ZGameMusic.AddPlayMusic(id);
		Assert.Equal(Enumerable.Range(6, 20), ZGameMusic.PlayMusic);
		// Worked trace: 101, 102 and 103 push out 6, 7 and 8. Adding 101 again moves it to the end
		// instead of adding a second entry, which leaves 9 to 25 followed by 102, 103, 101, twenty
		// in all.
		foreach (int id in new[] { 101, 102, 103, 101 }) ZGameMusic.AddPlayMusic(id);
		Assert.Equal(20, ZGameMusic.PlayMusic.Count);
		Assert.Equal(new[] { 102, 103, 101 }, ZGameMusic.PlayMusic.Skip(17));

		ZGameApp.UserID = "other";
		// Played songs are stored per user id: the other user loads an empty list, and reloading
		// "tester" gives back 102, 103 and 101 only.
		ZGameMusic.LoadPlayedMusic();
		Assert.Empty(ZGameMusic.PlayMusic);
		ZGameApp.UserID = "tester";
		ZGameMusic.LoadPlayedMusic();
		Assert.Equal(new[] { 102, 103, 101 }, ZGameMusic.PlayMusic);
	}

	[Fact]
	public void Score_board_ranks_equal_scores_together()
	{
		ZGameMusic play = new ZGameMusic(new ZNoteTrack());
		play.AddUserScore(1, 100, "a");
		play.AddUserScore(2, 90, "b");
		play.AddUserScore(3, 100, "c");
		play.AddUserScore(4, 80, "d");
		// Equal scores share a rank, and the next lower score takes the following number (100,
		// 100, 90, 80 gives 1, 1, 2, 3). So 95 ranks 2nd, and rank 3 belongs to uid 4 with 80.
		play.SortScore();
		Assert.Equal(new[] { 1, 1, 2, 3 }, play.userScore.Select(s => s.rank));
		Assert.Equal((1, 2, 3), (play.GetUserRank(3), play.GetUserRank(2), play.GetUserRank(4)));
		Assert.Equal(2, play.GetScoreRank(95));
		Assert.Equal(4, play.GetRankUser(3).uid);
	}
}
