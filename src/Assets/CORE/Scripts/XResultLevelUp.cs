/*
 * Shows a level-up result: InitLevel writes the level into two labels and restarts the tweens on
 * this object, and OnTweenComplete then reveals both labels and restarts their own tweens. The
 * labels are hidden in Awake and again in OnDisable, so each time the object is shown they stay
 * hidden until OnTweenComplete runs.
 */
using UnityEngine;

public class XResultLevelUp : MonoBehaviour
{
    public UILabel labelLevel1;
    public UILabel labelLevel2;

    // Use this for initialization
    void Awake()
    {
        labelLevel1.gameObject.SetActive( false );
        labelLevel2.gameObject.SetActive( false );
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
        labelLevel1.gameObject.SetActive( false );
        labelLevel2.gameObject.SetActive( false );
    }

    public void InitLevel( int level )
    {
        labelLevel1.text = string.Format("LEVEL {0}", level);
        labelLevel2.text = string.Format("LEVEL {0}", level);

        UITweener[] arrTween = gameObject.GetComponents<UITweener>();
        foreach (UITweener tweener in arrTween)
        {
            tweener.enabled = true;
            // Reset rewinds each tween before Play(true) runs it forward, so a repeated call
            // starts from the beginning instead of resuming.
            tweener.Reset();
            tweener.Play(true);
        }
    }

    void OnTweenComplete()
    {
        labelLevel1.gameObject.SetActive( true );
        labelLevel2.gameObject.SetActive( true );

        UITweener[] arrTween = labelLevel1.GetComponents<UITweener>();
        foreach (UITweener tweener in arrTween)
        {
            tweener.enabled = true;
            tweener.Reset();
            tweener.Play(true);
        }

        arrTween = labelLevel2.GetComponents<UITweener>();
        foreach (UITweener tweener in arrTween)
        {
            tweener.enabled = true;
            tweener.Reset();
            tweener.Play(true);
        }
    }
}
