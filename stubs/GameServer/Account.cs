// Stand-in for the STUM game server: accounts (login, register, logout, position) and the mails it sends.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
	public sealed partial class StumServer
	{
		/// <summary>The profile as the login answer gives it (ZPlayer.SetPlayerInfo).</summary>
		object[] Profile(User u)
		{
			u.Recharge(DateTime.Now);
			return new object[] { u.Nickname, u.Uid, u.Level, u.SkillPoint, u.PaidSkillPoint,
				State.SkillBonus(u, "GOLD_BONUS"), State.SkillBonus(u, "EXP_BONUS"), State.SkillBonus(u, "LIFE_BONUS"),
				State.SkillBonus(u, "LINE_BONUS"), State.SkillBonus(u, "STIME_BONUS"), State.SkillBonus(u, "CHARGE_BONUS"),
				(int)Math.Round(u.Exp * 100), u.EmailVerified ? 1 : 0, u.PhoneVerified ? 1 : 0, u.FreeEnergy, u.NextCharge, u.FullCharge };
		}

		static object[] ItemList(User u) { return u.Items.Select(p => (object)new[] { p.Key, p.Value }).ToArray(); }

		[Path("/stum/login.php", Session = false)]
		Dictionary<string, object> Login(Call c)
		{
			User u = State.FindUser(c.Get("username"));
			if (u == null || u.Password != c.Get("passwd")) return Answer(4, "msg", "wrong id or password");
			StartSession(c, u);
			return Ok("user", Profile(u),
				"records", u.Records.Select(p => (object)new object[] { p.Key, p.Value.Score, p.Value.Rank, p.Value.PlayCount }).ToArray(),
				"items", ItemList(u),
				"favorites", u.Favorites.ToArray(),
				"skills", u.Skills.Select(p => (object)new object[] { p.Key, p.Value }).ToArray(),
				"shoptable", State.Table("shoptable"), "itemtable", State.Table("itemtable"), "skilltable", State.Table("skilltable"),
				"saletable", State.Table("saletable"), "attendtable", State.Table("attendtable"));
		}

		[Path("/dots/register.php", Session = false)]
		Dictionary<string, object> Register(Call c)
		{
			string name = c.Get("username"), nickname = c.Get("nickname"), password = c.Get("passwd1");
			if (State.FindUser(name) != null || State.Users.Exists(u => u.Nickname == nickname))
				return Answer(3, "msg", "the name is taken");
			if (password.Length == 0 || password != c.Get("passwd2")) return Answer(3, "msg", "the passwords differ");
			State.AddUser(name, password, nickname);
			return Ok();
		}

		static Dictionary<string, object> Use(bool taken) { return Ok("use", taken ? 1 : 0); }

		[Path("/dots/register_check_name.php", Session = false)]
		Dictionary<string, object> CheckName(Call c) { return Use(State.FindUser(c.Get("username")) != null); }

		[Path("/dots/register_check_nickname.php", Session = false)]
		Dictionary<string, object> CheckNickname(Call c)
		{
			string nickname = c.Get("nickname");
			return Use(State.Users.Exists(u => u.Nickname == nickname));
		}

		[Path("/dots/register_check_email.php", Session = false)]
		Dictionary<string, object> CheckEmail(Call c)
		{
			string email = c.Get("email");
			return Use(State.Users.Exists(u => u.Email == email));
		}

		[Path("/dots/register_check_passwd.php", Session = false)]
		Dictionary<string, object> CheckPassword(Call c)
		{
			return c.Get("passwd").Length >= 4 ? Ok() : Answer(3, "msg", "the password is too short");
		}

		/// <summary>Sends a code to the phone: the stand-in's SMS is a console line (and User.PhoneCode). Three a day.</summary>
		[Path("/dots/phonecert_request.php")]
		Dictionary<string, object> PhoneCertRequest(Call c)
		{
			User u = c.User;
			string phone = c.Get("phone1") + "-" + c.Get("phone2") + "-" + c.Get("phone3");
			DateTime now = DateTime.Now;
			u.PhoneRequests.RemoveAll(t => now - t >= TimeSpan.FromDays(1));
			if (u.PhoneRequests.Count >= 3)
				return Ok("user", new object[] { phone, u.PhoneRequests[0].AddDays(1).ToString(DateFormat) });
			u.PhoneRequests.Add(now);
			u.PendingPhone = phone;
			u.PhoneCode = m_Random.Next(100000, 1000000).ToString();
			Console.WriteLine("[SMS to " + phone + "] STUM 인증번호 " + u.PhoneCode);
			return Ok("user", new object[] { phone, null });
		}

		readonly Random m_Random = new Random(0);

		[Path("/dots/phonecert_confirm.php")]
		Dictionary<string, object> PhoneCertConfirm(Call c)
		{
			User u = c.User;
			if (u.PhoneCode == null || c.Get("certkey") != u.PhoneCode) return Answer(3, "msg", "인증번호가 일치하지 않습니다.");
			u.Phone = u.PendingPhone;
			u.PhoneVerified = true;
			u.PhoneCode = null;
			return Ok();
		}

		/// <summary>Stores the email and mails the link that verifies it.</summary>
		[Path("/dots/change_email.php")]
		Dictionary<string, object> ChangeEmail(Call c)
		{
			string email = c.Get("email1");
			if (email != c.Get("email2") || c.Get("passwd") != c.User.Password) return Answer(3, "msg", "the email or password is wrong");
			if (State.Users.Exists(u => u.Email == email && u != c.User)) return Answer(3, "msg", "the email is taken");
			c.User.Email = email;
			c.User.EmailVerified = false;
			MailVerification(c.User);
			return Ok();
		}

		// the stand-in's mail is a console line, as its SMS; a mailed link is opened at this server's own base
		const string MailPath = "/dots/mail/";

		static void Mail(string to, string text) { Console.WriteLine("[mail to " + to + "] " + text); }

		string MailLink(User u, string job)
		{
			string key = m_Random.Next().ToString("x8");
			State.Links[key] = (u.Uid, job, u.Email);
			return BaseUrl + MailPath + key;
		}

		void MailVerification(User u) { Mail(u.Email, "STUM 이메일 인증: " + MailLink(u, "verify")); }

		/// <summary>A mailed link, once: "verify" verifies the email it was sent to, "withdraw" withdraws the user.</summary>
		byte[] OpenMailLink(string key)
		{
			lock (State)
			{
				if (!State.Links.Remove(key, out var link) || State.FindUser(link.Uid) is not User u || u.Email != link.Email) return null;
				if (link.Job == "verify") u.EmailVerified = true;
				else State.Withdraw(u);
				return System.Text.Encoding.UTF8.GetBytes(link.Job == "verify" ? "이메일 인증이 완료되었습니다." : "회원 탈퇴가 완료되었습니다.");
			}
		}

		[Path("/dots/logout.php")]
		Dictionary<string, object> Logout(Call c)
		{
			State.EndSessions(c.User);
			return Ok();
		}

		[Path("/dots/position.php")]
		Dictionary<string, object> Position(Call c)
		{
			c.User.Latitude = float.Parse(c.Get("latitude"), System.Globalization.CultureInfo.InvariantCulture);
			c.User.Longitude = float.Parse(c.Get("longitude"), System.Globalization.CultureInfo.InvariantCulture);
			return Ok();
		}
	
		[Path("/dots/login_find_name.php", Session = false)]
		Dictionary<string, object> FindName(Call c)
		{
			string email = c.Get("email");
			User u = State.Users.Find(x => x.EmailVerified && x.Email == email);
			if (u == null) return Answer(5, "msg", "no such email");
			Mail(email, "STUM 아이디: " + u.Name);
			return Ok();
		}

		/// <summary>Sets a temporary password and mails it.</summary>
		[Path("/dots/login_find_passwd.php", Session = false)]
		Dictionary<string, object> FindPassword(Call c)
		{
			User u = State.FindUser(c.Get("username"));
			if (u == null || !u.EmailVerified || u.Email != c.Get("email")) return Answer(5, "msg", "no such account");
			u.Password = m_Random.Next(10000000, 100000000).ToString();
			Mail(u.Email, "STUM 아이디 " + u.Name + " 의 임시 비밀번호: " + u.Password);
			return Ok();
		}

		// photos are served under the live server's host, which WWW_HOSTS sends here
		const string PhotoPath = "/dots/photo/";

		// the live server's base (ZGameURL.ServerURL): the client reaches stored files there, as WWW_HOSTS sends it here
		const string LiveServer = "http://game-server.example:39520";

		static string PhotoUrl(User u, int slot) { return LiveServer + PhotoPath + u.Uid + "_" + slot + ".jpg"; }

		byte[] ReadPhoto(string name)
		{
			string[] parts = name.Split('_');
			lock (State)
			{
				User u = State.FindUser(int.Parse(parts[0]));
				return u == null ? null : u.Photos[int.Parse(parts[1])];
			}
		}

		[Path("/dots/image.php")]
		Dictionary<string, object> Image(Call c)
		{
			User u = State.FindUser(c.Int("useruid"));
			return Ok("src", u != null && u.Photos[u.MainPhoto] != null ? PhotoUrl(u, u.MainPhoto) : "0");
		}
	}
}
