// Stand-in for the STUM game server: the Dots social pages (profiles, friends, account, photo slots, finding
// and inviting friends).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace GameServer
{
	public sealed partial class StumServer
	{
		/// <summary>ID, gender, status, first and last name; null for a user that does not exist.</summary>
		[Path("/dots/user_info.php")]
		Dictionary<string, object> UserInfo(Call c)
		{
			User u = State.FindUser(c.Int("useruid"));
			return Ok("user", u == null ? null : new object[] { u.Nickname, u.Gender, u.Status, u.FirstName, u.LastName });
		}

		[Path("/dots/friend.php")]
		Dictionary<string, object> FriendList(Call c)
		{
			User u = State.FindUser(c.Int("useruid"));
			return Ok("friends", u == null ? new int[0] : u.Friends.ToArray());
		}

		/// <summary>uid, ID and status of each listed user that exists ({"friend":[uid, ...]}).</summary>
		[Path("/dots/friend_info.php")]
		Dictionary<string, object> FriendInfo(Call c)
		{
			int[] uids = JsonSerializer.Deserialize<Dictionary<string, int[]>>(c.Get("friendlist"))["friend"];
			return Ok("friend", uids.Select(State.FindUser).Where(u => u != null).Select(u => (object)new object[] { u.Uid, u.Nickname, u.Status ?? "" }).ToArray());
		}

		[Path("/dots/friend_add.php")]
		Dictionary<string, object> FriendAdd(Call c)
		{
			User friend = State.FindUser(c.Int("frienduid"));
			if (friend == null || friend == c.User) return Answer(3, "msg", "no such user");
			if (!c.User.Friends.Contains(friend.Uid)) c.User.Friends.Add(friend.Uid);
			return Ok();
		}

		[Path("/dots/friend_delete.php")]
		Dictionary<string, object> FriendDelete(Call c)
		{
			return c.User.Friends.Remove(c.Int("frienduid")) ? Ok() : Answer(3, "msg", "not a friend");
		}

		/// <summary>The users whose ID contains the text.</summary>
		[Path("/dots/friend_find_nickname.php")]
		Dictionary<string, object> FindNickname(Call c)
		{
			string text = c.Get("nickname");
			return Ok("friend", State.Users.Where(u => u.Nickname.Contains(text, StringComparison.OrdinalIgnoreCase)).Select(u => u.Uid).ToArray());
		}

		[Path("/dots/change_message.php")]
		Dictionary<string, object> ChangeMessage(Call c)
		{
			c.User.Status = c.Get("message");
			return Ok();
		}

		/// <summary>ID, first and last name, gender, email, verified ("1"), the phone in three parts.</summary>
		[Path("/dots/account.php")]
		Dictionary<string, object> AccountInfo(Call c)
		{
			User u = c.User;
			string[] phone = u.Phone.Length > 0 ? u.Phone.Split('-') : new string[3];
			return Ok("user", new object[] { u.Name, u.FirstName, u.LastName, u.Gender, u.Email.Length > 0 ? u.Email : null,
				u.EmailVerified ? "1" : "0", phone[0], phone[1], phone[2] });
		}

		/// <summary>type 1 first name, 2 last name, 3 gender (M or W).</summary>
		[Path("/dots/change_info.php")]
		Dictionary<string, object> ChangeInfo(Call c)
		{
			string value = c.Get("param");
			switch (c.Get("type"))
			{
				case "1" when value.Length > 0: c.User.FirstName = value; break;
				case "2" when value.Length > 0: c.User.LastName = value; break;
				case "3" when value == "M" || value == "W": c.User.Gender = value; break;
				default: return Answer(3, "msg", "the value can not be used");
			}
			return Ok();
		}

		[Path("/dots/change_passwd.php")]
		Dictionary<string, object> ChangePassword(Call c)
		{
			string password = c.Get("new_passwd1");
			if (c.Get("old_passwd") != c.User.Password || password.Length < 4 || password != c.Get("new_passwd2"))
				return Answer(3, "msg", "the password is wrong");
			c.User.Password = password;
			return Ok();
		}

		[Path("/dots/emailcert_resend.php")]
		Dictionary<string, object> EmailCertResend(Call c)
		{
			if (c.User.Email.Length == 0) return Answer(3, "msg", "no email");
			MailVerification(c.User);
			return Ok();
		}

		/// <summary>Mails the link that withdraws the user.</summary>
		[Path("/dots/withdraw_request.php")]
		Dictionary<string, object> WithdrawRequest(Call c)
		{
			if (!c.User.EmailVerified) return Answer(3, "msg", "the email is not verified");
			Mail(c.User.Email, "STUM 회원 탈퇴 확인: " + MailLink(c.User, "withdraw"));
			return Ok();
		}

		[Path("/dots/inquire.php")]
		Dictionary<string, object> Inquire(Call c)
		{
			c.User.Inquiries.Add(c.Get("email") + ": " + c.Get("content"));
			return Ok();
		}

		static int Slot(Call c)
		{
			int slot = c.Int("slot");
			if (slot < 1 || slot > 4) throw new FormatException("no slot " + slot);
			return slot - 1;
		}

		/// <summary>Stores the JPEG (Base64) in the slot; it becomes the main photo.</summary>
		[Path("/dots/image_add.php")]
		Dictionary<string, object> ImageAdd(Call c)
		{
			int slot = Slot(c);
			byte[] jpeg = Convert.FromBase64String(c.Get("image"));
			if (jpeg.Length < 2 || jpeg[0] != 0xFF || jpeg[1] != 0xD8) return Answer(3, "msg", "not a JPEG");
			c.User.Photos[slot] = jpeg;
			c.User.MainPhoto = slot;
			return Ok();
		}

		[Path("/dots/image_select.php")]
		Dictionary<string, object> ImageSelect(Call c)
		{
			int slot = Slot(c);
			if (c.User.Photos[slot] == null) return Answer(3, "msg", "the slot is empty");
			c.User.MainPhoto = slot;
			return Ok();
		}

		[Path("/dots/image_slot.php")]
		Dictionary<string, object> ImageSlot(Call c)
		{
			int slot = Slot(c);
			return Ok("src", c.User.Photos[slot] != null ? PhotoUrl(c.User, slot) : "0");
		}
	
		bool Stranger(Call c, User u) { return u != c.User && !c.User.Friends.Contains(u.Uid); }

		/// <summary>Up to 20 users who are not my friends: my friends' friends first, then the newest.</summary>
		[Path("/dots/friend_find_recommend.php")]
		Dictionary<string, object> FindRecommend(Call c)
		{
			IEnumerable<User> friendsOfFriends = c.User.Friends.Select(State.FindUser).Where(f => f != null).SelectMany(f => f.Friends).Select(State.FindUser);
			return Ok("friend", friendsOfFriends.Concat(Enumerable.Reverse(State.Users)).Where(u => u != null && Stranger(c, u))
				.Distinct().Take(20).Select(u => u.Uid).ToArray());
		}

		/// <summary>[index, uid] of the users whose phone is a listed number ({"data":[{"index","number"}]}).</summary>
		[Path("/dots/friend_find_phone.php")]
		Dictionary<string, object> FindPhone(Call c)
		{
			List<object> found = new List<object>();
			foreach (JsonElement contact in JsonDocument.Parse(c.Get("phonelist")).RootElement.GetProperty("data").EnumerateArray())
				foreach (User u in State.Users.Where(u => u.Phone.Length > 0 && u.Phone.Replace("-", "") == contact.GetProperty("number").GetString()))
					found.Add(new object[] { int.Parse(contact.GetProperty("index").GetString()), u.Uid });
			return Ok("friend", found);
		}

		/// <summary>The users within 5 km of my last stored position (none while it is unknown).</summary>
		[Path("/dots/friend_find_position.php")]
		Dictionary<string, object> FindPosition(Call c)
		{
			User me = c.User;
			Func<User, bool> known = u => u.Latitude != 0f || u.Longitude != 0f;
			Func<User, double> km = u => 111.2 * Math.Sqrt(Math.Pow(u.Latitude - me.Latitude, 2) + Math.Pow((u.Longitude - me.Longitude) * Math.Cos(me.Latitude * Math.PI / 180), 2));
			return Ok("friend", known(me) ? State.Users.Where(u => u != me && known(u) && km(u) <= 5).Select(u => u.Uid).ToArray() : new int[0]);
		}

		/// <summary>The users who added me.</summary>
		[Path("/dots/follower.php")]
		Dictionary<string, object> Follower(Call c)
		{
			return Ok("friend", State.Users.Where(u => u.Friends.Contains(c.User.Uid)).Select(u => u.Uid).ToArray());
		}

		/// <summary>The user's recommender code: STUM and the uid in 12 digits.</summary>
		[Path("/stum/recommander_publish.php")]
		Dictionary<string, object> RecommanderPublish(Call c)
		{
			return Ok("recommander", c.User.RecommendCode);
		}

		/// <summary>The stand-in sends no mail: the invitation prints on the console.</summary>
		[Path("/dots/invite_email.php")]
		Dictionary<string, object> InviteEmail(Call c)
		{
			Console.WriteLine("[mail to " + c.Get("email") + "] " + c.Get("recv") + " 님, " + c.Get("from") + " 님이 STUM 으로 초대합니다.");
			return Ok();
		}
	}
}
