using UnityEngine;

/// <summary>
/// The player avatar: 2.5D movement on the trapezoid court, turbo and stamina, the ball verbs
/// (shoot, dunk, pass, steal, block), scripted moves for inbounds and the tip-off, heat mode,
/// stat boosts, and the hooks the animation layer plugs into.
/// The ball's side of every verb lives in BasketballController; this class only decides when
/// and calls it. Feet sit at transform.position (sprite pivot at the feet), floor y runs from
/// CourtMinY (near sideline) to CourtMaxY (far sideline). Team 1 attacks the right hoop.
/// </summary>
public class PlayerController : MonoBehaviour
{
    public enum PlayerState { Idle, Running, Jumping, Shooting, Dunking, Celebrating, Dribbling, Defending }

    // ── Court geometry (shared, static) ───────────────────────

    private const float CourtMinY = -4.37f;      // near sideline (players' feet)
    private const float CourtMaxY = -1.3f;       // far sideline
    private const float HoopX = 10.61f;          // rim x of either hoop (team 1 attacks +x)
    private const float RimFloorY = BasketballController.BasketFloorY; // floor line under both rims
    private const float HalfWidthAtRimLine = 12.0f; // court half width on the rims' floor line
    private const float HalfWidthPerDepth = 0.5f;   // perspective: each unit nearer widens the floor this much per side
    private const float CourtEdgeMargin = 0.3f;     // a body stays this far inside the court edge
    private const float DefaultRimY = 0.5f;         // rim height when the hoop object is missing

    /// <summary>Half the court's width at a floor y. The court art is a perspective trapezoid:
    /// the far sideline (CourtMaxY) is narrower than the near one (CourtMinY).</summary>
    public static float HalfWidthAt(float floorY)
    {
        // Nearer the camera (lower y) is wider. One unit nearer than the rims' floor line gives
        // 12.5, one unit farther gives 11.5.
        return HalfWidthAtRimLine + (RimFloorY - floorY) * HalfWidthPerDepth;
    }

    /// <summary>Nearest point on the playable floor (inside the trapezoid, less a body's margin).</summary>
    public static Vector2 ClampToCourt(Vector2 p)
    {
        // Depth is clamped before the width is taken, so x is bounded by the width at a reachable
        // y. The margin keeps the body, not just the feet, inside.
        float y = Mathf.Clamp(p.y, CourtMinY, CourtMaxY);
        float half = HalfWidthAt(y) - CourtEdgeMargin;
        return new Vector2(Mathf.Clamp(p.x, -half, half), y);
    }

    /// <summary>Undoes the baked perspective: x is rescaled to the court's width on the rims'
    /// floor line, so positions at any depth compare in the same (undistorted) floor units.</summary>
    public static Vector2 ToOriginalCourt(Vector2 p)
    {
        float y = Mathf.Clamp(p.y, CourtMinY, CourtMaxY);
        // Width is taken at the clamped depth, but y is returned unchanged. A point at the court's
        // edge maps to x = 12 at any depth.
        return new Vector2(p.x * HalfWidthAtRimLine / HalfWidthAt(y), p.y);
    }

    // ── Tunables ──────────────────────────────────────────────

    [Header("Movement")]
    [SerializeField] private float baseRunSpeed = 4.6f;      // units/s at speed stat 0
    [SerializeField] private float runSpeedPerPoint = 0.3f;  // + per speed point (stat 5 = 6.1, 10 = 7.6)
    [SerializeField] private float depthSpeedScale = 0.65f;  // floor depth is foreshortened: y moves slower
    [SerializeField] private float turboMultiplier = 1.45f;

    [Header("Stamina (0-100)")]
    [SerializeField] private float baseTurboDrain = 28f;     // per second at stamina stat 0
    [SerializeField] private float turboDrainPerPoint = 1.4f; // less drain per stamina point
    [SerializeField] private float staminaRefill = 14f;      // per second while not on turbo
    [SerializeField] private float staminaRefillDelay = 0.5f;

    [Header("Jump")]
    [SerializeField] private float jumpDuration = 0.55f;
    [SerializeField] private float jumpHeight = 0.9f;        // root lift at the top of a plain jump

    [Header("Shooting")]
    [Tooltip("Seconds of holding for a full (100%) charge. 1 s makes charge time and charge percent the same number, the scale TeamAIController passes to AIShoot.")]
    [SerializeField] private float shotChargeTime = 1f;
    [Tooltip("The keyboard's jump shot releases itself at a charge in this range (the sweet spot is 0.6-0.8).")]
    [SerializeField] private float jumpShotChargeMin = 0.55f;
    [SerializeField] private float jumpShotChargeMax = 0.8f;
    [Tooltip("Charge error per missing shooting point (10 - three-point stat); a 10 shoots the charge he held.")]
    [SerializeField] private float chargeSpreadPerPoint = 0.02f;
    [SerializeField] private float shotFollowThrough = 0.3f;
    [SerializeField] private float chargeHop = 0.3f;         // HopHeight at full charge

    [Header("Dunk")]
    [SerializeField] private float baseDunkRange = 2.3f;     // from the rim's floor point, at dunk stat 0
    [SerializeField] private float dunkRangePerPoint = 0.07f; // stat 7 reaches TeamAIController's 2.8 dunk decision range
    [Tooltip("Gather on the floor before leaving the ground (SpriteSheetAnimator.dunkLiftDelay).")]
    [SerializeField] private float dunkLiftDelay = 0.1f;
    [Tooltip("Take-off to slam; the ball is slammed when it ends (SpriteSheetAnimator.dunkRiseTime).")]
    [SerializeField] private float dunkRiseTime = 0.4f;
    [SerializeField] private float dunkSlamTime = 0.3f;
    [SerializeField] private float dunkBallAboveRim = 0.4f;
    [SerializeField] private float defaultDunkReach = 0.4f;

