// Stand-in for the STUM game server: the end of a play. The result is checked against the play key of
// the play request and stored as the user's record for the song and this week's; it earns exp and gold.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
	public sealed partial class StumServer
	{
		// rules of the stand-in: 10 points of life bonus per HP and capsule left; exp and gold from the total
		// score, raised by the skill bonuses (%); a level takes level x 25 exp and gives a skill point
		const int LifePoint = 10, ExpPerLevel = 25;
		const string Ranks = "PSABCDF";

		[Path("/stum/saveresult.php")]
		Dictionary<string, object> SaveResult(Call c)
		{
			User u = c.User;
			if (u.PlayKey == null || c.Get("playkey") != u.PlayKey) return Answer(3, "msg", "invalid play key");
			u.PlayKey = null;
			int musicId = c.Int("musicid"), life = Math.Max(0, c.Int("hp")) * LifePoint, total = c.Int("score") + life;
			string rank = c.Get("rank");

			Record record = u.Records.TryGetValue(musicId, out Record r) ? r : u.Records[musicId] = new Record();
			record.PlayCount++;
			if (total > record.Score) record.Score = total;
			u.BestPlay = total == record.Score;
			if (Ranks.IndexOf(rank) < Ranks.IndexOf(record.Rank)) record.Rank = rank;
			record.Combo = Math.Max(record.Combo, c.Int("combo"));
			string[] judged = { "great", "cool", "good", "bad", "miss" };
			for (int i = 0; i < judged.Length; i++) u.Judgements[i] += c.Int(judged[i]);
			u.RankCounts[Ranks.IndexOf(rank)]++;
			Record week = u.WeekRecords.TryGetValue(musicId, out Record w) ? w : u.WeekRecords[musicId] = new Record();
			week.PlayCount++;
			if (total > week.Score) week.Score = total;

			int exp = total / 100 * (100 + State.SkillBonus(u, "EXP_BONUS")) / 100;
			int gold = total / 50 * (100 + State.SkillBonus(u, "GOLD_BONUS")) / 100, points = 0;
			u.Items[User.Gold] = u.Item(User.Gold) + gold;
			u.Exp += exp * 100f / (u.Level * ExpPerLevel);
			while (u.Exp >= 100f)
			{
				u.Exp = (u.Exp - 100f) * u.Level / (u.Level + 1);
				u.Level++;
				points++;
			}
			u.SkillPoint += points;

			List<User> ranking = Players(musicId).ToList();
			List<User> friends = ranking.Where(f => u.Friends.Contains(f.Uid)).ToList();
			return Ok("score", new[] { life },
				"gain", new[] { exp, gold, points },
				"user", new object[] { u.Level, ranking.IndexOf(u) + 1, (float)Math.Round(u.Exp, 2), u.FreeEnergy, u.NextCharge, u.FullCharge },
				"friends", friends.Select(f => (object)SongScore(f, musicId)).ToArray(),
				"top", new object[] { ranking.Count > 0 ? ranking[0].Records[musicId].Score : null, friends.Count > 0 ? friends[0].Records[musicId].Score : null });
		}

		/// <summary>Stores the replay of the user's best play of the song; /stum/replay.php then serves it.</summary>
		[Path("/stum/replay_add.php")]
		Dictionary<string, object> ReplayAdd(Call c)
		{
			if (c.User.BestPlay) c.User.Replays[c.Int("musicid")] = c.Get("replay");
			return Ok();
		}
	}
}
