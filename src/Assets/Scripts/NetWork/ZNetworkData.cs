/*
 * Keeps client-side data that the server sends. ZPlayer.SetPlayerInfo reads a parsed JSON reply in
 * a fixed order: it resets player defaults, reads the user row, music records, items, favorites
 * and skills, and then clears and reloads the shop, play-item, skill, sale and attendance tables.
 * ZAttendTable, ZMailBox, ZNoticeBox, ZPlayItem and ZSaleTable each keep one static dictionary,
 * and their Add overwrites an existing key. Mail and notice entries carry an unread flag. That
 * flag is restored from a comma-separated id list saved in PlayerPrefs under a key built from
 * ZGameApp.UserID, and the read-marking calls rewrite that list. ZRecommendMusic groups music
 * entries under recommendation ids and sorts both levels.
 */
using System;
using System.Text;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

/// <summary>
/// One recommendation group: an id, a display name, a date string and its music entries. The static
/// recommnedList holds every group registered through Add.
/// </summary>
public class ZRecommendMusic
{
    public int id;
    public string name;
    public string date;
    public bool opened;
    /// <summary>
    /// Filled by AddMusic and put in title order only when Sort runs.
    /// </summary>
    public List<ZMusicData> musicList = new List<ZMusicData>();

    /// <summary>
    /// Shared by all instances: Add appends to it, Find scans it linearly and Sort reorders it.
    /// </summary>
    public static List<ZRecommendMusic> recommnedList = new List<ZRecommendMusic>();

    /// <summary>
    /// Comparison delegate for List.Sort. string.CompareTo is culture-sensitive, so group order can
    /// depend on the device locale, and a null name on the first argument throws.
    /// </summary>
    public static int CompareByName(ZRecommendMusic o1, ZRecommendMusic o2)
    {
        return o1.name.CompareTo(o2.name);
    }
    
    static public void Clear()
    {
        recommnedList.Clear();
    }

    /// <summary>
    /// Linear scan that returns the first group whose id matches, or null when none does.
    /// </summary>
    public static ZRecommendMusic Find(int recommendID)
    {
        foreach (ZRecommendMusic recommend in recommnedList)
        {
            if (recommend.id == recommendID)
                return recommend;
        }
        return null;
    }

    /// <summary>
    /// A duplicate id is rejected with an error log instead of replacing the stored group, so the
    /// first registration for an id wins.
    /// </summary>
    static public void Add(int _id, string _name, string _date)
    {
        if (Find(_id) != null)
        {
            Debug.LogError("Recommend ID is duplicate");
        }
        else
        {
            ZRecommendMusic recommend = new ZRecommendMusic();
            recommend.id = _id;
            recommend.name = _name;
            recommend.date = _date;

            recommnedList.Add(recommend);
        }

    }
    
    /// <summary>
    /// Appends an entry to an existing group. The Contains check stops the same entry from being
    /// listed twice, and an unknown group id only logs an error.
    /// </summary>
    static public void AddMusic(int _id, ZMusicData data)
    {
        ZRecommendMusic recommend = Find(_id);
        if (recommend != null)
        {
            if (!recommend.musicList.Contains(data))
                recommend.musicList.Add(data);
        }
        else
        {
            Debug.LogError("can't found recommendID : " + _id);
        }

    }

    /// <summary>
    /// Sorts each group's music by ZMusicData.CompareByTitle, then sorts the groups by name. Call
    /// it after all Add and AddMusic calls, because later additions are appended out of order.
    /// </summary>
    static public void Sort()
    {
        foreach (ZRecommendMusic recommend in recommnedList)
        {
            recommend.musicList.Sort(ZMusicData.CompareByTitle);
        }

        recommnedList.Sort(CompareByName);
    }
}

/// <summary>
/// Attendance reward row holding an item id and a quantity, stored by row id in a static dictionary
/// that SetPlayerInfo clears and refills.
/// </summary>
public class ZAttendTable
{
    public int itemID;
    public int quantity;

    static Dictionary<int, ZAttendTable> s_dataDic = new Dictionary<int, ZAttendTable>();

    public static void Clear()
    {
        s_dataDic.Clear();
    }

    /// <summary>
    /// Overwrites an existing id instead of throwing, as Dictionary.Add would.
    /// </summary>
    public static void Add(int id,ZAttendTable item)
    {
        if (s_dataDic.ContainsKey(id))
            s_dataDic[id] = item;
        else
            s_dataDic.Add(id, item);
    }

    public static ZAttendTable Find(int id)
    {
        if (s_dataDic.ContainsKey(id))
            return s_dataDic[id];
        return null;
    }

    /// <summary>
    /// Returns a struct enumerator over the live dictionary. Calling Add, Clear or Remove during
    /// enumeration makes the next MoveNext throw InvalidOperationException.
    /// </summary>
    public static Dictionary<int, ZAttendTable>.Enumerator GetEnumerator()
    {
        return s_dataDic.GetEnumerator();
    }
}

