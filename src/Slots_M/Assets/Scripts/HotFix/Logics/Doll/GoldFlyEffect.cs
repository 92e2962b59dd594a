/*
 * Moves this effect object in a straight line from a start point to an end point over a given
 * time, leaves it where the move ended for another 0.6 seconds, then destroys it. Init must run
 * first; it also clears every child trail and particle system so nothing drawn at an earlier
 * position remains.
 */
using UnityEngine;

public class GoldFlyEffect : MonoBehaviour {
    private float m_fMaxTime;
    private float m_fLastTime;
    private Vector3 m_StartPos = Vector3.zero;
    private Vector3 m_EndPos = Vector3.zero;
    private float s_fStayTime = 0.6f;

    public void Init(Vector3 startpos, Vector3 endpos, float time)
    {
        transform.position = startpos;

        TrailRenderer[] childRender = transform.GetComponentsInChildren<TrailRenderer>();
        for (int i = 0; i < childRender.Length; i++)
        {
            childRender[i].Clear();
        }

        ParticleSystem[] partical = transform.GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < partical.Length; i++)
        {
            partical[i].Clear();
        }
        m_StartPos = startpos;
        m_EndPos = endpos;
        m_fMaxTime = time;
    }

    void Update()
    {
        m_fLastTime += Time.deltaTime;
        if (m_fLastTime < m_fMaxTime)
        {
            transform.position = Vector3.Lerp(m_StartPos, m_EndPos, m_fLastTime / m_fMaxTime);
        }
        else if (m_fLastTime > s_fStayTime + m_fMaxTime)
        {
            Destroy(gameObject);
        }
    }
}
