/*
 * Shows a recommended user's photo and passes that user's ID to receiveObject's functionName when
 * clicked. InitUser sets the ID and uses the photo from ZUser.FindUser when present; otherwise it
 * requests the photo source by user ID and downloads it.
 */
using UnityEngine;
using System.Collections.Generic;

public class XDotsRecommendFriendPhoto : MonoBehaviour
{
	public GameObject receiveObject;

	private int m_userID;
	private UITexture 	m_imagePhoto;

	public string functionName = "OnClickRecommend";

	private void Awake()
	{
		m_imagePhoto  = GetComponent<UITexture> ();
	}

	// Use this for initialization
	void Start ()
	{	
	}
	
	// Update is called once per frame
	void Update ()
	{	
	}

	void OnClick()
	{
		if (receiveObject != null && !string.IsNullOrEmpty(functionName))
		{
			// Before InitUser runs, m_userID is 0.
			receiveObject.SendMessage (functionName, m_userID);
		}
	}

	public void InitUser(int userID)
	{
		m_userID = userID;

		ZUser user = ZUser.FindUser (userID);

		if (user != null && user.photoTexture != null)
		{
			m_imagePhoto.mainTexture = user.photoTexture;
		}
		else
		{
			Dictionary<string, string> param = new Dictionary<string, string>{
				{"useruid", m_userID.ToString()},
			};
			
			StartCoroutine(ZGameNet.ReqServer(ZGameURL.UserPhotoURL, param, OnNetUserPhoto));
		}
	}
	
	private void OnNetUserPhoto(int result, LitJson.JsonData jsonData)
	{		
		if (result == ZGameNet.ZERROR_NONE)
		{
			try
			{	
				string src = jsonData["src"].ToString ();
				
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
			// Storing the download through ZUser.SetUserPhoto lets later InitUser calls for the
			// same ID skip the request. The widget is updated only if this component still exists.
			ZUser.SetUserPhoto(m_userID, texPhoto);
			
			if(this != null)
			{
				m_imagePhoto.mainTexture = texPhoto;
			}
		}
	}
}