/// <summary>
/// Mail entry with its sender, outcome and attached item. Read state lives in m_bNewMail and is
/// persisted per user through PlayerPrefs.
/// </summary>
public class ZMailBox
{
    public int id;
    public int type;
    public string sendName;
    public int outcome;
    public int itemID;
    public int itemCount;
    public string expireData;
    
    /// <summary>
    /// Starts true. Only Add, when the id is in the saved list, and SetAllRead clear it.
    /// </summary>
    bool m_bNewMail = true;
    public bool isNewMail
    {
        get { return m_bNewMail; }
    }

    static Dictionary<int, ZMailBox> s_dataDic = new Dictionary<int, ZMailBox>();

    public static void Clear()
    {
        s_dataDic.Clear();
    }

    /// <summary>
    /// Stores the entry, then scans the saved comma-separated id list and marks the entry read if
    /// its id appears there. Example: saved "3,7," and id 7. Split gives "3", "7" and an empty
    /// piece; the empty piece is skipped, and the match clears the flag.
    /// </summary>
    public static void Add(int id, ZMailBox item)
    {
        if (s_dataDic.ContainsKey(id))
            s_dataDic[id] = item;
        else
            s_dataDic.Add(id, item);

        // 읽은 메일 체크
        string key = ZGameApp.UserID + "_MailBox";
        // When the key is missing, the empty default skips the scan and the entry stays unread.
        string temp = PlayerPrefs.GetString(key, string.Empty);
        if (!string.IsNullOrEmpty(temp))
        {
            string[] array = temp.Split(',');
            foreach (string s in array)
            {
                if (!string.IsNullOrEmpty(s))
                {
                    // A piece that is not a number makes int.Parse throw FormatException out of
                    // Add.
                    int _id = int.Parse(s);
                    if (id == _id)
                    {
                        item.m_bNewMail = false;
                    }
                }
            }
        }
    }

    public static ZMailBox Find(int id)
    {
        if (s_dataDic.ContainsKey(id))
            return s_dataDic[id];
        return null;
    }

    public static Dictionary<int, ZMailBox>.Enumerator GetEnumerator()
    {
        return s_dataDic.GetEnumerator();
    }

    /// <summary>
    /// Leaves the saved read list unchanged. A removed id stays there until SetAllRead rewrites the
    /// list from the current entries.
    /// </summary>
    public static void Remove(int id)
    {
        if (s_dataDic.ContainsKey(id))
            s_dataDic.Remove(id);
    }

    /// <summary>
    /// Marks every stored mail read, then overwrites the saved list with every current id, each
    /// followed by a comma. Example: ids 3 and 7 give "3,7," in dictionary enumeration order. Ids
    /// saved earlier but no longer stored drop out of the list.
    /// </summary>
    public static void SetAllRead()
    {
        foreach (KeyValuePair<int, ZMailBox> pair in s_dataDic)
        {
            pair.Value.m_bNewMail = false;
        }
        string temp = string.Empty;
        foreach (KeyValuePair<int, ZMailBox> pair in s_dataDic)
        {
            temp += (pair.Value.id.ToString() + ",");
        }
        string key = ZGameApp.UserID + "_MailBox";
        PlayerPrefs.SetString(key, temp);
    }

    /// <summary>
    /// Counts the entries whose flag is still set; an empty box gives 0.
    /// </summary>
    public static int GetNewCount()
    {
        int count = 0;
        foreach (KeyValuePair<int, ZMailBox> pair in s_dataDic)
        {
            if (pair.Value.isNewMail)
                count++;
        }

        return count;
    }
}

/// <summary>
/// Notice entry that follows the same read-tracking pattern as ZMailBox, under its own "_NoticeBox"
/// key, and also offers per-entry SetRead.
/// </summary>
public class ZNoticeBox
{
    public int id;
    public string title;
    public string postDate;

    bool m_bNewMail = true;
    public bool isNewMail
    {
        get { return m_bNewMail; }
    }

    static Dictionary<int, ZNoticeBox> s_dataDic = new Dictionary<int, ZNoticeBox>();

    public static void Clear()
    {
        s_dataDic.Clear();
    }

    /// <summary>
    /// Restores the read flag exactly as ZMailBox.Add does, but against the notice key.
    /// </summary>
    public static void Add(int id, ZNoticeBox item)
    {
        if (s_dataDic.ContainsKey(id))
            s_dataDic[id] = item;
        else
            s_dataDic.Add(id, item);

        // 읽은 메일 체크
        string key = ZGameApp.UserID + "_NoticeBox";
        string temp = PlayerPrefs.GetString(key, string.Empty);
        if (!string.IsNullOrEmpty(temp))
        {
            string[] array = temp.Split(',');
            foreach (string s in array)
            {
                if (!string.IsNullOrEmpty(s))
                {
                    int _id = int.Parse(s);
                    if (id == _id)
                    {
                        item.m_bNewMail = false;
                    }
                }
            }
        }
    }

