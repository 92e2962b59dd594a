/*
 * Checks start-up and saving: a new player's first screen, values kept across quit and restart,
 * and recovery from a broken save file. The session methods are static and return the banner
 * string, so another test class can pass a data folder to Sandbox.Run and chain sessions over one
 * save. NextSession is shared in this way with the delete test in SdkTests.
 */
using System.IO;
using Host;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void A_new_player_boots_to_the_main_screen()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Play.Start();

            // These are the new-player starting values: energy, gold, diamonds, the level pair and
            // the buy price.
            Assert.Equal("30", host.Text("Banner/Energy/Text"));
            Assert.Equal("500", host.Text("Banner/Gold/Text"));
            Assert.Equal("0", host.Text("Banner/Diamond/Text"));
            Assert.Equal("1", host.Text("Main/Level/CurrentLevel/Text"));
            Assert.Equal("2", host.Text("Main/Level/NextLevel/Text"));
            Assert.Equal("500", host.Text("Main/MainBtnRoot/MainBtn1/BuyMoney"));
            Assert.StartsWith("StartBtn", host.Execute("show Main/StartBtn"));
            Assert.StartsWith("Bubble", host.Execute("show DollClient/Bubble"));
            // Besides the values, no exception may appear in the log during boot.
            Assert.DoesNotContain("Exception", Play.Log.ToString());
        }

        // The basic guide resets gold and energy at every start until it is finished, so the first session ends it.
        public static string FirstSession(string data)
        {
            GameHost host = Play.PastTutorial(data);
            host.Execute("click AddMoneyBtn");
            host.Execute("wait 0.5");
            host.Execute("quit");
            return Banner(host);
        }

        /// <summary>
        /// Starts on an existing folder and reads the banner after half a second, so whatever the
        /// save holds is on screen.
        /// </summary>
        public static string NextSession(string data)
        {
            GameHost host = Play.Start(data);
            host.Execute("wait 0.5");
            return Banner(host);
        }

        /// <summary>
        /// Joins gold, diamonds and energy with spaces, in the same order the tests compare
        /// against.
        /// </summary>
        static string Banner(GameHost host)
        {
            return host.Text("Banner/Gold/Text") + " " + host.Text("Banner/Diamond/Text") + " " + host.Text("Banner/Energy/Text");
        }

        [Fact]
        public void Quit_saves_and_a_restart_shows_the_same_values()
        {
            string data = Play.NewDataFolder();
            string before = (string)Sandbox.Run(typeof(StartTests), nameof(FirstSession), data);
            // The first session's banner after the money button, which the restart must then match
            // exactly.
            Assert.Equal("100.5K 100.0K 110", before);
            Assert.Equal(before, (string)Sandbox.Run(typeof(StartTests), nameof(NextSession), data));
        }

        [Fact]
        public void A_save_cut_short_is_reported_and_the_game_boots_as_a_new_player()
        {
            if (Sandbox.Enter(this)) return;
            string data = Play.NewDataFolder();
            Directory.CreateDirectory(Path.Combine(data, "config"));
            // The save is cut off partway through its first value, so it is not valid JSON and
            // reading it must fail.
            File.WriteAllText(Path.Combine(data, "config", "user.json"), "{\"catEarnLastUpdateTime\":\"2026-12-");

            GameHost host = Play.Start(data);

            // A failed read is logged, no exception is thrown, and the player starts with the
            // new-player gold of 500.
            Assert.Contains("Read /user.json failed", Play.Log.ToString());
            Assert.DoesNotContain("Exception", Play.Log.ToString());
            Assert.Equal("500", host.Text("Banner/Gold/Text"));
        }
    }
}
