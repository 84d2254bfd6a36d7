/*
 * A collapsible lobby list entry that shows one of three music groupings, chosen by the type
 * passed to InitItem. Type 1 lists the ids in ZGameMusic.PlayMusic in reverse order. Type 2 lists
 * every ZMusicDB entry flagged isFavor. Type 3 first fetches the player's friend ids from the
 * server, then on opening requests those friends' favourite music in pages of itemLoadCount.
 * InitItem must run before OpenMusic, because it creates the lists and dictionaries that
 * OpenMusic's coroutines read. Rows are created lazily, one per short wait, and cached in
 * dictionaries keyed by their data, so closing only hides them.
 */
using UnityEngine;
using Prime31;
using LitJson;
using System.Collections;
using System.Collections.Generic;
/// <summary>
/// One friend's entry as filled from the favourites response. It defines no equality, so as a
/// dictionary key it matches by reference only.
/// </summary>
public class FriendData
{
    public int              uid;
    public string           name;   
    public string           status;
    /// <summary>
    /// Initialised here so OnNetFavorFriends can Clear and Add without a null check.
    /// </summary>
    public List<int>        musicList   = new List<int>();
}
public class XFavorItem : MonoBehaviour
{
    public UILabel      labelTitle      = null;
    public UILabel      labelCount      = null;
    public GameObject   musiicTable     = null;
    public GameObject   musicItemPrefab = null;
    public GameObject   friendItemPrefab = null;
    public GameObject   openButton      = null;
    public GameObject   closeButton     = null;
    public GameObject   listMoreObj     = null;

    /// <summary>
    /// Page size for friend favourite requests; static, so it is shared by every instance.
    /// </summary>
    public static int   itemLoadCount   = 20;

    private UITable     m_mainTable     = null;
    /// <summary>
    /// Row caches that survive close and reopen; a row is created once per data object and
    /// afterwards only shown or hidden.
    /// </summary>
    private Dictionary<ZMusicData, GameObject>  m_musicDic;
    private Dictionary<FriendData, GameObject>  m_friendDic;
    
    /// <summary>
    /// 1, 2 or 3 as set by InitItem; any other value leaves the lists null, and the switches below
    /// then do nothing.
    /// </summary>
    private int         m_favorType     = 0;
    /// <summary>
    /// Serves both as the start index of the next friend page request and as the number used in new
    /// friend row names; UpdateFriendList advances it once per friend row created.
    /// </summary>
    private int         m_nFriendIndex  = 0;
    private bool        m_bOpenList     = false;

    /// <summary>
    /// True while a build coroutine is partway through its list; OnEnable reads it to decide
    /// whether to restart the build.
    /// </summary>
    private bool        m_bListUpdating = false;
    /// <summary>
    /// Saved before InitItem can recolour the label, so OnUpdateMusicItem can restore it.
    /// </summary>
    private Color       m_countColor;

    private List<ZMusicData>    m_musicList     = null;
    private List<FriendData>    m_friendList    = null;

    private void Awake()
    {
        m_nFriendIndex = 0;
        m_countColor   = labelCount.color;
        listMoreObj.SetActive(false);
    }

    //! Use this for initialization
    void Start()
    {    
	}

    //! Update is called once per frame
    void Update()
    {	
	}

    /// <summary>
    /// Restarts a build only when the list is marked open and a build was still in progress. Rows
    /// already in the dictionaries are skipped, so only missing ones are created. The friend build
    /// gets false, so it repositions only once, at the end.
    /// </summary>
    private void OnEnable()
    {
        if (m_bOpenList && m_bListUpdating == true)
        {
            switch (m_favorType)
            {
                case 1:
                case 2:
                    StartCoroutine("UpdateList");
                    break;
                case 3:
                    StartCoroutine("UpdateFriendList", false);
                    break;
            }
        }
    }

    /// <summary>
    /// Collapses the list so that it comes back closed.
    /// </summary>
    private void OnDisable()
    {
        OnResetOpenContents();
    }

    private void OnDestroy()
    {
        StopAllCoroutines();
    }

