/*
 * Tests the main menu and its panels through GameHost commands. Each menu entry opens and closes
 * its panel, and the machine panel upgrades, unlocks and selects machines or refuses with a tip.
 * The music setting survives a restart, and the shop and energy panels trade diamonds, ads and
 * gold. Most tests set DataManager values right after start to reach a state, then read banner and
 * panel texts.
 */
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The menu, machines, settings, shop and energy.
    public class MenuTests
    {
        static int MachineLV(int id)
        {
            return Singleton<DataManager>.Instance.Get<int, int>(ValueType.MachineLV, id);
        }

        /// <summary>
        /// The short message tip where refusals and confirmations appear.
        /// </summary>
        static string Tip(GameHost host)
        {
            return host.Text("MessageTip/Text");
        }

        [Fact]
        public void Menu_buttons_close_the_menu_and_open_their_panel()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Play.Start();
            // Each row holds the menu entry to click, the panel that must then be shown, and the
            // button that closes it.
            string[][] buttons =
            {
                new[] { "Setting", "Setting", "Setting/Frame/Close" },
                new[] { "DayDraw", "Lottery", "LotteryFrame/CloseBtn" },
                new[] { "Tasks", "Task", "TaskFrame/Close" },
                new[] { "MachineEhance", "MachineEnhance", "MachineEnhance/CloseBtn" },
                new[] { "Shop", "Shop", "Shop/Frame/Close" },
            };
            foreach (string[] b in buttons)
            {
                host.Execute("click MenuBtn");
                host.Execute("click Menu/Frame/" + b[0]);
                Assert.False(host.Shown("Menu"), b[0]);
                Assert.True(host.Shown(b[1]), b[0]);
                host.Execute("click " + b[2]);
                Assert.False(host.Shown(b[1]), b[0]);
            }
            host.Execute("click MenuBtn");
            host.Execute("click Menu/Frame/Close");
            host.Execute("wait 1");

            Assert.False(host.Shown("Menu"));
            Assert.True(host.Shown("Main/StartBtn"));
            // The whole round must leave no exception text in Play.Log.
            Assert.DoesNotContain("Exception", Play.Log.ToString());
        }

        [Fact]
        public void Machine_upgrade_spends_a_chip_and_adds_a_claw()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Play.Start();
            Singleton<DataManager>.Instance.Set<int, int>(ValueType.MachineLV, 1, 2);
            Singleton<DataManager>.Instance.AddValue(ValueType.MachineChipsNum, 1);
            Singleton<DataManager>.Instance.dollkeylist.AddRange(new[] { 1, 2, 3, 101, 201 });
            host.Execute("click MenuBtn");
            host.Execute("click Frame/MachineEhance");
            Assert.Equal("5", host.Text("MachineEnhance/Earn/ClawsNum"));

            // From level 2 with one machine chip, the upgrade uses the chip, raises the level to 3
            // and the claw count from 5 to 6; the five doll keys read back as 5/5.
            host.Execute("click Frame/CenterBtn");

            Assert.Equal(3, MachineLV(1));
            Assert.Equal(0, (int)Singleton<DataManager>.Instance.Get(ValueType.MachineChipsNum));
            // For machine 1 the current machine key equals its level: 3 here and 7 in the unlock
            // test.
            Assert.Equal(3, MachineDataManager.Instance.GetCurMachineKey());
            Assert.Equal("6", host.Text("MachineEnhance/Earn/ClawsNum"));
            Assert.Equal("200%", host.Text("MachineEnhance/Earn/DollsEarn"));
            Assert.Equal("5/5", host.Text("LevelGrow/DollsCollect/ProgressBG/Text"));
        }

        [Fact]
        public void Machine_unlock_switches_the_skin_and_select_switches_it_back()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Play.Start();
            // At level 7 with a chip and nine doll keys, the panel opens on the next machine with
            // the unlock label instead of an upgrade.
            Singleton<DataManager>.Instance.Set<int, int>(ValueType.MachineLV, 1, 7);
            Singleton<DataManager>.Instance.AddValue(ValueType.MachineChipsNum, 1);
            Singleton<DataManager>.Instance.dollkeylist.AddRange(new[] { 1, 101, 102, 2, 201, 3, 301, 302, 4 });
            host.Execute("click MenuBtn");
            host.Execute("click Frame/MachineEhance");
            Assert.Equal("梦幻娃娃机", host.Text("MachineEnhance/Frame/NameBG/Text"));
            Assert.Equal("解锁", host.Text("Frame/CenterBtn/Text"));

            // Unlocking puts the second machine at level 1 and switches the machine sprite to
            // TopPic2 and the main buttons to MainBtn2.
            host.Execute("click Frame/CenterBtn");

            Assert.Equal(1, MachineLV(2));
            Assert.Equal("娃娃机更换成功！", Tip(host));
            Assert.Equal("Sprites/MachineTexture/TopPic2", GameObject.Find("Sprites/Machine").GetComponent<SpriteRenderer>().sprite.name);
            Assert.True(host.Shown("MainBtnRoot/MainBtn2"));

            host.Execute("click Frame/LeftBtn");
            Assert.Equal("萌宠娃娃机", host.Text("MachineEnhance/Frame/NameBG/Text"));
            // Selecting the first machine again sets CurMachineKey back to its key 7 and restores
            // TopPic1 and MainBtn1.
            host.Execute("click Frame/NameBG/Text/Select");

            Assert.Equal(7, (int)Singleton<DataManager>.Instance.Get(ValueType.CurMachineKey));
            Assert.Equal("Sprites/MachineTexture/TopPic1", GameObject.Find("Sprites/Machine").GetComponent<SpriteRenderer>().sprite.name);
            Assert.True(host.Shown("MainBtnRoot/MainBtn1"));
            Assert.False(host.Shown("MainBtnRoot/MainBtn2"));
        }

        [Fact]
        public void Machine_upgrade_unlock_and_select_are_refused_until_their_requirements_hold()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Play.Start();
            host.Execute("click MenuBtn");
            host.Execute("click Frame/MachineEhance");

            // A fresh start is at level 1 with no chip, so the upgrade is refused with a tip and
            // the level stays 1.
            host.Execute("click Frame/CenterBtn");
            Assert.Equal("未达到升级条件", Tip(host));
            Assert.Equal(1, MachineLV(1));

            // The next machine cannot be unlocked while the first is below its top level: the
            // centre button is hidden, and Select is refused, leaving CurMachineKey at 1.
            host.Execute("click Frame/RightBtn");
            Assert.Equal("上一个娃娃机未达到最高等级", host.Text("MachineEnhance/Frame/HighestLevel"));
            Assert.False(host.Shown("MachineEnhance/Frame/CenterBtn"));
            host.Execute("click Frame/NameBG/Text/Select");
            Assert.Equal("请先解锁该娃娃机", Tip(host));
            Assert.Equal(1, (int)Singleton<DataManager>.Instance.Get(ValueType.CurMachineKey));
        }

        public static string ToggleMusic(string data)
        {
            GameHost host = Play.Start(data);
            host.Execute("click MenuBtn");
            host.Execute("click Frame/Setting");
            // Button1 is the music toggle; after the click its Close child shows, while sound's
            // Button2 still shows Open.
            host.Execute("click Frame/Button1");
            SyviBex.AudioManager.Instance.ChangeMusicVolume(0.5f);
            string shown = host.Execute("show Setting/Frame");
            host.Execute("click Setting/Frame/Close");
            host.Execute("quit");
            return shown;
        }

        public static string ShowSettings(string data)
        {
            GameHost host = Play.Start(data);
            host.Execute("click MenuBtn");
            host.Execute("click Frame/Setting");
            // The panel tree followed by music mute, sound mute and music volume, joined with no
            // separator.
            return host.Execute("show Setting/Frame") + SyviBex.AudioManager.Instance.GetMusicMute() + SyviBex.AudioManager.Instance.GetSoundMute()
                + SyviBex.AudioManager.Instance.GetMusicVolume();
        }

        [Fact]
        public void Settings_music_off_is_kept_across_a_restart_and_sound_stays_on()
        {
            string data = Play.NewDataFolder();
            string before = (string)Sandbox.Run(typeof(MenuTests), nameof(ToggleMusic), data);
            string after = (string)Sandbox.Run(typeof(MenuTests), nameof(ShowSettings), data);

            string expected = "Frame\n  Close\n  Button1\n    Close\n  Button2\n    Open\n";
            // Line ends are normalised so the tree compares the same on any platform. After the
            // restart the text ends in TrueFalse0.5: music muted, sound on, volume kept at 0.5.
            Assert.Equal(expected, before.Replace("\r", ""));
            Assert.Equal(expected + "TrueFalse0.5", after.Replace("\r", ""));
        }

        [Fact]
        public void Shop_refuses_gold_without_diamonds_and_sells_it_for_four()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Play.Start();
            host.Execute("click MenuBtn");
            host.Execute("click Frame/Shop");

            // With no diamonds the purchase is refused and gold stays at the starting 500.
            host.Execute("click Gold1/Button");
            Assert.Equal("钻石数量不足", Tip(host));
            Assert.Equal("500", host.Text("Banner/Gold/Text"));

            Singleton<DataManager>.Instance.AddDiamond(5);
            host.Execute("click Gold1/Button");
            host.Execute("wait 0.1");

            // 5 diamonds less the 4 the gold costs leaves 1, and 500 gold plus the 500 bought
            // shows as 1.0K.
            Assert.Equal("1", host.Text("Banner/Diamond/Text"));
            Assert.Equal("1.0K", host.Text("Banner/Gold/Text"));
        }

        [Fact]
        public void Shop_free_diamonds_stop_after_the_daily_count()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Play.Start();
            // Four claims against the daily limit. At 5 diamonds per claim, as the banner test
            // also shows, 15 means three went through and the fourth was refused, leaving
            // ShopADTimes at 0.
            for (int i = 0; i < 4; i++)
            {
                host.Execute("click MenuBtn");
                host.Execute("click Frame/Shop");
                host.Execute("click FreeFrame/Button");
                host.Execute("wait 4");
                host.Execute("click Shop/Frame/Close");
            }

            Assert.Equal("15", host.Text("Banner/Diamond/Text"));
            Assert.Equal(0, (int)Singleton<TimeDataManager>.Instance.GetDailyData(ValueType.ShopADTimes));
        }

        [Fact]
        public void Energy_is_refused_without_diamonds_then_bought_by_ad_and_for_30_diamonds()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Play.Start();
            host.Execute("click Energy/Button");
            // Buying 20 energy costs 30 diamonds, so with none the purchase is refused and energy
            // stays at 30.
            host.Execute("click Frame/BuyPower20");
            Assert.Equal("钻石数量不足", Tip(host));
            Assert.Equal("30", host.Text("Banner/Energy/Text"));

            host.Execute("click Frame/WatchAD");
            host.Execute("wait 4");
            // The ad adds 5 energy, taking the banner to 35, above the 30 that recovery stops at.
            Assert.Equal("35", host.Text("Banner/Energy/Text"));
            Assert.False(host.Shown("BuyResource"));

            Singleton<DataManager>.Instance.AddValue(ValueType.Diamond, 30);
            host.Execute("click Energy/Button");
            Assert.Equal("4", host.Text("Frame/RemainingTimes"));
            host.Execute("click Frame/BuyPower20");
            host.Execute("wait 0.1");

            // With 30 diamonds added the purchase goes through: 35 + 20 = 55 energy and 30 - 30 =
            // 0 diamonds. The panel closes after each successful gain.
            Assert.Equal("55", host.Text("Banner/Energy/Text"));
            Assert.Equal("0", host.Text("Banner/Diamond/Text"));
            Assert.False(host.Shown("BuyResource"));
        }
    }
}
