// The scene table: the least that the missing Unity scene files held. For each scene its root object and
// manager component, the components that sit on placeholder objects, and the references and event
// wiring (NGUI button messages, tween callbacks) that the code reads but never sets.
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Builds each scene in code when the scene loader asks for it. Each builder makes a root object,
/// adds the scene's manager component, then wires buttons, tweens and references that the game code
/// expects to find already set.
/// </summary>
public static class Scenes
{
	/// <summary>
	/// Registers one builder per scene name. Two names share the same play builder and differ only
	/// in the root's name.
	/// </summary>
	public static void Register()
	{
		// The name "Main" is built by Lobby, so "Main" is the name to load or look up, not
		// "Lobby".
		PlayerLoop.RegisterScene("Login", Login);
		PlayerLoop.RegisterScene("Main", Lobby);
		// The lambdas pass the scene name through, so the root object of each play scene carries
		// the name it was loaded by.
		PlayerLoop.RegisterScene("Play", () => Play("Play"));
		PlayerLoop.RegisterScene("StumPlayer", () => Play("StumPlayer"));
	}

	#region wiring
	/// <summary>
	/// Adds a new UIButtonMessage on every call rather than reusing one. A button wired twice sends
	/// both messages on a click; the category buttons, for example, are wired here and again in
	/// MusicList.
	/// </summary>
	static void Button(GameObject button, GameObject target, string functionName)
	{
		UIButtonMessage message = button.AddComponent<UIButtonMessage>();
		message.target = target;
		message.functionName = functionName;
	}

	/// <summary>
	/// Adds a UIButtonActivate that sets target active to state on a click. Several calls on one
	/// button stack up, so one tap can show one panel and hide another.
	/// </summary>
	static void Activate(GameObject button, GameObject target, bool state = true)
	{
		UIButtonActivate activate = button.AddComponent<UIButtonActivate>();
		activate.target = target;
		activate.state = state;
	}

	/// <summary>
	/// Configures a tween that must already sit on go, since GetComponent is used and nothing is
	/// added. It returns the same component so the caller can keep a reference to it.
	/// </summary>
	static T Tween<T>(GameObject go, GameObject receiver, string callWhenFinished, float duration, bool playing = true) where T : UITweener
	{
		T tween = go.GetComponent<T>();
		tween.eventReceiver = receiver;
		tween.callWhenFinished = callWhenFinished;
		tween.duration = duration;
		// With playing false, the tween stays disabled and does not run on its own. Only something
		// that plays it later starts it and reaches callWhenFinished.
		tween.enabled = playing;
		return tween;
	}

	/// <summary>
	/// Both answer buttons of a message box send their message to the box object itself, whose
	/// XMessageBox component handles OnButtonPositive and OnButtonNegative.
	/// </summary>
	static void MessageBox(GameObject box)
	{
		XMessageBox messageBox = box.GetComponent<XMessageBox>();
		Button(messageBox.positiveButton, box, "OnButtonPositive");
		Button(messageBox.negativeButton, box, "OnButtonNegative");
	}

