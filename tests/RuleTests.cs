/*
 * Checks buff timing and mission bookkeeping directly on the managers. A host is started only so
 * the game runs and time passes on wait.
 */
using Host;
using RalriDor;
using Xunit;

namespace Tests
{
    // Buffs and missions: the rules rounds and tasks rest on.
    public class RuleTests
    {
        [Fact]
        public void A_buff_lasts_its_time_and_adding_it_again_refreshes_it()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Play.Start();
            BuffManager buffs = Singleton<BuffManager>.Instance;

            // Timeline: the buff is added at 0, still there at 6, re-added at 6, still there at 12
            // and gone by 17. Since a buff added at 6 is gone 11 seconds later, the first one
            // would have expired before 12 without the refresh.
            buffs.AddBuff(BuffType.Gold);
            host.Execute("wait 6");
            Assert.True(buffs.HasBuff(BuffType.Gold));
            buffs.AddBuff(BuffType.Gold);
            host.Execute("wait 6");
            Assert.True(buffs.HasBuff(BuffType.Gold));
            Assert.False(buffs.HasBuff(BuffType.Bomb));
            host.Execute("wait 5");
            Assert.False(buffs.HasBuff(BuffType.Gold));
        }

        [Fact]
        public void A_mission_completes_through_OnMissionChanged_and_pays_its_reward_once()
        {
            if (Sandbox.Enter(this)) return;
            Play.Start();
            MissionManager missions = Singleton<MissionManager>.Instance;
            IMission mission = missions.m_allMissions[0];
            MissionType type = mission.GetType();

            // Amounts add up: max − 1 leaves the mission open, and one more completes it.
            missions.OnMissionChanged(type, 0, mission.GetMaxAmount() - 1);
            Assert.False(mission.Completed());
            missions.OnMissionChanged(type, 0, 1);
            Assert.True(mission.Completed());

            int diamonds = Singleton<DataManager>.Instance.GetDiamondNum();
            missions.OnMissionReward(0);
            int paid = Singleton<DataManager>.Instance.GetDiamondNum() - diamonds;
            // The second reward call pays nothing, so the total rises by a single payment.
            missions.OnMissionReward(0);
            Assert.True(paid > 0);
            Assert.Equal(diamonds + paid, Singleton<DataManager>.Instance.GetDiamondNum());
        }

        [Fact]
        public void Only_a_critical_claw_counts_for_the_critical_claw_mission()
        {
            if (Sandbox.Enter(this)) return;
            Play.Start();
            MissionManager missions = Singleton<MissionManager>.Instance;
            missions.m_allMissions.Clear();
            missions.GetAllMission("CritcalCraw|0_0_2_Diamond_5_1");

            // Only the item added with a critical type counts, so two additions give a count of 1.
            Singleton<ItemsManager>.Instance.AddItem(1, CriticalType.None);
            Singleton<ItemsManager>.Instance.AddItem(2, CriticalType.Small);

            Assert.Equal(1, missions.m_allMissions[0].GetCurAmount());
        }
    }
}
