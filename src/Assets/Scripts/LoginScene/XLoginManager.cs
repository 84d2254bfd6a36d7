/*
 * Drives the login scene. Awake loads saved options from PlayerPrefs into ZGameApp and locks the
 * screen to landscape. OnAlremexTweenComplete starts a location lookup and a version check;
 * depending on the result, the check opens an exit or update prompt, shows patch download
 * progress, or loads music data after one second. Once the music data is loaded, stored
 * credentials that fit the length limits trigger an automatic GameLogin; otherwise the login and
 * register buttons appear. OnNetLogin then posts the location, reads the review flag and moves on
 * to email verification or the touch-to-start state. Panels push and pop back handlers on a static
 * stack, so Escape runs the top panel's handler, or asks to quit when the stack is empty.
 */
using LitJson;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/** XLoginManager	
 * METHOD
 *   - AppQuit()    
 *   - OpenTestPlayer()
 *   - PushWait()
 *   - PopWait()
 *   - GameLogin()
 *   - MessageBox()
 *   - LoginComplete()
 *   - OnButtonVerifyComplete()
 *   - EnableLogin()
 *   - EnableTouch()
 *   - NextScene()
 *   - OnNetVersion()
 *   - OnNetLogin()
 *   - OnUpdateMsgBox()	
 *   - OnNetDownPatchFile()
 *   - OnMusicLoadUpdate()
 *   - OnMusicLoadComplete()
 *   - LocationInit()
 */
public class XLoginManager : MonoBehaviour 
{    
	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so instance is null before Awake runs and after this
	/// object is destroyed.
	/// </summary>
	private static XLoginManager	s_instance;
	
	public XInputWait	inputWait;
	public GameObject	AccoutObject;
	public GameObject	LoginObject;
	public GameObject	ScreenObject;	
	public GameObject	verifyObject;
	public GameObject	MessageBoxObject;
	public GameObject	visualizerObj;
	public GameObject	loginBtn;
	public GameObject	registerBtn;
	public GameObject	touchBtn;	
	public GameObject	TestPlayerBtn;
	public GameObject	creaditBtn;
	public GameObject	languageBtn;
	public GameObject	loadingObject;
	public UILabel		labelLoadStatus;	
	public UISlider		sliderLoading;
		
	public XLoginCameraEffect	cameraEffect;
	public Camera				mainCamera;
	public UISprite				spAlremex;		

	/// <summary>
	/// Holds the patch download passed to OnNetDownPatchFile so that Update can copy its progress
	/// into the slider every frame; OnNetVersion clears it when the version check ends.
	/// </summary>
	WWW		m_loadWWW = null;
	/// <summary>
	/// Records whether the current login came from account registration, so that LoginComplete
	/// shows the verify panel instead of going straight to the touch button.
	/// </summary>
	bool	m_bRegisteAccount = false;
	
	/// <summary>
	/// Pairs a panel with the action to run when Escape is pressed while that panel is the top
	/// entry.
	/// </summary>
	private class XBackEvent
	{
		public GameObject	obj;
		public System.Action	eventHandle;
	
		public XBackEvent(GameObject o, System.Action handle)
		{
			obj = o;
			eventHandle = handle;
		}
	}
	
	/// <summary>
	/// Static, so entries outlive any one manager until OnDestroy clears them; pushes and pops must
	/// follow the order in which panels are enabled and disabled.
	/// </summary>
	static Stack<XBackEvent> backEventStack = new Stack<XBackEvent>();	
	public static XLoginManager instance { get { return s_instance; } }

