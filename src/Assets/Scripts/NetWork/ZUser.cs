using System.Collections.Generic;
using UnityEngine;

// 유저 사진 캐시
public class ZUser
{
	public int uid;
	public Texture photoTexture;

	static Dictionary<int, ZUser> s_userDic = new Dictionary<int, ZUser>();

	// the cache entry of any user, made empty on first use: no photo yet means "ask the server"
	public static ZUser FindUser(int uid)
	{
		if (!s_userDic.ContainsKey(uid))
			s_userDic.Add(uid, new ZUser { uid = uid });
		return s_userDic[uid];
	}

	public static void SetUserPhoto(int uid, Texture photo)
	{
		FindUser(uid).photoTexture = photo;
	}
}