    public static ZNoticeBox Find(int id)
    {
        if (s_dataDic.ContainsKey(id))
            return s_dataDic[id];
        return null;
    }

    public static Dictionary<int, ZNoticeBox>.Enumerator GetEnumerator()
    {
        return s_dataDic.GetEnumerator();
    }

    public static void Remove(int id)
    {
        if (s_dataDic.ContainsKey(id))
            s_dataDic.Remove(id);
    }

    /// <summary>
    /// Clears one entry's flag (an unknown id is ignored), then rebuilds the saved list from every
    /// entry that is read now. The list is rebuilt rather than appended. Example: entry 1 already
    /// read and SetRead(2) save "1,2," in enumeration order.
    /// </summary>
    public static void SetRead(int id)
    {
        if (s_dataDic.ContainsKey(id))
            s_dataDic[id].m_bNewMail = false;
        string temp = string.Empty;
        foreach (KeyValuePair<int, ZNoticeBox> pair in s_dataDic)
        {
            if(!pair.Value.isNewMail)
                temp += (pair.Value.id.ToString() + ",");
        }
        string key = ZGameApp.UserID + "_NoticeBox";
        PlayerPrefs.SetString(key, temp);
    }

    public static void SetAllRead()
    {
        foreach (KeyValuePair<int, ZNoticeBox> pair in s_dataDic)
        {
            pair.Value.m_bNewMail = false;
        }
        string temp = string.Empty;
        foreach (KeyValuePair<int, ZNoticeBox> pair in s_dataDic)
        {
            temp += (pair.Value.id.ToString() + ",");
        }
        string key = ZGameApp.UserID + "_NoticeBox";
        PlayerPrefs.SetString(key, temp);
    }

    public static int GetNewCount()
    {
        int count = 0;
        foreach (KeyValuePair<int, ZNoticeBox> pair in s_dataDic)
        {
            if (pair.Value.isNewMail)
                count++;
        }

        return count;
    }
}

/// <summary>
/// Play-item definition keyed by ITEM_ID. InitPlayItemTable fills its text and icon fields, and
/// SetPlayerInfo later sets price and saleID from the server's item table.
/// </summary>
public class ZPlayItem
{
    public ITEM_ID itemID;
    public string name;
    public string desc;
    public string effect;
    public int price;
    public string iconName;
    public int saleID;

    static Dictionary<ITEM_ID, ZPlayItem> s_itemDic = new Dictionary<ITEM_ID, ZPlayItem>();

    public static void Clear()
    {
        s_itemDic.Clear();
    }

    /// <summary>
    /// Keyed by the item's own itemID, so a later item with the same id replaces the earlier one.
    /// </summary>
    public static void Add(ZPlayItem item)
    {
        if (s_itemDic.ContainsKey(item.itemID))
            s_itemDic[item.itemID] = item;
        else
            s_itemDic.Add(item.itemID, item);
    }

    public static ZPlayItem Find(ITEM_ID itemID)
    {
        if (s_itemDic.ContainsKey(itemID))
            return s_itemDic[itemID];
        return null;
    }

    public static Dictionary<ITEM_ID, ZPlayItem>.Enumerator GetEnumerator()
    {
        return s_itemDic.GetEnumerator();
    }
}

/// <summary>
/// State of the current user: currencies, energy, skills, items, friends and photos, rebuilt by
/// SetPlayerInfo from the server's player reply.
/// </summary>
public class ZPlayer : IDisposable
{
    /// <summary>
    /// Item ids that AddItem and GetItem route to the crystal, gold and paid-energy properties
    /// instead of the items dictionary.
    /// </summary>
    public const int ITEM_CRYSTAL = 1;
    public const int ITEM_GOLD = 2;
    public const int ITEM_ENERGY = 3;

    int m_gold = 0;
    int m_crystal = 0;
    
    int m_paidEnergy = 0;
    int m_freeEnergy = 0;
	/// <summary>
	/// Set by SetChargeTime. GetRemainTime counts down to it, and SetFullTime checks it before
	/// touching notifications.
	/// </summary>
	private DateTime nextTime;
	
    /// <summary>
    /// Parsed by SetFullTime and used to compute the delay of the energy notification.
    /// </summary>
    private DateTime fullTime;

    private int m_skillPoint = 0;
    private int m_paidSkillPoint = 0;

    public int uid;
    public string userName;
    public int level;
    public float exp;
    /// <summary>
    /// GetRemainTime shows a countdown only while freeEnergy is below this value.
    /// </summary>
    public int freeSlotCount = 5;

    public bool isEmailVerify;
    public bool isPhoneVerify;
    public int goldBonus;
    public int expBonus;
    public int lifeBonus;
    public int lineBonus;
    public int stumtimeBonus;
    public int chargeBonus;

    public Texture mainPhoto;
    /// <summary>
    /// Four photo slots. Dispose destroys the textures and nulls the slots; SetPlayerInfo only
    /// nulls the slots.
    /// </summary>
    public Texture[] userPhoto = new Texture[4];