    [Header("Defense")]
    [SerializeField] private float stealReachX = 1.3f;
    [SerializeField] private float stealReachY = 0.7f;
    [SerializeField] private float stealCooldown = 0.5f;
    [SerializeField] private float baseStealChance = 0.12f;
    [SerializeField] private float stealChancePerPoint = 0.025f;
    [SerializeField] private float blockReachX = 1.4f;       // same reach TeamAIController jumps from
    [SerializeField] private float blockReachY = 0.7f;
    [SerializeField] private float blockWindow = 0.35f;      // seconds after the release a shot can be swatted
    [SerializeField] private float baseBlockChance = 0.3f;
    [SerializeField] private float blockChancePerPoint = 0.04f;

    // Floor contact marker; CourtInitializer wires the "GroundCheck" child here by reflection.
    // The 2.5D floor is the feet's y (transform.position less RootLift), so it is kept only as that marker.
    [SerializeField] private Transform groundCheck;

    // ── Identity and control ──────────────────────────────────

    public int PlayerIndex { get; set; }          // 0,1 = team 1; 2,3 = team 2
    public int TeamIndex { get; set; } = 1;       // 1 attacks the right hoop, 2 the left
    public int ControlSlot { get; set; }          // 0 none, 1 = P1 (WASD / pad 1), 2 = P2 (arrows / pad 2)
    public bool isAIControlled;
    public bool isInbounding;
    public bool IsActivePlayer { get; private set; }

    public bool AllowOutOfBounds { get; set; }
    public Transform FaceTarget { get; set; }
    public float StealSkillBonus { get; set; }
    public float DunkContestSkill { get; set; }

    // ── Animation hooks (SpriteSheetAnimator sets these) ─────

    public event System.Action<PlayerState, PlayerState> OnStateChanged;
    public event System.Action OnPassThrown;
    public event System.Action OnStealAttempt;
    public System.Func<Vector3> ShotBallPosition { get; set; }
    public System.Func<float> DunkReachX { get; set; }
    public System.Func<bool> DunkIsReverse { get; set; }
    public System.Func<float> DunkExtraHeight { get; set; }
    public System.Func<Vector2> DunkPath { get; set; }

    // ── State ─────────────────────────────────────────────────

    private enum DunkPhase { None, Rise, Slam }

    private Rigidbody2D _rb;
    private SpriteRenderer _body;
    private BasketballController _ball;
    private Transform _leftHoop, _rightHoop;
    private CameraController _camera;
    private TeamData _team;

    /// <summary>
    /// Stats stay 5 until SetTeamData. Every use goes through Stat, which adds the band boost.
    /// </summary>
    private int _speedStat = 5, _dunkStat = 5, _threeStat = 5, _defenseStat = 5, _staminaStat = 5;
    private int _statBoost;

    private Vector2 _input;            // human / AI / legacy input, magnitude 0..1
    private bool _scripted;
    private Vector2 _scriptedMove;
    private bool _turboHeld;
    private float _lastTurboTime = -10f;
    private Vector2 _velocity;
    private float _rootLift;

    private bool _hasBall;
    private bool _charging;
    private bool _padCharge;           // charge started by the pad's Shoot button: released by it
    private float _chargeStart;
    private float _releaseAt;
    /// <summary>
    /// Timers start at -10, so follow-through, jumping and celebration read as over on the first
    /// frame.
    /// </summary>
    private float _shotFollowUntil = -10f;
    private bool _shotUp;              // his shot is in the air: the camera is told when it is over
    private Vector2 _lastReleasePos;

    private float _jumpStart = -10f;
    private bool _jumpContested;

    private DunkPhase _dunkPhase;
    private float _dunkT0;
    private Vector2 _dunkStartPos, _dunkTakeoff, _dunkSlamPos;
    private Vector3 _dunkBallFrom;
    private bool _dunkFacingLeft;
    private PlayerController _stuffedBy;

    private float _stealReadyAt;
    private float _celebrateUntil = -10f;

    public PlayerState CurrentState { get; private set; } = PlayerState.Idle;
    public bool HasBall => _hasBall;
    public bool IsMoving => _velocity.sqrMagnitude > 0.01f;
    /// <summary>
    /// Set only by a plain jump; a jump shot charges instead and never starts this timer.
    /// </summary>
    public bool IsJumping => Time.time - _jumpStart < jumpDuration;
    public bool IsChargingShot => _charging;
    public bool IsSlamming => _dunkPhase == DunkPhase.Slam;
    /// <summary>
    /// An index outside 0..PlayersPerGame-1 never counts as on fire.
    /// </summary>
    public bool IsHeatMode => GameManager.Instance != null && PlayerIndex >= 0   // GameManager keeps who is on fire
                              && PlayerIndex < GameManager.PlayersPerGame && GameManager.Instance.HeatMode[PlayerIndex];
    /// <summary>
    /// Holding turbo with an empty tank does nothing until stamina refills.
    /// </summary>
    public bool IsTurboActive => _turboHeld && Stamina > 0f;
    public bool ScriptedMovement => _scripted;
    public float Stamina { get; private set; } = 100f;
    public Vector2 Velocity => _velocity;

    /// <summary>Continuous charge hop (world units): he rises with the charge while holding a shot.</summary>
    public float HopHeight => _charging ? ChargePercent * chargeHop : 0f;

    /// <summary>How far the root is lifted off the floor (plain jumps); feet y - RootLift = the ground.</summary>
    public float RootLift => _rootLift;

    /// <summary>Floor point under the rim this player attacks.</summary>
    public Vector2 TargetRimFloor => new Vector2(RimPoint.x, RimFloorY);