	//-------------------------------------------------------------------------------------------
	void Awake()
	{
		s_instance = this;

		ZGameApp.DeviceUID			= SystemInfo.deviceUniqueIdentifier;
		Screen.sleepTimeout 		= SleepTimeout.NeverSleep;		
		ZGameApp.screen_width		= Screen.width;
		ZGameApp.screen_height		= Screen.height;
		ZGameUtils.ScreenWidthAdjustment(this.gameObject);

		// Each flag is stored as an int where 1 means on, and a missing key defaults to 1, so a
		// fresh install starts with every option enabled.
		ZGameApp.bVibration		= PlayerPrefs.GetInt("bVibration", 1) == 1;		
		ZGameApp.bBGM			= PlayerPrefs.GetInt("bBGM", 1) == 1;
		ZGameApp.bPreMusic		= PlayerPrefs.GetInt("bPreMusic", 1) == 1;
		ZGameApp.bDataAlram		= PlayerPrefs.GetInt("bDataAlram", 1) == 1;
		ZGameApp.bPushAlram		= PlayerPrefs.GetInt("bPushAlram", 1) == 1;
		ZGameApp.bGyroSensor	= PlayerPrefs.GetInt("bGyroSensor", 1) == 1;
		ZGameApp.bNoteGuide		= PlayerPrefs.GetInt("bNoteGuide", 1) == 1;
		ZGameApp.bVisualizer	= PlayerPrefs.GetInt("bVisualizer", 1) == 1;

		// Each key falls back to the current ZGameApp value, so a setting changes only when a
		// value was saved.
		ZGameApp.vis_brightness = PlayerPrefs.GetFloat("vis_brightness", ZGameApp.vis_brightness);
		ZGameApp.vis_glow		= PlayerPrefs.GetFloat("vis_glow", ZGameApp.vis_glow);
		ZGameApp.vis_blur		= PlayerPrefs.GetInt("vis_blur", ZGameApp.vis_blur);

		// Allowing auto-rotation only in the two landscape directions keeps the scene landscape
		// while still letting the device flip.
		Screen.orientation						= ScreenOrientation.AutoRotation;
		Screen.autorotateToLandscapeLeft		= true;
		Screen.autorotateToLandscapeRight		= true;
		Screen.autorotateToPortrait				= false;
		Screen.autorotateToPortraitUpsideDown	= false;

		// The visualizer and screen stay hidden, and the camera clears to solid black, until
		// OnAlremexTweenComplete turns them on and switches to the skybox.
		visualizerObj.SetActive(false);
		ScreenObject.SetActive(false);

		mainCamera.backgroundColor	= new Color32(0, 0, 0, 255);		
		mainCamera.clearFlags		= CameraClearFlags.SolidColor;

		TestPlayerBtn.SetActive(false);	
	}

	//-------------------------------------------------------------------------------------------
	void Start()
	{
		ZGameApp.bToolMode	= false;	
		m_bRegisteAccount	= false;		
		
		// The visualizer's audio source is used for background music, so its volume follows the
		// saved BGM flag.
		if (ZGameApp.bBGM) {
			visualizerObj.audio.volume = 1.0f;
		} else {
			visualizerObj.audio.volume = 0.0f;
		}
	}

	//-------------------------------------------------------------------------------------------
	void Update()
	{
		// While a patch WWW is held, its progress (0 to 1) is mirrored in the slider.
		if (m_loadWWW != null) {
			sliderLoading.sliderValue = m_loadWWW.progress;
		}

		// Escape is ignored while inputWait reports a pending wait. Otherwise the top handler runs
		// without being popped, because each panel pops its own entry when it is disabled.
		if (Input.GetKeyDown(KeyCode.Escape) && inputWait.isWait == false) {
			if (backEventStack.Count > 0) {
				XBackEvent xback = backEventStack.Peek();
				xback.eventHandle();
			}
			else {
				MessageBox("STUM을 종료하시겠습니까?", "확인", "취소", OnExitGame);
			}
		}
		
		// Spins the camera around its vertical axis at 2 degrees per second.
		mainCamera.transform.Rotate(0, Time.deltaTime * 2, 0);		
	}

	//-------------------------------------------------------------------------------------------
	void OnDestroy()
	{
		StopAllCoroutines();

		m_loadWWW = null;
		s_instance = null;	
		// Empties the shared stack so that handlers for destroyed panels do not carry over into
		// the next load of this scene.
		backEventStack.Clear();
	}

