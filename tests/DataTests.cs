/*
 * Tests the persistence and timing layer. A save written in one sandboxed session is loaded in a
 * fresh session from the same data folder. The JSON config tables are checked for the indexes the
 * game builds from them, and the game and UI timer managers are checked for pausing and
 * self-removal. SaveSession and LoadSession are public static so Sandbox.Run can call them by
 * name; the other three tests call Sandbox.Enter first and run their body only when it returns
 * false.
 */
using System;
using System.IO;
using DaldeTro;
using Host;
using RalriDor;
using Xunit;

namespace Tests
{
    // Save file, config tables and timers: what the rest of the game rests on.
    public class DataTests
    {
        /// <summary>
        /// A fixed UTC time, so the loaded m_nextEggTime can be compared for exact equality.
        /// </summary>
        static readonly DateTime s_eggTime = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);

        public static void SaveSession(string data)
        {
            Play.PastTutorial(data);
            DataManager dm = Singleton<DataManager>.Instance;
            dm.SetValue(ValueType.Diamond, 42);
            dm.SetBigValue(BigValueType.Money, new BigValue(1.5e9));
            dm.Set<int>(ValueType.ChipState, 3, (int)ChipState.Unlock);
            dm.Set<int, int>(ValueType.MachineLV, 2, 4);
            dm.dollkeylist.Add(101);
            dm.m_nextEggTime = s_eggTime;
            Singleton<ItemsManager>.Instance.AddItem(3, CriticalType.None);
            dm.Save();
        }

        public static string LoadSession(string data)
        {
            Play.Start(data);
            DataManager dm = Singleton<DataManager>.Instance;
            // The expected "42 1.5B 2 4 True True 3 6" traces the save: 1.5e9 prints as 1.5B, chip
            // slot 3 reads back as (int)ChipState.Unlock, machine 2 is at level 4, and the item
            // added at level 3 is the highest level.
            return string.Join(" ", (int)dm.Get(ValueType.Diamond), dm.Get(BigValueType.Money).ToIntString(), dm.Get<int>(ValueType.ChipState, 3),
                dm.Get<int, int>(ValueType.MachineLV, 2), dm.dollkeylist.Contains(101), dm.m_nextEggTime == s_eggTime,
                Singleton<ItemsManager>.Instance.GetMaxLevel(), Singleton<ItemsManager>.Instance.GetVaildItem().Count);
        }

        [Fact]
        public void A_save_written_by_DataManager_reads_back_with_Load()
        {
            string data = Play.NewDataFolder();
            Sandbox.Run(typeof(DataTests), nameof(SaveSession), data);
            Assert.Equal("42 1.5B 2 4 True True 3 6", (string)Sandbox.Run(typeof(DataTests), nameof(LoadSession), data));
        }

        [Fact]
        public void Config_tables_load_and_index_as_the_game_reads_them()
        {
            if (Sandbox.Enter(this)) return;
            Play.Start();
            JsonConfigManager cfg = Singleton<JsonConfigManager>.Instance;

            Assert.Equal(6, cfg.ClawsDic.Count);
            // The chip ID table is a running sum: entry 0 is -1 and each next entry adds that
            // claw's chipNum, so with a chipNum of 5 entry 1 would be 4.
            Assert.Equal(-1, cfg.m_clawsChipLVLastID[0]);
            Assert.Equal(cfg.m_clawsChipLVLastID[0] + cfg.ClawsDic[1].chipNum, cfg.m_clawsChipLVLastID[1]);
            Assert.Equal(new[] { 1, 2 }, cfg.m_machineIDList.ToArray());
            Assert.Equal(101, cfg.GetKeyFromID(1, 1));
            Assert.Equal(1, cfg.getPrefabByDollKey(101).dollNum);
            Assert.Equal(1, ConfigFinder<levelItem>.Find(5).isboss);
            Assert.Equal(0, ConfigFinder<levelItem>.Find(4).isboss);
            Assert.Equal(5u, ConfigFinder<levelItem>.Find(5).key);
            Assert.Null(ConfigFinder<levelItem>.Find(100000));
        }

        [Fact]
        public void Game_timers_wait_while_the_game_is_paused_and_UI_timers_do_not()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Play.Start();
            int game = 0, ui = 0;
            InnerTimerHelper.AddTimer(Singleton<GameTimerManager>.Instance, 500, seq => game++, this);
            InnerTimerHelper.AddTimer(Singleton<TimerManager>.Instance, 500, seq => ui++, this);

            MonoSingleton<GameFrameWork>.Instance.SetGamePause(true);
            host.Execute("wait 1");
            // In the paused second only the UI timer fired, and only once, so this AddTimer
            // overload does not repeat. After unpausing, the game timer still needs its full 500
            // ms.
            Assert.Equal((0, 1), (game, ui));

            MonoSingleton<GameFrameWork>.Instance.SetGamePause(false);
            host.Execute("wait 1");
            Assert.Equal((1, 1), (game, ui));
        }

        [Fact]
        public void A_looping_timer_that_removes_itself_in_its_callback_stops()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Play.Start();
            int runs = 0, seq = 0;
            // seq is captured by the lambda and assigned when AddTimer returns, before the first
            // 100 ms tick, so the callback removes the right timer. Left running, the -1 loop
            // would fire about ten times in the one-second wait.
            seq = InnerTimerHelper.AddTimer(Singleton<TimerManager>.Instance, 100, -1, s =>
            {
                runs++;
                InnerTimerHelper.RemoveTimer(Singleton<TimerManager>.Instance, ref seq);
            }, this);

            host.Execute("wait 1");
            Assert.Equal(1, runs);
        }
    }
}
