// Stand-in for the STUM game server: the music list (this week's popular songs, a song's top 3 and its
// scores among friends), friends and their favourite songs.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace GameServer
{
	public sealed partial class StumServer
	{
		/// <summary>The users with a record of the song, best score first.</summary>
		IEnumerable<User> Players(int music)
		{
			return State.Users.Where(u => u.Records.ContainsKey(music)).OrderByDescending(u => u.Records[music].Score).ThenBy(u => u.Uid);
		}

		/// <summary>A song's ranking row: rank, score, combo, rank letter, uid, name.</summary>
		static object[] SongRank(int rank, User u, int music)
		{
			Record r = u.Records[music];
			return new object[] { rank, r.Score, r.Combo, r.Rank, u.Uid, u.Nickname };
		}

		/// <summary>A player's score of a song, as the friends' lists give it: score, combo, rank letter, uid, name.</summary>
		static object[] SongScore(User u, int music)
		{
			Record r = u.Records[music];
			return new object[] { r.Score, r.Combo, r.Rank, u.Uid, u.Nickname };
		}

		/// <summary>The songs played this week, most plays (of all users) first.</summary>
		[Path("/stum/popular_music.php")]
		Dictionary<string, object> PopularMusic(Call c)
		{
			return Ok("music", State.Users.SelectMany(u => u.WeekRecords).GroupBy(p => p.Key)
				.Select(g => (id: g.Key, plays: g.Sum(p => p.Value.PlayCount))).Where(s => s.plays > 0)
				.OrderByDescending(s => s.plays).ThenBy(s => s.id).Select(s => (object)s.id).ToArray());
		}

		[Path("/stum/top_music.php")]
		Dictionary<string, object> TopMusic(Call c)
		{
			int music = c.Int("musicid");
			return Ok("ranking", Players(music).Take(3).Select((u, i) => (object)SongRank(i + 1, u, music)).ToArray());
		}

		/// <summary>The song's scores of the user and the user's friends: score, combo, rank letter, uid, name.</summary>
		[Path("/stum/friend_music.php")]
		Dictionary<string, object> FriendMusic(Call c)
		{
			int music = c.Int("musicid");
			return Ok("ranking", Players(music).Where(u => u == c.User || c.User.Friends.Contains(u.Uid))
				.Select(u => (object)SongScore(u, music)).ToArray());
		}

		/// <summary>The favourite songs (maybe none) of each listed friend: uid, name, status, song ids.</summary>
		[Path("/stum/favorites_friend.php")]
		Dictionary<string, object> FavoritesFriend(Call c)
		{
			List<object> favorites = new List<object>();
			using (JsonDocument list = JsonDocument.Parse(c.Get("friendlist")))
				foreach (JsonElement uid in list.RootElement.GetProperty("friend").EnumerateArray())
				{
					User f = State.FindUser(uid.GetInt32());
					if (f != null) favorites.Add(new object[] { f.Uid, f.Nickname, f.Status, f.Favorites.ToArray() });
				}
			return Ok("favorites", favorites.ToArray());
		}
	}
}
