/*
 * After Play, fades the UISprite on the same GameObject by setting its alpha to the curve value
 * times `ratio` over `duration` seconds, then Stop hides it. Awake leaves the component enabled,
 * so FixedUpdate ticks from the start.
 */
using UnityEngine;

public class XFlashEffect : MonoBehaviour {
	
	private UISprite m_sprite;

	public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0, 0, 0, 1), new Keyframe(1, 1, 1, 0));
	public float ratio = 1.0f;
	public float duration = 1.0f;
	private float m_curTime = 0;
	// Use this for initialization
	void Awake () {
		m_sprite = GetComponent<UISprite>();
		m_sprite.enabled = false;
	}
	
	void FixedUpdate () {
		
		
		m_curTime += Time.deltaTime;
		
		// With ratio 1 and duration 1, alpha at 0.5 seconds is the curve value at 0.5.
		m_sprite.alpha = animationCurve.Evaluate(m_curTime / duration) * ratio;

		if(m_curTime > duration)
		{
			Stop ();
		}
	}
	
	public void Play () {
		this.enabled = true;
		m_sprite.enabled = true;
		m_curTime = 0.0f;
	}

	public void Stop () {
		m_sprite.enabled = false;
		this.enabled = false;
	}
}
