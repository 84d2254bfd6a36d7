/*
 * Plays a half-second rise-and-fade of one text label, then deactivates itself. Play starts the
 * timer, FixedUpdate advances it each step, and Stop cuts it short. isActive lets an owner pick an
 * idle instance for reuse.
 */
using UnityEngine;

public class XAddScoreEmit : MonoBehaviour {
    
    /// <summary>
    /// 스코어 보여주는 Label
    /// </summary>
    private UILabel m_labelText;
    
    /// <summary>
    /// 애니메이션 시간.
    /// </summary>
    private float m_movingTime = 0f;
    
    /// <summary>
    /// 애니메이션 중인가?
    /// </summary>
    private bool m_bMoving = false;
    
    /// <summary>
    /// 마지막 위치.
    /// </summary>
    private static Vector3 to = new Vector3(0f, 45f, 0f);

    /// <summary>
    /// True from Play until the timer runs out or Stop is called.
    /// </summary>
    public bool isActive
    {
        get { return m_bMoving; }
    }

    /// <summary>
    /// 초기 준비.
    /// </summary>
    void Awake()
    {
        m_labelText = GetComponent<UILabel>();
    } 
    
    void FixedUpdate () 
    {
        if( m_movingTime > 0 )
        {
            // Inside FixedUpdate, Time.deltaTime returns the fixed step length.
            m_movingTime -= Time.deltaTime;
            if( m_movingTime < 0 )
            {
                // Restores position and alpha so the next Play starts from the rest state.
                m_labelText.transform.localPosition = Vector3.zero;
                m_labelText.alpha = 1f;
                
                m_bMoving = false;
                
                gameObject.SetActive(false);
                
                return;
            }
            
            // p goes from 1 to 0. With 0.3 s left, p is 0.6, so the label's y is 45 − 27 = 18 and
            // alpha is 0.6.
            float p = m_movingTime / 0.5f;
            m_labelText.transform.localPosition = Vector3.Lerp(to, Vector3.zero, p);
            m_labelText.alpha = Mathf.Lerp(0f, 1f , p);
        }
    }


    /// <summary>
    /// 애니메이션 시작
    /// </summary>
    /// <param name="text"></param>
    public void Play( string text )
    {
        // Activated first so FixedUpdate runs again on a pooled, inactive instance.
        gameObject.SetActive(true);
        
        m_labelText.text = text;
        
        m_movingTime = 0.5f;
        
        m_bMoving = true;
    }
    
    /// <summary>
    /// 애니메이션 종료
    /// </summary>
    public void Stop()
    {
        m_bMoving = false;
        m_movingTime = 0; 
        gameObject.SetActive(false);
    }
}
