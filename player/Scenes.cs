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

	static T Child<T>(GameObject parent, string name) where T : Component
	{
		return Child(parent, name, true).AddComponent<T>();
	}

	static void Submit(UIInput input, GameObject receiver, string functionName)
	{
		input.eventReceiver = receiver;
		input.functionName = functionName;
	}

	static void Notify(UISlider slider, GameObject receiver, string functionName)
	{
		slider.eventReceiver = receiver;
		slider.functionName = functionName;
	}

	static void Notify(UICheckbox checkbox, GameObject receiver, string functionName)
	{
		checkbox.eventReceiver = receiver;
		checkbox.functionName = functionName;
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

		// registration popup: policy agreement, input with the checks on each submit, summary, complete
		GameObject registration = Child(root, "RegistrationObject");
		XRegistrationObject register = registration.AddComponent<XRegistrationObject>();
		Tween<TweenAlpha>(register.tweenAlpha.gameObject, registration, "OnBlurTweenComplete", 0.3f);
		Activate(manager.registerBtn, registration);
		Submit(register.inputID, registration, "OnSubmitID");
		Submit(register.inputPW, registration, "OnSubmitPW");
		Submit(register.inputPWVerify, registration, "OnSubmitPWVerify");
		Submit(register.inputNickname, registration, "OnSubmitNickname");
		XRegistrationPolicy policy = Child(root, "PolicyObject").AddComponent<XRegistrationPolicy>();
		foreach (string name in new[] { "Dot", "Gps", "Privacy", "Using" })
		{
			GameObject button = Child(register.policyObj, "open" + name + "Policy", true);
			Activate(button, policy.gameObject);
			Button(button, policy.gameObject, "Open" + name + "Policy");
		}

		// verify panel after registering: the phone code, then the email; its end leads to touch-to-start
		XRegistrationPhone phone = manager.verifyObject.AddComponent<XRegistrationPhone>();
		for (int i = 0; i < phone.inputNum.Length; i++) phone.inputNum[i] = Child<UIInput>(manager.verifyObject, "inputNum" + i);
		XRegistrationEmail email = manager.verifyObject.AddComponent<XRegistrationEmail>();
		Submit(email.inputNewEmail, manager.verifyObject, "OnSubmitEmail");
		Button(phone.nextButton.gameObject, root, "OnButtonVerifyComplete");
		Activate(phone.nextButton.gameObject, manager.verifyObject, false);

		// the option panels over the visualizer
		GlowEffect glow = manager.mainCamera.gameObject.AddComponent<GlowEffect>();
		GameObject visual = Child(root, "VisualizerOption");
		XOptionVisualizer options = visual.AddComponent<XOptionVisualizer>();
		options.visObject = manager.visualizerObj;
		options.glowEffect = glow;
		options.mainCamera = manager.mainCamera;
		Notify(options.sliderBright, visual, "OnBrightnessChange");
		Notify(options.sliderGlow, visual, "OnGlowChange");
		Notify(options.sliderBlur, visual, "OnBlurChange");
		options.checkBox = new UICheckbox[4];
		for (int i = 0; i < 4; i++)
		{
			options.checkBox[i] = Child<UICheckbox>(visual, "checkEx" + (i + 1));
			options.checkBox[i].radioButtonRoot = visual.transform;
			Notify(options.checkBox[i], visual, "OnActiveEx" + (i + 1));
		}
		Activate(Child(manager.ScreenObject, "optionBtn", true), visual);
		XOptionCredit optionCredit = Child(root, "OptionCredit").AddComponent<XOptionCredit>();
		optionCredit.visObject = manager.visualizerObj;
		optionCredit.visManager = manager.visualizerObj;
		optionCredit.glowEffect = glow;
		optionCredit.imgBlend = options.imgBlend;
		Activate(Child(visual, "creditBtn", true), optionCredit.gameObject);
	}
}
