// Test harness: the game run by the host's own scene builders and commands on the engine
// stand-in, one fresh engine per test (the engine is static, so tests run one at a time).
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using HbcuJam.Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HbcuJam.Tests
{
    /// <summary>
    /// Test helpers over static state. Boot replaces Log and s_host, so each test sees only the
    /// output of its own boot.
    /// </summary>
    static class G
    {
        public static StringWriter Log;
        static HostCommands s_host;

        public static string NewDir()
        {
            // A new GUID folder on every call, so no test starts with prefs saved by another.
            string d = Path.Combine(Path.GetTempPath(), "hbcujam-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return d;
        }

        /// <summary>A fresh engine with PlayerPrefs in `dir` (a new temp folder unless given,
        /// which is "the next start"), the host's scenes registered, booted into `scene`.</summary>
        public static void Boot(string scene, string dir = null, bool mobile = false)
        {
            EngineHost.PersistentDataPath = dir ?? NewDir();
            EngineHost.MobilePlatform = mobile;
            EngineHost.Reset();
            // Game statics that outlive a scene (a new process starts them fresh).
            GameSession.ResetAll();
            // These private statics are set by reflection, so the names must match the fields
            // exactly. After a rename, GetField returns null and Boot throws.
            Static(typeof(PadInput), "_seatFrame", -1);
            Array.Clear((Array)typeof(PadInput).GetField("_seats", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
            Static(typeof(GameSfx), "_lastCall", -10f);
            Static(typeof(TeamAIController), "_possTeam", -1);
            Static(typeof(TeamAIController), "_possDeadline", float.MaxValue);
            EngineHost.RandomSeed = 7;                            // each run of a test plays the same game
            SceneBuilders.Register();
            // Engine.LogException writes to Console.Out, so redirecting here, before
            // EngineHost.Boot, lets NoExceptions also catch errors thrown while booting.
            Log = new StringWriter();
            Console.SetOut(Log);
            s_host = new HostCommands(Log);
            EngineHost.Boot(scene);
        }

        static void Static(Type t, string field, object v) =>
            t.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, v);

        /// <summary>Host command lines (the README's command table).</summary>
        public static void Run(params string[] lines)
        {
            foreach (var l in lines) s_host.Run(l);
        }

        /// <summary>Steps frames until `cond` holds or `seconds` of frames ran; returns cond.</summary>
        public static bool Until(Func<bool> cond, float seconds)
        {
            // Assumes 60 frames a second, so 8f allows up to 480 steps. It stops early once the
            // game asks to quit.
            for (int i = 0; i < seconds * 60f && !cond() && !EngineHost.QuitRequested; i++) EngineHost.Step();
            return cond();
        }

        public static string Scene => SceneManager.GetActiveScene().name;
        /// <summary>
        /// One includes inactive objects. All uses FindObjectsByType's default, which leaves
        /// inactive ones out, in no set order.
        /// </summary>
        public static T One<T>() where T : UnityEngine.Object => UnityEngine.Object.FindAnyObjectByType<T>(FindObjectsInactive.Include);
        public static T[] All<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.None);
        /// <summary>
        /// Gives null when the object or its Text is missing.
        /// </summary>
        public static string Text(string name) => GameObject.Find(name)?.GetComponent<Text>()?.text;
        public static PlayerController Man(string name) => GameObject.Find(name)?.GetComponent<PlayerController>();
        public static string Screen() => EngineHost.DumpScreen();

        /// <summary>No frame threw.</summary>
        public static void NoExceptions() => Assert.DoesNotContain("[Exception]", Log.ToString());

        /// <summary>The GameCourt scene until the tip-off is done and the quarter clock runs.</summary>
        public static GameManager Court(bool mobile = false, string dir = null)
        {
            Boot("GameCourt", dir, mobile);
            return TipOff();
        }

        public static GameManager TipOff()
        {
            Assert.True(Until(() => GameManager.Instance != null && GameManager.Instance.IsQuarterActive
                                    && !GameManager.Instance.HoldClock, 8f), "no tip-off");
            return GameManager.Instance;
        }

        /// <summary>Runs the built host program (a child process) with args and stdin lines.</summary>
        public static (int code, string output) Host(string args, string stdin, string dir, int timeoutMs = 120000)
        {
            string dll = Path.Combine(AppContext.BaseDirectory, "hbcujam.dll");
            var psi = new ProcessStartInfo("dotnet", $"\"{dll}\" {args}")
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
                UseShellExecute = false, WorkingDirectory = dir,
            };
            psi.Environment["HOME"] = dir;   // the host keeps its prefs under the home folder
            using var p = Process.Start(psi);
            // Both pipes are drained before stdin is written, so a child that fills its output
            // pipe can't stall while the test waits on it.
            var err = p.StandardError.ReadToEndAsync();
            var output = p.StandardOutput.ReadToEndAsync();
            // The child may exit before reading its input, and writing to the closed pipe then
            // throws.
            try { p.StandardInput.Write(stdin); p.StandardInput.Close(); } catch (IOException) { }
            if (!p.WaitForExit(timeoutMs))
            {
                // Kill(true) ends the whole process tree. Assert.Fail then throws, so nothing is
                // returned.
                p.Kill(true);
                Assert.Fail($"host {args} did not end in {timeoutMs / 1000}s");
            }
            // Stderr comes after all of stdout, not interleaved with it.
            return (p.ExitCode, output.Result + err.Result);
        }
    }
}
