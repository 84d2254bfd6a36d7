/*
 * Drives the play screen's status display: score counter, HP bar, stum gauge and timer, item icons
 * and effects, and the screen-lock toggle. Init reads the current music's play items once per play
 * to lay out icons and start the starter effects. After that, UpdateStatus is fed a ZScore and
 * only redraws widgets whose cached value differs from the score. Update runs the per-frame
 * countdowns for stum time, shield and time machine, and walks the shown score toward its target
 * unless Pause was called. EnableStumTime and DisableStumTime bracket a stum period, while
 * OnEnable and OnDisable reset widgets and cached state so the component can be reused for the
 * next play.
 */
using UnityEngine;

public class XPlayStatus : MonoBehaviour
{
    public XNoteManager noteManager;
    public UILabel labelScore;
    public UILabel labelStumTimeEnd;
    public UILabel labelStumTimer;
    public UILabel labelStumTimeReady;
    public UILabel lableStumTimeLevel;
    public UISlider sliderPlayTime;
    public UISlider sliderStumTime;
    public UISlider sliderHP;
    public UISprite spStumTimeFG;
    public UISprite spStumTimeBG;
    public UISprite spLifeFG;
    public UISprite spLifeBG;
    public UISprite spStumButton;
    public UISprite spPlayTimeFG;
    public UILabel labelDecideCount;
    public UICheckbox checkBoxScreenLock;
    public UITweener screenLockTween;
    public XComboBonus comboBonus;
    public XComboEffect comboEffect;
    public XMusicInfo musicInfo;
    public GameObject stumTimeButton;
    public GameObject stumTimeBlurEffectObj;
    public XAddScore addScoreEffect;
    public UISprite[] spPassiveItem = new UISprite[3];
    public UISprite[] spActiveItem = new UISprite[2];
    public UISprite[] spCapsuleItem = new UISprite[10];
    public UISprite spStumchargeItem;
    public GameObject luckyLineEffect;
    public GameObject timeMachineEffect;
    public GameObject doubleStumEffect;
    public GameObject shieldEffect;
    public GameObject reviveEffect;
    public GameObject stumStarterEffect;
    public UILabel labelTimeMachime;
    public GameObject replayInfoObj;
    public UILabel labelReplayUser;
    public UILabel labelReplayDate;
    public VortexEffect stumCameraEffect;
    public Material skyboxMat;
    /// <summary>
    /// Cached copies of the last values drawn; UpdateStatus compares them with the ZScore fields so
    /// each widget is only touched when its value changes.
    /// </summary>
    int m_nHP = 0;
    int m_nCapsule = 0;
    int m_nStumTime = 0;
    int m_nStumCount = 0;
    /// <summary>
    /// Seconds of stum time left; a value above 0 means stum time is running. m_fStumTimeOrigin
    /// keeps the starting length for the gauge ratio.
    /// </summary>
    float m_fStumTimer = 0;
    float m_fStumTimeOrigin = 0;
    int m_nCombo = 0;
    /// <summary>
    /// m_nCurScore is the number on screen, m_nTarScore the real score; Update closes the gap a
    /// step per frame.
    /// </summary>
    int m_nCurScore = 0;
    int m_nTarScore = 0;
    /// <summary>
    /// Message shown by ShowStumReady, chosen by the stum level in UpdateStatus.
    /// </summary>
    string m_stumReady;
    /// <summary>
    /// Seconds left on the time machine and shield items; both are counted down in Update.
    /// </summary>
    float m_fTimeMachine = 0;
    float m_fShield = 0;
    /// <summary>
    /// Passive-item slot holding the revive icon, so it can be hidden once revive is used.
    /// </summary>
    UISprite reviveSprite;
    bool m_bPause = false;
    bool m_hasReviveItem = false;
    [HideInInspector]
    [SerializeField]
    public bool m_bShield;
    [HideInInspector]
    [SerializeField]
    public bool m_bTimeMachine;
    /// <summary>
    /// Set once the play-time bar has turned orange, so the colour switch happens a single time per
    /// play.
    /// </summary>
    bool m_bPlayTimeFG;
    const string hp_sprite_name_format = "play_life_FG{0:D2}";
    /// <summary>
    /// Update lerps the score label between these two scales while m_fScoreTime is above 0.
    /// </summary>
    Vector3 m_scoreNomalScale = new Vector3(52.0f, 52.0f, 1);
    Vector3 m_scoreBounceScale = new Vector3(80.0f, 80.0f, 1);
    float m_fScoreTime = 0;
    /// <summary>
    /// Last landscape orientation seen; Update compares against it to detect a rotation.
    /// </summary>
    DeviceOrientation m_screenOrientation;

