// Stand-in for the Unity Input System package (UnityEngine.InputSystem.Controls): ButtonControl,
// Vector2Control, StickControl, DpadControl. They read their Gamepad's state.
using System;
using UnityEngine.InputSystem.LowLevel;

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        readonly Gamepad _pad; readonly GamepadButton _button;
        internal ButtonControl(Gamepad pad, GamepadButton button) { _pad = pad; _button = button; }

        /// <summary>
        /// Each button here is one on/off bit, triggers included; Unity's trigger controls are
        /// analog and count as pressed past a press point.
        /// </summary>
        public bool isPressed => _pad.state.Has(_button);
        public bool wasPressedThisFrame => isPressed && !_pad.previous.Has(_button);
        public bool wasReleasedThisFrame => !isPressed && _pad.previous.Has(_button);
    }

    public class Vector2Control : InputControl
    {
        readonly Func<Vector2> _read;
        internal Vector2Control(Func<Vector2> read) { _read = read; }
        public Vector2 ReadValue() => _read();
    }

    public class StickControl : Vector2Control { internal StickControl(Func<Vector2> read) : base(read) { } }

    public class DpadControl : Vector2Control { internal DpadControl(Func<Vector2> read) : base(read) { } }
}
