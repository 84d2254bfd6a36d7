// Stand-in for the STUM game server: the rankings (total, friends, a song's), a user's statistics,
// adding a friend, replays and recommenders.
using System.Collections.Generic;

namespace GameServer
{
	public sealed partial class StumServer
	{
		[Path("/stum/ranking_date.php")]
		Dictionary<string, object> RankingDate(Call c)
		{
			return Ok("date", new[] { State.RankingUpdate.ToString(DateFormat), State.RankingUpdate.AddDays(7).ToString(DateFormat) });
		}
	}
}
