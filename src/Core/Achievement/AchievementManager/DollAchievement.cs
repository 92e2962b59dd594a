/*
 * Configures the manager for AchievementType: only CombineCraw gets an achievement, with tiers at
 * 1, 3 and 5, and Init registers it up front by feeding a zero amount.
 */
using RalriDor.SSR;
using UnityEngine;

namespace RalriDor
{
    public class DollAchievement:AchievementManager<DollAchievement,AchievementType>
    {
        public DollAchievement()
        {
        }

        public override void Init()
        {
            base.Init();
            ChangeAmount(AchievementType.CombineCraw,0,0);
        }

        protected override IAchievement Create(AchievementKey<AchievementType> k)
        {
            switch (k.type)
            {
                case AchievementType.CombineCraw:
                    return new AchievementBase(new BigValue(1),new BigValue(3),new BigValue(5));
                default: return null;
            }
        }
    }
}
