/*
 * A timed pickup doll that fades out and then removes itself. Init sets a lifetime from the doll
 * type and enhance levels. Each DollUpdate counts it down, and at half time it starts a looping
 * alpha tween. Once time runs out in the Normal state, it asks DollManager to destroy it. Settle,
 * Destroyed and expiry all kill the tween so it stops writing to the sprites.
 */
using DG.Tweening;
using UnityEngine;
using DaldeTro;

public class ItemDoll : Doll
{
    private SpriteRenderer[] rens;
    private Tweener m_tweener;
    private bool m_btweener = false;
    float m_baseTime = 10;
    float m_lastTime = 10f;
    float m_falpha = 1f;
    public override void DollInit(BigValue hp, int key, DollType type, int index)
    {
        m_iKey = key;
        m_fHp = hp;
        m_type = type;
        rens = transform.GetComponentsInChildren<SpriteRenderer>();
        for (int i = 0; i < rens.Length; i++)
        {
            // Child sprites get rising sorting orders from 5, so their layering follows hierarchy
            // order.
            rens[i].sortingOrder = (5 + i);
        }
        if (CommonMethod.IsDeBuffDoll(type))
        {
            m_baseTime = 8;
            if (Singleton<EnhanceManager>.Instance.GetEnhanceSkill(EnhanceSkillType.DeBuffDollLastTime) > 0)
            {
                // Debuff dolls start at 8 seconds, and the enhance level shortens that by its
                // percent, e.g. 25 gives 8 × 0.75 = 6 seconds.
                m_baseTime *= (1f - Singleton<EnhanceManager>.Instance.GetEnhanceSkill(EnhanceSkillType.DeBuffDollLastTime) / 100f);
            }
        }
        else
        {

            m_baseTime = 10;
            if (Singleton<EnhanceManager>.Instance.GetEnhanceSkill(EnhanceSkillType.BuffDollLastTime) > 0)
            {
                // Buff dolls start at 10 seconds and are lengthened instead, e.g. 20 gives 12
                // seconds.
                m_baseTime *= (1f + Singleton<EnhanceManager>.Instance.GetEnhanceSkill(EnhanceSkillType.BuffDollLastTime) / 100f);
            }
        }
        m_lastTime = m_baseTime;
        GetComponent();
        CheckBuff();
    }

    protected override void PlayAnimation(string name, bool loop)
    {
    }

    /// <summary>
    /// 减血并检查
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public override bool ReduceHp(BigValue value)
    {
        // Any damage zeroes hp and reports death, so a single hit is enough.
        m_fHp = 0;
        return false;
    }

    private void TweenAlpha()
    {
        // Tweens m_falpha toward 0.4 over 0.7 s, looping without end, and copies it into every
        // child sprite's alpha on each update.
        m_tweener = DOTween.To(() => m_falpha, value => m_falpha = value, 0.4f, 0.7f).OnUpdate(() =>
        {
            for (int i = 0; i < rens.Length; i++)
            {
                rens[i].color = new Color(1f, 1f, 1f, m_falpha);
            }
        }).SetLoops(-1);
    }

    /// <summary>
    /// 减少血量并检查
    /// </summary>
    /// <param name="value"></param>
    public override void ReduceHpAndCheck(BigValue value)
    {

    }

    /// <summary>
    /// 结算
    /// </summary>
    public override void Settle()
    {
        if (m_tweener != null)
        {
            m_tweener.Kill();
            m_tweener = null;
        }
        base.Settle();
    }

    public override void DollUpdate(float time)
    {
        base.DollUpdate(time);
        m_lastTime -= time;
        // The flag starts the fade only once, on the first frame the remaining time drops below
        // half, e.g. below 5 s of a 10 s life.
        if (m_lastTime < m_baseTime / 2f && !m_btweener)
        {
            m_btweener = true;
            TweenAlpha();
        }
        // A caught doll is not removed even after its time runs out.
        if (m_lastTime < 0f && m_dollState == DollState.Normal)
        {
            if (m_tweener != null)
            {
                
                m_tweener.Kill();
                m_tweener = null;
            }
            MonoSingleton<DollManager>.Instance.DestroyDoll(this);
        }
    }

    public override void Destroyed()
    {
        base.Destroyed();
        if (m_tweener != null)
        {
            m_tweener.Kill();
            m_tweener = null;
        }
    }
}