    /// <summary>
    /// Counts for every item id other than the three routed constants above.
    /// </summary>
    public Dictionary<int, int> items = new Dictionary<int, int>();
    public List<int> friends = new List<int>();

    /// <summary>
    /// Fixed offset added to each value stored through the properties below and subtracted on read,
    /// so the backing fields never hold the plain number. Example: gold = 50 stores 112408 in
    /// m_gold, and reading gold returns 50. The backing fields start at 0, so each property must be
    /// set once before its getter means anything; SetPlayerInfo sets all six.
    /// </summary>
    static int enc_code = 112358;
    public int freeEnergy
    {
        get { return m_freeEnergy - enc_code; }
        set { m_freeEnergy = value + enc_code; }
    }

    public int paidEnergy
    {
        get { return m_paidEnergy - enc_code; }
        set { m_paidEnergy = value + enc_code; }
    }

    public int crystal
    {
        get { return m_crystal - enc_code; }
        set { m_crystal = value + enc_code; }
    }
    
    public int gold
    {
        get { return m_gold - enc_code; }
        set { m_gold = value + enc_code; }
    }

    public int skillpoint
    {
        get { return m_skillPoint - enc_code; }
        set { m_skillPoint = value + enc_code; }
    }

    public int paidSkillPoint
    {
        get { return m_paidSkillPoint - enc_code; }
        set { m_paidSkillPoint = value + enc_code; }
    }

    private Dictionary<SKILL_ID, int> skills = new Dictionary<SKILL_ID, int>();

    public ZPlayer()
	{
	}

    /// <summary>
    /// Destroys the Unity textures held for the main photo and each user photo slot.
    /// </summary>
    public void Dispose()
    {
        // image memory delete
        if (mainPhoto != null)
        {
            UnityEngine.Object.Destroy(mainPhoto);
        }

        for (int i = 0; i < userPhoto.Length; i++)
        {
            if (userPhoto[i] != null)
            {
                UnityEngine.Object.Destroy(userPhoto[i]);
            }
            userPhoto[i] = null;
        }
    }
 
    /// <summary>
    /// Gives the minutes and seconds left until nextTime while free energy is below freeSlotCount,
    /// and 0:00 otherwise. A nextTime already past also gives 0:00. Example: 3 min 20 s left gives
    /// min = 3 and sec = 20, from the TimeSpan components.
    /// </summary>
    public void GetRemainTime(out int min,out int sec)
	{
        if (freeEnergy < freeSlotCount)
        {
	        TimeSpan remainTime = nextTime - DateTime.Now;
	        if (remainTime > TimeSpan.Zero)
	        {
	            min = remainTime.Minutes;
	            sec = remainTime.Seconds;
	        }
	        else
	        {
	            min = 0;
	            sec = 0;
	        }
        }
        else
        {
            min = 0;
            sec = 0;
        }
    }

    /// <summary>
    /// Parses only when the phone is verified and the string is non-empty; otherwise it returns
    /// true and leaves nextTime unchanged. Returns false when the parsed time is already past
    /// (nextTime is still assigned) or when DateTime.Parse throws FormatException, which is logged.
    /// </summary>
    public bool SetChargeTime(string s)
    {
		if (isPhoneVerify && !string.IsNullOrEmpty(s))
		{
			try {
				// DateTime.Parse uses the current culture, so the string must be in a format that
				// the device culture accepts.
				nextTime = DateTime.Parse(s);
				if (nextTime < DateTime.Now) 
				{
					return false;
				}
			}
			catch (FormatException e)
			{
				Debug.LogException(e);
				return false;
			}
		}
        return true;
    }

    /// <summary>
    /// Uses the same gate as SetChargeTime. It parses fullTime and, while nextTime is still ahead,
    /// either replaces the pending energy notification or cancels it, depending on
    /// ZGameApp.bPushAlram. The notification id lives in PlayerPrefs under
    /// "&lt;UserID&gt;_EnergyNotifyID", where -1 means none is pending.
    /// </summary>
    public void SetFullTime(string s)
    {
		if (isPhoneVerify && !string.IsNullOrEmpty(s))
        {
            string key = ZGameApp.UserID + "_EnergyNotifyID";
            try
            {
                fullTime = DateTime.Parse(s);
                if (nextTime > DateTime.Now)
                {
                    if (ZGameApp.bPushAlram)
                    {
                        // Cancels the previous notification before scheduling, so at most one
                        // stays pending per user key.
                        int notifyID = PlayerPrefs.GetInt(key, -1);
                        if (notifyID != -1)
                            ZNativeSDK.CancelNotification(notifyID);

                        TimeSpan remainTime = fullTime - DateTime.Now;
                        // The delay is whole seconds until fullTime, truncated by the cast; 90.7 s
                        // left gives 90.
                        notifyID = ZNativeSDK.EnergyChargeNotification((long)remainTime.TotalSeconds);
                        PlayerPrefs.SetInt(key, notifyID);
                    }
                    else
                    {
                        int notifyID = PlayerPrefs.GetInt(key, -1);
                        if (notifyID != -1)
                        {
                            ZNativeSDK.CancelNotification(notifyID);
                            // Resets the key to -1 so a later call does not cancel the same id
                            // again.
                            PlayerPrefs.SetInt(key, -1);
                        }
                    }
                }
            }
            catch (FormatException e)
            {
                Debug.LogException(e);
            }            
        }
    }