    /// <summary>The rim-level slam point of a dunk: where the ball is at the top, before the slam.</summary>
    public Vector2 DunkBallStart
    {
        get
        {
            // The ball sits 0.15 short of the rim on the attacking side, raised dunkBallAboveRim
            // plus any animator-supplied extra.
            float extra = DunkExtraHeight != null ? DunkExtraHeight() : 0f;
            return new Vector2(RimPoint.x - AttackSide * 0.15f, RimPoint.y + dunkBallAboveRim + extra);
        }
    }

    public bool CanDunk
    {
        get
        {
            if (!_hasBall || Busy || isInbounding || _scripted) return false;
            BasketballController ball = Ball;
            if (ball == null || ball.Owner != this) return false;
            // Reach is 2.3 plus 0.07 per dunk point, e.g. 2.65 at stat 5 with no boost.
            return Vector2.Distance(Ground, TargetRimFloor) <= baseDunkRange + Stat(_dunkStat) * dunkRangePerPoint;
        }
    }

    /// <summary>
    /// While Busy, new shots, jumps and dunks are refused.
    /// </summary>
    private bool Busy => _dunkPhase != DunkPhase.None || _charging || IsJumping || Time.time < _shotFollowUntil;
    private float AttackSide => TeamIndex == 2 ? -1f : 1f;
    private Vector2 Ground => new Vector2(transform.position.x, transform.position.y - _rootLift);
    private int Stat(int baseStat) => baseStat + _statBoost;
    private float ChargePercent => _charging ? Mathf.Clamp01((Time.time - _chargeStart) / Mathf.Max(0.01f, shotChargeTime)) : 0f;
    private float RunSpeed => baseRunSpeed + Stat(_speedStat) * runSpeedPerPoint;
    private Color TeamColor => _team != null ? _team.primaryColor : Color.white;

    private BasketballController Ball
    {
        get
        {
            if (_ball == null)
            {
                // Found lazily, including an inactive ball. The scoring handler is subscribed each
                // time a reference is cached; OnDestroy unsubscribes.
                _ball = FindAnyObjectByType<BasketballController>(FindObjectsInactive.Include);
                if (_ball != null) _ball.OnBasketScored += HandleBasketScored;
            }
            return _ball;
        }
    }

    /// <summary>Aim point of the rim this player attacks (the hoop object, else the known rim spot).</summary>
    private Vector2 RimPoint
    {
        get
        {
            bool right = TeamIndex != 2;
            Transform hoop = right ? _rightHoop : _leftHoop;
            if (hoop == null)
            {
                // A missing hoop leaves the cache null, so the name search repeats on every read
                // until the object exists.
                GameObject go = GameObject.Find(right ? "RightHoop" : "LeftHoop");
                if (go != null) hoop = go.transform;
                if (right) _rightHoop = hoop; else _leftHoop = hoop;
            }
            // Without a hoop object, the rim is at x ±10.61 (by team) and y 0.5.
            return hoop != null ? (Vector2)hoop.position : new Vector2(AttackSide * HoopX, DefaultRimY);
        }
    }

    // ── Init ──────────────────────────────────────────────────

    void Awake()
    {
        _rb = GetComponent<Rigidbody2D>();
        _body = GetComponent<SpriteRenderer>();
        if (_rb != null)
        {
            // No gravity, because floor depth is the y axis. Height comes only from the root lift.
            _rb.gravityScale = 0f;
            _rb.linearDamping = 0f; // velocity is set every frame; damping would only shave the speed
        }
        // Without a sprite-sheet animator the ball is held over the head; SpriteSheetAnimator replaces this.
        ShotBallPosition = DefaultShotBallPosition;
    }

    void Start()
    {
        // Face the hoop this team attacks before the first input.
        SetFacingLeft(TeamIndex == 2);

        // BandBoostManager boosts players by index (0,1 team 1; 2,3 team 2).
        if (BandBoostManager.Instance != null)
        {
            // Each player's Start rebuilds and resends the whole set of four, indexed by
            // PlayerIndex. A player with an index outside 0..3 is left out.
            var byIndex = new PlayerController[4];
            foreach (PlayerController p in FindObjectsByType<PlayerController>(FindObjectsSortMode.None))
                if (p.PlayerIndex >= 0 && p.PlayerIndex < byIndex.Length) byIndex[p.PlayerIndex] = p;
            BandBoostManager.Instance.SetPlayers(byIndex);
        }
    }

    void OnDestroy()
    {
        if (_ball != null) _ball.OnBasketScored -= HandleBasketScored;
    }

    /// <summary>Reads this player's stats (slot 1 or 2 of the team) from the team's data.</summary>
    public void SetTeamData(TeamData team, int slot)
    {
        _team = team;
        if (team == null) return;
        // Any slot other than 2 reads the player1 fields.
        bool first = slot != 2;
        _speedStat = first ? team.player1Speed : team.player2Speed;
        _dunkStat = first ? team.player1Dunk : team.player2Dunk;
        _threeStat = first ? team.player1ThreePoint : team.player2ThreePoint;
        _defenseStat = first ? team.player1Defense : team.player2Defense;
        _staminaStat = first ? team.player1Stamina : team.player2Stamina;
    }

    /// <summary>Marks the human-driven member of the pair (or the AI's on-ball man).</summary>
    public void SetActivePlayer(bool active)
    {
        IsActivePlayer = active;
        // A controller that just left him must not leave him running.
        _input = Vector2.zero;
        _turboHeld = false;
    }

    // ── Frame ─────────────────────────────────────────────────

    void Update()
    {
        BasketballController ball = Ball;
        // The ball went to someone else (steal, reset, inbound hand-over): he no longer has it.
        if (_hasBall && ball != null && ball.Owner != this) DropPossession();
        // The camera is told exactly once per shot, as soon as the ball leaves flight or is gone.
        if (_shotUp && (ball == null || ball.CurrentState != BasketballController.BallState.InFlight))
        {
            _shotUp = false;
            if (_camera != null) _camera.OnShotResolved();
        }

        // Shot release runs before the dunk, jump and move steps, so a shot fired this frame
        // already plants him. The state is computed last, so OnStateChanged sees this frame's
        // outcome.
        ReadPadShoot();
        if (_charging && Time.time >= _releaseAt) LaunchShot();
        UpdateDunk();
        UpdateJump();
        Move();
        UpdateFacing();
        SetState(ComputeState());
    }