    // Use this for initialization
    void Awake()
    {
        // All stum, item and replay effects start hidden; Init and UpdateStatus turn the needed
        // ones on.
        stumCameraEffect.enabled = false;

        labelStumTimer.enabled = false;
        stumTimeButton.SetActive(false);
        stumTimeBlurEffectObj.SetActive(false);
        comboBonus.gameObject.SetActive(false);
        timeMachineEffect.SetActive(false);
        doubleStumEffect.SetActive(false);
        shieldEffect.SetActive(false);
        replayInfoObj.SetActive(false);
        stumStarterEffect.SetActive(false);

        m_screenOrientation = Input.deviceOrientation;
        // The lock state is stored under "ScreenLock" as 1 or 0 by OnScreenLockCheck.
        checkBoxScreenLock.isChecked = PlayerPrefs.GetInt("ScreenLock", 0) == 1 ? true : false;

        m_bShield = false;
        m_bTimeMachine = false;
        m_fShield = 0;
        m_fTimeMachine = 0;
        m_nCapsule = 0;
        m_hasReviveItem = false;
        m_nCurScore = 0;
        m_nTarScore = 0;

        // Default teal gauge colour, the same one UpdateStatus uses for stum level 1.
        spStumTimeBG.color = new Color32(0, 255, 223, 255);
        spStumTimeFG.color = new Color32(0, 255, 223, 255);
        spLifeBG.GetComponent<TweenAlpha>().enabled = false;
        labelStumTimeEnd.text = string.Empty;
        labelStumTimeReady.text = string.Empty;
        lableStumTimeLevel.text = string.Empty;
        lableStumTimeLevel.GetComponent<TweenScale>().enabled = false;
        labelStumTimeReady.gameObject.SetActive(false);

        // The decide-count label is only visible in admin mode, which is also the only case in
        // which UpdateStatus fills it.
        labelDecideCount.gameObject.SetActive(ZGameApp.bAdminMode);
    }

	void Start ()
    {
	    
	}

	/// <summary>
	/// Each enable hides every item icon, re-enables the active-item colliders (Init turns them off
	/// for replays) and resets the sliders, with HP full.
	/// </summary>
	void OnEnable()
    {
        stumCameraEffect.enabled = false;

        musicInfo.ShowInfo();

        foreach (UISprite sp in spPassiveItem)
        {
            sp.gameObject.SetActive(false);
        }
        spActiveItem[0].gameObject.SetActive(false);
        spActiveItem[1].gameObject.SetActive(false);
        spActiveItem[0].gameObject.collider.enabled = true;
        spActiveItem[1].gameObject.collider.enabled = true;
        foreach (UISprite sp in spCapsuleItem)
        {
            sp.gameObject.SetActive(false);
        }
        sliderHP.sliderValue = 1.0f;
        sliderStumTime.sliderValue = 0;
        sliderPlayTime.sliderValue = 0;
    }

    void OnDisable()
    {
        // Stops the repeating StumRandomEffect and any pending PlayLuckyLine call.
        CancelInvoke();

        labelStumTimer.enabled = false;
        stumTimeButton.SetActive(false);
        stumTimeBlurEffectObj.SetActive(false);
        labelStumTimeReady.gameObject.SetActive(false);
        comboBonus.gameObject.SetActive(false);
        replayInfoObj.SetActive(false);
        spStumchargeItem.gameObject.SetActive(false);
        timeMachineEffect.SetActive(false);
        doubleStumEffect.SetActive(false);
        shieldEffect.SetActive(false);
        stumStarterEffect.SetActive(false);
        addScoreEffect.Reset();

        m_bShield = false;
        m_bTimeMachine = false;
        m_fShield = 0;
        m_fTimeMachine = 0;
        m_nHP = 0;
        m_nCapsule = 0;
        m_hasReviveItem = false;
        reviveSprite = null;
        m_nCurScore = 0;
        m_nTarScore = 0;
        labelScore.text = "0";
        m_fScoreTime = 0;
        // The time machine may still be slowing time, so both timescale and note pitch go back to
        // 1.
        Time.timeScale = 1.0f;
        noteManager.BroadcastMessage("OnChangePitch", 1.0f, SendMessageOptions.DontRequireReceiver);

        spStumTimeBG.color = new Color32(0, 255, 223, 255);
        spStumTimeFG.color = new Color32(0, 255, 223, 255);
        spLifeFG.color = new Color32(0, 181, 255, 255);
        spLifeBG.color = new Color32(0, 181, 255, 255);
        spLifeBG.GetComponent<TweenAlpha>().enabled = false;
        spPlayTimeFG.color = new Color32(178, 255, 0, 255);
        m_bPlayTimeFG = false;

        // Ends an unfinished stum period so the camera effect, the note manager and the repeating
        // invoke are reset too.
        if (m_fStumTimer > 0)
        {
            DisableStumTime();
            m_fStumTimer = 0;
        }
        HideStumReady();


        labelStumTimeEnd.text = string.Empty;
        labelStumTimeReady.text = string.Empty;
        lableStumTimeLevel.text = string.Empty;
        lableStumTimeLevel.GetComponent<TweenScale>().enabled = false;
        m_stumReady = string.Empty;
        labelStumTimeReady.gameObject.SetActive(false);
    }
	
