/*
 * Drives the claw tray with synthetic mouse input at pixel positions worked out from
 * ItemsManager's slot layout, then checks the outcome through the managers' own state. Tray lists
 * slot levels 0 to 9, Hands lists the levels of the claws in the machine, and Gold reads the money
 * value, so each test can compare the tray, the machine and the wallet after a drag.
 * Play.PastTutorial gives a player with five level-1 claws in slots 0 to 4, as the asserts show,
 * and Returning gives a saved player with all guides done at a chosen level. Each Drag ends with a
 * one-second wait, so animations and pop-ups have settled before the next step.
 */
using System;
using System.Linq;
using Host;
using RalriDor;
using Xunit;

namespace Tests
{
    // The claw tray: buy, merge and swap, unlock reward, sell, enhance, try the top claw.
    public class TrayTests
    {
        /// <summary>
        /// Pixel position of the sell bin, in the same "x y" form that At returns.
        /// </summary>
        const string SellBin = "630 240";

        // The main panel reads the UpgradeClaw guide (EnhanceBtn open or locked) when it is built: a saved player.
        static GameHost Returning(int level)
        {
            return Play.Start(Play.Saved(level, Play.AllGuides));
        }

        // Screen pixel of tray slot i (0-4 row 1, 5-9 row 2).
        static string At(int slot)
        {
            // Slots 0 to 4 use the first row's origin and offset and slots 5 to 9 the second's.
            // Slot 7 gives column 2 of the second row.
            int col = slot % ItemsManager.RowItemCount;
            float x = slot < ItemsManager.RowItemCount ? ItemsManager.Item1OrigineX + ItemsManager.Item1OffsetX * col : ItemsManager.Item2OrigineX + ItemsManager.Item2OffsetX * col;
            float y = slot < ItemsManager.RowItemCount ? ItemsManager.Item1OrigineY : ItemsManager.Item2OrigineY;
            // Positions are scaled by 100 and shifted to a centre of (360, 640) to turn world
            // units into the pixel coordinates the mouse commands take.
            return Math.Round(x * 100 + 360) + " " + Math.Round(y * 100 + 640);
        }

        static void Drag(GameHost host, string from, string to)
        {
            // Down, move and up are sent as separate commands, so the drag handlers see a full
            // press-move-release sequence.
            host.Execute("mouse down " + from);
            host.Execute("mouse move " + to);
            host.Execute("mouse up " + to);
            host.Execute("wait 1");
        }

        // A merge that needs no confirmation; a new top level's UnlockReward is declined.
        static void Merge(GameHost host, int from, int to)
        {
            Drag(host, At(from), At(to));
            host.Execute("click NormalRewardBtn");
        }

        // Claw levels by slot 0-9, 0 = empty.
        static string Tray()
        {
            var items = Singleton<ItemsManager>.Instance.GetAllItem();
            // First throws if a slot has no item, so this assumes the manager keeps an entry for
            // every slot, with level 0 for an empty one.
            return string.Join(" ", Enumerable.Range(0, ItemsManager.ItemCount).Select(i => items.First(x => x.GetIndex() == i).GetLevel()));
        }

        // Levels of the claws in the machine, highest first.
        static string Hands()
        {
            // Sorting makes the result independent of the order of the hands, so only the levels
            // are compared.
            return string.Join(" ", MonoSingleton<DollManager>.Instance.GetAllHands().Select(h => h.GetLevel()).OrderByDescending(l => l));
        }

        static BigValue Gold()
        {
            return Singleton<DataManager>.Instance.Get(BigValueType.Money);
        }

        [Fact]
        public void Buy_costs_the_price_shown_and_fills_the_first_free_slot()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Play.PastTutorial();
            host.Execute("click AddMoneyBtn");
            BigValue before = Gold();

            host.Execute("click BuyBtn");
            // Moving the first bought claw from slot 5 to 9 frees slot 5, and the second purchase
            // then lands there.
            Drag(host, At(5), At(9));
            host.Execute("click BuyBtn");

            Assert.Equal("500", host.Text("BuyMoney"));
            // Two purchases at 500 each take 1000, and the price shown stays 500 after both.
            Assert.Equal(before - 1000, Gold());
            Assert.Equal("1 1 1 1 1 1 0 0 0 1", Tray());
        }

        [Fact]
        public void Buy_is_refused_in_the_cat_bubble_when_gold_is_short_or_the_tray_is_full()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Play.PastTutorial();
            host.Execute("click BuyBtn");
            // The starting 500 gold pays for one claw, so the second click is refused.
            host.Execute("click BuyBtn");
            Assert.Equal("金币不足，无法抽取勾爪", host.Text("CatBubble/Text"));
            Assert.Equal("1 1 1 1 1 1 0 0 0 0", Tray());

