/*
 * Holds one friend record as plain fields: uid, name and status text.
 */
using UnityEngine;

public class UserFriendData {
	public int uid = 0;
	public string name;
	public string status;
}