	// Update is called once per frame
	void Update ()
    {
        // Only landscape readings count. Face-up or portrait readings leave m_screenOrientation as
        // it was, so the lock checkbox reappears only on a real change between landscape sides.
        if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft || Input.deviceOrientation == DeviceOrientation.LandscapeRight)
        {
            if (m_screenOrientation != Input.deviceOrientation)
            {
                m_screenOrientation = Input.deviceOrientation;

                checkBoxScreenLock.gameObject.SetActive(true);
                screenLockTween.Reset();
                screenLockTween.Play(true);
            }
        }

        // While paused, timers, the score counter and the play-time bar freeze; the orientation
        // check above still runs.
        if (m_bPause)
        {
            return;
        }

        // UpdateStatus reads this slider value for its 70% colour check.
        sliderPlayTime.sliderValue = noteManager.currentPos;

        if (m_fStumTimer > 0)
        {
            m_fStumTimer -= Time.deltaTime;
            if (m_fStumTimer <= 0)
            {
                m_fStumTimer = 0;
                DisableStumTime();
            }
            else
            {
                // Shown as seconds:hundredths, e.g. 3.456 left gives "03:45".
                int secs = (int)m_fStumTimer;
                labelStumTimer.text = string.Format("{0:D2}:{1:D2}", secs, (int)((m_fStumTimer - secs) * 100));
            }
            // Ratio of time left to starting time, so the gauge drains from 1 to 0.
            sliderStumTime.sliderValue = m_fStumTimer / m_fStumTimeOrigin;
        }

        if (m_bShield && m_fShield > 0)
        {
            m_fShield -= Time.deltaTime;
            if (m_fShield <= 0)
            {
                m_fShield = 0;
                m_bShield = false;
                shieldEffect.SetActive(false);
            }
        }

        // deltaTime is scaled, so dividing by timeScale gives real seconds: at scale 0.5 a 0.016 s
        // scaled frame removes 0.032 s, and the item lasts its bonus in wall-clock time. The
        // timeScale > 0 test keeps the division defined.
        if (m_bTimeMachine && m_fTimeMachine > 0 && Time.timeScale > 0)
        {
            m_fTimeMachine -= Time.deltaTime * (1/Time.timeScale);
            if (m_fTimeMachine <= 0)
            {
                m_fTimeMachine = 0;
                m_bTimeMachine = false;
                timeMachineEffect.SetActive(false);
                Time.timeScale = 1.0f;
                noteManager.BroadcastMessage("OnChangePitch", 1.0f, SendMessageOptions.DontRequireReceiver);
            }
            else
            {
                int secs = (int)m_fTimeMachine;
                labelTimeMachime.text = string.Format("{0:D2}:{1:D2}", secs, (int)((m_fTimeMachine - secs) * 100));
            }
        }