    /// <summary>
    /// Fills the data for the chosen type and shows a completed/total count, where an entry counts
    /// as completed when its rank is neither NONE nor RANK_F.
    /// </summary>
    public void InitItem(int type, UITable table)
    {
        m_favorType     = type;
        m_mainTable  = table;
        int totCount    = 0;
        int compCount   = 0;

        switch (m_favorType)
        {
            case 1:
                labelTitle.text = "최근 플레이 음악 20";
                if(m_musicList == null)
                {
                    m_musicList = new List<ZMusicData>();
                }
                if(m_musicDic == null)
                {
                    m_musicDic  = new Dictionary<ZMusicData, GameObject>();
                }

                // Iterating from the last index puts the newest end of PlayMusic first; ids that
                // ZMusicDB cannot find are skipped and are not counted.
                int[] arr       = ZGameMusic.PlayMusic.ToArray();
                for(int i = (arr.Length-1); i >= 0; --i)
                {
                    ZMusicData data = ZMusicDB.FindMusicData(arr[i]);
                    if(data != null)
                    {
                        m_musicList.Add(data);
                        totCount++;
                        if (data.rank != StumRank.NONE && data.rank != StumRank.RANK_F)
                        {
                            compCount++;
                        }
                    }
                }
                labelCount.text     = string.Format("{0}/{1}", compCount, totCount);
                // The compCount > 0 check keeps an empty list ("0/0") in its normal colour.
                // Example: 12 of 12 ranked switches the label to the fixed colour, while 11 of 12
                // does not.
                if (compCount > 0 && compCount == totCount)
                {
                    labelCount.color = new Color32(108, 132, 255, 255);  
                }
                break;
            case 2:
                labelTitle.text = "나의 관심음악";
                if(m_musicList == null)
                {
                    m_musicList = new List<ZMusicData>();
                }
                if(m_musicDic == null)
                {
                    m_musicDic  = new Dictionary<ZMusicData, GameObject>();
                }
                foreach (ZMusicData musicData in ZMusicDB.MusicList)
                {
                    if(musicData.isFavor)
                    {
                        m_musicList.Add(musicData);
                        totCount++;
                        if (musicData.rank != StumRank.NONE && musicData.rank != StumRank.RANK_F)
                        {
                            compCount++;
                        }                        
                    }
                }
                labelCount.text     = string.Format("{0}/{1}", compCount, totCount);
                if (compCount > 0 && compCount == totCount)
                {
                    labelCount.color = new Color32(108, 132, 255, 255);  
                }
                break;
            case 3:
                labelTitle.text = "친구들의 관심음악";
                if(m_friendList == null)
                {
                    m_friendList    = new List<FriendData>();
                }
                if(m_friendDic == null)
                {
                    m_friendDic     = new Dictionary<FriendData, GameObject>();
                }
                // The count stays blank until OnNetFriends fills it.
                labelCount.text = string.Empty;
                // The wait key must match the PopWait call in OnNetFriends, or the wait is never
                // released.
                XMainManager.instance.PushWait(this.gameObject, "OnNetFriends");
                Dictionary<string, string>  parameters = new Dictionary<string, string>();
                parameters.Add("useruid", ZGameApp.Player.uid.ToString());
                StartCoroutine(ZGameNet.ReqServer(ZGameURL.DotsFriendURL, parameters, OnNetFriends));
                
                break;
        }
        
        m_bListUpdating = false;
        m_bOpenList     = false;
    }

    /// <summary>
    /// Re-requests the friend id list; only type 3 uses it.
    /// </summary>
    private void ResetItem()
    {
        if (m_favorType == 3)
        { 
            XMainManager.instance.PushWait(this.gameObject, "OnNetFriends");
            Dictionary<string, string>  parameters = new Dictionary<string, string>();
            parameters.Add("useruid", ZGameApp.Player.uid.ToString());
            StartCoroutine(ZGameNet.ReqServer(ZGameURL.DotsFriendURL, parameters, OnNetFriends));
        }
    }

