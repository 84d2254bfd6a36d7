/*
 * Drives one tap note that moves from a start pose into its decide-ring slot and is judged once.
 * PlayNote activates the note and puts it in ENTERING. Update then advances it through WAITING and
 * PASSING by XNoteManager.currentTime, while FixedUpdate interpolates position, scale and alpha
 * for those states. A touch through OnPress, a recorded replay press, or running past the bad
 * window reports to noteManager.OnDecideNote. ResetNote then clears all state and deactivates the
 * object.
 */
using UnityEngine;

public class XRingNote : XBaseNote
{
    [System.Serializable]
    public class FlashEffect
    {
        /// <summary>
        /// The default curve rises from 0 to 1; FixedUpdate samples it at elapsed time divided by
        /// duration and multiplies by ratio to get the flash sprite's alpha.
        /// </summary>
        public AnimationCurve animationCurve = new AnimationCurve( new Keyframe( 0f, 0f, 0f, 1f ), new Keyframe( 1f, 1f, 1f, 0f ) );
        public float ratio = 1f;
        public float duration = 1f;
    }

    public UISprite notePoint;
    public UISprite noteFlash;
    public FlashEffect flashEffect;

    Vector3 m_vTarPos;

    float m_fCurTime = 0f;
    float m_fFlashTime = 0f;
    /// <summary>
    /// The interpolation span is the seconds from PlayNote to the play time, and becomes badTime
    /// once the note passes that time.
    /// </summary>
    float m_fDuration = 0f;

    // replay
    private float m_fReplayDownTime = 0;    // replay time

    // Use this for initialization
    void Awake()
    {
        m_eState = NoteState.NONE;

        m_noteKind = NoteKind.RING;
        m_noteData = null;

        this.collider.enabled = false;

        notePoint.enabled = false;
        noteFlash.enabled = false;

        m_fCurTime = 0f;
        m_fReplayDownTime = 0f;
    }

    // Update is called once per frame
    void Update()
    {
        switch (m_eState)
        {
            case NoteState.ENTERING :
                // The note becomes pressable enterTime before its play time. The collider stays
                // off in replay and auto play, so only recorded or automatic input judges the note
                // then.
                if (XNoteManager.currentTime >= m_noteData.fPlayTime - enterTime)
                {
                    if (!ZGameMusic.CurMusic.isReplay && !ZGameApp.bAutoPlay)
                    {
                        this.collider.enabled = true;
                    }
                    m_eState = NoteState.WAITING;
                }
                break;

            case NoteState.WAITING :
                if (XNoteManager.currentTime >= m_noteData.fPlayTime)
                {
                    // At the play time the note snaps to the exact target pose and full scale,
                    // whatever the last interpolated frame reached.
                    transform.localPosition = m_vTarPos;
                    transform.localScale = Vector3.one;

                    m_fDuration = ZGameMusic.CurMusic.badTime;
                    m_eState = NoteState.PASSING;
                }
                break;

            case NoteState.PASSING :
                // If the note is still unpressed after play time plus badTime, it is judged as a
                // pass at its own play time.
                if (XNoteManager.currentTime > m_noteData.fPlayTime + ZGameMusic.CurMusic.badTime)
                {
                    noteManager.OnDecideNote( this, KeyEvent.KEY_PASS, m_noteData.fPlayTime, 0f );
                    ResetNote();
                }
                break;
        }

        // key down
        if (m_eState != NoteState.NONE && ZGameMusic.CurMusic.isReplay && m_fReplayDownTime > 0 && XNoteManager.currentTime >= m_fReplayDownTime)
        {
            // This runs only while the note is active; a note reset earlier in the frame has NONE
            // state and a zeroed replay time.
            OnNoteKeyDown( m_fReplayDownTime );
            m_fReplayDownTime = 0;
        }
    }

    void FixedUpdate()
    {
        switch (m_eState)
        {
            case NoteState.ENTERING :
            case NoteState.WAITING :
                // The ratio is 0 at spawn and 1 at the play time; with a 2 s span, 0.5 s before
                // play gives 1 - 0.5/2 = 0.75.
                float fRatio = 1f - (m_noteData.fPlayTime - XNoteManager.currentTime) / m_fDuration;

                // noteDecideRatio offsets movement and scale from the alpha ratio, and
                // Vector3.Lerp clamps the sum to the 0..1 range.
                transform.localPosition = Vector3.Lerp( startPosition, m_vTarPos, fRatio + ZGameMusic.CurMusic.noteDecideRatio );
                transform.localScale = Vector3.Lerp( startScale, Vector3.one, fRatio + ZGameMusic.CurMusic.noteDecideRatio );
                notePoint.alpha = Mathf.Lerp(startAlpha, 1f, fRatio);
                if (m_fFlashTime > 0 && XNoteManager.currentTime >= m_fFlashTime)
                {
                    m_fCurTime += Time.deltaTime;
                    noteFlash.alpha = flashEffect.animationCurve.Evaluate( m_fCurTime/flashEffect.duration ) * flashEffect.ratio;
                    if (m_fCurTime > flashEffect.duration)
                    {
                        noteFlash.enabled = false;
                        m_fCurTime = 0f;
                        m_fFlashTime = 0f;
                    }
                }
                break;

            case NoteState.PASSING :
                // The ratio runs from 0 to 1 over the badTime window after the play time, fading
                // the point out.
                float fPassRatio = 1f - (m_noteData.fPlayTime + ZGameMusic.CurMusic.badTime - XNoteManager.currentTime) / m_fDuration;
                notePoint.alpha = Mathf.Lerp(1f, 0f, fPassRatio);
                break;
        }
    }

    void OnPress(bool pressed)
    {
        if (noteManager.isPause)
            return;

        if (pressed)
        {
            OnNoteKeyDown();
        }
    }

    public void PlayNote( ZNoteData noteData )
    {
        gameObject.SetActive( true );

        m_noteData = noteData;
        m_fFlashTime = noteData.fFlashTime;

        if (m_fFlashTime > 0)
        {
            noteFlash.enabled = true;
            noteFlash.alpha = 0f;
        }

        if (ZGameMusic.CurMusic.isReplay)
        {
            // This is the recorded press time for this note id; Update calls OnNoteKeyDown once
            // the clock reaches it.
            m_fReplayDownTime = ZGameMusic.CurMusic.loadData.GetDownTime( m_noteData.noteID );
        }

        m_vTarPos = XDecideRing.GetDecidePos( noteData.iKey );
        m_fDuration = m_noteData.fPlayTime - XNoteManager.currentTime;

        transform.localPosition = startPosition;
        transform.localScale = startScale;

        notePoint.enabled = true;
        notePoint.alpha = startAlpha;

        m_eState = NoteState.ENTERING;
    }

    void OnNoteKeyDown(float fReplayTime = 0)
    {
        // fReplayTime is 0 for a live touch and the recorded time for a replay press.
        noteManager.OnDecideNote( this, KeyEvent.KEY_DOWN, m_noteData.fPlayTime, fReplayTime );
        ResetNote();
    }

    void ResetNote()
    {
        m_eState = NoteState.NONE;

        m_noteData = null;
        this.collider.enabled = false;

        notePoint.enabled = false;
        noteFlash.enabled = false;

        m_fCurTime = 0f;

        // replay
        m_fReplayDownTime = 0;  // reset replay key

        gameObject.SetActive( false );
    }

    public void OnStop()
    {
        ResetNote();
    }
}
