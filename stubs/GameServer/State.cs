// Stand-in for the STUM game server: what it stores, in memory (users, sessions), and its fixed tables
// (data/tables.json: shop, play items, skills, sales, attendance, notices, coupons).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace GameServer
{
	public sealed class Record
	{
		public int Score, PlayCount;
		public string Rank = "F";
		public int Combo;
	}

	/// <summary>A gift in a user's mailbox: type 1 attendance reward (outcome: the day), 2 recommender reward
	/// (outcome: the level the sender reached).</summary>
	public sealed class Mail
	{
		public int Id, Type, Outcome, ItemId, ItemCount;
		public string SendName = "STUM";
		public DateTime Expire;
	}

	public sealed class User
	{
		public const int Crystal = 1, Gold = 2, Energy = 3;
		public const int FreeSlots = 5;
		public static readonly TimeSpan ChargeTime = TimeSpan.FromMinutes(10);

		public int Uid;
		public string Name, Password, Nickname;
		public string Email = "", Phone = "";
		public bool EmailVerified, PhoneVerified;
		public int Level = 1;
		public float Exp;
		public int SkillPoint, PaidSkillPoint;
		public int FreeEnergy = FreeSlots;
		public DateTime ChargeFrom;
		public float Latitude, Longitude;
		public readonly Dictionary<int, int> Items = new Dictionary<int, int> { { Crystal, 0 }, { Gold, 1000 }, { Energy, 0 } };
		public readonly Dictionary<string, int> Skills = new Dictionary<string, int>();
		public readonly List<int> Favorites = new List<int>();
		public readonly Dictionary<int, Record> Records = new Dictionary<int, Record>();
		public string PhoneCode, PendingPhone;
		public readonly List<DateTime> PhoneRequests = new List<DateTime>();
		public readonly Dictionary<int, Record> WeekRecords = new Dictionary<int, Record>();
		public int AttendDay;
		public DateTime AttendDate;
		public readonly List<Mail> Mails = new List<Mail>();
		public readonly byte[][] Photos = new byte[4][];
		public int MainPhoto;
		public string Gender, Status, FirstName, LastName;
		public readonly List<int> Friends = new List<int>();
		public readonly List<string> Inquiries = new List<string>();
		// the rank and total score at the last ranking update (0: not ranked then)
		public int LastRank, LastScore;
		// of all plays: great, cool, good, bad, miss notes; plays ranked P, S, A, B, C, D, F
		public readonly int[] Judgements = new int[5];
		public readonly int[] RankCounts = new int[7];
		// the replay (the client's XPlaySaveData text) of the best play of a song
		public readonly Dictionary<int, string> Replays = new Dictionary<int, string>();
		public int Recommender;

		public string RecommendCode { get { return "STUM" + Uid.ToString("D12"); } }

		public long TotalScore { get { return Records.Values.Sum(r => (long)r.Score); } }

		public int Item(int id) { return Items.GetValueOrDefault(id); }

		/// <summary>Free energy comes back one at a time, for a user with a verified phone.</summary>
		public void Recharge(DateTime now)
		{
			if (!PhoneVerified || FreeEnergy >= FreeSlots) { ChargeFrom = now; return; }
			while (FreeEnergy < FreeSlots && now - ChargeFrom >= ChargeTime)
			{
				FreeEnergy++;
				ChargeFrom += ChargeTime;
			}
		}

		public string NextCharge
		{
			get { return PhoneVerified && FreeEnergy < FreeSlots ? (ChargeFrom + ChargeTime).ToString(StumServer.DateFormat) : null; }
		}

		public string FullCharge
		{
			get { return PhoneVerified && FreeEnergy < FreeSlots ? (ChargeFrom + ChargeTime * (FreeSlots - FreeEnergy)).ToString(StumServer.DateFormat) : null; }
		}

		public readonly List<string> Coupons = new List<string>();
		public string PlayKey;
		// the last result was the best of its song: the replay that follows it is kept
		public bool BestPlay;
	}

	public sealed class State
	{
		public readonly List<User> Users = new List<User>();
		readonly Dictionary<string, int> m_Sessions = new Dictionary<string, int>();
		public readonly JsonElement Tables;
		public int LastMailId;

		public State(string dataFolder)
		{
			using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(Path.Combine(dataFolder, "tables.json"))))
				Tables = doc.RootElement.Clone();
		}

		public JsonElement Table(string name) { return Tables.GetProperty(name); }

		public User FindUser(int uid) { return Users.Find(u => u.Uid == uid); }

		public User FindUser(string name) { return Users.Find(u => u.Name == name); }

		public User AddUser(string name, string password, string nickname)
		{
			User user = new User { Uid = Users.Count == 0 ? 1 : Users.Max(u => u.Uid) + 1, Name = name, Password = password, Nickname = nickname, ChargeFrom = DateTime.Now };
			Users.Add(user);
			return user;
		}

		public string NewSession(User user)
		{
			string id = Guid.NewGuid().ToString("N");
			m_Sessions[id] = user.Uid;
			return id;
		}

		public User SessionUser(string id) { return m_Sessions.TryGetValue(id, out int uid) ? FindUser(uid) : null; }

		public void EndSessions(User user)
		{
			foreach (string id in m_Sessions.Where(p => p.Value == user.Uid).Select(p => p.Key).ToList()) m_Sessions.Remove(id);
		}

		/// <summary>The links mailed and not yet opened, by key: the user, the job (verify, withdraw), the email sent to.</summary>
		public readonly Dictionary<string, (int Uid, string Job, string Email)> Links = new Dictionary<string, (int, string, string)>();

		/// <summary>The user is gone: from the users, the sessions and the friend lists.</summary>
		public void Withdraw(User user)
		{
			Users.Remove(user);
			EndSessions(user);
			foreach (User u in Users) u.Friends.Remove(user.Uid);
		}

		/// <summary>The bonus of the user's level of a skill (skilltable: id, level, -, bonus, need point, -, reset price).</summary>
		public int SkillBonus(User user, string skill)
		{
			int level = user.Skills.GetValueOrDefault(skill);
			foreach (JsonElement row in Table("skilltable").EnumerateArray())
				if (row[0].GetString() == skill && row[1].GetInt32() == level) return row[3].GetInt32();
			return 0;
		}

		/// <summary>The Google order numbers already credited.</summary>
		public readonly HashSet<string> Orders = new HashSet<string>();
		/// <summary>The last update of the rankings: Monday 00:00 of this week; the next is a week later.</summary>
		public DateTime RankingUpdate = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));
	}
}