    /// <summary>The pad's Shoot button (and the touch SHOOT pad) for this man's control slot:
    /// charge while held, shoot on release. Without the ball it is a jump.</summary>
    private void ReadPadShoot()
    {
        // Only the active, human-controlled man of this slot reads the pad, and not while
        // inbounding, scripted or paused.
        if (ControlSlot <= 0 || !IsActivePlayer || isAIControlled || isInbounding || _scripted) return;
        if (PauseMenu.BlocksInput) return;

        if (PadInput.Pressed(ControlSlot, PadInput.Button.Shoot))
        {
            // _padCharge is set only if StartCharge accepted. A pad charge ends on button release,
            // or at full charge through _releaseAt.
            if (_hasBall) { StartCharge(shotChargeTime); _padCharge = _charging; }
            else Jump();
        }
        else if (_charging && _padCharge && PadInput.Released(ControlSlot, PadInput.Button.Shoot))
        {
            LaunchShot();
        }
    }

    private void Move()
    {
        float dt = Time.deltaTime;
        if (_dunkPhase != DunkPhase.None)
        {
            if (_rb != null) _rb.linearVelocity = Vector2.zero; // the dunk places him itself
            // Stamina keeps refilling during a dunk, after the usual delay.
            RefillStamina(dt);
            return;
        }

        Vector2 dir = MoveDirection();
        float speed = RunSpeed;
        bool moving = dir.sqrMagnitude > 0.0001f;
        bool burning = moving && IsTurboActive;
        if (burning) speed *= turboMultiplier;
        // Depth moves at 0.65 of the speed. At speed 5, full input gives 6.1 across and about 3.97
        // into the court; turbo multiplies both by 1.45.
        _velocity = new Vector2(dir.x * speed, dir.y * speed * depthSpeedScale);
        if (_rb != null) _rb.linearVelocity = _velocity;

        if (burning)
        {
            _lastTurboTime = Time.time;
            if (!IsHeatMode) // on fire: unlimited turbo
                Stamina = Mathf.Max(0f, Stamina - (baseTurboDrain - Stat(_staminaStat) * turboDrainPerPoint) * dt);
        }
        else RefillStamina(dt);

        // Court containment on the feet; the root lift rides on top.
        Vector2 ground = Ground;
        // When out of bounds is allowed, only depth is clamped and x is free.
        Vector2 kept = AllowOutOfBounds
            ? new Vector2(ground.x, Mathf.Clamp(ground.y, CourtMinY, CourtMaxY))
            : ClampToCourt(ground);
        PlaceGround(kept);
    }

    private void RefillStamina(float dt)
    {
        // Refill waits 0.5 s after the last turbo frame. At 14/s an empty tank fills in about 7.1
        // s.
        if (Time.time - _lastTurboTime > staminaRefillDelay)
            Stamina = Mathf.Min(100f, Stamina + staminaRefill * dt);
    }

    /// <summary>Where he is being asked to go: a scripted move wins, a planted shooter or an
    /// inbounder waiting at his spot stands still, otherwise the last input.</summary>
    private Vector2 MoveDirection()
    {
        // A scripted move wins even over a charge or an inbound stand.
        if (_scripted) return Vector2.ClampMagnitude(_scriptedMove, 1f);
        if (_charging || Time.time < _shotFollowUntil || isInbounding) return Vector2.zero;
        return _input;
    }

    /// <summary>Puts his feet at a floor point, keeping the current root lift.</summary>
    private void PlaceGround(Vector2 ground)
    {
        Vector3 p = transform.position;
        // The root lift is kept, so moving the feet during a jump preserves its height. The
        // transform is written only for a change over 0.0001.
        float y = ground.y + _rootLift;
        if (Mathf.Abs(p.x - ground.x) > 0.0001f || Mathf.Abs(p.y - y) > 0.0001f)
            transform.position = new Vector3(ground.x, y, p.z);
    }

    private void UpdateFacing()
    {
        if (_dunkPhase != DunkPhase.None) { SetFacingLeft(_dunkFacingLeft); return; }
        // While shooting he faces the rim he attacks.
        if (_charging || Time.time < _shotFollowUntil) { SetFacingLeft(RimPoint.x < transform.position.x); return; }
        if (FaceTarget != null)
        {
            float dx = FaceTarget.position.x - transform.position.x;
            // The 0.05 dead zone stops flip-flopping when the target is almost straight above or
            // below.
            if (Mathf.Abs(dx) > 0.05f) SetFacingLeft(dx < 0f);
            return;
        }
        float mx = MoveDirection().x;
        if (Mathf.Abs(mx) > 0.1f) SetFacingLeft(mx < 0f);
    }

    private void SetFacingLeft(bool left)
    {
        if (_body != null && _body.flipX != left) _body.flipX = left;
    }

    private PlayerState ComputeState()
    {
        // Priority is dunk, shot, jump, movement, celebration, defending, idle. A celebration
        // shows only while standing still.
        if (_dunkPhase != DunkPhase.None) return PlayerState.Dunking;
        if (_charging || Time.time < _shotFollowUntil) return PlayerState.Shooting;
        if (IsJumping) return PlayerState.Jumping;
        if (IsMoving) return _hasBall ? PlayerState.Dribbling : PlayerState.Running;
        if (Time.time < _celebrateUntil) return PlayerState.Celebrating;
        BasketballController ball = Ball;
        if (ball != null && ball.Owner != null && ball.Owner.TeamIndex != TeamIndex) return PlayerState.Defending;
        return PlayerState.Idle;
    }

