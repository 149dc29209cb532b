// The host's commands (SCENES.md, "Host commands"): one line in, frames and input out.
// Between commands no frames run, so a run is repeatable.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.UI;

namespace HbcuJam.Host
{
    public class HostCommands
    {
        readonly TextWriter _out;
        readonly Dictionary<int, Gamepad> _pads = new Dictionary<int, Gamepad>();

        public HostCommands(TextWriter output = null) { _out = output ?? Console.Out; }

        /// <summary>True once `quit` was given or the game called Application.Quit.</summary>
        public bool Ended => _quit || EngineHost.QuitRequested;
        bool _quit;

        const string Help =
            "commands: wait S | press KEY | hold KEY S | click NAME | touch X Y S | pad N | unpad N | " +
            "padpress N BUTTON | padhold N BUTTON S | padstick N X Y S | screen | quit";

        /// <summary>Runs one command line.</summary>
        public void Run(string line)
        {
            var a = (line ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0 || a[0].StartsWith("#")) return;
            try { Execute(a); }
            catch (FormatException e) { Say(e.Message); }
        }

        void Execute(string[] a)
        {
            switch (a[0].ToLowerInvariant())
            {
                case "wait": Need(a, 2); Frames(Seconds(a[1])); break;
                case "press": Need(a, 2); Key(Parse<KeyCode>(a[1]), 0f); break;
                case "hold": Need(a, 3); Key(Parse<KeyCode>(a[1]), Seconds(a[2])); break;
                case "click": Need(a, 2); Click(string.Join(" ", a, 1, a.Length - 1)); break;
                case "touch":
                    Need(a, 4);
                    var p = new Vector2(Num(a[1]), Num(a[2]));
                    EngineHost.SetTouch(0, p, true);
                    Frames(Seconds(a[3]), 1);
                    EngineHost.SetTouch(0, p, false);
                    Frames(0f, 1);
                    break;
                case "pad":
                    Need(a, 2);
                    int n = Index(a[1]);
                    if (_pads.ContainsKey(n)) Say($"pad {n} is already plugged in");
                    else _pads[n] = InputSystem.AddDevice<Gamepad>("Pad" + n);
                    break;
                case "unpad":
                    Need(a, 2);
                    InputSystem.RemoveDevice(Pad(a[1]));
                    _pads.Remove(Index(a[1]));
                    break;
                case "padpress": Need(a, 3); PadHold(Pad(a[1]), new GamepadState().WithButton(Parse<GamepadButton>(a[2])), 0f); break;
                case "padhold": Need(a, 4); PadHold(Pad(a[1]), new GamepadState().WithButton(Parse<GamepadButton>(a[2])), Seconds(a[3])); break;
                case "padstick": Need(a, 5); PadHold(Pad(a[1]), new GamepadState { leftStick = new Vector2(Num(a[2]), Num(a[3])) }, Seconds(a[4])); break;
                case "screen": _out.Write(EngineHost.DumpScreen()); _out.Flush(); break;
                case "quit": Quit(); break;
                default: Say($"unknown command '{a[0]}'; {Help}"); break;
            }
        }

        /// <summary>Ends the run as closing the game window does (OnApplicationQuit, prefs saved).</summary>
        public void Quit()
        {
            _quit = true;
            Application.Quit();
        }

        /// <summary>Runs frames for `seconds` of 1/60 s (at least `min`), stopping if the game quits.</summary>
        void Frames(float seconds, int min = 0)
        {
            int count = Math.Max(min, (int)Math.Round(seconds * 60f));
            for (int i = 0; i < count && !EngineHost.QuitRequested; i++) EngineHost.Step();
        }

        // Down for the held time (one frame for a press), then up for one frame so the release is seen.
        void Key(KeyCode key, float seconds)
        {
            EngineHost.SetKey(key, true);
            Frames(seconds, 1);
            EngineHost.SetKey(key, false);
            Frames(0f, 1);
        }

        void PadHold(Gamepad pad, GamepadState state, float seconds)
        {
            InputSystem.QueueStateEvent(pad, state);
            Frames(seconds, 1);
            InputSystem.QueueStateEvent(pad, new GamepadState());
            Frames(0f, 1);
        }

        // Invokes onClick of the active, interactable Button on the GameObject NAME, as a click would.
        void Click(string name)
        {
            foreach (var b in UnityEngine.Object.FindObjectsByType<Button>(FindObjectsSortMode.None))
                if (b.gameObject.name == name && b.isActiveAndEnabled && b.interactable)
                {
                    b.onClick.Invoke();
                    return;
                }
            Say($"no active button '{name}'");
        }

        Gamepad Pad(string n)
        {
            if (_pads.TryGetValue(Index(n), out var pad)) return pad;
            throw new FormatException($"pad {n} is not plugged in (use: pad {n})");
        }

        void Say(string msg) { _out.WriteLine("[Host] " + msg); _out.Flush(); }

        static void Need(string[] a, int count)
        {
            if (a.Length < count) throw new FormatException($"'{a[0]}' needs {count - 1} argument(s); {Help}");
        }
        static T Parse<T>(string s) where T : struct
        {
            if (Enum.TryParse<T>(s, true, out var v) && !int.TryParse(s, out _)) return v;
            throw new FormatException($"'{s}' is not a {typeof(T).Name} name ({string.Join(", ", Enum.GetNames(typeof(T)))})");
        }
        static float Num(string s)
        {
            if (float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var f)) return f;
            throw new FormatException($"'{s}' is not a number");
        }
        static float Seconds(string s) { float f = Num(s); return f < 0f ? 0f : f; }
        static int Index(string s)
        {
            if (int.TryParse(s, out var n)) return n;
            throw new FormatException($"'{s}' is not a pad number");
        }
    }
}
