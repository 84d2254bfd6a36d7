// P1-P13: the Play scene from the start's scene table, the song set up as the play panel will do it
// (XPlayPannel.StartGame), driven by console commands; then ZScore's rules and the judging branches.
// The chart S101: rings at 0.11 s on keys 1 and 2, a long note on key 3 from 2.11 to 2.785 s, a slide
// 4 -> 5 -> 6 from 4.11 (4.61, 5.085 s), rings at 8.11 s on key 6 and 9.61 s on key 1; the song ends at 11 s.
// The chart S103: 60 rings every 0.5 s from 0.11 s on keys 1 to 6 in turn; a miss takes 10 of 100 HP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>
/// Admin mode, tool mode and the current song are static, so Dispose resets them after each test.
/// </summary>
public class PlayTests : IDisposable
{
	const string N = "Play/noteManager/";
	const string S = "Play/objGamePlay/playStatus/";
	const string Ring1 = N + "RingNotePrefab(Clone)[1]", Ring2 = N + "RingNotePrefab(Clone)[2]";
	const string Long = N + "LongNotePrefab(Clone)[1]", Slide = N + "LinkNotePrefab(Clone)[1]/notePress";

	public PlayTests()
	{
		Game.Start();
		Game.Login();
		Game.LoadCatalogue();
		// Admin mode is what makes the judgement counters that Counts reads available.
		ZGameApp.bAdminMode = true;
		// Every test starts on song 101 unless it replaces CurMusic.
		ZGameMusic.CurMusic = new ZGameMusic(ZMusicDB.FindMusicData(101));
	}

	public void Dispose()
	{
		ZGameApp.bAdminMode = false;
		ZGameApp.bToolMode = false;
		ZGameMusic.Reset();
	}

	// loads the scene and runs frames until the song starts (XNoteManager.currentTime 0)
	internal static void Load(string scene = "Play")
	{
		Scenes.Register();
		PlayerLoop.LoadScene(scene);
		// Frames run until the play objects are shown and GameStart is no longer pending, so the
		// song time is at its start when Load returns.
		do PlayerLoop.Frame(); while (!Game.Shown(scene + "/objGamePlay") || XPlayManager.instance.IsInvoking("GameStart"));
	}

	// the admin counters: GREAT, COOL, GOOD, BAD, MISS and the notes judged of all
	static string Counts { get { return Game.Label(S + "labelDecideCount").Replace("\n", " "); } }

	static string Decided { get { return Game.Label(S + "comboEffect/labelDecide"); } }

	static XNoteManager Notes { get { return Game.Find("Play/noteManager").GetComponent<XNoteManager>(); } }

	[Fact]
	public void P1_loading_shows_a_tip_fetches_the_friends_photos_loads_the_chart_and_starts()
	{
		// Users are not cleared in this class, so pal may already exist from an earlier test and
		// is reused.
		User pal = Game.Server.State.FindUser("pal") ?? Game.Server.State.AddUser("pal", "pal12345", "Pal");
		pal.Photos[0] = new Texture2D(4, 4).EncodeToPNG();
		// pal's score on the song is what makes the loading fetch pal's photo.
		ZGameMusic.CurMusic.AddUserScore(pal.Uid, 900, "Pal");
		Scenes.Register();
		PlayerLoop.LoadScene("Play");
		PlayerLoop.Frame();
		Assert.StartsWith("TIP. ", Game.Label("Play/objLoading/labelToopTip"));
		Assert.False(Game.Shown("Play/objGamePlay"));

		Game.Play("wait 2");
		Assert.Null(Game.Find("Play/objLoading"));
		Assert.Equal(4, ZUser.FindUser(pal.Uid).photoTexture.width);
		// The chart's eight notes are the four rings, the long note and the slide, the last two
		// judged at press and release.
		Assert.Equal(8, ZGameMusic.CurMusic.noteTrack.NoteCount);
		Assert.Equal("Blue Sky ", Game.Label(S + "musicInfo/textTitle"));
		// Loading takes part of the two seconds waited, so the song time lands between 0.5 and 1.
		Assert.InRange(XNoteManager.currentTime, 0.5f, 1f);
	}

