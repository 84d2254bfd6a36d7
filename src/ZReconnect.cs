/*
 * Queues server requests on a lazily created ZReconnect object that survives scene loads. Callers
 * add requests, call ProcessRequest to start the first one not yet started, and call
 * CompleteRequest when it finishes so it leaves the queue. After a lost session, ServerReconnect
 * puts the request at the front and logs in again with the saved ID and password. A failed relogin
 * empties the queue and disconnects. Photo downloads run apart from the queue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

// 대기중인 서버 요청
public class ZReqEvent
{
	public string url;
	public Dictionary<string, string> parameters;
	public Action<int, JsonData> onComplete;
	public bool bStarted = false;

	public ZReqEvent(string _url, Dictionary<string, string> _parameters, Action<int, JsonData> _onComplete)
	{
		url = _url;
		parameters = _parameters;
		onComplete = _onComplete;
	}
}

// 서버 요청 대기열, 세션이 끊겼을 때 재로그인
public class ZReconnect : MonoBehaviour
{
	static ZReconnect s_instance = null;

	public static ZReconnect Instance
	{
		get
		{
			// The first access creates the object and marks it DontDestroyOnLoad, so queued
			// requests live on across scene changes.
			if (s_instance == null)
			{
				GameObject go = new GameObject("ZReconnect");
				DontDestroyOnLoad(go);
				s_instance = go.AddComponent<ZReconnect>();
			}
			return s_instance;
		}
	}

	List<ZReqEvent> m_reqList = new List<ZReqEvent>();
	bool m_bLogging = false;

	public bool isLogging
	{
		get { return m_bLogging; }
	}

	public void AddRequest(string url, Dictionary<string, string> parameters, Action<int, JsonData> onComplete)
	{
		m_reqList.Add(new ZReqEvent(url, parameters, onComplete));
	}

	// 다음 요청을 보낸다
	public ZReqEvent ProcessRequest()
	{
		// Started requests stay in the list until CompleteRequest removes them, so each call
		// starts only the first unstarted one. It returns null when none are waiting.
		foreach (ZReqEvent req in m_reqList)
		{
			if (!req.bStarted)
			{
				req.bStarted = true;
				StartCoroutine(ZGameNet.ReqServer(req.url, req.parameters, req.onComplete));
				return req;
			}
		}
		return null;
	}

	public void CompleteRequest(ZReqEvent req)
	{
		m_reqList.Remove(req);
	}

	// 처음부터 다시 접속할 때 이전 씬의 요청은 버린다
	public void ClearRequest()
	{
		m_reqList.Clear();
	}

	// 저장된 아이디로 다시 로그인한 뒤 요청을 다시 보낸다
	public void ServerReconnect(string url, Dictionary<string, string> parameters, Action<int, JsonData> onComplete)
	{
		m_reqList.Insert(0, new ZReqEvent(url, parameters, onComplete));
		// When several requests fail together, each is queued, but only the first starts a login.
		if (!m_bLogging)
		{
			m_bLogging = true;
			StartCoroutine(ZGameNet.ReqLogin(ZGameApp.UserID, ZGameApp.UserPW, OnNetRelogin));
		}
	}

	void OnNetRelogin(string error)
	{
		// On success the queue is kept, and the request put at the front waits for the next
		// ProcessRequest.
		m_bLogging = false;
		if (error != null)
		{
			m_reqList.Clear();
			ZGameNet.LoginDisconnect();
		}
	}

	public void ReqUserPhoto(string url, Action<int, Texture> onComplete)
	{
		StartCoroutine(DownloadPhoto(url, onComplete));
	}

	IEnumerator DownloadPhoto(string url, Action<int, Texture> onComplete)
	{
		WWW www = new WWW(url, null, ZGameApp.SessionCookie);
		yield return www;

		// An empty body counts as a failure, and the callback gets -1 and no texture.
		if (string.IsNullOrEmpty(www.error) && www.bytes.Length > 0)
		{
			onComplete(ZGameNet.ZERROR_NONE, www.texture);
		}
		else
		{
			onComplete(-1, null);
		}
	}
}
