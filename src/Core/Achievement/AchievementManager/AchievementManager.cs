/*
 * Tracks tiered achievements: each AchievementBase holds an accumulated amount and an ascending
 * list of thresholds, and the generic manager keeps one per (type, para) key, creating it on first
 * use through the overridable Create. Progress fed through ChangeAmount can move an achievement
 * from Running to Achieved. A later GetReward claims that tier and either reopens the next one or
 * marks it Completed. After each change the manager passes a callback name, the key and the
 * achievement to Invoke.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RalriDor
{
    /// <summary>
    /// Used as the manager's dictionary key; as a struct of just these two fields it compares by
    /// value, so the same type with a different para is a separate achievement.
    /// </summary>
    public struct AchievementKey<T>
    {
        public T type;
        public int para;

        public AchievementKey(T t,int p = 0)
        {
            type = t;
            para = p;
        }
    }

    public class AchievementBase : IAchievement
    {
        private AchievementState m_eAchievementState;

        private BigValue m_curAmount = 0;

        /// <summary>
        /// One-based tier index; the threshold it is checked against is m_allLevelLimit[m_iCurLevel
        /// - 1].
        /// </summary>
        private int m_iCurLevel = 0;
        private int m_iMaxLevel = 1;
        private BigValue[] m_allLevelLimit;
        
        public AchievementBase(params BigValue[] allLevelLimit)
        {
            m_iMaxLevel = allLevelLimit.Length;
            m_allLevelLimit = allLevelLimit;
            m_eAchievementState = AchievementState.Running;
            
            CalculateLevel();
        }

        public virtual void Load(string str)
        {
            
        }

        public virtual string Save()
        {
            return string.Empty;
        }

        /// <summary>
        /// Sets the level to the first tier whose threshold is not yet reached, or to the last tier
        /// if all are; with limits 1, 3, 5 and amount 0 the first check breaks at level 1.
        /// </summary>
        private void CalculateLevel()
        {
            m_iCurLevel = 0;
            for (var i = 0; i < m_allLevelLimit.Length; i++)
            {
                m_iCurLevel ++;
                if (m_curAmount < m_allLevelLimit[i])
                {
                    break;
                }
            }
        }

        /// <summary>
        /// The amount accumulates in every state, but only a Running achievement can flip to
        /// Achieved and return true.
        /// </summary>
        private bool ChangeAmount(BigValue num)
        {
            m_curAmount += num;
            Debug.LogWarning(" amount changed");
            if (m_eAchievementState == AchievementState.Running && m_curAmount >= m_allLevelLimit[m_iCurLevel - 1])
            {
                m_eAchievementState = AchievementState.Achieved;
                Debug.LogError(" Achieved !");
                return true;
            }
            return false;
        }
        

        protected virtual void GetReward()
        {
            Debug.LogError(" Get Reward !");
            m_iCurLevel++;
            // A level past m_iMaxLevel means every tier has been claimed.
            if (m_iCurLevel > m_iMaxLevel)
            {
                m_eAchievementState = AchievementState.Completed;
                Debug.LogError(" Completed !");
                return;
            }
            
            m_eAchievementState = AchievementState.Running;
            // Re-checks the amount already collected against the new tier: with limits 1, 3, 5 and
            // amount 4, claiming tier 1 moves to level 2 and is Achieved again at once, while
            // claiming tier 2 leaves it Running at level 3.
            ChangeAmount(0);
            Debug.LogError(" Running !");
        }
        

        bool IAchievement.ChangeAmount(BigValue num)
        {
            return ChangeAmount(num);
        }

        AchievementState IAchievement.State()
        {
            return m_eAchievementState;
        }

        void IAchievement.GetReward()
        {
            GetReward();
        }
    }

    public class AchievementManager<U, T> : SSR.EnhanceSingleton<U, IAchievementInterce<T>>
        where T : struct 
        where U : class,new()
    {
        private Dictionary<AchievementKey<T>, IAchievement> m_allAchieveData = new Dictionary<AchievementKey<T>, IAchievement>();

        protected virtual IAchievement Create(AchievementKey<T> k)
        {
            return null;
        }
        
        public void ChangeAmount(T type, int para, int amount)
        {
            var k = new AchievementKey<T>(type, para);
            IAchievement data = null;
            bool achieved = false;
            if (m_allAchieveData.TryGetValue(k, out data))
            {
                achieved = data.ChangeAmount(amount);
            }
            else
            {
                // Keys are created lazily; a null from Create means the key is not tracked and no
                // callbacks fire.
                data = Create(k);
                if (data == null)
                {
                    return;
                }
                m_allAchieveData[k] = data;
                achieved = data.ChangeAmount(amount);
            }
            
            // Fires on every call, even for a zero amount, and before the state-change callback.
            Invoke("OnAchievementChanged", k, m_allAchieveData[k]);
            
            if (achieved)
            {
                Invoke("OnAchievementStateChanged", k, m_allAchieveData[k]);
            }
        }

        public void GetReward(T type, int para)
        {
            var k = new AchievementKey<T>(type, para);
            IAchievement data = null;
            // Keys never fed through ChangeAmount are ignored.
            if (m_allAchieveData.TryGetValue(k, out data))
            {
                data.GetReward();
                Invoke("OnAchievementStateChanged", k, m_allAchieveData[k]);
            }
        }
    }
}
