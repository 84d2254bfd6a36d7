/*
 * Pools particle effects for note hits. Awake builds ten stopped, inactive instances of each of
 * two prefabs. ShowEffect plays a free instance from the first pool, or from the second while Stum
 * time is enabled, and queues it. Update deactivates finished effects. When no pooled instance is
 * stopped, a new one is instantiated and added to its pool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class XNoteHitEffect : MonoBehaviour
{
    public GameObject effectPrefab1;
    public GameObject effectPrefab2;
    private List<ParticleSystem> m_effectList1 = new List<ParticleSystem>();
    private List<ParticleSystem> m_effectList2 = new List<ParticleSystem>();
    /// <summary>
    /// Holds effects in the order they started. Update inspects only the head, so at most one
    /// effect is deactivated per frame, and one that stopped early waits behind those ahead of it.
    /// </summary>
    private Queue<ParticleSystem> m_activeEffects = new Queue<ParticleSystem>();
    /// <summary>
    /// Chooses the pool ShowEffect draws from; EnableStumTime sets it and DisableStumTime clears
    /// it.
    /// </summary>
    private bool m_bStumTime;

	void Awake()
	{
        for (int i = 0; i < 10; i++)
        {
            // Each instance is parented here and kept stopped, so isStopped marks it as free.
            GameObject effect = Instantiate(effectPrefab1, Vector3.zero, Quaternion.identity) as GameObject;
            effect.transform.parent = transform;
            effect.transform.position = Vector3.zero;
            effect.transform.localScale = Vector3.one;
            effect.SetActive(false);
            ParticleSystem psControll = effect.GetComponent<ParticleSystem>();
            psControll.Stop();
            m_effectList1.Add(psControll);
        }

        for (int i = 0; i < 10; i++)
        {
            GameObject effect = Instantiate(effectPrefab2, Vector3.zero, Quaternion.identity) as GameObject;
            effect.transform.parent = transform;
            effect.transform.position = Vector3.zero;
            effect.transform.localScale = Vector3.one;
            effect.SetActive(false);
            ParticleSystem psControll = effect.GetComponent<ParticleSystem>();
            psControll.Stop();
            m_effectList2.Add(psControll);
        }
	}

	void Start()
	{
	}

	void Update()
	{
        if (m_activeEffects.Count > 0)
        {
            ParticleSystem psControll = m_activeEffects.Peek();
            if (psControll.isStopped)
            {
                psControll.Stop();
                psControll.gameObject.SetActive(false);
                m_activeEffects.Dequeue();
            }
        }
    }

    public void EnableStumTime()
    {
        m_bStumTime = true;
    }

    public void DisableStumTime()
    {
        m_bStumTime = false;
    }

    public void ShowEffect(Vector3 pos)
    {
        if (m_bStumTime)
        {
            foreach (ParticleSystem effect in m_effectList2)
            {
                if (effect.isStopped)
                {
                    // Placement is nudged along z, so a hit at z 0 plays at z 0.02; pos is a
                    // struct copy, so the caller's vector is unchanged.
                    pos.z += 0.02f;
                    effect.transform.position = pos;
                    effect.gameObject.SetActive(true);
                    effect.Play();
                    m_activeEffects.Enqueue(effect);
                    return;
                }
            }

            // With every pooled effect busy, the pool grows by one and the new instance is queued
            // for Update.
            GameObject newEffect = Instantiate(effectPrefab2, Vector3.zero, Quaternion.identity) as GameObject;
            newEffect.transform.parent = transform;
            newEffect.transform.position = pos;
            newEffect.transform.localScale = Vector3.one;
            m_effectList2.Add(newEffect.GetComponent<ParticleSystem>());
            m_activeEffects.Enqueue(newEffect.GetComponent<ParticleSystem>());
        }
        else
        {
            foreach (ParticleSystem effect in m_effectList1)
            {
                if (effect.isStopped)
                {
                    pos.z += 0.02f;
                    effect.transform.position = pos;
                    effect.gameObject.SetActive(true);
                    effect.Play();
                    m_activeEffects.Enqueue(effect);
                    return;
                }
            }

            GameObject newEffect = Instantiate(effectPrefab1, Vector3.zero, Quaternion.identity) as GameObject;
            newEffect.transform.parent = transform;
            newEffect.transform.position = pos;
            newEffect.transform.localScale = Vector3.one;
            m_effectList1.Add(newEffect.GetComponent<ParticleSystem>());
            m_activeEffects.Enqueue(newEffect.GetComponent<ParticleSystem>());
        }
    }
}
