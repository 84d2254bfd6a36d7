/*
 * Fills a rank-up result panel that pairs the local player with the user returned by
 * GetRankUser(newRank), then animates the two entries. InitRank must run first. It sets the
 * labels, uses any cached photos and records the other user's id. OnEnable uses that id to fetch a
 * missing photo in two requests, first the photo URL and then the image. OnNetPhoto shows the
 * image and stores it in ZUser for later lookups. OnDisable clears the id, restores the default
 * photo and moves both rank entries back to the positions read in Awake, so the tweens can replay.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class XResultRankUp : MonoBehaviour
{
    public UILabel labelUserName1;
    public UILabel labelUserName2;
    public UILabel labelScore1;
    public UILabel labelScore2;
    public UILabel labelRank1;
    public UILabel labelRank2;
    public UILabel labelDesc;
    public UITexture texPhoto1;
    public UITexture texPhoto2;
    public GameObject myRankObj;
    public GameObject otherRankObj;

    private int m_tarUserID;
    private Texture m_defaultPhoto;

    /// <summary>
    /// Awake overwrites both values with the entries' scene positions, and OnDisable restores
    /// whatever they hold.
    /// </summary>
    private Vector3 m_pos1 = new Vector3( -52.59201f, 26.13087f, 0 );
    private Vector3 m_pos2 = new Vector3( 43.35562f, -112.0536f, 0 );

    // Use this for initialization
    void Awake()
    {
        m_pos1 = myRankObj.transform.localPosition;
        m_pos2 = otherRankObj.transform.localPosition;

        m_tarUserID = 0;
        // This is the photo shown until another user's texture is set; OnDisable puts it back so a
        // reused panel does not keep the previous user's picture.
        m_defaultPhoto = texPhoto2.mainTexture;
    }

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnEnable()
    {
        // Zero means InitRank has not run since the last OnDisable, so there is no user whose
        // photo needs fetching.
        if ( m_tarUserID != 0 )
        {
            ZUser user = ZUser.FindUser( m_tarUserID );
            if (user != null && user.photoTexture != null)
            {
                texPhoto2.mainTexture = user.photoTexture;
            }
            else
            {
                // The wait marker is keyed by this object and the tag, and OnNetUserPhoto pops the
                // same pair whatever the request returns.
                XPlayManager.instance.PushWait( gameObject, "UserPhotoURL" );

                Dictionary<string, string> dicParam = new Dictionary<string, string>() {
				                                	{ "useruid", m_tarUserID.ToString() },
				                                };
                
                StartCoroutine( ZGameNet.ReqServer(ZGameURL.UserPhotoURL, dicParam, OnNetUserPhoto) );
            }
        }
    }

    void OnDisable()
    {
        m_tarUserID = 0;
        texPhoto2.mainTexture = m_defaultPhoto;

        myRankObj.transform.localPosition = m_pos1;
        otherRankObj.transform.localPosition = m_pos2;
    }

    public void InitRank( int oldRank, int newRank, int myScore )
    {
        ZGameMusic.UserScore user = ZGameMusic.CurMusic.GetRankUser(newRank);
        // OnEnable and OnNetPhoto use this id to fetch and cache the user's photo when no cached
        // texture exists.
        m_tarUserID = user.uid;

        labelUserName1.text = ZGameApp.Player.userName;
        labelUserName2.text = user.name;

        labelScore1.text = string.Format( "{0:N0}", myScore );
        labelScore2.text = string.Format( "{0:N0}", user.score );

		labelRank1.text = newRank.ToString();
		// The other user is labelled one place below the new rank; reaching rank 3 shows 3 for the
		// player and 4 for them.
		labelRank2.text = (newRank+1).ToString();

        labelDesc.text = string.Format("친구들 중 [00FFFF]{0}위[FFFFFF]를 달성하셨습니다.", newRank);

        if ( ZGameApp.Player.mainPhoto != null )
        {
            texPhoto1.mainTexture = ZGameApp.Player.mainPhoto;
        }

        ZUser zUser = ZUser.FindUser( m_tarUserID );
        if ( zUser != null && zUser.photoTexture != null )
        {
            texPhoto2.mainTexture = zUser.photoTexture;
        }

        StartTween();
    }

    private void StartTween()
    {
        UITweener[] arrTween = gameObject.GetComponents<UITweener>();
        foreach (UITweener tweener in arrTween)
        {
            tweener.enabled = true;
            tweener.Reset();
            tweener.Play(true);
        }
    }

    /// <summary>
    /// Restarts every UITweener on both rank entries from the beginning; OnDisable undoes the
    /// positions these tweens change.
    /// </summary>
    void OnTweenComplete()
    {
        UITweener[] arrTween = myRankObj.GetComponents<UITweener>();
        foreach (UITweener tweener in arrTween)
        {
            tweener.enabled = true;
            tweener.Reset();
            tweener.Play(true);
        }

        arrTween = otherRankObj.GetComponents<UITweener>();
        foreach (UITweener tweener in arrTween)
        {
            tweener.enabled = true;
            tweener.Reset();
            tweener.Play(true);
        }
    }

    void OnNetUserPhoto( int result, JsonData jsonData )
    {
        XPlayManager.instance.PopWait( gameObject, "UserPhotoURL" );

        if (result == ZGameNet.ZERROR_NONE)
        {
            try
            {
                string imgURL = jsonData["src"].ToString();

                // A source of "0" means no photo, so no image request is made and the default
                // photo stays.
                if (imgURL != "0")
                {
                    ZGameNet.ReqUserPhoto( imgURL, OnNetPhoto );
                }
            }
            catch (KeyNotFoundException e)
            {
                Debug.LogException(e);
            }
        }
    }

    void OnNetPhoto( int result, Texture texPhoto )
    {
        if (result == ZGameNet.ZERROR_NONE && texPhoto != null)
        {
			texPhoto2.mainTexture = texPhoto;
			// The texture is cached under the target id, so a later InitRank or OnEnable for the
			// same user shows it without a request.
			ZUser.SetUserPhoto( m_tarUserID, texPhoto );
        }
    }
}
