/*
 * Drives one long (hold) note in a rhythm game: it moves toward its decide position, waits for a
 * press, animates fill, rotation and a pulsing flash while held, then is judged on release or
 * timeout. Update runs the state machine ENTERING → WAITING → PASSING, or PRESSED → RELEASED,
 * against XNoteManager.currentTime. FixedUpdate reads the same state and timing fields to animate
 * sprites. PlayNote must run first to load note data, durations and the target position. ResetNote
 * returns the state to NONE and deactivates the object, and in replay mode recorded down and up
 * times call OnPress instead of touches.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class XLongNote : XBaseNote
{
    [System.Serializable]
    public class FlashEffect
    {
        /// <summary>
        /// The default curve rises from 0 to 1. FixedUpdate samples it at m_fCurTime / duration and
        /// scales it by ratio to get the pre-hit flash alpha.
        /// </summary>
        public AnimationCurve animationCurve = new AnimationCurve(new Keyframe[]{ new Keyframe(0,0,0,1), new Keyframe(1,1,1,0)});
        public float ratio = 1f;
        public float duration = 1f;
    }

    [System.Serializable]
    public class FillEffect
    {
        /// <summary>
        /// noteFill scale at the start and end of the hold, lerped by hold progress.
        /// </summary>
        public Vector3 from = new Vector3(180, 180, 1);
        public Vector3 to = new Vector3(340, 340, 1);
    }

    [System.Serializable]
    public class RotateEffect
    {
        /// <summary>
        /// These Euler angles are lerped component-wise, so the default turns z from 360 down to 0
        /// over the hold.
        /// </summary>
        public Vector3 from = new Vector3(0, 0, 360);
        public Vector3 to = Vector3.zero;
    }

    public UISprite notePoint;
    public UISprite noteFlash;
    public UISprite noteRing;
    public Color ringColor = new Color32(0, 95, 255, 255);
    public UISprite noteFill;
    public UISprite noteRotate;
	public FlashEffect flashEffect;
	public FillEffect fillEffect;
	public RotateEffect rotateEffect;
	public GameObject noteEffect;
	public ParticleSystem rotateParticle;
    public TrailRenderer trailRenderer;

	private Vector3 m_vTarPos;
    /// <summary>
    /// Score tick times not yet awarded. OnPress fills it only in record or tool mode, and the
    /// PRESSED state drains it.
    /// </summary>
    private Queue<float> m_scoreTimes = new Queue<float>();
    private Vector2 m_vDragDelta;
    private float m_fCurTime;
	private float m_fDuration;
	private float m_fPressTime;
    /// <summary>
    /// Before a press this holds the absolute song time at which the pre-hit flash starts. After a
    /// press it is a ping-pong timer between 0 and flashDuration, stepped in the direction
    /// m_fFlashAmout (+1 or -1).
    /// </summary>
    private float m_fFlashTime;
    private float m_fFlashAmout;
    private float m_fReplayDownTime;
    private float m_fReplayUpTime;
    private bool m_bPressed;

    /// <summary>
    /// Maximum drag distance on either axis, in UI units, before a hold is released.
    /// </summary>
    static float pressArea = 150;

	void Awake()
	{
        m_noteKind = NoteKind.LONG;
		noteFlash.enabled = false;
		collider.enabled = false;
        noteRing.enabled = false;
        noteFill.enabled = false;
        noteRotate.enabled = false;
		noteEffect.SetActive(false);
        // The trail is shown only when the note guide option is on.
        trailRenderer.gameObject.SetActive(ZGameApp.bNoteGuide);
        m_fFlashAmout = 1f;
	}

	void Update()
	{
        switch (m_eState)
        {
            case NoteState.ENTERING:
				if (XNoteManager.currentTime >= m_noteData.fPlayTime - enterTime)
				{
                    // Only live manual play takes touches, so replay and auto play leave the
                    // collider off.
                    if (!ZGameMusic.CurMusic.isReplay && !ZGameApp.bAutoPlay)
                    {
                        collider.enabled = true;
                    }
					m_eState = NoteState.WAITING;
				}
                break;
            case NoteState.WAITING:
				if (XNoteManager.currentTime >= m_noteData.fPlayTime)
				{
					// Snaps to the exact target, because the FixedUpdate lerp may stop short of
					// it.
					gameObject.transform.localPosition = m_vTarPos;
					gameObject.transform.localScale = Vector3.one;
					notePoint.alpha = 1;
					m_fDuration = ZGameMusic.CurMusic.badTime;
					m_eState = NoteState.PASSING;
				}
                break;
            case NoteState.PASSING:
                // The note is passed 0.1 s after the bad window closes. An unpressed note reports
                // KEY_PASS twice, whereas a timed-out hold in RELEASED reports it once.
                if (XNoteManager.currentTime > m_noteData.fPlayTime + ZGameMusic.CurMusic.badTime + 0.1f)
                {
                    noteManager.OnDecideNote(this, KeyEvent.KEY_PASS);
                    noteManager.OnDecideNote(this, KeyEvent.KEY_PASS);
                    ResetNote();
                }
                break;
            case NoteState.PRESSED:
                // Ping-pong example: with flashDuration 0.5 and 0.02 s frames, the timer reaches
                // 0.5 after 25 frames, is clamped, and then counts down.
                m_fFlashTime += m_fFlashAmout * Time.deltaTime;
                if (m_fFlashTime >= flashDuration)
                {
                    m_fFlashAmout = -1f;
                    m_fFlashTime = flashDuration;
                }
                else if (m_fFlashTime <= 0f)
                {
                    m_fFlashAmout = 1f;
                    m_fFlashTime = 0f;
                }

				if (XNoteManager.currentTime >= m_noteData.fLongTime)
				{
					noteFlash.alpha = 0;
					noteFill.transform.localScale = fillEffect.to;
					noteRotate.transform.localRotation = Quaternion.Euler(rotateEffect.to);
					noteEffect.transform.localRotation = noteRotate.transform.localRotation;
					m_eState = NoteState.RELEASED;
				}
                // Several ticks can be paid in one frame. With ticks at 1.0 and 1.5 and
                // currentTime 1.6, both are dequeued and AddNoteScore runs twice.
                while (m_scoreTimes.Count > 0 && XNoteManager.currentTime >= m_scoreTimes.Peek())
                {
                    m_scoreTimes.Dequeue();
                    noteManager.AddNoteScore();
                }
                break;
            case NoteState.RELEASED:
                m_fFlashTime += m_fFlashAmout * Time.deltaTime;
                if (m_fFlashTime >= flashDuration)
                {
                    m_fFlashAmout = -1f;
                    m_fFlashTime = flashDuration;
                }
                else if (m_fFlashTime <= 0f)
                {
                    m_fFlashAmout = 1f;
                    m_fFlashTime = 0f;
                }

                // After the hold ends, the player has releaseTime to lift; past that the note is
                // passed.
                if (XNoteManager.currentTime > m_noteData.fLongTime + releaseTime)
                {
                    noteManager.OnDecideNote(this, KeyEvent.KEY_PASS);  
                    ResetNote();
                }
                break;
        }

        // Each recorded press or release fires once. A zero value means none is pending or it has
        // already fired.
        if (m_eState != NoteState.NONE && ZGameMusic.CurMusic.isReplay)
        {
            if (m_fReplayDownTime > 0f && XNoteManager.currentTime >= m_fReplayDownTime) 
            {
                OnPress(true);
                m_fReplayDownTime = 0f;
            }
            if (m_fReplayUpTime > 0f && XNoteManager.currentTime >= m_fReplayUpTime) 
            {
                OnPress(false);
                m_fReplayUpTime = 0f;
            }
        }
    }

    void FixedUpdate()
    {
        switch (m_eState)
        {
            case NoteState.ENTERING:
            case NoteState.WAITING:
                // Example: m_fDuration 2, fPlayTime 10 and currentTime 9 give ratio 0.5.
                // noteDecideRatio shifts only position and scale, and the Lerp calls clamp the
                // result to the target.
                float fRatio = 1f - (m_noteData.fPlayTime - XNoteManager.currentTime) / m_fDuration;
                notePoint.alpha = Mathf.Lerp(startAlpha, 1, fRatio);
                gameObject.transform.localPosition = Vector3.Lerp(startPosition, m_vTarPos, fRatio + ZGameMusic.CurMusic.noteDecideRatio);
                gameObject.transform.localScale = Vector3.Lerp(startScale, Vector3.one, fRatio + ZGameMusic.CurMusic.noteDecideRatio);
                if (ZGameApp.bNoteGuide)
                {
                    trailRenderer.startWidth = gameObject.transform.localScale.x;
                }
                // The pre-hit flash starts once song time reaches m_fFlashTime. m_fCurTime then
                // advances through the curve until duration is exceeded.
                if (m_fFlashTime > 0f && XNoteManager.currentTime >= m_fFlashTime)
                {
                    m_fCurTime += Time.deltaTime;
                    noteFlash.alpha = flashEffect.animationCurve.Evaluate(m_fCurTime / flashEffect.duration) * flashEffect.ratio;
                    if (m_fCurTime > flashEffect.duration)
                    {
                        noteFlash.enabled = false;
                        m_fFlashTime = 0f;
                    }
                }
                break;
            case NoteState.PASSING:
                // m_fDuration equals badTime here, so the ratio runs from 0 at fPlayTime to 1 at
                // fPlayTime + badTime and fades the point out.
                float fPassRatio = 1f - (m_noteData.fPlayTime + ZGameMusic.CurMusic.badTime - XNoteManager.currentTime) / m_fDuration;
                notePoint.alpha = Mathf.Lerp(1f, 0f, fPassRatio);
                break;
            case NoteState.PRESSED:
				// m_fPressTime is the hold time left at the press, so progress runs from 0 at the
				// press to 1 at fLongTime, however late the press was.
				float fPressRatio = 1f - (m_noteData.fLongTime - XNoteManager.currentTime) / m_fPressTime;
				noteFill.transform.localScale = Vector3.Lerp(fillEffect.from, fillEffect.to, fPressRatio);
				noteRotate.transform.localRotation = Quaternion.Euler(rotateEffect.from + (rotateEffect.to - rotateEffect.from) * fPressRatio);
				noteEffect.transform.localRotation = noteRotate.transform.localRotation;
                // Ring colour and flash alpha follow the ping-pong timer from Update.
                float fFlashRatio = m_fFlashTime / flashDuration;
                noteRing.color = noteRotate.color = Color.Lerp(ringColor, Color.white, fFlashRatio);
                noteFlash.alpha = Mathf.Lerp(0, 0.8f, fFlashRatio);
				break;
            case NoteState.RELEASED:
                float fReleaseFlashRatio = m_fFlashTime / flashDuration;
                noteRing.color = noteRotate.color = Color.Lerp(ringColor, Color.white, fReleaseFlashRatio);
				break;
        }
    }

    void OnDrag(Vector2 delta)
    {
        if (this.enabled)
        {
            UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;

            if (m_eState == NoteState.PRESSED)
            {
                // Converts the screen-pixel delta to UI units so that it can be compared with
                // pressArea.
                delta *= UIRoot.GetPixelSizeAdjustment(gameObject);

                // OnPress seeds m_vDragDelta with the note position, so the sum tracks the finger
                // position relative to the note.
                m_vDragDelta += delta;

				if (Mathf.Abs(m_vDragDelta.x - transform.localPosition.x) > pressArea
                    || Mathf.Abs(m_vDragDelta.y - transform.localPosition.y) > pressArea)
                {
                    OnPress(false);
                }
            }
        }
    }

	void OnPress(bool pressed)
	{
        if (noteManager.isPause)
        {
            return;
        }

        if (enabled)
        {
            if (pressed)
            {
                // Passes the expected hit time and the recorded replay down time; the replay time
                // is 0 outside replay.
                NoteDecide result = noteManager.OnDecideNote(this, KeyEvent.KEY_DOWN, m_noteData.fPlayTime, m_fReplayDownTime);

                // A missed down press ends the whole note at once.
                if (result == NoteDecide.MISS)
                {
                    noteManager.OnDecideNote(this, KeyEvent.KEY_PASS);
                    ResetNote();
                    return;
                }

				// Remaining hold length, used as the fill and rotation denominator in FixedUpdate.
				m_fPressTime = m_noteData.fLongTime - XNoteManager.currentTime;
				noteFlash.enabled = true;
				noteRing.enabled = true;
				noteFill.enabled = true;
				noteRotate.enabled = true;
				noteEffect.SetActive(true);
				notePoint.alpha = 1f;

                // Only ticks not yet reached are queued, so a late press skips the ticks that have
                // passed.
                if (ZGameMusic.CurMusic.isRecord || ZGameMusic.CurMusic.isTool)
                {
                    foreach (float time in m_noteData.scoreTimes)
                    {
                        if (time >= XNoteManager.currentTime)
                        {
                            m_scoreTimes.Enqueue(time);
                        }
                    }
                }

                m_vDragDelta = transform.localPosition;
				m_eState = NoteState.PRESSED;
                m_bPressed = true;
			}
            else if (m_bPressed)
            {
                noteManager.OnDecideNote(this, KeyEvent.KEY_UP, m_noteData.fLongTime, m_fReplayUpTime);
                ResetNote();
            }
		}
	}

	public void PlayNote(ZNoteData noteData)
	{
		gameObject.transform.localPosition = startPosition;
		gameObject.transform.localScale = startScale;
        gameObject.SetActive(true);

        m_noteData = noteData;
        // PlayNote overwrites this each time, because ResetNote does not clear it.
        m_fFlashTime = noteData.fFlashTime;
		// Approach time from spawn to hit. For example, a spawn at 8 s with fPlayTime 10 gives 2,
		// which FixedUpdate uses as the lerp denominator.
		m_fDuration = m_noteData.fPlayTime - XNoteManager.currentTime;
		m_vTarPos = XDecideRing.GetDecidePos(noteData.iKey);

        notePoint.alpha = startAlpha;
        if (m_fFlashTime > 0f)
        {
            noteFlash.enabled = true;
            noteFlash.alpha = 0f;
        }

        if (ZGameMusic.CurMusic.isReplay)
        {
            // Recorded times drive OnPress from Update, so touch input stays off.
            m_fReplayDownTime = ZGameMusic.CurMusic.loadData.GetDownTime(m_noteData.noteID);
            m_fReplayUpTime = ZGameMusic.CurMusic.loadData.GetUpTime(m_noteData.noteID);
            collider.enabled = false;
        }

        if (ZGameApp.bNoteGuide)
        {
            // The trail lifetime equals the hold length in seconds.
            trailRenderer.time = noteData.fLongTime - noteData.fPlayTime;
            trailRenderer.startWidth = startScale.x;
        }

		m_eState = NoteState.ENTERING;
	}

    void ResetNote()
    {
        m_eState = NoteState.NONE;
        // With NONE, neither switch does anything and the replay block in Update is skipped.
        m_noteData = null;
        m_scoreTimes.Clear();
        collider.enabled = false;
        m_bPressed = false;
        noteFlash.enabled = false;
        noteRing.enabled = false;
        noteFill.enabled = false;
        noteRotate.enabled = false;
        // Removes live particles so that none carry over into the next PlayNote.
        rotateParticle.Clear();
        noteEffect.SetActive(false);
        m_fCurTime = 0;
        m_fReplayDownTime = 0;
        m_fReplayUpTime = 0;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Lets outside code end the note at once without any judgement.
    /// </summary>
    public void OnStop()
    {
        ResetNote();
    }
}
