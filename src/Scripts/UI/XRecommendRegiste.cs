/*
 * Asks the player to confirm registering a coupon's issuer as their recommender. InitPanel stores
 * the issuer id and coupon key, fills the prompt, and shows the issuer's photo from the ZUser
 * cache or fetches it. OK sends the key to the server, and the reply's status picks the message;
 * every status case hides the panel. Loading the photo takes two steps: a URL lookup, then a
 * texture download that is cached on ZUser.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class XRecommendRegiste : MonoBehaviour {

	public UILabel labelDesc1;
	public UILabel labelDesc2;
	public UITexture texUserIcon;

	/// <summary>
	/// Kept for the OK request and for caching the downloaded photo under this user.
	/// </summary>
	private int		m_userID;
	private string	m_couponKey;

	// Use this for initialization
	void Awake () 
	{
	
	}
	
	void Start () {
	
	}

	// Update is called once per frame
	void Update () {
	
	}

	public void InitPanel( int userId, string userName, string key )
	{
		m_userID = userId;
		m_couponKey = key;

		labelDesc1.text = string.Format( "[00BBFF]{0}[FFFFFF] 님이 발급한 게임초대 쿠폰입니다.", userName );
		labelDesc2.text = string.Format( "[00BBFF]{0}[FFFFFF] 님을 나의 추천인으로 등록하시겠습니까 ?", userName );

		// 이미 가지고 있을지도 모르므로 이전에 등록된 것 쓴다. 다른 곳에서 전역으로 변경되므로 괜찮음 				
		ZUser user = ZUser.FindUser( m_userID );
		if( user != null && user.photoTexture != null )
		{
			texUserIcon.mainTexture = user.photoTexture;
		}
		else
		{
			// 친구 사진 요청
			XMainManager.instance.PushWait( gameObject, "UserPhotoURL" );
			Dictionary< string, string > photoPost = new Dictionary< string, string >();
			photoPost.Add( "useruid", m_userID.ToString() );
			StartCoroutine( ZGameNet.ReqServer( ZGameURL.UserPhotoURL, photoPost, OnNetUserPhoto ) );
		}

	}

	private void OnButtonOK()
	{
		Debug.Log( "OnButtonOK" );

		// This wait key is popped in OnNetRecommendConfirm.
		XMainManager.instance.PushWait( gameObject, "RecommanderConfirmURL" );
		Dictionary< string, string > post = new Dictionary< string, string >();
		post.Add( "key", m_couponKey );
		StartCoroutine( ZGameNet.ReqServer( ZGameURL.RecommanderConfirmURL, post, OnNetRecommendConfirm ) );
	}

	private void OnButtonCancel()
	{
	}


	private void OnNetRecommendConfirm( int result, JsonData jsonData )
	{
		XMainManager.instance.PopWait( gameObject, "RecommanderConfirmURL" );

		if( result == ZGameNet.ZERROR_NONE )
		{
			try
			{
				int ret = int.Parse( jsonData[ "status" ].ToString() );
				// Status 0 adds each listed item to the player, passing each entry's two ints to
				// AddItem; 1, 2 and any other value only show a message.
				switch( ret )
				{
				case 0:
					for( int i = 0 ; i < jsonData[ "items" ].Count ; ++i )
					{
						ZGameApp.Player.AddItem( int.Parse( jsonData[ "items" ][ i ][ 0 ].ToString() ), int.Parse( jsonData[ "items" ][ i ][ 1 ].ToString() ) );
					}
					XMainManager.instance.MessageBox( "추천인이 정상적으로 등록되었습니다.", "확인", null, null );
					gameObject.SetActive( false );
					break;
				case 1:
					XMainManager.instance.MessageBox( "이미 추천인이 등록되었습니다.\n추천인은 한명만 등록할 수 있습니다.", "확인", null, null );
					gameObject.SetActive( false );
					break;
				case 2:
					XMainManager.instance.MessageBox( "자신을 추천인으로 등록할 수 없습니다.", "확인", null, null );
					gameObject.SetActive( false );
					break;
				default:
					XMainManager.instance.MessageBox( "유효하지 않은 쿠폰번호입니다.", "확인", null, null );
					gameObject.SetActive( false );
					break;
				}
			}
			catch( KeyNotFoundException e )
			{
				Debug.LogException( e );
			}
		}
	}

	private void OnNetUserPhoto( int result, JsonData jsonData )
	{
		// The wait ends here, before the image download for OnNetPhoto begins.
		XMainManager.instance.PopWait( gameObject, "UserPhotoURL" );

		if( result == ZGameNet.ZERROR_NONE )
		{
			string url;

			try
			{
				url = jsonData[ "src" ].ToString();
				// A src of "0" skips the download and leaves the icon as it is.
				if( url != "0" )
				{
					ZGameNet.ReqUserPhoto( url, OnNetPhoto );
					return;
				}
			}
			catch( KeyNotFoundException e )
			{
				Debug.LogException( e );
			}
		}
	}

	private void OnNetPhoto( int result, Texture texPhoto )
	{
		if( result == ZGameNet.ZERROR_NONE && texPhoto != null )
		{
			ZUser.SetUserPhoto( m_userID, texPhoto );
			// Unity's overloaded null check: the panel may be destroyed before the download ends,
			// and the cache is still updated.
			if( this != null )
			{
				texUserIcon.mainTexture = texPhoto;
			}
		}
	}
}