    private void SetState(PlayerState next)
    {
        // Listeners hear only real transitions, so per-change work like GameFeelManager's trigger
        // reset runs once.
        if (next == CurrentState) return;
        PlayerState prev = CurrentState;
        CurrentState = next;
        OnStateChanged?.Invoke(prev, next);
    }

    // ── Movement input ────────────────────────────────────────

    /// <summary>Legacy side-view input: horizontal only.</summary>
    public void SetMoveInput(float x)
    {
        _input = new Vector2(Mathf.Clamp(x, -1f, 1f), 0f);
    }

    /// <summary>Human input on the floor (x across, y into the court), each -1..1.</summary>
    public void SetMoveInput2D(float x, float y)
    {
        _input = Vector2.ClampMagnitude(new Vector2(x, y), 1f);
    }

    /// <summary>TeamAIController's steering: a direction times a pace of 0..1.</summary>
    public void AIMoveInDirection(Vector2 dirTimesPace)
    {
        _input = Vector2.ClampMagnitude(dirTimesPace, 1f);
    }

    /// <summary>Scripted move (inbound walk, tip-off stand): direction times 0..1; overrides input.</summary>
    public void SetScriptedMove(Vector2 dirTimesSpeed)
    {
        // Stays on until ClearScriptedMove. While on, shots, jumps, dunks and steals are refused.
        _scripted = true;
        _scriptedMove = dirTimesSpeed;
    }

    public void ClearScriptedMove()
    {
        _scripted = false;
        _scriptedMove = Vector2.zero;
    }

    public float GetMoveInputX() => MoveDirection().x;
    public float GetMoveInputY() => MoveDirection().y;

    /// <summary>Turbo while held: called every frame the button is down.</summary>
    public void TapTurbo() => _turboHeld = true;
    public void ReleaseTurbo() => _turboHeld = false;
    public void AISetTurbo(bool on) => _turboHeld = on;

    // ── Possession ────────────────────────────────────────────

    /// <summary>The player's side of a pickup; always paired with ball.PickUp / AttachTo.</summary>
    public void GainBall()
    {
        // Gaining the ball cancels any charge and cuts a celebration short.
        _hasBall = true;
        _charging = false;
        _celebrateUntil = -10f;
        if (SwitchPlayerManager.Instance != null) SwitchPlayerManager.Instance.NotifyPossessionGained(this);
    }

    /// <summary>The player's side of losing the ball; the caller moves the ball itself.</summary>
    public void LoseBall()
    {
        DropPossession();
    }

    /// <summary>Takes the ball outright (tip-off): the ball's pickup and his own.</summary>
    public void GrabBall()
    {
        BasketballController ball = Ball;
        if (ball == null) return;
        // A hidden ball is reactivated before the pickup.
        if (!ball.gameObject.activeSelf) ball.gameObject.SetActive(true);
        ball.PickUp(this);
        GainBall();
    }

    private void DropPossession()
    {
        _hasBall = false;
        _charging = false;
        // Losing the ball mid-rise cancels the dunk. A slam already under way runs its remaining
        // time.
        if (_dunkPhase == DunkPhase.Rise) _dunkPhase = DunkPhase.None;
    }

    // ── Passing ───────────────────────────────────────────────

    public void PassTo(PlayerController receiver)
    {
        // _hasBall is cleared before ball.Pass, so Update does not treat the handover as lost
        // possession.
        if (receiver == null || receiver == this || !_hasBall || _dunkPhase != DunkPhase.None) return;
        BasketballController ball = Ball;
        if (ball == null || ball.Owner != this) return;

        _charging = false;
        _hasBall = false;
        SetFacingLeft(receiver.transform.position.x < transform.position.x);
        OnPassThrown?.Invoke();
        ball.Pass(this, receiver);
        Debug.Log($"[Player] {name} passes to {receiver.name}");
    }

    public void PassToTeammate()
    {
        PlayerController mate = Teammate();
        if (mate != null) PassTo(mate);
    }

    public void AIPassToTeammate() => PassToTeammate();

    /// <summary>Pass if he has the ball; otherwise call for it (an AI teammate answers).</summary>
    public void PassOrRequestBall()
    {
        if (_hasBall) { PassToTeammate(); return; }
        PlayerController mate = Teammate();
        if (mate == null || !mate.HasBall) return;
        Debug.Log($"[Player] {name} calls for the ball");
        // An inbounder still walking the ball out keeps it until he is on his spot.
        if (mate.isAIControlled && !mate.ScriptedMovement) mate.PassTo(this);
    }

    private PlayerController Teammate()
    {
        // The first other player on the team in unsorted find order.
        foreach (PlayerController p in FindObjectsByType<PlayerController>(FindObjectsSortMode.None))
            if (p != this && p.TeamIndex == TeamIndex) return p;
        return null;
    }

    // ── Shooting ──────────────────────────────────────────────

    /// <summary>Begins charging a shot; released by ReleaseShot or at full charge.</summary>
    public void StartShot() => StartCharge(shotChargeTime);

    public void ReleaseShot()
    {
        if (_charging) LaunchShot();
    }

    /// <summary>AI shot: charges for `charge` of a full charge (0..1, the same scale as
    /// ShotAccuracy's sweet spot) and releases by itself.</summary>
    public void AIShoot(float charge) => StartCharge(Mathf.Clamp01(charge) * shotChargeTime);

    /// <summary>Jump: with the ball it is the keyboard's jump shot (released by itself at the top,
    /// in the sweet spot give or take); without it a jump that contests shots and dunks.</summary>
    public void Jump()
    {
        if (Busy || isInbounding || _scripted) return;
        if (_hasBall)
        {
            // The release point is drawn fresh each jump, between 0.55 and 0.8 of a full charge.
            StartCharge(Random.Range(jumpShotChargeMin, jumpShotChargeMax) * shotChargeTime);
            return;
        }
        _jumpStart = Time.time;
        // Contests at take-off. UpdateJump retries each frame of the jump until something has been
        // contested.
        _jumpContested = TryContest(out _);
    }