    /// <summary>
    /// Pops the wait for every result, but only rebuilds the friend list on success. The player's
    /// own uid is dropped from the list. The label shows total/total, because friends have no
    /// completion state.
    /// </summary>
    private void OnNetFriends(int result, JsonData jsonData)
    {
        XMainManager.instance.PopWait(this.gameObject, "OnNetFriends");

        switch (result)
        {
            case ZGameNet.ZERROR_NONE:
                try
                {
                    ZGameApp.Player.ResetFriend();
                    // A missing key lands in the catch, which logs the exception and shows an
                    // alert. Other exception types, such as a FormatException from int.Parse, are
                    // not caught here.
                    int nCount = jsonData["friends"].Count;
                    for (int i = 0; i < nCount; ++i)
                    {
                        int nUID = int.Parse(jsonData["friends"][i].ToString());
                        if (nUID != ZGameApp.Player.uid)
                        {
                            ZGameApp.Player.AddFriend(nUID);
                        }
                    }

                    int totCount    = ZGameApp.Player.friends.Count;
                    labelCount.text = string.Format("{0}/{1}", totCount, totCount);
                    
                }
                catch (KeyNotFoundException e)
                {
                    Debug.LogException(e);
                    ZNativeSDK.ShowAlert("오류", e.ToString(), "OK", string.Empty);
                }
                
                break;
        }
    }

    /// <summary>
    /// Refreshes the row for a changed song here and in every friend row. For type 2 it also
    /// rebuilds the favourites list, because the change may have added or removed an isFavor flag.
    /// </summary>
    public void OnUpdateMusicItem(ZMusicData musicData)
    {
        if(m_musicDic != null && m_musicDic.ContainsKey(musicData))
        {
            m_musicDic[musicData].GetComponent<XMusicItem>().OnUpdateInfo();
        }
        if (m_friendDic != null)
        { 
            foreach (FriendData data in m_friendDic.Keys)
            {
                m_friendDic[data].GetComponent<XFriendItem>().OnUpdateMusicItem(musicData);
            }
        }
        if (m_favorType == 2)
        {
            int totCount    = 0;
            int compCount   = 0;
            // UpdateList enumerates m_musicList, so it must be stopped before Clear. Otherwise its
            // next MoveNext would throw InvalidOperationException.
            StopCoroutine("UpdateList");
            m_musicList.Clear();
            foreach (ZMusicData favorData in ZMusicDB.MusicList)
            {
                if (favorData.isFavor)
                {
                    m_musicList.Add(favorData);
                    totCount++;
                    if (favorData.rank != StumRank.NONE && favorData.rank != StumRank.RANK_F)
                    {
                        compCount++;
                    }                        
                }
            }
            labelCount.text     = string.Format("{0}/{1}", compCount, totCount);
            if (compCount > 0 && compCount == totCount)
            {
                labelCount.color = new Color32(108, 132, 255, 255);  
            }
            else
            {
                // Unlike InitItem, this path also resets the colour, so a list that is no longer
                // fully completed loses the highlight.
                labelCount.color = m_countColor;
            }
            // All cached rows are hidden before the rebuild, so songs that are no longer
            // favourites stay hidden while current ones are reshown.
            if (m_bOpenList)
            {
                if (m_musicDic != null)
                {
                    foreach (GameObject obj in m_musicDic.Values)
                    {
                        obj.SetActive(false);    
                    }
                }
                m_mainTable.Reposition();
                StartCoroutine("UpdateList");    
            }
        }
    }

    /// <summary>
    /// Types 1 and 2 build their rows from local data. Type 3 only sends a request here; its rows
    /// appear after OnNetFavorFriends runs.
    /// </summary>
    public void OpenMusic()
    {
        m_bOpenList = true;
        musiicTable.SetActive(true);
        
        switch (m_favorType)
        {
            case 1:
            case 2:
            	StartCoroutine("UpdateList");
                break;
            case 3:
                List<int>   lstRequest  = new List<int>();
                int iCount              = 0;
                // Takes at most itemLoadCount ids, starting at m_nFriendIndex. Example: with 45
                // friends and index 0, iCount reaches 21 at i = 20, so ids 0 to 19 are sent.
                for (int i = m_nFriendIndex; i < ZGameApp.Player.friends.Count; ++i)
                {
                    ++iCount;
                    if (iCount > XFavorItem.itemLoadCount)
                    {
                        break;
                    }
                    lstRequest.Add(ZGameApp.Player.friends[i]);
                }
                // The ids are JSON-encoded as {"friend":[...]} and sent in the single "friendlist"
                // parameter.
                Dictionary<string, object>  data        = new Dictionary<string, object>();
                data.Add("friend", lstRequest);
                XMainManager.instance.PushWait(this.gameObject, "FavoriteFriendURL");
                string                      reqString   = Json.jsonEncode(data);
                Dictionary<string, string>  parameters  = new Dictionary<string, string>();
                parameters.Add("friendlist", reqString);
                StartCoroutine(ZGameNet.ReqServer(ZGameURL.FavoriteFriendURL, parameters, OnNetFavorFriends));
                break;
        }

    }

