/*
 * Records one play session's tuning values, player bonuses, results and per-note input times, and
 * turns them into a Base64 string and back. XPlaySaveData is filled from a ZGameMusic and a
 * ZPlayer when it is built, then takes scores and event times through its setters and Add methods.
 * Calling ToString writes every field with a BinaryWriter, passes the bytes through CLZF2.Compress
 * and encodes the result as Base64. XPlayLoadData reverses those steps in FromString, then exposes
 * the values through getters, GetData and the per-note time lookups. Both sides share the
 * protected fields of XPlayData, so the write sequence and the read sequence must match field for
 * field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class XPlayData
{
    /// <summary>
    /// ToString writes this value first, and FromString returns false for any string whose first
    /// Int32 differs from it. A string written with an older layout is rejected before any field is
    /// misread.
    /// </summary>
    public static int version = 5; // increase this variable when adding new fields.

    protected float m_greatTime = 0;
    protected float m_coolTime = 0;
    protected float m_goodTime = 0;
    protected float m_badTime = 0;
    protected float m_noteShowTime = 0;
    protected float m_noteDecideRatio = 0;
    protected float m_decideBonusRatio = 0;
    protected float m_itemShieldBonus = 0;
    protected float m_itemTimeMachineBonus = 0;
    protected float m_ItemDecideBonus = 0;
    protected float m_itemBoosterBonus = 0;
    protected float m_itemStumChargeBonus = 0;

    /// <summary>
    /// Filled only by SetItems on the save side and by FromString on the load side. It is handed to
    /// ZGameMusic.SetPlayItems by GetData.
    /// </summary>
    protected List<ITEM_ID> m_playItems = new List<ITEM_ID>();

    protected int m_greatScore = 0;
    protected int m_coolScore = 0;
    protected int m_goodScore = 0;
    protected int m_badScore = 0;
    protected int m_comboBonusScore = 0;
    protected int m_addNoteScore = 0;
    protected int m_maxLife = 0;
    protected float m_stumTimeDuration = 0;
    protected int m_stumChargeMax = 0;
    protected int m_stumChargeGreat = 0;
    protected int m_stumChargeCool = 0;
    protected int m_stumChargeGood = 0;
    protected int m_stumChargeBad = 0;
    protected int m_stumChargeMiss = 0;
    protected int m_musicID = 0;
    protected int m_musicVersion = 0;

    protected int m_userUID = 0;
    protected int m_userLevel = 0;
    protected string m_userName = null;
    protected string m_playDate = null;
    protected int m_goldBonus = 0;
    protected int m_expBonus = 0;
    protected int m_decideBonus = 0;
    protected int m_lifeBonus = 0;
    protected int m_stumBonus = 0;
    protected int m_chargeBonus = 0;

    protected int m_gameScore = 0;
    protected int m_lifeScore = 0;
    protected int m_totalScore = 0;
    protected int m_bestScore = 0;
    protected int m_myScore = 0;
    protected int m_friendScore = 0;
    protected int m_gainExp = 0;
    protected int m_gainGold = 0;

    /// <summary>
    /// Each map holds one time per key: note ID for the down, up and out events, item ID for item
    /// events. A second event for the same key cannot add a second entry.
    /// </summary>
    protected Dictionary<int, float> m_downEvent = new Dictionary<int, float>();
    protected Dictionary<int, float> m_upEvent = new Dictionary<int, float>();
    protected Dictionary<int, float> m_outEvent = new Dictionary<int, float>();
    protected Dictionary<int, float> m_itemEvent = new Dictionary<int, float>();
    /// <summary>
    /// Unlike the maps, these lists keep duplicates and insertion order, and that order is
    /// preserved through ToString and FromString.
    /// </summary>
    protected List<float> m_addScore = new List<float>();
    protected List<float> m_stumEvent = new List<float>();

    /// <summary>
    /// Returns the encoded payload, not a readable description. It also overwrites m_playDate with
    /// today's short date in the current culture's format, so the stored date is the time of
    /// serialization, not of construction.
    /// </summary>
    public override string ToString()
    {
        MemoryStream ms = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(ms);

        // Update play time.
        m_playDate = DateTime.Now.ToShortDateString();

        // Fixed numeric part: 4 (version) + 12 floats × 4 + 18 four-byte values + 14 ints × 4 =
        // 180 bytes. The two strings and the collections follow.
        writer.Write(version);
        writer.Write(m_greatTime);
        writer.Write(m_coolTime);
        writer.Write(m_goodTime);
        writer.Write(m_badTime);
        writer.Write(m_noteShowTime);
        writer.Write(m_noteDecideRatio);
        writer.Write(m_decideBonusRatio);
        writer.Write(m_itemShieldBonus);
        writer.Write(m_itemTimeMachineBonus);
        writer.Write(m_ItemDecideBonus);
        writer.Write(m_itemBoosterBonus);
        writer.Write(m_itemStumChargeBonus);
        writer.Write(m_greatScore);
        writer.Write(m_coolScore);
        writer.Write(m_goodScore);
        writer.Write(m_badScore);
        writer.Write(m_comboBonusScore);
        writer.Write(m_addNoteScore);
        writer.Write(m_maxLife);
        writer.Write(m_stumTimeDuration);
        writer.Write(m_stumChargeMax);
        writer.Write(m_stumChargeGreat);
        writer.Write(m_stumChargeCool);
        writer.Write(m_stumChargeGood);
        writer.Write(m_stumChargeBad);
        writer.Write(m_stumChargeMiss);
        writer.Write(m_musicID);
        writer.Write(m_musicVersion);
        writer.Write(m_userUID);
        writer.Write(m_userLevel);
        // BinaryWriter.Write(string) throws ArgumentNullException on null, so m_userName must be
        // set before this runs. An XPlayLoadData that has not been through a successful FromString
        // still holds null here.
        writer.Write(m_userName);
        writer.Write(m_playDate);
        writer.Write(m_goldBonus);
        writer.Write(m_expBonus);
        writer.Write(m_decideBonus);
        writer.Write(m_lifeBonus);
        writer.Write(m_stumBonus);
        writer.Write(m_chargeBonus);
        writer.Write(m_gameScore);
        writer.Write(m_lifeScore);
        writer.Write(m_totalScore);
        writer.Write(m_bestScore);
        writer.Write(m_myScore);
        writer.Write(m_friendScore);
        writer.Write(m_gainExp);
        writer.Write(m_gainGold);

        // Each collection is written as its count followed by its entries, so the reader knows how
        // many to read. An empty collection costs only the 4-byte zero.
        writer.Write(m_playItems.Count);
        // The explicit int loop variable converts each ITEM_ID to a 4-byte Int32. FromString casts
        // it back.
        foreach (int itemID in m_playItems)
        {
            writer.Write(itemID);
        }

        writer.Write(m_downEvent.Count);
        // Pairs are written in the dictionary's enumeration order, key then value. For example,
        // three down events take 4 + 3 × 8 = 28 bytes.
        foreach (KeyValuePair<int, float> pair in m_downEvent)
        {
            writer.Write(pair.Key);
            writer.Write(pair.Value);
        }
        writer.Write(m_upEvent.Count);
        foreach (KeyValuePair<int, float> pair in m_upEvent)
        {
            writer.Write(pair.Key);
            writer.Write(pair.Value);
        }
        writer.Write(m_outEvent.Count);
        foreach (KeyValuePair<int, float> pair in m_outEvent)
        {
            writer.Write(pair.Key);
            writer.Write(pair.Value);
        }
        writer.Write(m_itemEvent.Count);
        foreach (KeyValuePair<int, float> pair in m_itemEvent)
        {
            writer.Write(pair.Key);
            writer.Write(pair.Value);
        }
        writer.Write(m_addScore.Count);
        foreach (float time in m_addScore)
        {
            writer.Write(time);
        }
        writer.Write(m_stumEvent.Count);
        foreach (float time in m_stumEvent)
        {
            writer.Write(time);
        }
        // Closing flushes the writer into ms. MemoryStream.ToArray still returns the buffer after
        // the stream is closed.
        writer.Close();

        byte[] byteText = ms.ToArray();
        byte[] compText = CLZF2.Compress(byteText);

        // Base64 turns the compressed bytes into plain ASCII text that can be stored or sent as a
        // string.
        return Convert.ToBase64String(compText);
    }

    /// <summary>
    /// Returns false if Base64 decoding or CLZF2.Decompress fails, or if the version differs;
    /// otherwise it returns true. The collections are cleared first, so they are empty even after a
    /// false result, while the scalar fields keep their previous values.
    /// </summary>
    public bool FromString(string text)
    {
        m_playItems.Clear();
        m_downEvent.Clear();
        m_upEvent.Clear();
        m_outEvent.Clear();
        m_itemEvent.Clear();
        m_addScore.Clear();
        m_stumEvent.Clear();

        BinaryReader reader = null;
        try
        {
            // Exceptions from both decoding steps are logged through Debug.LogException and become
            // a false result.
            byte[] compBase64 = Convert.FromBase64String(text);
            byte[] query = CLZF2.Decompress(compBase64);
            reader = new BinaryReader(new MemoryStream(query));
        }
        catch (Exception exp)
        {
            Debug.LogException(exp);
            return false;
        }

        // Reads from here on are outside the try block. A payload that decodes but is too short
        // makes BinaryReader throw EndOfStreamException to the caller instead of returning false.
        int ver = reader.ReadInt32();
        if (ver != version)
        {
            return false;
        }

        // ReadSingle must pair with each float written and ReadInt32 with each int. Reading one
        // field with the wrong type or position shifts every later field.
        m_greatTime = reader.ReadSingle();
        m_coolTime = reader.ReadSingle();
        m_goodTime = reader.ReadSingle();
        m_badTime = reader.ReadSingle();
        m_noteShowTime = reader.ReadSingle();
        m_noteDecideRatio = reader.ReadSingle();
        m_decideBonusRatio = reader.ReadSingle();
        m_itemShieldBonus = reader.ReadSingle();
        m_itemTimeMachineBonus = reader.ReadSingle();
        m_ItemDecideBonus = reader.ReadSingle();
        m_itemBoosterBonus = reader.ReadSingle();
        m_itemStumChargeBonus = reader.ReadSingle();
        m_greatScore = reader.ReadInt32();
        m_coolScore = reader.ReadInt32();
        m_goodScore = reader.ReadInt32();
        m_badScore = reader.ReadInt32();
        m_comboBonusScore = reader.ReadInt32();
        m_addNoteScore = reader.ReadInt32();
        m_maxLife = reader.ReadInt32();
        m_stumTimeDuration = reader.ReadSingle();
        m_stumChargeMax = reader.ReadInt32();
        m_stumChargeGreat = reader.ReadInt32();
        m_stumChargeCool = reader.ReadInt32();
        m_stumChargeGood = reader.ReadInt32();
        m_stumChargeBad = reader.ReadInt32();
        m_stumChargeMiss = reader.ReadInt32();
        m_musicID = reader.ReadInt32();
        m_musicVersion = reader.ReadInt32();
        m_userUID = reader.ReadInt32();
        m_userLevel = reader.ReadInt32();
        m_userName = reader.ReadString();
        m_playDate = reader.ReadString();
        m_goldBonus = reader.ReadInt32();
        m_expBonus = reader.ReadInt32();
        m_decideBonus = reader.ReadInt32();
        m_lifeBonus = reader.ReadInt32();
        m_stumBonus = reader.ReadInt32();
        m_chargeBonus = reader.ReadInt32();
        m_gameScore = reader.ReadInt32();
        m_lifeScore = reader.ReadInt32();
        m_totalScore = reader.ReadInt32();
        m_bestScore = reader.ReadInt32();
        m_myScore = reader.ReadInt32();
        m_friendScore = reader.ReadInt32();
        m_gainExp = reader.ReadInt32();
        m_gainGold = reader.ReadInt32();

        // The same count variable is reused for each collection, in the order ToString wrote them.
        int count = reader.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            m_playItems.Add((ITEM_ID)reader.ReadInt32());
        }

        count = reader.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            // C# evaluates arguments left to right, so the key is read before the value, matching
            // the write order. Dictionary.Add throws on a repeated key. A string from ToString has
            // none, because its keys came from a dictionary.
            m_downEvent.Add(reader.ReadInt32(), reader.ReadSingle());
        }
        count = reader.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            m_upEvent.Add(reader.ReadInt32(), reader.ReadSingle());
        }
        count = reader.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            m_outEvent.Add(reader.ReadInt32(), reader.ReadSingle());
        }
        count = reader.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            m_itemEvent.Add(reader.ReadInt32(), reader.ReadSingle());
        }
        count = reader.ReadInt32();
        // Setting the capacity to the exact count up front lets the loop add every entry without
        // the list regrowing.
        m_addScore.Capacity = count;
        for (int i = 0; i < count; i++)
        {
            m_addScore.Add(reader.ReadSingle());
        }
        count = reader.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            m_stumEvent.Add(reader.ReadSingle());
        }

        return true;
    }
}

/// <summary>
/// Holds the state of a session being recorded. Fields are set from the inputs at construction;
/// results and events arrive later, and ToString packs it all.
/// </summary>
public class XPlaySaveData : XPlayData
{
    /// <summary>
    /// Snapshots the music's timing, scoring and charge settings, the music ID and version, and the
    /// player's identity and bonuses, so a later load can rebuild the same conditions through
    /// GetData.
    /// </summary>
    public XPlaySaveData(ZGameMusic music, ZPlayer user)
    {
        // Save Play Info.
        m_greatTime = music.greatTime;
        m_coolTime = music.coolTime;
        m_goodTime = music.goodTime;
        m_badTime = music.badTime;
        m_noteShowTime = music.noteShowTime;
        m_noteDecideRatio = music.noteDecideRatio;
        m_decideBonusRatio = music.decideBonusRatio;
        m_itemShieldBonus = music.itemShieldBonus;
        m_itemTimeMachineBonus = music.itemTimeMachineBonus;
        m_ItemDecideBonus = music.ItemDecideBonus;
        m_itemBoosterBonus = music.itemBoosterBonus;
        m_itemStumChargeBonus = music.itemStumChargeBonus;
        m_greatScore = music.greatScore;
        m_coolScore = music.coolScore;
        m_goodScore = music.goodScore;
        m_badScore = music.badScore;
        m_comboBonusScore = music.comboBonusScore;
        m_addNoteScore = music.addNoteScore;
        m_maxLife = music.maxLife;
        m_stumTimeDuration = music.stumTimeDuration;
        m_stumChargeMax = music.stumChargeMax;
        m_stumChargeGreat = music.stumChargeGreat;
        m_stumChargeCool = music.stumChargeCool;
        m_stumChargeGood = music.stumChargeGood;
        m_stumChargeBad = music.stumChargeBad;
        m_stumChargeMiss = music.stumChargeMiss;
        m_musicID = music.musicData.musicID;
        m_musicVersion = music.musicData.version;

        m_userUID = user.uid;
        m_userLevel = user.level;
        m_userName = user.userName;
        m_playDate = DateTime.Now.ToShortDateString(); // Set current date.
        m_goldBonus = user.goldBonus;
        m_expBonus = user.expBonus;
        // The player's lineBonus is stored in m_decideBonus, and GetData later hands it back as
        // music.decideBonus.
        m_decideBonus = user.lineBonus;
        m_lifeBonus = user.lifeBonus;
        m_stumBonus = user.stumtimeBonus;
        m_chargeBonus = user.chargeBonus;

        // Results start at zero and stay there unless the write-only setters below are called
        // before ToString.
        m_gameScore = 0;
        m_lifeScore = 0;
        m_totalScore = 0;
        m_bestScore = 0;
        m_myScore = 0;
        m_friendScore = 0;
        m_gainExp = 0;
        m_gainGold = 0;

        m_playItems.Clear();
        m_downEvent.Clear();
        m_upEvent.Clear();
        m_outEvent.Clear();
        m_itemEvent.Clear();
        m_addScore.Clear();
        m_stumEvent.Clear();

        // Pairs with AddScoreTime, which grows this capacity in fixed steps of 40.
        m_addScore.Capacity = 40; // default capacity.
    }

    /// <summary>
    /// These properties are write-only. The values are read back only through XPlayLoadData after a
    /// ToString and FromString round trip.
    /// </summary>
    public int gameScore
    {
        set { m_gameScore = value; }
    }

    public int lifeScore
    {
        set { m_lifeScore = value; }
    }

    public int totalScore
    {
        set { m_totalScore = value; }
    }

    public int bestScore
    {
        set { m_bestScore = value; }
    }

    public int myScore
    {
        set { m_myScore = value; }
    }

    public int friendScore
    {
        set { m_friendScore = value; }
    }

    public int gainExp
    {
        set { m_gainExp = value; }
    }

    public int gainGold
    {
        set { m_gainGold = value; }
    }

    /// <summary>
    /// Copies the entries, so later changes to the caller's list do not change what is serialized.
    /// </summary>
    public void SetItems(List<ITEM_ID> itemList)
    {
        m_playItems.Clear();
        foreach (ITEM_ID id in itemList)
        {
            m_playItems.Add(id);
        }
    }

    /// <summary>
    /// A repeated note ID logs an error and keeps the later time. For example, AddDown(7, 1.2f)
    /// followed by AddDown(7, 1.5f) stores 1.5 and logs once. AddUp and AddOut below follow the
    /// same rule.
    /// </summary>
    public void AddDown(int noteID, float fTime)
    {
        if (m_downEvent.ContainsKey(noteID))
        {
            Debug.LogError("same note id " + noteID);
            m_downEvent[noteID] = fTime;
        }
        else
        {
            m_downEvent.Add(noteID, fTime);
        }
    }

    public void AddUp(int noteID, float fTime)
    {
        if (m_upEvent.ContainsKey(noteID))
        {
            Debug.LogError("same note id " + noteID);
            m_upEvent[noteID] = fTime;
        }
        else
        {
            m_upEvent.Add(noteID, fTime);
        }
    }

    public void AddOut(int noteID, float fTime)
    {
        if (m_outEvent.ContainsKey(noteID))
        {
            Debug.LogError("same note id " + noteID);
            m_outEvent[noteID] = fTime;
        }
        else
        {
            m_outEvent.Add(noteID, fTime);
        }
    }

    /// <summary>
    /// Unlike AddDown, this calls Dictionary.Add directly, so a repeated itemID throws
    /// ArgumentException. Each item ID can hold one time.
    /// </summary>
    public void AddItem(int itemID, float fTime)
    {
        m_itemEvent.Add(itemID, fTime);
    }

    /// <summary>
    /// The capacity starts at 40. The 40th add makes Count equal to Capacity, which raises it to
    /// 80; the 80th raises it to 120. The list grows in steps of 40 rather than by the List's own
    /// doubling.
    /// </summary>
    public void AddScoreTime(float fTime)
    {
        m_addScore.Add(fTime);
        if (m_addScore.Count == m_addScore.Capacity)
        {
            m_addScore.Capacity += 40; // increase more capacity.
        }
    }

    public void AddStum(float fTime)
    {
        m_stumEvent.Add(fTime);
    }
}

/// <summary>
/// Every field keeps its default value until FromString returns true. The properties then expose
/// the values that were serialized.
/// </summary>
public class XPlayLoadData : XPlayData
{
    public XPlayLoadData()
    {
    }

    public int musicID
    {
        get { return m_musicID; }
    }

    public int userID
    {
        get { return m_userUID; }
    }

    public int userLevel
    {
        get { return m_userLevel; }
    }

    public string userName
    {
        get { return m_userName; }
    }

    public string date
    {
        get { return m_playDate; }
    }

    public int goldBonus
    {
        get { return m_goldBonus; }
    }

    public int expBonus
    {
        get { return m_expBonus; }
    }

    public int decideBonus
    {
        get { return m_decideBonus; }
    }

    public int lifeBonus
    {
        get { return m_lifeBonus; }
    }

    public int stumBonus
    {
        get { return m_stumBonus; }
    }

    public int chargeBonus
    {
        get { return m_chargeBonus; }
    }

    public int gameScore
    {
        get { return m_gameScore; }
    }

    public int lifeScore
    {
        get { return m_lifeScore; }
    }

    public int totalScore
    {
        get { return m_totalScore; }
    }

    public int bestScore
    {
        get { return m_bestScore; }
    }

    public int myScore
    {
        get { return m_myScore; }
    }

    public int friendScore
    {
        get { return m_friendScore; }
    }

    public int gainExp
    {
        get { return m_gainExp; }
    }

    public int gainGold
    {
        get { return m_gainGold; }
    }

    /// <summary>
    /// Copies the stored tuning values, player bonuses and item list back onto music. The music ID
    /// and version, user identity and results are not copied; they are read through the properties
    /// instead.
    /// </summary>
    public void GetData(ZGameMusic music)
    {
        music.greatTime = m_greatTime;
        music.coolTime = m_coolTime;
        music.goodTime = m_goodTime;
        music.badTime = m_badTime;
        music.noteShowTime = m_noteShowTime;
        music.noteDecideRatio = m_noteDecideRatio;
        music.decideBonusRatio = m_decideBonusRatio;
        music.itemShieldBonus = m_itemShieldBonus;
        music.itemTimeMachineBonus = m_itemTimeMachineBonus;
        music.ItemDecideBonus = m_ItemDecideBonus;
        music.itemBoosterBonus = m_itemBoosterBonus;
        music.itemStumChargeBonus = m_itemStumChargeBonus;
        music.greatScore = m_greatScore;
        music.coolScore = m_coolScore;
        music.goodScore = m_goodScore;
        music.badScore = m_badScore;
        music.comboBonusScore = m_comboBonusScore;
        music.addNoteScore = m_addNoteScore;
        music.maxLife = m_maxLife;
        music.stumTimeDuration = m_stumTimeDuration;
        music.stumChargeMax = m_stumChargeMax;
        music.stumChargeGreat = m_stumChargeGreat;
        music.stumChargeCool = m_stumChargeCool;
        music.stumChargeGood = m_stumChargeGood;
        music.stumChargeBad = m_stumChargeBad;
        music.stumChargeMiss = m_stumChargeMiss;

        music.goldBonus = m_goldBonus;
        music.expBonus = m_expBonus;
        music.decideBonus = m_decideBonus;
        music.lifeBonus = m_lifeBonus;
        music.stumBonus = m_stumBonus;
        music.chargeBonus = m_chargeBonus;

        music.SetPlayItems(m_playItems);
    }

    /// <summary>
    /// Returns 0 when the note has no recorded event. A caller cannot tell that case from an event
    /// recorded at time 0. GetUpTime, GetOutTime and GetItemTime behave the same way.
    /// </summary>
    public float GetDownTime(int noteID)
    {
        if (m_downEvent.ContainsKey(noteID))
        {
            return m_downEvent[noteID];
        }
        else
        {
            return 0.0f;
        }
    }

    public float GetUpTime(int noteID)
    {
        if (m_upEvent.ContainsKey(noteID))
        {
            return m_upEvent[noteID];
        }
        else
        {
            return 0.0f;
        }
    }

    public float GetOutTime(int noteID)
    {
        if (m_outEvent.ContainsKey(noteID))
        {
            return m_outEvent[noteID];
        }
        else
        {
            return 0.0f;
        }
    }

    public float GetItemTime(int itemID)
    {
        if (m_itemEvent.ContainsKey(itemID))
        {
            return m_itemEvent[itemID];
        }
        else
        {
            return 0.0f;
        }
    }

    /// <summary>
    /// ToArray returns a copy, so callers cannot change the loaded list through the returned array.
    /// </summary>
    public float[] GetAddScoreTime()
    {
        return m_addScore.ToArray();
    }

    public float[] GetStumTime()
    {
        return m_stumEvent.ToArray();
    }
}