    private void StartCharge(float releaseAfter)
    {
        // The same guards as Jump, plus he must still own the ball.
        if (!_hasBall || Busy || isInbounding || _scripted) return;
        BasketballController ball = Ball;
        if (ball == null || ball.Owner != this) return;
        _charging = true;
        _padCharge = false;
        _chargeStart = Time.time;
        _releaseAt = Time.time + releaseAfter;
        SetState(PlayerState.Shooting); // the ball follows ShotBallPosition from now on
    }

    /// <summary>Lets the shot go at the rim he attacks. The ball decides make or miss (charge,
    /// distance, heat) and 2 or 3 points (its own arc test from where he stood).</summary>
    private void LaunchShot()
    {
        // Read before _charging clears, since ChargePercent is 0 when not charging.
        float charge = ChargePercent;
        _charging = false;
        _padCharge = false;
        BasketballController ball = Ball;
        // A charge whose ball was lost ends here with nothing thrown.
        if (!_hasBall || ball == null || ball.Owner != this) return;

        // Error is ±0.02 per point below 10, e.g. ±0.10 at shooting 5; stat 10 or more gives none.
        // The result stays in 0..1.
        float spread = Mathf.Max(0f, 10 - Stat(_threeStat)) * chargeSpreadPerPoint;
        charge = Mathf.Clamp01(charge + Random.Range(-spread, spread));

        _lastReleasePos = Ground;
        _shotFollowUntil = Time.time + shotFollowThrough;
        _hasBall = false;
        ball.Shoot(RimPoint, charge, !isAIControlled);
        Debug.Log($"[Player] {name} shoots from ({_lastReleasePos.x:F2},{_lastReleasePos.y:F2}), charge {charge:F2}");

        if (_camera == null) _camera = FindAnyObjectByType<CameraController>();
        if (_camera != null) _camera.OnShotLaunched();
        _shotUp = true;
    }

    private Vector3 DefaultShotBallPosition()
    {
        // A height of 1.7 is used when there is no sprite. The ball is held 5% above the top, 0.25
        // ahead in the facing direction, and rises with the charge hop.
        float height = _body != null && _body.sprite != null ? _body.bounds.size.y : 1.7f;
        float forward = _body != null && _body.flipX ? -0.25f : 0.25f;
        Vector3 p = transform.position;
        return new Vector3(p.x + forward, p.y + height * 1.05f + HopHeight, p.z);
    }

    /// <summary>Made baskets: celebration, big-play cues and the band meter for the scorer.</summary>
    private void HandleBasketScored(int team, int points, int playerIndex)
    {
        // Every player hears every basket; only the scorer reacts.
        if (playerIndex != PlayerIndex || team != TeamIndex) return;
        _celebrateUntil = Time.time + 1f;
        if (points == 3)
        {
            if (BigPlayDirector.Instance != null)
                BigPlayDirector.Instance.PlayThreePointerSequence(_lastReleasePos, RimPoint, true, IsHeatMode, TeamColor);
            if (BandBoostManager.Instance != null) BandBoostManager.Instance.OnThreePointer(team);
        }
        if (BandBoostManager.Instance != null) BandBoostManager.Instance.OnBasket(team);
    }

    // ── Dunks ─────────────────────────────────────────────────

    /// <summary>Takes off for a dunk near the rim: gather, rise with the ball to the slam point,
    /// slam (IsSlamming), land. A defender next to the take-off may stuff it.</summary>
    public void AttemptDunk()
    {
        if (!CanDunk) return;
        BasketballController ball = Ball;
        float side = AttackSide;
        Vector2 rimFloor = TargetRimFloor;
        Vector2 path = DunkPath != null ? DunkPath() : Vector2.zero;
        bool reverse = DunkIsReverse != null && DunkIsReverse();
        float reach = DunkReachX != null ? Mathf.Abs(DunkReachX()) : defaultDunkReach;
        // The slam point's distance out from the rim: the pose's path.y if given, else the reach.
        float slamOut = path.y > 0f ? path.y : reach;

        _dunkStartPos = Ground;
        // If he is closer to the rim than the pose's take-off distance path.x, he is moved back
        // out to it. For example, path.x 1.0 with the rim floor at x 10.61 for team 1 gives
        // take-off x 9.61.
        _dunkTakeoff = _dunkStartPos;
        // The pose's own take-off distance: a man closer than that steps out during the gather.
        if (path.x > 0f && (rimFloor.x - _dunkTakeoff.x) * side < path.x)
            _dunkTakeoff.x = rimFloor.x - side * path.x;
        _dunkSlamPos = new Vector2(rimFloor.x - side * slamOut, rimFloor.y);
        // A reverse faces away from the rim.
        _dunkFacingLeft = reverse ? side > 0f : side < 0f; // a reverse slams with his back to the rim
        _dunkBallFrom = ball.transform.position;
        _dunkPhase = DunkPhase.Rise;
        _dunkT0 = Time.time;
        _stuffedBy = null;
        _input = Vector2.zero;

        // A defender right at the take-off gets his chance to stuff it.
        foreach (PlayerController o in FindObjectsByType<PlayerController>(FindObjectsSortMode.None))
        {
            // Each opponent in contest reach of the take-off with DunkContestSkill above 0 rolls
            // once. The first success stuffs the dunk.
            if (o.TeamIndex == TeamIndex || o.DunkContestSkill <= 0f || !o.InContestReach(_dunkStartPos)) continue;
            if (Random.value < o.DunkContestSkill) { _stuffedBy = o; break; }
        }
        // The slow-motion rise and the BOOM! play out while he is in the air.
        if (_stuffedBy == null && BigPlayDirector.Instance != null) BigPlayDirector.Instance.PlayDunkSequence(this, TeamColor);
        SetState(PlayerState.Dunking);
        Debug.Log($"[Player] {name} takes off for a{(reverse ? " reverse" : "")} dunk from ({_dunkStartPos.x:F2},{_dunkStartPos.y:F2})");
    }

