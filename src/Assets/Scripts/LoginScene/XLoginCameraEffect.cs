/*
 * Animates the x of a VortexEffect's center from start to end over duration seconds, after delay
 * seconds, once Play is called. At the end it sends functionName to reciever, then turns off the
 * effect and itself. Awake places the center at start with the effect off until Play.
 */
using UnityEngine;

public class XLoginCameraEffect : MonoBehaviour {

    public float duration = 1f;
    public float delay = 0f;
    public float start = 350f;
    public float end = 0f;
    public string functionName = "OnCameraEffectComplete";
    public GameObject reciever;

    VortexEffect m_vortexEffect;
    System.Action m_eventHandle;

    float m_fTime;    
    bool m_bPlay;

    void Awake() {
        m_vortexEffect = GetComponent<VortexEffect>();
        m_vortexEffect.center.x = start;
        m_vortexEffect.enabled = false;
        m_fTime = duration;
        m_bPlay = false;
    }

	void Start() {
	
	}

	void Update() {
        if( m_bPlay == true ) {
            if( delay > 0f ) {
                delay -= Time.deltaTime;
                return;
            }
            
            if( m_fTime > 0f ) {
                m_fTime -= Time.deltaTime;
                
                // Progress is the share of duration used. With duration 1, start 350 and end 0,
                // m_fTime 0.75 gives 0.25 and a center of 262.5, and Lerp clamps the final
                // overshoot to end.
                m_vortexEffect.center.x = Mathf.Lerp( start, end, ( ( duration - m_fTime ) / duration ) );
                if( m_fTime <= 0f ) {
                    // Runs once, on the frame the timer crosses zero, before the effect and this
                    // component are disabled.
                    reciever.SendMessage( functionName );
                    m_vortexEffect.enabled = false;
                    m_fTime = 0f;
                    enabled = false;
                    m_bPlay = false;
                }
            }
        }
	}

    public void Play() {
        m_bPlay = true;
        // Restarts the timer and sets the vortex radius and angle each time, so Play can be called
        // again after a run ends.
        m_fTime = duration;
        enabled = true;
        
        m_vortexEffect.enabled = true;
        m_vortexEffect.radius.x = 0.3f;
        m_vortexEffect.radius.y = 0.3f;
        m_vortexEffect.angle = 200f;
    }
}
