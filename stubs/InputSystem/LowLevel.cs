// Stand-in for the Unity Input System package (UnityEngine.InputSystem.LowLevel): GamepadState,
// GamepadButton, IInputDeviceCommandInfo, InputDeviceCommand.
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem.LowLevel
{
    public interface IInputDeviceCommandInfo { }

    public enum GamepadButton
    {
        DpadUp, DpadDown, DpadLeft, DpadRight, North, East, South, West,
        LeftShoulder, RightShoulder, LeftTrigger, RightTrigger, Start, Select
    }

    // A gamepad's full state: one bit per button, and the two sticks.
    public struct GamepadState
    {
        internal uint buttons;
        public Vector2 leftStick;
        internal Vector2 rightStick;

        public GamepadState WithButton(GamepadButton button, bool value = true)
        {
            uint bit = 1u << (int)button;
            buttons = value ? buttons | bit : buttons & ~bit;
            return this;
        }

        internal bool Has(GamepadButton button) => (buttons & (1u << (int)button)) != 0;
    }

    // Header of a device command: 8 bytes (type code + size), as the Input System lays it out.
    public struct InputDeviceCommand : IInputDeviceCommandInfo
    {
        internal FourCC type;
        internal int sizeInBytes;
        public InputDeviceCommand(FourCC type, int sizeInBytes = 8) { this.type = type; this.sizeInBytes = sizeInBytes; }
    }
}