        // The step size grows with the gap, so large jumps finish in a few frames. Trace for a gap
        // of 6000: step 4013 leaves 1987, then 589 leaves 1398, 589 leaves 809, 478 leaves 331,
        // 253 leaves 78, 43 leaves 35, then steps of 7 and finally 3 or less.
        if (m_nCurScore < m_nTarScore)
        {
            int nStep = 3;
            int nGap = m_nTarScore - m_nCurScore;
            if (nGap > 5000)
            {
                nStep = 4013;
            }
            else if (nGap > 2000)
            {
                nStep = 1443;
            }
            else if (nGap > 1000)
            {
                nStep = 589;
            }
            else if (nGap > 500)
            {
                nStep = 478;
            }
            else if (nGap > 300)
            {
                nStep = 253;
            }
            else if (nGap > 200)
            {
                nStep = 173;
            }
            else if (nGap > 100)
            {
                nStep = 87;
            }
            else if (nGap > 50)
            {
                nStep = 43;
            }
            else if (nGap > 10)
            {
                nStep = 7;
            }
            // Clamp so the counter never passes the target; a gap of 2 takes a step of 2, not 3.
            nStep = nStep > nGap ? nGap : nStep;
            m_nCurScore += nStep;
            // N0 adds thousands separators with no decimals.
            labelScore.text = string.Format("{0:N0}", m_nCurScore);
        }

