/*
 * Shows one of the player's photo slots and reacts to clicks on it. photoSlot is 1-based and
 * indexes the shared ZGameApp.Player.userPhoto cache at photoSlot - 1. Enabling uses a cached
 * texture or asks the server for the slot, then downloads the image and fills the cache. A click
 * on a filled slot requests a change and tells target, while a click on an empty slot tells target
 * to upload.
 */
using UnityEngine;
using System.Collections.Generic;

public class XDotsPhotoItem : MonoBehaviour
{
	public int photoSlot;

	public GameObject target;
	public string changeFuncName = "OnChangePhoto";
	public string uploadFuncName = "OnUploadPhoto";

	private UITexture 	m_texPhoto;
	/// <summary>
	/// Set once a texture is shown, and decides whether a click changes the photo or uploads one.
	/// </summary>
	private bool m_bHasPhoto = false;

	private void Awake()
	{
		m_texPhoto = GetComponent<UITexture> ();
	}

	private void Start()
	{
	}

	// Update is called once per frame
	void Update () 
	{
	}

	private void OnEnable()
	{
		if (ZGameApp.Player.userPhoto[photoSlot -1] != null)
		{			
			m_bHasPhoto = true;

			m_texPhoto.mainTexture = ZGameApp.Player.userPhoto[photoSlot -1];
		}
		else
		{
			XDotsManager.GetInstance ().PushWait (gameObject);

			m_bHasPhoto = false;

			Dictionary<string, string> param = new Dictionary<string, string>{
				{"slot", photoSlot.ToString()},
			};
			
			StartCoroutine(ZGameNet.ReqServer(ZGameURL.DotsPhotoSlotURL, param, OnNetSlotPhoto));
		}
	}
	
	private void OnDisable()
	{
		// Drops this object's wait entry in case it is disabled before the slot reply pops it.
		if (XDotsManager.GetInstance () != null)
			XDotsManager.GetInstance ().inputWait.RemoveWait (gameObject);
	}

	private void OnClick()
	{
		if (m_bHasPhoto)
		{
			XDotsManager.GetInstance ().PushWait (gameObject);
			
			Dictionary<string, string> param = new Dictionary<string, string>{
				{"slot", photoSlot.ToString()},
			};
			
			StartCoroutine(ZGameNet.ReqServer(ZGameURL.DotsPhotoChangeURL, param, OnNetChangePhoto));
		}
		else if (target != null && uploadFuncName != null)
		{
			target.SendMessage (uploadFuncName, photoSlot);
		}
	}

	private void OnDestroy()
	{
		StopAllCoroutines ();
	}

	private void OnNetSlotPhoto(int result, LitJson.JsonData jsonData)
	{		
		XDotsManager.GetInstance ().PopWait (gameObject);

		if (result == ZGameNet.ZERROR_NONE)
		{
			try
			{	
				string src = jsonData["src"].ToString ();
			
				// A src of "0" is treated as an empty slot: nothing is downloaded, and a click
				// still leads to upload.
				if(src != "0")
				{
					ZGameNet.ReqUserPhoto(src, OnNetPhoto);
				}
			}
			catch(KeyNotFoundException e)
			{
				Debug.LogException(e);
			}
		}
	}

	private void OnNetPhoto(int result, Texture texPhoto)
	{
		if (result == ZGameNet.ZERROR_NONE && texPhoto != null)
		{		
			ZGameApp.Player.userPhoto[photoSlot -1] = texPhoto;
			
			// Unity compares a destroyed component equal to null, so the cache is still filled but
			// the widget is left alone if it was destroyed during the download.
			if(this != null)
			{
				m_texPhoto.mainTexture = texPhoto;
				m_bHasPhoto = true;
			}
		}
	}

	private void OnNetChangePhoto(int result, LitJson.JsonData jsonData)
	{		
		XDotsManager.GetInstance ().PopWait (gameObject);

		if (result != ZGameNet.ZERROR_NONE)
			return;
		
		if (target != null && changeFuncName != null)
		{
			// Only after the server accepts the change does target receive the texture currently
			// shown.
			target.SendMessage(changeFuncName, m_texPhoto.mainTexture);
		}
	}
}
