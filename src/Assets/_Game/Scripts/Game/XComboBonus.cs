/*
 * Shows a combo banner: each ShowCombo call activates this object, writes the same text into both
 * labels and restarts every tween on each label, so the animation replays from the start.
 */
using UnityEngine;

/**
 *  \brief  콤보 연출
 */
public class XComboBonus : MonoBehaviour 
{
    public UILabel labelText1;
    public UILabel labelText2;

    // Use this for initialization
    void Awake () 
    {
    
    }
    
    void Start () 
    {
    
    }
    
    // Update is called once per frame
    void Update () 
    {
    
    }

    /**
     *  \param nCombo   몇연속 콤보?
     */
    public void ShowCombo(int nCombo)
    {
        gameObject.SetActive(true);
        // With nCombo 7 both labels read "7 HIT STREAK"; the number is not checked, so 0 or a
        // negative count is shown as given.
        labelText1.text = string.Format("{0} HIT STREAK",nCombo);
        labelText2.text = string.Format("{0} HIT STREAK",nCombo);
        
        UITweener[] tList = labelText1.GetComponents<UITweener>();
        foreach( UITweener t in tList )
        {
            t.enabled = true;
            // Reset before Play(true) rewinds a tween still running from an earlier combo, so a
            // quick repeat starts over instead of continuing.
            t.Reset();
            t.Play(true);
        }
        
        UITweener[] tList2 = labelText2.GetComponents<UITweener>();
        foreach( UITweener t2 in tList2 )
        {
            t2.enabled = true;
            t2.Reset();
            t2.Play(true);
        }
    }
    
    /// <summary>
    /// Same display and tween restart as the integer overload, but the caller supplies the whole
    /// text.
    /// </summary>
    public void ShowCombo(string text)
    {
        gameObject.SetActive(true);
        labelText1.text = text;
        labelText2.text = text;
        
        UITweener[] tList = labelText1.GetComponents<UITweener>();
        foreach( UITweener t in tList )
        {
            t.enabled = true;
            t.Reset();
            t.Play(true);
        }
        
        UITweener[] tList2 = labelText2.GetComponents<UITweener>();
        foreach( UITweener t2 in tList2 )
        {
            t2.enabled = true;
            t2.Reset();
            t2.Play(true);
        }
    }


    private void HideCombo()
    {
        gameObject.SetActive(false);
    }
}
