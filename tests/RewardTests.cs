/*
 * Drives the reward features through the same text commands that player input produces. Each test
 * re-enters itself in a fresh sandbox and makes a player with every guide finished. It then sets
 * saved values or mission lists directly, clicks, drags and waits, and checks both the shown texts
 * and the values in DataManager. Wealth turns a prize into one comparable string, and MinutesAgo
 * backdates the idle-earnings clocks. The egg test splits into two sessions on one data folder, so
 * the second reads what the first saved.
 */
using System;
using Host;
using RalriDor;
using Xunit;

namespace Tests
{
    // Tasks, lottery, egg, collection and idle earnings, played through the host's commands.
    public class RewardTests
    {
        /// <summary>
        /// The property is read afresh on each use, so it names the singleton of whichever sandbox
        /// the test body runs in.
        /// </summary>
        static DataManager Data => Singleton<DataManager>.Instance;

        static GameHost Player(string data = null)
        {
            GameHost host = Play.Start(data);
            // AllGuides is the sum of every GuideType value, so this marks every tutorial done at
            // once, where Play.PastTutorial finishes only the basic guide.
            Singleton<PlayerGuide>.Instance.FinishGuide(Play.AllGuides);
            return host;
        }

        static string Wealth()
        {
            // A lottery prize may be any of money, diamonds, power or double-gold minutes, so
            // comparing this string before and after shows that something was paid without knowing
            // which.
            return Data.Get(BigValueType.Money).ToIntString() + " " + (int)Data.Get(ValueType.Diamond) + " "
                + (int)Data.Get(ValueType.Power) + " " + (int)Data.Get(ValueType.DoubleCatGoldMinutes);
        }

        static void OwnDolls(params int[] keys)
        {
            // Owns dolls without playing rounds: the keys go straight into the list that the
            // collection page and the cat earnings read.
            Data.dollkeylist.AddRange(keys);
        }

        // Idle earnings count whole minutes since these two times.
        static void MinutesAgo(int minutes)
        {
            DateTime time = DateTime.UtcNow.AddMinutes(-minutes);
            // Both fields get the same time, so neither shortens the counted gap. Callers then
            // wait half a second so the game picks the change up.
            Data.m_catEarnLastUpdateTime = time;
            Data.m_catEarnLastGetTime = time;
        }

        [Fact]
        public void Missions_progress_from_play_pay_through_ShowReward_and_then_the_daily_chest()
        {
            // In the runner's context this re-runs the whole test in a new load context and
            // returns. The lines below run only inside that context, with fresh singletons.
            if (Sandbox.Enter(this)) return;
            GameHost host = Player();
            MissionManager missions = Singleton<MissionManager>.Instance;
            // The list is cleared first, so only the three missions parsed from the string are
            // shown as Task1 to Task3.
            missions.m_allMissions.Clear();
            missions.GetAllMission("BuyCraw|0_4_5_Diamond_1_1&CombineCraw|0_4_5_Diamond_1_1&Lottery|0_0_1_Diamond_1_2");

            host.Execute("click BuyBtn");
            host.Execute("mouse down 187 207");
            host.Execute("mouse move 190 250");
            host.Execute("mouse up 194 276");
            host.Execute("click FreeLottery/Button");
            host.Execute("click LotteryFrame/Button2");
            // The wait of 8 seconds lets the free spin's wheel stop before its frame is closed and
            // the task list opened.
            host.Execute("wait 8");
            host.Execute("click LotteryFrame/CloseBtn");
            host.Execute("click MissionReward/Button");
            Assert.Contains("5/5", host.Text("Task1/Desc"));
            Assert.Contains("5/5", host.Text("Task2/Desc"));
            Assert.Contains("1/1", host.Text("Task3/Desc"));

            // Each task reward passes through the ShowReward panel, whose prize image must be the
            // diamond sprite. The three rewards together add 1, 1 and 2 diamonds.
            int diamonds = (int)Data.Get(ValueType.Diamond);
            for (int i = 1; i <= 3; i++)
            {
                host.Execute("click Task" + i + "/RewardBtn");
                Assert.EndsWith("[Diamond]\n", host.Execute("show ShowReward/ShowFrame/Prize/Image"));
                host.Execute("click ShowReward/ShowFrame/Button");
            }
            Assert.Equal(diamonds + 1 + 1 + 2, (int)Data.Get(ValueType.Diamond));

            int lack = Singleton<EnhanceManager>.Instance.GetLackOfChipNum();
            // Empty output means the click was accepted. The chest shows X1 and lowers the
            // lacking-chip count by one, so it paid one chip, and the Mission value reads 0
            // afterwards.
            Assert.Equal("", host.Execute("click TaskFrame/Button"));
            Assert.Equal("X1", host.Text("ShowReward/ShowFrame/Desc"));
            Assert.Equal(lack - 1, Singleton<EnhanceManager>.Instance.GetLackOfChipNum());
            Assert.Equal(0, (int)Data.Get(ValueType.Mission));
        }

