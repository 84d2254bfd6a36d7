/*
 * Fills one leaderboard row with rank, name, score, combo, grade sprite and user photo, and opens
 * the user or replay panels for that row. A caller first names the row object after its rank and
 * then calls InitUserData. The longer InitUserData overload adds a rank-change arrow or a new mark
 * and a score increment, then delegates to the shorter one. The photo comes from the player, the
 * ZUser cache or a server request whose reply also fills that cache.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class XMusicRankUser : MonoBehaviour {
	public UILabel		textRank;
	public UILabel		textName;
	public UILabel		textData;
	
	public UISprite		spriteFrame;
	public UITexture	userPhoto;
	public GameObject	photoBlend;
	
	public GameObject	infoButton;
	public GameObject   replayButton;
	
	public GameObject	rankFrame;
	
	public UISprite     spriteUpdown;
	public UILabel      labelUpdown;
	public UILabel      labelNew;
	public UILabel      labelCombo;
	
	public UISprite     spriteRank;
	
	private int         m_userID;
	private int         m_musicID;
    /// <summary>
    /// Stays at its default 0 when only the shorter InitUserData overload is used, so no increment
    /// is shown then.
    /// </summary>
    private int         m_incScore;
	
	// Use this for initialization
	void Awake() {
	}
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	void OnEnable() {
		// replay area를 벗어나면 반투명해지는 현상이 있음. 이를 제어하기 위한 코드
		if(m_userID == ZGameApp.Player.uid && ZGameApp.Player.mainPhoto != null) {
			userPhoto.mainTexture = ZGameApp.Player.mainPhoto;
		}
	}
	void OnDestroy() {
		StopAllCoroutines();
	}
    
    public void InitUserData(int musicID, int userid, int ranking, string username, string score, int combo, string rank, bool bNew, int updown, int incScore, bool bInfoButton = true)
    {
        if (bNew)
        {
            if (labelNew != null)
                labelNew.enabled = true;
        } 
        else
        {
            // A positive updown shows an up arrow with the amount, and a negative one shows a down
            // arrow with the amount made positive. For example, -12 shows a down arrow and 12.
            // Zero shows only the equal sprite, with no label.
            if (spriteUpdown != null && labelUpdown != null)
            {
                if (updown > 0)
                {
                    spriteUpdown.enabled = true;
                    labelUpdown.enabled = true;
                    
                    spriteUpdown.spriteName = "result_arrowUp";
                    labelUpdown.text = string.Format("{0:N0}", updown);
                }
                else if (updown < 0)
                {
                    spriteUpdown.enabled = true;
                    labelUpdown.enabled = true;
                    
                    spriteUpdown.spriteName = "result_arrowDown";
                    labelUpdown.text = string.Format("{0:N0}", updown * -1);
                }
                else
                {
                    spriteUpdown.enabled = true;
                    spriteUpdown.spriteName = "main_rank_equal";
                }
            }
        }
        
        // Must be set before delegating, because the shorter overload reads m_incScore to build
        // the score text.
        m_incScore = incScore;
        InitUserData(musicID, userid, ranking, username, score, combo, rank, bInfoButton);
    }
	
	public void InitUserData(int musicID, int userid, int ranking, string username, string score, int combo, string rank, bool bInfoButton = true) {
		m_userID = userid;
		m_musicID = musicID;
		
		textRank.text = string.Format("{0:N0}", ranking);
		textName.text = username;
		
        string scoreText;
		// Parsed as long, so scores above the int range still format. Zero or negative scores show
		// as "0".
		if(long.Parse(score) > 0) {
			scoreText = string.Format("{0:N0}", long.Parse(score));
		} else {
			scoreText = "0";
		}
        if (labelCombo != null)
        {
            labelCombo.text = string.Format("{0:N0}", combo);
        }
        
        // An empty grade string leaves the sprite as it was. Unknown grades show F.
        if (spriteRank != null && !string.IsNullOrEmpty(rank))
        {
            switch (ZGameUtils.StringToRank(rank))
            {
                case StumRank.RANK_P:
                    spriteRank.spriteName = "main_music_RankP";
                    break;
                case StumRank.RANK_S:
                    spriteRank.spriteName = "main_music_RankS";
                    break;
                case StumRank.RANK_A:
                    spriteRank.spriteName = "main_music_RankA";
                    break;
                case StumRank.RANK_B:
                    spriteRank.spriteName = "main_music_RankB";
                    break;
                case StumRank.RANK_C:
                    spriteRank.spriteName = "main_music_RankC";
                    break;
                case StumRank.RANK_D:
                    spriteRank.spriteName = "main_music_RankD";
                    break;
                case StumRank.RANK_F:
                    spriteRank.spriteName = "main_music_RankF";
                    break;
                default:
                    spriteRank.spriteName = "main_music_RankF";
                    break;
            }
        }
		
        // The bracketed hex code colors the increment in the label. For example, 12000 with an
        // increment of 1500 shows "12,000  (+1,500)". A negative increment keeps its own minus
        // sign from N0, so no plus is added.
        if (m_incScore == 0)
        {
            textData.text = scoreText;
        }
        else if (m_incScore > 0)
        {
            textData.text = string.Format("{0}  [FFAA44](+{1:N0})", scoreText, m_incScore);
        }
        else
        {
            textData.text = string.Format("{0}  [FFAA44]({1:N0})", scoreText, m_incScore);
        }
		
		infoButton.SetActive(bInfoButton);
		
		// Relies on the row being named before this call. Ranks 1 to 3 hide the number and show a
		// medal frame instead.
		if(this.gameObject.name == "rank 0000000001" || this.gameObject.name == "rank 0000000002" || this.gameObject.name == "rank 0000000003") {
			textRank.gameObject.SetActive(false);
			if(rankFrame != null) {
				UISprite	frame = rankFrame.GetComponent<UISprite>();
				if(this.gameObject.name == "rank 0000000001") {
					frame.spriteName = "main_topRank1";
				} else if(this.gameObject.name == "rank 0000000002") {
					frame.spriteName = "main_topRank2";
				} else {
					frame.spriteName = "main_topRank3";
				}
				
				rankFrame.SetActive(true);
			}
		} else {
			if(rankFrame != null) {
				rankFrame.SetActive(false);
			}
		}
		
		// Only the player's own row gets the highlight frame. Other users' photos come from the
		// ZUser cache, or else from a server request through OnNetUserPhoto and OnNetPhoto.
		if(m_userID == ZGameApp.Player.uid && ZGameApp.Player.mainPhoto != null) {
			spriteFrame.enabled = true;
			photoBlend.SetActive(false);
			
			userPhoto.mainTexture = ZGameApp.Player.mainPhoto;
		} else {
			spriteFrame.enabled = false;
			ZUser   user = ZUser.FindUser(userid);
			if(user != null && user.photoTexture != null) {
				photoBlend.SetActive(false);
				
				userPhoto.mainTexture = user.photoTexture;
			} else {
				Dictionary<string, string>	param = new Dictionary<string, string>() { { "useruid", m_userID.ToString() } };
				StartCoroutine(ZGameNet.ReqServer(ZGameURL.UserPhotoURL, param, OnNetUserPhoto));
			}
		}
	}
	
	public void ShowReplayButton(bool bShow) {
		if(replayButton != null) {
			replayButton.SetActive(bShow);
		}
	}
	
	void OnBlendFinished() {
		photoBlend.SetActive(false);
	}
	
	void OnButtonUserInfo() {
		XMainManager.instance.OpenUserPannel(m_userID, textName.text);
	}
	
	void OnButtonReplay() {
		XMainManager.instance.OpenReplayPannel(m_userID, m_musicID, textName.text);
	}

    void OnNetUserPhoto(int result, JsonData jsonData) {
        if (result == ZGameNet.ZERROR_NONE)
        {
            try
            {
                string  phototxt = jsonData["src"].ToString();
                // A src of "0" means no photo, so nothing is fetched and the blend overlay stays.
                if (phototxt != "0") {
                    ZGameNet.ReqUserPhoto(phototxt, OnNetPhoto);
                    return;
                }
            }
            catch (KeyNotFoundException e)
            {
                Debug.LogException(e);
            }
        }
    }

    void OnNetPhoto(int result, Texture texPhoto) {
        if (result == ZGameNet.ZERROR_NONE && texPhoto != null)
        {
            // The cache is updated even if this row has been destroyed in the meantime.
            ZUser.SetUserPhoto(m_userID, texPhoto);
            if (this != null)   // async call에 대한 검사
            {
            	userPhoto.mainTexture = texPhoto;
            	
            	// Enabling the TweenAlpha starts fading the blend overlay off the newly loaded
            	// photo.
            	photoBlend.GetComponent<TweenAlpha>().enabled = true;
            }
        }
    }
}