    private void UpdateDunk()
    {
        if (_dunkPhase == DunkPhase.None) return;
        float t = Time.time - _dunkT0;
        if (_dunkPhase == DunkPhase.Slam)
        {
            // The slam holds for dunkSlamTime after the rise: 0.4 + 0.3 = 0.7 s from take-off by
            // default.
            if (t >= dunkRiseTime + dunkSlamTime) _dunkPhase = DunkPhase.None;
            return;
        }

        BasketballController ball = Ball;
        // Losing the ball mid-rise ends the dunk, since DropPossession clears Rise.
        if (ball == null || ball.Owner != this) { DropPossession(); return; }

        Vector2 before = Ground;
        Vector2 pos;
        if (t < dunkLiftDelay)
            pos = Vector2.Lerp(_dunkStartPos, _dunkTakeoff, t / Mathf.Max(0.01f, dunkLiftDelay));
        else
        {
            // Ease-out: halfway through the rise (k 0.5) he has covered 0.75 of the way to the
            // slam point.
            float k = Mathf.Clamp01((t - dunkLiftDelay) / Mathf.Max(0.01f, dunkRiseTime - dunkLiftDelay));
            pos = Vector2.Lerp(_dunkTakeoff, _dunkSlamPos, 1f - (1f - k) * (1f - k));
        }
        PlaceGround(pos);
        // Velocity comes from the glide, so IsMoving and Velocity reflect the dunk's motion.
        _velocity = Time.deltaTime > 0f ? (pos - before) / Time.deltaTime : Vector2.zero;

        // The ball rides up with his hands to the slam point.
        float b = Mathf.Clamp01(t / Mathf.Max(0.01f, dunkRiseTime));
        // The b² ease-in reaches DunkBallStart exactly at dunkRiseTime, when Slam takes over.
        ball.transform.position = Vector3.Lerp(_dunkBallFrom, DunkBallStart, b * b);

        if (t >= dunkRiseTime) Slam(ball);
    }

    private void Slam(BasketballController ball)
    {
        _dunkPhase = DunkPhase.Slam;
        _velocity = Vector2.zero;
        _hasBall = false;
        Vector2 rim = RimPoint;
        // Unparented from his hands so the release or score moves it in world space.
        ball.transform.SetParent(null);
        ball.transform.position = new Vector3(rim.x, rim.y + 0.2f, 0f);

        if (_stuffedBy != null)
        {
            // Swatted at the rim: the ball pops back out toward center court.
            ball.Release(new Vector2(-AttackSide * Random.Range(2f, 4f), Random.Range(1f, 3f)));
            GameSfx.Announce(GameSfx.CallBlock, true);
            if (BigPlayDirector.Instance != null) BigPlayDirector.Instance.InterruptAll();   // stuffed in the air: no big play
            Debug.Log($"[Player] {_stuffedBy.name} stuffs {name}'s dunk");
            _stuffedBy = null;
            return;
        }

        ball.ForceDunkScore(TeamIndex, PlayerIndex, IsHeatMode);
        GameManager gm = GameManager.Instance;
        if (gm != null) gm.RegisterDunk();   // the ball awards the points
        if (BandBoostManager.Instance != null) BandBoostManager.Instance.OnDunk(TeamIndex);
        if (ScreenShake.Instance != null) ScreenShake.Instance.ShakeDunk();
        GameFeelManager feel = FindAnyObjectByType<GameFeelManager>();
        if (feel != null) feel.TriggerBallSquash();
        Debug.Log($"[Player] {name} DUNKS (team {TeamIndex})");
    }

    // ── Jumps, blocks and dunk contests ───────────────────────

    private void UpdateJump()
    {
        float t = Time.time - _jumpStart;
        // A sine arc peaking at jumpHeight halfway, 0.9 at 0.275 s by default. It is 0 once the
        // jump is over.
        float lift = t < jumpDuration ? Mathf.Sin(Mathf.PI * t / jumpDuration) * jumpHeight : 0f;
        if (t < jumpDuration && !_jumpContested) _jumpContested = TryContest(out _);

        // The feet are read before the lift changes, so only the root rises and the floor point
        // stays.
        if (Mathf.Abs(lift - _rootLift) > 0.0001f)
        {
            Vector2 ground = Ground;
            _rootLift = lift;
            PlaceGround(ground);
        }
    }

    /// <summary>Goes up at a shot just released within reach (or a dunk taking off next to him).
    /// True when it swatted the shot or stuffs the dunk.</summary>
    public bool AttemptBlock()
    {
        TryContest(out bool won);
        return won;
    }

    /// <summary>One contest of whatever is in reach: an opponent's shot in its first moments, or an
    /// opponent rising for a dunk. Returns whether there was anything to contest.</summary>
    private bool TryContest(out bool won)
    {
        won = false;
        BasketballController ball = Ball;
        // Only within 0.35 s of release, and measured from where the shot left, not the ball's
        // current spot.
        if (ball != null && ball.CurrentState == BasketballController.BallState.InFlight
            && ball.ShooterTeam != TeamIndex && Time.time - ball.ShotLaunchTime <= blockWindow
            && InContestReach(ball.ShotOrigin))
        {
            // 0.3 plus 0.04 per defense point, e.g. 0.5 at defense 5.
            won = Random.value < baseBlockChance + Stat(_defenseStat) * blockChancePerPoint;
            if (won)
            {
                ball.Reject(this);
                GameSfx.Announce(GameSfx.CallBlock, true);
                Debug.Log($"[Player] {name} BLOCKS the shot");
            }
            // True whether won or lost, so a jump contests a shot only once.
            return true;
        }

        foreach (PlayerController o in FindObjectsByType<PlayerController>(FindObjectsSortMode.None))
        {
            // Only a rising dunk not already stuffed. The first one in reach takes the single
            // roll.
            if (o.TeamIndex == TeamIndex || o._dunkPhase != DunkPhase.Rise || o._stuffedBy != null) continue;
            if (!InContestReach(o.Ground)) continue;
            // Half the block odds, or DunkContestSkill if higher; at defense 5 that is 0.25.
            float chance = Mathf.Max(DunkContestSkill, baseBlockChance * 0.5f + Stat(_defenseStat) * blockChancePerPoint * 0.5f);
            won = Random.value < chance;
            if (won) o._stuffedBy = this;
            return true;
        }
        return false;
    }