            host.Execute("click AddMoneyBtn");
            // Four more purchases fill slots 6 to 9, and the tray is then full.
            for (int i = 0; i < 4; i++) host.Execute("click BuyBtn");
            BigValue full = Gold();
            host.Execute("click BuyBtn");

            Assert.Equal("勾爪太多，请先合成以释放空间", host.Text("CatBubble/Text"));
            // A purchase refused because the tray is full takes no gold.
            Assert.Equal(full, Gold());
        }

        [Fact]
        public void Two_claws_of_one_level_merge_into_a_new_top_level_and_the_machine_follows()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Play.PastTutorial();
            host.Execute("click BuyBtn");
            // At the start all five claws in the machine are level 1.
            Assert.Equal("1 1 1 1 1", Hands());

            Drag(host, At(5), At(0));

            // The claw dropped from slot 5 merges into slot 0 and leaves slot 5 empty.
            Assert.Equal("2 1 1 1 1 0 0 0 0 0", Tray());
            Assert.Equal("2 1 1 1 1", Hands());
            // A level-2 claw is new, so the UnlockReward panel opens for level 2.
            Assert.Equal("2", host.Text("UnlockReward/Reward/LV"));
        }

        [Fact]
        public void A_merge_down_to_fewer_claws_than_the_machine_fields_asks_first()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Play.PastTutorial();

            // With only five claws, merging two would leave four, fewer than the machine fields,
            // so a confirmation appears first.
            Drag(host, At(1), At(0));
            Assert.StartsWith("本次合成后，勾爪数量少于可出战数量", host.Text("MessageBox/ShowFrame/Desc"));
            host.Execute("click ShowFrame/CancelBtn");
            Assert.Equal("1 1 1 1 1 0 0 0 0 0", Tray());

            Drag(host, At(1), At(0));
            host.Execute("click ShowFrame/ConfirmBtn");
            host.Execute("wait 1");
            // After confirming, slot 1 is empty and the machine holds four claws.
            Assert.Equal("2 0 1 1 1 0 0 0 0 0", Tray());
            Assert.Equal("2 1 1 1", Hands());
        }

        [Fact]
        public void Claws_of_different_levels_swap_slots()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Play.PastTutorial();
            host.Execute("click BuyBtn");
            Merge(host, 5, 0);

            // A level-2 claw dropped on a level-1 claw swaps the two; it does not merge.
            Drag(host, At(0), At(3));

            Assert.Equal("1 1 1 2 1 0 0 0 0 0", Tray());
            Assert.Equal("2 1 1 1 1", Hands());
        }

        [Fact]
        public void The_unlock_reward_ad_gives_level_times_5_diamonds()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Play.PastTutorial();
            host.Execute("click BuyBtn");
            Drag(host, At(5), At(0));

            // The doubled reward plays the 3-second ad panel, which the 3.5-second wait covers,
            // and the level-2 claw pays 2 × 5 = 10 diamonds.
            host.Execute("click DoubleRewardBtn");
            host.Execute("wait 3.5");

            Assert.Equal("10", host.Text("Banner/Diamond/Text"));
            Assert.False(host.Shown("UnlockReward"));
        }

        [Fact]
        public void A_claw_dropped_on_the_sell_bin_pays_level_times_200_gold()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Play.PastTutorial();
            host.Execute("click AddMoneyBtn");
            // After the merges below, slot 0 holds level 3, and the drag from 7 to 2 makes a level
            // 2 in slot 2. That drag leaves four claws, which is why it needs a confirmation.
            for (int i = 0; i < 3; i++) host.Execute("click BuyBtn");
            Merge(host, 5, 0);
            Merge(host, 6, 1);
            Merge(host, 1, 0);
            Drag(host, At(7), At(2));
            host.Execute("click ShowFrame/ConfirmBtn");
            host.Execute("wait 1");
            BigValue before = Gold();

            Drag(host, At(2), SellBin);
            // a tap elsewhere before Confirm (on a phone, the tap on Confirm itself) is another mouse-up
            host.Execute("mouse down 360 640");
            host.Execute("mouse up 360 640");
            host.Execute("click ShowFrame/ConfirmBtn");

            // The level-2 claw in slot 2 sells for 2 × 200 = 400 gold.
            Assert.Equal(before + 400, Gold());
            Assert.Equal("3 0 0 1 1 0 0 0 0 0", Tray());
            Assert.Equal("3 1 1", Hands());
        }

        [Fact]
        public void The_top_level_claw_cannot_be_sold()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Play.PastTutorial();
            host.Execute("click BuyBtn");
            Merge(host, 5, 0);

            Drag(host, At(0), SellBin);
            // Confirm is pressed anyway, and the tray and the gold stay unchanged.
            host.Execute("click ShowFrame/ConfirmBtn");

            Assert.Equal("无法出售最高等级的勾爪", host.Text("RubbishBinBubble/Text"));
            Assert.Equal("2 1 1 1 1 0 0 0 0 0", Tray());
            // The single purchase spent all 500 starting gold, so the gold shown stays 0.
            Assert.Equal("0", host.Text("Banner/Gold/Text"));
        }

        [Fact]
        public void Enhancing_with_all_chips_raises_the_claw_level_and_the_claws_move_faster()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Returning(1);
            // what a piece doll, an egg or the task chest gives
            Singleton<EnhanceManager>.Instance.GetChip();
            Singleton<EnhanceManager>.Instance.GetChip();

            host.Execute("click EnhanceBtn");
            // The two chips just granted make the first claw's counter show 2/2.
            Assert.Equal("2/2", host.Text("EnhanceSelect/Brand/Brand1/Text"));
            host.Execute("click Claw1");
            host.Execute("click Enhance/EnhanceBtn");
            // Enhancing with all chips raises the stored enhance level from 0 to 1.
            Assert.Equal(1, (int)Singleton<DataManager>.Instance.Get(ValueType.ClawsEnhanceLV));

            host.Execute("click Enhance/CloseBtn");
            host.Execute("click EnhanceSelect/Close");
            host.Execute("click StartBtn");
            host.Execute("wait 2");
            // Holding the mouse down starts the claws moving, and two position samples 0.1 s apart
            // give each hand's distance.
            host.Execute("mouse down 60 900");
            float[] x0 = MonoSingleton<DollManager>.Instance.GetAllHands().Select(h => h.transform.position.x).ToArray();
            host.Execute("wait 0.1");
            float[] x1 = MonoSingleton<DollManager>.Instance.GetAllHands().Select(h => h.transform.position.x).ToArray();
            // moveSpeed of ClawsEnhance level 1 is 3.5 units/s (level 0: 3.0): 3 frames of 1/30 s
            Assert.Equal(0.35, x0.Zip(x1, (a, b) => Math.Abs(a - b)).Max(), 3);
        }

        [Fact]
        public void Enhancing_without_all_chips_shows_the_tip_and_keeps_the_level()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Returning(1);
            Singleton<EnhanceManager>.Instance.GetChip();

            host.Execute("click EnhanceBtn");
            host.Execute("click Claw1");
            host.Execute("click Enhance/EnhanceBtn");

            Assert.Equal("拼图不足", host.Text("MessageTip/Text"));
            // One chip of two is not enough, so the level stays 0.
            Assert.Equal(0, (int)Singleton<DataManager>.Instance.Get(ValueType.ClawsEnhanceLV));
        }

        [Fact]
        public void The_chip_pop_up_at_the_top_enhance_level_opens_the_top_level_page()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Play.Start();
            // the debug routine enhances the claws to the top level and leaves the pop-up up
            host.Execute("click AddChip");

            // The pop-up's button opens the enhance page on the top-level claw.
            host.Execute("click TipsList/GetClawChip/Button");

            Assert.Equal("彩虹爪", host.Text("Enhance/Frame/ClawName"));
        }

        /// <summary>
        /// Plays rounds until the start button is back, at most 12 passes of 10 seconds each,
        /// clicking the end-of-round confirm and award buttons on each pass.
        /// </summary>
        static void Round(GameHost host)
        {
            host.Execute("click StartBtn");
            for (int i = 0; i < 12 && !host.Shown("Main/StartBtn"); i++)
            {
                host.Execute("wait 10");
                host.Execute("click ComfirmBtn");
                host.Execute("click NormalAwardBtn");
            }
        }

        [Fact]
        public void After_two_rounds_past_level_6_the_ad_lends_the_top_claw_for_the_next_round()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Returning(7);
            host.Execute("click EnhanceBtn");
            // Before any rounds have been played, the ad offer for the top claw is hidden.
            Assert.False(host.Shown("EnhanceSelect/AdsButton"));
            host.Execute("click EnhanceSelect/Close");

            Round(host);
            Round(host);
            host.Execute("click EnhanceBtn");
            host.Execute("click EnhanceSelect/AdsButton");
            host.Execute("wait 3.5");

            // After the ad, the highest claw level in play is 5.
            Assert.Equal(5, DaldeTro.CommonMethod.GetMaxLevelClaw());
            Assert.True(host.Shown("EnhanceSelect/AdsBrand"));
            host.Execute("click EnhanceSelect/Close");
            host.Execute("click StartBtn");
            host.Execute("wait 1.5");
            // The counter is read after the borrowed claw's round has started.
            Assert.Equal(2, (int)Singleton<DataManager>.Instance.Get(ValueType.AdsTryClaw));
        }
    }
}