	//-------------------------------------------------------------------------------------------
	void OnAlremexTweenComplete()
	{
		// Reveals the scene and starts the location and version coroutines side by side; the
		// version check reports back through OnNetVersion, and through OnNetDownPatchFile when it
		// fetches a patch.
		visualizerObj.SetActive(true);
		ScreenObject.SetActive(true);
		spAlremex.gameObject.SetActive(false);
		mainCamera.backgroundColor = new Color32(21, 21, 21, 5);
		mainCamera.clearFlags = CameraClearFlags.Skybox;
		
		if (ZGameURL.isTestServer) {
			MessageBox("테스트 서버로 접속됩니다.", "확인", null, null);
		}
		
		//	start Location
		StartCoroutine(LocationInit());
		
		// check build version		
		StartCoroutine(ZReqVersion.ReqVersion(OnNetVersion, OnNetDownPatchFile));
	}

	//-------------------------------------------------------------------------------------------
	void OnExitGame(bool bOK) 
	{
		// Hides the main panels, then quits half a second later; Invoke looks AppQuit up by name,
		// so renaming that method stops quitting.
		if (bOK) {
			AccoutObject.SetActive(false);
			LoginObject.SetActive(false);
			ScreenObject.SetActive(false);
			visualizerObj.SetActive(false);
			Invoke("AppQuit", 0.5f);
		} 
	}
	
	//-------------------------------------------------------------------------------------------
	void AppQuit()
	{
		Application.Quit();
	}
	
	//-------------------------------------------------------------------------------------------
	public void OpenTestPlayer()
	{
		ZGameApp.LoadStumPlayerScene();
	}

	//-------------------------------------------------------------------------------------------
	void OnCameraEffectComplete()
	{
	
	}

	//-------------------------------------------------------------------------------------------
	public static void BackButtonPush(GameObject obj, System.Action eventHandle)
	{
		// Panels call this when enabled; the handler takes no arguments, so it must already know
		// which panel it belongs to.
		backEventStack.Push(new XBackEvent(obj, eventHandle));
	}

	//-------------------------------------------------------------------------------------------
	public static void BackButtonPop(GameObject obj)
	{
		// Pops the top entry whether or not it belongs to obj; a mismatch or an empty stack is
		// only logged.
		if (backEventStack.Count > 0) {
			XBackEvent xback = backEventStack.Pop();
			if (xback.obj != obj) {
				Debug.LogError("backEventStack : invalid object");
			}
		}
		else {
			Debug.LogError("backEventStack : stack empty");
		}
	}
	
	//-------------------------------------------------------------------------------------------
	public void PushWait(GameObject obj, string waitID = "")
    {
        // Forwards to inputWait, whose isWait state makes Update ignore Escape while requests are
        // pending.
        inputWait.PushWait(obj, waitID);
    }

	//-------------------------------------------------------------------------------------------
	public void PopWait(GameObject obj, string waitID = "")
    {
        inputWait.PopWait(obj, waitID);
    }

	//-------------------------------------------------------------------------------------------
	public void GameLogin(string userID, string userPW, bool registeAccout = false)
	{
		// Stored before the request goes out, so that LoginComplete knows which branch to take
		// once OnNetLogin succeeds.
		m_bRegisteAccount = registeAccout;
		
		// OnNetLogin pops this wait on both success and failure.
		PushWait(this.gameObject);		
		StartCoroutine(ZGameNet.ReqLogin(userID, userPW, OnNetLogin));	
	}

	//-------------------------------------------------------------------------------------------
	public void MessageBox(string desc, string positiveButton, string negativeButton, System.Action<bool> eventHandle)
	{
		// Activates the box before filling it, so callers do not have to open it first.
		MessageBoxObject.SetActive(true);
		MessageBoxObject.GetComponent<XMessageBox>().MessageBox(desc, positiveButton, negativeButton, eventHandle);
	}

	//-------------------------------------------------------------------------------------------
	public void LoginComplete()
	{ 
		ZGameMusic.LoadPlayedMusic();

		// Both branches end in the touch state: registration shows the verify panel first, and
		// OnButtonVerifyComplete finishes that step.
		if (m_bRegisteAccount) {
			verifyObject.SetActive(true);
			ZGameApp.bRegisteUser = true;
			// Reset so that any later login is treated as a plain login.
			m_bRegisteAccount = false;
		}
		else {
			EnableTouch();
			AccoutObject.SetActive(true);
		}
	}