    /// <summary>
    /// Sets the level rather than adding to it; an existing entry is overwritten.
    /// </summary>
    public void AddSkill(SKILL_ID id, int level)
    {
        if (skills.ContainsKey(id))
            skills[id] = level;
        else
            skills.Add(id, level);
    }

    /// <summary>
    /// Returns 0 for a skill never added. SkillReset seeds five skills at level 0.
    /// </summary>
    public int GetSkillLevel(SKILL_ID id)
    {
        if (skills.ContainsKey(id))
            return skills[id];
        else
            return 0;
    }

    /// <summary>
    /// Sums the resetPrice of the ZSkill row matching each owned skill's id and current level.
    /// Skills with no matching row add nothing.
    /// </summary>
    public int GetSkillResetCost()
    {
        int sum = 0;
        Dictionary<SKILL_ID, int>.Enumerator em = skills.GetEnumerator();
        while (em.MoveNext())
        {
            ZSkill skill = ZSkill.Find(em.Current.Key, em.Current.Value);
            if (skill != null)
                sum += skill.resetPrice;
        }

        return sum;
    }

    /// <summary>
    /// Zeroes the three routed currencies and empties items; free energy and skill points are left
    /// unchanged.
    /// </summary>
    public void ItemReset()
    {
        paidEnergy = 0;
        crystal = 0;
        gold = 0;
        items.Clear();
    }

    /// <summary>
    /// Sets the count rather than adding to it. The three special ids overwrite their property, and
    /// any other id overwrites or creates its items entry. Example: AddItem(2, 300) makes gold 300.
    /// </summary>
    public void AddItem(int id, int count)
    {
        switch (id)
        {
            case ITEM_CRYSTAL:
                {
                    crystal = count;
                    break;
                }
            case ITEM_GOLD:
                {
                    gold = count;
                    break;
                }
            case ITEM_ENERGY:
                {
                    paidEnergy = count;
                    break;
                }
            default:
                {
                    if (items.ContainsKey(id))
                        items[id] = count;
                    else
                        items.Add(id, count);
                    break;
                }
        }
    }

    /// <summary>
    /// Uses the same routing as AddItem; an id that was never set returns 0.
    /// </summary>
    public int GetItem(int id)
    {
        switch (id)
        {
            case ITEM_CRYSTAL:
                {
                    return crystal;
                }
            case ITEM_GOLD:
                {
                    return gold;
                }
            case ITEM_ENERGY:
                {
                    return paidEnergy;
                }
        }

        if (items.ContainsKey(id))
            return items[id];
        return 0;
    }

