/*
 * Drives a loading screen. It shows one background image, a random tip and a progress bar while it
 * fetches the current music's asset bundle and any missing user photos. StartDownLoad starts two
 * coroutines that run side by side. LoadFriendPhoto requests photos one at a time, gated by
 * m_bLoadPhoto, which the network callbacks clear, and it sets m_bLoadPhotoComplete at the end.
 * DownloadAssetBundle builds the note track and waits for that flag before passing the track and
 * bundle to the stored handler, while its failure paths call the handler with nulls at once.
 * Update copies the download progress into the slider while m_bLoading is set.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Collections.Generic;

using LitJson;
using UnityEngine;

public class XLoading : MonoBehaviour {
	
	public GameObject[] backImage;
	public UISlider slider;
	
	public TextAsset toopTipAsset;
	public UILabel labelToopTip;

	private WWW m_www;
	private bool m_bLoading = false;

	private System.Action<ZNoteTrack, AssetBundle> m_completeHandle;

	private bool m_bLoadPhoto;
	private bool m_bLoadPhotoComplete;
	private int m_curLoadUser;

	/// <summary>
	/// Static so each new loading screen shows the next background: with three images, successive
	/// Awake calls show index 1, 2, 0, 1 and so on.
	/// </summary>
	private static int texID = 0;
	void Awake()
	{
		slider.sliderValue = 0.0f;
		
		texID++;
		
		if(texID >= backImage.Length)
		{
			texID = 0;
		}
		
		for(int i = 0; i < backImage.Length; i++)
		{
			if(i == texID)
			{
				backImage[i].SetActive(true);
			}
			else
			{
				backImage[i].SetActive(false);
			}
		}
	}
	
	// Use this for initialization
	void Start () {
		
		LoadToopTip();
	}

	void Update()
	{
		if(m_bLoading)
		{
			slider.sliderValue = m_www.progress;
		}
	}

	void OnDestroy()
	{
		m_www = null;
		StopAllCoroutines();
	}
	private void LoadToopTip()
	{
		// 파일을 메모리에 올림
		MemoryStream memStream = new MemoryStream(toopTipAsset.bytes);
		
		// XML 리더 생성
		using(XmlTextReader reader = new XmlTextReader(memStream))
		{
			reader.XmlResolver = null;

			try	
			{
				XmlDocument doc = new XmlDocument();
				
				// XML파일을 읽어들인다
				doc.Load(reader);					

				XmlNodeList xNodes = doc.SelectNodes("TOOLTIP/TIP");

				int loop = 0;
				// The integer Random.Range excludes its upper bound, so this picks 0 to Count-1;
				// with no TIP nodes it returns 0, the loop never runs and the label keeps its old
				// text.
				int tipIndex = UnityEngine.Random.Range(0, xNodes.Count);
				// 노드에서 한개씩 가져온다
				foreach(XmlNode chartNode in doc.SelectNodes("TOOLTIP/TIP"))
				{
					if(loop == tipIndex)
					{
						labelToopTip.text = "TIP. " + chartNode.InnerText;
						break;
					}
					loop ++;
				}
			}
			catch(XmlException e)
			{
				Debug.LogException(e);
			}
		}
	}

	public void StartDownLoad(Action<ZNoteTrack, AssetBundle> completeHandle)
	{
		// The handler is stored for DownloadAssetBundle, which calls it exactly once per download
		// outcome.
		m_completeHandle = completeHandle;
		m_bLoadPhotoComplete = false;
		StartCoroutine(LoadFriendPhoto());

		var music = ZGameMusic.CurMusic;
		if( music.musicData != null )
			StartCoroutine( DownloadAssetBundle( music.musicData.GetAssetBundleURL(), music.musicData.version ) );
		else
		{
			Debug.LogError("Do not select music");
			completeHandle(null, null);
		}
	}

	IEnumerator LoadFriendPhoto()
	{
		foreach(ZGameMusic.UserScore data in ZGameMusic.CurMusic.userScore )
		{
			// Waits for the previous request's callbacks to clear the flag, so only one photo
			// request is in flight and m_curLoadUser stays matched to it.
			while(m_bLoadPhoto)
			{
				yield return null;
			}

			ZUser user = ZUser.FindUser(data.uid);

			if(user == null || user.photoTexture == null )
			{
				Dictionary<string, string> param = new Dictionary<string, string>();
				param.Add ("useruid", data.uid.ToString());

				m_bLoadPhoto = true;
				m_curLoadUser = data.uid;
				StartCoroutine(ZGameNet.ReqServer(ZGameURL.UserPhotoURL, param, OnNetUserPhoto));
			}
		}

		foreach(ZGameMusic.UserScore data in ZGameMusic.CurMusic.rankScore )
		{
			while(m_bLoadPhoto)
			{
				yield return null;
			}
			
			ZUser user = ZUser.FindUser(data.uid);
			
			if(user == null || user.photoTexture == null )
			{
				Dictionary<string, string> param = new Dictionary<string, string>();
				param.Add ("useruid", data.uid.ToString());

				m_bLoadPhoto = true;
				m_curLoadUser = data.uid;
				Debug.Log ("load friend photo : " + data.name + data.uid);
				StartCoroutine(ZGameNet.ReqServer(ZGameURL.UserPhotoURL, param, OnNetUserPhoto));
			}
		}

		// Waits for the last request's callbacks to finish before reporting that photo loading is
		// complete.
		while(m_bLoadPhoto)
		{
			yield return null;
		}

		m_bLoadPhotoComplete = true;
		
		yield break;
	}

	void OnNetUserPhoto(int result, JsonData jsonData)
	{
		if(result == ZGameNet.ZERROR_NONE) 
		{
			try{
				string photoURL = jsonData["src"].ToString();

				// A source of "0" means there is no photo, so the flag is cleared below; otherwise
				// OnNetPhoto clears it after the image request returns.
				if(photoURL != "0")
				{
					ZGameNet.ReqUserPhoto(photoURL, OnNetPhoto);
					return;
				}
			}
			catch(KeyNotFoundException keyException)
			{
				Debug.LogException(keyException);
			}
		}
		m_bLoadPhoto = false;		
	}

	void OnNetPhoto(int result, Texture texPhoto)
	{
		if(result == ZGameNet.ZERROR_NONE)
		{
			if(texPhoto != null)
			{
				ZUser.SetUserPhoto(m_curLoadUser, texPhoto);
			}
		}
		
		// Unity's overloaded null check is true once this component is destroyed, so the flag is
		// only reset while the component is still alive.
		if(this != null)
		{
			m_bLoadPhoto = false;
		}
	}

	IEnumerator DownloadAssetBundle( string url, int version ) {
		while (!Caching.ready) yield return null;
		
		m_www = WWW.LoadFromCacheOrDownload( url, version );

		m_bLoading = true;
		yield return m_www;
		
		if(m_www.error == null) {

			ZNoteReader noteReader = new ZNoteReader();
			ZNoteTrack noteTrack = noteReader.CreateNoteTrack( m_www.assetBundle );

			yield return new WaitForSeconds(0.2f);

			if(noteTrack != null) 
			{
				if(!String.IsNullOrEmpty( noteReader.warning ))
					Debug.LogWarning( noteReader.warning );
				
				// Only the success path waits for photos; the error paths below call the handler
				// immediately.
				while(m_bLoadPhotoComplete == false)
				{
					yield return null;
				}
				m_completeHandle(noteTrack, m_www.assetBundle);
			}
			else {
				Debug.LogError( noteReader.error );
				m_completeHandle(null, null);
			}
		}
		else {
			Debug.LogError("AssetBundle download failed.");
			m_completeHandle(null, null);
		}
		
		// Clearing m_bLoading stops Update from reading m_www before it is disposed.
		m_bLoading = false;
		m_www.Dispose();
	}
}