	[Fact]
	public void P2_notes_appear_in_time_order_on_their_keys_and_the_music_note_starts_the_music()
	{
		Load();
		// At 0.1 s the two rings at 0.11 s are on screen, but not the long note at 2.11 s.
		string shown = Game.Play("wait 0.1", "show Play/noteManager");
		Assert.Contains(Ring1 + "  note=KEY_1 0.110", shown);
		Assert.Contains(Ring2 + "  note=KEY_2 0.110", shown);
		Assert.DoesNotContain("LongNotePrefab", shown);
		AudioSource music = Game.Find("Play/objVisualizer").audio;
		Assert.True(music.isPlaying);
		Assert.Equal("S101", music.clip.name);

		shown = Game.Play("wait 2.05", "show Play/noteManager");
		Assert.Contains(Long + "  note=KEY_3 2.110", shown);
		Assert.DoesNotContain("LinkNotePrefab", shown);
		Assert.Equal(XDecideRing.GetDecidePos(NoteKey.KEY_3), Game.Find(Long).transform.localPosition);
		// The music has run the 0.1 and 2.05 seconds waited, so 2.15 s.
		Assert.Equal(2.15f, music.time, 2);
		AudioSource key = Game.Find(N + "SoundNotePrefab(Clone)").audio;
		Assert.True(key.isPlaying);
		Assert.Equal("k1", key.clip.name);
	}

	[Fact]
	public void P2_playing_again_while_the_song_runs_keeps_the_music_on_the_music_note()
	{
		Load();
		Game.Play("wait 0.5");
		Notes.Play();
		Game.Play("wait 0.5");
		Assert.True(Game.Find("Play/objVisualizer").audio.isPlaying);
		// A second Play keeps the music on the visualizer and no sound note carries the song's
		// clip.
		Assert.DoesNotContain(Game.Find("Play/noteManager").GetComponentsInChildren<XSoundNote>(true), s => s.audio.clip.name == "S101");
	}

	[Fact]
	public void P3_a_ring_tapped_in_the_great_window_is_GREAT_later_COOL_or_BAD_and_untapped_MISS()
	{
		Load();
		// A press at 0.1 s on the ring at 0.11 s is 0.01 s off, GREAT; the second ring, pressed at
		// 0.18 s, is 0.07 s late, COOL.
		Game.Play("wait 0.1", "press " + Ring1);
		Assert.Equal("GREAT", Decided);
		Game.Play("wait 0.08", "press " + Ring2);
		Assert.Equal("COOL", Decided);
		Assert.Equal("2", Game.Label(S + "comboEffect/labelCount"));
		// At 8.28 s the ring at 8.11 s is 0.17 s late, BAD.
		Game.Play("wait 8.1", "press " + N + "RingNotePrefab(Clone)[3]");
		Assert.Equal("BAD", Decided);
		// By 9.88 s the ring at 9.61 s has passed unpressed.
		Game.Play("wait 1.6");
		Assert.Equal("MISS", Decided);
		// The five misses are the long note's press and release, the slide's two and the last
		// ring; with the three hits, 8 of 8 are judged.
		Assert.Equal("GREAT : 1 COOL : 1 GOOD : 0 BAD : 1 MISS : 5 8 / 8", Counts);
	}

	[Fact]
	public void P4_a_long_note_held_ticks_score_and_its_release_is_judged()
	{
		Load();
		// Pressed at 2.1 s and released at 2.8 s, just after the long note's end at 2.785 s, both
		// judgements are GREAT, and the two unpressed rings are MISS.
		Game.Play("wait 2.1", "press " + Long, "wait 0.7", "release " + Long);
		Assert.Equal("GREAT : 2 COOL : 0 GOOD : 0 BAD : 0 MISS : 2 4 / 8", Counts);
		Game.Play("wait 0.5");
		Assert.Equal("240", Game.Label(S + "labelScore"));
	}

	[Fact]
	public void P5_a_slide_is_pressed_followed_and_released_and_slipping_off_it_is_MISS()
	{
		Load();
		// The slide is pressed at 4.1 s, then dragged 290 units left to follow it at about 4.61 s.
		Game.Play("wait 4.1", "press " + Slide, "wait 0.51", "drag " + Slide + " -290 0");
		Assert.Equal("GREAT : 1 COOL : 0 GOOD : 0 BAD : 0 MISS : 4 5 / 8", Counts);
		Game.Play("wait 0.48", "release " + Slide);
		Assert.Equal("GREAT : 2 COOL : 0 GOOD : 0 BAD : 0 MISS : 4 6 / 8", Counts);

		Load();
		// Dragging 400 units right at 4.3 s slips off the slide, which judges its release MISS.
		Game.Play("wait 4.1", "press " + Slide, "wait 0.2", "drag " + Slide + " 400 0");
		Assert.Equal("MISS", Decided);
		Assert.Equal("GREAT : 1 COOL : 0 GOOD : 0 BAD : 0 MISS : 5 6 / 8", Counts);
	}