    /// <summary>
    /// Rebuilds player state and the global tables from arrays under user, records, items,
    /// favorites, skills, shoptable, itemtable, skilltable, saletable and attendtable. Columns are
    /// read by position, so the server's column order must match these indices. Returns false on an
    /// unknown play item, an ArgumentException or a KeyNotFoundException, leaving the state partly
    /// loaded. Other exceptions, such as FormatException from int.Parse, propagate to the caller.
    /// </summary>
    public bool SetPlayerInfo(JsonData data)
    {
        // Default Data Set
        gold = 0;
        crystal = 0;
        paidEnergy = 0;
        skillpoint = 0;
        paidSkillPoint = 0;
        isEmailVerify = false;
        isPhoneVerify = false;

        // Runs after the zeroing above. SkillReset also reseeds the five default skills at level
        // 0.
        ItemReset();
        SkillReset();
        friends.Clear();

        for (int i = 0; i < 4; i++)
        {
            userPhoto[i] = null;
        }

        try
        {
            userName = data["user"][0].ToString();
            uid = int.Parse(data["user"][1].ToString());
            level = int.Parse(data["user"][2].ToString());
            skillpoint = int.Parse(data["user"][3].ToString());
            paidSkillPoint = int.Parse(data["user"][4].ToString());
            goldBonus = int.Parse(data["user"][5].ToString());
            expBonus = int.Parse(data["user"][6].ToString());
            lifeBonus = int.Parse(data["user"][7].ToString());
            lineBonus = int.Parse(data["user"][8].ToString());
            stumtimeBonus = int.Parse(data["user"][9].ToString());
            chargeBonus = int.Parse(data["user"][10].ToString());
            // The value is divided by 100, so 4550 becomes 45.5.
            exp = float.Parse(data["user"][11].ToString()) / 100.0f;
            // Only 1 counts as verified; any other number gives false.
            isEmailVerify = int.Parse(data["user"][12].ToString()) == 1 ? true : false;
            isPhoneVerify = int.Parse(data["user"][13].ToString()) == 1 ? true : false;
			// isPhoneVerify is already set at this point, which matters because SetChargeTime and
			// SetFullTime both do nothing when it is false.
			freeEnergy = int.Parse(data["user"][14].ToString());			
            if( data["user"][15] != null)
                SetChargeTime(data["user"][15].ToString());
			
            // Read after index 15 because SetFullTime compares against the nextTime that
            // SetChargeTime has just set.
            if (data["user"][16] != null)
            SetFullTime(data["user"][16].ToString());
            
            // 선호도
            foreach (ZMusicData musicData in ZMusicDB.MusicList)
            {
                // Resets every song's favorite flag and record, so songs missing from records and
                // favorites end up at defaults.
                musicData.isFavor = false;
                musicData.totalScore = 0;
                musicData.rank = StumRank.NONE;
                musicData.totalPlayCount = 0;
            }

            for (int i = 0; i < data["records"].Count; i++)
            {
                int musicID = int.Parse(data["records"][i][0].ToString());
                int score = int.Parse(data["records"][i][1].ToString());
                string rank = data["records"][i][2].ToString();
                int playCount = int.Parse(data["records"][i][3].ToString());
                ZMusicDB.SetTotalMusicRecord(musicID, score, rank, playCount);
            }

            for (int i = 0; i < data["items"].Count; i++)
            {
                // Routed through AddItem, so ids 1 to 3 set currencies and any other id fills the
                // items dictionary.
                ZGameApp.Player.AddItem(int.Parse(data["items"][i][0].ToString()), int.Parse(data["items"][i][1].ToString()));
            }

            for (int i = 0; i < data["favorites"].Count; i++)
            {
                int musicID = int.Parse(data["favorites"][i].ToString());
                ZMusicData mudata = ZMusicDB.FindMusicData(musicID);
                if (mudata != null)
                {
                    mudata.isFavor = true;
                }
                else
                {
                    Debug.Log("favorite music can't found : " + musicID);
                }
            }

            for (int i = 0; i < data["skills"].Count; i++)
            {
                SKILL_ID skillID = SKILL_ID.NONE;
                // Skill ids arrive as enum text. An unknown name makes Enum.Parse throw
                // ArgumentException, which ends the whole load with false.
                skillID = (SKILL_ID)System.Enum.Parse(typeof(SKILL_ID), data["skills"][i][0].ToString());
                if (skillID != SKILL_ID.NONE)
                {
                    AddSkill(skillID, int.Parse(data["skills"][i][1].ToString()));
                }
                else
                {
                    Debug.LogWarning("Invalid skill id");
                }
            }

            // shoptable 초기화
            ZShopItem.Clear();
            // shoptable 로드
            for (int i = 0; i < data["shoptable"].Count; i++)
            {
                // Shop rows are read from columns 0 to 8. The dollar price is parsed with the
                // invariant culture, so a decimal point works whatever the device locale.
                ZShopItem item = new ZShopItem();
                item.category = int.Parse(data["shoptable"][i][0].ToString());
                item.productID = int.Parse(data["shoptable"][i][1].ToString());
                item.quantity = int.Parse(data["shoptable"][i][2].ToString());
                item.priceWon = int.Parse(data["shoptable"][i][3].ToString());
                item.priceDollar = float.Parse(data["shoptable"][i][4].ToString(), System.Globalization.CultureInfo.InvariantCulture);
                item.priceCrystal = int.Parse(data["shoptable"][i][5].ToString());
                item.priceGold = int.Parse(data["shoptable"][i][6].ToString());
                item.itemID = int.Parse(data["shoptable"][i][7].ToString());
                item.saleID = int.Parse(data["shoptable"][i][8].ToString());
                ZShopItem.Add(item);
            }

            // Play item 가격 로드
            InitPlayItemTable();
            // Running total of the priced play items, which becomes the BUYALL price after the
            // loop. Example: rows priced 100, 200 and 300 give BUYALL a price of 600. The REPLAY
            // row only sets ZGameApp.ReplayCost and is left out of the total.
            int price = 0;
            for (int i = 0; i < data["itemtable"].Count; i++)
            {
                ITEM_ID itemID = ITEM_ID.NONE;
                // Column 1 holds the enum name, column 3 the price and column 4 the sale id.
                itemID = (ITEM_ID)Enum.Parse(typeof(ITEM_ID), data["itemtable"][i][1].ToString());
                if (itemID == ITEM_ID.REPLAY)
                {
                    ZGameApp.ReplayCost = int.Parse(data["itemtable"][i][3].ToString());
                }
                else
                {
                    ZPlayItem playItem = ZPlayItem.Find(itemID);
                    if (playItem != null)
                    {
                        playItem.price = int.Parse(data["itemtable"][i][3].ToString());
                        playItem.saleID = int.Parse(data["itemtable"][i][4].ToString());
                        price += playItem.price;
                    }
                    else
                    {
                        Debug.LogError("Can't found playitme : " + data["itemtable"][i][1].ToString());
                        // A row naming an item that InitPlayItemTable did not create stops the
                        // load here, before the skill, sale and attendance tables are rebuilt.
                        return false;
                    }
                }
            }

            ZPlayItem buyAllItem = ZPlayItem.Find(ITEM_ID.BUYALL);
            if (buyAllItem != null)
                buyAllItem.price = price;

            // 스킬 가격 로드
            ZSkill.Clear();
            for (int i = 0; i < data["skilltable"].Count; i++)
            {
                SKILL_ID skillID = SKILL_ID.NONE;
                // Skill rows are read from columns 0, 1, 3, 4 and 6 only.
                skillID = (SKILL_ID)Enum.Parse(typeof(SKILL_ID), data["skilltable"][i][0].ToString());
                if (skillID != SKILL_ID.NONE)
                {
                    ZSkill skill = new ZSkill();
                    skill.id = skillID;
                    skill.level = int.Parse(data["skilltable"][i][1].ToString());
                    skill.bonus = int.Parse(data["skilltable"][i][3].ToString());
                    skill.needPoint = int.Parse(data["skilltable"][i][4].ToString());
                    skill.resetPrice = int.Parse(data["skilltable"][i][6].ToString());
                    ZSkill.Add(skill);
                }
                else
                {
                    Debug.LogWarning("Invalid skill id");
                }
            }

            // 세일 정보 로드
            ZSaleTable.Clear();
            for (int i = 0; i < data["saletable"].Count; i++)
            {
                // A repeated sale id keeps the last row, because ZSaleTable.Add overwrites.
                int saleID = int.Parse(data["saletable"][i][0].ToString());
                ZSaleTable sale = new ZSaleTable();
                sale.saleName = data["saletable"][i][1].ToString();
                sale.quantity = int.Parse(data["saletable"][i][2].ToString());

                ZSaleTable.Add(saleID, sale);
            }

            // 출석부 정보 로드
            ZAttendTable.Clear();
            for (int i = 0; i < data["attendtable"].Count; i++)
            {
                // Keyed by column 0; a repeated id keeps the last row.
                int id = int.Parse(data["attendtable"][i][0].ToString());
                ZAttendTable attend = new ZAttendTable();
                attend.itemID = int.Parse(data["attendtable"][i][1].ToString());
                attend.quantity = int.Parse(data["attendtable"][i][2].ToString());
                ZAttendTable.Add(id, attend);
            }
        }
        catch (ArgumentException e)
        {
            Debug.LogException(e);
            return false;
        }
        catch (KeyNotFoundException e)
        {
            Debug.LogException(e);
            return false;
        }
        return true;
    }
    #region friend
    /// <summary>
    /// Skips the player's own uid and any duplicate, so the list holds unique ids.
    /// </summary>
    public void AddFriend(int uid)
    {
        if (uid != this.uid && !friends.Contains(uid))
        {
            friends.Add(uid);
        }
    }

