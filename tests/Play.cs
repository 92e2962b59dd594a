using System;
using System.IO;
using Host;
using UnityEngine;

namespace Tests
{
    // Starts the game the way the host does, inside a sandbox context.
    static class Play
    {
        public static StringWriter Log;

        public static string NewDataFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), "clawgame-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        public static GameHost Start(string data = null, RuntimePlatform platform = RuntimePlatform.LinuxPlayer)
        {
            Log = new StringWriter();
            return GameHost.Start(data ?? NewDataFolder(), platform, Log);
        }

        // A new player who has finished the basic tutorial (it resets gold and energy at every start until then).
        public static GameHost PastTutorial(string data = null)
        {
            GameHost host = Start(data);
            Singleton<RalriDor.PlayerGuide>.Instance.FinishGuide(RalriDor.GuideType.BasicGuide);
            return host;
        }

        // Whether an active object stands at path.
        public static bool Shown(this GameHost host, string path)
        {
            return !host.Execute("show " + path).StartsWith("show: no active object");
        }

        // The text shown at path, as `show` prints it: the part in quotes on its first line.
        public static string Text(this GameHost host, string path)
        {
            string line = host.Execute("show " + path).Split('\n')[0];
            int start = line.IndexOf('"');
            return start < 0 ? null : line.Substring(start + 1, line.LastIndexOf('"') - start - 1);
        }
    }
}