        [Fact]
        public void The_daily_chest_is_refused_before_all_missions_are_done_and_after_it_was_opened()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Player();
            MissionManager missions = Singleton<MissionManager>.Instance;
            missions.m_allMissions.Clear();
            // The buy and combine missions are loaded already completed, so only the lottery
            // mission keeps the chest refused until a spin is played.
            missions.GetAllMission("BuyCraw|Completed_5_5_Diamond_1_1&CombineCraw|Completed_5_5_Diamond_1_1&Lottery|0_0_1_Diamond_1_2");

            host.Execute("click MenuBtn");
            host.Execute("click Frame/Tasks");
            Assert.EndsWith("is not interactable\n", host.Execute("click TaskFrame/Button"));
            host.Execute("click TaskFrame/Close");
            host.Execute("click FreeLottery/Button");
            host.Execute("click LotteryFrame/Button2");
            host.Execute("wait 8");
            host.Execute("click LotteryFrame/CloseBtn");
            host.Execute("click MissionReward/Button");
            Assert.Equal("", host.Execute("click TaskFrame/Button"));
            host.Execute("click ShowReward/ShowFrame/Button");
            // Once the chest is taken, the button is refused again.
            Assert.EndsWith("is not interactable\n", host.Execute("click TaskFrame/Button"));
        }

        [Fact]
        public void The_rare_doll_ad_shows_after_two_rounds_past_level_6_and_is_spent_by_the_next_round()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Player();
            // Level 7 is the first level past 6. Before any round the ad must not show.
            Data.SetValue(ValueType.Level, 7);
            Assert.False(host.Shown("RareVideo"));

            for (int round = 0; round < 2; round++)
            {
                host.Execute("click StartBtn");
                // Each round is played until the main screen's StartBtn returns, at most 40 passes
                // of 5 seconds. The confirm and normal-award clicks dismiss the panels that would
                // otherwise halt it.
                for (int i = 0; i < 40 && !host.Shown("Main/StartBtn"); i++)
                {
                    host.Execute("wait 5");
                    host.Execute("click ComfirmBtn");
                    host.Execute("click NormalAwardBtn");
                }
            }
            host.Execute("click RareVideo/Button");
            host.Execute("wait 3.5");
            Assert.Equal(1, MonoSingleton<DollManager>.Instance.AdsRareNum);
            Assert.False(host.Shown("RareVideo/Button"));

