// The scene table: the least that the missing Unity scene files held. For each scene its root object and
// manager component, the components that sit on placeholder objects, and the references and event
// wiring (NGUI button messages, tween callbacks) that the code reads but never sets.
using UnityEngine;

public static class Scenes
{
	public static void Register()
	{
		PlayerLoop.RegisterScene("Login", Login);
		PlayerLoop.RegisterScene("Main", () => new GameObject("Main"));
		PlayerLoop.RegisterScene("Play", () => Play("Play"));
		PlayerLoop.RegisterScene("StumPlayer", () => Play("StumPlayer"));
	}

	#region wiring
	static void Button(GameObject button, GameObject target, string functionName)
	{
		UIButtonMessage message = button.AddComponent<UIButtonMessage>();
		message.target = target;
		message.functionName = functionName;
	}

	static void Activate(GameObject button, GameObject target, bool state = true)
	{
		UIButtonActivate activate = button.AddComponent<UIButtonActivate>();
		activate.target = target;
		activate.state = state;
	}

	static T Tween<T>(GameObject go, GameObject receiver, string callWhenFinished, float duration, bool playing = true) where T : UITweener
	{
		T tween = go.GetComponent<T>();
		tween.eventReceiver = receiver;
		tween.callWhenFinished = callWhenFinished;
		tween.duration = duration;
		tween.enabled = playing;
		return tween;
	}

	static void MessageBox(GameObject box)
	{
		XMessageBox messageBox = box.GetComponent<XMessageBox>();
		Button(messageBox.positiveButton, box, "OnButtonPositive");
		Button(messageBox.negativeButton, box, "OnButtonNegative");
	}

