using System;
using System.IO;
using System.Linq;
using Host;
using RalriDor;
using UnityEngine;

namespace Tests
{
    // Starts the game the way the host does, inside a sandbox context.
    static class Play
    {
        public static StringWriter Log;

        /// <summary>
        /// Summing gives the same value as or-ing every flag only while each GuideType member is a
        /// distinct single bit. A zero member adds nothing.
        /// </summary>
        public static readonly GuideType AllGuides = (GuideType)Enum.GetValues<GuideType>().Sum(g => (int)g);

        public static string NewDataFolder()
        {
            // A fresh GUID folder per call keeps tests from reading one another's saves.
            string path = Path.Combine(Path.GetTempPath(), "clawgame-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        public static GameHost Start(string data = null, RuntimePlatform platform = RuntimePlatform.LinuxPlayer)
        {
            // Log is static and replaced on every Start, so only the latest host's output stays
            // readable.
            Log = new StringWriter();
            return GameHost.Start(data ?? NewDataFolder(), platform, Log);
        }

        // The data folder of a player saved at level with the given guides finished (a first session sets it, quits).
        public static string Saved(int level, GuideType finished)
        {
            string data = NewDataFolder();
            // The session runs in its own sandbox, so its singletons never reach the caller. The
            // guides travel as an int and Save casts them back.
            Sandbox.Run(typeof(Play), nameof(Save), data, level, (int)finished);
            return data;
        }

        public static void Save(string data, int level, int finished)
        {
            GameHost host = Start(data);
            Singleton<PlayerGuide>.Instance.FinishGuide((GuideType)finished);
            Singleton<DataManager>.Instance.SetValue(ValueType.Level, level);
            // Quitting ends the session, so a later Start on this folder begins from the level and
            // guides set here.
            host.Execute("quit");
        }

        // A new player who has finished the basic tutorial (it resets gold and energy at every start until then).
        public static GameHost PastTutorial(string data = null)
        {
            GameHost host = Start(data);
            Singleton<PlayerGuide>.Instance.FinishGuide(GuideType.BasicGuide);
            return host;
        }

        // Whether an active object stands at path.
        public static bool Shown(this GameHost host, string path)
        {
            // This depends on the exact prefix of `show`'s message for a missing object.
            return !host.Execute("show " + path).StartsWith("show: no active object");
        }

        // The text shown at path, as `show` prints it: the part in quotes on its first line.
        public static string Text(this GameHost host, string path)
        {
            string line = host.Execute("show " + path).Split('\n')[0];
            int start = line.IndexOf('"');
            // With one quote only, LastIndexOf equals start and the result is "". Quotes inside
            // the text are kept, because only the outermost pair is cut.
            return start < 0 ? null : line.Substring(start + 1, line.LastIndexOf('"') - start - 1);
        }
    }
}
