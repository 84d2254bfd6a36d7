/*
 * Plays the credit track on visManager's audio source while enabled and puts the previous clip
 * back when disabled. It also switches the current UI camera to depth-only clearing and applies
 * the stored glow, blur and brightness settings before showing visObject.
 */
using UnityEngine;

public class XOptionCredit : MonoBehaviour {
    public  GameObject      visObject;
    public  UISprite        imgBlend;
    public  GlowEffect      glowEffect;

    public  GameObject      visManager;
    public  AudioClip       creditSound;
    
    AudioClip               m_backSound;

	// Use this for initialization
	void Awake () {
    
	}
	
	// Use this for initialization
	void Start () {
    	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
    
    void OnEnable() {
        // Saved here so that OnDisable can restore the clip that was playing before.
        m_backSound = visManager.audio.clip;
        visManager.audio.clip = creditSound;
        visManager.audio.Play();
    
        UICamera.current.camera.clearFlags = CameraClearFlags.Depth;
        
        glowEffect.glowIntensity = ZGameApp.vis_glow;
        glowEffect.blurIterations = ZGameApp.vis_blur;
        // A higher stored brightness gives a more transparent blend sprite. For example,
        // brightness 0.3 gives alpha 0.7.
        imgBlend.alpha = 1.0f - ZGameApp.vis_brightness;
        
        visObject.SetActive(true);
    }
    
    void OnDisable() {
        visManager.audio.clip = m_backSound;
        visManager.audio.Play();
        UICamera.current.camera.clearFlags = CameraClearFlags.SolidColor;
        visObject.SetActive(false);
    }
}
