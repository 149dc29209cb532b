/*
 * Forwards gesture events from the TouchInputManager singleton to the PlayerController on the same
 * object. It subscribes in Start and unsubscribes in OnDestroy. Most handlers pass straight to one
 * controller method. A steal gesture first tries a block and otherwise targets the nearest
 * opponent holding the ball; a pass goes to the configured teammate.
 */
using UnityEngine;

/// <summary>
/// Connects TouchInputManager (gesture system) to PlayerController.
/// Single-player: all swipes control the active human player.
/// Place on Player_1.
/// </summary>
[RequireComponent(typeof(PlayerController))]
public class PlayerInputBridge : MonoBehaviour
{
    [Tooltip("Reference to the teammate for pass targeting.")]
    [SerializeField] private PlayerController teammate;
    /// <summary>
    /// All steal candidates; HandleSteal picks among them again on each steal gesture.
    /// </summary>
    [Tooltip("Reference to the closest opponent for steal targeting.")]
    [SerializeField] private PlayerController[] opponents;

    private PlayerController _player;
    private TouchInputManager _input;

    private void Start()
    {
        _player = GetComponent<PlayerController>();
        // The singleton is read only once. If it is null at Start, this bridge never subscribes.
        _input = TouchInputManager.Instance;

        if (_input == null)
        {
            Debug.LogError("PlayerInputBridge: No TouchInputManager found.");
            return;
        }

        Subscribe();
    }

    private void OnDestroy()
    {
        // Unsubscribe runs only when Start found the input manager, which matches the only case
        // where Subscribe ran.
        if (_input != null) Unsubscribe();
    }

    private void Subscribe()
    {
        _input.OnMoveInput += HandleMove;
        _input.OnJump += HandleJump;
        _input.OnShotStart += HandleShotStart;
        _input.OnShotRelease += HandleShotRelease;
        _input.OnDunkAttempt += HandleDunk;
        _input.OnTurboTap += HandleTurboTap;
        _input.OnTurboRelease += HandleTurboRelease;
        _input.OnStealAttempt += HandleSteal;
        _input.OnPass += HandlePass;
    }

    private void Unsubscribe()
    {
        _input.OnMoveInput -= HandleMove;
        _input.OnJump -= HandleJump;
        _input.OnShotStart -= HandleShotStart;
        _input.OnShotRelease -= HandleShotRelease;
        _input.OnDunkAttempt -= HandleDunk;
        _input.OnTurboTap -= HandleTurboTap;
        _input.OnTurboRelease -= HandleTurboRelease;
        _input.OnStealAttempt -= HandleSteal;
        _input.OnPass -= HandlePass;
    }

    // ---- Input handlers ----

    private void HandleTurboTap() => _player.TapTurbo();
    private void HandleTurboRelease() => _player.ReleaseTurbo();

    private void HandleMove(float dir) => _player.SetMoveInput(dir);

    private void HandleJump() => _player.Jump();

    private void HandleShotStart() => _player.StartShot();
    /// <summary>
    /// The charge time carried by the event is dropped; ReleaseShot is called with no arguments.
    /// </summary>
    private void HandleShotRelease(float chargeTime) => _player.ReleaseShot();

    /// <summary>
    /// A dunk gesture calls Jump, the same as the jump gesture.
    /// </summary>
    private void HandleDunk() => _player.Jump();

    private void HandleSteal(Vector2 direction)
    {
        // Check if opponent is within block range and we should block instead
        if (_player.AttemptBlock()) return;

        // Otherwise steal from nearest opponent
        float closestDist = float.MaxValue;
        PlayerController target = null;

        if (opponents != null)
        {
            foreach (var opp in opponents)
            {
                // Only opponents holding the ball are candidates, and null entries are skipped.
                if (opp == null || !opp.HasBall) continue;
                float dist = Vector2.Distance(transform.position, opp.transform.position);
                // A strict comparison means that on equal distances the opponent earlier in the
                // array wins.
                if (dist < closestDist)
                {
                    closestDist = dist;
                    target = opp;
                }
            }
        }

        // If nobody holds the ball, or the array is null, the gesture does nothing.
        if (target != null)
            _player.AttemptSteal(target);
    }

    private void HandlePass()
    {
        // A pass needs both an assigned teammate and this player holding the ball.
        if (teammate == null || !_player.HasBall) return;
        _player.PassTo(teammate);
    }
}
