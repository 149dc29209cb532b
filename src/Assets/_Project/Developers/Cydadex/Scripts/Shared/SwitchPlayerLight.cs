/*
 * Set builds a fixed-layout Report struct with the player bit, passes it to the device through
 * ExecuteCommand, and logs whether it was accepted. Devices whose layout name lacks "SwitchPro"
 * are skipped. Exceptions are caught and logged rather than thrown.
 */
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.Utilities;

// Turns on the player lights on a Switch Pro Controller with the
// set_player_lights subcommand, sent as an HID output report.
public static class SwitchPlayerLight
{
    /// <summary>
    /// This counter is shared by all calls. Only its low four bits are sent, so it cycles through
    /// 0..15.
    /// </summary>
    private static byte _counter;

    public static void Set(Gamepad pad, int player)
    {
        if (pad == null || pad.layout == null || !pad.layout.Contains("SwitchPro")) return;
        try
        {
            // The HIDO type and the full struct size in the header make the Input System pass the
            // bytes after it to the device as an output report.
            var command = new Report
            {
                baseCommand = new InputDeviceCommand(new FourCC('H', 'I', 'D', 'O'), Report.kSize),
                reportId = 0x01,
                counter = (byte)(_counter++ & 0xF),
                r0 = 0x00, r1 = 0x01, r2 = 0x40, r3 = 0x40,
                r4 = 0x00, r5 = 0x01, r6 = 0x40, r7 = 0x40,
                subcommand = 0x30,            // set_player_lights
                argument = (byte)(1 << (Mathf.Clamp(player, 1, 4) - 1)),
            };
            // A negative result means the device refused the command.
            long ok = pad.ExecuteCommand(ref command);
            Debug.Log($"[Pad] Player light {player} on {pad.displayName}: " +
                      (ok >= 0 ? "sent" : "not accepted"));
        }
        catch (System.Exception e)
        {
            Debug.Log("[Pad] Player light not set: " + e.Message);
        }
    }

    /// <summary>
    /// Offsets are explicit because the 8-byte command header comes first, so the report starts at
    /// byte 8. kSize includes that header, leaving 49 bytes for the report. For the argument,
    /// player 1 sets 0x01 and player 3 sets 0x04, and other values are clamped to 1..4 first.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = Report.kSize)]
    private struct Report : IInputDeviceCommandInfo
    {
        public const int kSize = 57;

        [FieldOffset(0)] public InputDeviceCommand baseCommand;
        [FieldOffset(8)] public byte reportId;
        [FieldOffset(9)] public byte counter;
        [FieldOffset(10)] public byte r0;
        [FieldOffset(11)] public byte r1;
        [FieldOffset(12)] public byte r2;
        [FieldOffset(13)] public byte r3;
        [FieldOffset(14)] public byte r4;
        [FieldOffset(15)] public byte r5;
        [FieldOffset(16)] public byte r6;
        [FieldOffset(17)] public byte r7;
        [FieldOffset(18)] public byte subcommand;
        [FieldOffset(19)] public byte argument;

        /// <summary>
        /// IInputDeviceCommandInfo requires this, and it must match the type in the header.
        /// </summary>
        public FourCC typeStatic => new FourCC('H', 'I', 'D', 'O');
    }
}
