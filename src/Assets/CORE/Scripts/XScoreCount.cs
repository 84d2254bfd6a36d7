/*
 * Counts a score label up toward a target in fixed steps on a repeating timer. InitScore starts
 * the count, and each tick adds one step until the target is reached.
 */
using UnityEngine;

public class XScoreCount : MonoBehaviour
{
    public UILabel labelScore;
    public float stepDuration = 0.05f;

    private int m_curScore;
    private int m_tarScore;
    private int m_stepScore;

	public void InitScore( int curScore, int tarScore, float duration )
    {
        m_curScore = curScore;
        m_tarScore = tarScore;
        // The step size spreads the gap over duration. For example, 0 to 1000 over 1 s at 0.05 s
        // per tick gives 20 ticks of 50. Truncation can leave the step too small, so it is raised
        // to at least 1.
        m_stepScore = (int)((tarScore - curScore) / (duration/stepDuration));

        if (m_stepScore < 1)
        {
            m_stepScore = 1;
        }

        labelScore.text = string.Format( "{0:N0}", m_curScore );

        // Any running count is cancelled first, so repeated calls do not stack timers.
        CancelInvoke("UpdateScore");
        InvokeRepeating("UpdateScore", 0.1f, stepDuration);
    }

    public void SetScore(int score)
    {
        // Setting both values makes a running UpdateScore tick see no gap and cancel its timer.
        m_curScore = m_tarScore = score;
        labelScore.text = string.Format( "{0:N0}", score );
    }

    void UpdateScore()
    {
        if (m_curScore < m_tarScore)
        {
            m_curScore += m_stepScore;
            labelScore.text = string.Format( "{0:N0}", m_curScore );
            if (m_curScore >= m_tarScore)
            {
                m_curScore = m_tarScore;
                labelScore.text = string.Format( "{0:N0}", m_curScore );
                CancelInvoke("UpdateScore");
            }
        }
        else
        {
            CancelInvoke("UpdateScore");
        }
    }
}
