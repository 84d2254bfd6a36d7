/*
 * Runs the play scene. Awake sends players without a session cookie back to login unless tool mode
 * is on. Otherwise it puts the panels into a loading state, sets landscape-only autorotation and
 * the visualizer effects, and maps each SND value to an inspector clip. Start gets a note track in
 * one of two ways: it asks the loading object to download one, or, in tool mode, it reads one from
 * a file path. Either way it shows gameplay and calls GameStart a second later. The pause, resume,
 * result, replay and exit handlers switch panels and pass calls on to the note manager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class XPlayManager : MonoBehaviour
{
    public XInputWait inputWait;
    public GameObject objLoading;
    public GameObject objGamePlay;
    public GameObject objResult;
    public GameObject objVisualizer;
    public GameObject objToolController;
    public GameObject objMessageBox;
    public GameObject objReplayPannel;
    public GameObject objOption;
    public XNoteManager noteManager;
    public UISprite texBlend;
    public GlowEffect glowEffect;
    public VortexEffect votexEffect;
    public Camera mainCamera;

    public AudioClip successSound;
    public AudioClip failSound;
    public AudioClip luckyLineSound;
    public AudioClip stumBoosterSound;
    public AudioClip stumStarterSound;
    public AudioClip revivalSound;
    public AudioClip shieldSound;
    public AudioClip timeMachineSound;
    public AudioClip capsuleSound;
    public AudioClip warningSound;
    public AudioClip startSound;
    public AudioClip buySound;
    public AudioClip stumTimeSound;
    public AudioClip gameCountSound;

    /// <summary>
    /// Bundle handed over by the loading callback; OnDestroy unloads it with Unload(true), which
    /// also releases the objects loaded from it.
    /// </summary>
    private AssetBundle m_noteAssetBundle = null;
    private Dictionary<SND, AudioClip> m_soundDic = new Dictionary<SND,AudioClip>();
    /// <summary>
    /// Countdown ticks left before play resumes; set by GameResume and decremented by OnGameResume.
    /// </summary>
    private int m_resumeCount = 0;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy; Awake skips setting it when it redirects to the login
    /// scene.
    /// </summary>
    private static XPlayManager s_instance;
    
    public enum SND
    {
        PLAY_SUCCESS, PLAY_FAIL,
        ITEM_LUCKYLINE, ITEM_STUMSTARTER, ITEM_STUMBOOSTER, ITEM_REVIVAL, ITEM_SHIELD,
        ITEM_TIMEMACHINE, ITEM_CAPSULE, 
        WARNING, GAME_START, BUY_ITEM, STUM_TIME, GAME_COUNT
    }

    public static XPlayManager instance 
    { 
        get { return s_instance; } 
    }

	void Awake ()
    {
        if (!ZGameApp.bToolMode && !ZGameApp.IsSessionCookieSet)
        {
            ZGameApp.LoadLoginScene();
            return;
        }

        s_instance = this;

        objGamePlay.SetActive(false);
        objResult.SetActive(false);
        objReplayPannel.SetActive(false);
        objVisualizer.SetActive(false);
        objLoading.SetActive(true);
        objOption.SetActive(false);
        objToolController.SetActive(ZGameApp.bToolMode);
        ZGameUtils.ScreenWidthAdjustment(gameObject);

        // Screen Orientation
        Screen.orientation = ScreenOrientation.AutoRotation;
        Screen.autorotateToLandscapeLeft = true;
        Screen.autorotateToLandscapeRight = true;
        Screen.autorotateToPortrait = false;
        Screen.autorotateToPortraitUpsideDown = false;

        // Clears to a solid color while loading; OnLoadingComplete switches to the skybox once
        // gameplay is shown.
        mainCamera.clearFlags = CameraClearFlags.Color;

        if (ZGameApp.bVisualizer)
        {
            // A brightness of 1.0 means no dimming, so the overlay is hidden; otherwise its alpha
            // is the missing brightness, e.g. 0.7 gives an alpha of 0.3.
            if (ZGameApp.vis_brightness == 1.0f)
            {
                texBlend.gameObject.SetActive(false);
            }
            else
            {
                texBlend.alpha = 1.0f - ZGameApp.vis_brightness;
            }
            glowEffect.glowIntensity= ZGameApp.vis_glow;
            glowEffect.blurIterations = ZGameApp.vis_blur;
        }
        else
        {
            texBlend.gameObject.SetActive(false);
            objVisualizer.SetActive(false);
            glowEffect.enabled = false;
            votexEffect.enabled = false;
        }

        // PlaySound looks clips up by indexer, so every SND value must be added here exactly once.
        // A missing key throws at play time, and a duplicate Add throws here.
        m_soundDic.Add(SND.PLAY_SUCCESS, successSound);
        m_soundDic.Add(SND.PLAY_FAIL, failSound);
        m_soundDic.Add(SND.ITEM_LUCKYLINE, luckyLineSound);
        m_soundDic.Add(SND.ITEM_STUMBOOSTER, stumBoosterSound);
        m_soundDic.Add(SND.ITEM_REVIVAL, revivalSound);
        m_soundDic.Add(SND.ITEM_SHIELD, shieldSound);
        m_soundDic.Add(SND.ITEM_TIMEMACHINE, timeMachineSound);
        m_soundDic.Add(SND.ITEM_CAPSULE, capsuleSound);
        m_soundDic.Add(SND.ITEM_STUMSTARTER, stumStarterSound);
        m_soundDic.Add(SND.WARNING, warningSound);
        m_soundDic.Add(SND.GAME_START, startSound);
        m_soundDic.Add(SND.BUY_ITEM, buySound);
        m_soundDic.Add(SND.STUM_TIME, stumTimeSound);
        m_soundDic.Add(SND.GAME_COUNT, gameCountSound);
    }

    void Start()
    {
        // A current music entry means normal play, so its note data is downloaded and
        // OnLoadingComplete continues the startup.
        if (ZGameMusic.CurMusic != null)
        {
            objLoading.GetComponent<XLoading>().StartDownLoad(OnLoadingComplete);
            return;
        }
        else if (ZGameApp.bToolMode)
        {
            Debug.Log("Now tool mode playing...");
            if (ZGameMusic.CurMusicPath != null)
            {
                ZNoteReader reader = new ZNoteReader();
                ZNoteTrack track = reader.CreateNoteTrack(ZGameMusic.CurMusicPath);
                if (track != null)
                {
                    // A reader warning is logged, but the track is still played.
                    if (!String.IsNullOrEmpty(reader.warning))
                    {
                        Debug.LogError(reader.warning);
                    }
                    ZGameMusic.CurMusic = new ZGameMusic(track);
                    objLoading.SetActive(false);
                    if (ZGameApp.bVisualizer) objVisualizer.SetActive(true);
                    objGamePlay.SetActive(true);
                    // Invoke runs on scaled time, so this delay waits while Time.timeScale is 0.
                    Invoke("GameStart", 1.0f);
                    return;
                }
            }
        }
        
        // Reached when no music is set, or when tool mode has no path or gets no track from the
        // reader.
        Debug.LogError("Can't play game.");
        ZGameApp.ReconnectGame(); // error! abnormal case!
    }

    void Update()
    {
        // Spins the camera about Y at 2 degrees per second. Because deltaTime is scaled, the spin
        // stops while paused.
        mainCamera.transform.Rotate(0,Time.deltaTime * 2,0);
    }

    void OnDestroy()
    {
        if (m_noteAssetBundle != null)
        {
            m_noteAssetBundle.Unload(true);
            m_noteAssetBundle = null;
        }
        StopAllCoroutines();
        s_instance = null;
    }

    public void MessageBox(string desc, string positiveButton, string negativeButton, Action<bool> eventHandle)
    {
        objMessageBox.SetActive(true);
        objMessageBox.GetComponent<XMessageBox>().MessageBox(desc, positiveButton, negativeButton, eventHandle);
    }
    
    public void PushWait(GameObject obj, string waitID = "")
    {
        inputWait.PushWait(obj, waitID);
    }

    public void PopWait(GameObject obj, string waitID = "")
    {
        inputWait.PopWait(obj, waitID);
    }

    public void GamePause()
    {
        // A time scale of zero also freezes every pending Invoke and the camera spin until
        // GameResume.
        Time.timeScale = 0;
        objOption.SetActive(true);
        noteManager.Pause();
    }

    public void GameResume()
    {
        objOption.SetActive(false);
        Time.timeScale = 1;
        // The countdown runs only if the note manager is actually paused; otherwise closing the
        // option panel is enough.
        if (noteManager.isPause)
        {
            // With a 0 s delay and a 1 s interval, OnGameResume runs with counts 3, 2, 1 and 0.
            // That plays the count sound four times, and the call that sees 0 cancels the repeat
            // and resumes the notes.
            m_resumeCount = 3;
            InvokeRepeating("OnGameResume", 0.0f, 1.0f);
        }
    }

    private void OnGameResume()
    {
        PlaySound(SND.GAME_COUNT);
        if (m_resumeCount <= 0)
        {
            CancelInvoke("OnGameResume");
            noteManager.Resume();
        }
        // This still runs after the cancel, so the count ends at -1.
        m_resumeCount--;
    }

    public void OnGameExit()
    {
        // Time.timeScale carries across scene loads, so it is reset before leaving, in case the
        // game was paused.
        Time.timeScale = 1;
        if (ZGameApp.bToolMode)
        {
            ZGameApp.LoadStumPlayerScene();
        }
        else
        {
            ZGameApp.LoadMainScene();
        }
    }

    public void PlaySound(SND snd)
    {
        NGUITools.PlaySound(m_soundDic[snd]);
    }
    
    /// <summary>
    /// The notes are stopped first; then the gameplay and visualizer panels are swapped for the
    /// result panel, which is initialised with the score.
    /// </summary>
    public void OpenGameResult(ZScore score)
    {
        noteManager.Stop();
        objVisualizer.SetActive(false);
        objGamePlay.SetActive(false);
        objResult.SetActive(true);
        objResult.GetComponent<XResult>().Init(score);
    }
        
    void OnLoadingComplete(ZNoteTrack track, AssetBundle bundle)
    {
        // Both the track and the bundle are needed; if either is missing, the game reconnects
        // instead of playing.
        if (track != null && bundle != null)
        {
            ZGameMusic.CurMusic.noteTrack = track;
            m_noteAssetBundle = bundle;

            // The loading screen is used only once; after this, objLoading is null and must not be
            // touched again.
            Destroy(objLoading);
            objLoading = null; // no more loading screen.

            if (ZGameApp.bVisualizer) objVisualizer.SetActive(true);
            objGamePlay.SetActive(true);

            // Reduce memory
            Resources.UnloadUnusedAssets();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            
            mainCamera.clearFlags = CameraClearFlags.Skybox;
            Invoke("GameStart", 1.0f);
        }
        else
        {
            Debug.LogError("Note data load error");
            ZGameApp.ReconnectGame(); // error! abnormal case!
        }
    }

    void OnButtonRetry()
    {
        // The replay panel is filled from the current music's data before it is shown.
        objReplayPannel.GetComponent<XReplayPannel>().InitPannel(ZGameMusic.CurMusic.musicData);
        objReplayPannel.SetActive(true);
    }

    void OnClosePlayPannel()
    {
        objReplayPannel.SetActive(false);
        // Closing the replay panel tells the result screen to refresh its favorite state.
        objResult.GetComponent<XResult>().OnUpdateMusicFavor();
    }

    void OnButtonExit()
    {
        if (ZGameApp.bToolMode)
        {
            ZGameApp.LoadStumPlayerScene();
        }
        else
        {
            ZGameApp.LoadMainScene();
        }
    }

    /// <summary>
    /// Reached only through a one-second Invoke from the tool-mode path in Start, from
    /// OnLoadingComplete, and from ReplayStart.
    /// </summary>
    void GameStart()
    {
        noteManager.Play();
    }

    /// <summary>
    /// Undoes the panel changes made by OpenGameResult and then restarts play after the same
    /// one-second delay.
    /// </summary>
    void ReplayStart()
    {
        objResult.SetActive(false);
        objGamePlay.SetActive(true);
        objReplayPannel.SetActive(false);
        if (ZGameApp.bVisualizer) objVisualizer.SetActive(true);
        Invoke("GameStart", 1.0f);
    }
}
