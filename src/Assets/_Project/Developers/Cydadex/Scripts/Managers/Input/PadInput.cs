using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

/// <summary>
/// Seats up to two gamepads as players 1 and 2. A connected pad gets a seat only on a frame when
/// one of its inputs is active.
/// </summary>
public static class PadInput
{
    private const float StickDeadZone = 0.3f;

    private static readonly Gamepad[] _seats = new Gamepad[2];
    private static int _seatFrame = -1;

    public enum Button
    {
        Shoot, Pass, Steal, Jump, Dunk, Turbo, Switch
    }

    /// <summary>
    /// Players are numbered from 1. An out-of-range player returns null without running the seating
    /// pass.
    /// </summary>
    public static Gamepad For(int player)
    {
        int i = player - 1;
        if (i < 0 || i >= _seats.Length) return null;
        Seat();
        return _seats[i];
    }

    public static int Count
    {
        get
        {
            Seat();
            int n = 0;
            foreach (Gamepad p in _seats) if (p != null) n++;
            return n;
        }
    }

    public static string Name(int player)
    {
        Gamepad p = For(player);
        return p == null ? null : p.displayName;
    }

    private static void Seat()
    {
        // Seating runs at most once per frame, however many reads call into it this frame.
        if (_seatFrame == Time.frameCount) return;
        _seatFrame = Time.frameCount;

        for (int i = 0; i < _seats.Length; i++)
        {
            // Pads that are no longer added free their seat before new pads are seated, so a pad
            // pressing on the same frame can take that seat.
            if (_seats[i] != null && !_seats[i].added)
            {
                Debug.Log($"[Pad] Player {i + 1} controller disconnected: {_seats[i].displayName}");
                _seats[i] = null;
            }
        }

        foreach (Gamepad p in Gamepad.all)
        {
            if (Array.IndexOf(_seats, p) >= 0) continue;
            // Always the lowest empty seat: with player 1 unplugged, the next pad to press becomes
            // player 1 while player 2 keeps its seat.
            int open = Array.IndexOf(_seats, null);
            if (open < 0) return;

            int sig = Signature(p);
            if (sig == 0) continue;  // connected but still at rest: not a player yet

            bool taken = false;
            // A pad whose inputs match a seated pad's exactly on this frame is skipped, so
            // identical input on two devices never takes two seats.
            foreach (Gamepad q in _seats) if (q != null && Signature(q) == sig) taken = true;
            if (taken) continue;

            _seats[open] = p;
            Debug.Log($"[Pad] Player {open + 1} controller: {p.displayName} ({p.layout}), {Gamepad.all.Count} connected");
            SwitchPlayerLight.Set(p, open + 1);
        }
    }

    // What a pad's buttons are doing right now, one bit each.
    // A pad nobody touches reads 0.
    private static int Signature(Gamepad g)
    {
        int s = 0;
        if (g.buttonSouth.isPressed) s |= 1 << 0;
        if (g.buttonEast.isPressed) s |= 1 << 1;
        if (g.buttonWest.isPressed) s |= 1 << 2;
        if (g.buttonNorth.isPressed) s |= 1 << 3;
        if (g.startButton.isPressed) s |= 1 << 4;
        if (g.selectButton.isPressed) s |= 1 << 5;
        if (g.leftShoulder.isPressed) s |= 1 << 6;
        if (g.rightShoulder.isPressed) s |= 1 << 7;
        if (g.leftTrigger.isPressed) s |= 1 << 8;
        if (g.rightTrigger.isPressed) s |= 1 << 9;

        // Stick and d-pad only count when pushed well past rest.
        Vector2 stick = g.leftStick.ReadValue() + g.dpad.ReadValue();
        if (stick.x > 0.5f) s |= 1 << 10;
        if (stick.x < -0.5f) s |= 1 << 11;
        if (stick.y > 0.5f) s |= 1 << 12;
        if (stick.y < -0.5f) s |= 1 << 13;
        return s;
    }

    // Buttons by position: Shoot is the bottom face button, Pass the right
    // one, Steal the left one, Jump the top one.
    private static ButtonControl Control(Gamepad pad, Button b)
    {
        switch (b)
        {
            case Button.Shoot: return pad.buttonSouth;
            case Button.Pass: return pad.buttonEast;
            case Button.Steal: return pad.buttonWest;
            case Button.Jump: return pad.buttonNorth;
            case Button.Dunk: return pad.leftTrigger;
            case Button.Switch: return pad.leftShoulder;
            // Turbo falls through to here. Held also accepts the right trigger for it, but Pressed
            // and Released read only the shoulder.
            default: return pad.rightShoulder;
        }
    }