	[Fact]
	public void P3_a_note_whose_collider_is_not_on_yet_takes_no_touch()
	{
		Load();
		Game.Play("wait 6.7");
		string counts = Counts, early = N + "RingNotePrefab(Clone)[3]";
		// At 6.7 s the ring at 8.11 s exists but its collider is off, so the console reports it
		// disabled and the counts don't change.
		Assert.Contains("is disabled", Game.Play("press " + early, "drag " + early + " 10 0", "release " + early));
		Assert.Equal(counts, Counts);
	}

	// a judgement as a note gives it: GREAT on time, MISS far off
	internal static void Hit(int times, bool great = true)
	{
		// Passing the current time as the note time gives GREAT; -1 is far enough off for MISS.
		for (int i = 0; i < times; i++)
			Notes.OnDecideNote(100 + i, Vector3.zero, NoteKey.KEY_1, NoteKind.RING, KeyEvent.KEY_DOWN, great ? XNoteManager.currentTime : -1f, 0f);
	}

	// song 103 loaded and started
	static void Load103(params ITEM_ID[] items)
	{
		ZGameMusic.CurMusic = new ZGameMusic(ZMusicDB.FindMusicData(103));
		ZGameMusic.CurMusic.SetPlayItems(new List<ITEM_ID>(items));
		Load();
	}

	// on song 103, a press of each ring of these, on time (the pooled rings take turns)
	internal static void Press(int first, int last)
	{
		if (first == 1) Game.Play("wait 0.1");
		// Ring n is pressed on pooled object n mod 12, so ring 13 uses object [1].
		for (int n = first; n <= last; n++) Game.Play("press " + N + "RingNotePrefab(Clone)[" + n % 12 + "]", "wait 0.5");
	}

	[Fact]
	public void P6_status_shows_score_combo_the_50_combo_bonus_hp_and_the_stum_gauge_steps()
	{
		Load103();
		// Seven on-time hits bring the gauge to 0.28 and its first step, x2.
		Press(1, 7);
		Assert.Equal("WARM UP READY", Game.Label(S + "labelStumTimeReady"));
		Assert.Equal("x2", Game.Label(S + "lableStumTimeLevel"));
		Assert.True(Game.Shown(S + "stumTimeButton"));
		Assert.Equal(0.28f, Game.Find(S + "sliderStumTime").GetComponent<UISlider>().sliderValue, 3);
		Press(8, 50);
		Assert.Equal("50 HIT STREAK", Game.Label(S + "comboBonus/labelText1"));
		Assert.Equal("EUPHORIA READY", Game.Label(S + "labelStumTimeReady"));
		// The last ring is pressed at 24.6 s; by 26.1 s the rings at 25.11 and 25.61 s have passed
		// unpressed, and two misses at 10 HP each leave 0.8.
		Game.Play("wait 1");
		Assert.Equal("5,500", Game.Label(S + "labelScore"));
		Assert.Equal("MISS", Decided);
		Assert.Equal(0.8f, Game.Find(S + "sliderHP").GetComponent<UISlider>().sliderValue, 3);
	}

	[Fact]
	public void P7_stum_time_by_its_button_multiplies_the_score_for_its_time()
	{
		// A 3-second stum time makes its timer start with "02:".
		ZGameMusic.CurMusic.stumTimeDuration = 3f;
		Load();
		// Seven hits score 700; the hit under stum time's x2 adds 200 for 900, and after stum time
		// has ended the next hit adds 100 for 1,000.
		Hit(7);
		Game.Play("tap " + S + "stumTimeButton");
		Assert.StartsWith("02:", Game.Label(S + "labelStumTimer"));
		Assert.False(Game.Shown(S + "stumTimeButton"));
		Hit(1);
		Game.Play("wait 0.5");
		Assert.Equal("900", Game.Label(S + "labelScore"));
		Game.Play("wait 2");
		Hit(1);
		Game.Play("wait 0.5");
		Assert.Equal("1,000", Game.Label(S + "labelScore"));
	}

