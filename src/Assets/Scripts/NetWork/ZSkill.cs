/*
 * Keeps skill entries in a static list where each ID and level pair appears at most once. Add
 * removes any entry with the same pair before appending, and Find searches the list in order,
 * returning the first match or null.
 */
using System.Collections.Generic;

public class ZSkill
{
	public SKILL_ID id;
	public int level;
	public int bonus;
	public int needPoint;
	public int resetPrice;

	static List<ZSkill> s_skillList = new List<ZSkill>();

	public static void Clear()
	{
		s_skillList.Clear();
	}

	public static void Add(ZSkill skill)
	{
		ZSkill old = Find(skill.id, skill.level);
		if (old != null)
			s_skillList.Remove(old);
		s_skillList.Add(skill);
	}

	public static ZSkill Find(SKILL_ID id, int level)
	{
		foreach (ZSkill skill in s_skillList)
		{
			if (skill.id == id && skill.level == level)
				return skill;
		}
		return null;
	}
}
