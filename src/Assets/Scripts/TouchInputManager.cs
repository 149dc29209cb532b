using System;
using UnityEngine;

/// <summary>
/// Unified input manager that handles both touch (mobile) and keyboard (desktop) input.
/// Sits between raw input and game systems — game logic subscribes to events and actions,
/// never polls raw input directly.
///
/// Touch gestures:
///   Tap move-zone left / right   = move and jump on that side
///   Hold on SHOT button          = begin shot charge; release = fire
///   Swipe up near hoop           = dunk
///   Double-tap                   = turbo
///   Swipe sideways               = steal
///   Tap PASS button              = pass
///
/// Desktop keys:
///   A / Left Arrow               = move left
///   D / Right Arrow              = move right
///   Space / W / Up Arrow         = jump (W / Up near the hoop = dunk)
///   J / Z (hold + release)       = shoot
///   K / X                        = pass
///   L / C                        = turbo
///   S / Down Arrow               = steal right, or left while A / Left Arrow is held
/// </summary>
public class TouchInputManager : MonoBehaviour
{
    // ------------------------------------------------------------------ //
    //  Singleton
    // ------------------------------------------------------------------ //

    public static TouchInputManager Instance { get; private set; }

    // ------------------------------------------------------------------ //
    //  Events  (game logic subscribes, never reads raw input)
    // ------------------------------------------------------------------ //

    /// <summary>Horizontal move axis in [-1, 1].</summary>
    public event Action<float> OnMoveInput;

    /// <summary>Player jumps.</summary>
    public event Action OnJump;

    /// <summary>Player begins shot charge (finger down or J/Z pressed).</summary>
    public event Action OnShotStart;

    /// <summary>
    /// Shot released.
    /// <param name="chargeTime">Seconds the input was held.</param>
    /// </summary>
    public event Action<float> OnShotRelease;

    /// <summary>Dunk requested (swipe up or W / Up near the hoop).</summary>
    public event Action OnDunkAttempt;

    /// <summary>Turbo button tapped (edge, not hold).</summary>
    public event Action OnTurboTap;

    /// <summary>Turbo button released.</summary>
    public event Action OnTurboRelease;

    /// <summary>Steal requested, with the swipe or key direction.</summary>
    public event Action<Vector2> OnStealAttempt;

    /// <summary>Pass button tapped.</summary>
    public event Action OnPass;

    // ------------------------------------------------------------------ //
    //  Inspector settings
    // ------------------------------------------------------------------ //

    [Header("Screen Zones (fraction of screen width/height)")]
    [Tooltip("Touches on the left portion of the screen count as move-left.")]
    [SerializeField] private float moveZoneSplit = 0.35f;

    [Header("Gesture Thresholds")]
    [SerializeField] private float swipeMinDistance  = 40f;  // pixels
    [SerializeField] private float swipeMaxTime      = 0.4f; // seconds — slower = not a swipe
    /// <summary>
    /// Seconds between the Began of one tap and the next.
    /// </summary>
    [SerializeField] private float doubleTapWindow   = 0.3f;
    [SerializeField] private float swipeUpAngleMin   = 55f;  // degrees above horizontal
    /// <summary>
    /// Multiplied by Screen.dpi in IsNearHoop to get pixels.
    /// </summary>
    [SerializeField] private float dunkProximity     = 3f;   // inches on screen

    [Header("Hoop Reference (for dunk detection)")]
    [SerializeField] private Transform hoopTransform;

    [Header("UI Buttons (assign in inspector)")]
    [Tooltip("Screen-space RectTransform for the shoot button.")]
    [SerializeField] private RectTransform shootButtonRect;
    [Tooltip("Screen-space RectTransform for the pass button.")]
    [SerializeField] private RectTransform passButtonRect;

    // ------------------------------------------------------------------ //
    //  Public state
    // ------------------------------------------------------------------ //

    /// <summary>True when running on a mobile platform.</summary>
    public bool IsMobile { get; private set; }

