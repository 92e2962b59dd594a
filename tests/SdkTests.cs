/*
 * Drives the game through a GameHost that takes text commands (click, wait, send, quit) and reads
 * UI text back, to check the debug buttons and the ad flow. Most tests call Sandbox.Enter first
 * and run their body only when it returns false. The two-session test instead passes one data
 * folder through Sandbox.Run, so the GM session, the delete session and a fresh start share one
 * save. Off the phone the reward comes from the game's own countdown panel. With the platform set
 * to Android, the test plays the SDK by sending event strings to SDKHandler.
 */
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The debug (GM) buttons of scene first, and the ads: the game's own AdverPanel off the phone, the phone SDK's
    // messages to SDKHandler (host command send) on it. The free diamonds of the shop are the ad's reward here.
    public class SdkTests
    {
        /// <summary>
        /// Opens the shop from the gold banner and presses its free-diamond button, which starts
        /// the rewarded ad every test here waits on.
        /// </summary>
        static void OpenShopAndWatchAd(GameHost host)
        {
            host.Execute("click Banner/Gold/Button");
            host.Execute("click Shop/Frame/FreeFrame/Button");
        }

        [Fact]
        public void AddChip_maxes_the_machines_gives_all_dolls_and_chips_and_skips_the_guides()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Play.Start();

            host.Execute("click AddChip");
            host.Execute("wait 0.5");

            // The checks read the singletons directly instead of the UI, so they cover machines,
            // dolls and chips that no screen shows at once.
            DataManager data = Singleton<DataManager>.Instance;
            JsonConfigManager config = Singleton<JsonConfigManager>.Instance;
            foreach (int id in config.m_machineIDList)
            {
                // Each machine in the config list must sit at its own configured maximum level,
                // not at one shared cap.
                Assert.Equal(config.GetMachineMaxLevelByID(id), data.Get<int, int>(ValueType.MachineLV, id));
            }
            // The doll count is the sum over all config lists, so every doll of every group must
            // have been added to the key list.
            Assert.Equal(config.DollsDic.Values.Sum(list => list.Count), data.dollkeylist.Count);
            // Chip indices run from 0 to the last chip id of the last claw, so the count is that
            // id plus one; a last id of 9 would mean indices 0 to 9, ten chips.
            int chips = config.m_clawsChipLVLastID[config.ClawsDic.Count - 1] + 1;
            Assert.All(Enumerable.Range(0, chips), i => Assert.Equal((int)ChipState.Unlock, data.Get<int>(ValueType.ChipState, i)));
            Assert.Equal((int)Play.AllGuides, Singleton<RalriDor.PlayerGuide>.Instance.GetFlag());
            // The three banner texts are joined with spaces, gold then diamonds then energy, so
            // one string shows the whole expected state.
            Assert.Equal("10.0M 100.0K 80", host.Text("Banner/Gold/Text") + " " + host.Text("Banner/Diamond/Text") + " " + host.Text("Banner/Energy/Text"));
        }

        /// <summary>
        /// First run of the delete test: it applies the debug grant to the given save folder, quits
        /// so the save is written, and returns the gold text.
        /// </summary>
        public static string GmSession(string data)
        {
            GameHost host = Play.Start(data);
            host.Execute("click AddChip");
            host.Execute("wait 0.5");
            host.Execute("quit");
            return host.Text("Banner/Gold/Text");
        }

        // Delete erases the save and quits the game (Application.Quit): the host takes no more commands.
        public static string DeleteSession(string data)
        {
            // The gold is read before Delete, because after the click the host accepts no further
            // commands.
            GameHost host = Play.Start(data);
            host.Execute("wait 0.5");
            string gold = host.Text("Banner/Gold/Text");
            // Execute returns null once the game has quit, and the ?? turns that into "quit" so
            // the result string shows the quit happened.
            string output = host.Execute("click Delete") ?? "quit";
            // The last field is whether config/user.json still exists, so "False" proves the save
            // file was removed.
            return gold + " " + output + " " + File.Exists(Path.Combine(data, "config", "user.json"));
        }

        [Fact]
        public void Delete_erases_the_save_and_quits_so_the_next_start_is_a_new_player()
        {
            string data = Play.NewDataFolder();
            // The GM session writes 10.0M gold into the folder's save.
            Assert.Equal("10.0M", (string)Sandbox.Run(typeof(SdkTests), nameof(GmSession), data));
            // The second session still sees 10.0M, which shows it loaded the save, before Delete
            // removes the file.
            Assert.Equal("10.0M quit False", (string)Sandbox.Run(typeof(SdkTests), nameof(DeleteSession), data));
            // A third start on the same folder shows new-player banner values, which proves
            // nothing of the save survived.
            Assert.Equal("500 0 30", (string)Sandbox.Run(typeof(StartTests), nameof(StartTests.NextSession), data));
        }

        [Fact]
        public void Off_the_phone_the_ad_is_AdverPanel_3_seconds_with_game_time_frozen_then_the_reward()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Play.Start();

            OpenShopAndWatchAd(host);
            // The countdown starts at 3, and time scale 0 shows game time is stopped while the
            // panel is up.
            Assert.Equal("3", host.Text("Adver/Count"));
            Assert.Equal(0f, Time.timeScale);
            host.Execute("wait 2.5");
            // At 2.5 seconds the countdown has not ended, so no diamonds have been paid yet.
            Assert.Equal("0", host.Text("Banner/Diamond/Text"));
            host.Execute("wait 1");

            // A null text means the countdown object is gone once the 3 seconds have passed.
            Assert.Null(host.Text("Adver/Count"));
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal("5", host.Text("Banner/Diamond/Text"));
            // The free button turns non-interactable after one reward, so it cannot be collected
            // twice in a row.
            Assert.StartsWith("click: Shop/Frame/FreeFrame/Button is not interactable", host.Execute("click Shop/Frame/FreeFrame/Button"));
        }

        [Fact]
        public void On_the_phone_the_reward_comes_when_the_SDK_reports_the_video_dismissed()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Play.Start(platform: RuntimePlatform.Android);

            OpenShopAndWatchAd(host);
            // On Android the button logs a request to the SDK instead of opening the panel, and
            // nothing is paid until an event comes back.
            Assert.Contains("ShowVideoAds(400003)", Play.Log.ToString());
            Assert.Equal("0", host.Text("Banner/Diamond/Text"));
            // The event string is a code and the ad id joined by underscores; code 3 with the same
            // id is the one that pays the 5 diamonds.
            host.Execute("send SDKHandler OnVideoAdsEvent 3_400003");
            host.Execute("wait 0.5");

            Assert.Equal("5", host.Text("Banner/Diamond/Text"));
            Assert.Contains("report ShowAdv FreeDiamond Success", Play.Log.ToString());
        }

        [Fact]
        public void A_cancelled_or_failed_video_drops_the_reward_and_is_reported()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Play.Start(platform: RuntimePlatform.Android);

            OpenShopAndWatchAd(host);
            // A 2 before the 3 cancels the reward, so the following 3 pays nothing.
            host.Execute("send SDKHandler OnVideoAdsEvent 2_400003");
            host.Execute("send SDKHandler OnVideoAdsEvent 3_400003");
            host.Execute("click Shop/Frame/FreeFrame/Button");
            // A 4 carries a message after a second underscore, and that message shows up in the
            // logged Invalid report.
            host.Execute("send SDKHandler OnVideoAdsEvent 4_400003_no fill");
            host.Execute("send SDKHandler OnVideoAdsEvent 3_400003");
            host.Execute("wait 0.5");

            // Neither attempt paid anything, even though each one ended with a 3.
            Assert.Equal("0", host.Text("Banner/Diamond/Text"));
            Assert.Contains("report ShowAdv FreeDiamond Cancel", Play.Log.ToString());
            Assert.Contains("report ShowAdv FreeDiamond Invalid no fill", Play.Log.ToString());
        }

        [Fact]
        public void Banner_and_interstitial_ad_events_show_a_toast()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Play.Start(platform: RuntimePlatform.Android);

            // Banner events show a toast in MessageTip. The two-second wait clears it before the
            // interstitial event, so each check reads its own toast.
            host.Execute("send SDKHandler OnBannerAdsEvent 1");
            Assert.Equal("Banner广告被显示了", host.Text("MessageTip/Text"));
            host.Execute("wait 2");
            host.Execute("send SDKHandler OnInteractionAdsEvent 4");
            Assert.Equal("Interaction广告出错了", host.Text("MessageTip/Text"));
        }
    }
}
