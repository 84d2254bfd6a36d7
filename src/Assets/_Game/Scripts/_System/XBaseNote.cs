/*
 * Abstract base for notes: shared static spawn and timing settings, plus each note's state, kind
 * and data, exposed through read-only properties.
 */
using UnityEngine;

public abstract class XBaseNote : MonoBehaviour 
{
    public static Vector3 startScale = new Vector3(0.1f, 0.1f, 0.1f);
    public static Vector3 startPosition = new Vector3(0f, -20f, 100f);
    public static float startAlpha = 0.7f;
    
    public static XNoteManager noteManager = null;
    
    public static float flashDuration = 0.075f;
    /// <summary>
    /// Static initializers run once when the class is first used, so later changes to ZGameApp
    /// values are not picked up; a NoteShowTime of 2 gives 1.14.
    /// </summary>
    public static float enterTime = ZGameApp.NoteShowTime * 0.57f;
    /// <summary>
    /// A BadTime of 0.2 gives 0.1 + 0.1 = 0.2.
    /// </summary>
    public static float releaseTime = ZGameApp.BadTime/2f + 0.1f;
    
    protected enum NoteState {
        NONE = 0,
        ENTERING = 1,
        WAITING = 2,
        ACTION = 3,
        PLAYING = 4,
        PASSING = 5,
        PRESSED = 6,
        RELEASED = 7,
        DECIDED = 8,
    }

    protected NoteState m_eState = NoteState.NONE;
    protected NoteKind m_noteKind;
    protected ZNoteData m_noteData;

    public int noteID
    {
        get { return m_noteData.noteID; }
    }
    
    public NoteKind noteKind
    {
        get { return m_noteKind; }
    }
    
    public NoteKey noteKey
    {
        get { return m_noteData.iKey; }
    }
    
    public virtual Vector3 notePos
    {
        get {
            return this.gameObject.transform.position;
        }
    }

    public bool isActive
    {
        // Every state except NONE counts as active, so a note is inactive until its state is moved
        // off the initial NONE.
        get { return (m_eState != NoteState.NONE); }
    }
    

}
