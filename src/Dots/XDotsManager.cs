/*
 * Manages a stack of screens created as children of this object. Awake creates the home screen and
 * keeps it at the bottom of the stack. AddDots pushes a new screen, and CloseDots pops the top one
 * back to the screen below. OnButtonHome, or disabling the manager, collapses the stack back to
 * home. Screens animate through SendMessage calls to their tween methods. Opening switches the
 * device to portrait and clears the rotation. Escape on the home screen plays the position tween
 * in reverse, restores landscape, and then deactivates the manager. Other scripts reach the live
 * instance through GetInstance, and XInputWait gates Escape handling and delayed navigation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class XDotsManager : MonoBehaviour
{
	public UIRoot	uiRoot;

	public GameObject MainUIMgr;

	public GameObject HomePrefab;

	public GameObject AddFriendPrefab;

	public GameObject ChangePhonePrefab;

	public XInputWait inputWait;

	public GameObject photoEditor;
	public XResizePhoto resizePhoto;

	private GameObject m_HomeObject;

	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so GetInstance returns null before the first Awake
	/// and after this object is destroyed.
	/// </summary>
	private static XDotsManager s_dotsMgr;

	/// <summary>
	/// The home frame stays at the bottom and the top frame is the visible screen. Each Peek in
	/// this class relies on the stack never being empty.
	/// </summary>
	private Stack<GameObject> m_FrameStack = new Stack<GameObject> ();

	private void Awake()
	{
		s_dotsMgr = this;

		ZNativeSDK.InitSDK ();

		transform.localRotation = new Quaternion (0, 0, 0.7f, 0.7f);

		if (m_HomeObject == null)
		{
			m_HomeObject = CreateDots (HomePrefab);

			m_FrameStack.Push (m_HomeObject);
		}
	}

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (Input.GetKeyDown (KeyCode.Escape) && !inputWait.isWait)
		{
			// This only handles Escape while home is on top. Deeper screens such as XDotsPolicy
			// handle Escape themselves by closing their own frame.
			if (m_FrameStack.Peek () == m_HomeObject)
			{
				TweenPosition tweenPosition = GetComponent<TweenPosition> ();
				if (tweenPosition != null)
				{
					MainUIMgr.SetActive (true);
					// The reverse play ends by calling OnTweenClose on this object. That
					// deactivates it, which in turn runs OnDisable.
					tweenPosition.eventReceiver = gameObject;
					tweenPosition.callWhenFinished = "OnTweenClose";
					tweenPosition.Play(false);
					OnDotsClose ();
				}
			}
		}
	}

	private void OnEnable()
	{
	}

	private void OnDisable()
	{
		// Unlike OnButtonHome, this destroys the top frame as well, then resets home to the
		// origin.
		if (m_FrameStack.Peek () != m_HomeObject)
		{
			foreach (GameObject obj in m_FrameStack)
			{
				if (obj != m_HomeObject)
				{
					Destroy (obj);
				}
			}

			m_HomeObject.transform.localPosition = Vector3.zero;
			m_HomeObject.SetActive (true);
			m_FrameStack.Clear ();
			m_FrameStack.Push (m_HomeObject);
		}
	}

	private void OnDestroy()
	{
		s_dotsMgr = null;
	}

	public void PushWait(GameObject obj, string waitID = "")
	{
		inputWait.PushWait (obj, waitID);
	}

	public void PopWait(GameObject obj, string waitID = "")
	{
		inputWait.PopWait (obj, waitID);
	}
	
	private void OnButtonHome()
	{
		if (m_FrameStack.Peek () != m_HomeObject)
		{
			// The top frame is taken off before the others are destroyed, so it survives to
			// receive PlayTweenDestroy.
			GameObject backObject = m_FrameStack.Pop ();

			foreach (GameObject obj in m_FrameStack)
			{
				if (obj != m_HomeObject)
				{
					Destroy (obj);
				}
			}
			
			m_HomeObject.SetActive (true);
			m_FrameStack.Clear ();
			m_FrameStack.Push (m_HomeObject);

			backObject.SendMessage ("PlayTweenDestroy");
			m_HomeObject.SendMessage ("PlayTweenShow");
		}
	}

	private void OnTweenOpen()
	{
		MainUIMgr.SetActive (false);

		Screen.orientation = ScreenOrientation.Portrait;

		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;

		// 핸드폰 기종에 따른 스크린 사이즈를 맞추기 위해서 
		// 약간의 딜레이를 준다.
		// 딜레이 없이 할경우 카메라 서정이 맞지 않음.
		// 딜레이는 안드로이드의 경우 180도 돌때 높이가 변하기 때문...
		StartCoroutine(SetScreenAdjustment());
	}

	IEnumerator SetScreenAdjustment()
	{
		yield return new WaitForSeconds(0.01f);

		yield return new WaitForEndOfFrame();

		yield return new WaitForFixedUpdate();
		
		ZGameUtils.ScreenHeightAdjustment(gameObject);
	}

	private void OnTweenClose()
	{
		gameObject.SetActive(false);
	}

	private void OnTweenOpenAddFriend()
	{
		OnTweenOpen ();

		StartCoroutine(GotoAddFriend());
	}

	IEnumerator GotoAddFriend()
	{
		// Polls once per frame and only adds the screen after every pending input wait has ended.
		while(GetInstance().inputWait.isWait)
		{	
			yield return null;
		}
		
		AddDots (AddFriendPrefab);
	}

	private void OnTweenOpenChangePhone()
	{
		OnTweenOpen ();
		
		StartCoroutine(GotoChangePhone());
	}
	
	IEnumerator GotoChangePhone()
	{
		while(GetInstance().inputWait.isWait)
		{	
			yield return null;
		}
		
		AddDots (ChangePhonePrefab);
	}

	private void OnTweenOpenAccout()
	{
		OnTweenOpen ();

		StartCoroutine(GotoOption());
	}

	IEnumerator GotoOption()
	{
		while(GetInstance().inputWait.isWait)
		{	
			yield return null;
		}

		m_HomeObject.SendMessage ("OnButtonOption");
	}

	private void OnDotsClose()
	{
		ZGameUtils.ScreenWidthAdjustment (gameObject);

		// Forces landscape first, then switches to AutoRotation, which the flags above limit to
		// the two landscape sides.
		Screen.orientation = ScreenOrientation.LandscapeLeft;
		Screen.autorotateToLandscapeLeft = true;
		Screen.autorotateToLandscapeRight = true;
		Screen.autorotateToPortrait = false;
		Screen.autorotateToPortraitUpsideDown = false;
		
		Screen.orientation = ScreenOrientation.AutoRotation;
		
		// Restores the rotation that Awake sets and OnTweenOpen clears.
		transform.localRotation = new Quaternion (0, 0, 0.7f, 0.7f);
	}

	public void OpenPhotoEditor(Texture2D tex, System.Action<Texture2D> eventHandler)
	{
		photoEditor.SetActive(true);

		resizePhoto.InitPhoto(tex, eventHandler);
	}

	public void ClosePhotoEditor()
	{
		photoEditor.SetActive(false);
	}
	
	public static XDotsManager GetInstance()
	{
		return s_dotsMgr;
	}

	public GameObject AddDots(GameObject prefab)
	{
		GameObject currObject = m_FrameStack.Peek ();

		GameObject newObject = CreateDots (prefab);

		m_FrameStack.Push (newObject);
		
		currObject.SendMessage ("PlayTweenHide");
		newObject.SendMessage ("PlayTweenCreate");
		return newObject;
	}

	public void CloseDots(GameObject obj)
	{
		// Only the top frame can be closed, and a frame must remain beneath it to Peek. The home
		// frame provides that for any screen pushed by AddDots.
		if (m_FrameStack.Peek () == obj)
		{
			GameObject backObject = m_FrameStack.Pop ();
			GameObject currObject = m_FrameStack.Peek ();

			currObject.SetActive (true);

			backObject.SendMessage ("PlayTweenDestroy");
			currObject.SendMessage ("PlayTweenShow");
		}
		else
		{
			Debug.LogError ("can't found dots object");
		}
	}

	private GameObject CreateDots(GameObject prefab)
	{
		GameObject obj = Instantiate (prefab, Vector3.zero, Quaternion.identity) as GameObject;
		// Parenting the screen and resetting its local transform places it at the manager's origin
		// with unit scale, whatever the prefab's own placement.
		obj.transform.parent = transform;
		obj.transform.localPosition = Vector3.zero;
		obj.transform.localRotation = Quaternion.identity;
		obj.transform.localScale = Vector3.one;
		return obj;
	}
}
