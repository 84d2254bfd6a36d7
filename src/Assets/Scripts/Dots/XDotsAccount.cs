/*
 * Drives an account settings screen: it loads the player's profile from the server, lets the user
 * edit first name, last name and gender, upload a photo into one of four slots, link or unlink
 * Facebook and Twitter, open sub-screens, and request withdrawal or a new verification email. Each
 * server request pushes a wait marker on XDotsManager before the coroutine starts, and the
 * matching callback pops it; while a wait is active, Escape does not close the screen. Name and
 * gender edits keep last-confirmed copies so a failed request can roll the inputs back. The
 * selected photo slot is shared state that runs from picker through editor, resize and upload to
 * the result callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// The OnDotsEnable and OnDotsDisable overrides are empty, so all setup happens in the Unity
/// lifecycle methods and in InitAccount.
/// </summary>
public class XDotsAccount : XDots
{
    public UILabel labelUserID;

    public UIInput inputFirstName;
    public UIInput inputLastName;
    public UILabel labelPhone;
    public UILabel labelEmail;
    public UICheckbox checkMale;
    public UICheckbox checkFemale;
    /// <summary>
    /// Slot numbers 1 to 4 map to indexes 0 to 3 here and in ZGameApp.Player.userPhoto through slot
    /// - 1.
    /// </summary>
    public UITexture[] texPhoto = new UITexture[4];
    public GameObject selectPhotoObj;

    public GameObject ChangePhonePrefab;
    public GameObject ChangeEmailPrefab;
    public GameObject DotsPolicyPrefab;
    public GameObject GPSPolicyPrefab;
    public GameObject PrivacyPolicyPrefab;
    public GameObject UsingPolicyPrefab;
    public GameObject ContactUsPrefab;

    public UILabel labelFacebookStatus;
    public UILabel labelTwitterStatus;

    /// <summary>
    /// Stays false until InitAccount runs, so an enable before initialisation sends no info
    /// request; later re-enables refresh the data.
    /// </summary>
    bool m_bInitAccount = false;
    /// <summary>
    /// 0 means no slot is selected; only 1 to 4 let the picker open and an upload go through.
    /// </summary>
    int m_iSelectPhotoSlot = 0;
    /// <summary>
    /// Holds the texture being uploaded between the request and OnNetUploadPhoto, which assigns it
    /// on success and then clears it.
    /// </summary>
    Texture m_texUpload = null;

    /// <summary>
    /// m_firstName, m_lastName and m_savedGender hold the last values the server accepted, and
    /// OnNetChangeAccount restores them when a change fails.
    /// </summary>
    string m_firstName = null;
    string m_lastName = null;
    /// <summary>
    /// The gender as currently requested; it is set before the server answers and reverts to
    /// m_savedGender if the request fails.
    /// </summary>
    string m_gender = null;
    string m_savedGender = string.Empty;
    string[] m_phoneNumber = new string[3];

    void Awake()
    {
        // Starts empty, so the first check of either gender box counts as a change and sends a
        // request.
        m_gender = string.Empty;
    }

    void Start()
    {
    }
	
	void Update ()
    {
        // Escape is the Android back key in Unity; it is ignored while a server wait is pending so
        // the screen is not closed under an open request.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (XDotsManager.GetInstance().inputWait.isWait == false)
                OnButtonBack();
        }
    }

    void OnEnable()
    {
        // Each subscription here is removed in OnDisable, so picker and SNS callbacks reach this
        // screen only while it is active.
        EtceteraAndroidManager.albumChooserSucceededEvent += OnTextureLoadedSuccess;
        EtceteraAndroidManager.photoChooserSucceededEvent += OnTextureLoadedSuccess;
        EtceteraAndroidManager.albumChooserCancelledEvent += OnTextureLoadedCancelled;
        EtceteraAndroidManager.photoChooserCancelledEvent += OnTextureLoadedCancelled;        
        
        FacebookManager.sessionOpenedEvent += OnFacebookSessionOpenedEvent;
        FacebookManager.loginFailedEvent += OnFacebookLoginFailedEvent;

        TwitterManager.loginSucceededEvent += OnTwitterLoginSucceedEvent;
        TwitterManager.loginFailedEvent += OnTwitterLoginFailEvent;

        // Skipped on the first enable, because InitAccount sends the same request itself.
        if (m_bInitAccount)
        {
            XDotsManager.GetInstance().PushWait(this.gameObject);
            Dictionary<string, string> reqpacket = new Dictionary<string, string>()
            {
                {"useruid", ZGameApp.Player.uid.ToString()},
            };
            StartCoroutine(ZGameNet.ReqServer(ZGameURL.DotsAccountInfoURL, reqpacket, OnNetAccountInfo));
        }

        // Refreshes the link labels each time the screen appears, since the SNS session may have
        // changed while it was hidden.
        UpdateSNSStatus();
    }
    void OnDisable()
    {
        EtceteraAndroidManager.albumChooserSucceededEvent -= OnTextureLoadedSuccess;
        EtceteraAndroidManager.photoChooserSucceededEvent -= OnTextureLoadedSuccess;
        EtceteraAndroidManager.albumChooserCancelledEvent -= OnTextureLoadedCancelled;
        EtceteraAndroidManager.photoChooserCancelledEvent -= OnTextureLoadedCancelled;

        FacebookManager.sessionOpenedEvent -= OnFacebookSessionOpenedEvent;
        FacebookManager.loginFailedEvent -= OnFacebookLoginFailedEvent;

        TwitterManager.loginSucceededEvent -= OnTwitterLoginSucceedEvent;
        TwitterManager.loginFailedEvent -= OnTwitterLoginFailEvent;
    }

    void OnDestroy()
    {
        // Stops pending request coroutines so no callback runs after the object is destroyed.
        StopAllCoroutines();
    }

    public override void OnDotsEnable()
    {

    }

    public override void OnDotsDisable()
    {

    }

    /// <summary>
    /// A photoSlot of 1 to 4 preselects that slot and opens the photo chooser; the default 0 or any
    /// out-of-range value such as 5 leaves the chooser closed.
    /// </summary>
    public void InitAccount(int photoSlot=0)
    {
        labelUserID.text = ZGameApp.Player.userName;

        XDotsManager.GetInstance().PushWait(this.gameObject);
        Dictionary<string, string> reqpacket = new Dictionary<string, string>()
        {
            {"useruid", ZGameApp.Player.uid.ToString()},
        };
        StartCoroutine(ZGameNet.ReqServer(ZGameURL.DotsAccountInfoURL, reqpacket, OnNetAccountInfo));

        if(photoSlot>=1 && photoSlot<=4)
        {
            m_iSelectPhotoSlot = photoSlot;
            selectPhotoObj.SetActive(true);
        }

        m_bInitAccount = true;
    }

    void UpdateSNSStatus()
    {
        // The orange color with the logout label marks a linked account; the gray color with the
        // login label marks an unlinked one.
        if (ZNativeSDK.FacebookIsValid())
        {
            labelFacebookStatus.color = new Color32(255, 140, 32, 255);  // #FF8C20
            labelFacebookStatus.text = "로그아웃";
        }
        else
        {
            labelFacebookStatus.color = new Color32(122, 122, 122, 255);
            labelFacebookStatus.text = "로그인";
        }

        if(ZNativeSDK.TwitterIsValid())
        {
            labelTwitterStatus.color = new Color32(255, 140, 32, 255);  // #FF8C20
            labelTwitterStatus.text = "로그아웃";
        }
        else
        {
            labelTwitterStatus.color = new Color32(122, 122, 122, 255);
            labelTwitterStatus.text = "로그인";
        }
    }

    #region SettingPopupDelegate
    /// <summary>
    /// Formats the parts with dashes only, so ("010","1234","5678") shows "010-1234-5678", without
    /// the prefix that OnNetAccountInfo adds.
    /// </summary>
    public void SetChangePhone(string phone1, string phone2, string phone3)
    {
        m_phoneNumber[0] = phone1;
        m_phoneNumber[1] = phone2;
        m_phoneNumber[2] = phone3;
        labelPhone.text = string.Format("{0}-{1}-{2}", phone1, phone2, phone3);
    }
    #endregion
    #region ButtonCallback
    void OnButtonBack()
    {
        XDotsManager.GetInstance().CloseDots(this.gameObject);
    }

    //계정정보
    void OnButtonChangePhone()
    {
        XDotsManager.GetInstance().AddDots(ChangePhonePrefab);
    }
    void OnButtonChangeEmail()
    {
        XDotsManager.GetInstance().AddDots(ChangeEmailPrefab);
    }
    void OnButtonDotsPolicy()
    {
        XDotsManager.GetInstance().AddDots(DotsPolicyPrefab);        
    }
    void OnButtonGPSPolicy()
    {
        XDotsManager.GetInstance().AddDots(GPSPolicyPrefab);
    }
    void OnButtonPrivacyPolicy()
    {
        XDotsManager.GetInstance().AddDots(PrivacyPolicyPrefab);
    }
    void OnButtonUsingPolicy()
    {
        XDotsManager.GetInstance().AddDots(UsingPolicyPrefab);
    }
    void OnButtonContactUs()
    {
        // AddDots returns the new instance, so the contact form can be prefilled with the label
        // text, which is the placeholder message when no email is registered.
        GameObject obj = XDotsManager.GetInstance().AddDots(ContactUsPrefab);

        XDotsContactUs dots = obj.GetComponent<XDotsContactUs>();
        dots.inputEmail.text = labelEmail.text;
    }

    void OnButtonLogout()
    {
        ZGameApp.Logout();
    }

    void OnButtonWithdraw()
    {
        // isEmailVerify is set from the info response in OnNetAccountInfo; without verification
        // only an alert is shown and no request is sent.
        if (ZGameApp.Player.isEmailVerify)
        {
            XDotsManager.GetInstance().PushWait(this.gameObject);
            Dictionary<string, string> reqpacket = new Dictionary<string, string>()
            {
                {"useruid", ZGameApp.Player.uid.ToString()},
            };
            StartCoroutine(ZGameNet.ReqServer(ZGameURL.DotsWithdrawURL, reqpacket, OnNetWithdraw));
        }
        else
        {
            ZNativeSDK.ShowAlert("STUM","이메일 인증을 하셔야 탈퇴가 가능합니다.", "확인", string.Empty);
        }
    }

    void OnButtonEmailResend()
    {
        XDotsManager.GetInstance().PushWait(this.gameObject);
        Dictionary<string, string> reqpacket = new Dictionary<string, string>()
        {
            {"useruid", ZGameApp.Player.uid.ToString()},
        };
        StartCoroutine(ZGameNet.ReqServer(ZGameURL.EmailcertResendURL, reqpacket, OnNetEmailResend));
    }

    //캐릭터 프로필
    void OnChangePhoto(Texture2D texture)
    {
    }

    void OnUploadPhoto(int photoSlot)
    {
        m_iSelectPhotoSlot = photoSlot;
    }

    void OnButtonChoosePhoto()
    {
        // Both picker buttons do nothing until a slot has been chosen through InitAccount or
        // OnUploadPhoto.
        if(m_iSelectPhotoSlot != 0)
        {
            ZNativeSDK.AlbumImage("userimage.jpg");
        }
    }

    void OnButtonTakePhoto()
    {
        if(m_iSelectPhotoSlot != 0)
        {
            ZNativeSDK.TakePhoto("userphoto.jpg");
        }
    }

    //개인정보
    void OnInputFirstNameSubmit(string text)
    {
        // An empty name is rejected locally, before any wait is pushed or request sent.
        if(string.IsNullOrEmpty(text))
        {
            ZNativeSDK.ShowAlert("STUM","성을 입력해 주세요.", "확인", string.Empty);
            return;
        }

        // The wait is keyed "OnNetChangeAccount" and OnNetChangeAccount pops it with the same key.
        XDotsManager.GetInstance().PushWait(this.gameObject, "OnNetChangeAccount");
        Dictionary<string, string> reqpacket = new Dictionary<string, string>()
        {
            {"type", "1"},
            {"param", text},
        };
        StartCoroutine(ZGameNet.ReqServer(ZGameURL.DotsChangeInfoURL, reqpacket, OnNetChangeAccount));
    }
    void OnInputLastNameSubmit(string text)
    {
        if(string.IsNullOrEmpty(text))
        {
            ZNativeSDK.ShowAlert("STUM","이름을 입력해 주세요.", "확인", string.Empty);
            return;
        }

        XDotsManager.GetInstance().PushWait(this.gameObject, "OnNetChangeAccount");
        Dictionary<string, string> reqpacket = new Dictionary<string, string>()
        {
            {"type", "2"},
            {"param", text},
        };
        StartCoroutine(ZGameNet.ReqServer(ZGameURL.DotsChangeInfoURL, reqpacket, OnNetChangeAccount));
    }
    void OnCheckChangeMan(bool bChecked)
    {
        if (bChecked)
        {
            // Only a real change sends a request; unchecking a box does nothing, because checking
            // the other box handles the switch.
            if (m_gender != "M")
            {
                m_gender = "M";

                XDotsManager.GetInstance().PushWait(this.gameObject, "OnNetChangeAccount");
                Dictionary<string, string> reqpacket = new Dictionary<string, string>()
                {
                    {"type", "3"},
                    {"param", m_gender},
                };
                StartCoroutine(ZGameNet.ReqServer(ZGameURL.DotsChangeInfoURL, reqpacket, OnNetChangeAccount));
            }
        }
    }
    void OnCheckChangeWoman(bool bChecked)
    {
        if (bChecked)
        {
            if (m_gender != "W")
            {
                m_gender = "W";

                XDotsManager.GetInstance().PushWait(this.gameObject, "OnNetChangeAccount");
                Dictionary<string, string> reqpacket = new Dictionary<string, string>()
                {
                    {"type", "3"},
                    {"param", "W"},
                };
                StartCoroutine(ZGameNet.ReqServer(ZGameURL.DotsChangeInfoURL, reqpacket, OnNetChangeAccount));
            }
        }
    }


    // 소셜 연결 관리
    void OnButtonFacebook()
    {
        // Login completes asynchronously through the Facebook events, which refresh the labels;
        // logout is immediate, so the labels are updated right away.
        if (!ZNativeSDK.FacebookIsValid())
        {
            ZNativeSDK.SetSessionLoginBehavior();
            ZNativeSDK.FacebookLogin();
        }
        else
        {
            ZNativeSDK.FacebookLogout();
            UpdateSNSStatus();
        }
    }

    void OnButtonTwitter()
    {
        if (ZNativeSDK.TwitterIsValid() == false)
        {
            ZNativeSDK.TwitterInit();
            ZNativeSDK.TwitterLogin();
        }
        else
        {
            ZNativeSDK.TwitterLogout();
            UpdateSNSStatus();
        }
    }
    #endregion
    #region Native
    public void OnTextureLoadedSuccess(string imagePath)
    {
        // The slot is checked again because the picker event can arrive after the selection has
        // been reset.
        if(m_iSelectPhotoSlot >= 1 && m_iSelectPhotoSlot <= 4)
        {
            if(string.IsNullOrEmpty(imagePath) == false)
            {
                Vector2 imageSize = EtceteraAndroid.getImageSizeAtPath(imagePath);
                float fMaxSize = Mathf.Max(imageSize.x, imageSize.y);

                // Limits the longer side to 512 pixels: a 2048x1536 image gets factor 512/2048 =
                // 0.25, giving 512x384; smaller images are scaled by 1.0.
                if(fMaxSize > 512.0f)
                {
                    EtceteraAndroid.scaleImageAtPath(imagePath, 512.0f / fMaxSize);
                }
                else
                {
                    EtceteraAndroid.scaleImageAtPath(imagePath, 1.0f);
                }
                Texture2D texFromFile = EtceteraAndroid.textureFromFileAtPath(imagePath);
                if(texFromFile != null)
                {
                    // The photo editor passes its result to OnResizePhoto, which continues the
                    // upload.
                    XDotsManager.GetInstance().OpenPhotoEditor(texFromFile, OnResizePhoto);
                }
            }
        }
    }

    public void OnTextureLoadedCancelled()
    {
        ZNativeSDK.ShowToast("사진등록이 취소되었습니다",false);
    }

    public void OnResizePhoto(Texture2D texture)
    {
        if(m_iSelectPhotoSlot >= 1 && m_iSelectPhotoSlot <= 4)
        {
            // Every upload is reduced to 128x128 before encoding, whatever the editor returned.
            Texture2D texResized = ZGameUtils.ResizeTexture(texture, 128, 128);
            StartCoroutine(ReqUploadPhoto(texResized));
        }
    }
    #endregion
    #region FacebookCallback
    void OnFacebookSessionOpenedEvent()
    {
        Debug.Log("Successfully logged in to Facebook");
        // A successful login fetches an app token, then posts a score, and the success toast is
        // shown only when the score post completes.
        Facebook.instance.getAppAccessToken(ZGameApp.FacebookAppID, ZGameApp.FacebookAppSecretCode, OnFacebookGetAppTokenCompletionHandler);
        UpdateSNSStatus();
    }

    void OnFacebookLoginFailedEvent(Prime31.P31Error error)
    {
        ZNativeSDK.ShowToast("페이스북에 연결되지 않았습니다.", true);
        Debug.Log("Facebook login failed: " + error);
        UpdateSNSStatus();
    }

    void OnFacebookGetAppTokenCompletionHandler(string result)
    {
        Facebook.instance.postScore(ZGameApp.Player.uid, OnFacebookPostScoreCompletionHandler);
    }

    void OnFacebookPostScoreCompletionHandler(bool result)
    {
        ZNativeSDK.ShowToast("페이스북에 연결되었습니다", true);
    }
    #endregion
    #region TwitterCallback
    void OnTwitterLoginSucceedEvent(string username)
    {
        Debug.Log("loginDidSucceedEvent.  username: " + username);
        ZNativeSDK.ShowToast("트위터에 연결되었습니다", true);
        UpdateSNSStatus();
    }

    void OnTwitterLoginFailEvent(string error)
    {
        Debug.Log("loginDidFailEvent. error: " + error);
        ZNativeSDK.ShowToast("트위터에 연결되지 않았습니다.", true);
        UpdateSNSStatus();
    }
    #endregion
    #region NetCallback
    void OnNetAccountInfo(int result, JsonData jsonData)
    {
        // The wait is popped before the result check, so a failed request still releases the
        // screen.
        XDotsManager.GetInstance().PopWait(this.gameObject);
        if (result != ZGameNet.ZERROR_NONE)
        {
            return;
        }

        try
        {
            // The user array is read by position: 1 first name, 2 last name, 3 gender, 4 email, 5
            // email-verified flag, 6 to 8 phone parts.
            if (jsonData["user"][1] != null)
            {
                inputFirstName.text = m_firstName = jsonData["user"][1].ToString();
            }
            else
            {
                inputFirstName.text = m_firstName = string.Empty;
            }

            if (jsonData["user"][2] != null)
            {
                inputLastName.text = m_lastName = jsonData["user"][2].ToString();
            }
            else
            {
                inputLastName.text = m_lastName = string.Empty;
            }

            if (jsonData["user"][3] != null)
            {
                // Both the pending and the confirmed gender are seeded here; a value other than
                // "M" or "W" leaves both checkboxes as they were.
                m_savedGender = m_gender = jsonData["user"][3].ToString();
                switch(m_gender)
                {
                    case "M":
                        checkMale.isChecked = true;
                        break;
                    case "W":
                        checkFemale.isChecked = true;
                        break;
                }
            }

            if (jsonData["user"][4] != null)
            {
                labelEmail.text = jsonData["user"][4].ToString();
            }
            else
            {
                labelEmail.text = "등록된 이메일이 없습니다";
            }

            // Only the string "1" marks the email as verified; any other value clears the flag.
            if (jsonData["user"][5].ToString() == "1")
            {
                ZGameApp.Player.isEmailVerify = true;
            }
            else
            {
                ZGameApp.Player.isEmailVerify = false;
            }

            // The phone is shown only when all three parts are present; otherwise the placeholder
            // text is displayed.
            if (jsonData["user"][6] != null && jsonData["user"][7] != null && jsonData["user"][8] != null)
            {
                m_phoneNumber[0] = jsonData["user"][6].ToString();
                m_phoneNumber[1] = jsonData["user"][7].ToString();
                m_phoneNumber[2] = jsonData["user"][8].ToString();

                labelPhone.text = string.Format("+82-{0}-{1}-{2}", m_phoneNumber[0], m_phoneNumber[1], m_phoneNumber[2]);
            }
            else
            {
                labelPhone.text = "등록된 전화번호가 없습니다";
            }
        }
        catch(System.Collections.Generic.KeyNotFoundException e)
        {
            Debug.LogException(e);
            ZNativeSDK.ShowAlert("오류", e.ToString(),"OK",string.Empty);
        }
    }

    void OnNetChangeAccount(int result, JsonData jsonData)
    {
        XDotsManager.GetInstance().PopWait(this.gameObject, "OnNetChangeAccount");
        if (result != ZGameNet.ZERROR_NONE)
        {
            ZNativeSDK.ShowToast("사용할수 없는 이름입니다.", true);

            // On failure every editable field is restored from the confirmed copies, undoing
            // whichever of the three edits was sent.
            inputFirstName.text = m_firstName;
            inputLastName.text = m_lastName;
            m_gender = m_savedGender;
            checkMale.isChecked = m_gender == "M";
            checkFemale.isChecked = m_gender == "W";
            return;
        }

        // On success the current input texts and pending gender become the new confirmed values.
        m_firstName = inputFirstName.text;
        m_lastName = inputLastName.text;
        m_savedGender = m_gender;

        ZNativeSDK.ShowToast("개인정보가 수정되었습니다", true);
    }

    void OnNetLogout(int result, JsonData jsonData)
    {
        if (result != ZGameNet.ZERROR_NONE)
        {
            return;
        }

        ZGameApp.Logout();
    }

    void OnNetWithdraw(int result, JsonData jsonData)
    {
        XDotsManager.GetInstance().PopWait(this.gameObject);
        if (result != ZGameNet.ZERROR_NONE)
        {
            return;
        }

        ZNativeSDK.ShowAlert("STUM","회원 탈퇴를 위한 인증메일이 이메일로 발송되었습니다. 인증메일을 확인하셔야 정상처리됩니다","확인", string.Empty);
    }

    IEnumerator ReqUploadPhoto(Texture2D texture)
    {       
	    // The short delay lets the editor close and the toast appear before encoding starts.
	    yield return new WaitForSeconds(0.1f);
        
        ZNativeSDK.ShowToast("사진을 업로드합니다.", false);

        // Quality 75; the encoder works over several frames, so it is polled once per frame until
        // done.
        JPGEncoder encoder = new JPGEncoder(texture, 75.0f);
        while (encoder.isDone == false)
        {
            yield return null;
        }

        byte[] bytesJPG = encoder.GetBytes();
        if (bytesJPG.Length > 0)
        {
            // The JPEG bytes are sent as a Base64 string in a form field together with the slot
            // number.
            string imgText = System.Convert.ToBase64String(bytesJPG);

            Dictionary<string, string> param = new Dictionary<string, string>()
            {
                {"slot", m_iSelectPhotoSlot.ToString()},
                {"image", imgText}
            };

            // Stored so the callback can assign the exact texture that was sent.
            m_texUpload = texture;

            XDotsManager.GetInstance().PushWait(this.gameObject);
            StartCoroutine(ZGameNet.ReqServer(ZGameURL.DotsPhotoUploadURL, param, OnNetUploadPhoto));
        }
        else
        {
            ZNativeSDK.ShowAlert("STUM", "사용할 수 없는 이미지 입니다.", "확인", string.Empty);
        }
    }

    void OnNetUploadPhoto(int result, JsonData jsonData)
    {
        XDotsManager.GetInstance().PopWait(this.gameObject);
        switch(result)
        {
            case ZGameNet.ZERROR_NONE:
                if (m_iSelectPhotoSlot >= 1 && m_iSelectPhotoSlot <= 4)
                {
                    // On success the texture goes into the on-screen slot, the player's slot array
                    // and the player's main photo.
                    texPhoto[m_iSelectPhotoSlot - 1].mainTexture = m_texUpload;
                    ZGameApp.Player.userPhoto[m_iSelectPhotoSlot - 1] = m_texUpload;
                    ZGameApp.Player.mainPhoto = m_texUpload;
                    ZNativeSDK.ShowToast("사진이 변경되었습니다.", true);
                    // Resetting the slot means a new upload needs a fresh slot selection.
                    m_iSelectPhotoSlot = 0;
                }
                break;
            default:
                ZNativeSDK.ShowAlert("STUM","사용할 수 없는 이미지 입니다.", "확인", string.Empty);
                break;
        }
        // Cleared on every result, so a later callback cannot reuse a stale texture.
        m_texUpload = null;
    }

    void OnNetEmailResend(int result, JsonData jsonData)
    {
        XDotsManager.GetInstance().PopWait(this.gameObject);
        switch (result)
        {
            case ZGameNet.ZERROR_NONE:
                // Only success shows an alert; any other result just releases the wait with no
                // message.
                ZNativeSDK.ShowAlert("STUM", "이메일 인증키가 발송되었습니다. 받은메일함에서 확인되지 않으면 스펨메일함을 확인해 보세요", "확인", string.Empty);
                break;
        }
    }
    #endregion
}
