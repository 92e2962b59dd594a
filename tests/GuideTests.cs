/*
 * Drives the game through GameHost text commands (click, mouse, wait, show) and checks the guide
 * panels, the daily reset, the timing of tips and bubbles, and the banner counters. The guide
 * tests after the basic one start from Play.Saved with a level and the earlier guide flags already
 * set, so only the next guide in the chain is due. Drag, Until and NewPlayer wrap the input the
 * tests repeat.
 */
using System;
using DaldeTro;
using Host;
using RalriDor;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    // The player guides, the daily refresh, the tips and the banner, driven through the host's commands.
    public class GuideTests
    {
        /// <summary>
        /// The text object of the speech bubble that most guide steps write into; the long
        /// explanation steps use GuideTxtLarge instead.
        /// </summary>
        const string Guide = "GlobalGuide/FishBubbleTxt/MsgMask/Text";

        // The next session on data: the screen under path after boot.
        public static string Show(string data, string path)
        {
            // Public and static so Sandbox.Run can start it by name in a separate session. The
            // half-second wait lets the boot screens settle before the show command reads the
            // tree.
            GameHost host = Play.Start(data);
            host.Execute("wait 0.5");
            return host.Execute("show " + path);
        }

        static void Drag(GameHost host, float x0, float y0, float x1, float y1)
        {
            host.Execute($"mouse down {x0} {y0}");
            // Six moves 0.2 s apart along a straight line, in float maths so no step is truncated.
            // From x 360 to 420 the pointer visits 370, 380, … 420, taking 1.2 s of game time
            // before the release.
            for (int i = 1; i <= 6; i++)
            {
                host.Execute("wait 0.2");
                host.Execute($"mouse move {x0 + (x1 - x0) * i / 6} {y0 + (y1 - y0) * i / 6}");
            }
            host.Execute($"mouse up {x1} {y1}");
        }

        // Runs the game until done holds, at most the given game time.
        static void Until(GameHost host, Func<bool> done, float seconds)
        {
            // done is checked before each wait, so a condition already true costs no time. At most
            // seconds / 0.5 waits run (20 for 10 s), and Until itself never fails, so callers
            // assert the condition afterwards.
            for (float t = 0; t < seconds && !done(); t += 0.5f)
            {
                host.Execute("wait 0.5");
            }
        }

        static bool Finished(GuideType type)
        {
            return Singleton<PlayerGuide>.Instance.CheckGuideFinish(type);
        }

        // A new player past the basic guide whose mission of the day is one spin of the lottery.
        static GameHost NewPlayer()
        {
            GameHost host = Play.PastTutorial();
            // Clearing m_allMissions before GetAllMission leaves only the mission parsed from the
            // given string, so mission counts and red points start from a known list.
            Singleton<UIControlManager>.Instance.RollBack(PanelType.GlobalGuide);
            Singleton<MissionManager>.Instance.m_allMissions.Clear();
            Singleton<MissionManager>.Instance.GetAllMission("Lottery|0_0_1_Diamond_1_2");
            host.Execute("wait 0.5");
            return host;
        }

        static void SpinFreeLottery(GameHost host)
        {
            host.Execute("click TipsList/FreeLottery/Button");
            host.Execute("click LotteryFrame/Button2");
            host.Execute("wait 6");
        }

        static float Mask(string name)
        {
            GlobalGuidePanel panel = Singleton<UIControlManager>.Instance.GetPanel<GlobalGuidePanel>(PanelType.GlobalGuide);
            // The guide mask's material holds its highlight window as shader floats. The basic
            // guide test compares them with a screen point divided by the screen size, so they are
            // fractions of the screen.
            return panel.transform.Find("Mask").GetComponent<Image>().material.GetFloat(name);
        }

        [Fact]
        public void Basic_guide_leads_a_new_player_step_by_step_and_stays_finished_after_a_restart()
        {
            if (Sandbox.Enter(this)) return;
            string data = Play.NewDataFolder();
            GameHost host = Play.Start(data);
            Assert.True(host.Shown("GlobalGuide/Halo"));
            Assert.False(host.Shown("GlobalGuide/TextMask"));

            host.Execute("click StartBtn");
            host.Execute("wait 3");
            Assert.Equal("按住屏幕，勾爪会聚集到手指所在位置", host.Text(Guide));
            Assert.True(host.Shown("GlobalGuide/HorizontalSlide"));
            Drag(host, 360, 900, 420, 900);
            host.Execute("wait 0.5");
            Assert.Equal("点击按钮，消耗金币，抽取对应等级的勾爪", host.Text(Guide));
            Assert.True(host.Shown("GlobalGuide/Click"));
            host.Execute("click BuyBtn");
            Assert.Equal("当前娃娃机只能出战5个勾爪，可以通过合成提升勾爪的威力", host.Text(Guide));
            // the highlight is on the new claw, tray slot 5 at screen (187, 207)
            Assert.InRange(187f / Screen.width, Mask("_MinX"), Mask("_MaxX"));
            Assert.InRange(207f / Screen.height, Mask("_MinY"), Mask("_MaxY"));
            // Dragging the new claw out of slot 5 is the last step: afterwards the guide panel is
            // gone and GuideFlag holds just the BasicGuide bit.
            Drag(host, 187, 207, 194, 276);
            host.Execute("wait 0.5");
            Assert.False(host.Shown("GlobalGuide"));
            Assert.Equal((int)GuideType.BasicGuide, (int)Singleton<DataManager>.Instance.Get(ValueType.GuideFlag));
            host.Execute("quit");

            // A second session on the same folder must not show the guide again, so the show
            // command finds no active GlobalGuide object.
            Assert.StartsWith("show: no active object", (string)Sandbox.Run(typeof(GuideTests), nameof(Show), data, "GlobalGuide"));
        }

        [Fact]
        public void Rare_doll_guide_starts_on_level_2_and_ends_when_the_rare_doll_is_caught()
        {
            if (Sandbox.Enter(this)) return;
            // Level 2 with only BasicGuide done makes the rare doll guide the next one due, and no
            // guide shows before the start.
            GameHost host = Play.Start(Play.Saved(2, GuideType.BasicGuide));
            Assert.False(host.Shown("GlobalGuide"));

            host.Execute("click StartBtn");
            host.Execute("wait 1.5");
            Assert.Equal("稀有娃娃出现后在数秒会退化为普通娃娃，需要在此前尽快抓到", host.Text(Guide));
            // No input is given here; the test waits up to 10 s of game time for the guide to
            // finish.
            Until(host, () => Finished(GuideType.RareDollGuide), 10);
            Assert.True(Finished(GuideType.RareDollGuide));
            Assert.False(host.Shown("GlobalGuide"));
        }

        [Fact]
        public void Upgrade_claw_guide_starts_on_level_3_and_leads_from_the_caught_chip_to_unlocking_it()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Play.Start(Play.Saved(3, GuideType.BasicGuide | GuideType.RareDollGuide));
            host.Execute("click StartBtn");
            host.Execute("wait 1.5");
            Assert.Equal("单局内有概率获得勾爪拼图，用于强化勾爪", host.Text(Guide));

            // Waits up to 30 s for a caught chip to bring up the click hint; the GetClawChip tip
            // is shown by then.
            Until(host, () => host.Shown("GlobalGuide/Click"), 30);
            Assert.True(host.Shown("TipsList/GetClawChip"));
            host.Execute("click MainBtn1/EnhanceBtn");
            Assert.True(host.Shown("EnhanceSelect"));
            Assert.True(host.Shown("GlobalGuide/Click"));
            host.Execute("click Claw/Claw1");
            // The expected text ends in a literal backslash and n, not a line break.
            Assert.Equal("解锁拼图可以强化勾爪的各项速度\\n", host.Text("GlobalGuide/GuideTxtLarge/MsgMask/Text"));
            // The text mask refuses clicks right after the large text appears and accepts them
            // after 2.5 s.
            Assert.Equal("click: GlobalGuide/TextMask is not interactable\n", host.Execute("click GlobalGuide/TextMask"));
            host.Execute("wait 2.5");
            host.Execute("click GlobalGuide/TextMask");
            Assert.True(host.Shown("GlobalGuide/Click"));
            host.Execute("click ClawPrefab1/Chip/Image0/Button");
            Assert.True(Finished(GuideType.UpgradeClawGuide));
            Assert.False(host.Shown("GlobalGuide"));
        }

        [Fact]
        public void Egg_guide_starts_on_level_4_and_points_to_the_caught_egg()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Play.Start(Play.Saved(4, GuideType.BasicGuide | GuideType.RareDollGuide | GuideType.UpgradeClawGuide));
            host.Execute("click StartBtn");
            // aim the claws at the egg until one catches it (new dolls open their show panel: close it)
            Until(host, () =>
            {
                host.Execute("click RareDollShow/ComfirmBtn");
                GameObject egg = EngineLoop.FindExisting("Dolls/Doll_0_0(Clone)");
                if (egg != null)
                {
                    // Turns the egg's world x into a screen x at 100 pixels per unit around 360,
                    // so an egg at x -1.2 is aimed at 240. The pointer stays at y 900.
                    host.Execute($"mouse down {egg.transform.position.x * 100 + 360} 900");
                }
                return Singleton<DataManager>.Instance.Get(ValueType.HasEgg) == 1;
            }, 20);
            host.Execute("mouse up 360 900");
            Assert.True(host.Shown("GlobalGuide/Click"));
            Assert.True(host.Shown("TipsList/EggBtn"));

            host.Execute("click EggBtn/Button");
            Assert.Equal("彩蛋内有很多宝藏，但需要一定时间去孵化！", host.Text(Guide));
            // The flag is already set when the text shows; the panel itself closes within the
            // following 3.5 s.
            Assert.True(Finished(GuideType.EggGuide));
            host.Execute("wait 3.5");
            Assert.False(host.Shown("GlobalGuide"));
        }

        [Fact]
        public void Upgrade_machine_guide_starts_on_level_6_and_leads_through_the_menu_to_the_upgrade_button()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Play.Start(Play.Saved(6, GuideType.BasicGuide | GuideType.RareDollGuide | GuideType.UpgradeClawGuide | GuideType.EggGuide));
            Assert.Equal("娃娃机可以升级了，更高收益、更多爪子、新的娃娃在等你！", host.Text(Guide));
            Assert.True(host.Shown("GlobalGuide/Click"));

            host.Execute("click MenuBtn");
            Assert.False(host.Shown("GlobalGuide/FishBubbleTxt"));
            host.Execute("click Frame/MachineEhance");
            Assert.Equal("升级娃娃机可解锁更多娃娃，提升抓娃娃的金币收益与出战爪子的数量\\n", host.Text("GlobalGuide/GuideTxtLarge/MsgMask/Text"));
            host.Execute("wait 2.5");
            host.Execute("click GlobalGuide/TextMask");
            Assert.True(host.Shown("GlobalGuide/Click"));
            host.Execute("click Frame/CenterBtn");
            Assert.True(Finished(GuideType.UpgradeMachineGuide));
            Assert.False(host.Shown("GlobalGuide"));
        }

        [Fact]
        public void A_new_day_resets_the_daily_counts_the_missions_and_the_lottery()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = NewPlayer();
            DataManager dm = Singleton<DataManager>.Instance;
            SpinFreeLottery(host);
            host.Execute("click LotteryFrame/CloseBtn");
            host.Execute("click Energy/Button");
            host.Execute("click Frame/WatchAD");
            host.Execute("wait 4");
            // After one free spin and one ad, the free lottery and ad energy counts read 0 and 4.
            // They come back as 1 and 5 on the new day.
            Assert.Equal(0, (int)dm.Get(ValueType.FreeLottery));
            Assert.Equal(4, (int)dm.Get(ValueType.GetPowerByADTimes));
            Assert.True(host.Shown("TipsList/MissionReward"));

            // the same day: nothing comes back; then the clock moves on by a day
            host.Execute("wait 1");
            Assert.Equal(0, (int)dm.Get(ValueType.FreeLottery));
            // Both stored times are moved back a day to mark a day passing. The lottery keeps its
            // own next time, so it has to move too.
            dm.m_dayCheckTime = dm.m_dayCheckTime.AddDays(-1);
            dm.m_nextLotteryTime = dm.m_nextLotteryTime.AddDays(-1);
            host.Execute("wait 0.5");
            Assert.Equal(1, (int)dm.Get(ValueType.FreeLottery));
            Assert.Equal(5, (int)dm.Get(ValueType.GetPowerByADTimes));
            // The new day brings its own mission list, three missions with no progress, in place
            // of the single mission NewPlayer set up.
            Assert.Equal(3, Singleton<MissionManager>.Instance.m_allMissions.Count);
            Assert.All(Singleton<MissionManager>.Instance.m_allMissions, m => Assert.Equal(0, m.GetCurAmount()));
            Assert.True(host.Shown("TipsList/FreeLottery"));
            Assert.False(host.Shown("TipsList/MissionReward"));
        }

        [Fact]
        public void Mission_progress_shows_a_task_tip_and_the_red_points_and_pop_ups_follow_what_can_be_claimed()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = NewPlayer();
            // The menu red point counts 2 both before and after the mission is done; only which
            // entries are marked changes.
            Assert.Equal("2", host.Text("MenuBtn/RedPoint/Text"));
            Assert.True(host.Shown("TipsList/FreeLottery"));
            Assert.False(host.Shown("TipsList/MissionReward"));

            SpinFreeLottery(host);
            Assert.Equal("旋转转盘<color=#D9B03FFF>1/1</color>次", host.Text("TaskTip/Frame/TextFrame/Text"));
            host.Execute("click LotteryFrame/CloseBtn");
            Assert.False(host.Shown("TipsList/FreeLottery"));
            Assert.True(host.Shown("TipsList/MissionReward"));
            host.Execute("click MenuBtn");
            Assert.Equal("2", host.Text("MenuBtn/RedPoint/Text"));
            Assert.False(host.Shown("Frame/DayDraw/RedPoint"));
            Assert.True(host.Shown("Frame/Tasks/RedPoint"));
            Assert.True(host.Shown("Frame/Shop/RedPoint"));
            host.Execute("wait 4");
            Assert.False(host.Shown("TaskTip"));
        }

        [Fact]
        public void Message_tips_and_the_bin_and_cat_bubbles_appear_when_their_condition_holds_and_go_away()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = NewPlayer();
            host.Execute("click RubbishBinBtn");
            Assert.Equal("把勾爪拖到此处可以换取少量金币", host.Text("Bubble/RubbishBinBubble/Text"));
            host.Execute("click MainBtn1/EnhanceBtn");
            Assert.Equal("获得第一块拼图后解锁", host.Text("MessageTip/Text"));

            // Timeline: the message tip is gone 2.5 s after it appeared, the bin bubble within 5.5
            // s of its click, and the cat bubble has spoken about a minute after the player setup.
            host.Execute("wait 2.5");
            Assert.False(host.Shown("MessageTip"));
            host.Execute("wait 3");
            Assert.False(host.Shown("Bubble/RubbishBinBubble"));
            // each minute the cat tells one of the things waiting: here the free lottery or the free diamonds
            host.Execute("wait 55");
            Assert.Contains(host.Text("Bubble/CatBubble/Text"), new[] { "免费的抽奖不试试么？", "商店里每天都有一份免费的钻石可以领哦！" });
        }

        [Fact]
        public void Banner_follows_gold_energy_and_diamonds_and_energy_recovers_up_to_its_maximum()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = NewPlayer();
            DataManager dm = Singleton<DataManager>.Instance;
            host.Execute("click BuyBtn");
            host.Execute("click Gold/Button");
            host.Execute("click FreeFrame/Button");
            host.Execute("wait 4");
            host.Execute("click Shop/Frame/Close");
            host.Execute("click StartBtn");
            host.Execute("wait 1.5");
            // Gold, energy and diamonds after buying a claw, claiming free diamonds once and
            // starting a level.
            Assert.Equal("0 25 5", host.Text("Banner/Gold/Text") + " " + host.Text("Banner/Energy/Text") + " " + host.Text("Banner/Diamond/Text"));

            // one point per 300 s since the last update
            dm.m_powerLastUpdateTime = DateTime.UtcNow.AddSeconds(-660);
            // 660 s at one point per 300 s gives 2 whole points, taking energy from 25 to 27, with
            // 60 s already counted toward the next point.
            host.Execute("wait 0.5");
            Assert.Equal("27", host.Text("Banner/Energy/Text"));
            host.Execute("click Energy/Button");
            host.Execute("wait 0.5");
            // The next point is 300 - 60 = 240 s away, which is 04:00. The waits since then have
            // taken a few seconds off, so 03:xx is accepted as well.
            Assert.Matches("^0[34]:[0-5][0-9]$", host.Text("Banner/Energy/Text/Bubble/Time"));
            host.Execute("click BuyResource/Close");
            // Ten hours would be 120 points, but energy stops at 30 and the countdown bubble hides
            // once it is full.
            dm.m_powerLastUpdateTime = DateTime.UtcNow.AddHours(-10);
            host.Execute("wait 0.5");
            Assert.Equal("30", host.Text("Banner/Energy/Text"));
            Assert.False(host.Shown("Banner/Energy/Text/Bubble"));
        }
    }
}
