/*
 * A profile panel for one user that loads its data through a chain of server requests. InitUser
 * shows any cached photo and picks the friend add or remove button, then asks for user info.
 * OnNetUserInfo fills the labels and asks for the friend uids. OnNetFriends asks for details of
 * the first four, and OnNetFriendInfo fills the grid with those and, when there are more, with a
 * button that fetches every friend and opens a friends panel. Each request is wrapped in PushWait
 * and PopWait with the same key, and m_friendList carries the uids from the friends step to the
 * later ones.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using Prime31;

public class XDotsUser : XDots {

	public UILabel labelUserID;
	public UILabel labelStatus;
	public UILabel labelUserName;
	public UILabel labelFriendCount;
	public UISprite spriteGender;
	public UITexture imagePhoto;
	
	public UIGrid friendGrid;
	public GameObject buttonFriendAdd;
	public GameObject buttonFriendRemove;
	public GameObject friendsObj;
	
	/// <summary>
	/// At most this many friends get their own grid item; any more are reached through the
	/// all-friends entry.
	/// </summary>
	private static int MAX_FRIEND_ITEM = 4;
	private int m_userID;
	private string m_userName = string.Empty;
	/// <summary>
	/// Every friend uid from the last friends response, refilled by OnNetFriends and read for the
	/// count labels and the all-friends request.
	/// </summary>
	private List<int> m_friendList = new List<int>();

	public GameObject FriendItemPrefab;
	public GameObject FriendAllPrefab;
	public GameObject FriendsPrefab;
	
	void Awake() {

	}
	
	// Use this for initialization
	void Start() {

	}
	
	// Update is called once per frame
	void Update() {
		if( Input.GetKeyDown( KeyCode.Escape ) == true ) {
			// Escape closes the panel only while inputWait.isWait is false.
			if( XDotsManager.GetInstance().inputWait.isWait == false ) {
				OnButtonBack();        
			}            
		}
	}
	
	void OnDestroy() {
		// Stops the ReqServer coroutines this component started so they end with the panel.
		StopAllCoroutines();
	}
	
	public void InitUser( int uid ) {
		m_userID = uid;
		
		ZUser user = ZUser.FindUser( uid );
		if( user != null && user.photoTexture != null ) {
			imagePhoto.mainTexture = user.photoTexture;
		}
		
		// Another user's profile shows exactly one of the add and remove buttons, picked by the
		// player's local friend list. The player's own profile shows neither and moves the friends
		// block instead.
		if( uid != ZGameApp.Player.uid ) {
			if( ZGameApp.Player.isFriend( uid ) ) {
				buttonFriendRemove.SetActive( true );
			}
			else {
				buttonFriendAdd.SetActive( true );
			}
		}
		else {
			friendsObj.transform.localPosition = new Vector3( 0f, 0f, -2f );
		}
		
		// This key must match the PopWait in OnNetUserInfo.
		XDotsManager.GetInstance().PushWait( gameObject, "OnNetUserInfo" );

		Dictionary<string, string> param = new Dictionary<string, string>();
		param.Add( "useruid", m_userID.ToString() );        
		StartCoroutine( ZGameNet.ReqServer( ZGameURL.DotsUserInfoURL, param, OnNetUserInfo ) );
	}
	
	//press
	void OnButtonBack() {
		XDotsManager.GetInstance().CloseDots( gameObject );
	}
	
	void OnButtonFriendAdd() {
		// The empty key pairs with the PopWait in OnNetFriendAdd, and the same holds for remove
		// and OnNetFriendDelete.
		XDotsManager.GetInstance().PushWait( gameObject, string.Empty );
		
		Dictionary<string, string> param = new Dictionary<string, string>();
		param.Add( "frienduid", m_userID.ToString() );

		StartCoroutine( ZGameNet.ReqServer( ZGameURL.DotsFriendAddURL, param, OnNetFriendAdd ) );
	}
	
	void OnButtonFriendRemove() {
		XDotsManager.GetInstance().PushWait( gameObject, string.Empty );
		
		Dictionary<string, string> param = new Dictionary<string, string>();
		param.Add( "frienduid", m_userID.ToString() );

		StartCoroutine( ZGameNet.ReqServer( ZGameURL.DotsFriendDeleteURL, param, OnNetFriendDelete ) );
	}
	
	void OnButtonAllFriends() {
		// With no friends loaded no request is sent, only a toast.
		if( m_friendList.Count > 0 ) {
			Dictionary<string,object> param = new Dictionary<string, object>();
			// The uid list is sent JSON-encoded under "friend", as a single "friendlist" form
			// field.
			param.Add( "friend", m_friendList );
			
			XDotsManager.GetInstance().PushWait( gameObject, "OnNetFriendAll" );
			
			string param_data = Prime31.Json.jsonEncode( param );
			
			Dictionary<string, string> req_param = new Dictionary<string, string>();
			req_param.Add( "friendlist", param_data );
			StartCoroutine( ZGameNet.ReqServer( ZGameURL.DotsFriendInfoURL, req_param, OnNetFriendAll ) );            
		}
		else {
			ZNativeSDK.ShowToast( "등록된 친구가 없습니다.", true );
		}
	}
	
	//net
	void OnNetUserInfo( int result, JsonData jsonData ) {
		// The wait is popped before the result check, so it is released on failure too.
		XDotsManager.GetInstance().PopWait( gameObject, "OnNetUserInfo" );
		
		if( result != ZGameNet.ZERROR_NONE )
			return;
		
		try {
			// The "user" array is read by position: 0 is the id label text, 1 the gender code, 2
			// the status, 3 and 4 the first and last name.
			if( jsonData["user"] != null ) {
				// Kept for the friend count label and the all-friends panel title.
				m_userName = jsonData["user"][0].ToString();
				labelUserID.text = m_userName;
				
				if( jsonData["user"][2] != null ) {
					labelStatus.text = jsonData["user"][2].ToString();
				}
				else {
					labelStatus.text = string.Empty;
				}
				
				string firstName = string.Empty;			
				if( jsonData["user"][3] != null ) {
					firstName = jsonData["user"][3].ToString();
				}
				string lastName = string.Empty;
				if( jsonData["user"][4] != null ) {
					lastName = jsonData["user"][4].ToString();
				}
				// A missing last name still leaves the joining space, so "Kim" with no last name
				// shows as "Kim ".
				labelUserName.text = string.Format( "{0} {1}", firstName, lastName );
				
				if( jsonData["user"][1] != null ) {
					spriteGender.enabled = true;
					
					// "M" and "W" pick a symbol; any other code hides the sprite.
					switch( jsonData["user"][1].ToString() ) {
					case "M" :
						spriteGender.spriteName = "dots_MaleSymbol";
						break;
					case "W" :
						spriteGender.spriteName = "dots_FemaleSymbol";
						break;
					default :
						spriteGender.enabled = false;
						break;
					}
					spriteGender.MakePixelPerfect();
				}
				else {
					spriteGender.enabled = false;
				}
				
				// The friends request starts only after the user info is parsed, so m_userName is
				// set before the count label uses it.
				XDotsManager.GetInstance().PushWait( gameObject, "OnNetFriends" );
				Dictionary<string, string> param = new Dictionary<string, string>();
				param.Add( "useruid", m_userID.ToString() );
				StartCoroutine( ZGameNet.ReqServer( ZGameURL.DotsFriendURL, param, OnNetFriends ) );
			}
			else {
				// With no user data the alert is shown and the friend requests never start.
				ZNativeSDK.ShowAlert( "오류", "탈퇴한 유저입니다.", "OK", string.Empty );
			}
		}
		catch( KeyNotFoundException e ) {
			Debug.LogException( e );
			
			ZNativeSDK.ShowAlert( "오류", e.ToString(), "OK", string.Empty );
		}
	}
	
	void OnNetFriends( int result, JsonData jsonData ) {
		XDotsManager.GetInstance().PopWait( gameObject, "OnNetFriends" );
		
		if( result != ZGameNet.ZERROR_NONE )
			return;
		
		try {
			int count = jsonData["friends"].Count;
			List<int> friendList = new List<int>();
			// Cleared first so a repeat response doesn't add the uids twice.
			m_friendList.Clear();
			
			for( int i = 0; i < count; i++ ) {
				int friend_uid = int.Parse( jsonData["friends"][i].ToString() );
	
				// With 6 friends, friendList gets the first 4 uids for the details request while
				// m_friendList keeps all 6 and the label shows 6.
				if( i < MAX_FRIEND_ITEM ) {
					friendList.Add( friend_uid );
				}
				m_friendList.Add( friend_uid );
			}
			
			labelFriendCount.text = string.Format( "{0} 님의 친구들 ({1}명)", m_userName, m_friendList.Count );
			
			Dictionary<string,object> param = new Dictionary<string, object>();
			param.Add( "friend", friendList );
			
			XDotsManager.GetInstance().PushWait( gameObject, "OnNetFriendInfo" );

			string param_data = Prime31.Json.jsonEncode( param );
			
            Dictionary<string, string> req_param = new Dictionary<string, string>();            
            // Unlike the all-friends request, this one also sends the profile owner's uid.
            req_param.Add( "useruid", m_userID.ToString() );
            req_param.Add( "friendlist", param_data );            
            StartCoroutine( ZGameNet.ReqServer( ZGameURL.DotsFriendInfoURL, req_param, OnNetFriendInfo ) );
		}
		catch( KeyNotFoundException e ) {
			Debug.LogException( e );
			
			ZNativeSDK.ShowAlert( "오류", e.ToString(), "OK", string.Empty );
		}
	}
	
	void OnNetFriendInfo( int result, JsonData jsonData ) {
		XDotsManager.GetInstance().PopWait( gameObject, "OnNetFriendInfo" );
		
		if( result != ZGameNet.ZERROR_NONE )
			return;
		
		try {
			// Numbers the children from 1 in order, so with 4 items the all-friends entry becomes
			// "Friend Item 5".
			int display_num = 1;
			int count = jsonData["friend"].Count;
			for( int i = 0; i < count; i++ ) {
				int uid = int.Parse( jsonData["friend"][i][0].ToString() );
				string name = jsonData["friend"][i][1].ToString();
				string status = jsonData["friend"][i][2].ToString();

				// Items are capped here as well, whatever number of rows the server returns.
				if( i < MAX_FRIEND_ITEM ) {
					GameObject friendItem = Instantiate( FriendItemPrefab, Vector3.zero, Quaternion.identity ) as GameObject;
					friendItem.transform.parent = friendGrid.gameObject.transform;
					friendItem.transform.localPosition = Vector3.zero;
					friendItem.transform.localScale = Vector3.one;
					friendItem.name = "Friend Item " + display_num++;
					friendItem.GetComponent<XDotsFriendItem>().InitItem( uid, name, status );
				}
			}
			
			// The all-friends entry appears only when there are more friends than grid items, and
			// shows the full count.
			if( m_friendList.Count > MAX_FRIEND_ITEM ) {
				GameObject allFriendObject = Instantiate( FriendAllPrefab, Vector3.zero, Quaternion.identity ) as GameObject;
				allFriendObject.transform.parent = friendGrid.gameObject.transform;
				allFriendObject.transform.localPosition = Vector3.zero;
				allFriendObject.transform.localScale = Vector3.one;
				allFriendObject.transform.localRotation = Quaternion.identity;
				allFriendObject.name = "Friend Item " + display_num++;
				allFriendObject.GetComponentInChildren<UILabel>().text = string.Format( "전체보기 ({0}명)", m_friendList.Count );
				// The button is wired at runtime to call OnButtonAllFriends on this panel.
				UIButtonMessage btnMsg = allFriendObject.AddComponent<UIButtonMessage>();
				btnMsg.target = gameObject;
				btnMsg.functionName = "OnButtonAllFriends";
			}
			
			// Called after every child is added so the grid lays them all out.
			friendGrid.Reposition();
		}
		catch( KeyNotFoundException e ) {
			Debug.LogException( e );
			
			ZNativeSDK.ShowAlert( "오류", e.ToString(), "OK", string.Empty );
		}		
	}
	
	void OnNetFriendAll( int result, JsonData jsonData ) {
		XDotsManager.GetInstance().PopWait( gameObject, "OnNetFriendAll" );
		
		if( result != ZGameNet.ZERROR_NONE )
			return;
		
		try {
			List<UserFriendData> friendList = new List<UserFriendData>();

			int count = jsonData["friend"].Count;
			for( int i = 0; i < count; i++ ) {
				UserFriendData userData = new UserFriendData();
				userData.uid = int.Parse( jsonData["friend"][i][0].ToString() );
				userData.name = jsonData["friend"][i][1].ToString();
				userData.status = jsonData["friend"][i][2].ToString();
				friendList.Add( userData );
			}
			
			// The full list is built before the friends panel is opened, which gets its title, the
			// owner's uid and that list.
			GameObject friendObject = XDotsManager.GetInstance().AddDots( FriendsPrefab );
			friendObject.GetComponent<XDotsFriends>().InitFriend( string.Format( "{0} 님의 친구들", m_userName ), m_userID, friendList );
		}
		catch( KeyNotFoundException e ) {
			Debug.LogException( e );
			
			ZNativeSDK.ShowAlert( "오류", e.ToString(), "OK", string.Empty );
		}		
	}

	void OnNetFriendAdd( int result, JsonData jsonData ) {
		XDotsManager.GetInstance().PopWait( gameObject, string.Empty );
		
		if( result != ZGameNet.ZERROR_NONE )
			return;
		
		Debug.Log( "add friend : " + m_userID );
		// Updating the player's local list keeps later isFriend checks in InitUser in line with
		// the server.
		ZGameApp.Player.AddFriend( m_userID );
		
		// The buttons swap so the profile now offers removal.
		buttonFriendAdd.SetActive( false );
		buttonFriendRemove.SetActive( true );
		
		ZNativeSDK.ShowToast( "친구목록에 추가되었습니다", true );
	}
	
	void OnNetFriendDelete( int result, JsonData jsonData ) {
		XDotsManager.GetInstance().PopWait( gameObject, string.Empty );
		
		if( result != ZGameNet.ZERROR_NONE )
			return;
		
		Debug.Log( "remove friend : " + m_userID );
		ZGameApp.Player.RemoveFriend( m_userID );
		
		// Mirror of the add case: the profile offers adding again.
		buttonFriendAdd.SetActive( true );
		buttonFriendRemove.SetActive( false );
		
		ZNativeSDK.ShowToast( "친구목록에서 삭제되었습니다", true );
	}
}
