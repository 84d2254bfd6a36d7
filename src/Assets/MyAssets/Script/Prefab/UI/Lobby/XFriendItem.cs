/*
 * A friend's row in the friends grouping. It shows the friend's name, status, completed/total
 * count of their favourite songs and their photo, and expands to list those songs. InitItem must
 * run first: it resolves the music ids into m_musicList and either takes a cached photo or starts
 * a two-step download. Song rows are created lazily and then only shown or hidden. Because the row
 * sits inside nested tables, each change repositions its own table first, then the parent's inner
 * table, then the outer table.
 */
using UnityEngine;
using LitJson;
using System.Collections;
using System.Collections.Generic;

public class XFriendItem : MonoBehaviour
{
    public UILabel      labelName       = null;
    public UILabel      labelStatus     = null;
    public UILabel      labelCount      = null;
    public UITexture    userPhoto       = null;
    public GameObject   musiicTable     = null;
    public GameObject   musicItemPrefab = null;
    public GameObject   openButton      = null;
    public GameObject   closeButton     = null;

    /// <summary>
    /// m_mainTable is the outer lobby table; m_subTable is the parent's inner table that holds this
    /// row.
    /// </summary>
    private UITable             m_mainTable     = null;
    private UITable             m_subTable      = null;

    private int                 m_userID        = 0;
    private bool                m_bOpenList     = false;
    private bool                m_bListUpdating = false;
    /// <summary>
    /// Song row cache kept across open and close; keyed by the ZMusicData instances from ZMusicDB.
    /// </summary>
    private Dictionary<ZMusicData, GameObject>  m_musicDic  = new Dictionary<ZMusicData, GameObject>();
    private List<ZMusicData>                    m_musicList = new List<ZMusicData>();

    //! Use this for initialization
    void Awake()
    {
	}
	
	// Use this for initialization
	void Start ()
    {
    }

    //! Update is called once per frame
    void Update()
    {	
	}

    private void OnEnable()
    {
        if (m_bOpenList && m_bListUpdating == true)
        {
            StartCoroutine("UpdateList");
        }
    }

    private void OnDisable()
    {
        OnResetOpenContents();
    }

    private void OnDestroy()
    {
        StopAllCoroutines();
    }

    /// <summary>
    /// The total is the raw id count, including ids that ZMusicDB cannot find. Example: 5 ids with
    /// one unknown and 3 ranked shows "3/5", and the unknown id also prevents the highlight.
    /// </summary>
    public void InitItem(FriendData friendData, UITable mainTable, UITable subTable)
    {
        m_userID        = friendData.uid;
        labelName.text  = friendData.name;
        labelStatus.text= friendData.status;

        m_mainTable     = mainTable;
        m_subTable      = subTable;

        labelCount.text = "-";
        int totCount    = 0;
        int compCount   = 0;

        foreach (int musicID in friendData.musicList)
        {
            ZMusicData musicData = ZMusicDB.FindMusicData(musicID);
            if (musicData != null)
            {
                m_musicList.Add(musicData);
                if (musicData.rank != StumRank.NONE && musicData.rank != StumRank.RANK_F)
                {
                    compCount++;
                }
            }
        }
        totCount        = friendData.musicList.Count;
        labelCount.text = string.Format("{0}/{1}", compCount, totCount);
        if (compCount > 0 && compCount == totCount)
        {
            labelCount.color = new Color32(108, 132, 255, 255);  
        }

        // user가 캐시되어있는지 확인..
        ZUser cachedUser  = ZUser.FindUser(m_userID);
        // A cached texture is used directly; otherwise a request fetches the photo address first,
        // and OnNetUserPhoto then downloads the image.
        if (cachedUser != null && cachedUser.photoTexture != null)
        {
            userPhoto.mainTexture = cachedUser.photoTexture;
        }
        else
        {
            Dictionary<string, string>  parameters = new Dictionary<string, string>();
            parameters.Add("useruid", m_userID.ToString());
            StartCoroutine(ZGameNet.ReqServer(ZGameURL.UserPhotoURL, parameters, OnNetUserPhoto));    
        }

        m_bListUpdating = false;
        m_bOpenList     = false;
    }

