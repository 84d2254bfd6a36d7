/*
 * Follows one finger on a slide note. An enabled press starts tracking at the object's local
 * position and tells the note. A release tells the note the press ended. A drag that carries the
 * tracked finger more than pressArea units from the object on either axis drops the press and
 * tells the note the finger slid out. Presses are ignored while the note manager is paused.
 */
using UnityEngine;

// 슬라이드 노트를 누르는 손가락 (XSlideNote 의 notePress): 누르면 OnNotePress, 떼면 OnNoteRelease,
// 누른 채 노트를 따라가지 못하고 pressArea 밖으로 끌면 OnNoteOut.
public class XSlidePress : MonoBehaviour
{
	[HideInInspector]
	public XSlideNote slideNote;
	public bool pressEnabled;
	public bool effectEnabled;

	static float pressArea = 150;

	Vector3 m_vFinger;
	bool m_bPressed;

	void OnPress(bool pressed)
	{
		if (XBaseNote.noteManager.isPause)
		{
			return;
		}

		if (pressed && pressEnabled)
		{
			m_bPressed = true;
			m_vFinger = transform.localPosition;
			slideNote.OnNotePress();
		}
		else if (!pressed && m_bPressed)
		{
			m_bPressed = false;
			slideNote.OnNoteRelease();
		}
	}

	void OnDrag(Vector2 delta)
	{
		if (!m_bPressed)
		{
			return;
		}

		// The drag delta is added to the tracked finger, not to the object. If the object sits at
		// x 0 and the drags add up to x 160, then 160 > 150 and the press is lost.
		m_vFinger += (Vector3)(delta * UIRoot.GetPixelSizeAdjustment(gameObject));
		if (Mathf.Abs(m_vFinger.x - transform.localPosition.x) > pressArea || Mathf.Abs(m_vFinger.y - transform.localPosition.y) > pressArea)
		{
			// Clearing the flag here means the release that follows no longer calls OnNoteRelease.
			m_bPressed = false;
			slideNote.OnNoteOut();
		}
	}

	public void ResetPress()
	{
		m_bPressed = false;
		pressEnabled = false;
		effectEnabled = false;
	}
}
