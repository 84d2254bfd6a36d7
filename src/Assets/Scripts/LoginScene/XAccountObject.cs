/*
 * Shows the player's name on each enable and loads their photo in two steps: a request for the
 * photo URL, then a download when the URL is not "0". A downloaded photo is cached in ZUser,
 * stored on the player and shown. The TweenPosition is then enabled and the login wait popped, and
 * OnTweenComplete hides the object when the tween ends.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using Prime31;

public class XAccountObject : MonoBehaviour {

    public UILabel labelUserName;
    public UITexture texUserPhoto;
    public Texture2D testTex;

    void Awake() {

    }
    
    void Start() {
    
    }
	/// <summary>
	/// Runs on every activation, so each time the object is shown it asks for the photo again.
	/// </summary>
	void OnEnable() {
        // 계정에 대한 초기화
        labelUserName.text = ZGameApp.Player.userName;

        // Popped in OnNetUserPhoto, or in OnNetPhoto when a download starts.
        XLoginManager.instance.PushWait( gameObject, string.Empty );

        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add( "useruid", ZGameApp.Player.uid.ToString() );
        
        StartCoroutine( ZGameNet.ReqServer( ZGameURL.UserPhotoURL, param, OnNetUserPhoto ) );
    }

    void OnTweenComplete() {
        gameObject.SetActive( false );
    }
    
    void OnNetUserPhoto( int result, JsonData jsonData ) {
        if( result == ZGameNet.ZERROR_NONE ) {
            try {
                string photo_url = jsonData["src"].ToString();
                // "0" means there is no photo, so the tween starts at once.
                if( photo_url != "0" ) {
                    ZGameNet.ReqUserPhoto( photo_url, OnNetPhoto );
                    // Returning here leaves the wait for OnNetPhoto to pop.
                    return;
                }
                else {
                    GetComponent<TweenPosition>().enabled = true;
                }
            }
            catch( KeyNotFoundException e ) {
                Debug.LogException( e );
            }            
        }
        else {
            GetComponent<TweenPosition>().enabled = true;
        }
        
        XLoginManager.instance.PopWait( gameObject, string.Empty );
    }
    
    void OnNetPhoto( int result, Texture texPhoto ) {
        if( result == ZGameNet.ZERROR_NONE && texPhoto != null ) {
            // The cache is filled even if this object is gone by the time the download ends.
            ZUser.SetUserPhoto( ZGameApp.Player.uid, texPhoto );
            
            // Unity's overloaded null check catches a destroyed component, since the download can
            // finish after this object was destroyed.
            if( this != null ) {
                ZGameApp.Player.mainPhoto = texPhoto;
                texUserPhoto.mainTexture = texPhoto;                            
            }
        }
        
        if( this != null ) {
            GetComponent<TweenPosition>().enabled = true;
            XLoginManager.instance.PopWait( gameObject, string.Empty );
        }
    }
}
