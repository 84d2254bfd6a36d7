// Stand-in for the STUM game server: the rankings (total by the sum of the songs' best scores, among
// friends, a song's), a user's statistics, adding a friend, watching a stored replay and registering a
// recommender's code.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;

namespace GameServer
{
	public sealed partial class StumServer
	{
		const int RankingPage = 20;

		/// <summary>The users with a record, highest total score first.</summary>
		List<User> Ranked()
		{
			return State.Users.Where(u => u.Records.Count > 0).OrderByDescending(u => u.TotalScore).ThenBy(u => u.Uid).ToList();
		}

		/// <summary>rank, new (1: not ranked at the last update), up/down since then, score, its increase, and more.</summary>
		static object[] TotalRank(int rank, User u, params object[] more)
		{
			return new object[] { rank, u.LastRank == 0 ? 1 : 0, u.LastRank == 0 ? 0 : u.LastRank - rank, u.TotalScore, u.TotalScore - u.LastScore }.Concat(more).ToArray();
		}

		[Path("/stum/ranking_date.php")]
		Dictionary<string, object> RankingDate(Call c)
		{
			return Ok("date", new[] { State.RankingUpdate.ToString(DateFormat), State.RankingUpdate.AddDays(7).ToString(DateFormat) });
		}

		[Path("/stum/ranking.php")]
		Dictionary<string, object> Ranking(Call c)
		{
			int from = (c.Int("page") - 1) * RankingPage;
			return Ok("ranking", Ranked().Skip(from).Take(RankingPage).Select((u, i) => (object)TotalRank(from + i + 1, u, u.Uid, u.Nickname)).ToArray());
		}

		/// <summary>The user's row of the total ranking, its last column the page; null when not ranked.</summary>
		[Path("/stum/ranking_user.php")]
		Dictionary<string, object> RankingUser(Call c)
		{
			List<User> ranked = Ranked();
			int at = ranked.FindIndex(u => u.Uid == c.Int("useruid"));
			return Ok("ranking", at < 0 ? null : TotalRank(at + 1, ranked[at], at / RankingPage + 1));
		}

		/// <summary>The total scores of the user and the user's friends: score (null without records), uid, name.</summary>
		[Path("/stum/friend_score.php")]
		Dictionary<string, object> FriendScore(Call c)
		{
			User u = State.FindUser(c.Int("useruid"));
			return Ok("ranking", u.Friends.Select(State.FindUser).Where(f => f != null).Prepend(u)
				.Select(f => (object)new object[] { f.Records.Count > 0 ? f.TotalScore : null, f.Uid, f.Nickname }).ToArray());
		}

		[Path("/stum/ranking_music.php")]
		Dictionary<string, object> RankingMusic(Call c)
		{
			int music = c.Int("musicid"), from = (c.Int("page") - 1) * RankingPage;
			return Ok("ranking", Players(music).Skip(from).Take(RankingPage).Select((u, i) => (object)SongRank(from + i + 1, u, music)).ToArray());
		}

		/// <summary>The song's best: score, combo, rank letter, uid, name; empty when nobody played it.</summary>
		[Path("/stum/bestscore.php")]
		Dictionary<string, object> BestScore(Call c)
		{
			int music = c.Int("musicid");
			User best = Players(music).FirstOrDefault();
			return Ok("best", best == null ? new object[0] : SongRank(0, best, music).Skip(1).ToArray());
		}

		/// <summary>level, songs and cleared songs, the bonuses, the judgements, the rank counts, whether a
		/// friend already, the total score at the last update and now; null for a withdrawn user.</summary>
		[Path("/stum/stat_info.php")]
		Dictionary<string, object> StatInfo(Call c)
		{
			User u = State.FindUser(c.Int("useruid"));
			if (u == null) return Ok("user", null);
			int songs = XDocument.Load(Path.Combine(m_Data, "musicdata.xml")).Descendants("MUSIC").Count(m => (string)m.Element("ENABLE") != "0");
			List<object> stat = new List<object> { u.Level.ToString(), songs, u.Records.Values.Count(r => r.Rank != "F"),
				State.SkillBonus(u, "GOLD_BONUS"), State.SkillBonus(u, "EXP_BONUS"), u.Skills.GetValueOrDefault("LIFE_BONUS"),
				State.SkillBonus(u, "LINE_BONUS"), u.Skills.GetValueOrDefault("STIME_BONUS"), State.SkillBonus(u, "CHARGE_BONUS") };
			stat.AddRange(u.Judgements.Cast<object>());
			stat.AddRange(u.RankCounts.Cast<object>());
			stat.AddRange(new object[] { c.User.Friends.Contains(u.Uid) ? 1 : 0, u.LastScore, u.Records.Count > 0 ? u.TotalScore : null });
			return Ok("user", stat);
		}

		// replays are served under the live server's host, which WWW_HOSTS sends here
		const string ReplayPath = "/stum/replay/";

		byte[] ReadReplay(string name)
		{
			string[] parts = name.Split('_');
			lock (State)
			{
				User u = State.FindUser(int.Parse(parts[0]));
				return u != null && u.Replays.TryGetValue(int.Parse(parts[1]), out string replay) ? Encoding.UTF8.GetBytes(replay) : null;
			}
		}

		/// <summary>Charges the replay's price (the item table's REPLAY) for a stored replay: its URL and the
		/// items; "0" when there is none.</summary>
		[Path("/stum/replay.php")]
		Dictionary<string, object> Replay(Call c)
		{
			int music = c.Int("musicid");
			User owner = State.FindUser(c.Int("useruid"));
			if (owner == null || !owner.Replays.ContainsKey(music)) return Ok("src", "0");
			int cost = State.Table("itemtable").EnumerateArray().First(r => r[1].GetString() == "REPLAY")[3].GetInt32();
			if (c.User.Item(User.Gold) < cost) return Answer(3, "msg", "not enough gold");
			c.User.Items[User.Gold] -= cost;
			return Ok("src", LiveServer + ReplayPath + owner.Uid + "_" + music + ".txt", "items", ItemList(c.User));
		}

		/// <summary>Registers the code's owner as the user's recommender, once, with the reward: status 0; 1 one
		/// is registered already; 2 the user's own code; 3 no such code.</summary>
		[Path("/stum/recommander_confirm.php")]
		Dictionary<string, object> RecommanderConfirm(Call c)
		{
			string key = c.Get("key");
			User owner = State.Users.Find(u => u.RecommendCode == key);
			if (owner == null) return Ok("status", 3);
			if (owner == c.User) return Ok("status", 2);
			if (c.User.Recommender != 0) return Ok("status", 1);
			c.User.Recommender = owner.Uid;
			JsonElement reward = State.Table("recommendreward");
			c.User.Items[reward[0].GetInt32()] = c.User.Item(reward[0].GetInt32()) + reward[1].GetInt32();
			return Ok("status", 0, "items", ItemList(c.User));
		}
	}
}
