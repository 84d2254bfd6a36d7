/*
 * Shows a music rank result: InitRank fills in the artist, title, album texture, a rank sentence
 * and two score labels, then restarts the tweens on this object, and OnTweenComplete reveals the
 * score labels and restarts their own tweens. The score labels are hidden in Awake and OnDisable,
 * so each time the object is shown they stay hidden until OnTweenComplete runs.
 */
using UnityEngine;

public class XResultMusicRank : MonoBehaviour
{
    public UILabel labelArtist;
    public UILabel labelTitle;
    public UILabel labelDesc;
    public UITexture texAlbum;
    public UILabel labelScore1;
    public UILabel labelScore2;

    // Use this for initialization
    void Awake()
    {
        labelScore1.gameObject.SetActive( false );
        labelScore2.gameObject.SetActive( false );
    }

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnDisable()
    {
        labelScore1.gameObject.SetActive( false );
        labelScore2.gameObject.SetActive( false );
    }

    public void InitRank( ZMusicData musicData, int rank, int score )
    {
        labelArtist.text = musicData.artist;
        labelTitle.text = musicData.titleOnly;
        texAlbum.mainTexture = musicData.texIcon;

        // The rank number is wrapped in label color markup so it stands out, and the rest of the
        // sentence is set back to white.
        labelDesc.text = string.Format("[FF8800]\"{0}위\"[FFFFFF]를 달성하셨습니다.", rank);

        // N0 adds group separators and drops decimals, so a score of 1234567 becomes 1,234,567
        // under a culture that groups with commas.
        labelScore1.text = string.Format( "{0:N0}", score );
        labelScore2.text = string.Format( "{0:N0}", score );

        UITweener[] arrTween = gameObject.GetComponents<UITweener>();
        foreach (UITweener tweener in arrTween)
        {
            tweener.enabled = true;
            tweener.Reset();
            tweener.Play(true);
        }
    }

    void OnTweenComplete()
    {
        labelScore1.gameObject.SetActive( true );
        labelScore2.gameObject.SetActive( true );

        UITweener[] arrTween = labelScore1.GetComponents<UITweener>();
        foreach (UITweener tweener in arrTween)
        {
            tweener.enabled = true;
            tweener.Reset();
            tweener.Play(true);
        }

        arrTween = labelScore2.GetComponents<UITweener>();
        foreach (UITweener tweener in arrTween)
        {
            tweener.enabled = true;
            tweener.Reset();
            tweener.Play(true);
        }
    }
}
