using UnityEngine;
using System.Collections;

/// <summary>
/// Pool of score popups. Ten are made up front, more are added when all are busy, and the list
/// never shrinks.
/// </summary>
public class XAddScore : MonoBehaviour 
{
    /// <summary>
    /// 스코어를 보여주는 프리팹
    /// </summary>
    public GameObject addScoreEmitPrefab = null;

    /// <summary>
    /// 애니메이션 종료하지않고 유지하는 리스트.
    /// </summary>
    private ArrayList m_emitList = new ArrayList();
    
    /// <summary>
    /// 초기 준비
    /// </summary>
    void Awake()
    {
        for( int i=0; i<10; i++ )
        {
            GameObject p = Instantiate(addScoreEmitPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            p.transform.parent = this.transform;
            p.transform.localPosition = Vector3.zero;
            // Must match the scale used for popups created in AddEffect.
            p.transform.localScale = new Vector3(42f, 42f, 1f);
            
            p.SetActive(false);
            
            m_emitList.Add(p);
        }
    }
    
    // Use this for initialization
    void Start () 
    {
        
    }
    
    // Update is called once per frame
    void Update () 
    {
        
    }
    
    /// <summary>
    /// 스코어 연출 시작 함수.
    /// </summary>
    /// <param name="text">보여줄 텍스트</param>
    public void AddEffect( string text )
    {
        // Reuses the first idle popup. If every popup is busy, a new one is created, played and
        // kept in the pool.
        foreach( GameObject p in m_emitList )
        {
            if( p.GetComponent<XAddScoreEmit>().isActive == false )
            {
                p.GetComponent<XAddScoreEmit>().Play(text);
                return;
            }
        }
        GameObject t = Instantiate(addScoreEmitPrefab, Vector3.zero, Quaternion.identity) as GameObject;
        t.transform.parent = this.transform;
        t.transform.localPosition = Vector3.zero;
        t.transform.localScale = new Vector3(42f, 42f, 1f);

        t.GetComponent<XAddScoreEmit>().Play(text);
        m_emitList.Add(t);
    }

    /// <summary>
    /// Stops and hides every popup, but the pool size is kept.
    /// </summary>
    public void Reset()
    {
        foreach(GameObject p in m_emitList)
        {
            p.GetComponent<XAddScoreEmit>().Stop();
        }
    }
}
