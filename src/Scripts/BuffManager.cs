/*
 * Keeps timed buffs by BuffType. AddBuff starts a buff at 10 seconds or resets a running one to
 * 10, and Tick counts every buff down by its argument, removing each that reaches zero or below.
 * Each start, reset and removal is reported to the GameFrameWork singleton, and every Tick ends
 * with BuffUIUpdate.
 */
using System.Collections.Generic;

/// <summary>
/// 抓到道具娃娃获得的buff/debuff
/// </summary>
public enum BuffType
{
    Gold,
    Bomb,
    FrozenHand,
    DollSpeedDown,
    HandPowerUp,
    HandAttackDown,
    Shrink,
    Enlarge,
}

/// <summary>
/// 正在生效的buff及剩余时间，变化时通知GameFrameWork
/// </summary>
public class BuffManager : Singleton<BuffManager>
{
    /// <summary>
    /// Every buff gets this same length; a second AddBuff of a running type resets to it rather
    /// than adding to it.
    /// </summary>
    private static readonly float s_fBuffTime = 10f;

    private Dictionary<BuffType, float> m_allBuffs = new Dictionary<BuffType, float>();
    /// <summary>
    /// Reused buffer for buffs that run out within one Tick, so they are removed only after the
    /// countdown loop.
    /// </summary>
    private List<BuffType> m_endBuffs = new List<BuffType>();

    public void AddBuff(BuffType type)
    {
        if (m_allBuffs.ContainsKey(type))
        {
            m_allBuffs[type] = s_fBuffTime;
            MonoSingleton<GameFrameWork>.Instance.BuffRefreshed(type, s_fBuffTime);
        }
        else
        {
            m_allBuffs.Add(type, s_fBuffTime);
            MonoSingleton<GameFrameWork>.Instance.BuffCreated(type, s_fBuffTime);
        }
    }

    public bool HasBuff(BuffType type)
    {
        return m_allBuffs.ContainsKey(type);
    }

    public void Tick(float time)
    {
        // The loop walks a copy of the keys because it writes to the dictionary; e.g. a buff at
        // 0.3 after Tick(0.5) is at -0.2 and is removed in this same call.
        foreach (BuffType type in new List<BuffType>(m_allBuffs.Keys))
        {
            m_allBuffs[type] -= time;
            if (m_allBuffs[type] <= 0f)
            {
                m_endBuffs.Add(type);
            }
        }
        foreach (BuffType type in m_endBuffs)
        {
            m_allBuffs.Remove(type);
            MonoSingleton<GameFrameWork>.Instance.BuffRemoved(type);
        }
        m_endBuffs.Clear();

        // Called on every Tick, even when nothing was removed or no buff exists.
        MonoSingleton<GameFrameWork>.Instance.BuffUIUpdate(time);
    }

    /// <summary>
    /// Removes each buff with its BuffRemoved notice but, unlike Tick, sends no BuffUIUpdate.
    /// </summary>
    public void ClearAllBuff()
    {
        foreach (BuffType type in new List<BuffType>(m_allBuffs.Keys))
        {
            m_allBuffs.Remove(type);
            MonoSingleton<GameFrameWork>.Instance.BuffRemoved(type);
        }
    }
}