    // ------------------------------------------------------------------ //
    //  Private fields
    // ------------------------------------------------------------------ //

    // One record per active touch, indexed by fingerId
    private struct TouchRecord
    {
        public Vector2 startPos;
        public float   startTime;
        public bool    handled;   // true once a button or double-tap has used this touch
    }

    /// <summary>
    /// Indexed directly by fingerId, so a finger with id 10 or higher gets no record: it is never
    /// marked handled and never tested as a swipe.
    /// </summary>
    private TouchRecord[] _touchRecords = new TouchRecord[10];

    // Move touch: identified by which side it landed on at Began
    private int _moveTouchId = -1;  // -1 = none

    // Double-tap detection
    private float _lastTapTime = 0f;

    // Shot charge state
    private bool  _isShotCharging  = false;
    private float _shotChargeStart  = 0f;
    private int   _shotTouchId      = -1;  // the finger on the shoot button

    // Desktop shot key state
    private bool _desktopShotHeld = false;

    // ------------------------------------------------------------------ //
    //  Lifecycle
    // ------------------------------------------------------------------ //

    private void Awake()
    {
        // A second instance destroys its own GameObject and returns at once, so Instance keeps
        // pointing at the first one.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);

        // Read once here, so each frame runs only the touch path or only the keyboard path, never
        // both.
        IsMobile = Application.isMobilePlatform;
    }

    private void Update()
    {
        if (IsMobile)
            ProcessTouchInput();
        else
            ProcessKeyboardInput();
    }

    // ------------------------------------------------------------------ //
    //  Mobile / touch processing
    // ------------------------------------------------------------------ //

    private void ProcessTouchInput()
    {
        int touchCount = Input.touchCount;

        for (int i = 0; i < touchCount; i++)
        {
            Touch touch = Input.GetTouch(i);
            // fingerId stays the same for one finger across frames, which is what ties Began, Held
            // and Ended together.
            int id = touch.fingerId;

            switch (touch.phase)
            {
                case TouchPhase.Began:
                    HandleTouchBegan(touch, id);
                    break;

                case TouchPhase.Stationary:
                case TouchPhase.Moved:
                    HandleTouchHeld(touch, id);
                    break;

                case TouchPhase.Ended:
                case TouchPhase.Canceled:
                    HandleTouchEnded(touch, id);
                    break;
            }
        }

        // Clear the move when no touches remain
        if (touchCount == 0 && _moveTouchId >= 0)
        {
            // Resets the move axis to 0 whenever the screen is empty, even if this finger's Ended
            // phase never arrived.
            _moveTouchId = -1;
            OnMoveInput?.Invoke(0f);
        }
    }

    private void HandleTouchBegan(Touch touch, int id)
    {
        // Store record
        if (id < _touchRecords.Length)
        {
            // Overwritten on every Began because fingerIds are reused. The handled flag starts
            // false for each new touch.
            _touchRecords[id] = new TouchRecord
            {
                startPos  = touch.position,
                startTime = Time.time,
                handled   = false
            };
        }

        Vector2 screenPos = touch.position;

        // Check button zones first (UI buttons override move zones)
        if (IsInsideRect(screenPos, shootButtonRect))
        {
            // Buttons are tested before double-tap and the move zones, so a touch on the shoot
            // button never moves, jumps or counts as a tap.
            _isShotCharging  = true;
            _shotChargeStart  = Time.time;
            _shotTouchId      = id;
            OnShotStart?.Invoke();
            // Marking the touch handled keeps its release from being read as a swipe.
            MarkHandled(id);
            return;
        }

        if (IsInsideRect(screenPos, passButtonRect))
        {
            OnPass?.Invoke();
            MarkHandled(id);
            return;
        }

        // Double-tap turbo
        float now = Time.time;
        // Compares the start times of two Began touches on any part of the screen. A turbo tap
        // uses up the touch, so it also gives no move or jump.
        if (now - _lastTapTime <= doubleTapWindow)
        {
            OnTurboTap?.Invoke();
            MarkHandled(id);
            _lastTapTime = 0f;  // reset so triple-tap doesn't double-fire
            return;
        }
        // Only touches that reach this point count as the first tap of a double-tap. Button
        // touches never do.
        _lastTapTime = now;

        // Move zone + jump
        float normX = screenPos.x / Screen.width;
        // normX lies in 0..1. With a split of 0.35, left is below 0.35 and right is above 0.65. A
        // tap in the middle 30% neither moves nor jumps, but it can still start a double-tap or a
        // swipe.
        if (normX < moveZoneSplit)
        {
            _moveTouchId = id;
            OnMoveInput?.Invoke(-1f);
            OnJump?.Invoke();
        }
        else if (normX > (1f - moveZoneSplit))
        {
            _moveTouchId = id;
            OnMoveInput?.Invoke(1f);
            OnJump?.Invoke();
        }
    }

