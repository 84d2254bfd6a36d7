// Stand-in for the STUM game server: the shop (crystal goods, Google orders), coupons and recommender codes,
// favourites, the play request (energy and items) and the skill points.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace GameServer
{
	public sealed partial class StumServer
	{
		const int SkillPointCap = 30;
		// the client's SKILL_ID, by number
		static readonly string[] SkillNames = { "NONE", "GOLD_BONUS", "EXP_BONUS", "LINE_BONUS", "LIFE_BONUS", "STIME_BONUS", "CHARGE_BONUS" };

		JsonElement Row(string table, Func<JsonElement, bool> match)
		{
			foreach (JsonElement r in State.Table(table).EnumerateArray())
				if (match(r)) return r;
			throw new KeyNotFoundException("no such row in " + table);
		}

		void Give(User u, int item, int count) { u.Items[item] = u.Item(item) + count; }

		/// <summary>A product of categories 2-4 (shoptable: category, product, quantity, won, dollar, crystals,
		/// gold, item, sale) for its crystals; skill points up to 30 bought in all.</summary>
		[Path("/stum/shop_purchase.php")]
		Dictionary<string, object> ShopPurchase(Call c)
		{
			User u = c.User;
			int id = c.Int("productid");
			JsonElement p = Row("shoptable", r => r[1].GetInt32() == id && r[0].GetInt32() != 1);
			int quantity = p[2].GetInt32(), price = p[5].GetInt32();
			if (u.Item(User.Crystal) < price) return Answer(3, "msg", "not enough crystals");
			if (p[0].GetInt32() != 4) Give(u, p[7].GetInt32(), quantity);
			else if (u.PaidSkillPoint + quantity > SkillPointCap) return Answer(3, "msg", "skill points are capped");
			else
			{
				u.SkillPoint += quantity;
				u.PaidSkillPoint += quantity;
			}
			u.Items[User.Crystal] -= price;
			return Ok("items", ItemList(u), "skillpoint", new[] { u.SkillPoint, u.PaidSkillPoint });
		}

		/// <summary>A paid Google order of a crystal product: its crystals, once per order number.</summary>
		[Path("/stum/shop_validate.php")]
		Dictionary<string, object> ShopValidate(Call c)
		{
			int id = c.Int("productid");
			JsonElement p = Row("shoptable", r => r[1].GetInt32() == id && r[0].GetInt32() == 1);
			string order = c.Get("ordernumber");
			if (c.Get("token").Length == 0 || order.Length == 0 || !State.Orders.Add(order)) return Answer(3, "msg", "the order is not valid");
			Give(c.User, User.Crystal, p[2].GetInt32());
			return Ok("items", ItemList(c.User));
		}

		/// <summary>coupontable: code, expiry, uses in all, phone needed, items. Answers use 0 (with the items),
		/// 1 used by this user, 2 expired, 3 used up, 4 phone not verified, 5 no such code.</summary>
		[Path("/stum/coupon.php")]
		Dictionary<string, object> Coupon(Call c)
		{
			User u = c.User;
			string code = c.Get("couponid");
			JsonElement cp = State.Table("coupontable").EnumerateArray().FirstOrDefault(r => r[0].GetString() == code);
			if (cp.ValueKind == JsonValueKind.Undefined) return Ok("use", 5);
			int use = u.Coupons.Contains(code) ? 1
				: DateTime.Parse(cp[1].GetString(), CultureInfo.InvariantCulture) < DateTime.Now ? 2
				: State.Users.Count(x => x.Coupons.Contains(code)) >= cp[2].GetInt32() ? 3
				: cp[3].GetInt32() == 1 && !u.PhoneVerified ? 4 : 0;
			if (use != 0) return Ok("use", use);
			u.Coupons.Add(code);
			foreach (JsonElement item in cp[4].EnumerateArray()) Give(u, item[0].GetInt32(), item[1].GetInt32());
			return Ok("use", 0, "items", ItemList(u));
		}

		/// <summary>status 0 with the code's owner, 1 the user has a recommender, 2 the user's own code, 3 no such code.</summary>
		[Path("/stum/recommander_request.php")]
		Dictionary<string, object> RecommanderRequest(Call c)
		{
			User u = c.User;
			User owner = State.Users.Find(x => x.RecommendCode == c.Get("key"));
			int status = owner == null ? 3 : owner == u ? 2 : u.Recommender != 0 ? 1 : 0;
			return status == 0 ? Ok("status", 0, "recommander", new object[] { owner.Uid, owner.Nickname }) : Ok("status", status);
		}

		[Path("/stum/favorites_add.php")]
		Dictionary<string, object> FavoriteAdd(Call c)
		{
			int id = c.Int("musicid");
			if (!c.User.Favorites.Contains(id)) c.User.Favorites.Add(id);
			return Ok();
		}

		[Path("/stum/favorites_delete.php")]
		Dictionary<string, object> FavoriteDelete(Call c)
		{
			c.User.Favorites.Remove(c.Int("musicid"));
			return Ok();
		}

		/// <summary>Spends one energy, paid first, and the gold of the items (itemlist {"item":[{"id":"1001"}]});
		/// answers the energy, a new play key and the items.</summary>
		[Path("/stum/play.php")]
		Dictionary<string, object> Play(Call c)
		{
			User u = c.User;
			int price = 0;
			foreach (JsonElement item in JsonDocument.Parse(c.Get("itemlist")).RootElement.GetProperty("item").EnumerateArray())
			{
				int id = int.Parse(item.GetProperty("id").GetString());
				price += Row("itemtable", r => r[0].GetInt32() == id)[3].GetInt32();
			}
			u.Recharge(DateTime.Now);
			if (u.FreeEnergy + u.Item(User.Energy) == 0) return Answer(3, "msg", "no energy");
			if (u.Item(User.Gold) < price) return Answer(3, "msg", "not enough gold");
			if (u.Item(User.Energy) > 0) u.Items[User.Energy]--;
			else u.FreeEnergy--;
			u.Items[User.Gold] -= price;
			u.PlayKey = Guid.NewGuid().ToString("N");
			return Ok("user", new object[] { u.FreeEnergy, u.NextCharge, u.FullCharge, u.PlayKey }, "items", ItemList(u));
		}

		object[] SkillStatus(User u)
		{
			return new object[] { u.SkillPoint, State.SkillBonus(u, "GOLD_BONUS"), State.SkillBonus(u, "EXP_BONUS"), State.SkillBonus(u, "LIFE_BONUS"),
				State.SkillBonus(u, "LINE_BONUS"), State.SkillBonus(u, "STIME_BONUS"), State.SkillBonus(u, "CHARGE_BONUS") };
		}

		/// <summary>The next level of a skill for its points (skilltable: skill, level, -, bonus, points, -, reset price).</summary>
		[Path("/stum/skillup.php")]
		Dictionary<string, object> SkillUp(Call c)
		{
			User u = c.User;
			string skill = SkillNames.ElementAtOrDefault(c.Int("skillid"));
			int level = c.Int("skilllevel");
			JsonElement row = Row("skilltable", r => r[0].GetString() == skill && r[1].GetInt32() == level);
			if (level != u.Skills.GetValueOrDefault(skill) + 1 || u.SkillPoint < row[4].GetInt32()) return Answer(3, "msg", "the skill can't go up");
			u.SkillPoint -= row[4].GetInt32();
			u.Skills[skill] = level;
			return Ok("user", SkillStatus(u), "skills", u.Skills.Select(p => (object)new object[] { p.Key, p.Value }).ToArray());
		}

		/// <summary>Resets every skill for the reset prices of their levels in gold, giving back the points spent.</summary>
		[Path("/stum/skillinit.php")]
		Dictionary<string, object> SkillInit(Call c)
		{
			User u = c.User;
			int price = 0, points = 0;
			foreach (JsonElement r in State.Table("skilltable").EnumerateArray())
			{
				int level = u.Skills.GetValueOrDefault(r[0].GetString());
				if (r[1].GetInt32() == level) price += r[6].GetInt32();
				if (r[1].GetInt32() <= level) points += r[4].GetInt32();
			}
			if (u.Item(User.Gold) < price) return Answer(3, "msg", "not enough gold");
			u.Items[User.Gold] -= price;
			u.SkillPoint += points;
			u.Skills.Clear();
			return Ok("user", SkillStatus(u), "items", ItemList(u));
		}
	}
}
