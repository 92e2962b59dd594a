/*
 * Tracks mission progress and pays rewards. A mission counts progress toward a maximum and queues
 * a UI tip each time progress crosses another multiple of its tip interval. It marks itself
 * Completed on reaching the maximum, and becomes Rewarded when GetReward is called. A rander such
 * as IntMissionRander supplies both the target amount and the reward base, so target = base ×
 * multiplier. Save and Load turn the state into an underscore-separated string.
 */
using UnityEngine;
using DaldeTro;

namespace RalriDor
{
    /// <summary>
    /// The amount paid is baseNum × multyRate; for example, base 3 and rate 10 pay 30.
    /// </summary>
    public struct MissionReward
    {
        public RewardType type;
        public int baseNum;
        public int multyRate;
        public MissionReward(RewardType t, int n, int m)
        {
            this.type = t;
            this.baseNum = n;
            this.multyRate = m;
        }
        /// <summary>
        /// baseNum starts at 0, so GetRewardAmount returns 0 until baseNum is assigned.
        /// </summary>
        public MissionReward(RewardType t, int m)
        {
            this.type = t;
            this.baseNum = 0;
            this.multyRate = m;
        }

        public int GetRewardAmount()
        {
            return this.baseNum * this.multyRate;
        }

    }

    public struct MissionTip
    {
        public string desc;
        public MissionTip(string d)
        {
            this.desc = d;

        }
    }

    public static class MissionUtil
    {
        
        /// <summary>
        /// Queues a MissionTip with the mission's current description for the UI message queue.
        /// </summary>
        public static void PushMessage(this MissionBase @this)
        {
            //安排UI提示队列上
            Singleton<MessageQueueManager>.Instance.GetMessageQueue<MissionTip>().AddMessage(new MissionTip(@this.GetDesc()));
        }

        /// <summary>
        /// Returns the same mission so the call can be chained right after construction.
        /// </summary>
        public static T SetInterval<T>(this T @this, int i) where T: MissionBase
        {
            @this.m_iTipInterval = i;
            return @this;
        }
    }

    public class MissionBase : IMission
    {
        protected int m_iCurAmount=0;
        protected int m_iMaxAmount;
        protected MissionReward m_reward;
        protected MissionType m_eMissionType;
        /// <summary>
        /// Progress step between tips; ChangeAmount divides by it, so it must not be zero.
        /// </summary>
        public int m_iTipInterval = 1;
        protected MissionState m_eMissionState;

        /// <summary>
        /// Number of intervals already announced, so each interval produces at most one tip.
        /// </summary>
        private int m_iLastTipNum = 0;
        /// <summary>
        /// The target comes from Rand() and the reward base from GetRandBase(). Type and state keep
        /// their defaults, and the tip interval stays 1.
        /// </summary>
        public MissionBase(IMissionRander<int> rander, MissionReward r)
        {
            this.m_iMaxAmount = rander.Rand();
            m_reward = r;
            m_reward.baseNum = rander.GetRandBase();
        }

        /// <summary>
        /// m_iMaxAmount stays 0 and the reward stays default here; with a max of 0, ChangeAmount
        /// does nothing until Load sets the values.
        /// </summary>
        public MissionBase(MissionType type)
        {
            m_eMissionType = type;
            m_iTipInterval = MissionManager.Instance.GetInterval(m_eMissionType);
        }

        void IMission.ChangeAmount(int amount)
        {
            // Progress arriving after the maximum is reached is ignored.
            if (this.m_iCurAmount < this.m_iMaxAmount)
            {
                this.m_iCurAmount += amount;
                // Example with interval 5 and last tip 1: moving from 8 to 11 gives 11/5 = 2 > 1,
                // so one tip is pushed and last becomes 2. A jump from 8 to 16 also pushes only
                // one tip.
                if (this.m_iCurAmount / m_iTipInterval > m_iLastTipNum)
                {
                    m_iLastTipNum = m_iCurAmount/m_iTipInterval;
                    this.PushMessage();
                }
                // Overshoot is clamped to the maximum before the state becomes Completed.
                if (this.m_iCurAmount >= this.m_iMaxAmount)
                {
                    this.m_iCurAmount = this.m_iMaxAmount;
                    this.m_eMissionState = MissionState.Completed;
                }
            }
        }