    public int GetFriendCount()
    {
        return friends.Count;
    }

    /// <summary>
    /// Removes the first match, which is the only one because AddFriend keeps the ids unique.
    /// </summary>
    public void RemoveFriend(int uid)
    {
        if (friends.Contains(uid))
            friends.Remove(uid);
    }
    
    public void ResetFriend()
    {
        friends.Clear();    
    }

    public bool isFriend(int uid)
    {
        return friends.Contains(uid);
    }
    #endregion

    /// <summary>
    /// Looks up the ZSkill row for the skill's current level. Returns 0 when the skill is not owned
    /// or when no row matches that level.
    /// </summary>
    public int GetSkillBonus(SKILL_ID skill_id)
    {
        if (skills.ContainsKey(skill_id))
        {
            int level = skills[skill_id];
            ZSkill skill = ZSkill.Find(skill_id, level);
            if (skill != null)
                return skill.bonus;
        }

        return 0;
    }

    /// <summary>
    /// Seeds the five bonus skills at level 0 so that GetSkillBonus and GetSkillResetCost treat
    /// them as owned. SetPlayerInfo then overwrites their levels from the skills array.
    /// </summary>
    public void SkillReset()
    {
        skills.Clear();

        skills.Add(SKILL_ID.GOLD_BONUS, 0);
        skills.Add(SKILL_ID.EXP_BONUS, 0);
        skills.Add(SKILL_ID.LINE_BONUS, 0);
        skills.Add(SKILL_ID.LIFE_BONUS, 0);
        skills.Add(SKILL_ID.STIME_BONUS, 0);
    }

