/*
 * Shows a judgement word and combo count, then plays a short scale pop before hiding itself.
 * SetDecide fills the labels, enables the component and resets the timer. Update then scales the
 * transform from `from` to `to` along the curve over `duration` seconds, and finally hides every
 * label and disables itself. Awake starts everything hidden and disabled, so Update only runs
 * after a SetDecide call.
 */
using UnityEngine;

public class XComboEffect : MonoBehaviour {
	public UILabel labelCount;
	public UILabel labelDecide;
	public UILabel labelCombo;

	/// <summary>
	/// Indexed in judgement order: 0 GREAT, 1 COOL, 2 GOOD, 3 BAD, 4 MISS.
	/// </summary>
	public Color[] textColor = new Color[5];
	
	public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0, 0, 0, 1), new Keyframe(1, 1, 1, 0));
	public Vector3 from = Vector3.one;
	public Vector3 to = new Vector3(1.35f, 1.35f, 1);
	public float duration = 0.2f;
	
	private float m_curTime;
	
	void Awake()
	{
		labelCount.enabled = false;
		labelDecide.enabled = false;
		labelCombo.enabled = false;
		this.enabled = false;
	}
	
	void Update () {
		m_curTime += Time.deltaTime;
		// With duration 0.2, after 0.1 seconds the curve is sampled at 0.5.
		float ratio = animationCurve.Evaluate(m_curTime / duration);
		
		this.transform.localScale = Vector3.Lerp(from, to, ratio);

		if(m_curTime >= duration)
		{
			labelCount.enabled = false;
			labelDecide.enabled = false;
			labelCombo.enabled = false;
			this.enabled = false;
		}
	}
	public void SetDecide(NoteDecide decide, int combo)
	{	
		this.enabled = true;
		
		if(combo > 0)
		{
			labelCombo.enabled = true;
			labelCount.enabled = true;
			labelCount.text = combo.ToString();
		}
		else
		{
			labelCombo.enabled = false;
			labelCount.enabled = false;
		}
		
		switch(decide)
		{
		case NoteDecide.GREAT:
			labelDecide.text = "GREAT";
			labelDecide.color = textColor[0];
			break;
		case NoteDecide.COOL:
			labelDecide.text = "COOL";
			labelDecide.color = textColor[1];
			break;
		case NoteDecide.GOOD:
			labelDecide.text = "GOOD";
			labelDecide.color = textColor[2];
			break;
		case NoteDecide.BAD:	
			labelDecide.text = "BAD";
			labelDecide.color = textColor[3];
			break;
		case NoteDecide.MISS:
			labelDecide.text = "MISS";
			labelDecide.color = textColor[4];
			break;
		default:
			labelDecide.text = string.Empty;
			break;
		}

		// NONE hides only the judgement word; the combo labels still follow the combo value set
		// above.
		labelDecide.enabled = decide != NoteDecide.NONE;
		
		// Resetting here restarts the pop even if one is still playing.
		m_curTime = 0;
	}

}
