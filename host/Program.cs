// hbcujam: starts the game on the engine stand-in and plays it from commands on standard input.
// Usage: dotnet run --project host -- [-scene NAME] [-mobile] [-seed N] [game arguments, e.g. -padselftest]
using System;
using System.IO;
using UnityEngine;

namespace HbcuJam.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string scene = "Splash";
            bool mobile = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "-mobile") mobile = true;
                else if (args[i] == "-scene" && i + 1 < args.Length) scene = args[++i];
                else if (args[i] == "-seed" && i + 1 < args.Length && int.TryParse(args[i + 1], out int seed)) EngineHost.RandomSeed = seed;
            }

            // Prefs live under the user's home, like Application.persistentDataPath.
            EngineHost.PersistentDataPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".hbcujam");
            EngineHost.CommandLine = Environment.GetCommandLineArgs();
            EngineHost.MobilePlatform = mobile;
            EngineHost.Reset();
            SceneBuilders.Register();
            EngineHost.Boot(scene);

            var host = new HostCommands();
            bool echo = Console.IsInputRedirected;
            string line;
            while (!host.Ended && (line = Console.ReadLine()) != null)
            {
                if (echo && line.Trim().Length > 0) Console.Out.WriteLine("> " + line.Trim());
                host.Run(line);
            }
            if (!EngineHost.QuitRequested) host.Quit();   // end of input ends the run like `quit`
            Console.Out.Flush();
            return EngineHost.ExitCode;
        }
    }
}