	static GameObject Child(GameObject parent, string name, bool active = false)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		go.SetActive(active);
		return go;
	}

	// fills an array field the scene sized: NAME0, NAME1, ... under the parent
	static void Fill<T>(T[] array, GameObject parent, string name) where T : Component
	{
		for (int i = 0; i < array.Length; i++) array[i] = Child(parent, name + i, true).AddComponent<T>();
	}

	// a reference the scene held to an object of its own, where a placeholder stood
	static T Use<T>(T placeholder, T used) where T : Object
	{
		Object.DestroyImmediate(placeholder is Component c ? c.gameObject : placeholder);
		return used;
	}
	#endregion

	static void Login()
	{
		GameObject root = new GameObject("Login");
		root.AddComponent<XScreenLock>();
		XLoginManager manager = root.AddComponent<XLoginManager>();
		manager.mainCamera.gameObject.AddComponent<UICamera>();
		manager.cameraEffect.reciever = root;
		manager.labelLoadStatus.transform.parent = manager.loadingObject.transform;
		manager.sliderLoading.transform.parent = manager.loadingObject.transform;
		MessageBox(manager.MessageBoxObject);

		// the Alremex logo fades in; its tween's end starts the version check
		manager.spAlremex.gameObject.AddComponent<XLoginAlremex>();
		Tween<TweenAlpha>(manager.spAlremex.gameObject, root, "OnAlremexTweenComplete", 0.5f);

		XLoginObject login = manager.LoginObject.AddComponent<XLoginObject>();
		Tween<TweenAlpha>(login.tweenAlpha.gameObject, manager.LoginObject, "OnBlurTweenComplete", 0.3f);
		Activate(manager.loginBtn, manager.LoginObject);
		Button(manager.touchBtn, root, "NextScene");
		Button(manager.TestPlayerBtn, root, "OpenTestPlayer");

		// the account panel slides in and out, then hides
		manager.AccoutObject.AddComponent<XAccountObject>();
		Tween<TweenPosition>(manager.AccoutObject, manager.AccoutObject, "OnTweenComplete", 2f, false);

		XCreditObject credit = Child(root, "CreditObject").AddComponent<XCreditObject>();
		credit.screenObj = manager.ScreenObject;
		credit.visualizerObj = manager.visualizerObj;
		Activate(manager.creaditBtn, credit.gameObject);
		Activate(manager.creaditBtn, manager.ScreenObject, false);
	}

	const string Tips = "<TOOLTIP><TIP>스텀 게이지가 차면 STUM TIME 버튼으로 점수를 몇 배로 받으세요.</TIP>"
		+ "<TIP>롱 노트는 끝날 때까지 누르고 있다가 제때 떼세요.</TIP><TIP>슬라이드 노트는 손가락으로 따라가세요.</TIP></TOOLTIP>";

	// the play scene (the tool's StumPlayer scene is the same; XPlayManager shows the tool controller in tool mode)
	static void Play(string name)
	{
		GameObject root = new GameObject(name);
		XPlayManager manager = root.AddComponent<XPlayManager>();
		manager.objLoading.AddComponent<XLoading>().toopTipAsset = new TextAsset(Tips);
		Button(Child(manager.objOption, "resumeButton", true), root, "GameResume");
		Button(Child(manager.objOption, "exitButton", true), root, "OnGameExit");

		XNoteManager notes = manager.noteManager;
		notes.playerManager = Use(notes.playerManager, manager);
		notes.VisManager = Use(notes.VisManager, manager.objVisualizer);
		Tween<TweenAlpha>(notes.screenBlur, null, null, 0.5f, false);
		XDecideRing ring = notes.objDecideRing;
		Fill(ring.spriteRing, ring.gameObject, "spriteRing");
		Fill(ring.spriteEffect, ring.gameObject, "spriteEffect");
		Fill(ring.spriteEffect2, ring.gameObject, "spriteEffect2");

		// the note prefabs
		notes.RingNotePrefab.AddComponent<XRingNote>();
		notes.LongNotePrefab.AddComponent<XLongNote>();
		XSlideNote slide = notes.LinkNotePrefab.AddComponent<XSlideNote>();
		slide.ringPrefab.AddComponent<XSlideRing>();
		slide.slideStartColor = new[] { Color.white, Color.yellow };
		slide.slideEndColor = new[] { Color.blue, Color.red };
		notes.SoundNotePrefab.AddComponent<XSoundNote>();

		// the status panel shows while a song plays
		XPlayStatus status = notes.playStatus;
		status.transform.parent = manager.objGamePlay.transform;
		status.noteManager = Use(status.noteManager, notes);
		notes.stumTimeButton = Use(notes.stumTimeButton, status.stumTimeButton);
		Button(status.stumTimeButton, notes.gameObject, "OnButtonStumTime");
		Fill(status.spPassiveItem, status.gameObject, "spPassiveItem");
		Fill(status.spActiveItem, status.gameObject, "spActiveItem");
		Fill(status.spCapsuleItem, status.gameObject, "spCapsuleItem");
		Button(status.spActiveItem[0].gameObject, status.gameObject, "OnClickTimeMachine");
		Button(status.spActiveItem[1].gameObject, status.gameObject, "OnClickShield");
		status.checkBoxScreenLock.eventReceiver = status.gameObject;
		status.checkBoxScreenLock.functionName = "OnScreenLockCheck";
		status.screenLockTween = Tween<TweenAlpha>(status.checkBoxScreenLock.gameObject, status.gameObject, "OnScreenLockTweenComplete", 3f, false);
		Tween<TweenPosition>(status.musicInfo.gameObject, status.musicInfo.gameObject, "OnTweenComplete", 3f, false);
		Tween<TweenScale>(status.comboBonus.labelText1.gameObject, status.comboBonus.gameObject, "HideCombo", 1f, false);
		Tween<TweenAlpha>(status.luckyLineEffect, status.gameObject, "OnLuckyTimeTweenComplete", 1.5f, false);
		Tween<TweenAlpha>(status.stumStarterEffect, status.gameObject, "OnStumStarterTweenComplete", 1.5f, false);
		Tween<TweenAlpha>(status.reviveEffect, status.gameObject, "OnReviveTweenComplete", 1.5f, false);
		status.addScoreEffect.addScoreEmitPrefab.AddComponent<XAddScoreEmit>();

		// the tool controller (tool mode)
		XPlayControl control = manager.objToolController.AddComponent<XPlayControl>();
		control.noteManager = Use(control.noteManager, notes);
		Button(control.uiPlayButton.gameObject, control.gameObject, "OnPlayButton");
		control.uiTimeSlider.eventReceiver = control.gameObject;
		control.uiTimeSlider.functionName = "OnTimeChange";
		control.uiSpeedSlider.eventReceiver = control.gameObject;
		control.uiSpeedSlider.functionName = "OnSpeedChange";
	}
}
