/*
 * Holds the settings for one play session of a song: judgement windows, score values, stamina
 * charge amounts and player bonuses. These come from the ZGameApp globals or, for a replay, from
 * XPlayLoadData. Which constructor ran decides the mode that isReplay, isRecord and isTool report,
 * through which of saveData and loadData are null. The same object collects two score lists, which
 * SortScore must order and rank before the rank lookups give useful answers. Static members keep
 * the current song and a per-user list of recently played song IDs that is stored in PlayerPrefs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ZGameMusic
{
	public float greatTime;
	public float coolTime;
	public float goodTime;
	public float badTime;
	public float noteShowTime;
	public float noteDecideRatio;
	public float decideBonusRatio;
	public float itemShieldBonus;
	public float itemTimeMachineBonus;
	public float ItemDecideBonus;
	public float itemBoosterBonus;
	public float itemStumChargeBonus;

	public int greatScore;
	public int coolScore;
	public int goodScore;
	public int badScore;
	
	public int comboBonusScore;
	public int addNoteScore;
	
	public int goldBonus;
	public int expBonus;
	public int decideBonus;
	public int lifeBonus;
	public int stumBonus;
	public int chargeBonus;
	
	public int maxLife;
	
	public float stumTimeDuration;
	public int stumChargeMax;
	public int stumChargeGreat;
	public int stumChargeCool;
	public int stumChargeGood;
	public int stumChargeBad;
	public int stumChargeMiss;


	/// <summary>
	/// Shared across the app; Reset clears this, CurMusicPath and MyRankCount together.
	/// </summary>
	public static ZGameMusic CurMusic = null;
	public static string CurMusicPath = null;

	public static int MyRankCount = 0;

	public ZNoteTrack noteTrack;
	public ZMusicData musicData;

	public XPlaySaveData  saveData;
	public XPlayLoadData loadData;


	/// <summary>
	/// Score row used by both userScore and rankScore; rank stays 0 until SortScore assigns it.
	/// </summary>
	public class UserScore : System.IComparable
	{
		public int rank;
		public int uid;
		public int score;
		public string name;
		public UserScore(int _uid, int _score, string _name)
		{
			uid = _uid;
			score = _score;
			name = _name;
		}
		/// <summary>
		/// Compares the other score against this one, which reverses the usual order so List.Sort
		/// puts the highest score first. With this at 80 and obj at 100 the result is positive, so
		/// 80 sorts after 100. obj must be a UserScore, because the cast result is used without a
		/// check.
		/// </summary>
		int System.IComparable.CompareTo(object obj)
		{
			UserScore tmp = obj as UserScore;

			return tmp.score.CompareTo(this.score);
		}

		public override string ToString()
		{
			return string.Format("{0}, {1}, {2}", uid, name, score);
		}
	}

	public List<UserScore> userScore = new List<UserScore>();
	public List<UserScore> rankScore = new List<UserScore>();

	public List<ITEM_ID>  playItems= new List<ITEM_ID>();

	/// <summary>
	/// Recently played song IDs with the oldest at the head; AddPlayMusic keeps at most 20 and
	/// writes them back to PlayerPrefs.
	/// </summary>
	public static Queue<int> PlayMusic = new Queue<int>();
	public static void Reset()
	{
		CurMusic = null;
		CurMusicPath = null;
		MyRankCount = 0;
	}


	/// <summary>
	/// Rebuilds PlayMusic from the comma-separated string that AddPlayMusic saved under the user's
	/// key. Empty pieces, such as the one after the trailing comma, are skipped. IDs that ZMusicDB
	/// no longer finds are dropped, and a non-numeric piece makes int.Parse throw.
	/// </summary>
	public static void LoadPlayedMusic()
	{
		PlayMusic.Clear();

		string playMusicListKey = ZGameApp.UserID + "_PlayedMusic";
		string playMusicList = PlayerPrefs.GetString(playMusicListKey, string.Empty);

		if (!string.IsNullOrEmpty(playMusicList))
		{
			string[] musicIDList = playMusicList.Split(',');
			foreach (string strMusicID in musicIDList)
			{
				if (!string.IsNullOrEmpty(strMusicID))
				{
					int musicID = int.Parse(strMusicID);
					if (ZMusicDB.FindMusicData(musicID) != null)
					{
						PlayMusic.Enqueue(musicID);
					}
				}
			}
		}
	}

	/// <summary>
	/// Records musicID as the most recent play and saves the whole queue. An ID already present is
	/// moved to the tail by rebuilding the queue without it, so [3,5,7] plus 5 gives [3,7,5]. A new
	/// ID is appended, and if that makes 21 entries the oldest is dropped. [3,7,5] is saved as
	/// "3,7,5,", and LoadPlayedMusic ignores the trailing comma.
	/// </summary>
	public static void AddPlayMusic(int musicID)
	{
		if (PlayMusic.Contains(musicID))
		{
			Queue<int> newQueue = new Queue<int>();
			while (PlayMusic.Count > 0)
			{
				int tempMusicID = PlayMusic.Dequeue();
				if (tempMusicID != musicID)
				{
					newQueue.Enqueue(tempMusicID);
				}
			}
			newQueue.Enqueue(musicID);
			PlayMusic.Clear();
			PlayMusic = null;
			PlayMusic = newQueue;
		}
		else
		{
			PlayMusic.Enqueue(musicID);

			if (PlayMusic.Count > 20)
			{
				PlayMusic.Dequeue();
			}
		}

		string playMusicList = string.Empty;
		foreach (int musicIDTemp in PlayMusic)
		{
			playMusicList += musicIDTemp.ToString() + ",";
		}

		string playMusicListKey = ZGameApp.UserID + "_PlayedMusic";
		PlayerPrefs.SetString(playMusicListKey, playMusicList);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Replay mode: saveData stays null so isReplay is true. Every tuning field is left for
	/// _loadData.GetData to fill, so _loadData must not be null.
	/// </summary>
	public ZGameMusic(ZMusicData _musicData, XPlayLoadData _loadData)
	{
		musicData = _musicData;
		saveData = null;
		loadData = _loadData;
		noteTrack = null;
		_loadData.GetData(this);
	}

	/// <summary>
	/// Record mode: tuning values come from the ZGameApp globals and bonuses from the current
	/// player; isRecord is true because saveData is set and loadData is null.
	/// </summary>
	public ZGameMusic(ZMusicData _musicData)
	{
		greatTime = ZGameApp.GreatTime;
		coolTime = ZGameApp.CoolTime;
		goodTime = ZGameApp.GoodTime;
		badTime = ZGameApp.BadTime;
		noteShowTime = ZGameApp.NoteShowTime;
		noteDecideRatio = ZGameApp.NoteDecideRatio;
		decideBonusRatio = ZGameApp.DecideBonusRatio;
		itemShieldBonus = ZGameApp.itemShieldBonus;
		itemTimeMachineBonus = ZGameApp.itemTimeMachineBonus;
		ItemDecideBonus = ZGameApp.ItemDecideBonus;
		itemBoosterBonus = ZGameApp.itemBoosterBonus;
		itemStumChargeBonus = ZGameApp.itemStumChargeBonus;

		greatScore = ZGameApp.GreatScore;
		coolScore = ZGameApp.CoolScore;
		goodScore = ZGameApp.GoodScore;
		badScore = ZGameApp.BadScore;

		comboBonusScore = ZGameApp.ComboBonusScore;
		addNoteScore = ZGameApp.AddNoteScore;

		maxLife = ZGameApp.MaxHP;

		stumTimeDuration = ZGameApp.StumTimeDuration;
		stumChargeMax = ZGameApp.StumChargeMax;
		stumChargeGreat = ZGameApp.StumChargeGreat;
		stumChargeCool = ZGameApp.StumChargeCool;
		stumChargeGood = ZGameApp.StumChargeGood;
		stumChargeBad = ZGameApp.StumChargeBad;
		stumChargeMiss = ZGameApp.StumChargeMiss;


		goldBonus = ZGameApp.Player.goldBonus;
		expBonus = ZGameApp.Player.expBonus;
		decideBonus = ZGameApp.Player.lineBonus;
		lifeBonus = ZGameApp.Player.lifeBonus;
		stumBonus = ZGameApp.Player.stumtimeBonus;
		chargeBonus = ZGameApp.Player.chargeBonus;

		musicData = _musicData;
		// XPlaySaveData receives this only after every field above has been assigned.
		saveData = new XPlaySaveData(this, ZGameApp.Player);
		loadData = null;
		noteTrack = null;
	}

	/// <summary>
	/// Tool mode with a note track and no music data: global tuning, all player bonuses zero, and
	/// the shield item present from the start. Save and load data both stay null, so isTool is
	/// true.
	/// </summary>
	public ZGameMusic(ZNoteTrack _noteTrack)
	{
		greatTime = ZGameApp.GreatTime;
		coolTime = ZGameApp.CoolTime;
		goodTime = ZGameApp.GoodTime;
		badTime = ZGameApp.BadTime;
		noteShowTime = ZGameApp.NoteShowTime;
		noteDecideRatio = ZGameApp.NoteDecideRatio;
		decideBonusRatio = ZGameApp.DecideBonusRatio;
		itemShieldBonus = ZGameApp.itemShieldBonus;
		itemTimeMachineBonus = ZGameApp.itemTimeMachineBonus;
		ItemDecideBonus = ZGameApp.ItemDecideBonus;
		itemBoosterBonus = ZGameApp.itemBoosterBonus;
		itemStumChargeBonus = ZGameApp.itemStumChargeBonus;

		greatScore = ZGameApp.GreatScore;
		coolScore = ZGameApp.CoolScore;
		goodScore = ZGameApp.GoodScore;
		badScore = ZGameApp.BadScore;

		comboBonusScore = ZGameApp.ComboBonusScore;
		addNoteScore = ZGameApp.AddNoteScore;

		maxLife = ZGameApp.MaxHP;

		stumTimeDuration = ZGameApp.StumTimeDuration;
		stumChargeMax = ZGameApp.StumChargeMax;
		stumChargeGreat = ZGameApp.StumChargeGreat;
		stumChargeCool = ZGameApp.StumChargeCool;
		stumChargeGood = ZGameApp.StumChargeGood;
		stumChargeBad = ZGameApp.StumChargeBad;
		stumChargeMiss = ZGameApp.StumChargeMiss;

		goldBonus = 0;
		expBonus = 0;
		decideBonus = 0;
		lifeBonus = 0;
		stumBonus = 0;
		chargeBonus = 0;

		musicData = null;
		saveData = null;
		loadData = null;
		noteTrack = _noteTrack;
		playItems.Add(ITEM_ID.SHIELD);
	}

	/// <summary>
	/// The three mode flags exclude each other for objects built by these constructors, since each
	/// constructor leaves a different null pattern in loadData and saveData.
	/// </summary>
	public bool isReplay
	{
		get { return loadData != null && saveData == null; }
	}

	public bool isRecord
	{
		get { return saveData != null && loadData == null; }
	}

	public bool isTool
	{
		get { return loadData == null && saveData == null; }
	}

	/// <summary>
	/// Replaces the item list with a copy of itemList; only in record mode is the list also passed
	/// on to saveData.
	/// </summary>
	public void SetPlayItems(List<ITEM_ID> itemList)
	{
		playItems.Clear();
		foreach (var itemID in itemList)
		{
			playItems.Add(itemID);
		}
		if (saveData != null) saveData.SetItems(itemList);
	}

	public bool HasItem(ITEM_ID itemID)
	{
		return playItems.Contains(itemID);
	}

	public void ResetUserScore()
	{
		userScore.Clear();
	}

	public void AddUserScore(int uid, int score, string name)
	{
		userScore.Add(new UserScore(uid, score, name));
	}

	public void ResetRankScore()
	{
		rankScore.Clear();
	}

	public void AddRankScore(int uid, int score, string name)
	{
		rankScore.Add(new UserScore(uid, score, name));
	}

	/// <summary>
	/// In tool mode musicData is null, so 0 is returned.
	/// </summary>
	public int GetMyScore()
	{
		if (musicData != null) return musicData.totalScore;
		return 0;
	}

	/// <summary>
	/// Index 0 holds the highest score only after SortScore; an empty list gives 0.
	/// </summary>
	public int GetBestScore()
	{
		if (rankScore.Count > 0) return rankScore[0].score;
		return 0;
	}

	public int GetFriendScore()
	{
		if (userScore.Count > 0) return userScore[0].score;
		return 0;
	}

	/// <summary>
	/// Sorts both lists by descending score. In userScore, tied scores share a rank with no gap
	/// after them, so 900, 900, 700 become ranks 1, 1, 2. rankScore is numbered 1, 2, 3 in sorted
	/// order, so ties there get different ranks.
	/// </summary>
	public void SortScore()
	{
		userScore.Sort();
		rankScore.Sort();

		int rank = 0;
		int score = -1;
		foreach (UserScore data in userScore)
		{
			if (score != data.score)
			{
				rank += 1;
				score = data.score;
			}
			data.rank = rank;
		}

		rank = 1;
		foreach (UserScore data in rankScore)
		{
			data.rank = rank++;
		}
	}

	/// <summary>
	/// Returns 0 when uid is absent or SortScore has not run yet.
	/// </summary>
	public int GetUserRank(int uid)
	{
		foreach (UserScore data in userScore)
		{
			if (data.uid == uid)
				return data.rank;
		}
		return 0;
	}

	/// <summary>
	/// Walks the descending userScore list and returns the rank of the first entry that this score
	/// meets or beats. With 900 (1), 700 (2), 500 (3), a score of 800 gives 2, and 400 gives 0
	/// because no entry qualifies.
	/// </summary>
	public int GetScoreRank(int score)
	{
		foreach (UserScore data in userScore)
		{
			if (score >= data.score)
				return data.rank;
		}
		return 0;
	}

	/// <summary>
	/// With tied ranks the first match in list order is returned; null if no entry has that rank.
	/// </summary>
	public UserScore GetRankUser(int rank)
	{
		foreach (UserScore data in userScore)
		{
			if (data.rank == rank)
				return data;
		}
		return null;
	}
}