	/// <summary>
	/// Children start inactive by default, so a panel or template made here stays hidden until a
	/// button or the game code turns it on.
	/// </summary>
	static GameObject Child(GameObject parent, string name, bool active = false)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		// The active state is set after parenting, so the new object's activeInHierarchy also
		// depends on its parent.
		go.SetActive(active);
		return go;
	}

	/// <summary>
	/// The typed overload creates its child active, unlike the plain overload. This suits widgets
	/// that sit inside a panel and show whenever the panel does.
	/// </summary>
	static T Child<T>(GameObject parent, string name) where T : Component
	{
		return Child(parent, name, true).AddComponent<T>();
	}

	/// <summary>
	/// An input sends functionName to receiver on submit. The console's "set" command fires this by
	/// calling Submit after it sets the text.
	/// </summary>
	static void Submit(UIInput input, GameObject receiver, string functionName)
	{
		input.eventReceiver = receiver;
		input.functionName = functionName;
	}

	/// <summary>
	/// Slider and checkbox changes are reported by message name to the receiver. The console's
	/// "set" and "check" commands change the value that starts this report.
	/// </summary>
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

	// the scene held a reference to another object: the blank placeholder made for the field goes
	static T Swap<T>(T placeholder, T value) where T : Object
	{
		// A placeholder Component is removed together with its whole GameObject, while a
		// placeholder that is already a GameObject is destroyed directly. The destroy is
		// immediate, so the placeholder is gone before the next builder step runs.
		Object.DestroyImmediate(placeholder is Component c ? c.gameObject : placeholder);
		return value;
	}

	// a button that plays the tweens of its target forward or back
	static void TweenButton(GameObject button, GameObject target, bool forward)
	{
		// Forward plays the target's tweens from the start and Reverse plays them back. The main
		// panel's option button uses Forward and its close button uses Reverse to slide the panel
		// out and back.
		UIButtonTween tween = button.AddComponent<UIButtonTween>();
		tween.tweenTarget = target;
		tween.playDirection = forward ? AnimationOrTween.Direction.Forward : AnimationOrTween.Direction.Reverse;
	}

	// the rankings' clip area: three rows from the first row's top
	static readonly Vector4 ThreeRows = new Vector4(0f, -100f, 760f, 300f);

	// a table of rows clipped to an area (centre x, y, width, height), dragged by touch and moved by the scroll bar
	static UIDraggablePanel Draggable(GameObject rows, Vector4 clip, UIScrollBar bar)
	{
		// The clip range is (centre x, centre y, width, height). For ThreeRows, the visible band
		// runs from y = -100 + 150 = 50 down to y = -100 - 150 = -250.
		rows.AddComponent<UIPanel>().clipRange = clip;
		UIDraggablePanel drag = rows.AddComponent<UIDraggablePanel>();
		// The draggable panel's own blank scroll bar is destroyed and replaced by the caller's
		// bar, so dragging and the bar move the same rows.
		drag.verticalScrollBar = Swap(drag.verticalScrollBar, bar);
		return drag;
	}

	/// <summary>
	/// Checkboxes that share a radioRoot act as a radio group. A null root leaves the box
	/// independent, as with the tutorial's help notice.
	/// </summary>
	static void Checkbox(GameObject box, GameObject receiver, string functionName, bool isChecked, Transform radioRoot = null)
	{
		UICheckbox check = box.AddComponent<UICheckbox>();
		check.isChecked = isChecked;
		Notify(check, receiver, functionName);
		// The initial isChecked is set before the receiver and radio root are wired.
		check.radioButtonRoot = radioRoot;
	}

	// fills an array field the scene sized: NAME0, NAME1, ... under the parent
	static void Fill<T>(T[] array, GameObject parent, string name) where T : Component
	{
		// The array keeps the length that the component gave it. For a length of 3 the children
		// are NAME0, NAME1 and NAME2, all active.
		for (int i = 0; i < array.Length; i++) array[i] = Child<T>(parent, name + i);
	}
	#endregion

	/// <summary>
	/// Builds the login scene around XLoginManager. The wiring covers the logo fade, the login,
	/// account, credit and registration panels, verification, and the visualizer options.
	/// </summary>
	static void Login()
	{
		GameObject root = new GameObject("Login");
		// XScreenLock is added before the manager, so it comes first among the root's components.
		root.AddComponent<XScreenLock>();
		XLoginManager manager = root.AddComponent<XLoginManager>();
		// The UICamera on the manager's main camera is what carries touches into this scene's
		// widgets.
		manager.mainCamera.gameObject.AddComponent<UICamera>();
		manager.cameraEffect.reciever = root;
		// The status label and the loading slider are reparented under the loading object, so
		// hiding that object hides both.
		manager.labelLoadStatus.transform.parent = manager.loadingObject.transform;
		manager.sliderLoading.transform.parent = manager.loadingObject.transform;
		MessageBox(manager.MessageBoxObject);

		// the Alremex logo fades in; its tween's end starts the version check
		manager.spAlremex.gameObject.AddComponent<XLoginAlremex>();
		// The fade takes 0.5 s and is enabled, so it runs as soon as the scene starts. At its end
		// the root receives OnAlremexTweenComplete.
		Tween<TweenAlpha>(manager.spAlremex.gameObject, root, "OnAlremexTweenComplete", 0.5f);

		// The login panel's blur fade reports back to the login object, not to the manager.
		XLoginObject login = manager.LoginObject.AddComponent<XLoginObject>();
		Tween<TweenAlpha>(login.tweenAlpha.gameObject, manager.LoginObject, "OnBlurTweenComplete", 0.3f);
		// The login button only shows the login panel; it sends no message.
		Activate(manager.loginBtn, manager.LoginObject);
		Button(manager.touchBtn, root, "NextScene");
		Button(manager.TestPlayerBtn, root, "OpenTestPlayer");

		// the account panel slides in and out, then hides
		manager.AccoutObject.AddComponent<XAccountObject>();
		// The account panel's slide takes 2 s and starts disabled. OnTweenComplete goes to the
		// panel itself.
		Tween<TweenPosition>(manager.AccoutObject, manager.AccoutObject, "OnTweenComplete", 2f, false);

		// The credit panel is a new inactive child of the root that holds references to the screen
		// and the visualizer.
		XCreditObject credit = Child(root, "CreditObject").AddComponent<XCreditObject>();
		credit.screenObj = manager.ScreenObject;
		credit.visualizerObj = manager.visualizerObj;
		// One credit button has two activators: it shows the credit panel and hides the main
		// screen object.
		Activate(manager.creaditBtn, credit.gameObject);
		Activate(manager.creaditBtn, manager.ScreenObject, false);

		// registration popup: policy agreement, input with the checks on each submit, summary, complete
		GameObject registration = Child(root, "RegistrationObject");
		// The registration panel starts inactive under the root, and the register button shows it.
		// Each of its four inputs sends its own submit message to the panel.
		XRegistrationObject register = registration.AddComponent<XRegistrationObject>();
		Tween<TweenAlpha>(register.tweenAlpha.gameObject, registration, "OnBlurTweenComplete", 0.3f);
		Activate(manager.registerBtn, registration);
		Submit(register.inputID, registration, "OnSubmitID");
		Submit(register.inputPW, registration, "OnSubmitPW");
		Submit(register.inputPWVerify, registration, "OnSubmitPWVerify");
		Submit(register.inputNickname, registration, "OnSubmitNickname");
		XRegistrationPolicy policy = Child(root, "PolicyObject").AddComponent<XRegistrationPolicy>();
		// Makes four buttons under the policy object, such as openDotsPolicy. Each one shows the
		// shared policy panel and then calls Open<name>Policy on it.
		foreach (string name in new[] { "Dot", "Gps", "Privacy", "Using" })
		{
			GameObject button = Child(register.policyObj, "open" + name + "Policy", true);
			// The activator is added before the message on the same button.
			Activate(button, policy.gameObject);
			Button(button, policy.gameObject, "Open" + name + "Policy");
		}

		// verify panel after registering: the phone code, then the email; its end leads to touch-to-start
		XRegistrationPhone phone = manager.verifyObject.AddComponent<XRegistrationPhone>();
		// Fills the phone component's inputNum array, which the component sized, with inputs named
		// inputNum0 upward under the verify panel.
		Fill(phone.inputNum, manager.verifyObject, "inputNum");
		XRegistrationEmail email = manager.verifyObject.AddComponent<XRegistrationEmail>();
		Submit(email.inputNewEmail, manager.verifyObject, "OnSubmitEmail");
		// The phone step's next button tells the root that verification is complete and also hides
		// the verify panel.
		Button(phone.nextButton.gameObject, root, "OnButtonVerifyComplete");
		Activate(phone.nextButton.gameObject, manager.verifyObject, false);

		// the option panels over the visualizer; each shows its own picture of it (its visObject placeholder),
		// and leaves the login screen's visualizer and music as they were
		GlowEffect glow = manager.mainCamera.gameObject.AddComponent<GlowEffect>();
		// The option panel starts inactive. It shares the glow effect on the main camera with the
		// credit panel made below.
		GameObject visual = Child(root, "VisualizerOption");
		XOptionVisualizer options = visual.AddComponent<XOptionVisualizer>();
		options.glowEffect = glow;
		options.mainCamera = manager.mainCamera;
		Notify(options.sliderBright, visual, "OnBrightnessChange");
		Notify(options.sliderGlow, visual, "OnGlowChange");
		Notify(options.sliderBlur, visual, "OnBlurChange");
		// Builds four checkboxes checkEx1 to checkEx4 in one radio group rooted at the panel. The
		// box at index i sends OnActiveEx(i+1); for example, index 0 sends OnActiveEx1.
		options.checkBox = new UICheckbox[4];
		for (int i = 0; i < 4; i++)
		{
			options.checkBox[i] = Child<UICheckbox>(visual, "checkEx" + (i + 1));
			options.checkBox[i].radioButtonRoot = visual.transform;
			Notify(options.checkBox[i], visual, "OnActiveEx" + (i + 1));
		}
		Activate(Child(manager.ScreenObject, "optionBtn", true), visual);
		// Makes saveBtn, cancelBtn and resetBtn, which send OnSaveButton, OnCancelButton and
		// OnResetButton to the panel.
		foreach (string name in new[] { "Save", "Cancel", "Reset" })
		{
			GameObject button = Child(visual, name.ToLowerInvariant() + "Btn", true);
			Button(button, visual, "On" + name + "Button");
			// Save and cancel also close the option panel, while reset leaves it open.
			if (name != "Reset") Activate(button, visual, false);
		}
		// The option credit panel reuses the option panel's imgBlend and the same glow effect, so
		// the two panels act on shared objects.
		XOptionCredit optionCredit = Child(root, "OptionCredit").AddComponent<XOptionCredit>();
		optionCredit.visManager = manager.visualizerObj;
		optionCredit.glowEffect = glow;
		optionCredit.imgBlend = options.imgBlend;
		Activate(Child(visual, "creditBtn", true), optionCredit.gameObject);
		Activate(Child(optionCredit.gameObject, "closeBtn", true), optionCredit.gameObject, false);
	}

	/// <summary>
	/// Builds the lobby under a root named "Main". The order matters: MusicList creates the ranking
	/// objects, and Shop finds them by name, so Shop must run after MusicList.
	/// </summary>
	static void Lobby()
	{
		GameObject root = new GameObject("Main");
		XMainManager manager = root.AddComponent<XMainManager>();
		// A 1 s volume tween on the root starts disabled and reports OnTweenSound to the root
		// itself.
		Tween<TweenVolume>(root, root, "OnTweenSound", 1f, false);
		MessageBox(manager.msgboxObj);

		// the Dots panel: the phone-verify and add-friend prompts open it with a tween
		// whose end the Dots manager receives
		GameObject dots = Child(root, "Dots");
		// The Dots slide has no finish callback of its own. The Dots buttons made in Dots supply
		// their own callbacks.
		Tween<TweenPosition>(dots, dots, null, 0.3f, false);
		// This button tween sits on the root and starts disabled. It targets the Dots panel and
		// reports to it.
		UIButtonTween openDots = root.AddComponent<UIButtonTween>();
		openDots.tweenTarget = dots;
		openDots.eventReceiver = dots;
		openDots.enabled = false;

		// the top bar: currencies, the mail badge, the free-energy icons and timer
		XMainTopInfo top = manager.topInfoObj;
		// Reparents the remaining-time label and the new-mail label under their containers, so
		// each is hidden together with its container.
		top.labelRemainTime.transform.parent = top.chargeTimeObj.transform;
		top.labelNewMail.transform.parent = top.newMailObj.transform;
		// The energy array keeps the length the component gave it. Its sprites are named energy1
		// to energyN, counting from one.
		for (int i = 0; i < top.objEnergy.Length; i++)
			top.objEnergy[i] = Child(top.gameObject, "energy" + (i + 1), true).AddComponent<UISprite>();

		// the main panel slides aside for the option panel (the tween's end hides the lists)
		GameObject mainObj = Child(root, "mainPannel", true);
		XMainPannel main = mainObj.AddComponent<XMainPannel>();
		// The main panel's blank manager and top-bar references are replaced by the real objects
		// made above.
		main.mainManager = Swap(main.mainManager, manager);
		main.topInfoObj = Swap(main.topInfoObj, top.gameObject);
		// The category and list panels are switched on here. The music list is moved under the
		// list panel, so it shows with it.
		main.categoryPannel.SetActive(true);
		main.listPannel.SetActive(true);
		manager.musicList.transform.parent = main.listPannel.transform;
		manager.musicList.SetActive(true);
		Tween<TweenPosition>(mainObj, mainObj, "OnTweenComplete", 0.3f, false);
		GameObject optionBtn = Child(mainObj, "optionBtn", true);
		// The option button both tells the main panel to toggle and plays the main panel's tweens
		// forward, which slides it aside.
		Button(optionBtn, mainObj, "OnOptionToggle");
		TweenButton(optionBtn, mainObj, true);
		// Each top-bar buy button, for example buyGoldBtn, sends OnOptionShopGold to the main
		// panel and slides it aside the same way.
		foreach (string kind in new[] { "Crystal", "Gold", "Energy" })
		{
			GameObject buy = Child(top.gameObject, "buy" + kind + "Btn", true);
			Button(buy, mainObj, "OnOptionShop" + kind);
			TweenButton(buy, mainObj, true);
		}

		// the category highlight over the music list's category buttons
		XMenuSelect menu = Child(main.categoryPannel, "menuSelect", true).AddComponent<XMenuSelect>();
		// The seven category buttons are created here, active, under the category panel. Their
		// names are "button" plus the category, and the Find calls below and in MusicList depend
		// on those names.
		menu.buttonHot = Swap(menu.buttonHot, Child(main.categoryPannel, "buttonHot", true));
		menu.buttonNew = Swap(menu.buttonNew, Child(main.categoryPannel, "buttonNew", true));
		menu.buttonAll = Swap(menu.buttonAll, Child(main.categoryPannel, "buttonAll", true));
		menu.buttonArtist = Swap(menu.buttonArtist, Child(main.categoryPannel, "buttonArtist", true));
		menu.buttonDifficult = Swap(menu.buttonDifficult, Child(main.categoryPannel, "buttonDifficult", true));
		menu.buttonFavor = Swap(menu.buttonFavor, Child(main.categoryPannel, "buttonFavor", true));
		menu.buttonRecommend = Swap(menu.buttonRecommend, Child(main.categoryPannel, "buttonRecommend", true));
		// Each category button sends OnButton<name> to the menu highlight. MusicList later adds a
		// second message on the same buttons.
		foreach (string b in new[] { "Hot", "New", "All", "Artist", "Difficult", "Favor", "Recommend" })
			Button(main.categoryPannel.transform.Find("button" + b).gameObject, menu.gameObject, "OnButton" + b);

		// the tutorial: pages with left and right buttons; the first visit shows it with "don't show again"
		XOptionTutorial tutorial = manager.totorialPanel.AddComponent<XOptionTutorial>();
		// The tutorial has four pages, page1 to page4, all inactive. XOptionTutorial decides which
		// page shows.
		tutorial.tutorialInfo = new GameObject[4];
		for (int i = 0; i < tutorial.tutorialInfo.Length; i++) tutorial.tutorialInfo[i] = Child(manager.totorialPanel, "page" + (i + 1));
		Button(tutorial.buttonLeft, manager.totorialPanel, "OnPrevPage");
		Button(tutorial.buttonRight, manager.totorialPanel, "OnNextPage");
		// The "don't show again" box starts unchecked and reports to the lobby root, not to the
		// tutorial.
		Checkbox(Child(manager.totorialPanel, "checkHelpNotice", true), root, "OnHelpNoticeCheckBox", false);
		Activate(Child(manager.totorialPanel, "closeBtn", true), manager.totorialPanel, false);

		// the option panel: its menu opens the shop or the tutorial
		XOptionPannel option = main.optionPannel.AddComponent<XOptionPannel>();
		// The option panel's tutorial reference becomes the lobby's tutorial panel, which skillBtn
		// in Shop hides again.
		option.tutorialObj = Swap(option.tutorialObj, manager.totorialPanel);
		Button(Child(option.contentsObj, "shopBtn", true), mainObj, "OnOptionShop");
		Button(Child(option.contentsObj, "tutorialBtn", true), mainObj, "OnOptionTutorial");
		GameObject closeBtn = Child(main.optionPannel, "closeBtn", true);
		Button(closeBtn, mainObj, "OnOptionToggle");
		// Closing sends the same toggle message as opening, but plays the main panel's tweens in
		// reverse to slide it back.
		TweenButton(closeBtn, mainObj, false);

		// the daily attendance panel: one item per day of the attendance table
		XAttendPanel attend = manager.attendPanel.AddComponent<XAttendPanel>();
		// Makes seven attendance items, attendItem1 to attendItem7, whose attendDay values are 1
		// to 7.
		attend.attendItems = new XAttendItem[7];
		for (int i = 0; i < attend.attendItems.Length; i++)
		{
			attend.attendItems[i] = Child(manager.attendPanel, "attendItem" + (i + 1), true).AddComponent<XAttendItem>();
			attend.attendItems[i].attendDay = i + 1;
		}
		Activate(Child(manager.attendPanel, "closeBtn", true), manager.attendPanel, false);

		// the mailbox: notice and gift tabs, one row per notice or gift
		XMailBoxPanel box = Child(root, "mailBoxPanel").AddComponent<XMailBoxPanel>();
		// The mailbox starts inactive. Its tables and badge labels are reparented under their tab
		// objects, so each hides with its tab.
		box.mainTopInfo = Swap(box.mainTopInfo, top);
		box.noticeTable.transform.parent = box.noticeObj.transform;
		box.giftTable.transform.parent = box.giftObj.transform;
		box.labelNoticeAlramCount.transform.parent = box.noticeAlramObj.transform;
		box.labelGiftAlramCount.transform.parent = box.giftAlramObj.transform;
		box.noticeObj.SetActive(true);
		// The notice and gift tabs are one radio group rooted at the mailbox. Notice starts
		// checked and its object is switched on to match.
		Checkbox(Child(box.gameObject, "checkNotice", true), box.gameObject, "OnCheckNotice", true, box.transform);
		Checkbox(Child(box.gameObject, "checkGift", true), box.gameObject, "OnCheckGift", false, box.transform);
		Activate(Child(top.gameObject, "mailBtn", true), box.gameObject);
		Activate(Child(box.gameObject, "closeBtn", true), box.gameObject, false);
		XMailboxNoticeItem notice = box.noticeItemPrefab.AddComponent<XMailboxNoticeItem>();
		Button(Child(box.noticeItemPrefab, "openBtn", true), box.noticeItemPrefab, "OnButtonOpen");
		Button(Child(notice.noticeObj, "closeBtn", true), box.noticeItemPrefab, "OnButtonClose");
		notice.labelDesc.transform.parent = notice.noticeObj.transform;
		box.giftItemPrefab.AddComponent<XMailboxGiftItem>();
		Button(Child(box.giftItemPrefab, "getBtn", true), box.giftItemPrefab, "OnButtonGetItem");
		// MusicList goes first because Shop looks up recommendRegObj, which Rankings creates, and
		// it reads the XMusicList component that MusicList adds.
		MusicList(root, manager, main, menu);
		Shop(root, manager, option);
		Dots(root, dots, mainObj);
	}

	// the shop in the option panel (tabs, items, the two purchase pop-ups with the pending-purchase check,
	// coupons), the skill-point panel and the play panel of a song
	static void Shop(GameObject root, XMainManager manager, XOptionPannel option)
	{
		// The store's crystal, gold and energy tabs are existing checkboxes that are wired and
		// grouped. The skill-point and coupon tabs are new boxes in the same radio group.
		GameObject storeObj = option.storeObj;
		XOptionStore store = storeObj.AddComponent<XOptionStore>();
		Notify(store.checkCrystal, storeObj, "OnButtonCrystal");
		Notify(store.checkGold, storeObj, "OnButtonGold");
		Notify(store.checkEnergy, storeObj, "OnButtonEnergy");
		// All three tab boxes share one radio root, so checking one of them unchecks the others.
		store.checkCrystal.radioButtonRoot = store.checkGold.radioButtonRoot = store.checkEnergy.radioButtonRoot = storeObj.transform;
		Checkbox(Child(storeObj, "checkSkillPoint", true), storeObj, "OnButtonSkillPoint", false, storeObj.transform);
		Checkbox(Child(storeObj, "checkCoupon", true), storeObj, "OnButtonCoupon", false, storeObj.transform);
		store.shopItemPrefab.AddComponent<XShopItem>();
		// a coupon is four boxes of four letters; pasting the whole code in one box spreads it
		store.inputCoupon = new UIInput[4];
		// The four coupon boxes are inputCoupon0 to inputCoupon3. All of them send the same
		// OnCouponSubmit, so the store can't tell from the message which box fired.
		for (int i = 0; i < store.inputCoupon.Length; i++)
			Submit(store.inputCoupon[i] = Child<UIInput>(store.couponObj, "inputCoupon" + i), storeObj, "OnCouponSubmit");
		Button(Child(store.couponObj, "acceptBtn", true), storeObj, "OnCouponAccept");
		// root.transform.Find returns the object Rankings made as an inactive child of the root.
		// If it is renamed or built later, Find returns null and this line throws.
		store.recommendRegObj = Swap(store.recommendRegObj, root.transform.Find("recommendRegObj").gameObject);

		GameObject purchase = store.purchasePublicObj;
		purchase.AddComponent<XShopItemPurchase>();
		Button(Child(purchase, "buyBtn", true), purchase, "OnButtonBuy");
		Button(Child(purchase, "cancelBtn", true), purchase, "OnButtonCancel");
		// The second purchase pop-up holds a store reference and its own buy and cancel buttons.
		// Its billing check reads the top bar's goods info.
		XShopItemGooglePurchase google = store.purchaseGoogleObj.AddComponent<XShopItemGooglePurchase>();
		google.optionStore = Swap(google.optionStore, store);
		Button(google.buyButton, google.gameObject, "OnButtonBuy");
		Button(google.cancelButton, google.gameObject, "OnButtonCancel");
		// The billing check's object is switched off here and stays hidden until the game turns it
		// on.
		google.checkBilling.goodsInfo = Swap(google.checkBilling.goodsInfo, manager.topInfoObj.gameObject);
		google.checkBilling.gameObject.SetActive(false);

		// the skill points: a panel of the option menu like the shop and the tutorial
		XStumPoint point = Child(option.gameObject, "stumPointObj").AddComponent<XStumPoint>();
		// The skill-point panel shares the lobby's wait indicator and message box rather than
		// having its own.
		point.inputWait = Swap(point.inputWait, manager.inputWait);
		point.messageBox = Swap(point.messageBox, manager.msgboxObj.GetComponent<XMessageBox>());
		// skillBtn is a tab of the option menu: it shows the skill panel and hides the store and
		// the tutorial.
		GameObject skillBtn = Child(option.contentsObj, "skillBtn", true);
		Activate(skillBtn, point.gameObject);
		Activate(skillBtn, option.storeObj, false);
		Activate(skillBtn, option.tutorialObj, false);
		Activate(Child(point.gameObject, "closeBtn", true), point.gameObject, false);
		Button(Child(point.gameObject, "resetBtn", true), point.gameObject, "OnSkillResetButton");
		// Each plus button sends OnPlus<skill>Button, for example OnPlusLifeButton, to the skill
		// panel.
		foreach (var (plus, skill) in new[] { (point.imgPlusGoldButton, "Gold"), (point.imgPlusExpButton, "Exp"), (point.imgPlusDecideButton, "Decide"),
			(point.imgPlusLifeButton, "Life"), (point.imgPlusStumTimeButton, "StumTime"), (point.imgPlusStumChargeButton, "StumCharge") })
			Button(plus.gameObject, point.gameObject, "OnPlus" + skill + "Button");

		// the play panel: item buttons (one per play item and buy-all), the reserved items, the free-energy icons
		GameObject playObj = manager.playPanel;
		// The play panel already carries XPlayPannel, so GetComponent is used. It fails if that
		// component is missing.
		XPlayPannel play = playObj.GetComponent<XPlayPannel>();
		play.managerObject = Swap(play.managerObject, root);
		play.musicList = Swap(play.musicList, manager.musicList.GetComponent<XMusicList>());
		// ItemPanel fills the panel's arrays in place and returns its first shop item, which
		// becomes the default selected item.
		play.defaultItemObject = Swap(play.defaultItemObject, ItemPanel(playObj, root, play.energyEffect, play.favorBtn, play.freeEnergy, play.invenItem));
	}

	// a panel that starts a song (the lobby's play panel, the play scene's retry panel): item buttons (one per play
	// item and buy-all; the first is the default), the reserved items, the free-energy icons, buy, start and close,
	// whose tween's end the manager receives
	static GameObject ItemPanel(GameObject panel, GameObject manager, GameObject energyEffect, UICheckbox favorBtn, GameObject[] freeEnergy, XPlayInvenItem[] invenItem)
	{
		// The panel slides open over 0.3 s and starts disabled. The panel itself receives
		// OnTweenOpenComplete.
		Tween<TweenPosition>(panel, panel, "OnTweenOpenComplete", 0.3f, false);
		energyEffect.AddComponent<XEnergyCost>();
		Notify(favorBtn, panel, "OnBookmarkCheck");
		// The freeEnergy and invenItem arrays keep their given lengths. Free-energy icons start
		// inactive, while the reserved-item slots are active.
		for (int i = 0; i < freeEnergy.Length; i++) freeEnergy[i] = Child(panel, "freeEnergy" + (i + 1));
		for (int i = 0; i < invenItem.Length; i++)
		{
			invenItem[i] = Child<XPlayInvenItem>(panel, "invenItem" + (i + 1));
			invenItem[i].playPannel = Swap(invenItem[i].playPannel, panel);
		}
		// Makes nine shop items, one per ITEM_ID listed, each named by the enum's ToString and
		// pointing back at the panel.
		foreach (ITEM_ID id in new[] { ITEM_ID.STUMSTARTER, ITEM_ID.STUMCHARGE, ITEM_ID.DOUBLESTUM, ITEM_ID.LUCKYLINE, ITEM_ID.LIFECAPSULE,
			ITEM_ID.SHIELD, ITEM_ID.REVIVE, ITEM_ID.TIMEMACHINE, ITEM_ID.BUYALL })
		{
			// Because each child is named after its ID, Find("STUMSTARTER") below finds the first
			// item made.
			XPlayShopItem item = Child<XPlayShopItem>(panel, id.ToString());
			item.itemID = id;
			item.playPannel = Swap(item.playPannel, panel);
		}
		Button(Child(panel, "buyBtn", true), panel, "OnButtonBuy");
		Button(Child(panel, "startBtn", true), panel, "OnButtonStart");
		GameObject close = Child(panel, "closeBtn", true);
		Button(close, panel, "OnButtonClose");
		// The close button has two parts. A message closes the panel's state, and a reverse tween
		// slides it out, whose end sends OnClosePlayPannel to the manager.
		UIButtonTween closeTween = close.AddComponent<UIButtonTween>();
		closeTween.tweenTarget = panel;
		closeTween.playDirection = AnimationOrTween.Direction.Reverse;
		closeTween.eventReceiver = manager;
		closeTween.callWhenFinished = "OnClosePlayPannel";
		// Returns the STUMSTARTER item. Renaming that ITEM_ID or dropping it from the list makes
		// Find return null, and this line throws.
		return panel.transform.Find("STUMSTARTER").gameObject;
	}

	/// <summary>
	/// The tooltip data for the loading screen: a TOOLTIP element holding three TIP elements,
	/// passed in as the text of a TextAsset.
	/// </summary>
	const string Tips = "<TOOLTIP><TIP>스텀 게이지가 차면 STUM TIME 버튼으로 점수를 몇 배로 받으세요.</TIP>"
		+ "<TIP>롱 노트는 끝날 때까지 누르고 있다가 제때 떼세요.</TIP><TIP>슬라이드 노트는 손가락으로 따라가세요.</TIP></TOOLTIP>";

	// the play scene (the tool's StumPlayer scene is the same; XPlayManager shows the tool controller in tool mode)
	static void Play(string name)
	{
		// The scene's name is also the root's name, so "Play" and "StumPlayer" can be told apart
		// when shown or found.
		GameObject root = new GameObject(name);
		XPlayManager manager = root.AddComponent<XPlayManager>();
		// The loading screen's XLoading reads its tips from this TextAsset instead of a file.
		manager.objLoading.AddComponent<XLoading>().toopTipAsset = new TextAsset(Tips);
		Button(Child(manager.objOption, "resumeButton", true), root, "GameResume");
		Button(Child(manager.objOption, "exitButton", true), root, "OnGameExit");

		// The note manager is told which play manager and visualizer it belongs to.
		XNoteManager notes = manager.noteManager;
		notes.playerManager = Swap(notes.playerManager, manager);
		notes.VisManager = Swap(notes.VisManager, manager.objVisualizer);
		// The screen blur tween has no receiver and no callback. It is only configured and left
		// disabled.
		Tween<TweenAlpha>(notes.screenBlur, null, null, 0.5f, false);
		XDecideRing ring = notes.objDecideRing;
		// Fills the decide ring's three sprite arrays with children named spriteRing0,
		// spriteEffect0, spriteEffect20 and upward.
		Fill(ring.spriteRing, ring.gameObject, "spriteRing");
		Fill(ring.spriteEffect, ring.gameObject, "spriteEffect");
		Fill(ring.spriteEffect2, ring.gameObject, "spriteEffect2");

		// the note prefabs
		notes.RingNotePrefab.AddComponent<XRingNote>();
		notes.LongNotePrefab.AddComponent<XLongNote>();
		XSlideNote slide = notes.LinkNotePrefab.AddComponent<XSlideNote>();
		slide.ringPrefab.AddComponent<XSlideRing>();
		// A slide note has two start colours and two end colours, one pair per index.
		slide.slideStartColor = new[] { Color.white, Color.yellow };
		slide.slideEndColor = new[] { Color.blue, Color.red };
		notes.SoundNotePrefab.AddComponent<XSoundNote>();

		// the status panel shows while a song plays
		XPlayStatus status = notes.playStatus;
		// The status panel is moved under the gameplay object so it shows only while that object
		// is active.
		status.transform.parent = manager.objGamePlay.transform;
		status.noteManager = Swap(status.noteManager, notes);
		// The note manager's stum-time button becomes the status panel's button. A tap on it sends
		// OnButtonStumTime to the note manager's object.
		notes.stumTimeButton = Swap(notes.stumTimeButton, status.stumTimeButton);
		Button(status.stumTimeButton, notes.gameObject, "OnButtonStumTime");
		Fill(status.spPassiveItem, status.gameObject, "spPassiveItem");
		Fill(status.spActiveItem, status.gameObject, "spActiveItem");
		Fill(status.spCapsuleItem, status.gameObject, "spCapsuleItem");
		// The active item sprites are used by index: [0] is the time machine and [1] the shield.
		// The array must have at least two entries, or these lines throw.
		Button(status.spActiveItem[0].gameObject, status.gameObject, "OnClickTimeMachine");
		Button(status.spActiveItem[1].gameObject, status.gameObject, "OnClickShield");
		Notify(status.checkBoxScreenLock, status.gameObject, "OnScreenLockCheck");
		// The screen-lock fade lasts 3 s and starts disabled. The status panel keeps the returned
		// tween to start it later.
		status.screenLockTween = Tween<TweenAlpha>(status.checkBoxScreenLock.gameObject, status.gameObject, "OnScreenLockTweenComplete", 3f, false);
		Tween<TweenPosition>(status.musicInfo.gameObject, status.musicInfo.gameObject, "OnTweenComplete", 3f, false);
		Tween<TweenScale>(status.comboBonus.labelText1.gameObject, status.comboBonus.gameObject, "HideCombo", 1f, false);
		Tween<TweenAlpha>(status.luckyLineEffect, status.gameObject, "OnLuckyTimeTweenComplete", 1.5f, false);
		Tween<TweenAlpha>(status.stumStarterEffect, status.gameObject, "OnStumStarterTweenComplete", 1.5f, false);
		Tween<TweenAlpha>(status.reviveEffect, status.gameObject, "OnReviveTweenComplete", 1.5f, false);
		status.addScoreEffect.addScoreEmitPrefab.AddComponent<XAddScoreEmit>();

		// the tool controller (tool mode)
		XPlayControl control = manager.objToolController.AddComponent<XPlayControl>();
		// The tool controller is built in every play scene. Its play button and its time and speed
		// sliders report to the controller itself.
		control.noteManager = Swap(control.noteManager, notes);
		Button(control.uiPlayButton.gameObject, control.gameObject, "OnPlayButton");
		Notify(control.uiTimeSlider, control.gameObject, "OnTimeChange");
		Notify(control.uiSpeedSlider, control.gameObject, "OnSpeedChange");
		// The result screen is built last, from the same root and manager.
		Result(root, manager);
	}

	// the result screen: its buttons, the count-up labels, and the pop-ups shown one by one
	static void Result(GameObject root, XPlayManager manager)
	{
		// the retry panel: the play panel again, for the song just played
		XReplayPannel retry = manager.objReplayPannel.AddComponent<XReplayPannel>();
		// The retry panel is built with the same ItemPanel as the lobby's play panel. Its close
		// tween reports to this scene's root.
		retry.managerObject = Swap(retry.managerObject, root);
		retry.defaultItemObject = Swap(retry.defaultItemObject, ItemPanel(retry.gameObject, root, retry.energyEffect, retry.favorBtn, retry.freeEnergy, retry.invenItem));

		XResult result = manager.objResult.AddComponent<XResult>();
		result.gameManager = Swap(result.gameManager, root);
		// Both the menu and exit buttons send OnButtonExit, so they behave the same. The reply
		// button sends OnButtonRetry.
		Button(result.replyBtn, root, "OnButtonRetry");
		Button(result.menuBtn, root, "OnButtonExit");
		Button(result.exitBtn, root, "OnButtonExit");
		Notify(result.checkMyMusic, result.gameObject, "OnBookmarkCheck");
		// Each best-score label gets its own XScoreCount that counts up into that same label.
		foreach (UILabel label in new[] { result.labelMyBest, result.labelStumBest, result.labelFriendBest })
		{
			XScoreCount count = label.gameObject.AddComponent<XScoreCount>();
			count.labelScore = Swap(count.labelScore, label);
		}
		result.levelUpObj.AddComponent<XResultLevelUp>();
		result.bestScoreObj.AddComponent<XResultBestScore>();
		result.musicRankObj.AddComponent<XResultMusicRank>();
		result.rankUpObj.AddComponent<XResultRankUp>();
		// The four event pop-ups each scale in over 0.3 s. Each close button sends
		// OnEventPopupClose to the result screen, not to the pop-up.
		foreach (GameObject popup in new[] { result.levelUpObj, result.bestScoreObj, result.musicRankObj, result.rankUpObj })
		{
			Tween<TweenScale>(popup, popup, "OnTweenComplete", 0.3f, false);
			Button(Child(popup, "closeBtn", true), result.gameObject, "OnEventPopupClose");
		}
	}

	// a Dots page prefab: an inactive template under the Dots panel, with its back button
	static T DotsPage<T>(GameObject dots, string name) where T : XDots
	{
		// A page is an inactive child of the Dots panel. Its back button sends OnButtonBack to the
		// page, and its XDots component is added after the button.
		GameObject page = Child(dots, name);
		Button(Child(page, "backBtn", true), page, "OnButtonBack");
		// Returns the added component so the caller can set its prefab fields.
		return page.AddComponent<T>();
	}

	// buttons named after their functions: OnButtonGPSPolicy -> gpsPolicyBtn
	static void DotsButtons(GameObject page, params string[] functions)
	{
		// Strips the 8-letter prefix "OnButton" and lowercases the leading capitals: "GPSPolicy"
		// becomes gpsPolicyBtn, "FindDotsID" becomes findDotsIDBtn, and "OK" becomes okBtn. Each
		// function must be longer than 8 characters.
		foreach (string f in functions)
			Button(Child(page, Regex.Replace(f.Substring(8), "^[A-Z]+(?=[A-Z][a-z]|$)|^[A-Z]", m => m.Value.ToLower()) + "Btn", true), page, f);
	}

	// the Dots panel (portrait): its manager, the lobby's buttons that open it, the page prefabs and the photo editor
	static void Dots(GameObject root, GameObject dots, GameObject mainPannel)
	{
		// Builds the Dots panel: the panel's manager, its open buttons in the lobby, the photo
		// crop editor, the list items, and every page template wired to the others.
		XDotsManager manager = dots.AddComponent<XDotsManager>();
		manager.MainUIMgr = Swap(manager.MainUIMgr, mainPannel);
		// Renames the manager's own page templates so they show and can be found as Home,
		// AddFriend and ChangePhone.
		manager.HomePrefab.name = "Home";
		manager.AddFriendPrefab.name = "AddFriend";
		manager.ChangePhonePrefab.name = "ChangePhone";
		Button(Child(dots, "homeBtn", true), dots, "OnButtonHome");
		// Makes dotsBtn, which ends with OnTweenOpen, and dotsAccountBtn, which ends with
		// OnTweenOpenAccout. Both play the Dots panel's tween and report to it when done.
		foreach (string open in new[] { "OnTweenOpen", "OnTweenOpenAccout" })
		{
			UIButtonTween button = Child(mainPannel, open == "OnTweenOpen" ? "dotsBtn" : "dotsAccountBtn", true).AddComponent<UIButtonTween>();
			button.tweenTarget = dots;
			button.eventReceiver = dots;
			button.callWhenFinished = open;
		}
		// The add-friend prompt goes to the lobby root, not to the Dots panel.
		Button(Child(mainPannel, "dotsAddFriendBtn", true), root, "OnDotsAddFriend");

		// the photo crop editor: a 256 square with its corners, over the picture; the panel's UI camera takes its drags
		Child<UICamera>(manager.uiRoot.gameObject, "uiCamera");
		// The crop rectangle is moved under the photo editor, so it shows and hides with it.
		XResizePhoto resize = manager.resizePhoto;
		resize.transform.parent = manager.photoEditor.transform;
		// The crop square is 256 units on a side, so its half-width is 128.
		resize.tRect.localScale = new Vector3(256f, 256f, 1f);
		XResizeRect rect = resize.tRect.gameObject.AddComponent<XResizeRect>();
		rect.resizeMgr = Swap(rect.resizeMgr, resize);
		// The corner order must match the domain formula below: even i is left, odd i is right, i
		// below 2 is top.
		Transform[] corners = { resize.tLeftTop, resize.tRightTop, resize.tLeftBottom, resize.tRightBottom };
		for (int i = 0; i < 4; i++)
		{
			XResizePoint point = corners[i].gameObject.AddComponent<XResizePoint>();
			// Example: for i = 2 (left bottom) the domain is (-1, -1, 0), which puts the corner at
			// (-128, -128), one corner of the 256 square.
			point.domain = new Vector3(i % 2 == 0 ? -1f : 1f, i < 2 ? 1f : -1f, 0f);
			corners[i].localPosition = point.domain * 128f;
			point.resizeMgr = Swap(point.resizeMgr, resize);
		}
		Button(Child(manager.photoEditor, "saveBtn", true), resize.gameObject, "OnButtonSave");
		Button(Child(manager.photoEditor, "cancelBtn", true), resize.gameObject, "OnButtonCancel");

		// list items: a friend (photo, ID, status; a tap opens the profile), "all friends", "more"
		GameObject friendItem = Child(dots, "FriendItem");
		// The friend item, "all friends" and "more" templates are inactive children of the Dots
		// panel that pages copy.
		XDotsFriendItem item = friendItem.AddComponent<XDotsFriendItem>();
		GameObject friendAll = Child(dots, "FriendAll");
		friendAll.AddComponent<XDotsFriendAll>();
		GameObject friendMore = Child(dots, "FriendMore");
		friendMore.AddComponent<XDotsFriendMore>();

		// The Friends page is made before the User page because User and the others point at it.
		XDotsFriends friends = DotsPage<XDotsFriends>(dots, "Friends");
		friends.friendItemPrefab = Swap(friends.friendItemPrefab, friendItem);
		friends.friendMorePrefab = Swap(friends.friendMorePrefab, friendMore);

		XDotsUser user = DotsPage<XDotsUser>(dots, "User");
		// A friend item's tap opens the User page, so the item template references that page.
		item.UserPrefab = Swap(item.UserPrefab, user.gameObject);
		user.FriendItemPrefab = Swap(user.FriendItemPrefab, friendItem);
		user.FriendAllPrefab = Swap(user.FriendAllPrefab, friendAll);
		user.FriendsPrefab = Swap(user.FriendsPrefab, friends.gameObject);
		Button(user.buttonFriendAdd, user.gameObject, "OnButtonFriendAdd");
		Button(user.buttonFriendRemove, user.gameObject, "OnButtonFriendRemove");

		XDotsFindDotsID find = DotsPage<XDotsFindDotsID>(dots, "FindDotsID");
		find.friendItemPrefab = Swap(find.friendItemPrefab, friendItem);
		find.friendMorePrefab = Swap(find.friendMorePrefab, friendMore);
		Submit(find.inputFindID, find.gameObject, "OnInputSubmit");

		// the add-friend page: recommended users, the ways to find friends, the invitations and their pages
		XDotsAddFriend addFriend = manager.AddFriendPrefab.AddComponent<XDotsAddFriend>();
		// AddFriend is the manager's own template, not a DotsPage, so its back button is added
		// here directly.
		Button(Child(manager.AddFriendPrefab, "backBtn", true), manager.AddFriendPrefab, "OnButtonBack");
		addFriend.userPrefab = Swap(addFriend.userPrefab, user.gameObject);
		addFriend.friendsPrefab = Swap(addFriend.friendsPrefab, friends.gameObject);
		addFriend.findDotsIDPrefab = Swap(addFriend.findDotsIDPrefab, find.gameObject);
		// Fills the recommended-friend slots, whose count the component set, with recommend1
		// upward. Each slot gets a texture and a photo component that reports to the AddFriend
		// page.
		for (int i = 0; i < addFriend.recommendFriend.Length; i++)
		{
			addFriend.recommendFriend[i] = Child(manager.AddFriendPrefab, "recommend" + (i + 1));
			addFriend.recommendFriend[i].AddComponent<UITexture>();
			XDotsRecommendFriendPhoto recommend = addFriend.recommendFriend[i].AddComponent<XDotsRecommendFriendPhoto>();
			recommend.receiveObject = Swap(recommend.receiveObject, manager.AddFriendPrefab);
		}
		// Thirteen buttons named by the DotsButtons rule, for example OnButtonRecommendMore makes
		// recommendMoreBtn, all reporting to the AddFriend page.
		DotsButtons(manager.AddFriendPrefab, "OnButtonRecommendMore", "OnButtonFindFacebook", "OnButtonFindContacts", "OnButtonFindDotsID",
			"OnButtonFindRadar", "OnButtonFindFollow", "OnButtonInviteKakao", "OnButtonInviteFacebook", "OnButtonFacebookPosting",
			"OnButtonTwitterPosting", "OnButtonInviteCopyURL", "OnButtonInviteContacts", "OnButtonInviteEmail");
		XDotsInviteEmail inviteEmail = DotsPage<XDotsInviteEmail>(dots, "InviteEmail");
		// The send button's message name is used exactly as written, so it must match the
		// receiver's method name.
		Button(Child(inviteEmail.gameObject, "sendEmailBtn", true), inviteEmail.gameObject, "OnButttonSendEmail");
		addFriend.inviteEmailPrefab = Swap(addFriend.inviteEmailPrefab, inviteEmail.gameObject);
		XDotsInvitePhoneFriends invitePhone = DotsPage<XDotsInvitePhoneFriends>(dots, "InvitePhone");
		invitePhone.friendMorePrefab = Swap(invitePhone.friendMorePrefab, friendMore);
		// The invite pages' item templates are renamed so they don't share the default name, and
		// each gets an inviteBtn.
		invitePhone.friendItemPrefab.name = "InvitePhoneItem";
		invitePhone.friendItemPrefab.AddComponent<XDotsInvitePhoneFriendItem>();
		DotsButtons(invitePhone.friendItemPrefab, "OnButtonInvite");
		addFriend.invitePhonePrefab = Swap(addFriend.invitePhonePrefab, invitePhone.gameObject);
		XDotsFacebookFriends inviteFacebook = DotsPage<XDotsFacebookFriends>(dots, "InviteFacebook");
		inviteFacebook.friendMorePrefab = Swap(inviteFacebook.friendMorePrefab, friendMore);
		inviteFacebook.inviteFriendItemPrefab.name = "InviteFacebookItem";
		inviteFacebook.inviteFriendItemPrefab.AddComponent<XDotsFacebookFriendItem>();
		DotsButtons(inviteFacebook.inviteFriendItemPrefab, "OnButtonInvite");
		addFriend.inviteFacebookPrefab = Swap(addFriend.inviteFacebookPrefab, inviteFacebook.gameObject);

		// phone verification: the number, the code, the remaining time
		XDotsPhoneVerify phone = manager.ChangePhonePrefab.AddComponent<XDotsPhoneVerify>();
		Button(Child(manager.ChangePhonePrefab, "backBtn", true), manager.ChangePhonePrefab, "OnButtonBack");
		// Phone inputs are named inputNum0 upward under the contents object. All of them send the
		// same OnInputNumSumit message to the ChangePhone template.
		for (int i = 0; i < phone.inputNum.Length; i++)
			Submit(phone.inputNum[i] = Child<UIInput>(phone.contentsObj, "inputNum" + i), manager.ChangePhonePrefab, "OnInputNumSumit");
		Button(phone.sendVerifyButton, manager.ChangePhonePrefab, "OnButtonSendVerify");
		Button(phone.okVerifyButton.gameObject, manager.ChangePhonePrefab, "OnButtonOkVerify");

		// ChangeEmail and ContactUs are plain pages with one button each beyond back: changeBtn
		// and sendBtn.
		XDotsChangeEmail email = DotsPage<XDotsChangeEmail>(dots, "ChangeEmail");
		Button(email.sendVerifyButton, email.gameObject, "OnButtonVerify");
		DotsButtons(email.gameObject, "OnButtonChange");
		XDotsContactUs contact = DotsPage<XDotsContactUs>(dots, "ContactUs");
		DotsButtons(contact.gameObject, "OnButtonSend");

		// the account page: info, name and gender, photo slots, sub-pages, password popup, sign-ins
		XDotsAccount account = DotsPage<XDotsAccount>(dots, "Account");
		// The first and last name inputs submit separately, and the male and female boxes form one
		// radio group rooted at the account page.
		Submit(account.inputFirstName, account.gameObject, "OnInputFirstNameSubmit");
		Submit(account.inputLastName, account.gameObject, "OnInputLastNameSubmit");
		Notify(account.checkMale, account.gameObject, "OnCheckChangeMan");
		Notify(account.checkFemale, account.gameObject, "OnCheckChangeWoman");
		account.checkMale.radioButtonRoot = account.checkFemale.radioButtonRoot = account.transform;
		// Makes four photo slots, photoSlot1 to photoSlot4. texPhoto must hold at least four
		// entries; slot numbers count from 1 while the array index counts from 0.
		for (int i = 0; i < 4; i++)
		{
			account.texPhoto[i] = Child<UITexture>(account.gameObject, "photoSlot" + (i + 1));
			XDotsPhotoUploadItem upload = account.texPhoto[i].gameObject.AddComponent<XDotsPhotoUploadItem>();
			upload.photoSlot = i + 1;
			upload.target = Swap(upload.target, account.gameObject);
		}
		account.ChangePhonePrefab = Swap(account.ChangePhonePrefab, manager.ChangePhonePrefab);
		account.ChangeEmailPrefab = Swap(account.ChangeEmailPrefab, email.gameObject);
		account.ContactUsPrefab = Swap(account.ContactUsPrefab, contact.gameObject);
		// Each policy is its own page instance of XDotsPolicy, told apart only by its name.
		account.DotsPolicyPrefab = Swap(account.DotsPolicyPrefab, DotsPage<XDotsPolicy>(dots, "DotsPolicy").gameObject);
		account.GPSPolicyPrefab = Swap(account.GPSPolicyPrefab, DotsPage<XDotsPolicy>(dots, "GPSPolicy").gameObject);
		account.PrivacyPolicyPrefab = Swap(account.PrivacyPolicyPrefab, DotsPage<XDotsPolicy>(dots, "PrivacyPolicy").gameObject);
		account.UsingPolicyPrefab = Swap(account.UsingPolicyPrefab, DotsPage<XDotsPolicy>(dots, "UsingPolicy").gameObject);
		// Fourteen account buttons named by the DotsButtons rule, such as dotsPolicyBtn and
		// choosePhotoBtn.
		DotsButtons(account.gameObject, "OnButtonChangePhone", "OnButtonChangeEmail", "OnButtonDotsPolicy", "OnButtonGPSPolicy", "OnButtonPrivacyPolicy",
			"OnButtonUsingPolicy", "OnButtonContactUs", "OnButtonLogout", "OnButtonWithdraw", "OnButtonEmailResend", "OnButtonChoosePhoto",
			"OnButtonTakePhoto", "OnButtonFacebook", "OnButtonTwitter");
		// The password pop-up is an inactive child of the account page. Its okBtn sends
		// OnButtonOK, and changePasswordBtn shows it.
		GameObject password = Child(account.gameObject, "ChangePassword");
		password.AddComponent<XDotsChangePassword>();
		DotsButtons(password, "OnButtonOK");
		Activate(Child(account.gameObject, "changePasswordBtn", true), password);

		// home: my profile, first friends, photo slots, status message
		XDotsHome home = manager.HomePrefab.AddComponent<XDotsHome>();
		// Home points at the friend templates and at the Friends, Account and AddFriend pages
		// built above, so it must be wired last.
		home.FriendItemPrefab = Swap(home.FriendItemPrefab, friendItem);
		home.FriendAllPrefab = Swap(home.FriendAllPrefab, friendAll);
		home.FriendsPrefab = Swap(home.FriendsPrefab, friends.gameObject);
		home.AccountPrefab = Swap(home.AccountPrefab, account.gameObject);
		home.AddFriendPrefab = Swap(home.AddFriendPrefab, addFriend.gameObject);
		Submit(home.inputStatus, manager.HomePrefab, "OnStatusChange");
		DotsButtons(manager.HomePrefab, "OnButtonOption", "OnButtonAddFriend");
		// Four home photos, photo1 to photo4, each with slot numbers 1 to 4 and reporting to the
		// Home template.
		for (int i = 0; i < 4; i++)
		{
			XDotsPhotoItem photo = Child<UITexture>(manager.HomePrefab, "photo" + (i + 1)).gameObject.AddComponent<XDotsPhotoItem>();
			photo.photoSlot = i + 1;
			photo.target = Swap(photo.target, manager.HomePrefab);
		}
	}

	// an open button that shows the close button and hides itself, and back
	static void OpenClose(GameObject open, GameObject close, GameObject target, string openFunction, string closeFunction)
	{
		// The open button is forced active. The close button's own active state is left as it was.
		open.SetActive(true);
		Button(open, target, openFunction);
		// A tap on open shows close and hides open. Close does the reverse, so only one of the two
		// is visible after either tap.
		Activate(open, close);
		Activate(open, open, false);
		Button(close, target, closeFunction);
		Activate(close, open);
		Activate(close, close, false);
	}

	// the music list: the category buttons, search, the rows made from prefabs (songs; artist, level,
	// recommendation and favourite groups that open their songs), paging past the bottom, the song cards
	// drawn off-screen, the artist info, the song's ranking panel and the play panel that a row opens
	static void MusicList(GameObject root, XMainManager manager, XMainPannel main, XMenuSelect menu)
	{
		// Builds the lobby's music list and then the rankings. The song row template is shared by
		// every group item, and the ranking row is shared with the rankings.
		GameObject listObj = manager.musicList;
		XMusicList list = listObj.AddComponent<XMusicList>();
		list.menuSelect = Swap(list.menuSelect, menu);
		// Adds the second message on each category button. The list's names differ from the
		// menu's: All maps to OnButtonTotal, Difficult to OnButtonLevel and Favor to
		// OnButtonFavorite.
		foreach (var (menuButton, function) in new[] { ("Hot", "Hot"), ("New", "New"), ("All", "Total"), ("Artist", "Artist"),
			("Difficult", "Level"), ("Favor", "Favorite"), ("Recommend", "Recommend") })
			Button(main.categoryPannel.transform.Find("button" + menuButton).gameObject, listObj, "OnButton" + function);

		// the table of rows is also the draggable panel (the stand-in's bounds are its children's)
		list.dragPanel = Swap(list.dragPanel, Draggable(listObj, new Vector4(0f, -250f, 760f, 600f), list.scrollBar));
		// The scroll bar and search box are moved to the list panel, outside the clipped rows, so
		// they don't scroll with them.
		list.scrollBar.transform.parent = main.listPannel.transform;
		list.searchObj.transform.parent = main.listPannel.transform;
		list.inputSearch.transform.parent = list.searchObj.transform;
		Submit(list.inputSearch, listObj, "OnSearchMusic");
		Button(Child(list.searchObj, "clearBtn", true), listObj, "OnSearchClear");
		Button(Child(main.listPannel, "topBtn", true), listObj, "OnButtonTop");
		// The "more" row asks the list for the next page when tapped.
		list.listMoreObj.AddComponent<XListMore>();
		Button(list.listMoreObj, listObj, "OnButtonMore");

		// a ranking row (top 3 of a song, rankings): user info and replay buttons
		GameObject rankUser = Child(root, "rankUserPrefab");
		// The ranking row template is an inactive child of the lobby root with its replay button
		// on and its change indicators hidden.
		XMusicRankUser user = rankUser.AddComponent<XMusicRankUser>();
		user.replayButton.SetActive(true);
		user.labelNew.enabled = user.spriteUpdown.enabled = user.labelUpdown.enabled = false;
		Button(user.infoButton, rankUser, "OnButtonUserInfo");
		Button(user.replayButton, rankUser, "OnButtonReplay");

		// a song row: tap opens the play panel; its ranking opens with total and friend tabs; detail
		GameObject row = list.musicItemPrefab;
		// The song row's main-panel reference is cleared: Swap destroys the placeholder and
		// returns null.
		XMusicItem item = row.AddComponent<XMusicItem>();
		item.mainPanel = Swap(item.mainPanel, null);
		item.infoTexture.mainTexture = null;
		item.rankUserPrefab = Swap(item.rankUserPrefab, rankUser);
		// The row's ranking opens and closes with a button pair. The total and friend tabs form
		// one radio group rooted at the row.
		OpenClose(item.openButton, item.closeButton, row, "OpenRanking", "CloseRanking");
		Notify(item.checkTotal, row, "OnTotalCheckActive");
		Notify(item.checkFriend, row, "OnFriendCheckActive");
		item.checkTotal.radioButtonRoot = item.checkFriend.radioButtonRoot = row.transform;
		Button(Child(row, "detailBtn", true), row, "OnButtonDetail");

		// the groups open their songs, made from the same song row
		XArtistItem artist = list.artistItemPrefab.AddComponent<XArtistItem>();
		// The artist, level, recommendation, favourite and friend groups all open songs built from
		// the same song row template.
		artist.musicItemPrefab = Swap(artist.musicItemPrefab, row);
		OpenClose(artist.openButton, artist.closeButton, list.artistItemPrefab, "OpenMusic", "CloseMusic");
		XLevelItem level = list.levelItemPrefab.AddComponent<XLevelItem>();
		level.musicItemPrefab = Swap(level.musicItemPrefab, row);
		OpenClose(level.openButton, level.closeButton, list.levelItemPrefab, "OpenMusic", "CloseMusic");
		XRecommnedItem recommend = list.recommItemPrefab.AddComponent<XRecommnedItem>();
		recommend.musicItemPrefab = Swap(recommend.musicItemPrefab, row);
		OpenClose(recommend.openButton, recommend.closeButton, list.recommItemPrefab, "OpenMusic", "CloseMusic");
		XFavorItem favor = list.favorItemPrefab.AddComponent<XFavorItem>();
		favor.musicItemPrefab = Swap(favor.musicItemPrefab, row);
		OpenClose(favor.openButton, favor.closeButton, list.favorItemPrefab, "OpenMusic", "CloseMusic");
		Button(favor.listMoreObj, list.favorItemPrefab, "OnButtonMore");
		XFriendItem friend = favor.friendItemPrefab.AddComponent<XFriendItem>();
		friend.musicItemPrefab = Swap(friend.musicItemPrefab, row);
		OpenClose(friend.openButton, friend.closeButton, favor.friendItemPrefab, "OpenMusic", "CloseMusic");

		// the card renderer: one set of card widgets that a camera draws into each row's texture
		XMusicInfoRender render = Child(root, "musicInfoRender", true).AddComponent<XMusicInfoRender>();
		// Names the rank sprites after one letter each, for example index 0 becomes imageRankP.
		// imageRank can't have more than seven entries, one per letter.
		for (int i = 0; i < render.imageRank.Length; i++) render.imageRank[i] = Child<UISprite>(render.gameObject, "imageRank" + "PSABCDF"[i]);

		// The artist info panel gets only its component and a close button.
		manager.artistInfoObj.AddComponent<XArtistInfo>();
		Activate(Child(manager.artistInfoObj, "closeBtn", true), manager.artistInfoObj, false);

		// Rankings creates recommendRegObj, which Shop looks up by name afterwards.
		Rankings(root, manager, main, rankUser);
	}

	// the overall ranking (total and friend tabs) that the main panel opens, a song's ranking panel, the
	// user profile, the replay prompt, and the recommender registration that a coupon opens; their rows
	// are ranking rows
	static void Rankings(GameObject root, XMainManager manager, XMainPannel main, GameObject rankUser)
	{
		// The overall ranking panel is an inactive child of the root, with an active row list
		// inside it.
		GameObject rankObj = Child(root, "rankPanel");
		// its grid of rows scrolls (XRankList's "my rank" place); its labels and buttons sit beside it
		GameObject listObj = Child(rankObj, "rankList", true);
		XRankList ranks = listObj.AddComponent<XRankList>();
		// These controls are moved out of the scrolling list into the panel, so clipping and
		// dragging don't move them.
		foreach (Component control in new Component[] { ranks.myRankButton.transform, ranks.labelRanking, ranks.labelData, ranks.scrollBar,
			ranks.labelUpdateDate, ranks.emptyObj.transform, ranks.labelNextDate })
			control.transform.parent = rankObj.transform;
		// The overall list shows three rows in the same clip area as a song's ranking.
		Draggable(listObj, ThreeRows, ranks.scrollBar);
		// its rows are not per song: no replay button
		GameObject rankRow = Object.Instantiate(rankUser);
		// The overall ranking uses a copy of the row template made with Instantiate, so hiding the
		// replay button affects only the copy and song rankings keep theirs.
		rankRow.transform.parent = root.transform;
		rankRow.SetActive(false);
		rankRow.GetComponent<XMusicRankUser>().replayButton.SetActive(false);
		ranks.rankItemPrefab = Swap(ranks.rankItemPrefab, rankRow);
		Activate(Child(main.gameObject, "rankBtn", true), rankObj);
		Activate(Child(rankObj, "closeBtn", true), rankObj, false);
		// The total and friend tabs both start unchecked in one radio group rooted at the tabs
		// object.
		GameObject tabs = Child(rankObj, "tabs", true);
		Checkbox(Child(tabs, "tabTotal", true), listObj, "OnTabTotalRanking", false, tabs.transform);
		Checkbox(Child(tabs, "tabFriend", true), listObj, "OnTabFriendRanking", false, tabs.transform);
		Button(ranks.prevMoreObj, listObj, "OnButtonPrev");
		Button(ranks.nextMoreObj, listObj, "OnButtonNext");
		Button(ranks.myRankButton, listObj, "OnButtonMyRankingTotal");
		Button(Child(rankObj, "firstBtn", true), listObj, "OnButtonFirst");
		Button(Child(rankObj, "topBtn", true), listObj, "OnButtonTop");

		// A song's ranking panel uses the shared row template as is, with its replay button.
		GameObject songObj = manager.musicRankPanel;
		XMusicRankInfo song = songObj.AddComponent<XMusicRankInfo>();
		song.rankItemPrefab = Swap(song.rankItemPrefab, rankUser);
		// The song grid is clipped to the same three-row area.
		Draggable(song.musicGrid.gameObject, ThreeRows, song.scrollBar);
		// The prev and next rows are put inside the grid so they scroll with its rows. The next
		// button sits inside the next row and is switched on.
		song.prevMoreObj.transform.parent = song.musicGrid.transform;
		song.nextMoreObj.transform.parent = song.musicGrid.transform;
		song.nextButton.transform.parent = song.nextMoreObj.transform;
		song.nextButton.SetActive(true);
		Button(song.prevMoreObj, songObj, "OnButtonPrev");
		Button(song.nextButton, songObj, "OnButtonNext");
		Notify(song.checkTotal, songObj, "OnTabTotalRanking");
		Notify(song.checkFriend, songObj, "OnTabFriendRanking");
		song.checkTotal.radioButtonRoot = song.checkFriend.radioButtonRoot = songObj.transform;
		foreach (Component best in new Component[] { song.labelBestName, song.labelBestScore, song.labelBestCombo, song.spriteBestRank, song.texBestPhoto })
			best.transform.parent = song.bestRankObj.transform;
		Button(Child(song.bestRankObj, "infoBtn", true), songObj, "OnButtonBestUserInfo");
		Button(Child(songObj, "firstBtn", true), songObj, "OnButtonFirst");
		Button(Child(songObj, "topBtn", true), songObj, "OnButtonTop");
		Activate(Child(songObj, "closeBtn", true), songObj, false);

		// The user profile's close button reports to the lobby root rather than to the panel.
		XUserInfo info = manager.userPanel.AddComponent<XUserInfo>();
		Button(info.friendButton, manager.userPanel, "OnButtonAddFriend");
		Button(Child(manager.userPanel, "closeBtn", true), root, "OnCloseUserPannel");

		manager.replayPanel.AddComponent<XReplayPopup>();
		Button(Child(manager.replayPanel, "okBtn", true), manager.replayPanel, "OnButtonReplay");
		Activate(Child(manager.replayPanel, "cancelBtn", true), manager.replayPanel, false);

		// The recommender registration is an inactive child named recommendRegObj. Shop finds it
		// by that exact name; its cancel button reports and hides it.
		GameObject register = Child(root, "recommendRegObj");
		register.AddComponent<XRecommendRegiste>();
		Button(Child(register, "okBtn", true), register, "OnButtonOK");
		GameObject cancel = Child(register, "cancelBtn", true);
		Button(cancel, register, "OnButtonCancel");
		Activate(cancel, register, false);
	}
}