	[Fact]
	public void P7_a_shake_with_the_gauge_at_a_step_starts_stum_time()
	{
		ZGameApp.bGyroSensor = true; // the login's default
		Load();
		Hit(7);
		// The shake comes as an acceleration of -2 on z while the gauge is at a step; the song's
		// own duration leaves the timer at "04:".
		Game.Play("device acceleration 0 0 -2");
		Assert.StartsWith("04:", Game.Label(S + "labelStumTimer"));
	}

	static float HP { get { return Game.Find(S + "sliderHP").GetComponent<UISlider>().sliderValue; } }

	[Fact]
	public void P8_the_shield_turns_misses_into_GOOD_and_the_time_machine_slows_time()
	{
		ZGameMusic.CurMusic.SetPlayItems(new List<ITEM_ID> { ITEM_ID.SHIELD, ITEM_ID.TIMEMACHINE });
		Load();
		// The shield turns the two opening rings into GOOD instead of MISS, and its icon goes once
		// used.
		Game.Play("tap " + S + "spActiveItem1");
		Assert.Equal("GREAT : 0 COOL : 0 GOOD : 2 BAD : 0 MISS : 0 2 / 8", Counts);
		Assert.False(Game.Shown(S + "spActiveItem1"));
		Assert.True(Game.Shown(S + "shieldEffect"));

		float time = XNoteManager.currentTime;
		// The time machine moves the song time 0.5 s on and halves both the time scale and the
		// music's pitch.
		Game.Play("tap " + S + "spActiveItem0");
		Assert.Equal(0.5f, Time.timeScale);
		Assert.Equal(time + 0.5f, XNoteManager.currentTime, 2);
		Assert.Equal(0.5f, Game.Find("Play/objVisualizer").audio.pitch);
		Assert.True(Game.Shown(S + "timeMachineEffect"));
	}

	[Fact]
	public void P8_capsules_take_misses_the_stum_starter_readies_stum_time_and_revive_restores_hp_once()
	{
		Load103(ITEM_ID.STUMSTARTER, ITEM_ID.LIFECAPSULE, ITEM_ID.REVIVE);
		// Ten capsule icons show, 9 down to 0, spent from 9 first.
		Assert.True(Game.Shown(S + "spCapsuleItem9"));
		Assert.Equal("icon_Revival", Game.Find(S + "spPassiveItem0").GetComponent<UISprite>().spriteName);
		// At 0.4 s the first ring has been missed; a capsule takes it and HP stays full.
		Game.Play("wait 0.4");
		Assert.False(Game.Shown(S + "spCapsuleItem9"));
		Assert.True(Game.Shown(S + "spCapsuleItem8"));
		Assert.Equal(1f, HP);

		Game.Play("wait 1.2");
		Assert.Equal("WARM UP READY", Game.Label(S + "labelStumTimeReady"));
		Assert.True(Game.Shown(S + "stumTimeButton"));

		// By 9.9 s all ten capsules are spent, HP has run out and the revive has brought it back,
		// its passive icon gone.
		Game.Play("wait 8.3");
		Assert.False(Game.Shown(S + "spCapsuleItem0"));
		Assert.Equal(0.1f, HP, 3);
		Assert.True(Game.Shown(S + "reviveEffect"));
		Assert.False(Game.Shown(S + "spPassiveItem0"));
		// The next run out of HP opens the result, as the revive works only once.
		Game.Play("wait 2");
		Assert.True(Game.Shown("Play/objResult"));
	}

	[Fact]
	public void P9_pause_holds_the_play_resume_counts_three_and_exit_goes_to_the_lobby()
	{
		Load();
		AudioSource music = Game.Find("Play/objVisualizer").audio;
		// The pause is sent as OnApplicationPause, which stops time and music and opens the
		// options.
		Game.Play("wait 0.5", "send Play/noteManager OnApplicationPause true");
		Assert.True(Game.Shown("Play/objOption"));
		Assert.Equal(0f, Time.timeScale);
		Assert.False(music.isPlaying);

		Game.Play("tap Play/objOption/resumeButton");
		Assert.False(Game.Shown("Play/objOption"));
		Assert.True(Notes.isPause);
		// Through the count after resume, the song time stays at 0.5 s; it moves on, with the
		// music, only once the count is over.
		Assert.Equal(0.5f, XNoteManager.currentTime, 2);
		Game.Play("wait 2.5");
		Assert.False(Notes.isPause);
		Assert.Equal(1f, XNoteManager.currentTime, 1);
		Assert.True(music.isPlaying);

		Game.Play("send Play/noteManager OnApplicationPause true", "tap Play/objOption/exitButton");
		Assert.Equal("Main", PlayerLoop.loadedLevelName);
		// Leaving for the lobby sets the time scale back to 1.
		Assert.Equal(1f, Time.timeScale);
	}