    public void OpenMusic()
    {
        m_bOpenList = true;
        musiicTable.SetActive(true);
        StartCoroutine("UpdateList");
    }

    /// <summary>
    /// The inner table is deactivated before the sub and main tables are repositioned, so both
    /// tables close the gap it leaves.
    /// </summary>
    public void CloseMusic()
    {
        m_bOpenList = false;
        StopCoroutine("UpdateList");
        foreach (KeyValuePair<ZMusicData, GameObject> pair in m_musicDic)
        {
            pair.Value.SetActive(false);
        }
        musiicTable.SetActive(false);
        m_subTable.Reposition();
        m_mainTable.Reposition();
    }

    public void OnResetOpenContents()
    {
        if (m_bOpenList)
        {
            CloseMusic();
            openButton.SetActive(true);
            closeButton.SetActive(false);
            m_bOpenList = false;
        }
    }
    /// <summary>
    /// Only songs that have a row need refreshing; songs never shown are built from current data
    /// when the list opens.
    /// </summary>
    public void OnUpdateMusicItem(ZMusicData musicData)
    {
        if (m_musicDic.ContainsKey(musicData))
        {
            m_musicDic[musicData].GetComponent<XMusicItem>().OnUpdateInfo();
        }
    }

    /// <summary>
    /// Works like XFavorItem.UpdateList, but repositions three levels of tables after each row
    /// because this list is nested one level deeper.
    /// </summary>
    private IEnumerator UpdateList()
    {
        m_bListUpdating = true;
        {
            foreach (ZMusicData data in m_musicList)
            {
                if(m_musicDic.ContainsKey(data) == false)
                {
                    GameObject item = Instantiate(musicItemPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
                    item.transform.parent           = musiicTable.transform;
                    item.transform.localPosition    = new Vector3(0, 0, 0);
                    item.transform.localScale       = Vector3.one;
                    item.GetComponent<XMusicItem>().InitItem(data, m_mainTable, m_subTable, musiicTable.GetComponent<UITable>());
                    m_musicDic.Add(data, item);
                }
                m_musicDic[data].SetActive(true);
                musiicTable.GetComponent<UITable>().Reposition();
                m_subTable.Reposition();
                m_mainTable.Reposition();
                yield return new WaitForSeconds(0.02f);
                yield return new WaitForEndOfFrame();
            }
        }
        m_bListUpdating = false;
    }

    /// <summary>
    /// A "src" of "0" skips the download. Failures here are only logged and raise no alert.
    /// </summary>
    private void OnNetUserPhoto(int result, JsonData jsonData)
    {
        switch (result)
        {
            case ZGameNet.ZERROR_NONE:
                try
                {
                    string strPhotoURI = jsonData["src"].ToString();
                    if (strPhotoURI != "0")
                    {
                        ZGameNet.ReqUserPhoto(strPhotoURI, OnNetPhoto);
                    }
                }
                catch (KeyNotFoundException e)
                {
                    Debug.LogException(e);
                }
                break;
        }
    }

    /// <summary>
    /// The texture is stored in the ZUser cache before the label check, so other rows can reuse it.
    /// The `this != null` test uses Unity's overloaded equality, which is false once the row has
    /// been destroyed, so a late download does not touch a destroyed label.
    /// </summary>
    private void OnNetPhoto(int result, Texture texPhoto)
    {
        switch (result)
        {
            case ZGameNet.ZERROR_NONE:
                if (texPhoto != null)
                {
                    ZUser.SetUserPhoto(m_userID, texPhoto);
                    if (this != null)
                    {
                        userPhoto.mainTexture = texPhoto; 
                    }
                }
                break;
        }
    }
}
