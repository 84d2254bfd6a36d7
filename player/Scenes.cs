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
}