	// plays S101 with the stum starter and the shield: ring 1 GREAT, ring 2 missed, stum time at 1.6 s, the
	// long note missed, the slide held, the shield at 5.6 s, ring 8.11 passed under it, ring 9.61 GREAT
	static string PlayAlong()
	{
		Game.Play("wait 0.1", "press " + Ring1, "wait 1.5", "tap " + S + "stumTimeButton", "wait 1.5",
			"press " + Slide, "wait 0.98", "release " + Slide, "wait 0.5", "tap " + S + "spActiveItem1",
			"wait 3.03", "press " + N + "RingNotePrefab(Clone)[4]", "wait 0.4");
		return Counts + " " + Game.Label(S + "labelScore");
	}

	[Fact]
	public void P10_P11_a_played_song_is_recorded_and_its_replay_plays_back_the_same_judgements()
	{
		List<ITEM_ID> items = new List<ITEM_ID> { ITEM_ID.STUMSTARTER, ITEM_ID.SHIELD };
		ZGameMusic.CurMusic.SetPlayItems(items);
		Load();
		string played = PlayAlong();
		// Four GREAT, one GOOD and three MISS make all 8 judged, for a score of 700.
		Assert.Equal("GREAT : 4 COOL : 0 GOOD : 1 BAD : 0 MISS : 3 8 / 8 700", played);
		XPlayLoadData load = new XPlayLoadData();
		// The saved play must read back from its text form with the press, stum time and shield
		// times and the six score events.
		Assert.True(load.FromString(ZGameMusic.CurMusic.saveData.ToString()));
		Assert.Equal(0.1f, load.GetDownTime(1), 2);
		Assert.Equal(1.6f, load.GetStumTime()[0], 2);
		Assert.Equal(5.58f, load.GetItemTime((int)ITEM_ID.SHIELD), 2);
		Assert.Equal(6, load.GetAddScoreTime().Length);

		// Passing the loaded data plays the song as a replay of that record.
		ZGameMusic.CurMusic = new ZGameMusic(ZMusicDB.FindMusicData(load.musicID), load);
		Load();
		Assert.EndsWith(ZGameApp.Player.userName, Game.Label(S + "labelReplayUser"));
		Game.Play("wait 10.1");
		// Played back without any input, the replay gives the same counts and score.
		Assert.Equal(played, Counts + " " + Game.Label(S + "labelScore"));
		Game.Play("wait 1.5");
		Assert.True(Game.Shown("Play/objResult"));
	}

	[Fact]
	public void P12_the_end_of_the_song_or_hp_at_zero_opens_the_result()
	{
		Load();
		// The song ends at 11 s; the result opens between 11.4 and 11.6 s.
		Game.Play("wait 11.4");
		Assert.False(Game.Shown("Play/objResult"));
		Game.Play("wait 0.2");
		Assert.True(Game.Shown("Play/objResult"));
		Assert.False(Game.Shown("Play/objGamePlay"));

		Load103();
		// Ten unpressed rings, from 0.11 to 4.61 s, take the 100 HP at 10 each; the blur shows
		// between 4.75 and 4.85 s, and the result follows.
		Game.Play("wait 4.75");
		Assert.False(Game.Shown(N + "screenBlur"));
		Game.Play("wait 0.1");
		Assert.True(Game.Shown(N + "screenBlur"));
		Game.Play("wait 1.2");
		Assert.True(Game.Shown("Play/objResult"));
	}