            host.Execute("click StartBtn");
            host.Execute("wait 2");
            Assert.Equal(2, (int)Data.Get(ValueType.AdsGetRareDoll));
        }

        // The prize the wheel stopped on (six sectors of 60 degrees), as the prize frame's sprite.
        static string WheelPrize()
        {
            // The sector index is the angle divided by 60 and truncated. For example, 130 degrees
            // gives 2, so the third character of the string names the prize sprite.
            // localEulerAngles stays below 360, so the index is at most 5.
            float angle = UnityEngine.GameObject.Find("Lottery(Clone)/LotteryFrame/Lottery").transform.localEulerAngles.z;
            return "Prize_" + "134265"[(int)(angle / 60f)];
        }

        [Fact]
        public void The_free_spin_and_the_ad_spin_turn_the_wheel_and_pay_a_prize()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Player();
            // One ad spin is allowed, so after it Left/Num reads 0 and Button1 is refused.
            Data.SetValue(ValueType.AdsLottery, 1);
            host.Execute("click FreeLottery/Button");
            Assert.False(host.Shown("Lottery/ShowFrame"));

            string before = Wealth();
            host.Execute("click LotteryFrame/Button2");
            host.Execute("wait 8");
            Assert.NotEqual("", host.Text("Lottery/ShowFrame/Desc"));
            Assert.EndsWith("[" + WheelPrize() + "]\n", host.Execute("show Lottery/ShowFrame/Prize/Image"));
            Assert.NotEqual(before, Wealth());
            host.Execute("click Lottery/ShowFrame/Button");

            before = Wealth();
            host.Execute("click LotteryFrame/Button1");
            // The wait is 12 seconds rather than the free spin's 8, because the ad plays before
            // this spin.
            host.Execute("wait 12");
            Assert.EndsWith("[" + WheelPrize() + "]\n", host.Execute("show Lottery/ShowFrame/Prize/Image"));
            Assert.NotEqual(before, Wealth());
            Assert.Equal("0", host.Text("LotteryFrame/Left/Num"));
            Assert.EndsWith("is not interactable\n", host.Execute("click LotteryFrame/Button1"));
        }

        /// <summary>
        /// First session of the egg test: it places an egg 32 hours away, and quitting saves it to
        /// the data folder for OpenEgg.
        /// </summary>
        public static void EggCaught(string data)
        {
            GameHost host = Player(data);
            Data.SetValue(ValueType.HasEgg, 1);
            Data.m_nextEggTime = DateTime.UtcNow.AddHours(32);
            host.Execute("quit");
        }

        public static void OpenEgg(string data)
        {
            GameHost host = Play.Start(data);
            // whole hours: the next egg may be more than a day away
            Assert.StartsWith("31:59:", host.Text("EggBtn/Time"));
            host.Execute("click EggBtn/Button");
            Assert.StartsWith("彩蛋在31:59:", host.Text("EggReward/Frame/Desc"));
            Assert.Equal("关 闭", host.Text("Frame/ComfirmBtn/Text"));
            host.Execute("click Frame/ComfirmBtn");
            Assert.Equal(1, (int)Data.Get(ValueType.HasEgg));

            // Moving the time back 33 hours puts it an hour in the past. The half-second wait lets
            // the button's label switch to its open state.
            Data.m_nextEggTime = Data.m_nextEggTime.AddHours(-33);
            host.Execute("wait 0.5");
            Assert.Equal("可开启", host.Text("EggBtn/Time"));
            int lack = Singleton<EnhanceManager>.Instance.GetLackOfChipNum();
            host.Execute("click EggBtn/Button");
            host.Execute("wait 1.5");
            Assert.Equal("X3", host.Text("EggReward/Frame/Desc"));
            // The egg pays three chips: the panel shows X3 and the lacking count drops by 3.
            Assert.Equal(lack - 3, Singleton<EnhanceManager>.Instance.GetLackOfChipNum());
            host.Execute("click Frame/ComfirmBtn");
            Assert.False(host.Shown("EggReward"));
            Assert.False(host.Shown("EggBtn"));
        }

        [Fact]
        public void The_egg_stays_shut_until_its_time_and_then_opens_and_pays()
        {
            // Two sandboxes share one data folder, so what EggCaught saved must survive a restart
            // into OpenEgg.
            string data = Play.NewDataFolder();
            Sandbox.Run(typeof(RewardTests), nameof(EggCaught), data);
            Sandbox.Run(typeof(RewardTests), nameof(OpenEgg), data);
        }

        [Fact]
        public void The_collection_shows_pages_and_earnings_and_an_owned_variant_becomes_the_skin()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Player();
            // With keys 1 and 101 owned, the page counts 2 of 15. Doll_1_1 can be picked as the
            // skin, while Doll_1_2 is refused with a tip and the skin stays 1.
            OwnDolls(1, 101);
            host.Execute("click CatBtn");
            Assert.Equal("12", host.Text("Collection/Earn"));
            Assert.Equal("2/15", host.Text("Progress/ProgressText"));

            host.Execute("click List0/Doll_1_1");
            Assert.Equal(1, Data.GetDollsSkin(1));
            Assert.EndsWith("[CollectionSelected]\n", host.Execute("show Doll_1_1/selected"));
            host.Execute("click List0/Doll_1_2");
            Assert.Equal("该娃娃未解锁", host.Text("MessageTip/Text"));
            Assert.Equal(1, Data.GetDollsSkin(1));

            // The arrows page through the collection: right then left returns to the first page's
            // name.
            host.Execute("click RightBtn");
            Assert.Equal("小猪", host.Text("Dolls/Text0"));
            host.Execute("click LeftBtn");
            Assert.Equal("小熊", host.Text("Dolls/Text0"));
        }

        [Fact]
        public void Cat_gold_accrues_by_the_minute_and_is_collected_single_or_doubled_by_ad_past_an_hour()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Player();
            OwnDolls(1, 2);
            // Dolls 1 and 2 earn 6 gold a minute, so 30 minutes give 180. That is under an hour,
            // so the click collects it at once and money goes from 500 to 680.
            MinutesAgo(30);
            host.Execute("wait 0.5");
            Assert.Equal("180", host.Text("CatBtn/Earn"));
            host.Execute("click CatBtn");
            Assert.Equal(680, Data.Get(BigValueType.Money).m_innerValue);

            // Past an hour the click opens EarnPopUp instead. 120 minutes give 720, and closing
            // the popup pays it once: 680 + 720 = 1400.
            MinutesAgo(120);
            host.Execute("wait 0.5");
            host.Execute("click CatBtn");
            Assert.Equal("720", host.Text("EarnPopUp/Earn"));
            host.Execute("click EarnPopUp/CloseBtn");
            Assert.Equal(1400, Data.Get(BigValueType.Money).m_innerValue);

            MinutesAgo(120);
            host.Execute("wait 0.5");
            host.Execute("click CatBtn");
            // The reward button pays after the ad, doubled: 1400 + 2 × 720 = 2840.
            host.Execute("click EarnPopUp/RewardBtn");
            host.Execute("wait 3.5");
            Assert.Equal(2840, Data.Get(BigValueType.Money).m_innerValue);
            Assert.False(host.Shown("EarnPopUp"));
        }

        [Fact]
        public void Cat_gold_stops_at_five_hours_and_counts_the_double_minutes_five_times()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Player();
            OwnDolls(1, 2);
            // Eight hours earn only five hours' worth: 300 minutes × 6 = 1800.
            MinutesAgo(8 * 60);
            host.Execute("wait 0.5");
            Assert.Equal(1800, Data.Get(BigValueType.CatEarn).m_innerValue);

            Data.SetBigValue(BigValueType.CatEarn, 0);
            // Of the 30 minutes, the 15 double minutes count five times: 15 × 6 × 5 + 15 × 6 = 450
            // + 90 = 540.
            Data.SetValue(ValueType.DoubleCatGoldMinutes, 15);
            MinutesAgo(30);
            host.Execute("wait 0.5");
            Assert.Equal(540, Data.Get(BigValueType.CatEarn).m_innerValue);
        }
    }
}
