/*
 * Turns one player's keyboard keys and gamepad into calls on the PlayerController on the same
 * object, picking the WASD or the arrow-key bindings and the gamepad slot (1 or 2) from useWASD.
 * Awake caches the controller, Start claims a control slot and OnDestroy gives it back. Update
 * runs every frame: the switch-player button works for any player, but all other input reaches the
 * controller only while it is the active player. Movement and turbo are sent every frame, and
 * one-shot actions only on a press.
 */
using UnityEngine;

/// <summary>
/// Keyboard and gamepad input for a PlayerController.
/// WASD scheme for player 1, arrow-key scheme for player 2.
/// </summary>
[RequireComponent(typeof(PlayerController))]
public class PlayerKeyboardInput : MonoBehaviour
{
    /// <summary>
    /// Picks the key set, the gamepad slot and the ControlSlot value (true gives 1, false gives 2);
    /// it is read every frame, so changing it at runtime swaps bindings but not the slot already
    /// claimed in Start.
    /// </summary>
    public bool useWASD = true;

    private PlayerController _pc;

    private void Awake()
    {
        _pc = GetComponent<PlayerController>();
    }

    private void Start()
    {
        _pc.ControlSlot = useWASD ? 1 : 2;
    }

    private void OnDestroy()
    {
        // Resets the slot to 0 so a destroyed input component does not leave the controller marked
        // as keyboard-driven.
        if (_pc != null) _pc.ControlSlot = 0;
    }

    private void Update()
    {
        if (_pc == null || PauseMenu.BlocksInput) return;

        int pad = useWASD ? 1 : 2;   // gamepad binding: 1 = player 1, 2 = player 2

        // Switch player
        if (Input.GetKeyDown(useWASD ? KeyCode.Q : KeyCode.P) || PadInput.Pressed(pad, PadInput.Button.Switch))
        {
            // Checked before the active-player test so that a player who is not currently
            // controlled can still switch control within its team.
            if (_pc.TeamIndex == 1) SwitchPlayerManager.Instance?.SwitchTeam1();
            else SwitchPlayerManager.Instance?.SwitchTeam2();
        }

        if (!_pc.IsActivePlayer) return;

        if (_pc.isInbounding)
        {
            // Zeroes the movement every frame while inbounding, so any input held from before the
            // inbound does not keep the player walking.
            _pc.SetMoveInput2D(0f, 0f); // Hold still

            if (_pc.ScriptedMovement) return;  // scripted movement in control — no input
            if (PadInput.Pressed(pad, PadInput.Button.Pass)) { _pc.PassToTeammate(); return; }
            if (useWASD)
            {
                if (Input.GetKeyDown(KeyCode.G)) _pc.PassToTeammate();
            }
            else
            {
                if (Input.GetKeyDown(KeyCode.L)) _pc.PassToTeammate();
            }
            return;
        }

        float inputX = 0f;
        float inputY = 0f;

        if (useWASD)
        {
            // A later key overrides an earlier one, so holding A and D together gives +1 and
            // holding W and S gives -1.
            if (Input.GetKey(KeyCode.A)) inputX = -1f;
            if (Input.GetKey(KeyCode.D)) inputX = 1f;
            if (Input.GetKey(KeyCode.W)) inputY = 1f;
            if (Input.GetKey(KeyCode.S)) inputY = -1f;
        }
        else
        {
            if (Input.GetKey(KeyCode.LeftArrow)) inputX = -1f;
            if (Input.GetKey(KeyCode.RightArrow)) inputX = 1f;
            if (Input.GetKey(KeyCode.UpArrow)) inputY = 1f;
            if (Input.GetKey(KeyCode.DownArrow)) inputY = -1f;
        }

        Vector2 padMove = PadInput.Move(pad);
        // Any non-zero stick reading replaces the keyboard values entirely; the keyboard is used
        // only while the stick is centred.
        if (padMove != Vector2.zero)
        {
            inputX = padMove.x;
            inputY = padMove.y;
        }

        // Scale diagonal movement so it is no faster than straight movement.
        if (inputX != 0f && inputY != 0f)
        {
            // Also scales a diagonal stick reading, so a stick at (0.5, 0.5) is sent as about
            // (0.354, 0.354).
            inputX *= 0.707f;
            inputY *= 0.707f;
        }

        _pc.SetMoveInput2D(inputX, inputY);

        // ---- Turbo — hold LeftShift / RightShift (or the gamepad turbo button) ----
        bool turboHeld = useWASD
            ? Input.GetKey(KeyCode.LeftShift)
            : Input.GetKey(KeyCode.RightShift);

        // Sent every frame: TapTurbo while held and ReleaseTurbo otherwise, so the controller
        // receives a call in both states.
        if (turboHeld || PadInput.Held(pad, PadInput.Button.Turbo))
        {
            _pc.TapTurbo();
        }
        else
        {
            _pc.ReleaseTurbo();
        }

        // ---------- Jump ----------
        if (PadInput.Pressed(pad, PadInput.Button.Jump)) { _pc.Jump(); }
        else if (useWASD) { if (Input.GetKeyDown(KeyCode.Alpha2)) _pc.Jump(); }
        else { if (Input.GetKeyDown(KeyCode.K)) _pc.Jump(); }

        // ---------- Dunk ----------
        if (PadInput.Pressed(pad, PadInput.Button.Dunk)) { _pc.AttemptDunk(); }
        else if (useWASD) { if (Input.GetKeyDown(KeyCode.Alpha3)) _pc.AttemptDunk(); }
        else { if (Input.GetKeyDown(KeyCode.Alpha0)) _pc.AttemptDunk(); }

        // ---------- Pass ----------
        if (PadInput.Pressed(pad, PadInput.Button.Pass))
        {
            _pc.PassOrRequestBall();
        }
        else if (useWASD)
        {
            if (Input.GetKeyDown(KeyCode.G)) _pc.PassOrRequestBall();
        }
        else
        {
            if (Input.GetKeyDown(KeyCode.L))
            {
                Debug.Log($"[Input] L pressed — {_pc.name} HasBall:{_pc.HasBall} isAI:{_pc.isAIControlled} isActive:{_pc.IsActivePlayer}");
                _pc.PassOrRequestBall();
            }
        }

        // ---------- Steal ----------
        if (PadInput.Pressed(pad, PadInput.Button.Steal))
        {
            _pc.AttemptStealNearest();
        }
        else if (useWASD)
        {
            if (Input.GetKeyDown(KeyCode.F)) _pc.AttemptStealNearest();
        }
        else
        {
            if (Input.GetKeyDown(KeyCode.J)) _pc.AttemptStealNearest();
        }
    }
}
