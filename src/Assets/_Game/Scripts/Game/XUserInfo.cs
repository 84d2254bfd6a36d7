/*
 * Fills a user-profile panel for one user id. InitUser resets the panel and starts server requests
 * as coroutines on this component: stats and ranking always, and the photo only when no texture is
 * at hand. Each request is preceded by PushWait with a key, and its callback passes the same key
 * to PopWait. The callbacks fill separate labels and sliders, so they can finish in any order. The
 * add-friend button stays hidden until the stats reply allows it, and OnDestroy stops the
 * coroutines still running.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class XUserInfo : MonoBehaviour 
{
    public UILabel textUsername;
    public UILabel textLevel;
    public UILabel textRanking;
    public UILabel textClearCount;
    public UILabel textPlayCount;
    public UILabel textTotalScore;
    
    public UILabel textGoldBonus;
    public UILabel textDecideBonus;
    public UILabel textStumTimeBonus;
    public UILabel textStumChargeBonus;
    public UILabel textExpBonus;
    public UILabel textHPBonus;
    
    public UILabel textTotalNote;
    public UILabel textGreat;
    public UILabel textCool;
    public UILabel textGood;
    public UILabel textBad;
    public UILabel textMiss;
    
    public UILabel textAvgRank;
    public UILabel textRankP;
    public UILabel textRankS;
    public UILabel textRankA;
    public UILabel textRankB;
    public UILabel textRankC;
    public UILabel textRankD;
    public UILabel textRankF;
    
    public UISlider sliderGreat;
    public UISlider sliderCool;
    public UISlider sliderGood;
    public UISlider sliderBad;
    public UISlider sliderMiss;
    
    public UISlider sliderRankP;
    public UISlider sliderRankS;
    public UISlider sliderRankA;
    public UISlider sliderRankB;
    public UISlider sliderRankC;
    public UISlider sliderRankD;
    public UISlider sliderRankF;
    
    public UITexture userPhoto;
    public UIScrollBar scrollBar;
    public GameObject friendButton;
    public Texture defaultPhoto;

    /// <summary>
    /// Id of the user on display; every request parameter and callback below reads it, including
    /// the photo callback when the texture arrives.
    /// </summary>
    private int m_userID;

    void Awake()
    {
    }
    
    // Use this for initialization
    void Start () 
    {
    }
    
    // Update is called once per frame
    void Update () 
    {
    }

    void OnDestroy()
    {
        // Stops the request coroutines started here, so their callbacks do not run on a destroyed
        // panel.
        StopAllCoroutines();
    }


    public void InitUser(int uid, string name)
    {
        // Hidden until OnNetStatInfo decides whether adding this user is allowed.
        friendButton.SetActive(false);
        m_userID = uid;
        textUsername.text = name;
        // Starts from the default photo so a previously shown user's picture does not stay visible
        // while the new one is resolved.
        userPhoto.mainTexture = defaultPhoto;

        // The key passed to PushWait must match the one OnNetStatInfo passes to PopWait, or the
        // wait entry is never released.
        XMainManager.instance.PushWait(this.gameObject, "StatInfoURL");
        Dictionary<string, string> info = new Dictionary<string, string>() {
            {"useruid", m_userID.ToString()}
        };
        StartCoroutine(ZGameNet.ReqServer(ZGameURL.StatInfoURL, info, OnNetStatInfo));

        XMainManager.instance.PushWait(this.gameObject, "OnNetRanking");
        Dictionary<string, string> parameters = new Dictionary<string, string>() {
            {"type", "1"},
            {"useruid", m_userID.ToString()}
        };
        StartCoroutine(ZGameNet.ReqServer(ZGameURL.RankingUserURL, parameters, OnNetRanking));

        if(this.userPhoto != null)
        {
            // For the local player, the already loaded main photo is used and no request is sent.
            if(m_userID == ZGameApp.Player.uid && ZGameApp.Player.mainPhoto != null)
            {
                userPhoto.mainTexture = ZGameApp.Player.mainPhoto;
            }
            else
            {
                // If the user cannot be found, nothing is requested and the default photo stays.
                ZUser zUser = ZUser.FindUser(m_userID);
                if(zUser != null)
                {
                    if(zUser.photoTexture != null)
                    {
                        userPhoto.mainTexture = zUser.photoTexture;
                    }
                    else
                    {
                        XMainManager.instance.PushWait(this.gameObject, "UserPhotoURL");
                        Dictionary<string, string> data = new Dictionary<string, string>() {
                            {"useruid", m_userID.ToString()}
                        };
                        StartCoroutine(ZGameNet.ReqServer(ZGameURL.UserPhotoURL, data, OnNetUserPhoto));
                    }
                }
            }
        }

        // Resets the scroll bar to 0 so each opening of the panel starts from the same scroll
        // position.
        scrollBar.scrollValue = 0f;
    }

    /// <summary>
    /// Sends the shown id as frienduid; OnNetFriendAdd releases the wait and updates the button.
    /// </summary>
    void OnButtonAddFriend()
    {
        XMainManager.instance.PushWait(this.gameObject, "DotsFriendAddURL");

        Dictionary<string, string> parameters = new Dictionary<string, string>() {
            {"frienduid", m_userID.ToString()},
        };
        StartCoroutine(ZGameNet.ReqServer(ZGameURL.DotsFriendAddURL, parameters, OnNetFriendAdd));
    }

    void OnNetStatInfo( int result, JsonData jsonData )
    {
        // Released before the result check so the wait is cleared on failure too.
        XMainManager.instance.PopWait(this.gameObject, "StatInfoURL");

        if(result != ZGameNet.ZERROR_NONE)
        {
            return;
        }

        try
        {
            // A null user entry closes the panel and shows a message box instead of filling it; a
            // missing key throws KeyNotFoundException, which the catch below reports.
            if(jsonData["user"] == null)
            {
                XMainManager.instance.OnCloseUserPannel();
                XMainManager.instance.MessageBox("탈퇴한 유저입니다.", "확인", null, null);
                return;
            }

            // 유저 정보
            int great = int.Parse(jsonData["user"][9].ToString());
            int cool = int.Parse(jsonData["user"][10].ToString());
            int good = int.Parse(jsonData["user"][11].ToString());
            int bad = int.Parse(jsonData["user"][12].ToString());
            int miss = int.Parse(jsonData["user"][13].ToString());

            int rankP = int.Parse(jsonData["user"][14].ToString());
            int rankS = int.Parse(jsonData["user"][15].ToString());
            int rankA = int.Parse(jsonData["user"][16].ToString());
            int rankB = int.Parse(jsonData["user"][17].ToString());
            int rankC = int.Parse(jsonData["user"][18].ToString());
            int rankD = int.Parse(jsonData["user"][19].ToString());
            int rankF = int.Parse(jsonData["user"][20].ToString());
            // The button is shown only when entry 21 is not 1 and the shown user is not the local
            // player.
            bool bAvailFriendAdd = (int.Parse(jsonData["user"][21].ToString()) != 1) && (m_userID != ZGameApp.Player.uid);
            this.friendButton.SetActive(bAvailFriendAdd);

            // Play count is the sum of the seven rank counts, e.g. 2 P + 3 S + 5 A = 10 plays; it
            // is the divisor for the rank percentages below.
            int totalPlay = rankP + rankS + rankA + rankB + rankC + rankD + rankF;
            int totalNote = great + cool + good + bad + miss;

            StumRank rankAvg = ZGameUtils.RankAvg(rankP, rankS, rankA, rankB, rankC, rankD, rankF);
            string sRankAvg;
            // RankAvg is always computed, but with no plays its result is replaced by "-".
            if(totalPlay > 0)
            { 
                sRankAvg = ZGameUtils.RankToString(rankAvg);
            }
            else
            {
                sRankAvg = "-";
            }

            this.textLevel.text = string.Format("LV.{0}", jsonData["user"][0].ToString());

            int totalSong = int.Parse(jsonData["user"][1].ToString());
            int clearSong = int.Parse(jsonData["user"][2].ToString());
            // Integer percent, truncated and guarded against zero songs: 2 cleared of 7 gives 100
            // × 2 / 7 = 28.57, shown as 28.
            int percentSong = totalSong > 0 ? (int)(100f * clearSong / totalSong) : 0;
            this.textClearCount.text = string.Format("[FF9B00]전체 [BCFF00]{0:N0} [FF9B00]곡    클리어 [BCFF00]{1:N0} [FF9B00]곡   ([BCFF00]{2:N0}[FF9B00]%)", totalSong, clearSong, percentSong);
            this.textPlayCount.text = string.Format("[FF9B00]전체 [BCFF00]{0:N0} [FF9B00]플레이", totalPlay);

            long oldScore = 0;
            long currentScore = 0;
            // A null entry leaves the score at 0.
            if(jsonData["user"][22] != null)
                oldScore = long.Parse(jsonData["user"][22].ToString());

            if(jsonData["user"][23] != null)
                currentScore = long.Parse(jsonData["user"][23].ToString());

            // The gain is shown only when the score grew: old 1000 and current 1500 display "1,500
            // ( +500 )"; otherwise only the current score is shown.
            if(currentScore > oldScore)
            {
                this.textTotalScore.text = string.Format("{0:N0} ( [BCFF00]+{1:N0}[ffffff] )", currentScore, currentScore - oldScore);
            }
            else
            {
                this.textTotalScore.text = string.Format("{0:N0}", currentScore);
            }


            // bonus
            this.textGoldBonus.text = string.Format("[B9FE00]{0} [FFFFFF]%", jsonData["user"][3].ToString());
            this.textExpBonus.text = string.Format("[B9FE00]{0} [FFFFFF]%", jsonData["user"][4].ToString());
            // Entry 5 is multiplied by 10 before display, so a value of 3 shows as 30 %. Entries
            // 3, 4, 6 and 8 are shown as received.
            this.textHPBonus.text = string.Format("[B9FE00]{0} [FFFFFF]%", int.Parse(jsonData["user"][5].ToString()) * 10);

            this.textDecideBonus.text = string.Format("[B9FE00]{0} [FFFFFF]%", jsonData["user"][6].ToString());
            // Entry 7 is multiplied by 20, so a value of 2 shows as 40 %.
            this.textStumTimeBonus.text = string.Format("[B9FE00]{0} [FFFFFF]%", int.Parse(jsonData["user"][7].ToString()) * 20);
            this.textStumChargeBonus.text = string.Format("[B9FE00]{0} [FFFFFF]%", jsonData["user"][8].ToString());




            // 노트 판정
            float percentGreat = (totalNote > 0) ? (float)great / (float)totalNote : 0f;
            float percentCool = (totalNote > 0) ? (float)cool / (float)totalNote : 0f;
            float percentGood = (totalNote > 0) ? (float)good / (float)totalNote : 0f;
            float percentBad = (totalNote > 0) ? (float)bad / (float)totalNote : 0f;
            float percentMiss = (totalNote > 0) ? (float)miss / (float)totalNote : 0f;

            this.textTotalNote.text = string.Format("총 [FF8800]{0:N0} [FFFFFF]노트", totalNote);
            this.textGreat.text = string.Format("{0:F1}%", 100f * percentGreat);
            this.textCool.text = string.Format("{0:F1}%", 100f * percentCool);
            this.textGood.text = string.Format("{0:F1}%", 100f * percentGood);
            this.textBad.text = string.Format("{0:F1}%", 100f * percentBad);
            this.textMiss.text = string.Format("{0:F1}%", 100f * percentMiss);

            this.sliderGreat.sliderValue = percentGreat;
            this.sliderCool.sliderValue = percentCool;
            this.sliderGood.sliderValue = percentGood;
            this.sliderBad.sliderValue = percentBad;
            this.sliderMiss.sliderValue = percentMiss;

            // 랭크 정보
            float percentP = (totalPlay > 0) ? (float)rankP / (float)totalPlay : 0f;
            float percentS = (totalPlay > 0) ? (float)rankS / (float)totalPlay : 0f;
            float percentA = (totalPlay > 0) ? (float)rankA / (float)totalPlay : 0f;
            float percentB = (totalPlay > 0) ? (float)rankB / (float)totalPlay : 0f;
            float percentC = (totalPlay > 0) ? (float)rankC / (float)totalPlay : 0f;
            float percentD = (totalPlay > 0) ? (float)rankD / (float)totalPlay : 0f;
            float percentF = (totalPlay > 0) ? (float)rankF / (float)totalPlay : 0f;

            this.textAvgRank.text = string.Format("평균 [FF8800]{0} [FFFFFF]랭크", sRankAvg);
            this.textRankP.text = string.Format("{0:F1}%", 100f * percentP);
            this.textRankS.text = string.Format("{0:F1}%", 100f * percentS);
            this.textRankA.text = string.Format("{0:F1}%", 100f * percentA);
            this.textRankB.text = string.Format("{0:F1}%", 100f * percentB);
            this.textRankC.text = string.Format("{0:F1}%", 100f * percentC);
            this.textRankD.text = string.Format("{0:F1}%", 100f * percentD);
            this.textRankF.text = string.Format("{0:F1}%", 100f * percentF);

            this.sliderRankP.sliderValue = percentP;
            this.sliderRankS.sliderValue = percentS;
            this.sliderRankA.sliderValue = percentA;
            this.sliderRankB.sliderValue = percentB;
            this.sliderRankC.sliderValue = percentC;
            this.sliderRankD.sliderValue = percentD;
            this.sliderRankF.sliderValue = percentF;
        }
        catch(KeyNotFoundException e)
        {
            // Only KeyNotFoundException is caught here; it is logged and shown in a native alert.
            Debug.LogException(e);
            ZNativeSDK.ShowAlert("오류", e.ToString(), "OK", string.Empty);
        }
    }

    void OnNetFriendAdd(int result, JsonData jsonData)
    {
        XMainManager.instance.PopWait(this.gameObject, "DotsFriendAddURL");

        if(result != ZGameNet.ZERROR_NONE)
        {
            return;
        }

        // Hidden after success so the same request is not sent twice from this panel.
        friendButton.SetActive(false);

        // The shown id is added to the local player's friends.
        ZGameApp.Player.AddFriend(this.m_userID);

        ZNativeSDK.ShowToast("친구목록에 추가되었습니다", true);
    }

    void OnNetRanking(int result, JsonData jsonData)
    {
        XMainManager.instance.PopWait(this.gameObject, "OnNetRanking");

        if(result != ZGameNet.ZERROR_NONE)
        {
            return;
        }

        try
        {
            // Shows "-" when the ranking entry or its first element is null; otherwise the first
            // element is parsed as the position.
            if(jsonData["ranking"] != null)
            {
                if(jsonData["ranking"][0] != null)
                {
                    textRanking.text = string.Format("[FF9B00]현재 [BCFF00]{0:N0} [FF9B00]위", int.Parse(jsonData["ranking"][0].ToString()));
                }
                else
                {
                    textRanking.text = "-";
                }
            }
            else
            {
                textRanking.text = "-";
            }
        }
        catch(KeyNotFoundException e)
        {
            Debug.LogException(e);
            ZNativeSDK.ShowAlert("오류", e.ToString(), "OK", string.Empty);
        }
    }

    void OnNetUserPhoto( int result, JsonData jsonData )
    {
        XMainManager.instance.PopWait(this.gameObject, "UserPhotoURL");

        // Only success is handled; any other result just releases the wait above.
        switch(result) 
        {
            case ZGameNet.ZERROR_NONE:
                try
                {
                    string src = jsonData["src"].ToString();
                    // A src of "0" skips the download and keeps whichever photo is already shown.
                    if(src != "0")
                    {
                        // This download is not started as a coroutine of this component, so
                        // OnDestroy's StopAllCoroutines does not cancel it.
                        ZGameNet.ReqUserPhoto(src, OnNetPhoto);
                    }
                }
                catch(KeyNotFoundException e)
                {
                    Debug.LogException(e);
                }
                break;
        }
    }

    void OnNetPhoto( int result, Texture texPhoto )
    {
        if(result == ZGameNet.ZERROR_NONE && texPhoto != null)
        {
            // Hands the texture to ZUser.SetUserPhoto under the current id before the panel's own
            // state is checked.
            ZUser.SetUserPhoto(m_userID, texPhoto);
            // Unity's overloaded equality makes a destroyed component compare equal to null, so
            // the texture is assigned only while the panel still exists.
            if(this != null)
            {
                userPhoto.mainTexture = texPhoto;
            }
        }
    }
}
