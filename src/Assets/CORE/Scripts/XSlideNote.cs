/*
 * Runs a slide note, a press marker that travels through a chain of ZLinkData points while ring
 * objects draw each segment. PlayNote activates the note, prepares rings from a reusable pool and
 * starts ENTERING. Update advances it through WAITING, ACTION (one segment after another) and
 * PASSING by XNoteManager.currentTime, while FixedUpdate interpolates the marker and fades the
 * point. The attached XSlidePress, or recorded replay times, call OnNotePress, OnNoteRelease and
 * OnNoteOut. The press and the release are each decided by noteManager at most once before
 * ResetNote clears everything and deactivates the object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class XSlideNote : XBaseNote
{
    [System.Serializable]
    public class FlashEffect
    {
        public AnimationCurve animationCurve = new AnimationCurve( new Keyframe( 0f, 0f, 0f, 1f ), new Keyframe( 1f, 1f, 1f, 0f ) );
        public float ratio = 1f;
        public float duration = 1f;
    }

    public UISprite notePoint;
    public UISprite noteFlash;
    public GameObject ringPrefab;
    public XSlidePress notePress;
    public FlashEffect flashEffect;
    public Color[] slideStartColor;
    /// <summary>
    /// This array is indexed with the same colorIndex as slideStartColor, so it needs at least as
    /// many entries.
    /// </summary>
    public Color[] slideEndColor;

    /// <summary>
    /// The index is static, so slide notes on all instances share one cycle through the color
    /// pairs.
    /// </summary>
    static int colorIndex = 0;

    /// <summary>
    /// Reports the moving press marker's world position instead of this object's own.
    /// </summary>
    override public Vector3 notePos { get { return notePress.transform.position; } }

    Vector3 m_vStart;
    Vector3 m_vEnd;
    /// <summary>
    /// The span for the current interpolation: the time to the first point while entering, the
    /// finished point's LinkTime during ACTION, then releaseTime while passing.
    /// </summary>
    float m_fDuration;

    float m_fCurTime;
    float m_fFlashTime;
    float m_fPassTime;

    ZLinkData m_curData;

    /// <summary>
    /// Each decision starts as NONE and is set once by noteManager; the NONE checks stop later
    /// events from judging the note again.
    /// </summary>
    NoteDecide m_pressDecide;
    NoteDecide m_releaseDecide;

    List<GameObject> m_ringList = new List<GameObject>();
    /// <summary>
    /// The number of rings in use for the current note, counted from the front of m_ringList.
    /// </summary>
    int m_ringCount;

    /// <summary>
    /// Score-tick times are queued on a successful press in record or tool mode. ACTION pays out
    /// one per frame when due, and a release clears the rest.
    /// </summary>
    Queue<float> m_scoreTimes = new Queue<float>();

    // replay
    private float m_fReplayDownTime = 0;    // replay time
    private float m_fReplayUpTime = 0;      // replay time
    private float m_fReplayOutTime = 0;     // replay time

    // Use this for initialization
    void Awake()
    {
        m_noteKind = NoteKind.LINK;

        m_pressDecide = NoteDecide.NONE;
        m_releaseDecide = NoteDecide.NONE;

        notePress.slideNote = this;

        m_ringCount = 0;
        notePress.pressEnabled = false;

        // Creates four pooled rings as children; PlayNote instantiates more only when a note needs
        // more rings than the pool holds.
        for (int i = 0; i < 4; ++i)
        {
            GameObject ringObj = Instantiate(ringPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            ringObj.transform.parent = transform;
            ringObj.transform.localPosition = Vector3.zero;
            ringObj.transform.localScale = Vector3.one;

            ringObj.SetActive( false );

            m_ringList.Add( ringObj );
        }
    }

    void Update()
    {
        switch (m_eState)
        {
            case NoteState.ENTERING :
                // enter time
                if (XNoteManager.currentTime >= m_curData.fPlayTime - enterTime)
                {
                    // XSlidePress input is enabled enterTime before the first point's play time.
                    notePress.pressEnabled = true;
                    m_eState = NoteState.WAITING;
                }
                break;

            case NoteState.WAITING :
                // start fly
                if (XNoteManager.currentTime >= m_curData.fPlayTime)
                {
                    notePress.transform.localPosition = m_vEnd;
                    notePress.transform.localScale = Vector3.one;

                    // At the first point, the finished point's LinkTime becomes the span of the
                    // next segment, and m_curData moves to that segment's end. This step relies on
                    // the chain having a next link.
                    m_fDuration = m_curData.LinkTime;
                    m_curData = m_curData.nextLink;

                    m_vStart = m_vEnd;
                    m_vEnd = XDecideRing.GetDecidePos(m_curData.iKey);

                    m_eState = NoteState.ACTION;
                }
                break;

            case NoteState.ACTION :
                // No press by m_fPassTime is decided as a pass. A MISS shows the miss visuals; any
                // other result disables input and turns the press effect on.
                if (m_pressDecide == NoteDecide.NONE && XNoteManager.currentTime > m_fPassTime)
                {
                    m_pressDecide = noteManager.OnDecideNote( this, KeyEvent.KEY_PASS, -1f, 0f );
                    if (m_pressDecide == NoteDecide.MISS)
                    {
                        SetMissNote();

                    }
                    else
                    {
                        notePress.pressEnabled = false;
                        notePress.effectEnabled = true;
                    }
                    // Returning here skips the rest of this frame, including the replay checks.
                    return;
                }

                // At most one score tick is paid per frame, in queue order.
                if (m_scoreTimes.Count > 0 && XNoteManager.currentTime >= m_scoreTimes.Peek())
                {
                    m_scoreTimes.Dequeue();
                    noteManager.AddNoteScore();
                }

                // When the current point is reached, the note either starts the next segment or,
                // at the last point, enters the release phase.
                if (XNoteManager.currentTime >= m_curData.fPlayTime)
                {
                    notePress.transform.localPosition = m_vEnd;

                    if (m_curData.nextLink != null)
                    {
                        m_fDuration = m_curData.LinkTime;
                        m_curData = m_curData.nextLink;

                        m_vStart = m_vEnd;
                        m_vEnd = XDecideRing.GetDecidePos(m_curData.iKey);
                    }
                    else
                    {
                        // move to passing state
                        m_fDuration = releaseTime;
                        m_eState = NoteState.PASSING;

                        // After a missed press, the release is decided as a pass immediately and
                        // the note resets, skipping the PASSING fade.
                        if (m_pressDecide == NoteDecide.MISS)
                        {
                            if (m_releaseDecide == NoteDecide.NONE)
                            {
                                m_releaseDecide = noteManager.OnDecideNote( this, KeyEvent.KEY_PASS, -1f, 0f );
                                ResetNote();
                            }
                        }
                    }
                }
                break;

            case NoteState.PASSING :
                // The note ends releaseTime after the last point, and a release that is still
                // undecided counts as a pass.
                if (XNoteManager.currentTime >= m_curData.fPlayTime + releaseTime)
                {
                    if (m_releaseDecide == NoteDecide.NONE)
                    {
                        m_releaseDecide = noteManager.OnDecideNote( this, KeyEvent.KEY_PASS, -1f, 0f );
                    }

                    notePress.pressEnabled = false;

                    ResetNote();
                }
                break;
        }

        // replay
        if (m_eState != NoteState.NONE && ZGameMusic.CurMusic.isReplay)
        {
            // key down
            if (m_fReplayDownTime > 0 && XNoteManager.currentTime >= m_fReplayDownTime)
            {
                OnNotePress();
                m_fReplayDownTime = 0;
            }

            // key up
            if (m_fReplayUpTime > 0 && XNoteManager.currentTime >= m_fReplayUpTime)
            {
                OnNoteRelease();
                m_fReplayUpTime = 0;
            }

            // key out
            if (m_fReplayOutTime > 0 && XNoteManager.currentTime >= m_fReplayOutTime)
            {
                OnNoteOut();
                m_fReplayOutTime = 0;
            }
        }
    }

    void FixedUpdate()
    {
        switch (m_eState)
        {
            case NoteState.ENTERING :
            case NoteState.WAITING :
                // This is the same 0-to-1 ratio as the ring note, measured to the first point
                // while m_vStart is the spawn position.
                float fRatio = 1f - (m_curData.fPlayTime - XNoteManager.currentTime) / m_fDuration;
                notePress.transform.localPosition = Vector3.Lerp( m_vStart, m_vEnd, fRatio + ZGameMusic.CurMusic.noteDecideRatio );
                notePress.transform.localScale = Vector3.Lerp( startScale, Vector3.one, fRatio + ZGameMusic.CurMusic.noteDecideRatio );
                notePoint.alpha = Mathf.Lerp( startAlpha, 1.0f, fRatio );
                if (m_fFlashTime > 0 && XNoteManager.currentTime >= m_fFlashTime)
                {
                    m_fCurTime += Time.deltaTime;
                    noteFlash.alpha = flashEffect.animationCurve.Evaluate( m_fCurTime/flashEffect.duration ) * flashEffect.ratio;
                    if (m_fCurTime > flashEffect.duration)
                    {
                        noteFlash.enabled = false;
                        m_fFlashTime = 0f;
                    }
                }
                break;

            case NoteState.ACTION :
                // This is the progress along the current segment; for a 0.5 s segment ending at
                // 10.0, time 9.75 gives 1 - 0.25/0.5 = 0.5.
                float fMoveRatio = 1f - (m_curData.fPlayTime - XNoteManager.currentTime) / m_fDuration;
                notePress.transform.localPosition = Vector3.Lerp( m_vStart, m_vEnd, fMoveRatio );
                break;

            case NoteState.PASSING :
                float fPassRatio = 1f - (m_curData.fPlayTime + releaseTime - XNoteManager.currentTime) / m_fDuration;
                notePoint.alpha = Mathf.Lerp(1f, 0f, fPassRatio);
                break;
        }
    }

    public void PlayNote( ZNoteData noteData )
    {
        gameObject.SetActive( true );

        m_noteData = noteData;
        m_curData = noteData.LinkData;

        m_vStart = startPosition;
        m_vEnd = XDecideRing.GetDecidePos( noteData.iKey );
        
        // The press window after the first point is four fifths of its LinkTime, capped at badTime
        // + 0.1. With LinkTime 0.5 and badTime 0.2, the 0.4 is capped to 0.3.
        float timeAfter = m_curData.LinkTime * 4f / 5f;
        if (ZGameMusic.CurMusic.badTime + 0.1f < timeAfter)
        {
            timeAfter = ZGameMusic.CurMusic.badTime + 0.1f;
        }

        m_fPassTime = noteData.fPlayTime + timeAfter;
        m_fFlashTime = noteData.fFlashTime;
        m_fDuration = m_curData.fPlayTime - XNoteManager.currentTime;

        notePress.transform.localPosition = startPosition;
        notePress.transform.localScale = startScale;
        notePoint.alpha = startAlpha;

        // The index advances once per note and wraps at slideStartColor's length before the rings
        // are coloured.
        colorIndex++;
        if (colorIndex >= slideStartColor.Length)
        {
            colorIndex = 0;
        }

        if (m_fFlashTime > 0)
        {
            noteFlash.enabled = true;
            noteFlash.alpha = 0f;
        }

        // Rings are taken from the front of the pool: index 0 for the first point, then one for
        // each link.
        m_ringCount = 0;
        int ringListCount = m_ringList.Count;
        GameObject first = m_ringList[m_ringCount++];
        first.SetActive( true );

        XSlideRing firstRing = first.GetComponent<XSlideRing>();
        // The first ring receives the first point's LinkTime and data rather than a colour pair.
        firstRing.InitRing( m_curData.LinkTime, m_curData );

        ZLinkData curData = m_curData;
        while (curData.nextLink != null)
        {
            // A pooled ring is reused while any remain; otherwise a new one is instantiated and
            // kept in the pool for later notes.
            if (m_ringCount < ringListCount)
            {
                GameObject ring = m_ringList[m_ringCount];
                ring.SetActive( true );
                XSlideRing r = ring.GetComponent<XSlideRing>();
                r.InitRing( curData, curData.nextLink, slideStartColor[colorIndex], slideEndColor[colorIndex] );
            }
            else
            {
                GameObject ringObj = Instantiate(ringPrefab, Vector3.zero, Quaternion.identity) as GameObject;
                ringObj.transform.parent = transform;
                ringObj.transform.localPosition = Vector3.zero;
                ringObj.transform.localScale = Vector3.one;
                
                XSlideRing r = ringObj.GetComponent<XSlideRing>();
                r.InitRing( curData, curData.nextLink, slideStartColor[colorIndex], slideEndColor[colorIndex] );

                m_ringList.Add( ringObj );
            }

            m_ringCount++;

            curData = curData.nextLink;
        }

        if (ZGameMusic.CurMusic.isReplay)
        {
            // These are the recorded press, release and out times for this note id. Update replays
            // each once the clock reaches it, and 0 means none.
            m_fReplayDownTime = ZGameMusic.CurMusic.loadData.GetDownTime( m_noteData.noteID );
            m_fReplayUpTime = ZGameMusic.CurMusic.loadData.GetUpTime( m_noteData.noteID );
            m_fReplayOutTime = ZGameMusic.CurMusic.loadData.GetOutTime( m_noteData.noteID );
            notePress.pressEnabled = false;
        }

        m_eState = NoteState.ENTERING;
    }

    void SetMissNote()
    {
        // Input is disabled in every case, but the miss visuals are skipped while the shield is
        // enabled.
        notePress.pressEnabled = false;

        if (!noteManager.isShieldEnabled)
        {
            notePoint.spriteName = "note_point04";

            // Only the rings counted by PlayNote for this note are marked.
            for (int i = 0; i < m_ringCount; i++)
            {
                m_ringList[i].GetComponent<XSlideRing>().SetMissNote();
            }
        }
    }

    void ResetNote()
    {
        m_eState = NoteState.NONE;

        m_pressDecide = NoteDecide.NONE;
        m_releaseDecide = NoteDecide.NONE;

        m_noteData = null;
        m_scoreTimes.Clear();

        // Every pooled ring is reset, not only the ones used, and XSlidePress resets the marker.
        foreach (GameObject ringObj in m_ringList)
        {
            XSlideRing ring = ringObj.GetComponent<XSlideRing>();
            ring.ResetRing();
        }

        notePress.ResetPress();

        m_fCurTime = 0f;

        m_fReplayDownTime = 0;
        m_fReplayUpTime = 0;
        m_fReplayOutTime = 0;

        m_ringCount = 0;

        // Restores the normal point sprite that SetMissNote may have swapped.
        notePoint.spriteName = "note_point03";

        gameObject.SetActive( false );
    }

    public void OnStop()
    {
        ResetNote();
    }

    // event call function
    public void OnNotePress()
    {
        if (m_pressDecide == NoteDecide.NONE)
        {
            // The press is judged against the first point's play time; m_fReplayDownTime holds the
            // recorded time in replay and 0 otherwise.
            m_pressDecide = noteManager.OnDecideNote( this, KeyEvent.KEY_DOWN, m_noteData.fPlayTime, m_fReplayDownTime );
            if (m_pressDecide == NoteDecide.MISS)
            {
                // miss note
                SetMissNote();
            }
            else
            {
                notePress.effectEnabled = true;

                if (ZGameMusic.CurMusic.isRecord || ZGameMusic.CurMusic.isTool)
                {
                    foreach (float time in m_noteData.scoreTimes)
                    {
                        // Only ticks not yet passed are queued, so a late press gives up the
                        // earlier ones.
                        if (time >= XNoteManager.currentTime)
                        {
                            m_scoreTimes.Enqueue( time );
                        }
                    }
                }
            }
        }
    }

    public void OnNoteRelease()
    {
        notePress.effectEnabled = false;
        notePress.pressEnabled = false;

        if (m_releaseDecide == NoteDecide.NONE)
        {
            // The release is judged against the last point of the chain.
            ZLinkData lastData = m_noteData.GetLastLinkData();

            m_releaseDecide = noteManager.OnDecideNote( this, lastData, KeyEvent.KEY_UP, lastData.fPlayTime, m_fReplayUpTime );
            if (m_releaseDecide == NoteDecide.MISS)
            {
                SetMissNote();
            }
        }

        // Any remaining score ticks are dropped once the marker is let go.
        m_scoreTimes.Clear();
    }

    public void OnNoteOut()
    {
        notePress.effectEnabled = false;
        notePress.pressEnabled = false;

        if (m_releaseDecide == NoteDecide.NONE)
        {
            // Leaving the marker passes -1 as the target time, as the pass checks do, plus the
            // recorded out time in replay.
            m_releaseDecide = noteManager.OnDecideNote( this, m_noteData.GetLastLinkData(), KeyEvent.KEY_OUT, -1f, m_fReplayOutTime );
            if (m_releaseDecide == NoteDecide.MISS)
            {
                SetMissNote();
            }
        }
    }
}
