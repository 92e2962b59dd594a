/*
 * Spawns effect prefabs loaded by type name and tracks each copy in a list per type. A positive
 * time without looping schedules that copy's removal through the TimerManager singleton; any other
 * copy stays until RemoveVisualEffect destroys all tracked copies of its type.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RalriDor
{
    /// <summary>
    /// 特效，预制体为Resources/Effect/下同名
    /// </summary>
    public enum VisualEffectType
    {
        CatchDolls,
        WhiteSmoke,
        GoldSmoke,
        ItemGoldRate,
        FrozenHand,
        FrozenDoll,
        Shrink,
        Enlarge,
        SingleShrink,
        SingleEnlarge,
    }

    /// <summary>
    /// 播放特效：有时长的到时自动移除，没有时长的一直播放直到RemoveVisualEffect
    /// </summary>
    public class VisualEffectFactory : Singleton<VisualEffectFactory>
    {
        /// <summary>
        /// A type's list is made on first play and stays in the dictionary, even when empty, after
        /// RemoveVisualEffect.
        /// </summary>
        private Dictionary<VisualEffectType, List<GameObject>> m_allEffects = new Dictionary<VisualEffectType, List<GameObject>>();

        public void PlayVisualEffect(VisualEffectType type, Vector3 pos, float time = 0f, bool bLoop = false)
        {
            // The path is Effect/ plus the member name, so renaming a member needs its prefab
            // renamed too.
            GameObject obj = Object.Instantiate(Resources.Load<GameObject>("Effect/" + type.ToString()));
            obj.transform.position = pos;
            if (!m_allEffects.ContainsKey(type))
            {
                m_allEffects[type] = new List<GameObject>();
            }
            m_allEffects[type].Add(obj);

            // bLoop wins over time: a looping copy given a time still waits for
            // RemoveVisualEffect.
            if (time > 0f && !bLoop)
            {
                // Seconds become truncated milliseconds, e.g. 1.5 gives 1500; the callback removes
                // only this copy, and if RemoveVisualEffect cleared the list first, Remove finds
                // nothing.
                InnerTimerHelper.AddTimer(Singleton<TimerManager>.Instance, (int)(time * 1000), (int seq) =>
                {
                    m_allEffects[type].Remove(obj);
                    Object.Destroy(obj);
                }, this);
            }
        }

        public void RemoveVisualEffect(VisualEffectType type)
        {
            List<GameObject> list;
            if (m_allEffects.TryGetValue(type, out list))
            {
                // Destroys every tracked copy of the type, including ones whose timers have not
                // fired yet.
                foreach (GameObject obj in list)
                {
                    Object.Destroy(obj);
                }
                list.Clear();
            }
        }
    }
}
