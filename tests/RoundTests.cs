/*
 * Plays whole claw-machine rounds through host commands, each test in its own sandbox with a
 * player past at least the basic tutorial. Sweep and LoseRound hold the simulated finger on the
 * machine while time passes in steps, polling for a panel to show. The tests then read the panels,
 * DataManager's money and power, the claws, and the board's height, which Board takes from the
 * Down object. Gold is checked against a start of 500, and the level against a start of 1.
 */
using System.Collections.Generic;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
    // A round of the claw machine: start, catch, win or lose, relive, settle.
    public class RoundTests
    {
        [Fact]
        public void StartBtn_costs_power_and_a_caught_doll_adds_its_gold()
        {
            if (Sandbox.Enter(this)) return;
            // PastTutorial stops the start from resetting gold and energy, so 500 gold is a known
            // base.
            GameHost host = Play.PastTutorial();

            host.Execute("click StartBtn");
            host.Execute("wait 1.5");
            // Starting a round costs power: the banner reads 25 once the round has begun.
            Assert.Equal("25", host.Text("Banner/Energy/Text"));
            Assert.Contains("Doll_", host.Execute("show Dolls"));

            // The loop polls for up to 300 × 0.1 = 30 seconds for the first catch's flying text.
            for (int i = 0; i < 300 && !host.Shown("FlyText"); i++)
            {
                host.Execute("wait 0.1");
            }
            string fly = host.Text("FlyText/Text");
            int gold = (int)Singleton<DataManager>.Instance.Get(BigValueType.Money).m_innerValue;
            // One caught doll adds 1 to 100 gold over the 500 start, and the flying text shows
            // that gain with a plus sign. For example, 537 gold shows +37.
            Assert.InRange(gold, 501, 600);
            Assert.Equal("+" + (gold - 500), fly);
        }

        // The new dolls' show panels are never closed: they must not hold the round up.
        [Fact]
        public void Catching_every_doll_wins_and_Settle_leads_back_to_the_main_screen()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Play.PastTutorial();

            host.Execute("click StartBtn");
            // Ninety seconds of sweeping must catch everything. Seeing all three watched paths
            // means the new-doll panel and both warnings showed meanwhile.
            HashSet<string> seen = Sweep(host, "Settle", 90f, "RareDollShow", "Warning/Bo2", "Warning/Bo3");

            Assert.Equal(3, seen.Count);
            Assert.True(host.Shown("Settle/Result/Win"));
            // The settle panel's earned text may be rounded, so it is compared with the gain over
            // 500 within 1.01.
            Assert.Equal(Gold() - 500, int.Parse(host.Text("Settle/GoldEarn/Earn")), 1.01);
            Assert.Contains("Doll_", host.Execute("show Settle/Dolls/DollsList"));
            Assert.Equal(30, (int)Singleton<DataManager>.Instance.Get(ValueType.Power));

            // The normal award, then the new-doll panel's confirm, lead back to the main screen at
            // level 2.
            host.Execute("click NormalAwardBtn");
            host.Execute("click RareDollShow/ComfirmBtn");
            host.Execute("wait 1");
            Assert.False(host.Shown("Settle"));
            Assert.True(host.Shown("Main/StartBtn"));
            Assert.Equal("2", host.Text("Main/Level/CurrentLevel/Text"));
        }

        [Fact]
        public void ReliveBtn_lowers_the_board_and_the_round_goes_on()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = LoseRound(Play.PastTutorial());
            // This is the board's height as the lost round left it, risen up to the dead line.
            float raised = Board();

            // Relive first shows the Adver panel. After 4 seconds the board must be more than 2
            // units lower and the round running, with neither Relive nor Settle shown.
            host.Execute("click ReliveBtn");
            Assert.True(host.Shown("Adver"));
            host.Execute("wait 4");

            Assert.False(host.Shown("Relive"));
            Assert.False(host.Shown("Settle"));
            Assert.True(Board() < raised - 2f);
            Assert.Equal(GameState.Running, MonoSingleton<GameFrameWork>.Instance.GetGameState());
        }

        [Fact]
        public void Letting_the_relive_count_run_out_settles_a_loss()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = LoseRound(Play.PastTutorial());

            Assert.Equal("3", host.Text("Relive/Timer"));
            // Waiting 3.5 seconds outlasts the count of 3.
            host.Execute("wait 3.5");

            Assert.True(host.Shown("Settle/Result/Lose"));
            host.Execute("click NormalAwardBtn");
            host.Execute("wait 1");
            // A loss keeps the player at level 1 and leaves power at the 25 left after starting.
            Assert.Equal("1", host.Text("Main/Level/CurrentLevel/Text"));
            Assert.Equal("25", host.Text("Banner/Energy/Text"));
        }

        // The speed-down item holds the board at its start; clearing a wave meanwhile must not keep it down for the round.
        [Fact]
        public void A_wave_cleared_before_the_board_rose_lets_it_rise_in_the_next_wave()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Play.PastTutorial();
            host.Execute("click StartBtn");
            host.Execute("wait 1");
            // The buff is added a second into the round, so the start height is read while the
            // item holds the board.
            BuffManager.Instance.AddBuff(BuffType.DollSpeedDown);
            float start = Board();

            // Sweeps until the second-wave warning shows, for at most 15 seconds, during which the
            // board must not have moved.
            Sweep(host, "Warning/Bo2", 15f);
            Assert.True(host.Shown("Warning/Bo2"));
            Assert.Equal(start, Board());
            host.Execute("wait 5");

            // Five seconds into the next wave, the board must have risen by more than 0.2.
            Assert.True(Board() > start + 0.2f);
        }

        [Fact]
        public void StartBtn_with_too_little_power_opens_BuyResource_instead()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Play.PastTutorial();
            // Starting drops power from 30 to 25, so 4 is short of the cost: the buy panel opens
            // and no dolls are made.
            Singleton<DataManager>.Instance.SetValue(ValueType.Power, 4);

            host.Execute("click StartBtn");
            host.Execute("wait 2");

            Assert.True(host.Shown("BuyResource"));
            Assert.False(MonoSingleton<GameFrameWork>.Instance.IsPlaying());
            Assert.DoesNotContain("Doll_", host.Execute("show Dolls"));
        }

        [Fact]
        public void CriticalAwardBtn_triples_the_rounds_gold_after_the_ad()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Play.PastTutorial();
            host.Execute("click StartBtn");
            Sweep(host, "Settle", 90f);
            // earned is the round's total doll gold, already counted once in gold. Tripling adds
            // it twice more, and the check uses 6 decimal places.
            double earned = MonoSingleton<DollManager>.Instance.GetTotalGold().m_innerValue, gold = Gold();
            Assert.True(host.Shown("Settle/Result/Win"));

            host.Execute("click CriticalAwardBtn");
            host.Execute("wait 3.5");

            Assert.Equal(gold + 2 * earned, Gold(), 6);
            Assert.False(host.Shown("Settle"));
            Assert.True(host.Shown("Main/StartBtn"));
        }

        [Fact]
        public void CriticalAwardBtn_with_full_reward_energy_multiplies_the_gold_in_RandReward()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Play.PastTutorial();
            // Set one short of the critical interval, so this round's settle fills the reward
            // energy and the critical button leads to RandReward.
            Singleton<DataManager>.Instance.SetValue(ValueType.RewardEnergy, CommonValues.s_iCriticalSettleInterval - 1);
            host.Execute("click StartBtn");
            Sweep(host, "Settle", 90f);
            double earned = MonoSingleton<DollManager>.Instance.GetTotalGold().m_innerValue, gold = Gold();

            host.Execute("click CriticalAwardBtn");
            host.Execute("wait 3.2");

            Assert.True(host.Shown("RandReward"));
            // The multiplier is recovered from the gain. A gain of 7 × earned gives 7, and it must
            // lie between 5 and 9. The energy then resets to 0.
            double times = System.Math.Round((Gold() - gold) / earned);
            Assert.InRange(times, 5, 9);
            Assert.Equal(gold + times * earned, Gold(), 6);
            Assert.Equal(0, (int)Singleton<DataManager>.Instance.Get(ValueType.RewardEnergy));
            host.Execute("wait 3");
            Assert.False(host.Shown("RandReward"));
        }

        // A claw far weaker than the doll (level 1 against level 40's HP) drops it at once where it grabbed it: on
        // the board, not under it.
        [Fact]
        public void A_doll_too_strong_for_the_claw_falls_back_onto_the_board()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Play.Start();
            Singleton<RalriDor.PlayerGuide>.Instance.FinishGuide(Play.AllGuides);
            // This pits level-40 dolls against an unenhanced claw. After 8 seconds, every child of
            // Dolls must sit above the board's height.
            Singleton<DataManager>.Instance.SetValue(ValueType.Level, 40);

            host.Execute("click StartBtn");
            host.Execute("wait 8");

            Transform dolls = GameObject.Find("Dolls").transform;
            Assert.True(dolls.childCount > 0);
            for (int i = 0; i < dolls.childCount; i++)
            {
                Assert.True(dolls.GetChild(i).position.y > Board(), "doll under the board");
            }
        }

        // With 8 claws at home 0.41 apart, aiming at x -1.3 puts the last one at 2.9, past the side wall.
        [Fact]
        public void Claws_spread_past_the_walls_by_the_drag_come_back_up()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Play.PastTutorial();
            MachineDataManager machines = Singleton<MachineDataManager>.Instance;
            // Six enhances of machine 1, a second machine with four, and three type-1 items give
            // the eight claws that the assert counts.
            for (int i = 0; i < 6; i++)
            {
                machines.EhanceMachine(1);
            }
            machines.UnlockMachine(2);
            for (int i = 0; i < 4; i++)
            {
                machines.EhanceMachine(2);
            }
            for (int i = 0; i < 3; i++)
            {
                Singleton<ItemsManager>.Instance.AddItem(1, RalriDor.CriticalType.None);
            }

            host.Execute("click StartBtn");
            host.Execute("wait 1.5");
            // The finger is held at x 230 without moving. Six seconds let the claws spread, and
            // any claw that left the walls must come back up.
            host.Execute("mouse down 230 900");
            host.Execute("wait 6");

            List<Hand> hands = MonoSingleton<DollManager>.Instance.GetAllHands();
            Assert.Equal(8, hands.Count);
            Assert.True(hands[7].transform.position.x > 2.8f);
            foreach (Hand hand in hands)
            {
                Assert.True(hand.transform.position.y > Board(), "claw fell through");
            }
        }

        // The level strip shows the next level's row: the table must go past every level a player reaches.
        [Fact]
        public void A_player_at_level_40_boots_to_the_level_strip()
        {
            // The state is saved in one sandbox and read in another, so level 40 and the finished
            // guides must come back from the data folder.
            string data = Play.Saved(40, Play.AllGuides);
            Assert.Equal("41", (string)Sandbox.Run(typeof(RoundTests), nameof(NextLevelShown), data));
        }

        public static string NextLevelShown(string data)
        {
            GameHost host = Play.Start(data);
            return host.Text("Main/Level/NextLevel/Text");
        }

        // Starts a round with the finger held at the machine's right edge from the start (moved to and fro by a
        // pixel: the drag is seen only when it moves): the claws crowd there, the dolls (they fall at x -1.32 ...
        // 0.84 from the left) ride the board up to the dead line. Returns when the Relive panel shows.
        static GameHost LoseRound(GameHost host)
        {
            host.Execute("click StartBtn");
            host.Execute("wait 0.9");
            // x 545 is the machine's right edge. The one-pixel to-and-fro makes the held finger
            // register as a drag.
            host.Execute("mouse down 545 900");
            for (int i = 0; i < 5; i++)
            {
                host.Execute("mouse move 544 900");
                host.Execute("mouse move 545 900");
            }
            // At most 400 steps of 0.1 seconds, which is 40 seconds. Each step confirms any
            // new-doll panel so it cannot stall the round.
            for (int i = 0; i < 400 && !host.Shown("Relive"); i++)
            {
                host.Execute("click RareDollShow/ComfirmBtn");
                host.Execute("wait 0.1");
            }
            Assert.True(host.Shown("Relive"));
            return host;
        }

        // Drags the finger to and fro over the machine until `until` shows or the time is up; returns which of
        // `watch` showed meanwhile.
        static HashSet<string> Sweep(GameHost host, string until, float seconds, params string[] watch)
        {
            // Eight x positions step by 54 pixels from 228 to 444 and back. k indexes them
            // cyclically, so the finger ping-pongs across the machine.
            int[] xs = { 228, 282, 336, 390, 444, 390, 336, 282 };
            HashSet<string> seen = new HashSet<string>();
            host.Execute("mouse down 228 900");
            // Each pass waits 0.6 seconds, so the loop stops after seconds / 0.6 passes; 90
            // seconds allow 150. until is checked before each move.
            for (int k = 0; k * 0.6f < seconds && !host.Shown(until); k++)
            {
                host.Execute("mouse move " + xs[k % xs.Length] + " 900");
                host.Execute("wait 0.6");
                foreach (string path in watch)
                {
                    if (host.Shown(path))
                    {
                        seen.Add(path);
                    }
                }
            }
            // The finger is released however the loop ended.
            host.Execute("mouse up 282 900");
            return seen;
        }

        static double Gold()
        {
            return Singleton<DataManager>.Instance.Get(BigValueType.Money).m_innerValue;
        }

        static float Board()
        {
            // A doll or claw whose world y is below this has fallen through the board.
            return GameObject.Find("Down").transform.position.y;
        }
    }
}
