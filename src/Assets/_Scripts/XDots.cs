/*
 * Slides this UI object horizontally with one TweenPosition and runs follow-up work when each
 * slide ends. Every PlayTween method reuses the same tween, sets which method it calls back by
 * name, sets start and end x, and replays it over 0.3 seconds. Hide ends by calling OnDotsDisable
 * and deactivating the object, show by calling OnDotsEnable, and destroy by removing the object.
 */
using UnityEngine;

public class XDots : MonoBehaviour
{
	public class ZDotsUser
	{
		public int uid = 0;
		public int sex = 0;
		public string username;
		public string first_name;
		public string last_name;
		public string status;
	}

	private TweenPosition m_tween;

	public virtual void OnDotsEnable()
	{}

	public virtual void OnDotsDisable()
	{}

	private void CreateTween() {
		// The tween is added once and reused, and it reports to this object so the callback names
		// resolve to the private methods below.
		if (m_tween == null) {
			m_tween = base.gameObject.AddComponent<TweenPosition>();
			m_tween.eventReceiver = base.gameObject;
		}
	}

	public void PlayTweenHide() {
		CreateTween ();
		m_tween.enabled = true;
		m_tween.callWhenFinished = "OnTweenHide";
		// Only x is set, so y and z keep whatever values the tween already holds.
		m_tween.from.x = 0f;
		m_tween.to.x = -800f;
		m_tween.duration = 0.3f;
		m_tween.Reset ();
		m_tween.Play (true);
	}

	public void PlayTweenShow() {
		CreateTween ();
		m_tween.enabled = true;
		m_tween.callWhenFinished = "OnTweenShow";
		m_tween.from.x = -800f;
		m_tween.to.x = 0f;
		m_tween.duration = 0.3f;
		m_tween.Reset ();
		m_tween.Play (true);
	}

	public void PlayTweenCreate() {
		CreateTween ();
		m_tween.enabled = true;
		m_tween.callWhenFinished = "OnTweenCreate";
		m_tween.from.x = 800f;
		m_tween.to.x = 0f;
		m_tween.duration = 0.3f;
		m_tween.Reset ();
		m_tween.Play (true);
	}

	public void PlayTweenDestroy() {
		CreateTween ();
		m_tween.enabled = true;
		m_tween.callWhenFinished = "OnTweenDestroy";
		m_tween.from.x = 0f;
		m_tween.to.x = 800f;
		m_tween.duration = 0.3f;
		m_tween.Reset ();
		m_tween.Play (true);
	}

	private void OnTweenHide() {
		OnDotsDisable ();

		this.gameObject.SetActive (false);
	}
	
	private void OnTweenShow() {
		OnDotsEnable ();
	}

	private void OnTweenCreate() {
	}
	
	private void OnTweenDestroy() {
		Destroy (this.gameObject);
	}
}