	//-------------------------------------------------------------------------------------------
	public void OnButtonVerifyComplete()
	{
		EnableTouch();
		AccoutObject.SetActive(true);
	}

	//-------------------------------------------------------------------------------------------
	public void EnableLogin()
	{
		loginBtn.SetActive(true);
		registerBtn.SetActive(true);
		touchBtn.SetActive(false);
	}

	//-------------------------------------------------------------------------------------------
	public void EnableTouch()
	{
		// Shows the data-charge notice only once; saving 0 makes later launches skip it.
		if (ZGameApp.bDataAlram) {
			MessageBox("와이파이(Wi-fi)가 아닌 이동통신망에 접속된 상태에서 게임진행시 별도의 데이터 통화료가 부과될 수 있습니다.", "확인", null, null);
			
			PlayerPrefs.SetInt("bDataAlram", 0);
			ZGameApp.bDataAlram = false;
		}
		
		loginBtn.SetActive(false);
		registerBtn.SetActive(false);
		touchBtn.SetActive(true);
	}
	
	//-------------------------------------------------------------------------------------------
	void NextScene()
	{
		ZGameApp.LoadMainScene();
	}

	//-------------------------------------------------------------------------------------------
	void StartMusicLoad()
	{
		// Progress goes to OnMusicLoadUpdate and the final result to OnMusicLoadComplete.
		StartCoroutine(ZMusicDB.LoadMusicData(OnMusicLoadComplete, OnMusicLoadUpdate));
	}

	//-------------------------------------------------------------------------------------------
	void OnNetVersion(ZReqVersion.RESULT result, string error)
	{
		// hide loading bar if visible
		m_loadWWW = null;
		loadingObject.SetActive(false);
		
		// Every non-OK result shows the server's error text. ERROR lets admin mode carry on and
		// reveals the test-player button, while other players can only exit; UPDATE offers the
		// store page or exit.
		switch (result) {
			case ZReqVersion.RESULT.OK :
				// Invoked by name after one second, so StartMusicLoad must keep its name.
				Invoke("StartMusicLoad", 1.0f);		
				break;
				
			case ZReqVersion.RESULT.ERROR :
				TestPlayerBtn.SetActive(ZGameApp.bAdminMode);
				if (ZGameApp.bAdminMode) {
					MessageBox(error, "확인", null, null);
				}
				else {
					MessageBox(error, "게임종료", null, OnExitGame);
				}
				break;
				
			case ZReqVersion.RESULT.UPDATE :	
				MessageBox(error, "업데이트", "게임종료", OnUpdateMsgBox);
				break;
				
			case ZReqVersion.RESULT.CHECK :
				MessageBox(error, "게임종료", null, OnExitGame);
				break;
		}
	}

	//-------------------------------------------------------------------------------------------
	void OnUpdateMsgBox(bool bOK)
	{
		// Confirming opens the store page and leaves the app running; cancelling goes straight to
		// the exit path as if confirmed.
		if (bOK) {
			Application.OpenURL(ZGameURL.StumAppStoreURL);
		} else {
			OnExitGame(true);
		}
	}

	//-------------------------------------------------------------------------------------------
	void OnNetDownPatchFile(WWW www)
	{		
		// Update reads this every frame to drive the slider until OnNetVersion clears it.
		m_loadWWW = www;
		
		loadingObject.SetActive(true);
		labelLoadStatus.text 		= "게임 데이타를 업데이트 중입니다.";
		sliderLoading.sliderValue	= 0.0f;
	}

	//-------------------------------------------------------------------------------------------
	void OnMusicLoadUpdate(float fRatio)
	{
		// The first progress call opens the loading panel with its status text; later calls only
		// move the slider.
		if (loadingObject.activeSelf == false) {
			loadingObject.SetActive(true);
			labelLoadStatus.text = "게임 데이타를 초기화 중입니다.";
		}
		
		sliderLoading.sliderValue = fRatio;
	}

