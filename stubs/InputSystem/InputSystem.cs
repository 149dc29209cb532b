// Stand-in for the Unity Input System package (UnityEngine.InputSystem): InputSystem, InputSettings,
// InputControl, InputDevice, Gamepad. Virtual devices only; state changes arrive through queued
// state events, which are applied at the start of the next frame (BeginFrameInternal).
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public class InputControl
    {
        public string displayName { get; internal set; }
        public string layout { get; internal set; }
    }

    public class InputDevice : InputControl
    {
        public bool added { get; internal set; }
        // Stand-in devices have no native backend: every command is "not supported".
        public long ExecuteCommand<TCommand>(ref TCommand command) where TCommand : struct, IInputDeviceCommandInfo => -1;
    }

    public class Gamepad : InputDevice
    {
        internal GamepadState state, previous;   // this frame / last frame

        public ButtonControl buttonSouth { get; }
        public ButtonControl buttonEast { get; }
        public ButtonControl buttonWest { get; }
        public ButtonControl buttonNorth { get; }
        public ButtonControl leftShoulder { get; }
        public ButtonControl rightShoulder { get; }
        public ButtonControl leftTrigger { get; }
        public ButtonControl rightTrigger { get; }
        public ButtonControl startButton { get; }
        public ButtonControl selectButton { get; }
        public StickControl leftStick { get; }
        public StickControl rightStick { get; }
        public DpadControl dpad { get; }

        internal Gamepad()
        {
            layout = "Gamepad";
            ButtonControl B(GamepadButton b, string n) => new ButtonControl(this, b) { displayName = n, layout = "Button" };
            buttonSouth = B(GamepadButton.South, "Button South");
            buttonEast = B(GamepadButton.East, "Button East");
            buttonWest = B(GamepadButton.West, "Button West");
            buttonNorth = B(GamepadButton.North, "Button North");
            leftShoulder = B(GamepadButton.LeftShoulder, "Left Shoulder");
            rightShoulder = B(GamepadButton.RightShoulder, "Right Shoulder");
            leftTrigger = B(GamepadButton.LeftTrigger, "Left Trigger");
            rightTrigger = B(GamepadButton.RightTrigger, "Right Trigger");
            startButton = B(GamepadButton.Start, "Start");
            selectButton = B(GamepadButton.Select, "Select");
            leftStick = new StickControl(() => state.leftStick) { displayName = "Left Stick", layout = "Stick" };
            rightStick = new StickControl(() => state.rightStick) { displayName = "Right Stick", layout = "Stick" };
            dpad = new DpadControl(() => new Vector2(
                (state.Has(GamepadButton.DpadRight) ? 1f : 0f) - (state.Has(GamepadButton.DpadLeft) ? 1f : 0f),
                (state.Has(GamepadButton.DpadUp) ? 1f : 0f) - (state.Has(GamepadButton.DpadDown) ? 1f : 0f))) { displayName = "D-Pad", layout = "Dpad" };
        }

        // Connected gamepads, in the order they were added.
        public static ReadOnlyArray<Gamepad> all
        {
            get
            {
                var list = new List<Gamepad>();
                foreach (InputDevice d in InputSystem.devices) if (d is Gamepad g) list.Add(g);
                return new ReadOnlyArray<Gamepad>(list.ToArray());
            }
        }
    }

    public class InputSettings
    {
        /// <summary>
        /// Only IgnoreFocus exists, so a fresh settings object reads IgnoreFocus, while the package
        /// defaults to ResetAndDisableNonBackgroundDevices.
        /// </summary>
        public enum BackgroundBehavior { IgnoreFocus }
        public BackgroundBehavior backgroundBehavior { get; set; }
    }

    public static class InputSystem
    {
        internal static readonly List<InputDevice> devices = new List<InputDevice>();
        static readonly List<(InputDevice device, object state)> _queue = new List<(InputDevice, object)>();

        public static InputSettings settings { get; private set; } = new InputSettings();

        public static TDevice AddDevice<TDevice>(string name = null) where TDevice : InputDevice
        {
            var d = (TDevice)Activator.CreateInstance(typeof(TDevice), true);
            // The name argument goes to displayName here, whereas the Input System package assigns
            // it to the device's name.
            if (name != null) d.displayName = name;
            else d.displayName = d.layout ?? typeof(TDevice).Name;
            d.added = true;
            devices.Add(d);
            return d;
        }

        public static void RemoveDevice(InputDevice device)
        {
            // A null device returns silently here, whereas the package throws
            // ArgumentNullException.
            if (device == null || !devices.Remove(device)) return;
            device.added = false;
        }

        public static void QueueStateEvent<TState>(InputDevice device, TState state, double time = -1) where TState : struct
        {
            if (device == null) throw new ArgumentNullException(nameof(device));
            // The time argument is ignored, so queued events carry no timestamp, unlike the
            // package, which stamps each event with it.
            _queue.Add((device, state));
        }

        // Seam (contract): called by the engine loop at the start of every frame. Last frame's state
        // becomes "previous", then queued events are applied in order; button edges compare the two.
        internal static void BeginFrameInternal()
        {
            foreach (InputDevice d in devices) if (d is Gamepad g) g.previous = g.state;
            var events = _queue.ToArray();
            _queue.Clear();
            foreach (var (device, state) in events)
                if (device.added && device is Gamepad g && state is GamepadState s) g.state = s;
        }

        // Seam (contract): called by EngineHost.Reset. Removes all devices and pending events.
        internal static void ResetInternal()
        {
            foreach (InputDevice d in devices) d.added = false;
            devices.Clear();
            _queue.Clear();
            settings = new InputSettings();
        }
    }
}
