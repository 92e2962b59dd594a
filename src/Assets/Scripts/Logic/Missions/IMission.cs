/*
 * Pieces of the mission system: mission, state and reward kinds, the IMission contract for
 * progress amounts, reward, save text, description and sprite, a generic random maker, and the
 * callbacks for MissionManager's notices.
 */
using UnityEngine;

namespace RalriDor
{
    /// <summary>
    /// 任务种类，名字即存档内容
    /// </summary>
    public enum MissionType
    {
        BuyCraw,
        CombineCraw,
        CatchDoll,
        CritcalCraw,
        CatchRareDoll,
        CatchBuff,
        CatchChip,
        Lottery,
    }

    /// <summary>
    /// Numbering starts at 1, so default(MissionState), which is 0, is no named state.
    /// </summary>
    public enum MissionState
    {
        Completed = 1,
        Rewarded,
    }

    public enum RewardType
    {
        Diamond,
        Chip,
    }

    public interface IMission
    {
        void ChangeAmount(int amount);
        bool Completed();
        /// <summary>
        /// On a variable of type IMission, GetType() resolves to this member and gives the mission
        /// kind, not the runtime type; cast to object to get the latter.
        /// </summary>
        MissionType GetType();
        void GetReward();
        bool Rewarded();
        bool Equals(MissionType type, int para);
        int GetCurAmount();
        int GetMaxAmount();
        string Save();
        void Load(string str);
        string GetDesc();
        Sprite GetSprite();
    }

    public interface IMissionRander<T>
    {
        T Rand();
        T GetRandBase();
    }

    /// <summary>
    /// MissionManager按方法名通知
    /// </summary>
    public interface IMissionInterface
    {
        void OnGetMissionReward(int index, IMission mission);
        void OnMissionUpdated(int index, IMission mission);
        void OnAllMissionCompleted();
    }
}
