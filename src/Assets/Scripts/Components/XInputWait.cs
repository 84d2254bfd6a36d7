/*
 * Keeps a list of (object, ID) wait entries and shows waitObject while at least one is pending,
 * hiding it once the list empties; each push, pop or remove refreshes it.
 */
using UnityEngine;
using System.Collections.Generic;

// 서버 응답을 기다리는 동안 입력을 막는다
public class XInputWait : MonoBehaviour
{
	public GameObject waitObject;

	class XWait
	{
		public GameObject obj;
		public string waitID;
	}

	List<XWait> m_waitList = new List<XWait>();

	public bool isWait
	{
		get { return m_waitList.Count > 0; }
	}

	public void PushWait(GameObject obj, string waitID)
	{
		XWait wait = new XWait();
		wait.obj = obj;
		wait.waitID = waitID;
		m_waitList.Add(wait);
		UpdateWait();
	}

	public void PopWait(GameObject obj, string waitID)
	{
		// If the same pair was pushed twice, Find takes only the first match, so each pop removes
		// one entry.
		XWait wait = m_waitList.Find(w => w.obj == obj && w.waitID == waitID);
		if (wait != null)
			m_waitList.Remove(wait);
		else
			Debug.LogWarning("PopWait : not found " + waitID);
		UpdateWait();
	}

	public void RemoveWait(GameObject obj)
	{
		m_waitList.RemoveAll(w => w.obj == obj);
		UpdateWait();
	}

	public bool HasWait(GameObject obj, string waitID)
	{
		return m_waitList.Exists(w => w.obj == obj && w.waitID == waitID);
	}

	void UpdateWait()
	{
		waitObject.SetActive(isWait);
	}
}
