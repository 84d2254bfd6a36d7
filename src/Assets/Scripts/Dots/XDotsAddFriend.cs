/*
 * Drives the add-friend screen: it finds players to befriend from server recommendations, phone
 * contacts, Facebook friends, nearby players and followers, and sends invitations through
 * KakaoTalk, Facebook, Twitter, contacts, email or a copied link. Most searches call either the
 * server through ZGameNet.ReqServer or a native or Facebook SDK. Their callbacks drop the player's
 * own uid and existing friends, then open a friend-list screen through XDotsManager.AddDots. Every
 * server request calls XDotsManager.PushWait before it is sent, and its callback calls the
 * matching PopWait first, with the same key where one is given. The contacts search and its
 * callback share m_contactsDic, so the labels shown depend on the dictionary still holding the
 * list that was sent.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using Prime31;

public class XDotsAddFriend : XDots 
{
	public GameObject userPrefab;
	public GameObject friendsPrefab;
	public GameObject findDotsIDPrefab;
    public GameObject inviteEmailPrefab;
    public GameObject invitePhonePrefab;
	public GameObject inviteFacebookPrefab;

	/// <summary>
	/// Four fixed photo slots for the first recommended users. OnNetFriendFindRecommend indexes
	/// them 0 to 3, so all four elements must be assigned.
	/// </summary>
	public GameObject[] recommendFriend = new GameObject[4];

	/// <summary>
	/// Every recommended uid that survives filtering, including those past the four slots.
	/// OnButtonRecommendMore hands the whole list to the friend-list screen.
	/// </summary>
	List<int> m_recommendID = new List<int> ();
	
	// 친구찾기의 기능적인 문제로 쓰입니다
	List<int> m_friendsID = new List<int> ();
	/// <summary>
	/// m_stringID and m_friendsDesc are parallel lists reused by two invite flows. Contacts fill
	/// them with name and number, and Facebook fills them with id and name. Each flow clears both
	/// lists before filling, so index i in one matches index i in the other.
	/// </summary>
	List<string> m_friendsDesc = new List<string> ();
	List<string> m_stringID = new List<string> ();
	/// <summary>
	/// Maps the position at which each contact was sent to its "name number" text.
	/// OnNetFriendFindPhone looks up the index the server returns to label a match. The map is
	/// cleared at the start of a contacts search and by OnButtonInviteKakao.
	/// </summary>
	Dictionary<int, string> m_contactsDic = new Dictionary<int, string> ();
    //--------------------------------------------------------------------------------------------
    // MonoBehaviour
    //--------------------------------------------------------------------------------------------
    void Awake () 
    {

    }
    
    // Use this for initialization
    void Start () 
    {
	}
    
    // Update is called once per frame
    void Update () 
    {
		// The back key closes the screen only while no wait is pending, so it cannot close
		// mid-request.
		if( Input.GetKeyDown(KeyCode.Escape) && !XDotsManager.GetInstance().inputWait.isWait )
			OnButtonBack();
     }

    void OnEnable()
    {
		// When Facebook is usable but holds no token, the Android token is copied and an app token
		// is requested. The keyed wait is released in OnFacebookGetAppTokenCompletionHandler.
		if (ZNativeSDK.FacebookIsValid () && !ZNativeSDK.FacebookHasAccessToken ()) 
		{
			XDotsManager.GetInstance ().PushWait (gameObject,"FacebookHasAccessToken");
			Facebook.instance.accessToken = FacebookAndroid.getAccessToken ();
			Facebook.instance.getAppAccessToken (ZGameApp.FacebookAppID,ZGameApp.FacebookAppSecretCode,OnFacebookGetAppTokenCompletionHandler);
		}

		// 추천친구 찾기는 오픈시 무조건 한다
		XDotsManager.GetInstance ().PushWait (gameObject);
		// The recommendation request runs on every enable, and its reply refills the four photo
		// slots.
		Dictionary<string,string> parameters = new Dictionary<string, string> ();
		parameters.Add ("useruid",ZGameApp.Player.uid.ToString());
		StartCoroutine (ZGameNet.ReqServer (ZGameURL.DotsFriendFindRecommendURL,parameters,OnNetFriendFindRecommend));		
    }

    void OnDisable()
    {

    }

    void OnDestroy() 
    {
    }


	void OnButtonBack()
	{
		XDotsManager.GetInstance ().CloseDots (gameObject);
	}


	void OnClickRecommend(int userID)
	{
		// Opens a user detail screen for the tapped recommended uid.
		GameObject dots = XDotsManager.GetInstance ().AddDots (userPrefab);
		dots.GetComponent<XDotsUser> ().InitUser (userID);
	}


	void OnButtonRecommendMore()
	{
		GameObject dots = XDotsManager.GetInstance ().AddDots (friendsPrefab);
		// Passes the full filtered recommendation list, not just the four that are shown.
		dots.GetComponent<XDotsFriends> ().InitFriend ("STUM 추천 유저",0,m_recommendID);
	}
	


	void OnButtonFindFacebook()
	{
		if (ZNativeSDK.FacebookIsValid ()) 
		{
			ZNativeSDK.ShowProgress ("STUM","페이스북에 정보를 요청중입니다");
			ZNativeSDK.FacebookFriends (OnFacebookFindFriend);
		} 
		else 
		{
			ZNativeSDK.ShowAlert ("STUM", "개인정보 수정화면에서 페이스북에 로그인해 주세요", "확인");
		}
	}

	void OnButtonFindContacts()
	{
		m_contactsDic.Clear ();
		// Asks the Android plugin for device contacts as JSON shaped
		// {"data":[{"name":..,"number":..}]} and posts their numbers to the server.
		using (AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		using (AndroidJavaObject obj_Activity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
		{
			cls_UnityPlayer.Dispose ();
			//-------------------------------------
			using (AndroidJavaClass cls_StumUnityPlugin = new AndroidJavaClass("com.alremex.stumplugin.StumUnityPluginActivity"))
			using (AndroidJavaObject obj_StumUnityPlugin = cls_StumUnityPlugin.CallStatic<AndroidJavaObject> ("instance"))
			{
				// jsondata
				String jsonString = obj_StumUnityPlugin.Call<String> ("GetContactsPhoneData", obj_Activity);
				// Any exception while reading or sending shows the same alert and sends no
				// request. Only a JsonException is also logged.
				try
				{
					int index = 0;
					List<Dictionary<string, object>> contactsDicList = new List<Dictionary<string, object>>(); 
					JsonData jsonData = JsonMapper.ToObject(jsonString);
					// The loop counter and index advance together, so with three contacts the
					// indexes 0, 1 and 2 are both the m_contactsDic keys and the values sent to
					// the server.
					for ( int i=0 ; i<jsonData["data"].Count ; i++)
					{
						m_contactsDic.Add(index,string.Format("{0} {1}",jsonData["data"][i]["name"].ToString(),jsonData["data"][i]["number"].ToString()));
						Dictionary<string, object> contactsDic = new Dictionary<string, object>();
						string telNumber = jsonData["data"][i]["number"].ToString();
						// Dashes are stripped, so "555-0100" is sent as "5550100". Only the index
						// and the cleaned number leave the device, and names stay in
						// m_contactsDic.
						string telTemp = telNumber.Replace("-","");
						contactsDic.Add("index",index.ToString());
						contactsDic.Add("number",telTemp);
						index++;
						contactsDicList.Add(contactsDic);
					}
					
					Dictionary<string, object> dict = new Dictionary<string, object>();
					dict.Add("data",contactsDicList);

					// The wait is pushed only after parsing succeeded, so a failure that reaches a
					// catch never leaves a wait with no PopWait.
					XDotsManager.GetInstance ().PushWait (gameObject);
					
					// Encodes the payload as, for example,
					// {"data":[{"index":"0","number":"5550100"}]} and sends it as the phonelist
					// field.
					string jsonstring = Json.jsonEncode(dict);
					Dictionary<string,string> parameters = new Dictionary<string, string> ();
					parameters.Add ("phonelist",jsonstring);
					StartCoroutine (ZGameNet.ReqServer (ZGameURL.DotsFriendFindPhoneURL,parameters,OnNetFriendFindPhone));		
				}
				catch (JsonException e)
				{
					UnityEngine.Debug.LogException(e);
					ZNativeSDK.ShowAlert ("STUM", "연락처 정보를 가져올 수 없습니다.", "확인");
				}
				catch (System.Exception)		
				{
					ZNativeSDK.ShowAlert ("STUM", "연락처 정보를 가져올 수 없습니다.", "확인");
				}
			}
		}
	}

	void OnButtonFindDotsID()
	{
		XDotsManager.GetInstance ().AddDots (findDotsIDPrefab);
	}
	
	void OnButtonFindRadar()
	{
		XDotsManager.GetInstance ().PushWait (gameObject);
		Dictionary<string,string> parameters = new Dictionary<string,string> ();
		parameters.Add ("useruid",ZGameApp.Player.uid.ToString());
		StartCoroutine (ZGameNet.ReqServer (ZGameURL.DotsFriendFindPositionURL,parameters,OnNetFriendFindPosition));
	}

    void OnButtonFindFollow ()
    {
		XDotsManager.GetInstance ().PushWait (gameObject);
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("useruid", ZGameApp.Player.uid.ToString());
		StartCoroutine(ZGameNet.ReqServer(ZGameURL.DotsFriendFollowerURL, parameters, OnNetFriendFollow));
	}

	
	void OnButtonInviteKakao ()
	{
		m_contactsDic.Clear ();
		// The keyed wait is released in OnNetKakaoPublish. Clearing m_contactsDic here means a
		// contacts reply still in flight labels its matches with a null status.
		XDotsManager.GetInstance ().PushWait (gameObject,"OnNetKakaoPublish");
		Dictionary<string,string> parameters = new Dictionary<string,string> ();
		parameters.Add ("useruid",ZGameApp.Player.uid.ToString());
		StartCoroutine (ZGameNet.ReqServer (ZGameURL.RecommanderPublishURL,parameters,OnNetKakaoPublish));		
    }

	void OnButtonInviteFacebook()
	{


		if (ZNativeSDK.FacebookIsValid ()) 
		{
			ZNativeSDK.ShowProgress ("STUM","페이스북에 정보를 요청중입니다");
			ZNativeSDK.FacebookFriends (OnFacebookInviteFriend);
		} 
		else 
		{
			ZNativeSDK.ShowAlert ("STUM", "개인정보 수정화면에서 페이스북에 로그인해 주세요", "확인");
		}
	}

	void OnButtonFacebookPosting ()
	{
		// 페이스북 퍼블리시 발행		
		if (ZNativeSDK.FacebookIsValid ()) 
		{
			XDotsManager.GetInstance ().PushWait (gameObject,"OnNetFacebookPostPublish");
			Dictionary<string,string> parameters = new Dictionary<string,string> ();
			parameters.Add ("useruid",ZGameApp.Player.uid.ToString());
			// The post first fetches the player's code from the server, and the dialog opens in
			// OnNetFacebookPostPublish.
			StartCoroutine (ZGameNet.ReqServer (ZGameURL.RecommanderPublishURL,parameters,OnNetFacebookPostPublish));		
		} 
		else 
		{
			ZNativeSDK.ShowAlert ("STUM", "개인정보 수정화면에서 페이스북에 로그인해 주세요", "확인");
		}
	
	}

	void OnButtonTwitterPosting ()
	{
		// 트위터 퍼블리시 발행
		if (ZNativeSDK.TwitterIsValid ()) 
		{
			// Both handlers are attached before the confirmation shows, and each one detaches
			// both. Only the first answer is acted on, and later alerts do not trigger a post.
			EtceteraAndroidManager.alertButtonClickedEvent += OnAlertTwitterPost;				
			EtceteraAndroidManager.alertCancelledEvent += OnAlertTwitterCancel;
			ZNativeSDK.ShowAlert ("DOTS", "트위터에 등록하시겠습니까 ?", "확인","취소");					
			
		} 
		else 
		{
			ZNativeSDK.ShowAlert ("STUM", "개인정보 수정화면에서 트위터에 로그인해 주세요", "확인");
		}
	}

	void OnAlertTwitterPost(string positiveButton)
	{
		EtceteraAndroidManager.alertButtonClickedEvent -= OnAlertTwitterPost;				
		EtceteraAndroidManager.alertCancelledEvent -= OnAlertTwitterCancel;

		// Compares the clicked label with the positive label passed in OnButtonTwitterPosting.
		if (positiveButton == "확인") 
		{			
			// Login is checked again here because the user may answer some time after the first
			// check.
			if (ZNativeSDK.TwitterIsValid ()) 
			{
				XDotsManager.GetInstance ().PushWait (gameObject,"OnNetTwitterPostPublish");
				Dictionary<string,string> parameters = new Dictionary<string,string> ();
				parameters.Add ("useruid",ZGameApp.Player.uid.ToString());
				StartCoroutine (ZGameNet.ReqServer (ZGameURL.RecommanderPublishURL,parameters,OnNetTwitterPostPublish));		
			
			
			} 
			else 
			{
				ZNativeSDK.ShowAlert ("STUM", "개인정보 수정화면에서 트위터에 로그인해 주세요", "확인");
			}
		}	
	}

	void OnAlertTwitterCancel()
	{
		EtceteraAndroidManager.alertButtonClickedEvent -= OnAlertTwitterPost;				
		EtceteraAndroidManager.alertCancelledEvent -= OnAlertTwitterCancel;	
	}

	void OnButtonInviteCopyURL ()
	{
		// Copies the download URL to the clipboard and confirms with a toast.
		NGUITools.clipboard = ZGameURL.StumDownURL;
		ZNativeSDK.ShowToast ("STUM 사이트 URL 이 클립보드에 복사되었습니다", true);
	}
	
	void OnButtonInviteContacts()
	{
		// 전체멤버를 모두 불러옴
		m_stringID.Clear ();
		m_friendsDesc.Clear ();
		
		using (AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		using (AndroidJavaObject obj_Activity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
		{
			cls_UnityPlayer.Dispose ();
			//-------------------------------------
			using (AndroidJavaClass cls_StumUnityPlugin = new AndroidJavaClass("com.alremex.stumplugin.StumUnityPluginActivity"))
			using (AndroidJavaObject obj_StumUnityPlugin = cls_StumUnityPlugin.CallStatic<AndroidJavaObject>("instance"))
			{
				// jsondata
				String jsonString = obj_StumUnityPlugin.Call<String>("GetContactsPhoneData",obj_Activity);
				// Only a JsonException is caught. On failure the invite screen still opens with
				// whatever entries were added before the error.
				try
				{	
					JsonData jsonData = JsonMapper.ToObject(jsonString);
					for ( int i=0 ; i<jsonData["data"].Count ; i++)
					{						
						m_stringID.Add(jsonData["data"][i]["name"].ToString());
						m_friendsDesc.Add(jsonData["data"][i]["number"].ToString());
					}
				}
				catch (JsonException e)
				{
					UnityEngine.Debug.LogException(e);
				}
			}
		}

		// The contacts invite screen opens even when the list is empty.
		GameObject contactsDots = XDotsManager.GetInstance ().AddDots (invitePhonePrefab);
		contactsDots.GetComponent<XDotsInvitePhoneFriends> ().InitFriend ("연락처 친구들 초대",m_stringID,m_friendsDesc);				
	}
	
	void OnButtonInviteEmail ()
	{
		XDotsManager.GetInstance ().AddDots( inviteEmailPrefab );
	}

	public void OnContactsPhoneData(string result)
	{
		ZNativeSDK.ShowToast (result, true);
	}

	void OnFacebookGetAppTokenCompletionHandler(string result)
	{
		// Releases the wait pushed in OnEnable for the app-token request.
		XDotsManager.GetInstance ().PopWait (gameObject,"FacebookHasAccessToken");
	}

	/// <summary>
	/// An error is shown as an alert. Otherwise, for friends with the game installed, the code
	/// looks for a score entry whose application id matches this app and takes that score value as
	/// the friend's game uid.
	/// </summary>
	void OnFacebookFindFriend( string error, object result )
	{
		if( error != null )
		{
			UnityEngine.Debug.LogError (error);
			ZNativeSDK.ShowAlert ("STUM", error, "확인");
		}
		else if( result != null )
		{
			string stringJson = Json.jsonEncode(result);
			JsonData jsonData = JsonMapper.ToObject(stringJson);
			List<UserFriendData> friendList = new List<UserFriendData>();
			for( int i=0 ; i<jsonData["data"].Count ; i++ )
			{
				// A missing key abandons only the current friend, and the scan moves on to the
				// next one.
				try
				{		
					// Compares text because a LitJson boolean prints as "True", the same as
					// true.ToString().
					if( jsonData["data"][i]["installed"].ToString() == true.ToString() ) 
					{
						for( int j=0 ; j<jsonData["data"][i]["scores"]["data"].Count ; j++ )
						{
							JsonData score = jsonData["data"][i]["scores"]["data"][j];
							if( score["application"]["id"].ToString() == ZGameApp.FacebookAppID ) 
							{
								// A score of, say, 1024 becomes uid 1024. The player's own uid and
								// existing friends are skipped.
								int uid = (int)score["score"];
								// 나와 같으면 패스
								if( ZGameApp.Player.uid == uid )
									continue;
								
								// 이미 친구이면 패스
								if( ZGameApp.Player.isFriend(uid))
									continue;

								UserFriendData friendData = new UserFriendData();
								friendData.uid = uid;
								friendData.name = null;
								// The Facebook name is shown as the status line, and name is left
								// null.
								friendData.status = jsonData["data"][i]["name"].ToString();
								
								friendList.Add (friendData);
							}
						}
					}
				}
				catch( System.Collections.Generic.KeyNotFoundException)
				{
				}
			}
			GameObject dots = XDotsManager.GetInstance().AddDots(friendsPrefab);
			dots.GetComponent<XDotsFriends>().InitFriend("STUM을 즐기는 페이스북 친구들", 0, friendList);
		}
		// Progress is hidden on every path. A null result with no error opens no screen.
		ZNativeSDK.HideProgress ();
	}

	void OnFacebookInviteFriend( string error, object result )
	{
		if( error != null )
		{
			UnityEngine.Debug.LogError (error);
			ZNativeSDK.ShowAlert ("STUM", error, "확인");
		}
		else if( result != null )
		{
			string stringJson = Json.jsonEncode(result);
			JsonData jsonData = JsonMapper.ToObject(stringJson);
			m_stringID.Clear();
			m_friendsDesc.Clear();
			for( int i=0 ; i<jsonData["data"].Count ; i++ )
			{
				try
				{
					// The entry is cast to IDictionary to test whether the key exists. Friends
					// with no "installed" key are kept as invitees.
					IDictionary mydictionary = (IDictionary) jsonData["data"][i];
					
					// 이미 설치가 되어있으면 넘어감
					if(mydictionary.Contains("installed") && (bool) jsonData["data"][i]["installed"] == true )
						continue;
					
					m_stringID.Add(jsonData["data"][i]["id"].ToString());
					m_friendsDesc.Add (jsonData["data"][i]["name"].ToString());
				}
				catch( System.Collections.Generic.KeyNotFoundException)
				{
				}
			}
			GameObject dots = XDotsManager.GetInstance().AddDots(inviteFacebookPrefab);
			dots.GetComponent<XDotsFacebookFriends>().InitFriend(m_stringID, m_friendsDesc);
		}
		ZNativeSDK.HideProgress ();
	}

	void OnFacebookRequestCompletedEvent( object obj )
	{
		UnityEngine.Debug.Log( "restRequestCompletedEvent" );
		Prime31.Utils.logObject( obj );
	}

	void OnFacebookRequestFailedEvent( string error )
	{
		UnityEngine.Debug.Log( "restRequestFailedEvent failed: " + error );
	}

	// ======================================================================
	void OnNetKakaoPublish(int result, JsonData jsonData)
	{
		// Releases the keyed wait before checking the result, so a failed request still clears it.
		XDotsManager.GetInstance ().PopWait (gameObject,"OnNetKakaoPublish");
		
		if (result != ZGameNet.ZERROR_NONE)
			return;
		
		try 
		{
			// Adds a dash after every fourth character within the first 16. "1234567890123456"
			// becomes "1234-5678-9012-3456", and "ABCDEF" becomes "ABCD-EF". Characters past the
			// sixteenth get no dashes.
			string recommender = jsonData["recommander"].ToString ();
			string recommenderStr = string.Empty;
			for( int i = 0 ; i<recommender.Length ; i ++ )
			{
				recommenderStr += recommender[i];
				if( i < 15 && (i+1)%4 == 0 )
					recommenderStr += "-";
			}
			
			UnityEngine.Debug.Log (recommenderStr);
			
			string title = "블록버스터 리듬액션 게임 STUM 으로 당신을 초대합니다. 가입후 발급된 쿠폰을 입력하시면 보상이 있습니다. 쿠폰번호: ";

			using (AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			using (AndroidJavaObject obj_Activity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				cls_UnityPlayer.Dispose ();
				//-------------------------------------
				using (AndroidJavaClass cls_StumUnityPlugin = new AndroidJavaClass("com.alremex.stumplugin.StumUnityPluginActivity"))
				using (AndroidJavaObject obj_StumUnityPlugin = cls_StumUnityPlugin.CallStatic<AndroidJavaObject>("instance"))
				{
					// true load
					bool kakaoIntent = obj_StumUnityPlugin.Call<bool>("isAvailableIntent",obj_Activity);		
					// The KakaoTalk link opens only when the plugin reports a handler for the
					// intent. Otherwise an alert is shown.
					if( kakaoIntent == true )
						obj_StumUnityPlugin.Call ("openKakaoLink",obj_Activity, ZGameURL.StumDownURL, title+recommenderStr, "com.Alremex.Stum","1.0","STUM","UTF-8");
					else			
						ZNativeSDK.ShowAlert("STUM","카카오톡앱을 찾을 수 없습니다.","확인");				
				}
			}
		} 
		catch (System.Collections.Generic.KeyNotFoundException ex)
		{	
			// A missing "recommander" key is logged and shown in an alert, and nothing is sent.
			UnityEngine.Debug.LogException(ex);
			ZNativeSDK.ShowAlert ("오류",ex.ToString(), "OK");
		}
	}

	// ======================================================================
	void OnNetFacebookPostPublish(int result, JsonData jsonData)
	{
		XDotsManager.GetInstance ().PopWait (gameObject,"OnNetFacebookPostPublish");
		
		if (result != ZGameNet.ZERROR_NONE)
			return;
		
		try 
		{
			// Same dash grouping as OnNetKakaoPublish.
			string recommender = jsonData["recommander"].ToString ();
			string recommenderStr = string.Empty;
			for( int i = 0 ; i<recommender.Length ; i ++ )
			{
				recommenderStr += recommender[i];
				if( i < 15 && (i+1)%4 == 0 )
					recommenderStr += "-";
			}
			
			UnityEngine.Debug.Log (recommenderStr);
			
			string title = "블록버스터 리듬액션 게임 STUM!!!  STUM의 음악은 세계최고의 DJ와 프로듀서들의 EDM 음악을 사용하고 있습니다. 가입후 발급된 쿠폰을 입력하시면 보상이 있습니다. 쿠폰번호: ";
			
			if (ZNativeSDK.FacebookIsValid ()) 
			{					
				// Opens the stream.publish dialog carrying the download link, a title, a picture
				// and the caption with the grouped code.
				const string stream_publish = "stream.publish";
				var parameters = new Dictionary<string,string>();
				parameters.Add("link",ZGameURL.StumDownURL);
				parameters.Add ("name","STUM");
				parameters.Add ("picture","http://www.promo.example/PR_image.jpg");
				parameters.Add ("caption",title+recommenderStr);
				FacebookAndroid.showDialog( stream_publish, parameters );
			} 
			else 
			{
				ZNativeSDK.ShowAlert ("STUM", "개인정보 수정화면에서 페이스북에 로그인해 주세요", "확인");
			}

		} 
		catch (System.Collections.Generic.KeyNotFoundException ex)
		{	
			UnityEngine.Debug.LogException(ex);
			ZNativeSDK.ShowAlert ("오류",ex.ToString(), "OK");
		}
	}

	// ======================================================================
	void OnNetTwitterPostPublish(int result, JsonData jsonData)
	{
		XDotsManager.GetInstance ().PopWait (gameObject,"OnNetTwitterPostPublish");
		
		if (result != ZGameNet.ZERROR_NONE)
			return;
		
		try 
		{
			string recommender = jsonData["recommander"].ToString ();
			string recommenderStr = string.Empty;
			for( int i = 0 ; i<recommender.Length ; i ++ )
			{
				recommenderStr += recommender[i];
				if( i < 15 && (i+1)%4 == 0 )
					recommenderStr += "-";
			}
			
			UnityEngine.Debug.Log (recommenderStr);
			
			// The download URL goes inside the text, because the status update carries only text.
			string title = "블록버스터 리듬액션 게임 STUM 으로 당신을 초대합니다. " + ZGameURL.StumDownURL + " 가입후 발급된 쿠폰을 입력하시면 보상이 있습니다. 쿠폰번호: ";
			
			if (ZNativeSDK.TwitterIsValid ()) 
			{					
				// Confirms success as soon as the update call returns.
				TwitterAndroid.postStatusUpdate( title+recommenderStr );
				ZNativeSDK.ShowAlert ("STUM", "트위터에 포스팅되었습니다.", "확인");
			} 
			else 
			{
				ZNativeSDK.ShowAlert ("STUM", "개인정보 수정화면에서 트위터에 로그인해 주세요", "확인");
			}
		} 
		catch (System.Collections.Generic.KeyNotFoundException ex)
		{	
			UnityEngine.Debug.LogException(ex);
			ZNativeSDK.ShowAlert ("오류",ex.ToString(), "OK");
		}
	}

	void OnNetFriendFindPhone(int result, JsonData jsonData )
	{
		// Releases the wait from OnButtonFindContacts before checking the result.
		XDotsManager.GetInstance().PopWait (gameObject);		
		
		if (result != ZGameNet.ZERROR_NONE)
			return;
		
		try 
		{
			List<UserFriendData> friendList = new List<UserFriendData>();
			
			for (int i=0 ; i<jsonData["friend"].Count; i++)
			{
				// Each server entry is a pair [index, uid]. The index refers back to the position
				// sent in OnButtonFindContacts.
				int index = int.Parse(jsonData["friend"][i][0].ToString());
				int uid = int.Parse(jsonData["friend"][i][1].ToString());
				
				// 나와 같으면 패스
				if( ZGameApp.Player.uid == uid )
					continue;
				
				// 이미 친구이면 패스
				if( ZGameApp.Player.isFriend(uid))
					continue;
				
				// For a reply of [2, 1500], uid 1500 is labelled with m_contactsDic[2]. An index
				// with no entry still adds the user, with a null status.
				if (m_contactsDic.ContainsKey(index)) 
				{
					UserFriendData friendData = new UserFriendData();
					friendData.uid = uid;
					friendData.name = null;
					friendData.status = m_contactsDic [index];
					
					friendList.Add (friendData);
				}
				else
				{
					UserFriendData friendData = new UserFriendData();
					friendData.uid = uid;
					friendData.name = null;
					friendData.status = null;
					
					friendList.Add (friendData);
				}
				
				
				
			}
			GameObject dots = XDotsManager.GetInstance().AddDots(friendsPrefab);
			dots.GetComponent<XDotsFriends>().InitFriend("연락처에 있는 유저", 0, friendList);
		}
		catch (System.Collections.Generic.KeyNotFoundException ex)
		{	
			UnityEngine.Debug.LogException(ex);
			ZNativeSDK.ShowAlert ("오류",ex.ToString(), "OK");
		}
	}

	void OnNetFriendFollow(int result, JsonData jsonData)
	{
		XDotsManager.GetInstance().PopWait (gameObject);		
		
		if (result != ZGameNet.ZERROR_NONE)
			return;
		
		try 
		{
			List<int> friendList = new List<int>();
			for (int i=0 ; i<jsonData["friend"].Count; i++)
			{
				// Each follower entry is a bare uid. Self and existing friends are dropped.
				int uid = int.Parse(jsonData["friend"][i].ToString ());			

				// 나와 같으면 패스
				if( ZGameApp.Player.uid == uid )
					continue;

				// 이미 친구이면 패스
				if( ZGameApp.Player.isFriend(uid))
					continue;

				friendList.Add(uid);
				
			}
			
			GameObject dots = XDotsManager.GetInstance().AddDots(friendsPrefab);
			dots.GetComponent<XDotsFriends>().InitFriend("나를 추가한 친구찾기", 0, friendList);
		}
		catch (System.Collections.Generic.KeyNotFoundException ex)
		{	
			UnityEngine.Debug.LogException(ex);
			ZNativeSDK.ShowAlert ("오류",ex.ToString(), "OK");
		}
	}

	void OnNetFriendFindPosition(int result, JsonData jsonData)
	{
		XDotsManager.GetInstance().PopWait (gameObject);		
		
		if (result != ZGameNet.ZERROR_NONE)
			return;
		
		m_friendsID.Clear ();
		m_friendsDesc.Clear ();

		try 
		{	
			List<int> friendList = new List<int>();
			for (int i=0 ; i<jsonData["friend"].Count; i++)
			{
				// Each nearby entry is a bare uid, filtered the same way as followers.
				int uid = int.Parse(jsonData["friend"][i].ToString ());
			
				// 나와 같으면 패스
				if( ZGameApp.Player.uid == uid )
					continue;
				
				// 이미 친구이면 패스
				if( ZGameApp.Player.isFriend(uid))
					continue;

				friendList.Add(uid);
					
			}

			GameObject dots = XDotsManager.GetInstance().AddDots(friendsPrefab);
			dots.GetComponent<XDotsFriends>().InitFriend("나의 주변에서 친구찾기", 0, friendList);
		}
		catch (System.Collections.Generic.KeyNotFoundException ex)
		{	
			UnityEngine.Debug.LogException(ex);
			ZNativeSDK.ShowAlert ("오류",ex.ToString(), "OK");
		}
	}

	void OnNetFriendFindRecommend(int result, JsonData jsonData)
	{
		XDotsManager.GetInstance().PopWait (gameObject);		
		
		if (result != ZGameNet.ZERROR_NONE)
			return;
	
		// Clears the list and hides all slots before parsing, so on a bad reply the slots stay
		// hidden.
		m_recommendID.Clear();
		for( int j = 0 ; j<4 ; j ++ )
		{
			recommendFriend[j].SetActive( false );
		}

		try 
		{	
			int count = 0;
			for (int i=0 ; i<jsonData["friend"].Count; i++)
			{
				int uid = int.Parse(jsonData["friend"][i].ToString ());
			
				// 나와 같으면 패스
				if( ZGameApp.Player.uid == uid )
					continue;
				
				// 이미 친구이면 패스
				if( ZGameApp.Player.isFriend(uid))
					continue;

				m_recommendID.Add(uid);
				UnityEngine.Debug.Log ("recommend friend : " + uid + "/" + ZGameApp.Player.uid);
				// Only the first four survivors get photo slots. With six uids where one is the
				// player, five go into m_recommendID and four slots are shown.
				if( count < 4 )
				{						
					recommendFriend[count].SetActive(true);
					recommendFriend[count].GetComponent<XDotsRecommendFriendPhoto>().InitUser(uid);
					count ++;
				}
			}						
		}
		catch (System.Collections.Generic.KeyNotFoundException ex)
		{	
			UnityEngine.Debug.LogException(ex);
			ZNativeSDK.ShowAlert ("오류",ex.ToString(), "OK");
		}
	}


	
}
