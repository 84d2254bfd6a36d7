/*
 * Shows the new personal best popup. InitScore fills the song info and score text and restarts the
 * popup's own tweens. When OnTweenComplete is called, the two score labels, which stay hidden
 * until then, appear and run their tweens. OnDisable hides them again so each showing starts with
 * them hidden.
 */
using UnityEngine;

public class XResultBestScore : MonoBehaviour
{
	public UILabel labelArtist;
	public UILabel labelTitle;
	public UITexture texAlbum;
	public UILabel labelScore1;
	public UILabel labelScore2;
	public UILabel labelTotalScore;

	void Awake()
	{
		labelScore1.gameObject.SetActive(false);
		labelScore2.gameObject.SetActive(false);
	}

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}

	void OnDisable()
	{
		labelScore1.gameObject.SetActive(false);
		labelScore2.gameObject.SetActive(false);
	}

	public void InitScore(ZMusicData musicData, int curScore, int preScore, long totalScore64)
	{
		labelArtist.text = musicData.artist;
		labelTitle.text = musicData.titleOnly;
		texAlbum.mainTexture = musicData.texIcon;

		labelScore1.text = string.Format("{0:N0}", curScore);
		labelScore2.text = string.Format("{0:N0}", curScore);

		// The gain is added to the summed total: 62,000 over a best of 50,000 with a sum of
		// 1,000,000 shows 1,012,000 (+12,000).
		var delta = curScore - preScore;
		labelTotalScore.text = string.Format("종합점수 : {0:N0} [ffaa00] (+{1:N0})", (totalScore64 + delta), delta);

		var tweeners = GetComponents<UITweener>();
		foreach (var t in tweeners)
		{
			t.enabled = true;
			t.Reset();
			t.Play(true);
		}
	}
	
	void OnTweenComplete()
	{
		labelScore1.gameObject.SetActive(true);
		labelScore2.gameObject.SetActive(true);

		var tweeners = labelScore1.GetComponents<UITweener>();
		foreach (var t in tweeners)
		{
			t.enabled = true;
			t.Reset();
			t.Play(true);
		}

		var tweeners2 = labelScore2.GetComponents<UITweener>();
		foreach (var t in tweeners2)
		{
			t.enabled = true;
			t.Reset();
			t.Play(true);
		}
	}
}
