// The host's commands (the README's command table): one line in, frames and input out.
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
            "commands: wait S | press KEY | hold KEY[+KEY...] S | click NAME | touch X Y S [X2 Y2] [+ X Y S [X2 Y2]...] | " +
            "pad N | unpad N | padpress N BUTTON | padhold N BUTTON[+BUTTON...] S | padstick N X Y S [BUTTON[+BUTTON...]] | " +
            "slide NAME VALUE | screen | quit";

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
                case "press": Need(a, 2); Keys(a[1], 0f); break;
                case "hold": Need(a, 3); Keys(a[1], Seconds(a[2])); break;
                case "click": Need(a, 2); Click(string.Join(" ", a, 1, a.Length - 1)); break;
                case "touch": Need(a, 4); Touches(string.Join(" ", a, 1, a.Length - 1)); break;
                case "slide": Need(a, 3); Slide(a[1], Num(a[2])); break;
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
                case "padpress": Need(a, 3); PadHold(Pad(a[1]), Buttons(a[2], default), 0f); break;
                case "padhold": Need(a, 4); PadHold(Pad(a[1]), Buttons(a[2], default), Seconds(a[3])); break;
                case "padstick":
                    Need(a, 5);
                    var stick = new GamepadState { leftStick = new Vector2(Num(a[2]), Num(a[3])) };
                    PadHold(Pad(a[1]), a.Length > 5 ? Buttons(a[5], stick) : stick, Seconds(a[4]));
                    break;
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

        // Keys joined with '+' down together for the held time (one frame for a press), then up for
        // one frame so the release is seen.
        void Keys(string names, float seconds)
        {
            var keys = Array.ConvertAll(names.Split('+'), Parse<KeyCode>);
            foreach (var k in keys) EngineHost.SetKey(k, true);
            Frames(seconds, 1);
            foreach (var k in keys) EngineHost.SetKey(k, false);
            Frames(0f, 1);
        }

        // Fingers joined with '+', each "X Y S [X2 Y2]" and its own finger id, all put down on the
        // same frame: each is held S seconds, sliding in a straight line to X2,Y2 if given, then
        // lifted (the frame after its last one sees it end).
        void Touches(string specs)
        {
            var fingers = new List<(Vector2 from, Vector2 to, int frames)>();
            foreach (var spec in specs.Split('+'))
            {
                var f = spec.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length != 3 && f.Length != 5) throw new FormatException($"'touch' takes X Y S [X2 Y2] a finger; {Help}");
                var from = new Vector2(Num(f[0]), Num(f[1]));
                var to = f.Length == 5 ? new Vector2(Num(f[3]), Num(f[4])) : from;
                fingers.Add((from, to, Math.Max(1, (int)Math.Round(Seconds(f[2]) * 60f))));
            }
            int last = 0;
            foreach (var f in fingers) last = Math.Max(last, f.frames);
            for (int frame = 0; frame <= last && !EngineHost.QuitRequested; frame++)
            {
                for (int id = 0; id < fingers.Count; id++)
                {
                    var (from, to, frames) = fingers[id];
                    if (frame < frames) EngineHost.SetTouch(id, Vector2.Lerp(from, to, frames > 1 ? frame / (frames - 1f) : 1f), true);
                    else if (frame == frames) EngineHost.SetTouch(id, to, false);
                }
                EngineHost.Step();
            }
        }

        // Sets the active, interactable Slider on the GameObject NAME as a drag would (onValueChanged fires).
        void Slide(string name, float value)
        {
            if (Active<Slider>(name) is Slider s) s.value = value;
            else Say($"no active slider '{name}'");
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
            if (Active<Button>(name) is Button b) b.onClick.Invoke();
            else Say($"no active button '{name}'");
        }

        // The active, interactable control of type T on the GameObject NAME, or null.
        static T Active<T>(string name) where T : Selectable
        {
            foreach (var c in UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.None))
                if (c.gameObject.name == name && c.isActiveAndEnabled && c.interactable) return c;
            return null;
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
        // Buttons joined with '+' pressed on top of `state`.
        static GamepadState Buttons(string names, GamepadState state)
        {
            foreach (var b in names.Split('+')) state = state.WithButton(Parse<GamepadButton>(b));
            return state;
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
