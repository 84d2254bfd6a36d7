// Replacement for NGUI 2 (the UI library of the scenes): tweens animate over game time and, when done,
// send callWhenFinished to eventReceiver and call onFinished.
using UnityEngine;

/// <summary>
/// Moves a factor from 0 to 1 at 1/duration per second, after the delay, and passes it straight to
/// OnUpdate; each subclass blends its from and to values linearly by that factor.
/// </summary>
public abstract class UITweener : MonoBehaviour
{
	public enum Style { Once, Loop, PingPong }

	public delegate void OnFinished(UITweener tween);

	public Style style = Style.Once;
	public float delay = 0f;
	public float duration = 1f;
	public bool ignoreTimeScale = true;
	[HideInInspector] public GameObject eventReceiver;
	public string callWhenFinished;
	public OnFinished onFinished;

	bool mStarted;
	float mStartTime, mFactor, mDirection = 1f;

	void Start() { Update(); }

	void Update()
	{
		float delta = ignoreTimeScale ? PlayerLoop.FrameTime : Time.deltaTime;
		if (!mStarted)
		{
			mStarted = true;
			mStartTime = Time.realtimeSinceStartup + delay;
		}
		if (Time.realtimeSinceStartup < mStartTime) return;
		mFactor += (duration > 0f ? 1f / duration : 1000f) * delta * mDirection;
		if (style == Style.Loop && mFactor > 1f) mFactor -= Mathf.Floor(mFactor);
		else if (style == Style.PingPong && (mFactor > 1f || mFactor < 0f))
		{
			mFactor = Mathf.Clamp01(mFactor);
			mDirection = -mDirection;
		}
		if (style == Style.Once && (mFactor > 1f || mFactor < 0f))
		{
			mFactor = Mathf.Clamp01(mFactor);
			Sample(mFactor, true);
			if (onFinished != null) onFinished(this);
			if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
				eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
			if ((mFactor == 1f && mDirection > 0f) || (mFactor == 0f && mDirection < 0f)) enabled = false;
		}
		else Sample(mFactor, false);
	}

	/// <summary>
	/// In this stub the factor reaches OnUpdate unchanged. NGUI's UITweener first shapes it with
	/// its easing method and animation curve here, and this stub has neither.
	/// </summary>
	void Sample(float f, bool isFinished) { OnUpdate(f, isFinished); }

	protected abstract void OnUpdate(float factor, bool isFinished);

	public void Play(bool forward)
	{
		mDirection = forward ? 1f : -1f;
		enabled = true;
	}

	public void Reset()
	{
		mStarted = false;
		mFactor = mDirection < 0f ? 1f : 0f;
		Sample(mFactor, false);
	}
}

public class TweenPosition : UITweener
{
	public Vector3 from, to;

	protected override void OnUpdate(float f, bool isFinished) { transform.localPosition = from * (1f - f) + to * f; }
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one, to = Vector3.one;

	protected override void OnUpdate(float f, bool isFinished) { transform.localScale = from * (1f - f) + to * f; }
}

public class TweenAlpha : UITweener
{
	public float from = 1f, to = 1f;

	protected override void OnUpdate(float f, bool isFinished)
	{
		UIWidget w = GetComponent<UIWidget>();
		if (w != null) w.alpha = Mathf.Lerp(from, to, f);
	}
}

public class TweenColor : UITweener
{
	public Color from = Color.white, to = Color.white;

	protected override void OnUpdate(float f, bool isFinished)
	{
		UIWidget w = GetComponent<UIWidget>();
		if (w != null) w.color = Color.Lerp(from, to, f);
	}
}

/// <summary>Tweens the volume of the object's AudioSource.</summary>
public class TweenVolume : UITweener
{
	public float from = 0f, to = 1f;

	public float volume { get { return audio.volume; } set { audio.volume = value; } }

	protected override void OnUpdate(float f, bool isFinished) { volume = Mathf.Lerp(from, to, f); }
}

namespace AnimationOrTween
{
	public enum Direction { Reverse = -1, Forward = 1 }
}

/// <summary>Plays the tweens of its target (itself if none) on a click or when told; when given a receiver
/// and a function, the tweens send it when they finish.</summary>
public class UIButtonTween : MonoBehaviour
{
	[HideInInspector] public GameObject tweenTarget;
	public AnimationOrTween.Direction playDirection = AnimationOrTween.Direction.Forward;
	[HideInInspector] public GameObject eventReceiver;
	public string callWhenFinished;

	void OnClick()
	{
		if (enabled) Play(true);
	}

	public void Play(bool forward)
	{
		GameObject go = tweenTarget != null ? tweenTarget : gameObject;
		go.SetActive(true);
		foreach (UITweener tw in go.GetComponents<UITweener>())
		{
			tw.Play(playDirection == AnimationOrTween.Direction.Forward ? forward : !forward);
			if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
			{
				tw.eventReceiver = eventReceiver;
				tw.callWhenFinished = callWhenFinished;
			}
		}
	}
}