    /// <summary>
    /// Stops whichever build is running and hides the cached rows without destroying them. The
    /// inner table is repositioned before it is deactivated, and the outer table after, so the
    /// outer table closes the gap.
    /// </summary>
    public void CloseMusic()
    {
        m_bOpenList = false;
        switch (m_favorType)
        {
            case 1:
            case 2:
            	StopCoroutine("UpdateList");
                break;
            case 3:
                StopCoroutine("UpdateFriendList");
                break;
        }

        if (m_musicDic != null)
        {
            foreach (KeyValuePair<ZMusicData, GameObject> pair in m_musicDic)
            {
                pair.Value.SetActive(false);
            }
        }

        if (m_friendDic != null)
        {
            foreach (KeyValuePair<FriendData, GameObject> pair in m_friendDic)
            {
                pair.Value.SetActive(false);
            }
        }
        
        musiicTable.GetComponent<UITable>().Reposition();
        musiicTable.SetActive(false);
        m_mainTable.Reposition();
    }

    /// <summary>
    /// Also restores the open and close buttons. It resets the friend page index, so the next open
    /// requests friends again from the first one.
    /// </summary>
    public void OnResetOpenContents()
    {
        if (m_bOpenList)
        {
            CloseMusic();
            openButton.SetActive(true);
            closeButton.SetActive(false);
            m_bOpenList     = false;
            m_nFriendIndex  = 0;
        }
    }

    /// <summary>
    /// Requests the next friend page from m_nFriendIndex, with the same paging and request as the
    /// type 3 branch of OpenMusic.
    /// </summary>
    private void OnButtonMore()
    {
        List<int>       lstRequest  = new List<int>();
        int iCount                  = 0;
        for (int i = m_nFriendIndex; i < ZGameApp.Player.friends.Count; ++i)
        {
            ++iCount;
            if(iCount > XFavorItem.itemLoadCount)
            {
                break;
            }
            lstRequest.Add(ZGameApp.Player.friends[i]);
        }
        Dictionary<string, object>  data    = new Dictionary<string, object>();
        data.Add("friend", lstRequest);
        XMainManager.instance.PushWait(this.gameObject, "FavoriteFriendURL");
        string                      reqString   = Json.jsonEncode(data);
        Dictionary<string, string>  parameters  = new Dictionary<string, string>();
        parameters.Add("friendlist", reqString);
        StartCoroutine(ZGameNet.ReqServer(ZGameURL.FavoriteFriendURL, parameters, OnNetFavorFriends));
    }

