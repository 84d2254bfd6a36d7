using System.Collections.Generic;
using UnityEngine;

// 유저 사진 캐시
public class ZUser
{
	public int uid;
	public Texture photoTexture;

	static Dictionary<int, ZUser> s_userDic = new Dictionary<int, ZUser>();

	public static ZUser FindUser(int uid)
	{
		if (s_userDic.ContainsKey(uid))
			return s_userDic[uid];
		return null;
	}

	public static void SetUserPhoto(int uid, Texture photo)
	{
		ZUser user = FindUser(uid);
		if (user == null)
		{
			user = new ZUser();
			user.uid = uid;
			s_userDic.Add(uid, user);
		}
		user.photoTexture = photo;
	}
}
