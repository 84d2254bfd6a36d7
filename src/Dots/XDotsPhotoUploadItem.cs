/*
 * Shows one of the player's photo slots as an upload button: clicking sends photoSlot to target's
 * functionName. The image comes from the shared userPhoto cache at photoSlot - 1 or, failing that,
 * from a slot request followed by a download that fills the cache. These requests use no wait
 * entry.
 */
using UnityEngine;
using System.Collections.Generic;

public class XDotsPhotoUploadItem : MonoBehaviour 
{
	public int photoSlot;

	public GameObject target;
	public string functionName = "OnUploadPhoto";

	private UITexture 	m_texPhoto;

	private void Awake()
	{
		m_texPhoto = GetComponent<UITexture> ();
	}
	
	private void Start()
	{
		// Runs after the first OnEnable and requests the slot regardless of the cache, so the
		// texture is fetched from the server once even when cached.
		Dictionary<string, string> param = new Dictionary<string, string>{
			{"slot", photoSlot.ToString()},
		};
		
		StartCoroutine(ZGameNet.ReqServer(ZGameURL.DotsPhotoSlotURL, param, OnNetSlotPhoto));
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
	
	private void OnEnable()
	{
		if (ZGameApp.Player.userPhoto[photoSlot -1] != null)
		{			
			m_texPhoto.mainTexture = ZGameApp.Player.userPhoto[photoSlot -1];
		}
		else
		{
			Dictionary<string, string> param = new Dictionary<string, string>{
				{"slot", photoSlot.ToString()},
			};
			
			StartCoroutine(ZGameNet.ReqServer(ZGameURL.DotsPhotoSlotURL, param, OnNetSlotPhoto));
		}
	}
	
	private void OnDisable()
	{
	}
	
	private void OnClick()
	{
		if (target != null && !string.IsNullOrEmpty(functionName))
		{
			target.SendMessage (functionName, photoSlot);
		}
	}
	
	private void OnDestroy()
	{
		StopAllCoroutines ();
	}
	
	private void OnNetSlotPhoto(int result, LitJson.JsonData jsonData)
	{		
		if (result == ZGameNet.ZERROR_NONE)
		{
			try
			{	
				string src = jsonData["src"].ToString ();
				
				// A src of "0" means no photo, and the texture is left unchanged.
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
			
			// The widget is skipped if this component was destroyed during the download, but the
			// cache is still updated.
			if(this != null)
			{
				m_texPhoto.mainTexture = texPhoto;
			}
		}
	}
}