        bool IMission.Completed()
        {
            // A rewarded mission still counts as completed.
            return (m_eMissionState == MissionState.Completed || m_eMissionState == MissionState.Rewarded);
        }

        MissionType IMission.GetType()
        {
            return m_eMissionType;
        }

        void IMission.GetReward()
        {
            //choose way to give reward
            this.m_eMissionState = MissionState.Rewarded;
            switch (m_reward.type)
            {
                case RewardType.Diamond:
                    // Diamonds are added, reported as a mission gain and shown on the reward
                    // panel, all with the same baseNum × multyRate amount.
                    Singleton<DataManager>.Instance.AddDiamond(m_reward.GetRewardAmount());

                    Singleton<ReportManager>.Instance.Report(ReportType.ResGain, ResType.Diamond, new Amount<int>(m_reward.GetRewardAmount()), GainFlag.Mission);
                    var panel = Singleton<UIControlManager>.Instance.JumpToPanel<ShowRewardPanel>(PanelType.ShowReward);
                    panel.SetInfo(DaldeTro.AllRewardType.Diamond, m_reward.GetRewardAmount());
                    break;
                case RewardType.Chip:
                    Debug.LogError("王小明！");
                    break;
                default:
                    Debug.LogError("不存在的奖励类型");
                    break;
            }
            
        }

        bool IMission.Rewarded()
        {
            return (m_eMissionState == MissionState.Rewarded);
        }

        bool IMission.Equals(MissionType type, int para)
        {
            return CheckEqual(type, para);
        }

        /// <summary>
        /// The base match ignores para; subclasses can override it to compare para as well.
        /// </summary>
        virtual protected bool CheckEqual(MissionType type, int para)
        {
            return this.m_eMissionType == type;
        }

        int IMission.GetCurAmount()
        {
            return this.m_iCurAmount;
        }

        int IMission.GetMaxAmount()
        {
            return this.m_iMaxAmount;
        }

        virtual public string Save() 
        {
            // Produces Type|State_cur_max_rewardType_base_rate.
            return (m_eMissionType.ToString() + "|" + m_eMissionState.ToString() + "_" + m_iCurAmount+ "_" + m_iMaxAmount+ "_" + m_reward.type.ToString() + "_" + m_reward.baseNum+ "_" + m_reward.multyRate);
        }
        virtual public void Load(string str) 
        {
            // Load reads only the part after the '|' that Save writes, because strs[0] must parse
            // as a MissionState.
            string[] strs = str.Split('_');
            m_eMissionState =  (MissionState) MissionState.Parse(typeof(MissionState), strs[0]);
            m_iCurAmount = int.Parse(strs[1]);
            m_iMaxAmount = int.Parse(strs[2]);
            m_reward = new MissionReward((RewardType)RewardType.Parse(typeof(RewardType), strs[3]), int.Parse(strs[4]), int.Parse(strs[5]));
        }

        virtual public string GetDesc() { return "暂无描述"; }
        virtual public Sprite GetSprite() { return null; }
    }

    public class IntMissionRander : IMissionRander<int>
    {

        public int m_baseNum = 0;

        public int m_multi = 1;
        /// <summary>
        /// Unity's integer Random.Range excludes its upper bound, hence max+1. For example, min 2,
        /// max 4 and multi 10 draw a base of 2–4 and a target of 20–40.
        /// </summary>
        public IntMissionRander(int min, int max, int multi)
        {
            m_multi = multi;
            m_baseNum = UnityEngine.Random.Range(min, max+1);
        }

        int IMissionRander<int>.GetRandBase()
        {
            return this.m_baseNum;
        }
        int IMissionRander<int>.Rand()
        {
            return this.m_baseNum * this.m_multi;
        }
    }
}