	//-------------------------------------------------------------------------------------------
	void OnMusicLoadComplete(string error)
	{
		// The buttons and the camera effect are set up whether or not loading failed.
		loadingObject.SetActive(false);
		creaditBtn.SetActive(true);
		TestPlayerBtn.SetActive(ZGameApp.bAdminMode);	

		cameraEffect.Play();
		
		if (error == null) {
			Debug.Log("GameData load complete.");

			// 자동로긴
			string userID = ZGameApp.UserID;
			string userPW = ZGameApp.UserPW;

		    // Auto-login runs only when both stored values exist and fit the ID and password
		    // length limits; for example, an ID shorter than minUserID falls back to the manual
		    // login buttons.
		    if (string.IsNullOrEmpty(userID) || string.IsNullOrEmpty(userPW)) {
		        EnableLogin();
		    } else if ( userID.Length < ZGameApp.minUserID || userID.Length > ZGameApp.maxUserID ||
		               	userPW.Length < ZGameApp.minUserPW || userPW.Length > ZGameApp.maxUserPW ) {
		        EnableLogin();
		    } else {                
		        Debug.Log("Game Login ...");
		        GameLogin(userID, userPW);                
		    }
		} else {
			// On a load error, only the message is shown and no login buttons are enabled.
			MessageBox(error, "확인", null, null);
		}
	}

	//-------------------------------------------------------------------------------------------
	IEnumerator LocationInit()
	{
		// Polls up to 10 times at one-second intervals while the service is initializing.
		// Coordinates are read at once, then read again one second later if the service is
		// running, and the service is stopped at the end.
		if (Input.location.isEnabledByUser) {
			int maxWait = 10;
		
			Input.location.Start();
			while (Input.location.status == LocationServiceStatus.Initializing && maxWait > 0) {
				yield return new WaitForSeconds(1);
		        maxWait--;	
			}
	
			// Coordinates are copied even when startup failed or timed out.
			ZGameApp.LocationLatitude  = Input.location.lastData.latitude;
			ZGameApp.LocationLongitude = Input.location.lastData.longitude;

			if (Input.location.status == LocationServiceStatus.Failed) {
		        Debug.LogWarning("Location init failed");
			} else if (maxWait < 1) {
		        Debug.LogWarning("Location time out");
		    } else {
            	yield return new WaitForSeconds(1);
            		
	            if (Input.location.status == LocationServiceStatus.Running) {
					ZGameApp.LocationLatitude  = Input.location.lastData.latitude;
					ZGameApp.LocationLongitude = Input.location.lastData.longitude;
	            }    
			}

			Input.location.Stop();
		} else {
			Debug.LogWarning("Location isEnabledByUser false");
		}
	}

	//-------------------------------------------------------------------------------------------
	void OnNetLogin(string error)
	{
		// Balances the PushWait in GameLogin on both outcomes.
		PopWait(this.gameObject);
		
		if (error == null) {					
				Debug.Log("Login complete.");
	
				// A coordinate of exactly 0 counts as unknown, so the position is posted only when
				// both values are nonzero, and no callback handles the reply.
				if (ZGameApp.LocationLatitude != 0 && ZGameApp.LocationLongitude != 0) {
					Dictionary<string,string> dicPost = new Dictionary<string, string>();
					dicPost.Add("latitude", ZGameApp.LocationLatitude.ToString());
					dicPost.Add("longitude", ZGameApp.LocationLongitude.ToString());
					
					StartCoroutine(ZGameNet.ReqServer(ZGameURL.PositionURL, dicPost, null));
				}		
				
				// The review flag is stored per user, with the user ID as part of the key.
				string key = ZGameApp.UserID + "_bWriteReview";
				ZGameApp.bWriteReview = PlayerPrefs.GetInt(key, 0) == 1;		
			
				LoginObject.SetActive(false);
				LoginComplete();
		} else {
				MessageBox(error, "확인", null, null);
				// A failed login goes back to manual login, with the login panel open.
				EnableLogin();
				LoginObject.SetActive(true);
		}
	}
}