    private bool InContestReach(Vector2 floorPoint)
    {
        Vector2 gap = floorPoint - Ground;
        // Reach is a floor box, 1.4 across by 0.7 deep, not a circle.
        return Mathf.Abs(gap.x) <= blockReachX && Mathf.Abs(gap.y) <= blockReachY;
    }

    // ── Steals ────────────────────────────────────────────────

    /// <summary>Close enough to swipe at him (depth counts less than distance across).</summary>
    public bool InStealReach(PlayerController other)
    {
        if (other == null || other == this) return false;
        Vector2 gap = other.Ground - Ground;
        return Mathf.Abs(gap.x) <= stealReachX && Mathf.Abs(gap.y) <= stealReachY;
    }

    /// <summary>A swipe at the target's ball: defense, the bonus the AI sets, and a shooter
    /// caught charging all raise the odds.</summary>
    public void AttemptSteal(PlayerController target)
    {
        if (target == null || target.TeamIndex == TeamIndex || Time.time < _stealReadyAt) return;
        if (_hasBall || _dunkPhase != DunkPhase.None || _charging || _scripted || isInbounding) return;
        // The cooldown starts before the reach and possession checks, so a whiff still swings,
        // plays the sound and waits 0.5 s.
        _stealReadyAt = Time.time + stealCooldown;

        SetFacingLeft(target.transform.position.x < transform.position.x);
        OnStealAttempt?.Invoke();
        GameSfx.Play(GameSfx.StealSwipe);

        BasketballController ball = Ball;
        if (ball == null || !target.HasBall || ball.Owner != target || !InStealReach(target)
            || target._dunkPhase != DunkPhase.None || target.isInbounding) return;

        // For example, defense 5 with no bonus against speed 5 not charging gives 0.12 + 0.125 -
        // 0.05 = 0.195, kept within 0.05..0.9.
        float chance = baseStealChance + Stat(_defenseStat) * stealChancePerPoint + StealSkillBonus
                       - target.Stat(target._speedStat) * 0.01f
                       + (target.IsChargingShot ? 0.25f : 0f);
        if (Random.value >= Mathf.Clamp(chance, 0.05f, 0.9f)) return;

        // The victim loses first, then the ball is picked up, then his side of the pickup.
        target.LoseBall();
        ball.PickUp(this);
        GainBall();

        if (GameManager.Instance != null) GameManager.Instance.RegisterSteal();
        if (BigPlayDirector.Instance != null) BigPlayDirector.Instance.PlayStealSequence(target);
        if (BandBoostManager.Instance != null) BandBoostManager.Instance.OnSteal(TeamIndex);
        GameSfx.Play(GameSfx.StealGrunt);
        bool victimIsHuman = target.ControlSlot > 0 && !target.isAIControlled;
        GameSfx.Announce(victimIsHuman ? GameSfx.CallStolenFromYou : GameSfx.CallSteal);
        Debug.Log($"[Player] {name} STEALS from {target.name}");
    }

    /// <summary>Swipe at the nearest opponent (the handler if he is in reach).</summary>
    public void AttemptStealNearest()
    {
        PlayerController best = null;
        float bestDist = float.MaxValue;
        foreach (PlayerController o in FindObjectsByType<PlayerController>(FindObjectsSortMode.None))
        {
            if (o.TeamIndex == TeamIndex) continue;
            // A handler in reach gets 100 subtracted, so he beats any closer opponent.
            float d = Vector2.Distance(o.Ground, Ground) - (o.HasBall && InStealReach(o) ? 100f : 0f);
            if (d < bestDist) { bestDist = d; best = o; }
        }
        if (best != null) AttemptSteal(best);
    }

    public void AIAttemptSteal()
    {
        BasketballController ball = Ball;
        PlayerController holder = ball != null ? ball.Owner : null;
        if (holder != null && holder.TeamIndex != TeamIndex) AttemptSteal(holder);
        else AttemptStealNearest();
    }

    // ── Heat mode and band boost ──────────────────────────────

    /// <summary>On fire (GameManager counts the makes): shots get the ball's heat bonus and
    /// turbo costs no stamina.</summary>
    public void ActivateHeatMode()
    {
        if (AudioManager.Instance != null) AudioManager.Instance.StartHeatModeMusic();
        Debug.Log($"[Player] {name} is ON FIRE");
    }

    public void EndHeatMode()
    {
        // The music stops only when nobody is left on fire.
        bool anyOnFire = GameManager.Instance != null && System.Array.IndexOf(GameManager.Instance.HeatMode, true) >= 0;
        if (!anyOnFire && AudioManager.Instance != null) AudioManager.Instance.StopHeatModeMusic();
        Debug.Log($"[Player] {name} cools off");
    }

    /// <summary>Band boost: every stat (speed, dunk, shooting, defense, stamina) up by `amount`.</summary>
    public void ApplyStatBoost(int amount) => _statBoost += amount;
    /// <summary>
    /// Boosts stack, so each removal must match an applied amount.
    /// </summary>
    public void RemoveStatBoost(int amount) => _statBoost -= amount;
}