    // Player 1 also takes the on-screen touch controls.
    public static bool Pressed(int player, Button b)
    {
        if (player == 1 && TouchControls.Pressed(b)) return true;
        Gamepad pad = For(player);
        return pad != null && Control(pad, b).wasPressedThisFrame;
    }

    public static bool Released(int player, Button b)
    {
        if (player == 1 && TouchControls.Released(b)) return true;
        Gamepad pad = For(player);
        return pad != null && Control(pad, b).wasReleasedThisFrame;
    }

    public static bool Held(int player, Button b)
    {
        if (player == 1 && TouchControls.Held(b)) return true;
        Gamepad pad = For(player);
        if (pad == null) return false;
        if (b == Button.Turbo)
            return pad.rightShoulder.isPressed || pad.rightTrigger.isPressed;
        return Control(pad, b).isPressed;
    }

    // Analog sticks are imprecise, so snap them to -1, 0 or 1 the way the
    // arrow keys are read.
    public static Vector2 Move(int player)
    {
        // For player 1, any touch movement wins over the pad.
        if (player == 1 && TouchControls.Move != Vector2.zero) return TouchControls.Move;
        Gamepad pad = For(player);
        if (pad == null) return Vector2.zero;
        Vector2 raw = pad.leftStick.ReadValue() + pad.dpad.ReadValue();
        return new Vector2(Snap(raw.x), Snap(raw.y));
    }

    // A direction only counts once it has read the same on two frames in a
    // row, so a stick that wanders past the dead zone for a single frame is
    // ignored.
    private static readonly Vector2[] _lastRaw = new Vector2[3];
    private static readonly Vector2[] _stable = new Vector2[3];
    private static readonly int[] _stableFrame = new int[3];

    // player 0 reads every connected pad.
    public static Vector2 MoveSteady(int player)
    {
        int i = Mathf.Clamp(player, 0, 2);
        // Without this cache, a second call on the same frame would compare the reading with
        // itself and accept a direction after one frame.
        if (_stableFrame[i] == Time.frameCount) return _stable[i];
        _stableFrame[i] = Time.frameCount;

        Vector2 now = player == 0 ? AnyMove() : Move(player);
        // A new direction shows one frame late. Readings 0, 1, 1 give 0, 0, 1.
        if (now == _lastRaw[i]) _stable[i] = now;
        _lastRaw[i] = now;
        return _stable[i];
    }

    private static Vector2 AnyMove()
    {
        Vector2 m = Vector2.zero;
        foreach (Gamepad p in Gamepad.all)
        {
            Vector2 raw = p.leftStick.ReadValue() + p.dpad.ReadValue();
            // Per axis, a later pad in the list overrides an earlier one, and an idle axis never
            // clears another pad's push.
            if (Snap(raw.x) != 0f) m.x = Snap(raw.x);
            if (Snap(raw.y) != 0f) m.y = Snap(raw.y);
        }
        return m;
    }

    // The same steadying for the x axis of one source, cached per player and
    // source so different sources don't share a slot.
    public enum Source { LeftStick, RightStick, DPad }
    private static readonly Dictionary<(int, Source), (float raw, float stable, int frame)>
        _steadyX = new Dictionary<(int, Source), (float, float, int)>();

    public static float SteadyX(int player, Source src)
    {
        var key = (player, src);
        // A new key starts as raw 0, stable 0, frame 0.
        _steadyX.TryGetValue(key, out var c);
        if (c.frame == Time.frameCount) return c.stable;
        Gamepad pad = For(player);
        float now = pad == null ? 0f
            : Snap(src == Source.LeftStick ? pad.leftStick.ReadValue().x
                  : src == Source.RightStick ? pad.rightStick.ReadValue().x
                  : pad.dpad.ReadValue().x);

        if (now == c.raw) c.stable = now;
        c.raw = now;
        c.frame = Time.frameCount;
        // c is a copy of the tuple, so it must be written back.
        _steadyX[key] = c;
        return c.stable;
    }

    private static float Snap(float v)
    {
        // Exactly 0.3 counts as rest. 0.31 snaps to 1.
        if (v > StickDeadZone) return 1f;
        if (v < -StickDeadZone) return -1f;
        return 0f;
    }
}
