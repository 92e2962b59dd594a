/*
 * Achievement states and kinds, the IAchievement contract, whose ChangeAmount takes a BigValue and
 * returns a bool, and the callbacks for AchievementManager's notices, keyed by AchievementKey over
 * a struct type T.
 */
namespace RalriDor
{
    public enum AchievementState
    {
        Running,
        Achieved,
        Completed,
    }

    public enum AchievementType
    {
        CombineCraw,
    }

    public interface IAchievement
    {
        bool ChangeAmount(BigValue num);
        AchievementState State();
        void GetReward();
    }

    /// <summary>
    /// AchievementManager按方法名通知
    /// </summary>
    public interface IAchievementInterce<T> where T : struct
    {
        void OnAchievementChanged(AchievementKey<T> key, IAchievement data);
        void OnAchievementStateChanged(AchievementKey<T> key, IAchievement data);
    }
}
