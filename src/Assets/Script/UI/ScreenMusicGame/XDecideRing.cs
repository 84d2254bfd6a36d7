/*
 * Places six judgement points on a hexagon around `center` and plays a fading, growing flash on
 * one point each time a note is judged. Awake writes the positions into static fields, so the
 * static getters return whatever the last woken instance computed, and zero vectors before any
 * Awake. DecideEffect starts a per-key countdown in m_fShowTime, and Update runs that countdown
 * down, animating alpha and scale until it reaches zero. EnableStumTime and DisableStumTime only
 * recolour the ring sprites.
 */
using UnityEngine;

public class XDecideRing : MonoBehaviour {
	public Color colorRing;
	public Color colorRingNoteEffect;

	public Color colorLongNoteEffect;
	public Color colorLinkNoteEffect;
	
	public float duration = 0.32f;
	public float noteDistance = 290;

	public UnityEngine.Vector3 center = UnityEngine.Vector3.zero;
	public UnityEngine.Vector3 scaleFrom = new UnityEngine.Vector3(260, 260, 1);
	public UnityEngine.Vector3 scaleTo = new UnityEngine.Vector3(600, 600, 1);
	public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0, 0, 0, 1), new Keyframe(1, 1, 1, 0));
	
	public UISprite[] spriteRing = new UISprite[6];
	public UISprite[] spriteEffect = new UISprite[6];
	public UISprite[] spriteEffect2 = new UISprite[6];

	private UnityEngine.Quaternion[] m_arrowRotation = new UnityEngine.Quaternion[6];
	private float[] m_fShowTime = new float[6];

	private static UnityEngine.Vector3 s_decideCenter = UnityEngine.Vector3.zero;
	private static UnityEngine.Vector3[] s_decidePos = new UnityEngine.Vector3[6];

	void Awake()
	{
		s_decideCenter = center;

		// Hexagon corners sit 60 degrees apart: with noteDistance 290, halfDis is 145 and
		// halfVertDis is about 251.1.
		float halfDis = noteDistance * Mathf.Cos(Mathf.Deg2Rad * 60);
		float halfVertDis  = noteDistance * Mathf.Sin(Mathf.Deg2Rad * 60);

		// Slots run clockwise from upper-left: (-145, 251), (145, 251), (290, 0), (145, -251),
		// (-145, -251), (-290, 0) with the defaults.
		s_decidePos[0] = new UnityEngine.Vector3(-halfDis, halfVertDis, 0);		// 1
		s_decidePos[1] = new UnityEngine.Vector3( halfDis, halfVertDis, 0);		// 2	
		s_decidePos[2] = new UnityEngine.Vector3( noteDistance, 0, 0);			// 3	
		s_decidePos[3] = new UnityEngine.Vector3( halfDis, -halfVertDis, 0);	// 4
		s_decidePos[4] = new UnityEngine.Vector3(-halfDis, -halfVertDis, 0);	// 5
		s_decidePos[5] = new UnityEngine.Vector3(-noteDistance, 0, 0);			// 6

		for(int i = 0; i < 6; i++)
		{	
			// The offset is added after the hexagon is built, so the getters return positions
			// already shifted by center.
			s_decidePos[i] += center;
			spriteRing[i].transform.localPosition = s_decidePos[i];

			spriteEffect[i].transform.localPosition = s_decidePos[i];
			spriteEffect[i].enabled = false;

			spriteEffect2[i].transform.localPosition = s_decidePos[i];
			spriteEffect2[i].enabled = false;

			m_fShowTime[i] = 0;
		}

		m_arrowRotation[0] = Quaternion.Euler(0, 0, 270);	// 1
		m_arrowRotation[1] = Quaternion.Euler(0, 0, 210);	// 2		
		m_arrowRotation[2] = Quaternion.Euler(0, 0, 150);	// 3
		m_arrowRotation[3] = Quaternion.Euler(0, 0, 90);	// 4
		m_arrowRotation[4] = Quaternion.Euler(0, 0, 30);	// 5
		m_arrowRotation[5] = Quaternion.Euler(0, 0, 330);	// 6
	}

	void Start () {

	}

	void Update()
	{
		for(int i = 0; i < 6; i++)
		{
			// A show time of zero marks an idle slot, which Update skips.
			if(m_fShowTime[i] > 0)
			{
				m_fShowTime[i] -= Time.deltaTime;

				if(m_fShowTime[i] <= 0)
				{
					spriteEffect[i].enabled = false;
					spriteEffect2[i].enabled = false;

					m_fShowTime[i] = 0;
				}
				else
				{
					// Elapsed time is duration minus remaining; with duration 0.32 and 0.24 left,
					// time is 0.08 and ratio is 0.25.
					float time = duration - m_fShowTime[i];
					float ratio = time / duration;

					float value  = animationCurve.Evaluate(ratio);
					
					// Both sprites fade together, but only the second one grows from scaleFrom to
					// scaleTo.
					spriteEffect2[i].alpha = spriteEffect[i].alpha = 1 - value;
					spriteEffect2[i].transform.localScale = UnityEngine.Vector3.Lerp(scaleFrom, scaleTo, value);
				}
			}
		}
	}

	public void Play(float fBeatTime = 0)
	{
	}

	/// <summary>
	/// Hides every flash at once and clears the countdowns, so Update leaves all slots alone.
	/// </summary>
	public void Stop()
	{
		for(int i = 0; i < 6; i++)
		{
			spriteEffect[i].enabled = false;
			spriteEffect2[i].enabled = false;

			m_fShowTime[i] = 0;
		}
	}

	public void EnableStumTime( int nStumLevel )
	{
		// Any level other than 2, 4, 6 or 8 falls back to colorRingNoteEffect.
		Color color = colorRingNoteEffect;

		switch(nStumLevel)
		{
		case 2:	
			color = new Color32(72, 255, 0, 255);
			break;
		case 4:	
			color = new Color32(58, 141, 255, 255);			
			break;
		case 6: 
			color = new Color32(255, 206, 0, 255);		
			break;
		case 8: 
			color = new Color32(255, 49, 249, 255);			
			break;
		}
		
		foreach(UISprite sprite in spriteRing)
			sprite.color = color;
	}
	
	public void DisableStumTime()
	{
		foreach(UISprite sprite in spriteRing)
			sprite.color = this.colorRing;
	}

	public void DecideEffect(NoteKey noteKey, NoteKind noteKind)
	{
		// Starts at 0, so a key outside KEY_1 to KEY_6 flashes the first slot.
		int key = 0;
		switch(noteKey)
		{
		case NoteKey.KEY_1:		key = 0;	break;
		case NoteKey.KEY_2:		key = 1;	break;
		case NoteKey.KEY_3:		key = 2;	break;
		case NoteKey.KEY_4:		key = 3;	break;
		case NoteKey.KEY_5:		key = 4;	break;
		case NoteKey.KEY_6:		key = 5;	break;
		}
       
		// A kind not listed here keeps the sprite's previous colour.
		switch(noteKind) {
		case NoteKind.NONE:		
			spriteEffect[key].color = Color.white;	
			break;
		case NoteKind.RING:		
			spriteEffect[key].color = colorRingNoteEffect;	
			break;	
		case NoteKind.LONG:		
			spriteEffect[key].color = colorLongNoteEffect;	
			break;	
		case NoteKind.LINK:		
			spriteEffect[key].color = colorLinkNoteEffect;	
			break;	
		}

		// Setting the full duration restarts the flash even if this slot is already animating.
		m_fShowTime[key] = duration;

		spriteEffect[key].enabled = true;
		spriteEffect2[key].enabled = true;
		// The colour is copied after the switch so both sprites match, and alpha and scale are
		// reset because Update changed them during any earlier flash.
		spriteEffect2[key].color = spriteEffect[key].color;
		spriteEffect2[key].alpha = 1;
		spriteEffect2[key].transform.localScale = scaleFrom;		
	}

	
	/// <summary>
	/// Keys not listed return the zero vector rather than a slot position.
	/// </summary>
	public static UnityEngine.Vector3 GetDecidePos(NoteKey iKey)
	{
		switch(iKey) 
		{
		case NoteKey.KEY_1:		return s_decidePos[0];
		case NoteKey.KEY_2:		return s_decidePos[1];
		case NoteKey.KEY_3:		return s_decidePos[2];
		case NoteKey.KEY_4:		return s_decidePos[3];
		case NoteKey.KEY_5:		return s_decidePos[4];
		case NoteKey.KEY_6:		return s_decidePos[5];
	
		}

		return UnityEngine.Vector3.zero;
	}

	/// <summary>
	/// Indices outside 0 to 5 return the zero vector.
	/// </summary>
	public static UnityEngine.Vector3 GetDecidePos(int index)
	{
		if(index >= 0 && index < 6)
		{
			return s_decidePos[index];
		}

		return UnityEngine.Vector3.zero;
	}

	public static UnityEngine.Vector3 GetDecideCenter()
	{
		return s_decideCenter;
	}
}