    private void HandleTouchHeld(Touch touch, int id)
    {
        // Only the finger that started the move steers. Sliding into the middle sends 0 but that
        // finger stays the move finger.
        if (id == _moveTouchId)
        {
            float normX = touch.position.x / Screen.width;
            if (normX < moveZoneSplit)
                OnMoveInput?.Invoke(-1f);
            else if (normX > (1f - moveZoneSplit))
                OnMoveInput?.Invoke(1f);
            else
                OnMoveInput?.Invoke(0f);
        }
    }

    private void HandleTouchEnded(Touch touch, int id)
    {
        // Every ending touch except the shot finger fires OnTurboRelease, whether or not turbo was
        // tapped.
        Vector2 endPos = touch.position;

        // Shot release (only the finger that started it)
        if (_isShotCharging && id == _shotTouchId)
        {
            // The early return means the shot finger never releases turbo, clears the move or
            // counts as a swipe.
            _isShotCharging = false;
            float chargeTime = Time.time - _shotChargeStart;
            OnShotRelease?.Invoke(chargeTime);
            return;
        }

        // Turbo release
        OnTurboRelease?.Invoke();

        // Move zone release
        if (id == _moveTouchId)
        {
            _moveTouchId = -1;
            OnMoveInput?.Invoke(0f);
        }

        // Gesture detection (swipe)
        if (id < _touchRecords.Length && !_touchRecords[id].handled)
        {
            // Touches used by a button or a double-tap are skipped here.
            DetectSwipe(id, endPos);
        }
    }

    private void DetectSwipe(int id, Vector2 endPos)
    {
        TouchRecord record = _touchRecords[id];
        float elapsed = Time.time - record.startTime;

        if (elapsed > swipeMaxTime)
            return;  // too slow to be a swipe

        Vector2 delta = endPos - record.startPos;
        float distance = delta.magnitude;

        if (distance < swipeMinDistance)
            return;  // too short — might be a tap

        Vector2 direction = delta.normalized;
        // Using |x| folds left and right swipes into one range: 90 is straight up, 0 is flat, and
        // negative values point down. For example, delta (30, 52) gives about 60°, which is at
        // least 55, so it is a dunk when near the hoop.
        float angle = Mathf.Atan2(direction.y, Mathf.Abs(direction.x)) * Mathf.Rad2Deg;

        // A steep swipe away from the hoop, or one between 35° and swipeUpAngleMin, fires nothing.
        if (angle >= swipeUpAngleMin && IsNearHoop())
        {
            OnDunkAttempt?.Invoke();
        }
        else if (Mathf.Abs(angle) < 35f)
        {
            // Horizontal swipe → steal
            OnStealAttempt?.Invoke(direction);
        }
    }

    // ------------------------------------------------------------------ //
    //  Desktop / keyboard processing
    // ------------------------------------------------------------------ //