    /// <summary>
    /// Shows each song in m_musicList in turn, creating a row when none is cached. After each row
    /// it repositions both tables and waits 0.02 s plus the end of the frame, so rows appear one at
    /// a time.
    /// </summary>
    private IEnumerator UpdateList()
    {
        if (m_musicList != null && m_musicDic != null)
        {
            m_bListUpdating = true;
            int index       = 0;
            foreach (ZMusicData data in m_musicList)
            {
                if(m_musicDic.ContainsKey(data) == false)
                {
                    GameObject item = Instantiate(musicItemPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
                    item.name = string.Format("MusicItem {0:D5}", index++);
                    // Parenting the row under the inner table lets that UITable lay it out on
                    // Reposition.
                    item.transform.parent           = musiicTable.transform;
                    item.transform.localPosition    = new Vector3(0, 0, 0);
                    item.transform.localScale       = Vector3.one;
                    item.GetComponent<XMusicItem>().InitItem(data, m_mainTable, musiicTable.GetComponent<UITable>(), null);
                    m_musicDic.Add(data, item);
                }
                m_musicDic[data].SetActive(true);
                musiicTable.GetComponent<UITable>().Reposition();
                m_mainTable.Reposition();
                yield return new WaitForSeconds(0.02f);
                yield return new WaitForEndOfFrame();
            }
            m_bListUpdating = false;
        }    
    }

    /// <summary>
    /// bStart is true for the first page, and then both tables are repositioned after every row;
    /// later pages reposition only once, at the end.
    /// </summary>
    private IEnumerator UpdateFriendList(bool bStart)
    {
        if (m_friendList != null && m_friendDic != null)
        {
            m_bListUpdating = true;
            
            foreach (FriendData data in m_friendList)
            {
                // A FriendData whose uid is no longer in the player's friend list gets no row; if
                // it already has one, the row is hidden below.
                if (m_friendDic.ContainsKey(data) == false)
                {
                    if (ZGameApp.Player.isFriend(data.uid) == false)
                    {
                        continue;
                    }
                    
                    GameObject item = Instantiate(friendItemPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
                    item.name                       = string.Format("FriendItem {0:D5}", m_nFriendIndex++);
                    item.transform.parent           = musiicTable.transform;
                    item.transform.localPosition    = Vector3.zero;
                    item.transform.localScale       = Vector3.one;
                    item.GetComponent<XFriendItem>().InitItem(data, m_mainTable, musiicTable.GetComponent<UITable>());
                    m_friendDic.Add(data, item);
                }
                if (ZGameApp.Player.isFriend(data.uid) == false)
                {
                    m_friendDic[data].SetActive(false);
                    continue;
                }
                else
                {
                    m_friendDic[data].SetActive(true);
                    
                    if (bStart)
                    {
                        musiicTable.GetComponent<UITable>().Reposition();
                        m_mainTable.Reposition();
                    }
                    yield return new WaitForSeconds(0.02f);
                    yield return new WaitForEndOfFrame();

                }
            }
            // 다음 로딩 체크
            listMoreObj.SetActive(false);
            // The more button is shown while fewer friend rows exist than the player has friends,
            // and it takes the name of the next friend row.
            if (m_friendDic.Count < ZGameApp.Player.friends.Count)
            {
                listMoreObj.name = string.Format("FriendItem {0:D5}", m_nFriendIndex);
                listMoreObj.SetActive(true);
            }
            musiicTable.GetComponent<UITable>().Reposition();
            m_mainTable.Reposition();
            m_bListUpdating = false;
        }
    }

    /// <summary>
    /// Each "favorites" entry is an array: [0] uid, [1] name, [2] status or null, [3] an array of
    /// music ids. The player's own uid is skipped.
    /// </summary>
    private void OnNetFavorFriends(int result, JsonData jsonData)
    {
        XMainManager.instance.PopWait(this.gameObject, "FavoriteFriendURL");

        switch (result)
        {
            case ZGameNet.ZERROR_NONE:
                try
                {
                    int nCount = jsonData["favorites"].Count;
                    for (int i = 0; i < nCount; ++i)
                    {
                        int nUID = int.Parse(jsonData["favorites"][i][0].ToString());
                        
                        if (nUID == ZGameApp.Player.uid)
                        {
                            continue;
                        }
                        // Reuses the existing FriendData for a known uid, because m_friendDic is
                        // keyed by reference and a new object would not find its cached row.
                        FriendData fd = null;
                        foreach (FriendData friendData in m_friendList)
                        {
                            if (friendData.uid == nUID)
                            {
                                fd = friendData;
                                break;
                            }
                        }

                        FriendData   data        = (fd != null ? fd : new FriendData());
                        data.uid    = nUID;
                        data.name   = jsonData["favorites"][i][1].ToString();
                        if (jsonData["favorites"][i][2] != null)
                        {
                            data.status = jsonData["favorites"][i][2].ToString();
                        }
                        else
                        {
                            data.status = string.Empty;
                        }
                        // The music ids are cleared before refilling, so a repeated response
                        // replaces them rather than adding to them.
                        data.musicList.Clear();
                        for (int j = 0; j < jsonData["favorites"][i][3].Count;++j)
                        {
                            data.musicList.Add(int.Parse(jsonData["favorites"][i][3][j].ToString()));
                        }
                        if (fd == null)
                        {
                            m_friendList.Add(data);
                        }
                    }
                    // No rows yet means this is the first page, so UpdateFriendList repositions
                    // after every row.
                    bool    bStart  = m_friendDic.Count == 0;
                    StartCoroutine("UpdateFriendList", bStart);
                }
                catch (KeyNotFoundException e)
                {
                    Debug.LogException(e);
                    ZNativeSDK.ShowAlert("오류", e.ToString(), "OK", string.Empty);
                }
                
                break;
        }
    }
}