        // m_fScoreTime * 10 maps the 0.1 s bounce onto a lerp factor from 1 to 0, so the label
        // shrinks from bounce size back to normal; Lerp clamps negative factors to the normal
        // scale.
        if (m_fScoreTime > 0)
        {
            m_fScoreTime -= Time.deltaTime;
            labelScore.transform.localScale = Vector3.Lerp(m_scoreNomalScale, m_scoreBounceScale, m_fScoreTime * 10.0f);
        }
    }

    /// <summary>
    /// Two passes share nCount, so the revive icon always takes the passive slot after any
    /// double-stum and lucky-line icons.
    /// </summary>
    public void Init()
    {
        int nCount = 0;
        foreach (ITEM_ID item in ZGameMusic.CurMusic.playItems)
        {
            switch (item)
            {
                // No passive icon for these; stum charge has its own sprite, set below.
                case ITEM_ID.STUMSTARTER:
                case ITEM_ID.STUMCHARGE:
                    break;
                case ITEM_ID.DOUBLESTUM:
                case ITEM_ID.LUCKYLINE:
                    {
                        ZPlayItem data = ZPlayItem.Find(item);
                        spPassiveItem[nCount].spriteName = data.iconName;
                        spPassiveItem[nCount].gameObject.SetActive(true);
                        ++nCount;
                    }
                    break;
                case ITEM_ID.TIMEMACHINE:
                    spActiveItem[0].gameObject.SetActive(true);
                    // In a replay the icon is shown but its collider is off, so it cannot be
                    // tapped.
                    if (ZGameMusic.CurMusic.isReplay == true)
                    {
                        spActiveItem[0].gameObject.collider.enabled = false;
                    }
                    break;
                case ITEM_ID.SHIELD:
                    spActiveItem[1].gameObject.SetActive(true);
                    if (ZGameMusic.CurMusic.isReplay == true)
                    {
                        spActiveItem[1].gameObject.collider.enabled = false;
                    }
                    break;
                case ITEM_ID.LIFECAPSULE:
                    // Every capsule sprite is shown here; UpdateStatus then trims them to
                    // score.nCapsule.
                    foreach (UISprite sp in spCapsuleItem)
                    {
                        sp.gameObject.SetActive(true);
                    }
                    break;
            }

        }

        foreach(ITEM_ID item in ZGameMusic.CurMusic.playItems)
        {
            switch (item)
            {
                case ITEM_ID.REVIVE:
                    {
                        ZPlayItem data = ZPlayItem.Find(item);
                        spPassiveItem[nCount].spriteName = data.iconName;
                        spPassiveItem[nCount].gameObject.SetActive(true);
                        reviveSprite = spPassiveItem[nCount];
                        ++nCount;
                    }
                    break;
                default:
                    break;
            }
        }
        // 5 when the capsule item is held; UpdateStatus redraws the capsule sprites whenever
        // score.nCapsule differs from this.
        m_nCapsule = ZGameMusic.CurMusic.HasItem(ITEM_ID.LIFECAPSULE) ? 5 : 0;
        m_hasReviveItem = ZGameMusic.CurMusic.HasItem(ITEM_ID.REVIVE);
        spStumchargeItem.gameObject.SetActive(ZGameMusic.CurMusic.HasItem(ITEM_ID.STUMCHARGE));

        // With a stum starter, the lucky line is not played here; OnStumStarterTweenComplete
        // queues it once the starter effect is done.
        if (ZGameMusic.CurMusic.HasItem(ITEM_ID.STUMSTARTER))
        {
            PlayStumStarter();
        }
        else if (ZGameMusic.CurMusic.HasItem(ITEM_ID.LUCKYLINE))
        {
            PlayLuckyLine();
        }

        if (ZGameMusic.CurMusic.isReplay == true)
        {
            replayInfoObj.SetActive(true);
            // The bracketed hex is an NGUI colour code that tints the value.
            labelReplayUser.text = string.Format(": [00EEFF]{0}", ZGameMusic.CurMusic.loadData.userName);
            labelReplayDate.text = string.Format(": [00EEFF]{0}", ZGameMusic.CurMusic.loadData.date);
        }

        // The lock checkbox is shown at start and hidden again by OnScreenLockTweenComplete.
        checkBoxScreenLock.gameObject.SetActive(true);
        screenLockTween.Reset();
        screenLockTween.Play(true);
    }

    /// <summary>
    /// Only gates Update's work; Time.timeScale is left alone.
    /// </summary>
    public void Pause()
    {
        m_bPause = true;
    }

    public void Resume()
    {
        m_bPause = false;
    }

    /// <summary>
    /// decide defaults to BAD. With an unchanged combo, BAD is the one decision that does not
    /// refresh the combo effect.
    /// </summary>
    public void UpdateStatus(ZScore score, NoteDecide decide = NoteDecide.BAD)
    {
        if (ZGameApp.bAdminMode)
        {
            labelDecideCount.text = string.Format("GREAT : {0}\nCOOL : {1}\nGOOD : {2}\nBAD : {3}\nMISS : {4}\n{5} / {6}", 
                score.nGreat, score.nCool, score.nGood, score.nBad, score.nMiss, score.nGreat + score.nCool + score.nGood + score.nBad + score.nMiss, score.noteCount);
        }
        if (m_nStumCount != score.nStumValue)
        {
            // Gauge fill is nStumValue / stumChargeMax, e.g. 30 of 120 gives 0.25; the 1.0f forces
            // float division.
            sliderStumTime.sliderValue = (1.0f * score.nStumValue) / ZGameMusic.CurMusic.stumChargeMax;
            m_nStumCount = score.nStumValue;
        }

        // One-time switch of the play-time bar to orange past 70% of the track.
        if (m_bPlayTimeFG == false && sliderPlayTime.sliderValue > 0.7f)
        {
            spPlayTimeFG.color = new Color32(255, 132, 0, 255);
            m_bPlayTimeFG = true;
        }

        m_nTarScore = score.nScore;
        // The score label only bounces during stum time while the counter is still behind.
        if (score.bStumTime && m_nCurScore < m_nTarScore)
        {
            m_fScoreTime = 0.1f;
        }

        if (m_nCapsule != score.nCapsule)
        {
            // Shows the first nCapsule sprites, e.g. 3 shows slots 0 to 2 and hides 3 to 9.
            for (int i = 0; i < spCapsuleItem.Length; ++i)
            {
                if (i < score.nCapsule)
                {
                    spCapsuleItem[i].gameObject.SetActive(true);
                }
                else
                {
                    spCapsuleItem[i].gameObject.SetActive(false);
                }
            }

            m_nCapsule = score.nCapsule;
        }

        // Revive fires at most once per play: at 0 HP it writes 10 back into the caller's ZScore
        // and hides the icon. It runs before the HP block so the bar draws the restored HP instead
        // of 0.
        if (m_hasReviveItem && score.nCurHP == 0)
        {
            XPlayManager.instance.PlaySound(XPlayManager.SND.ITEM_REVIVAL);
            reviveEffect.SetActive(true);
            UITweener[] aTw = reviveEffect.GetComponentsInChildren<UITweener>();
            foreach (UITweener tw in aTw)
            {
                tw.enabled = true;
                tw.Reset();
                tw.Play(true);
            }
            if (reviveSprite != null)
            {
                reviveSprite.gameObject.SetActive(false);
                reviveSprite = null;
            }
            score.nCurHP = 10;
            m_hasReviveItem = false;
        }

        if (m_nHP != score.nCurHP)
        {
            // HP of 3 or less turns the bar red and starts the background alpha tween; above 3 it
            // goes back to blue with the tween off.
            sliderHP.sliderValue = (1.0f * score.nCurHP / score.nMaxHP);
            m_nHP = score.nCurHP;
            if (m_nHP <= 3)
            {
                spLifeFG.color = new Color32(255, 0, 0, 255);
                spLifeBG.color = new Color32(255, 0, 0, 255);
                spLifeBG.GetComponent<TweenAlpha>().enabled = true;
            }
            else
            {
                spLifeFG.color = new Color32(0, 181, 255, 255);
                spLifeBG.color = new Color32(0, 181, 255, 255);
                spLifeBG.GetComponent<TweenAlpha>().enabled = false;
            }
        }

        if (m_nStumTime != score.nStumTime)
        {
            // Levels 1, 2, 4, 6 and 8 each set the multiplier text, ready message, gauge colours
            // and button sprite; level 1 clears the texts. Other values skip the switch but still
            // reach the show/hide step.
            switch(score.nStumTime)
            {
                case 1:
                    labelStumTimeEnd.text = string.Empty;
                    lableStumTimeLevel.text = string.Empty;
                    spStumTimeBG.color = new Color32(0, 255, 223, 255);
                    spStumTimeFG.color = new Color32(0, 255, 223, 255);
                    break;
                case 2:
                    labelStumTimeEnd.text = "x2";
                    lableStumTimeLevel.text = "x2";
                    m_stumReady = "WARM UP READY";
                    spStumTimeBG.color = new Color32(154, 255, 114, 255);
                    spStumTimeFG.color = new Color32(72, 255, 0, 255);
                    spStumButton.spriteName = "stumtime_button_x2";
                    break;
                case 4:
                    labelStumTimeEnd.text = "x4";
                    lableStumTimeLevel.text = "x4";
                    m_stumReady = "EXCITEMENT READY";
                    spStumTimeBG.color = new Color32(58, 157, 255, 255);
                    spStumTimeFG.color = new Color32(58, 141, 255, 255);
                    spStumButton.spriteName = "stumtime_button_x4";
                    break;
                case 6:
                    labelStumTimeEnd.text = "x6";
                    lableStumTimeLevel.text = "x6";
                    m_stumReady = "DELIGHT READY";
                    spStumTimeBG.color = new Color32(255, 192, 66, 255);
                    spStumTimeFG.color = new Color32(255, 206, 0, 255);
                    spStumButton.spriteName = "stumtime_button_x6";
                    break;
                case 8:
                    labelStumTimeEnd.text = "x8";
                    lableStumTimeLevel.text = "x8";
                    m_stumReady = "EUPHORIA READY";
                    spStumTimeBG.color = new Color32(191, 90, 255, 255);
                    spStumTimeFG.color = new Color32(255, 49, 249, 255);
                    spStumButton.spriteName = "stumtime_button_x8";
                    break;
            }

            // Any level above 1 shows the ready button and message.
            if (score.nStumTime > 1)
            {
                ShowStumReady();
            }
            else
            {
                HideStumReady();
            }

            // The blur overlay takes the gauge's current colour.
            stumTimeBlurEffectObj.GetComponent<UISprite>().color = spStumTimeFG.color;
            m_nStumTime = score.nStumTime;
        }

        if (m_nCombo != score.nCombo)
        {
            if (m_nCombo < score.nCombo)
            {
                // Combo bonus is paid at 50 and at every multiple of 100, and only when the combo
                // grows. AddComboScore returns the bonus amount, which is floated as "+N".
                if (score.nCombo == 50 || score.nCombo % 100 == 0)
                {
                    comboBonus.ShowCombo(score.nCombo);
                    int nCScore = score.AddComboScore();
                    addScoreEffect.AddEffect(string.Format("+{0}", nCScore));
                }
            }
            m_nCombo = score.nCombo;

            // Any combo change refreshes the combo effect, including a drop back to 0.
            comboEffect.SetDecide(decide, score.nCombo);
        }
        else if (decide != NoteDecide.BAD)
        {
            comboEffect.SetDecide(decide, score.nCombo);
        }
    }

    /// <summary>
    /// Floats the current music's per-note score as "+N".
    /// </summary>
    public void AddScoreEffect(ZScore score)
    {
        addScoreEffect.AddEffect(string.Format("+{0}", ZGameMusic.CurMusic.addNoteScore ));
    }


    /// <summary>
    /// Restores the ready label's scale to 32 and restarts its position tween and the level label's
    /// scale tween, so each new level replays the animation.
    /// </summary>
    void ShowStumReady()
    {
        stumTimeButton.SetActive(true);
        labelStumTimeReady.gameObject.SetActive(true);
        labelStumTimeReady.text = m_stumReady;
        labelStumTimeReady.gameObject.transform.localScale = new Vector3(32.0f, 32.0f, 1);
        labelStumTimeReady.GetComponent<TweenPosition>().enabled = true;
        labelStumTimeReady.GetComponent<TweenPosition>().Reset();
        labelStumTimeReady.GetComponent<TweenPosition>().Play(true);
        lableStumTimeLevel.GetComponent<TweenScale>().enabled = true;
        lableStumTimeLevel.GetComponent<TweenScale>().Reset();
        lableStumTimeLevel.GetComponent<TweenScale>().Play(true);
        comboBonus.ShowCombo(m_stumReady);
    }

    void HideStumReady()
    {
        stumTimeButton.SetActive(false);
        labelStumTimeReady.gameObject.SetActive(false);
    }

    /// <summary>
    /// Duration is stumTimeDuration + stumBonus, doubled with DOUBLESTUM, e.g. 10 + 2 gives 24 s.
    /// Update counts it down and calls DisableStumTime at 0.
    /// </summary>
    public void EnableStumTime(ZScore score)
    {
        labelStumTimer.enabled = true;
        m_fStumTimer = ZGameMusic.CurMusic.stumTimeDuration + ZGameMusic.CurMusic.stumBonus;
        if (ZGameMusic.CurMusic.HasItem(ITEM_ID.DOUBLESTUM))
        {
            m_fStumTimer *= 2;
        }
        labelStumTimeEnd.text = string.Empty;
        labelStumTimeReady.text = string.Empty;
        lableStumTimeLevel.text = string.Empty;
        m_stumReady = string.Empty;
        HideStumReady();

        stumCameraEffect.enabled = true;

        stumTimeBlurEffectObj.SetActive(true);

        labelScore.color = new Color(1f, 0, 0);
        m_fStumTimeOrigin = m_fStumTimer;

        // Aligns the random effect to the beat. With BeatTime 0.5 and currentTime 10.2 there are
        // 20.4 beats, the fraction is 0.4, so the first call comes after 0.3 s, at 10.5, and then
        // every 0.5 s.
        float fRemainBeat = XNoteManager.currentTime / noteManager.noteTrack.BeatTime;
        fRemainBeat -= (int)fRemainBeat;

        InvokeRepeating("StumRandomEffect", (1f - fRemainBeat) * noteManager.noteTrack.BeatTime, noteManager.noteTrack.BeatTime);
    }

    /// <summary>
    /// Undoes EnableStumTime's visuals and stops the repeating effect; m_fStumTimer is not cleared
    /// here, so callers set it to 0.
    /// </summary>
    void DisableStumTime()
    {
        labelStumTimer.enabled = false;
        stumCameraEffect.enabled = false;

        noteManager.OnDisableStumTime();

        stumTimeBlurEffectObj.SetActive(false);
        labelScore.color = new Color(1f, 1f, 1f);

        labelScore.transform.localScale = m_scoreNomalScale;

        doubleStumEffect.SetActive(false);

        CancelInvoke("StumRandomEffect");
    }

    /// <summary>
    /// Ends any running stum period and clears the ready button and texts.
    /// </summary>
    public void ShowDieEffect()
    {
        if (m_fStumTimer > 0)
        {
            DisableStumTime();
            m_fStumTimer = 0;
        }
        HideStumReady();


        labelStumTimeEnd.text = string.Empty;
        labelStumTimeReady.text = string.Empty;
        lableStumTimeLevel.text = string.Empty;
        m_stumReady = string.Empty;
    }

    /// <summary>
    /// Restarts every tweener under the effect from the beginning; OnLuckyTimeTweenComplete hides
    /// it again.
    /// </summary>
    void PlayLuckyLine()
    {
        XPlayManager.instance.PlaySound(XPlayManager.SND.ITEM_LUCKYLINE);
        luckyLineEffect.SetActive(true);
        UITweener[] aTw = luckyLineEffect.GetComponentsInChildren<UITweener>();
        foreach (UITweener tw in aTw)
        {
            tw.enabled = true;
            tw.Reset();
            tw.Play(true);
        }
    }

    void PlayStumStarter()
    {
        XPlayManager.instance.PlaySound(XPlayManager.SND.ITEM_STUMSTARTER);
        stumStarterEffect.SetActive(true);
        UITweener[] aTw = stumStarterEffect.GetComponentsInChildren<UITweener>();
        foreach (UITweener tw in aTw)
        {
            tw.enabled = true;
            tw.Reset();
            tw.Play(true);
        }
    }

    /// <summary>
    /// The icon is hidden before the ownership check, so a tap always removes it. The shield lasts
    /// itemShieldBonus seconds, counted down in Update.
    /// </summary>
    public void OnClickShield()
    {
        spActiveItem[1].gameObject.SetActive(false);
        if (!ZGameMusic.CurMusic.HasItem(ITEM_ID.SHIELD)) return;

        XPlayManager.instance.PlaySound(XPlayManager.SND.ITEM_SHIELD);
        noteManager.OnUseItem(ITEM_ID.SHIELD);
        shieldEffect.SetActive(true);
        UITweener[] aTw = shieldEffect.GetComponentsInChildren<UITweener>();
        foreach (UITweener tw in aTw)
        {
            tw.enabled = true;
            tw.Reset();
            tw.Play(true);
        }

        m_bShield = true;
        m_fShield = ZGameMusic.CurMusic.itemShieldBonus;
    }

    /// <summary>
    /// Slows Time.timeScale and note pitch to itemTimeMachineScale; Update counts
    /// itemTimeMachineBonus in real seconds and then restores 1.
    /// </summary>
    public void OnClickTimeMachine()
    {
        spActiveItem[0].gameObject.SetActive(false);
        if (!ZGameMusic.CurMusic.HasItem(ITEM_ID.TIMEMACHINE)) return;

        XPlayManager.instance.PlaySound(XPlayManager.SND.ITEM_TIMEMACHINE);
        noteManager.OnUseItem(ITEM_ID.TIMEMACHINE);
        timeMachineEffect.SetActive(true);
        UITweener[] aTw = timeMachineEffect.GetComponentsInChildren<UITweener>();
        foreach (UITweener tw in aTw)
        {
            tw.enabled = true;
            tw.Reset();
            tw.Play(true);
        }
        // Initial timer text; Update overwrites it from the next frame.
        labelTimeMachime.text = "15:00";

        Time.timeScale = ZGameApp.itemTimeMachineScale;
        noteManager.BroadcastMessage("OnChangePitch", ZGameApp.itemTimeMachineScale, SendMessageOptions.DontRequireReceiver);

        m_bTimeMachine = true;
        m_fTimeMachine = ZGameMusic.CurMusic.itemTimeMachineBonus;
    }

    /// <summary>
    /// Center stays between 0.2 and 0.8 on each axis, and the same random radius goes on both axes.
    /// </summary>
    void StumRandomEffect()
    {
        stumCameraEffect.angle = Random.Range(50.0f, 300.0f);
        stumCameraEffect.center.x = Random.Range(0.2f, 0.8f);
        stumCameraEffect.center.y = Random.Range(0.2f, 0.8f);
        float randomRadious = Random.Range(0.2f, 0.5f);
        stumCameraEffect.radius.x = randomRadious;
        stumCameraEffect.radius.y = randomRadious;
    }

    void OnLuckyTimeTweenComplete()
    {
        luckyLineEffect.SetActive(false);
    }

    void OnStumStarterTweenComplete()
    {
        stumStarterEffect.SetActive(false);
        noteManager.EnableStumStarter();
        if (ZGameMusic.CurMusic.HasItem(ITEM_ID.LUCKYLINE))
        {
            Invoke("PlayLuckyLine", 1.0f);
        }
    }

    void OnReviveTweenComplete()
    {
        reviveEffect.SetActive(false);
    }

    /// <summary>
    /// Locked turns off all autorotation; unlocked allows landscape only. The choice is saved for
    /// Awake to read.
    /// </summary>
    void OnScreenLockCheck(bool bChecked)
    {
        if (bChecked)
        {
            Screen.autorotateToLandscapeLeft = false;
            Screen.autorotateToLandscapeRight = false;
            Screen.autorotateToPortrait = false;
            Screen.autorotateToPortraitUpsideDown = false;
        }
        else
        {
            Screen.autorotateToLandscapeLeft = true;
            Screen.autorotateToLandscapeRight = true;
            Screen.autorotateToPortrait = false;
            Screen.autorotateToPortraitUpsideDown = false;
        }
        PlayerPrefs.SetInt("ScreenLock", bChecked ? 1 : 0);
    }

    void OnScreenLockTweenComplete()
    {
        checkBoxScreenLock.gameObject.SetActive(false);
    }
}