    /// <summary>
    /// Recreates the nine play items with fixed display text, icon names and price 0. SetPlayerInfo
    /// then fills in prices and sale ids, and BUYALL's price becomes the sum of the priced rows.
    /// </summary>
    private void InitPlayItemTable()
    {
        ZPlayItem.Clear();

        ZPlayItem item = new ZPlayItem();
        item.itemID = ITEM_ID.STUMSTARTER;
        item.name = "스텀타임 스타터";
        item.effect = "효과 : 스텀타임 x8 로 시작";
        item.desc = "게임 시작시 x8 스텀타임을 한번 사용할 수 있는 아이템 입니다.";
        item.price = 0;
        item.iconName = "icon_StumStarter";
        ZPlayItem.Add(item);

        item = new ZPlayItem();
        item.itemID = ITEM_ID.STUMCHARGE;
        item.name = "스텀타임 차져";
        item.effect = "효과 : 스텀게이지 차지 10% 증가";
        item.desc = "스텀타임 게이지를 10% 빨리 채워 주는 아이템 입니다. ";
        item.price = 0;
        item.iconName = "icon_StumCharge";
        ZPlayItem.Add(item);

        item = new ZPlayItem();
        item.itemID = ITEM_ID.DOUBLESTUM;
        item.name = "더블 스텀타임";
        item.effect = "효과 : STUM TIME 2배 증가";
        item.desc = "스텀타임 발동시 자신의 스텀타임 시간을 두배 늘려주는 아이템 입니다.";
        item.price = 0;
        item.iconName = "icon_DoubleStum";
        ZPlayItem.Add(item);

        item = new ZPlayItem();
        item.itemID = ITEM_ID.LUCKYLINE;
        item.name = "럭키 라인";
        item.effect = "효과 : 판정라인 10% 증가";
        item.desc = "게임 플레이 내내 판정라인이 10% 증가되어 더욱더 좋은 판정을 받을 수 있습니다.";
        item.price = 0;
        item.iconName = "icon_LuckyLine";
        ZPlayItem.Add(item);

        item = new ZPlayItem();
        item.itemID = ITEM_ID.LIFECAPSULE;
        item.name = "라이프캡슐";
        item.effect = "효과 : 생명력 캡슐 10개";
        item.desc = "생명력이 2배로 증가하여 좀 더 여유롭게 게임 플레이를 하실 수 있으며 남은 생명력은 점수에 반영됩니다.";
        item.price = 0;
        item.iconName = "icon_LifeCapsul";
        ZPlayItem.Add(item);

        item = new ZPlayItem();
        item.itemID = ITEM_ID.SHIELD;
        item.name = "보호막";
        item.effect = "효과 : 15초 동안 보호막 생성";
        item.desc = "게임중 사용하면 15초동안 판정등급이 한단계 향상되며, BAD 와 MISS 는 GOOD 으로 판정됩니다.";
        item.price = 0;
        item.iconName = "icon_Shield";
        ZPlayItem.Add(item);

        item = new ZPlayItem();
        item.itemID = ITEM_ID.REVIVE;
        item.name = "부활";
        item.effect = "효과 : 생명력이 0 이 되었을때 자동 부활";
        item.desc = "생명력이 0 이 되어 게임이 종료 되었을 때 1회에 한하여 모든 생명력이 회복되어 게임을 계속 진행할 수 있습니다.";
        item.price = 0;
        item.iconName = "icon_Revival";
        ZPlayItem.Add(item);

        item = new ZPlayItem();
        item.itemID = ITEM_ID.TIMEMACHINE;
        item.name = "타임머신";
        item.effect = "효과 : 15초 동안 느려짐";
        item.desc = "게임도중 사용하면 타임터널이 생성되어 15초 동안 음악과 노트의 속도가 전체적으로 50% 느려집니다. 플레이 도중 어려운 파트를 통과할 때 유용하게 사용할 수 있습니다.";
        item.price = 0;
        item.iconName = "icon_TimeMachine";
        ZPlayItem.Add(item);

        item = new ZPlayItem();
        item.itemID = ITEM_ID.BUYALL;
        item.name = "일괄구매";
        item.effect = string.Empty;
        item.desc = "모든 아이템을 구입합니다.";
        item.price = 0;
        item.iconName = "item_BuyAll";
        ZPlayItem.Add(item);
    }
}

/// <summary>
/// Sale entry with a name and a quantity, keyed by sale id and cleared and refilled by
/// SetPlayerInfo.
/// </summary>
public class ZSaleTable
{
    public string saleName;
    public int quantity;

    static Dictionary<int, ZSaleTable> s_dataDic = new Dictionary<int, ZSaleTable>();

    public static void Clear()
    {
        s_dataDic.Clear();
    }

    public static void Add(int id, ZSaleTable item)
    {
        if (s_dataDic.ContainsKey(id))
            s_dataDic[id] = item;
        else
            s_dataDic.Add(id, item);
    }

    public static ZSaleTable Find(int id)
    {
        if (s_dataDic.ContainsKey(id))
            return s_dataDic[id];
        return null;
    }

    public static Dictionary<int, ZSaleTable>.Enumerator GetEnumerator()
    {
        return s_dataDic.GetEnumerator();
    }
}