	[Fact]
	public void P12_tool_mode_plays_a_chart_folder_and_seeks_and_changes_speed_with_the_tool_controller()
	{
		const string T = "StumPlayer/objToolController/";
		ZGameApp.bToolMode = true;
		// Tool mode runs without a session or a current song, reading the chart folder by its
		// path.
		ZGameApp.ClearSessionCookie();
		ZGameMusic.CurMusic = null;
		ZGameMusic.CurMusicPath = Path.Combine(StumServer.DataFolder, "S101");
		Load("StumPlayer");
		Game.Play("wait 1.2");
		Assert.Equal("00:01", Game.Label(T + "uiTimeLabel"));

		Game.Play("tap " + T + "uiPlayButton");
		Assert.Equal("PLAY", Game.Label(T + "uiPlayButton"));
		Assert.Equal(0f, XNoteManager.currentTime);
		// Half the time slider shows 00:05 of the 11-second song, and the lowest speed is x0.4.
		Game.Find(T + "uiTimeSlider").GetComponent<UISlider>().sliderValue = 0.5f;
		Assert.Equal("00:05", Game.Label(T + "uiTimeLabel"));
		Game.Find(T + "uiSpeedSlider").GetComponent<UISlider>().sliderValue = 0f;
		Assert.Equal("Speed x0.4", Game.Label(T + "uiSpeedLabel"));

		Game.Play("tap " + T + "uiPlayButton");
		Assert.Equal("STOP", Game.Label(T + "uiPlayButton"));
		// Playing again starts at the sought time, with the music's pitch at the chosen speed.
		Assert.Equal(5.9f, XNoteManager.currentTime, 2);
		Assert.Equal(0.4f, Game.Find("StumPlayer/objVisualizer").audio.pitch, 3);
		Game.Play("wait 13");
		Assert.False(Game.Shown("StumPlayer/objResult"));
		// In tool mode the song stops at 11 s and no result opens.
		Assert.Equal(11f, XNoteManager.currentTime, 1);
	}

	[Fact]
	public void P13_the_rotation_lock_checkbox_stores_its_choice()
	{
		Load();
		Assert.True(Game.Shown(S + "checkBoxScreenLock"));
		Game.Play("check " + S + "checkBoxScreenLock true");
		// The choice is stored under "ScreenLock" and turns off landscape autorotation.
		Assert.Equal(1, PlayerPrefs.GetInt("ScreenLock", 0));
		Assert.False(Screen.autorotateToLandscapeLeft || Screen.autorotateToLandscapeRight);
		Game.Play("wait 2.5");
		Assert.False(Game.Shown(S + "checkBoxScreenLock"));

		Load();
		// The next load reads the stored choice back into the checkbox.
		Assert.True(Game.Find(S + "checkBoxScreenLock").GetComponent<UICheckbox>().isChecked);
	}

	// ZScore on the chart S101 (8 notes), with the song's values
	static ZScore Score(int decideBonus, int chargeBonus, params ITEM_ID[] items)
	{
		ZGameMusic music = ZGameMusic.CurMusic;
		// The chart is loaded from its folder so the score counts its 8 notes.
		music.noteTrack = new ZNoteReader().CreateNoteTrack(Path.Combine(StumServer.DataFolder, "S101"));
		music.decideBonus = decideBonus;
		music.chargeBonus = chargeBonus;
		music.SetPlayItems(new List<ITEM_ID>(items));
		return new ZScore();
	}

	static void Decide(ZScore score, NoteDecide decide, int times = 1)
	{
		for (int i = 0; i < times; i++) score.Decide(decide);
	}

	[Fact]
	public void Score_widens_the_windows_but_not_the_pass_line_spends_capsules_before_hp_and_ranks_by_hit_rate()
	{
		ZScore score = Score(10, 0, ITEM_ID.LUCKYLINE, ITEM_ID.LIFECAPSULE);
		// With a decide bonus of 10 and the lucky line, the windows are 0.06, 0.12, 0.18 and 0.2
		// s.
		Assert.Equal(new[] { 0.06f, 0.12f, 0.18f, 0.2f }, new[] { score.decideGreatTime, score.decideCoolTime, score.decideGoodTime, score.decideBadTime }.Select(t => (float)Math.Round(t, 3)));
		// The life capsule takes the first ten misses, so HP stays at 100.
		Decide(score, NoteDecide.MISS, 10);
		Assert.Equal((0, 100), (score.nCapsule, score.nCurHP));
		// BAD costs 2 HP but counts toward the combo.
		Decide(score, NoteDecide.BAD);
		Assert.Equal((98, 1), (score.nCurHP, score.nCombo));
		// Ten misses from 98 HP bring it to 0, not below, and break the combo, leaving the maximum
		// at 1.
		Decide(score, NoteDecide.MISS, 10);
		Assert.Equal((0, 0, 1), (score.nCurHP, score.nCombo, score.nMaxCombo));

		score = Score(0, 0);
		Decide(score, NoteDecide.GREAT, 6);
		Decide(score, NoteDecide.COOL);
		// After 7 of the 8 notes, the one not yet judged counts as a miss and the rank is F.
		Assert.Equal((1, StumRank.RANK_F), (score.missCount, score.Rank));
		Decide(score, NoteDecide.GREAT);
		score.bSuccess = true;
		// The hit rate is (7 GREAT + 0.7 for the COOL) / 8 = 0.9625 and the score 7 × 100 + 70 =
		// 770; bSuccess is set because the rank S needs it.
		Assert.Equal((0.9625f, StumRank.RANK_S, 770), (score.HitRate, score.Rank, score.nScore));
	}