    private void ProcessKeyboardInput()
    {
        // --- Movement ---
        float moveDir = 0f;
        // Holding both directions cancels to 0. The axis is sent every frame, even when it is 0.
        if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))  moveDir -= 1f;
        if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow)) moveDir += 1f;
        OnMoveInput?.Invoke(moveDir);

        // --- Jump ---
        if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.W) ||
            Input.GetKeyDown(KeyCode.UpArrow))
        {
            // W / Up can mean jump OR dunk attempt — check proximity first
            if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
            {
                // Also reached by Space while W or Up is held. On desktop, IsNearHoop measures
                // from the mouse position.
                if (IsNearHoop())
                    OnDunkAttempt?.Invoke();
                else
                    OnJump?.Invoke();
            }
            else
            {
                OnJump?.Invoke();
            }
        }

        // --- Shoot (J / Z) ---
        if (Input.GetKeyDown(KeyCode.J) || Input.GetKeyDown(KeyCode.Z))
        {
            // This shares _shotChargeStart with the touch path. Pressing J or Z again while held
            // restarts the charge and fires OnShotStart again.
            _desktopShotHeld     = true;
            _shotChargeStart = Time.time;
            OnShotStart?.Invoke();
        }

        // Releasing either key ends the charge, even if the other one is still down.
        if (_desktopShotHeld && (Input.GetKeyUp(KeyCode.J) || Input.GetKeyUp(KeyCode.Z)))
        {
            _desktopShotHeld = false;
            float charge = Time.time - _shotChargeStart;
            OnShotRelease?.Invoke(charge);
        }

        // --- Pass (K / X) ---
        if (Input.GetKeyDown(KeyCode.K) || Input.GetKeyDown(KeyCode.X))
            OnPass?.Invoke();

        // --- Turbo (L / C) ---
        if (Input.GetKeyDown(KeyCode.L) || Input.GetKeyDown(KeyCode.C))
            OnTurboTap?.Invoke();

        // Fires on key-up whether or not a turbo tap was sent for that press.
        if (Input.GetKeyUp(KeyCode.L) || Input.GetKeyUp(KeyCode.C))
            OnTurboRelease?.Invoke();

        // --- Steal (S / Down; left while A / Left is held, otherwise right) ---
        if (Input.GetKeyDown(KeyCode.S) || Input.GetKeyDown(KeyCode.DownArrow))
        {
            // The direction is a unit vector like a normalized swipe, with right as the default.
            Vector2 dir = (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
                ? Vector2.left
                : Vector2.right;
            OnStealAttempt?.Invoke(dir);
        }
    }

    // ------------------------------------------------------------------ //
    //  Helpers
    // ------------------------------------------------------------------ //

    private bool IsInsideRect(Vector2 screenPos, RectTransform rect)
    {
        // An unassigned button is never hit, so touches there fall through to double-tap and the
        // move zones.
        if (rect == null) return false;
        return RectTransformUtility.RectangleContainsScreenPoint(rect, screenPos);
    }

    /// <summary>
    /// Returns true if the hoop's screen position is within dunkProximity inches
    /// of the first touch (or the mouse on desktop).
    /// </summary>
    private bool IsNearHoop()
    {
        // Without a hoop or a main camera this is always false: dunk swipes fire nothing, and W or
        // Up only jumps.
        if (hoopTransform == null || Camera.main == null)
            return false;

        Vector2 hoopScreen = Camera.main.WorldToScreenPoint(hoopTransform.position);
        Vector2 playerScreen = IsMobile && Input.touchCount > 0
            ? Input.GetTouch(0).position
            : (Vector2)Input.mousePosition;

        // Converts inches to pixels. For example, 3 in at 326 dpi is 978 px. Screen.dpi is 0 when
        // unknown, and then the check is always false.
        return Vector2.Distance(hoopScreen, playerScreen) < dunkProximity * Screen.dpi;
    }

    private void MarkHandled(int id)
    {
        // Ids past the array are ignored, the same way HandleTouchBegan ignores them.
        if (id < _touchRecords.Length)
            _touchRecords[id].handled = true;
    }
}
