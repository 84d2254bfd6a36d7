/*
 * Fills a panel with the current song's title, artist and a difficulty sprite once at Start.
 * ShowInfo then reactivates the panel and replays its TweenPosition from the beginning, and
 * OnTweenComplete deactivates it again.
 */
using UnityEngine;

public class XMusicInfo : MonoBehaviour
{
    public UILabel textTitle;
    public UILabel textArtist;
    public UISprite musicLevel;

	void Awake()
	{
	}

	void Start()
	{
        // When no music data is loaded, nothing is filled in, and the labels keep whatever the
        // scene set.
        if (ZGameMusic.CurMusic.musicData != null)
        {
            textTitle.text = ZGameMusic.CurMusic.musicData.titleOnly;
		    textArtist.text = ZGameMusic.CurMusic.musicData.artist;

            // Levels 1 to 5 each pick a sprite; any other value keeps the sprite's current name.
            switch (ZGameUtils.DifficultToMusicLevel(ZGameMusic.CurMusic.musicData.level))
            {
                case 1:
                    musicLevel.spriteName = "main_music_Level01";
                    break;
                case 2:
                    musicLevel.spriteName = "main_music_Level02";
                    break;
                case 3:
                    musicLevel.spriteName = "main_music_Level03";
                    break;
                case 4:
                    musicLevel.spriteName = "main_music_Level04";
                    break;
                case 5:
                    musicLevel.spriteName = "main_music_Level05";
                    break;
            }

            musicLevel.MakePixelPerfect();
        }
    }

	void Update()
	{
	}

    public void ShowInfo()
    {
        gameObject.SetActive(true);
        TweenPosition tweenPos = GetComponent<TweenPosition>();
        tweenPos.enabled = true;
        // Reset comes before Play so each call starts the tween from its first position.
        tweenPos.Reset();
        tweenPos.Play(true);
    }

    void OnTweenComplete()
    {
        gameObject.SetActive(false);
    }
}
