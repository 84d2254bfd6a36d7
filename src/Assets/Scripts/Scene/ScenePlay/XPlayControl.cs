/*
 * Shows a play clock and seek slider for the note manager, and sets play speed. While playing, it
 * mirrors the clock and position each frame. The button toggles between Stop and a seek-start from
 * the slider. The speed slider sets Time.timeScale and sends the same value as pitch to the note
 * manager's children.
 */
using UnityEngine;

public class XPlayControl : MonoBehaviour {

	public XNoteManager noteManager;
	public UILabel uiTimeLabel;
	public UILabel uiSpeedLabel;
	public UISlider uiTimeSlider;
	public UISlider uiSpeedSlider;
	public UIButton uiPlayButton;
    public UISprite uiTimeThumb;

	bool m_bPlay = true;

	void Start () {
		uiTimeLabel.text = "00:00";
		uiTimeSlider.sliderValue = 0f;
		uiTimeSlider.enabled = false;
        uiTimeThumb.enabled = false;
		uiSpeedLabel.text = "Speed x1.0";
		uiSpeedSlider.sliderValue = 1f;
	}

	void Update() {
		if (m_bPlay) {
			int sec = (int)XNoteManager.currentTime;
			int min = sec / 60;
			// Whole seconds as mm:ss, e.g. 125.7 s shows 02:05.
			uiTimeLabel.text = string.Format("{0:D2}:{1:D2}", min, sec % 60);
			uiTimeSlider.sliderValue = noteManager.currentPos;
		}
	}

	/// <summary>
	/// Stopping unlocks the slider so a seek point can be picked, and the button label names the
	/// next action.
	/// </summary>
	void OnPlayButton() {
		if (m_bPlay) {
			uiTimeSlider.enabled = true;
            uiTimeThumb.enabled = true;
			uiPlayButton.GetComponentInChildren<UILabel>().text = "PLAY";
			noteManager.Stop();
		} else {
			uiTimeSlider.enabled = false;
			uiTimeThumb.enabled = false;
			uiPlayButton.GetComponentInChildren<UILabel>().text = "STOP";
			noteManager.Play(uiTimeSlider.sliderValue);
		}
		m_bPlay = !m_bPlay;
	}

	/// <summary>
	/// While stopped, previews the time the slider would seek to.
	/// </summary>
	void OnTimeChange(float value) {
		if (!m_bPlay) {
			int sec = (int)(value * noteManager.endTime);
			int min = sec / 60;
			uiTimeLabel.text = string.Format("{0:D2}:{1:D2}", min, sec % 60);
		}
	}

	void OnSpeedChange(float value) {
		// Maps the slider's 0 to 1 onto speeds 0.4 to 1.0, e.g. 0.5 gives 0.7.
		float speed = 0.4f + Mathf.Lerp(0f, 0.6f, value);
		uiSpeedLabel.text = string.Format("Speed x{0:F1}", speed);
		Time.timeScale = speed;
		noteManager.BroadcastMessage("OnChangePitch", speed, SendMessageOptions.DontRequireReceiver);
	}
}
