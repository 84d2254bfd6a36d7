/*
 * Fills one leaderboard row with a rank, name, score, score change, rank-movement marker,
 * top-three frame and photo, then gets the photo in the background if it is not already held. The
 * overload that takes the movement arguments sets the marker and the score increment, then hands
 * off to the shorter overload for everything else. The photo comes from the local player's own
 * photo, then from the ZUser cache, and otherwise from a server request. That request returns a
 * URL, the URL is downloaded, and the texture is cached and faded in. The stored user id ties each
 * callback back to this row.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class XOptionRankItem : MonoBehaviour
{
	public UILabel		textRank;
	public UILabel		textName;
	public UILabel		textData;
	public UILabel		textType;
	public UISprite		spriteFrame;
	public UITexture	userPhoto;
	public GameObject	photoBlend;
	public GameObject	infoButton;
	public	GameObject rankFrame;
	public UISprite spriteUpdown;
	public UILabel labelUpdown;
	public UILabel labelNew;
	
	private int			m_userID;
	/// <summary>
	/// Only the longer InitUserData overload sets this, so calling the shorter overload alone
	/// reuses the last value, or 0 by default.
	/// </summary>
	private int			m_incScore;

	void Awake()
	{

	}
	
	void Start()
	{

	}
	
	void Update()
	{

	}

    void OnEnable()
    {
        // When the row is shown again, it picks up the local player's photo if that photo is now
        // available.
        if (m_userID == ZGameApp.Player.uid && ZGameApp.Player.mainPhoto != null)
        {
            userPhoto.mainTexture = ZGameApp.Player.mainPhoto;
        }
    }

	void OnDestroy()
	{
		StopAllCoroutines();
	}
	
	public void InitUserData(int userid, int ranking, string username, string score, int combo, bool bNew, int updown, int incScore, bool bInfoButton=true)
	{
		// A new entry shows only the "new" label. Otherwise an arrow shows the size of the move,
		// so updown -3 gives a down arrow with "3", and 0 gives the equal sprite with no number.
		if (bNew)
		{
			if (labelNew != null) labelNew.enabled = true;
		}
		else
		{
			if (spriteUpdown != null && labelUpdown != null)
			{
				if (updown > 0)
				{
					spriteUpdown.enabled	= true;
					labelUpdown.enabled	= true;
					spriteUpdown.spriteName	= "result_arrowUp";
					labelUpdown.text		= string.Format("{0:N0}", updown);
				}
				else if (updown < 0)
				{
					spriteUpdown.enabled	= true;
					labelUpdown.enabled	= true;
					spriteUpdown.spriteName	= "result_arrowDown";
					labelUpdown.text		= string.Format("{0:N0}", updown * -1);
				}
				else
				{
					spriteUpdown.enabled	= true;
					spriteUpdown.spriteName	= "main_rank_equal";
				}
			}
		}
		
		// This must be stored before the call below, because the shorter overload reads m_incScore
		// to format the score text.
		m_incScore = incScore;
		InitUserData(userid, ranking, username, score, combo, bInfoButton);
	}
	
	public void InitUserData(int userid, int ranking, string username, string score, int combo, bool bInfoButton=true)
	{
		m_userID = userid;
		
		textRank.text = string.Format("{0:N0}", ranking);
		textName.text = username;
		
		string strScore;
		
		// A score that is not numeric throws here. Zero or negative shows as "0", and "1234567"
		// shows as "1,234,567".
		if (long.Parse(score) > 0)
		{
			strScore = string.Format("{0:N0}", long.Parse(score));
		}
		else
		{
			strScore = "0";
		}
		
		if (m_incScore == 0)
		{
			textData.text = strScore;
		}
		else if (m_incScore > 0)
		{
			// The score change is shown in colored brackets, so score "1500" with incScore 200
			// gives "1,500  [FFAA44](+200)". A negative change keeps its own minus sign from N0.
			textData.text = string.Format("{0}  [FFAA44](+{1:N0})", strScore, m_incScore);
		}
		else
		{
			textData.text = string.Format("{0}  [FFAA44]({1:N0})", strScore, m_incScore);
		}
		
		infoButton.SetActive(bInfoButton);
		
		// The top three rows are found by GameObject name, not by the ranking argument, and their
		// rank number is swapped for a frame sprite.
		if (gameObject.name == "rank 0000000001" ||
		    gameObject.name == "rank 0000000002" ||
		    gameObject.name == "rank 0000000003")
		{
			textRank.gameObject.SetActive(false);
			
			if (rankFrame != null)
			{
				UISprite sprite = rankFrame.GetComponent<UISprite>();
				
				if (gameObject.name == "rank 0000000001")
				{
					sprite.spriteName = "main_topRank1";
				}
				else if (gameObject.name == "rank 0000000002")
				{
					sprite.spriteName = "main_topRank2";
				}
				else
				{
					sprite.spriteName = "main_topRank3";
				}
				
				rankFrame.SetActive(true);
			}
		}
		else
		{
			if (rankFrame != null)
			{
				rankFrame.SetActive(false);
			}
		}
		
		if (m_userID == ZGameApp.Player.uid && ZGameApp.Player.mainPhoto != null)
		{
			spriteFrame.enabled = true;
			photoBlend.SetActive(false);
			userPhoto.mainTexture = ZGameApp.Player.mainPhoto;
		}
		else
		{
			spriteFrame.enabled = false;	
					
			ZUser user = ZUser.FindUser(userid);
			if (user != null && user.photoTexture != null)
			{
				photoBlend.SetActive(false);
				userPhoto.mainTexture = user.photoTexture;
			}
			else
			{
				Dictionary<string, string> form = new Dictionary<string, string>();
				form.Add("useruid", m_userID.ToString());
				StartCoroutine(ZGameNet.ReqServer(ZGameURL.UserPhotoURL, form, OnNetUserPhoto));
			}
		}
	}

	void OnBlendFinished()
	{
		photoBlend.SetActive(false);	
	}
	
	void OnButtonUserInfo()
	{
		XMainManager.instance.OpenUserPannel(m_userID, textName.text);
	}
	
	private void OnNetUserPhoto(int result, JsonData jsonData)
	{
		if (result == ZGameNet.ZERROR_NONE)
		{
			try
			{
				string url = jsonData["src"].ToString();
				// A src of "0" means there is no photo, so the placeholder stays.
				if (url != "0")
				{
					ZGameNet.ReqUserPhoto(url, OnNetPhoto);
				}
			}
			catch (KeyNotFoundException e)
			{
				Debug.LogException(e);
			}
		}
	}
	
	private void OnNetPhoto(int result, Texture texPhoto)
	{
		if (result == ZGameNet.ZERROR_NONE && texPhoto != null)
		{
			// The texture is cached before the destroyed-object check, so later rows for this user
			// can use it even if this row is gone.
			ZUser.SetUserPhoto(m_userID, texPhoto);
			
			// Unity's overloaded equality makes this false once the component has been destroyed.
			if (this != null)
			{
				userPhoto.mainTexture = texPhoto;
				photoBlend.GetComponent<TweenAlpha>().enabled = true;
			}
		}
	}	
}
