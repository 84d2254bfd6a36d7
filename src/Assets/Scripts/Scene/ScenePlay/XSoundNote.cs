using UnityEngine;

// 배경음 외의 사운드 노트: XNoteManager 가 시간이 되면 재생한다 (SoundNotePrefab).
public class XSoundNote : MonoBehaviour
{
	bool m_bPaused;

	public void Init(AudioClip clip)
	{
		audio.clip = clip;
	}

	public void PlaySound(float offset)
	{
		audio.time = offset;
		audio.pitch = Time.timeScale;
		audio.Play();
	}

	public void OnPause()
	{
		// Keeps whether it was playing, so OnResume restarts only sounds that were playing at
		// pause.
		m_bPaused = audio.isPlaying;
		audio.Pause();
	}

	public void OnResume()
	{
		if (m_bPaused) audio.Play();
		m_bPaused = false;
	}

	public void OnChangePitch(float pitch)
	{
		audio.pitch = pitch;
	}
}
