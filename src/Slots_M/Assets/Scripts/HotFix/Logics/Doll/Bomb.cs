/*
 * Init hits each catchable doll under the doll parent whose center lies within radius 1 of the
 * bomb; the bomb destroys itself 1 second later.
 */
using UnityEngine;
using DaldeTro;

/// <summary>
/// 炸弹buff下抓娃娃时在娃娃处爆炸，伤害周围的娃娃
/// </summary>
public class Bomb : MonoBehaviour
{
    private static readonly float s_fRadius = 1f;
    private float m_fLastTime = 1f;

    public void Init(BigValue damage)
    {
        Transform dolls = MonoSingleton<DollManager>.Instance.GetDollParent();
        for (int i = dolls.childCount - 1; i >= 0; i--)
        {
            Doll doll = dolls.GetChild(i).GetComponent<Doll>();
            // Strict test on squared distance, so a doll exactly 1 away is missed; the bomb must
            // be placed before Init.
            if (doll != null && doll.CheckCanCatch() && CommonMethod.SqrDistance(doll.transform.position, transform.position) < s_fRadius * s_fRadius)
            {
                doll.ReduceHpAndCheck(damage);
            }
        }
    }

    void Update()
    {
        m_fLastTime -= Time.deltaTime;
        if (m_fLastTime <= 0)
        {
            Destroy(gameObject);
        }
    }
}
