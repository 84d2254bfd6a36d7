/*
 * While this object is enabled, it plays the credits clip on the visualizer's audio source and
 * registers a back handler. When the object is disabled, it restores the earlier clip and
 * unregisters the handler.
 */
using UnityEngine;

public class XCreditObject : MonoBehaviour {


    public GameObject screenObj;
    
    public GameObject visualizerObj;
    public AudioClip creaditSound;

    AudioClip m_mainSound;
    
    void Awake() {

    }    
    
    void OnEnable() {
        XLoginManager.BackButtonPush( gameObject, OnPressBack );
        
        visualizerObj.audio.Pause();
        m_mainSound = visualizerObj.audio.clip;
        visualizerObj.audio.clip = creaditSound;
        visualizerObj.audio.Play();
    }
    
    void OnDisable() {
        visualizerObj.audio.Pause();
        visualizerObj.audio.clip = m_mainSound;
        visualizerObj.audio.Play();
        m_mainSound = null;
        
        XLoginManager.BackButtonPop( gameObject );
    }
    
    /// <summary>
    /// Deactivating the object runs OnDisable, which restores the main audio and pops the back
    /// handler.
    /// </summary>
    void OnPressBack() {
        screenObj.SetActive( true );
        gameObject.SetActive( false );
    }
}
