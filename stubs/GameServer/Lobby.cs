// Stand-in for the STUM game server: the lobby (this week's records, daily attendance, notices, the
// mailbox and the free-energy recharge).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace GameServer
{
	public sealed partial class StumServer
	{
		internal const string DateFormat = "yyyy-MM-dd HH:mm:ss";
		static readonly TimeSpan MailKeep = TimeSpan.FromDays(7);

		[Path("/stum/weekrecord.php")]
		Dictionary<string, object> WeekRecord(Call c)
		{
			// the week's records change on Monday 00:00
			DateTime today = DateTime.Today;
			DateTime next = today.AddDays(7 - ((int)today.DayOfWeek + 6) % 7);
			return Ok("weekrecords", c.User.WeekRecords.Select(p => (object)new[] { p.Key, p.Value.PlayCount, p.Value.Score }).ToArray(),
				"date", next.ToString(DateFormat));
		}

		/// <summary>The first call of a day is the next day of attendance (after a missed day, day 1 again; after
		/// the table's last day, day 1 again): its reward goes to the mailbox. Answers day, item and count, or zeros.</summary>
		[Path("/stum/attend.php")]
		Dictionary<string, object> Attend(Call c)
		{
			User u = c.User;
			DateTime today = DateTime.Today;
			if (u.AttendDate == today) return Ok("attend", new[] { 0, 0, 0 });
			JsonElement[] table = State.Table("attendtable").EnumerateArray().ToArray();
			u.AttendDay = u.AttendDate == today.AddDays(-1) && u.AttendDay < table.Length ? u.AttendDay + 1 : 1;
			u.AttendDate = today;
			JsonElement row = table.First(r => r[0].GetInt32() == u.AttendDay);
			Mail mail = new Mail { Id = ++State.LastMailId, Type = 1, Outcome = u.AttendDay, ItemId = row[1].GetInt32(), ItemCount = row[2].GetInt32(), Expire = DateTime.Now + MailKeep };
			u.Mails.Add(mail);
			return Ok("attend", new[] { u.AttendDay, mail.ItemId, mail.ItemCount });
		}

		[Path("/stum/notice.php")]
		Dictionary<string, object> Notice(Call c)
		{
			return Ok("notice", State.Table("noticetable").EnumerateArray().Select(r => (object)new object[] { r[0].GetInt32(), r[1].GetString(), r[2].GetString() }).ToArray());
		}

		[Path("/stum/notice_read.php")]
		Dictionary<string, object> NoticeRead(Call c)
		{
			int id = c.Int("noticeid");
			foreach (JsonElement r in State.Table("noticetable").EnumerateArray())
				if (r[0].GetInt32() == id) return Ok("notice", r[3].GetString());
			return Answer(2, "msg", "no such notice");
		}

		[Path("/stum/mailbox.php")]
		Dictionary<string, object> MailBox(Call c)
		{
			return Ok("mailbox", c.User.Mails.Select(m => (object)new object[] { m.Id, m.Type, m.SendName, m.Outcome, m.ItemId, m.ItemCount, m.Expire.ToString(DateFormat) }).ToArray());
		}

		/// <summary>Takes the gift out of the mailbox and adds it to the items, unless it expired.</summary>
		[Path("/stum/mailbox_confirm.php")]
		Dictionary<string, object> MailBoxConfirm(Call c)
		{
			User u = c.User;
			int id = c.Int("mailid");
			Mail mail = u.Mails.Find(m => m.Id == id);
			if (mail == null) return Answer(2, "msg", "no such mail");
			u.Mails.Remove(mail);
			if (mail.Expire <= DateTime.Now) return Ok("expire", 1);
			u.Items[mail.ItemId] = u.Item(mail.ItemId) + mail.ItemCount;
			return Ok("expire", 0, "items", ItemList(u));
		}

		[Path("/stum/energy.php")]
		Dictionary<string, object> Energy(Call c)
		{
			User u = c.User;
			u.Recharge(DateTime.Now);
			return Ok("user", new object[] { u.FreeEnergy, u.NextCharge, u.FullCharge });
		}
	}
}
