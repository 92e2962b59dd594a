// The start: `dotnet run --project host`, then one command a line on standard input (see README).
using System;
using System.IO;
using UnityEngine;

namespace Host
{
    static class Program
    {
        static void Main()
        {
            // CLAWGAME_DATA picks the data folder; when it is unset or empty, a .clawgame folder
            // in the user's home is used instead.
            string data = Environment.GetEnvironmentVariable("CLAWGAME_DATA");
            if (string.IsNullOrEmpty(data))
            {
                data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".clawgame");
            }
            RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
            // An unset or empty CLAWGAME_PLATFORM keeps LinuxPlayer; any other value must be an
            // exact RuntimePlatform member name, or Enum.Parse throws and the host never starts.
            string name = Environment.GetEnvironmentVariable("CLAWGAME_PLATFORM");
            if (!string.IsNullOrEmpty(name))
            {
                platform = Enum.Parse<RuntimePlatform>(name);
            }

            GameHost host = GameHost.Start(data, platform, Console.Out);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string output = host.Execute(line);
                // A null reply ends the program at once, without the quit below.
                if (output == null)
                {
                    return;
                }
                Console.Write(output);
            }
            // Input ran out: quit is sent and its reply is not printed.
            host.Execute("quit");
        }
    }
}