	[Fact]
	public void Stum_gauge_charges_with_its_bonuses_steps_by_quarters_multiplies_while_it_runs_and_the_starter_fills_a_quarter()
	{
		ZScore score = Score(0, 15, ITEM_ID.STUMCHARGE);
		// With a charge bonus of 15 and the stum charge, each GREAT adds 5: four make 20, still
		// below the first step.
		Decide(score, NoteDecide.GREAT, 4);
		Assert.Equal((20, 1, false), (score.nStumValue, score.nStumTime, score.EnableStumTime()));
		Decide(score, NoteDecide.GREAT);
		Assert.Equal(2, score.nStumTime);
		// A miss takes the gauge from 25 back to 20 and the step from 2 back to 1.
		Decide(score, NoteDecide.MISS);
		Assert.Equal((20, 1), (score.nStumValue, score.nStumTime));
		Decide(score, NoteDecide.GREAT, 12);
		Assert.Equal(6, score.nStumTime);

		Assert.True(score.EnableStumTime());
		int before = score.nScore;
		Decide(score, NoteDecide.GREAT);
		// At step 6 one GREAT scores 6 × 100 = 600; running stum time empties the gauge but keeps
		// the step.
		Assert.Equal((600, 0, 6), (score.nScore - before, score.nStumValue, score.nStumTime));
		score.DisableStumTime();
		Decide(score, NoteDecide.GREAT);
		// After stum time ends the gauge starts again from 0, so one GREAT gives 5 and step 1.
		Assert.Equal((1, 5), (score.nStumTime, score.nStumValue));
		Decide(score, NoteDecide.GREAT, 20);
		// Twenty more GREATs would give 105, but the gauge stops at 100, the top step 8.
		Assert.Equal((100, 8), (score.nStumValue, score.nStumTime));

		score = Score(0, 0);
		score.EnableStumStarter();
		// The stum starter fills a quarter, 25, which is step 2.
		Assert.Equal((25, 2), (score.nStumValue, score.nStumTime));
	}

	[Fact]
	public void Judging_allows_late_releases_and_lifts_long_and_slide_judgements()
	{
		Load();
		XNoteManager notes = Notes;
		// A press 0.12 s late is GOOD, but a release as late is GREAT; 0.25 s late is MISS.
		Assert.Equal(NoteDecide.GOOD, notes.CheckDecide(1f, 1.12f, KeyEvent.KEY_DOWN));
		Assert.Equal(NoteDecide.GREAT, notes.CheckDecide(1f, 1.12f, KeyEvent.KEY_UP));
		Assert.Equal(NoteDecide.MISS, notes.CheckDecide(1f, 1.25f, KeyEvent.KEY_DOWN));
		float now = XNoteManager.currentTime;
		// A long note's press 0.08 s late is lifted to GREAT and a slide's 0.18 s late to COOL;
		// slipping off a slide is MISS.
		Assert.Equal(NoteDecide.GREAT, notes.OnDecideNote(3, Vector3.zero, NoteKey.KEY_3, NoteKind.LONG, KeyEvent.KEY_DOWN, now - 0.08f, 0f));
		Assert.Equal(NoteDecide.COOL, notes.OnDecideNote(4, Vector3.zero, NoteKey.KEY_4, NoteKind.LINK, KeyEvent.KEY_DOWN, now - 0.18f, 0f));
		Assert.Equal(NoteDecide.MISS, notes.OnDecideNote(4, Vector3.zero, NoteKey.KEY_4, NoteKind.LINK, KeyEvent.KEY_OUT, -1f, 0f));
	}
}
