using UnityEngine;

/// <summary>
/// Controls the basketball's lifecycle: possession, shooting arc, scoring triggers, dunks.
/// One ball per game. States: Held -> InFlight or Dunking -> (score) Dead -> inbound by the conceding team.
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(CircleCollider2D))]
public class BasketballController : MonoBehaviour
{
    public enum BallState { Held, InFlight, Dunking, Loose, Dead, Passing }

    // Floor height under the baskets; used as the origin of a dunk.
    public const float BasketFloorY = -2.77f;

    [HideInInspector] public bool hasScoredThisShot;

    [Header("References")]
    [SerializeField] private Transform hoopTransform;      // center of the hoop (aim point)
    [SerializeField] private Transform rimLeftPoint;       // optional: rim entry check
    [SerializeField] private Transform rimRightPoint;      // optional: rim entry check
    [SerializeField] private LayerMask playerLayer;

    [Header("Shot Physics")]
    [Tooltip("Peak height above the midpoint between shooter and hoop.")]
    [SerializeField] private float arcHeight = 4f;
    [SerializeField] private float shotGravityScale = 2f;
    [SerializeField] private float maxRandomOffset = 1.2f; // worst-case miss offset for stat 0 on hoop plane

    [Header("Dunk")]
    [SerializeField] private float dunkSlamSpeed = 22f;
    [SerializeField] private float dunkHangTime = 0.2f;

    [Header("Bounce")]
    [SerializeField] private float rimBounciness = 0.8f;
    [SerializeField] private float floorBounciness = 0.5f;

    [Header("Possession")]
    [SerializeField] private float grabRadius = 1.5f;
    [SerializeField] private float looseBallGrabDelay = 0.1f;

    [Header("Heat Mode VFX")]
    [SerializeField] private Color heatTrailColor = new Color(1f, 0.4f, 0f, 1f);
    [SerializeField] private TrailRenderer heatTrail;

    [Header("Score Detection")]
    [SerializeField] private Transform scoreTriggerTop;    // Y top of trigger zone
    [SerializeField] private Transform scoreTriggerBottom; // Y bottom of trigger zone

    [Header("Three-Point Line")]
    [Tooltip("Arc radius in 'true' floor units (x units; y is un-foreshortened by threePointYScale). Fitted to the painted arc.")]
    [SerializeField] private float threePointRadius = 5.9f;
    [Tooltip("Floor y the painted arc is centred on (the arc's wings sit symmetric about it).")]
    [SerializeField] private float threePointCenterY = -4f;
    [Tooltip("Court depth foreshortening for the arc: true dy = floor dy / this.")]
    [SerializeField] private float threePointYScale = 0.435f;

    private const float BallMass = 1f;
    [Header("Post-Score Ball")]
    private const float UnderBasketFloorY = BasketFloorY; // rest height hugging the floor under the hoop
    [Tooltip("How far in from the hoop x (toward center court) the ball comes to rest.")]
    [SerializeField] private float underBasketInset = 0.4f;

    private const float LayupRange = 3f;

    private Rigidbody2D _rb;
    private CircleCollider2D _collider;
    private Vector3 _correctScale;
    private float _dribbleBounceTimer;
    private readonly float _dribbleSpeed = 8f;
    private readonly float _dribbleHeight = 0.4f;

    private int _shooterTeam;           // team of the last shooter
    private int _shooterPlayerIndex;    // index of the last shooter's player
    private int _shooterThreePointStat; // three-point stat of last shooter
    private bool _shooterHeatMode;      // was shooter in heat mode
    private bool _shooterIsHuman;        // was the last shot taken by a human teammate?
    private float _shotChargePercent;   // how charged the shot was
    private float _shotDistanceToHoop;  // distance from shooter to hoop at release
    private Vector2 _shotOrigin;        // where the shooter was standing at release (2D drives the 2/3 split)
    private float _dunkTimer;
    private Vector2 _dunkTarget;
    private float _looseTimestamp;

    // Rim stuck recovery
    private float _rimStuckTimer;

    // Rebound grace period — set when a shot misses.
    [HideInInspector] public bool inReboundGrace;
    private float _reboundGraceTimer;
    private readonly float _reboundGraceDuration = 3f;

    // Parabola scoring state
    private bool _passedScoreTop;       // true once ball has descended past trigger top
    private Coroutine _passCoroutine;   // in-flight pass arc (if any)
    private bool _scoreSequenceRunning; // true while the ball-through-net score sequence runs
    private float _scoredAt = -10f;     // Time.time when the current score sequence started

    // Game VFX
    private FireBall _fire;                       // own orange glow + flame while heated up / in heat mode
    private bool _shooterHeatingUp;               // was the shooter warming up?
    private bool _shotPending;                    // a flight that ends without a score counts as a miss
    private bool _shotMade;

    // Events
    public event System.Action<int, int, int> OnBasketScored; // (team, points, playerIndex)
    public event System.Action OnRimHit;
    public event System.Action<PlayerController> OnPossessionChanged; // player gained or lost ball (null = nobody has it)
    public event System.Action<PlayerController> OnShotBlocked;       // (blocker)

    // ── Public properties ─────────────────────────────────────

    public PlayerController Owner { get; private set; }
    public BallState CurrentState { get; private set; } = BallState.Loose;
    public bool IsHeld => CurrentState == BallState.Held;
    public PlayerController Holder => Owner;
    public int LastTouchTeam { get; private set; } = 1;

    /// <summary>
    /// If the ball is in the HELD state, clears its owner and drops it to LOOSE.
    /// </summary>
    public void ResetHeldState()
    {
        // ResetHeldState raises no possession event and leaves parent and physics as they are.
        if (CurrentState == BallState.Held)
        {
            Owner = null;
            CurrentState = BallState.Loose;
        }
    }

    /// <summary>Stops any pass flight, clears Owner and drops to Loose.</summary>
    public void ForceLooseState()
    {
        StopPassFlight();
        Owner = null;
        CurrentState = BallState.Loose;
        // The rigidbody and parent are left as they are.
        _looseTimestamp = Time.time;
        hasScoredThisShot = false;
        _passedScoreTop = false;
        // Let the caller's PickUp()/Release() pair (which re-parents and re-positions
        // the ball) drive the scale — don't fight it.
    }

    /// <summary>Time.time at which the last shot was launched.</summary>
    public float ShotLaunchTime { get; private set; }

    /// <summary>Team of the last shooter.</summary>
    public int ShooterTeam => _shooterTeam;

    /// <summary>Where the shooter was standing at release.</summary>
    public Vector2 ShotOrigin => _shotOrigin;

    /// <summary>World x of the regulation basket the current shot is targeting (ShooterTeam's own basket).</summary>
    public float ShotHoopX => HoopXForTeam(_shooterTeam);

    /// <summary>Who was passed to while in Passing state. Null otherwise.</summary>
    public PlayerController PassReceiver { get; private set; }

    /// <summary>Current position of the ball.</summary>
    public Vector2 RestPosition => transform.position;

    // ── Init ──────────────────────────────────────────────────

    void Awake()
    {
        _rb = GetComponent<Rigidbody2D>();
        _collider = GetComponent<CircleCollider2D>();
        // Every scale reset returns to the scale the ball has at Awake.
        _correctScale = transform.localScale;

        _rb.gravityScale = 0f; // Controller is kinematic. We drive position manually.
        _rb.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
        _rb.angularDamping = 100f; // Kill all spin from collisions

        // Lock rotation so physics don't spin it continuously
        _rb.constraints = RigidbodyConstraints2D.FreezeRotation;

        if (heatTrail != null) heatTrail.enabled = false;

        // Own orange glow + flame; it burns only while the ball still carries the fire (shot release,
        // heat-mode slam).
        _fire = gameObject.AddComponent<FireBall>();
    }

    void LateUpdate()
    {
        // Child-parenting applies parent scale; re-apply after parenting (a held ball's is FollowOwner's squash)
        if (CurrentState != BallState.Passing && CurrentState != BallState.Held && transform.localScale != _correctScale)
            transform.localScale = _correctScale;
        // Keep the ball upright regardless of travel direction/parenting.
        transform.rotation = Quaternion.identity;
    }


    void Update()
    {
        switch (CurrentState)
        {
            case BallState.Held:
                FollowOwner();
                break;
            case BallState.Dunking:
                UpdateDunk();
                break;
            case BallState.Loose:
                CheckForGrab();
                ClampToCourtBounds();
                break;
            case BallState.InFlight:
                CheckScoreTriggers();
                // TooFar timeout: release if in air too long
                if (Time.time - ShotLaunchTime > 3.5f)
                {
                    // The miss for a timed-out shot is recorded later in this same Update.
                    CurrentState = BallState.Loose;
                    _looseTimestamp = Time.time;
                }
                break;
        }

        // Tick rebound grace (ball is bouncing off rim, can't score)
        if (inReboundGrace)
        {
            _reboundGraceTimer -= Time.deltaTime;
            if (_reboundGraceTimer <= 0f)
            {
                inReboundGrace = false;
            }
        }

        CheckRimStuck();
        UpdateHeatTrail();

        // Settle pending shots: InFlight -> Loose/Dead without a score = a miss (once per shot)
        if (_shotPending && CurrentState != BallState.InFlight)
        {
            // Any exit from InFlight settles the shot: timeout, block, rim, backboard, floor, dunk
            // or score. Scoring paths set _shotMade in the same call that leaves InFlight, so a
            // made shot is never recorded as a miss.
            _shotPending = false;
            if (!_shotMade)
            {
                GameManager.Instance?.RecordMiss(_shooterPlayerIndex);
            }
        }

        // Heated-up glow on while the shot is in the air; Heat Mode fire burns through the flight (incl. the
        // first 0.5s of the score sequence) plus while the ball is held on a heat-mode slam.
        _fire.Burning = (_shooterHeatMode && (CurrentState == BallState.InFlight ||
                                              (_scoreSequenceRunning && Time.time - _scoredAt < 0.5f))) ||
                        (Owner != null && Owner.IsHeatMode && Owner.IsSlamming);
        // Hot requires no heat mode, so Hot and Burning are never both driven by the same shot.
        _fire.Hot = _shooterHeatingUp && !_shooterHeatMode &&
                    (CurrentState == BallState.InFlight || (_scoreSequenceRunning && Time.time - _scoredAt < 0.5f));
    }

    // ── Possession ────────────────────────────────────────────

    public void AttachTo(PlayerController player)
    {
        StopPassFlight();
        Owner = player;
        if (player != null) LastTouchTeam = player.TeamIndex;
        CurrentState = BallState.Held;
        // AttachTo keeps the parent and body type; it only stops simulation.
        _rb.linearVelocity = Vector2.zero;
        _rb.gravityScale = 0f;
        _rb.simulated = false; // Kill physics simulation while held

        SetCollidersForState(false);
        _passedScoreTop = false;
        hasScoredThisShot = false;

        OnPossessionChanged?.Invoke(player);
    }

    public void PickUp(PlayerController player)
    {
        // A null player leaves every state unchanged.
        if (player == null) return;
        StopPassFlight();
        Owner = player;
        LastTouchTeam = player.TeamIndex;
        CurrentState = BallState.Held;

        // Set Rigidbody to Kinematic while held to avoid physics bouncing off player
        _rb.bodyType = RigidbodyType2D.Kinematic;
        _rb.linearVelocity = Vector2.zero;

        _passedScoreTop = false;
        hasScoredThisShot = false;

        // Disable collider while held so it doesn't interfere
        SetCollidersForState(false);

        transform.SetParent(player.transform);
        transform.localScale = _correctScale;

        SpriteRenderer sr = player.GetComponent<SpriteRenderer>();
        float dir = (sr != null && sr.flipX) ? -1f : 1f;
        // FollowOwner overwrites this on the next Update.
        transform.localPosition = new Vector3(0.5f * dir, 0.3f, 0f);
        transform.localRotation = Quaternion.identity;

        OnPossessionChanged?.Invoke(player);
    }

    // Release with a specific launch velocity.
    public void Release(Vector2 popVelocity)
    {
        StopPassFlight();
        Owner = null;
        CurrentState = BallState.Loose;
        _looseTimestamp = Time.time;

        transform.SetParent(null);
        // Keep the ball at its chosen size while loose/in flight.
        transform.localScale = _correctScale;

        _rb.bodyType = RigidbodyType2D.Dynamic;
        _rb.simulated = true;
        _rb.gravityScale = shotGravityScale;

        SetCollidersForState(true);

        _rb.linearVelocity = popVelocity;

        OnPossessionChanged?.Invoke(null);
    }

    public void Drop()
    {
        StopPassFlight();
        Owner = null;
        CurrentState = BallState.Loose;
        _looseTimestamp = Time.time;
        transform.SetParent(null);
        transform.localScale = _correctScale;
        _rb.bodyType = RigidbodyType2D.Dynamic;
        _rb.simulated = true;
        // Drop keeps the current linear velocity.
        _rb.angularVelocity = 0f;
        _rb.gravityScale = shotGravityScale;

        SetCollidersForState(true);

        OnPossessionChanged?.Invoke(null);
    }

    private void FollowOwner()
    {
        if (Owner == null) return;

        // If the owner is dunking, the dunk drives the ball; it keeps its own size
        if (Owner.CurrentState == PlayerController.PlayerState.Dunking) { transform.localScale = _correctScale; return; }

        // While the shooter's pose curve is driving the ball's animation-authored
        // position, follow that instead of the dribble bounce below (which would fight it).
        if (Owner.CurrentState == PlayerController.PlayerState.Shooting && Owner.ShotBallPosition != null)
        {
            transform.position = Owner.ShotBallPosition();
            transform.localScale = _correctScale;
            return;
        }

        Vector3 ownerPos = Owner.transform.position;
        SpriteRenderer sr = Owner.GetComponent<SpriteRenderer>();
        float dir = (sr != null && sr.flipX) ? -1f : 1f;

        // Realistic height-dependent dribble
        float moveX = Owner.GetMoveInputX();
        float moveY = Owner.GetMoveInputY();
        bool isMoving = Mathf.Abs(moveX) > 0.1f || Mathf.Abs(moveY) > 0.1f;

        // Speed up the bounce cycle dynamically if moving
        if (isMoving)
        {
            _dribbleBounceTimer += Time.deltaTime * _dribbleSpeed;
        }
        else
        {
            _dribbleBounceTimer += Time.deltaTime * (_dribbleSpeed * 0.6f);
        }

        // |sin| repeats every π, so a bounce takes π / 8 = 0.39s while moving and π / 4.8 = 0.65s
        // idle.
        float t = Mathf.Abs(Mathf.Sin(_dribbleBounceTimer));

        // Top of the bounce is ~30% of the player's sprite height
        float minY = -0.1f;
        float maxY = 0.3f; // Fallback height
        
        SpriteRenderer ownerSr = Owner.GetComponent<SpriteRenderer>();
        if (ownerSr != null && ownerSr.sprite != null)
        {
            float spriteHeight = ownerSr.bounds.size.y;
            // Example: a sprite 2 tall gives a range of -1 to 0.6 around the pivot.
            minY = -(spriteHeight * 0.5f); // Floor is ~50% height under the player's pivot
            maxY = spriteHeight * 0.3f;    // Peak is 30% above the player's pivot
        }

        float dribbleY = minY + t * (maxY - minY);

        // Bounce X-distance in front of player is slightly reduced when moving
        float horizontalOffset = isMoving ? 0.4f : 0.5f;
        transform.position = new Vector3(ownerPos.x + dir * horizontalOffset, ownerPos.y + dribbleY, 0f);

        // Squash and stretch
        float squashFactor = 1f - t;
        // At floor contact (t 0), the ball is 1.35 wide and 0.70 tall. At the top (t 1), it has no
        // squash.
        float scaleX = 1f + (squashFactor * 0.35f);
        float scaleY = 1f - (squashFactor * 0.30f);
        transform.localScale = new Vector3(_correctScale.x * scaleX, _correctScale.y * scaleY, 1f);
    }

    private void CheckForGrab()
    {
        // No one can grab within looseBallGrabDelay of the ball going loose, including the player
        // who just released it.
        if (Time.time - _looseTimestamp < looseBallGrabDelay) return;

        Collider2D[] hits = Physics2D.OverlapCircleAll(transform.position, grabRadius, playerLayer);
        float closest = float.MaxValue;
        PlayerController grabber = null;

        foreach (var hit in hits)
        {
            PlayerController pc = hit.GetComponent<PlayerController>();
            if (pc == null) continue;
            // The nearest player is chosen by pivot distance, not collider distance. On a tie, the
            // first hit is kept.
            float dist = Vector2.Distance(transform.position, pc.transform.position);
            if (dist < closest)
            {
                closest = dist;
                grabber = pc;
            }
        }

        if (grabber != null)
        {
            grabber.GainBall();
            PickUp(grabber);
        }
    }

    // ── Shooting ──────────────────────────────────────────────

    public void Shoot(int shooterTeam, int playerIndex, int threePointStat, float accuracy, bool isHeatMode)
    {
        if (hoopTransform == null) return;

        _shooterTeam = shooterTeam;
        LastTouchTeam = shooterTeam;
        _shooterPlayerIndex = playerIndex;
        _shooterThreePointStat = threePointStat;
        _shooterHeatMode = isHeatMode;
        _shooterHeatingUp = false;
        _shotOrigin = Owner != null ? (Vector2)Owner.transform.position : (Vector2)transform.position;

        hasScoredThisShot = false;
        transform.SetParent(null);
        transform.localScale = _correctScale;

        Owner = null;
        CurrentState = BallState.InFlight;
        ShotLaunchTime = Time.time;
        _shotPending = true;
        _shotMade = false;

        _rb.bodyType = RigidbodyType2D.Dynamic;
        _rb.simulated = true;
        // This must be set before CalculateArcForce, which reads _rb.gravityScale.
        _rb.gravityScale = shotGravityScale;
        // Only the CircleCollider2D is enabled here. Other solid colliders keep whatever
        // SetCollidersForState last set.
        _collider.enabled = true;

        _passedScoreTop = false;

        Vector2 target = hoopTransform.position;
        if (!isHeatMode)
        {
            // Miss radius: inverse correlation with stat and accuracy
            float statFactor = 1f - (threePointStat / 12f); // 0 to 1
            float accFactor = 1f - accuracy;                // 0 to 1
            float maxOffset = maxRandomOffset * statFactor * accFactor;

            target.x += Random.Range(-maxOffset, maxOffset);
            target.y += Random.Range(-maxOffset * 0.5f, maxOffset * 0.5f);
        }

        // Compute ballistic arc
        Vector2 arcForce = CalculateArcForce(transform.position, target, arcHeight);

        _rb.linearVelocity = Vector2.zero;
        // The impulse gives the computed velocity only while the Rigidbody2D mass equals BallMass,
        // since an impulse changes velocity by impulse / mass.
        _rb.AddForce(arcForce, ForceMode2D.Impulse);

        OnPossessionChanged?.Invoke(null);
    }

    /// <summary>Shoot with parabolic arc trajectory (no miss radius).</summary>
    public void Shoot(Vector2 targetPosition, float chargePercent, bool isHumanShot)
    {
        // Snap to the shooter's release point before computing the arc so the
        // ball hand-off from FollowOwner (held / animation-driven) is seamless.
        if (Owner != null && Owner.CurrentState == PlayerController.PlayerState.Shooting && Owner.ShotBallPosition != null)
        {
            transform.position = Owner.ShotBallPosition();
        }

        _shotOrigin = Owner != null ? (Vector2)Owner.transform.position : (Vector2)transform.position;
        _shotChargePercent = chargePercent;
        _shotDistanceToHoop = Vector2.Distance(transform.position, targetPosition);
        _shooterIsHuman = isHumanShot;
        _shooterHeatMode = Owner != null && Owner.IsHeatMode;
        _shooterHeatingUp = Owner != null && GameManager.Instance != null && GameManager.Instance.IsHeatingUp(Owner.PlayerIndex);
        if (Owner != null)
        {
            _shooterTeam = Owner.TeamIndex;
            _shooterPlayerIndex = Owner.PlayerIndex;
        }
        hasScoredThisShot = false;
        transform.SetParent(null);
        transform.localScale = _correctScale;

        Owner = null;
        CurrentState = BallState.InFlight;
        ShotLaunchTime = Time.time;
        _shotPending = true;
        _shotMade = false;

        _rb.bodyType = RigidbodyType2D.Dynamic;
        _rb.simulated = true;
        // This must be set before g is read below, because the arc is solved for this gravity
        // scale.
        _rb.gravityScale = shotGravityScale;
        SetCollidersForState(true);

        _passedScoreTop = false;

        Vector2 toTarget = targetPosition - (Vector2)transform.position;
        float horizontalDist = toTarget.magnitude;

        // Time-bounded shot: peak height grows with distance but stays within 3-6 units.
        float peakHeight = Mathf.Clamp(3.0f + horizontalDist * 0.4f, 3.0f, 6.0f);

        // Effective gravity uses rigidbody gravity scale so ball rises & falls realistically.
        float g = Mathf.Abs(Physics2D.gravity.y) * _rb.gravityScale;
        // A gravity scale of 0 would otherwise make the times infinite.
        if (g < 0.1f) g = 9.81f;

        // Example with Physics2D gravity -9.81 and scale 2 (g 19.62): toTarget (4.9, 1) has length
        // 5, giving peak 5, tUp 0.71, tDown 0.64, total 1.35, vx 3.6 and vy 14.0. The peak is
        // measured from the release point. The peak reaches its 6 cap at distance 7.5.
        float tUp = Mathf.Sqrt(2f * peakHeight / g);
        // The absolute value keeps the time finite when the target sits above the peak. For
        // example, dy 6 with peak 5 still gives a fall of 1.
        float tDown = Mathf.Sqrt(2f * Mathf.Max(0.01f, Mathf.Abs(peakHeight - toTarget.y)) / g);
        float totalTime = Mathf.Max(0.1f, tUp + tDown);

        float vx = toTarget.x / totalTime;
        float vy = Mathf.Sqrt(2f * g * peakHeight);

        _rb.linearVelocity = new Vector2(vx, vy);
        _rb.angularVelocity = 0f;
        OnPossessionChanged?.Invoke(null);
    }

    public bool TryBlock(PlayerController blocker, float blockChance)
    {
        if (CurrentState != BallState.InFlight) return false;

        // Only blockable right after release
        if (Time.time - ShotLaunchTime > 0.3f) return false;

        // Distance window
        if (Vector2.Distance(blocker.transform.position, transform.position) > 1.2f) return false;

        // Apply block chance roll
        if (Random.value >= Mathf.Clamp01(blockChance)) return false; // defender loses

        Reject(blocker);
        return true;
    }

    public void Reject(PlayerController blocker)
    {
        if (CurrentState != BallState.InFlight) return;

        // The body stays Dynamic from the shot, so the push below arcs under gravity.
        CurrentState = BallState.Loose;
        _looseTimestamp = Time.time;

        // Random left or right push with a gentle upward arc so it doesn't feel scripted.
        float horizPush = Random.Range(-3f, 3f);
        float vertPush = Random.Range(3f, 6f);
        _rb.linearVelocity = new Vector2(horizPush, vertPush);

        OnShotBlocked?.Invoke(blocker);
        OnPossessionChanged?.Invoke(null);
    }

    private void SetCollidersForState(bool physicsEnabled)
    {
        Collider2D[] colls = GetComponents<Collider2D>();
        foreach (var c in colls)
        {
            if (c.isTrigger)
            {
                // Trigger colliders stay on in every state, including Held and Dead.
                c.enabled = true; // Triggers are used for scoring zones and grabbing
            }
            else
            {
                // Physics colliders only active when ball is loose/inflight
                c.enabled = physicsEnabled;
            }
        }
    }

    /// <summary>Computes 2D vertical and horizontal force to satisfy a parabolic arc to hoop.</summary>
    private Vector2 CalculateArcForce(Vector2 from, Vector2 to, float peakHeight)
    {
        // Effective gravity on this ball in 2D
        float g = Mathf.Abs(Physics2D.gravity.y) * _rb.gravityScale;

        // Example with g 19.62: from y -2 to y 0 with peak 4 gives maxY 3. The ball rises 5 in
        // 0.71s and falls 3 in 0.55s, so vy is 14.0 and vx is dx / 1.27.
        float maxY = (from.y + to.y) / 2f + peakHeight;

        // Vertical velocity to rise to peak and fall to hoop
        float heightToPeak = Mathf.Max(0.5f, maxY - from.y);
        float timeUp = Mathf.Sqrt(2f * heightToPeak / g);

        float heightFallFromPeak = Mathf.Max(0f, maxY - to.y);
        float timeDown = Mathf.Sqrt(2f * heightFallFromPeak / g);
        float timeTotal = Mathf.Max(0.1f, timeUp + timeDown);

        // Horizontal velocity
        float vx = (to.x - from.x) / timeTotal;

        // Vertical velocity = Gravity * TimeUp (impulse)
        float vy = g * timeUp;

        return new Vector2(vx, vy) * BallMass;
    }

    /// <summary>Passes the ball arcward from one player to another over time.</summary>
    public void Pass(PlayerController passer, PlayerController receiver)
    {
        if (passer == null || receiver == null) return;

        StopPassFlight();

        transform.SetParent(null);
        transform.localScale = _correctScale;

        Owner = null;
        CurrentState = BallState.Passing;

        _rb.bodyType = RigidbodyType2D.Kinematic;
        _rb.simulated = false;
        _rb.linearVelocity = Vector2.zero;

        SetCollidersForState(false);

        Vector2 from = transform.position;
        // The pass lands where the receiver stood at the throw, then PickUp snaps the ball to the
        // receiver.
        Vector2 to = receiver.transform.position;

        PassReceiver = receiver;
        OnPossessionChanged?.Invoke(null);

        _passCoroutine = StartCoroutine(PassFlightCoroutine(from, to, receiver));
    }

    private System.Collections.IEnumerator PassFlightCoroutine(Vector2 from, Vector2 to, PlayerController receiver)
    {
        // Pass timing uses scaled time, unlike the score sequence.
        float flightTime = 0.35f;
        float arcHeightPass = 1.2f;
        float elapsed = 0f;

        while (elapsed < flightTime)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / flightTime);

            float x = Mathf.Lerp(from.x, to.x, t);
            float baseY = Mathf.Lerp(from.y, to.y, t);
            // 4t(1 - t) peaks at 1 when t is 0.5, so the arc tops out 1.2 above the straight line.
            float arcY = arcHeightPass * 4f * t * (1f - t);

            transform.position = new Vector3(x, baseY + arcY, 0f);
            yield return null;
        }

        transform.position = new Vector3(to.x, to.y, 0f);
        _passCoroutine = null;

        // A receiver destroyed mid-pass compares equal to null and leaves a loose ball here.
        if (receiver != null)
        {
            receiver.GainBall();
            PickUp(receiver);
        }
        else
        {
            CurrentState = BallState.Loose;
            _looseTimestamp = Time.time;

            _rb.bodyType = RigidbodyType2D.Dynamic;
            _rb.simulated = true;
            _rb.gravityScale = shotGravityScale;
            SetCollidersForState(true);
        }
    }

    /// <summary>Halts an in-flight pass arc without clearing PassReceiver.</summary>
    private void StopPassFlight()
    {
        if (_passCoroutine != null)
        {
            StopCoroutine(_passCoroutine);
            _passCoroutine = null;
        }
    }

    /// <summary>
    /// Forces an instant dunk score from the current ball position, bypassing the normal
    /// Dunking state machine. Scores 2 for the team.
    /// </summary>
    public void ForceDunkScore(int scoringTeam, int playerIndex, bool isHeatMode)
    {
        _shooterTeam = scoringTeam;
        LastTouchTeam = scoringTeam;
        _shooterPlayerIndex = playerIndex;
        _shooterHeatMode = isHeatMode;
        _shooterHeatingUp = false;
        // Marking the shot as scored makes the trigger and ScoreBasket ignore the ball.
        hasScoredThisShot = true;

        Owner = null;
        CurrentState = BallState.Dead;
        _rb.linearVelocity = Vector2.zero;
        _rb.simulated = false;
        SetCollidersForState(false);
        _passedScoreTop = false;

        OnBasketScored?.Invoke(scoringTeam, 2, playerIndex);
        GameSfx.Play("dunk_in", 1f);
        GameSfx.Play("crowd_cheer", 0.7f);
        GameSfx.Announce(GameSfx.CallDunk);
        if (GameManager.Instance != null) GameManager.Instance.AddScore(scoringTeam, 2, playerIndex, true);

        float hoopY = hoopTransform != null ? hoopTransform.position.y : transform.position.y;
        Vector2 scoreZonePos = new Vector2(HoopXForTeam(scoringTeam), hoopY);
        StartCoroutine(BallThroughNetThenReset(scoringTeam, scoreZonePos));
    }

    // ── Dunk ─────────────────────────────────────────────────

    /// <summary>Called by the dunking PlayerController to start a dunk arc + slam down.</summary>
    public void StartDunk(int shooterTeam, int playerIndex, bool isHeatMode)
    {
        if (hoopTransform == null) return;

        _shooterTeam = shooterTeam;
        LastTouchTeam = shooterTeam;
        _shooterPlayerIndex = playerIndex;
        _shooterHeatMode = isHeatMode;
        _shooterHeatingUp = false;
        // With the default arc, a dunk always scores 2 and announces a layup. dx is 0, and dy is
        // (-2.77 + 4) / 0.435 = 2.83, so 0 + 8.0 < 34.8, and |dx| is under LayupRange.
        _shotOrigin = new Vector2(HoopXForTeam(shooterTeam), BasketFloorY);

        CurrentState = BallState.Dunking;
        transform.SetParent(null);
        _rb.simulated = false;
        _collider.enabled = false;
        _passedScoreTop = false;

        _dunkTarget = new Vector2(HoopXForTeam(shooterTeam), hoopTransform.position.y);
        transform.position = new Vector3(_dunkTarget.x, _dunkTarget.y + 1.5f, 0f);
        _dunkTimer = dunkHangTime;
        OnPossessionChanged?.Invoke(null);
    }

    private void UpdateDunk()
    {
        _dunkTimer -= Time.deltaTime;
        if (_dunkTimer > 0f) return; // hanging at peak

        // Slam down toward hoop center
        transform.position = Vector2.MoveTowards(transform.position,
            _dunkTarget + Vector2.down * 1f,
            dunkSlamSpeed * Time.deltaTime);

        // MoveTowards aims 1 below the hoop so the ball always crosses this 0.5 line. The 2-unit
        // slam from 1.5 above takes about 0.09s at speed 22.
        if (transform.position.y <= _dunkTarget.y - 0.5f)
        {
            ScoreBasket();
        }
    }

    // ── Triggers & Grabbing ───────────────────────────────────

    private void CheckScoreTriggers()
    {
        if (scoreTriggerTop == null || scoreTriggerBottom == null) return;

        float ballX = transform.position.x;
        float ballY = transform.position.y;
        float topY = scoreTriggerTop.position.y;
        float bottomY = scoreTriggerBottom.position.y;

        // Only check scoring within horizontal rim opening
        if (rimLeftPoint != null && rimRightPoint != null)
        {
            float rimLeftX = rimLeftPoint.position.x;
            float rimRightX = rimRightPoint.position.x;
            if (ballX < rimLeftX || ballX > rimRightX) return;
        }

        // Step 1: Ball descends past trigger top (from above)
        if (!_passedScoreTop && _rb.linearVelocity.y < 0f && ballY <= topY && ballY > bottomY)
        {
            // A ball that goes from above topY to at or below bottomY within one frame never sets
            // this flag, so it cannot score through this check. The rim window is tested before
            // both steps. Once set, the flag stays set while the ball is outside the window.
            _passedScoreTop = true;
            return;
        }

        // Step 2: Ball continues down through trigger bottom AFTER passing top → SCORE
        if (_passedScoreTop && ballY <= bottomY)
        {
            ScoreBasket();
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        string tag = "";
        try { tag = other.tag; } catch { }

        if (tag == "Floor") return;

        // hasScoredThisShot blocks both a second score and a second rim-out for one shot. PickUp,
        // AttachTo, both Shoot overloads, ForceLooseState, ResetAfterScore and the end of
        // ScoreSequence clear it.
        if (hasScoredThisShot || (inReboundGrace && CurrentState == BallState.Loose)) return; // off the rim: already a miss
        if (CurrentState == BallState.Held) return;

        if (tag == "ScoreZone_Left" || tag == "ScoreZone_Right")
        {
            // Ball still rising above the rim — ignore. Scoring comes once the ball is coming back down.
            if (_rb.linearVelocity.y > 0.5f)
            {
                return;
            }

            // Human shots pass -1 to ShouldScore; bots use the session difficulty.
            int difficulty = _shooterIsHuman ? -1 : GameSession.Difficulty;
            if (ShotAccuracy.ShouldScore(_shotChargePercent, _shotDistanceToHoop, _shooterHeatMode, difficulty))
            {
                hasScoredThisShot = true;
                CurrentState = BallState.Dead;
                _rb.linearVelocity = Vector2.zero;
                _rb.simulated = false;
                SetCollidersForState(false);

                // Points go to the team whose basket the zone belongs to, not to _shooterTeam. The
                // right zone is team 1's; any other zone is team 2's. This matches HoopXForTeam,
                // which puts team 2 on the left.
                int teamIndex = tag == "ScoreZone_Right" ? 1 : 2;
                int points = IsThreePointShot(_shotOrigin, HoopXForTeam(teamIndex)) ? 3 : 2;

                if (GameManager.Instance != null) GameManager.Instance.AddScore(teamIndex, points, _shooterPlayerIndex);

                _shotMade = true;
                PlayMadeBasketSfx(points, HoopXForTeam(teamIndex));

                OnBasketScored?.Invoke(teamIndex, points, _shooterPlayerIndex);

                // Net animation, then the ball drop + floor rest and the inbound.
                StartCoroutine(BallThroughNetThenReset(teamIndex, other.transform.position));
            }
            else
            {
                hasScoredThisShot = true;
                HandleRimOut();
            }
        }
    }

    private void ScoreBasket()
    {
        if (hasScoredThisShot) return;

        int difficulty = _shooterIsHuman ? -1 : GameSession.Difficulty;
        if (CurrentState != BallState.Dunking // a dunk isn't rolled with the last shot's charge and distance
            && !ShotAccuracy.ShouldScore(_shotChargePercent, _shotDistanceToHoop, _shooterHeatMode, difficulty))
        {
            hasScoredThisShot = true;
            HandleRimOut();
            return;
        }

        hasScoredThisShot = true;

        int points = IsThreePointShot(_shotOrigin, HoopXForTeam(_shooterTeam)) ? 3 : 2;

        CurrentState = BallState.Dead;
        _rb.linearVelocity = Vector2.zero;
        _rb.simulated = false;
        SetCollidersForState(false);
        _passedScoreTop = false;

        OnBasketScored?.Invoke(_shooterTeam, points, _shooterPlayerIndex);

        // Score + crowd cues first (a listener can synchronously steal possession) —
        // only then kick off the net animation + ball reset.
        if (GameManager.Instance != null) GameManager.Instance.AddScore(_shooterTeam, points, _shooterPlayerIndex);

        _shotMade = true;
        PlayMadeBasketSfx(points, HoopXForTeam(_shooterTeam));

        // The hoop y is shared; only the x comes from the scoring team.
        Vector2 scoreZonePos = new Vector2(HoopXForTeam(_shooterTeam), hoopTransform != null ? hoopTransform.position.y : transform.position.y);
        StartCoroutine(BallThroughNetThenReset(_shooterTeam, scoreZonePos));
    }

    /// <summary>Score confirmation cue. Layups are shots taken within a small distance of the hoop.</summary>
    private void PlayMadeBasketSfx(int points, float hoopX)
    {
        GameSfx.Play("basket_swish", 1f);
        GameSfx.Play("crowd_cheer", 0.7f);
        // Only horizontal distance decides the layup call, and a 3 never gets one.
        if (points == 3)
        {
            GameSfx.Announce(GameSfx.CallThree);
        }
        else if (Mathf.Abs(_shotOrigin.x - hoopX) < LayupRange)
        {
            GameSfx.Announce(GameSfx.CallLayup);
        }
    }

    /// <summary>Team 2 shoots at the left basket, every other team at the right one.</summary>
    private static float HoopXForTeam(int team) => team == 2
        ? -10.61f
        : 10.61f;


    /// <summary>Regulation arc around the hoop; everything outside is a 3.</summary>
    private bool IsThreePointShot(Vector2 origin, float hoopX)
    {
        origin = PlayerController.ToOriginalCourt(origin); // bake-corrected courts compare undistorted positions
        float dx = origin.x - hoopX;
        // The 0.01 floor keeps a zero threePointYScale from dividing by zero.
        float dy = (origin.y - threePointCenterY) / Mathf.Max(0.01f, threePointYScale); // un-foreshort the floor y
        // A shot on the radius or beyond it is a 3. With the defaults (radius 5.9, centre y -4,
        // scale 0.435), an origin 5 from the hoop in x at y -3.5 gives dy 1.15 and 25 + 1.3 = 26.3
        // < 34.8, so it is a 2. At y -2, dy is 4.6 and 25 + 21.2 = 46.2, so it is a 3.
        return dx * dx + dy * dy >= threePointRadius * threePointRadius;
    }

    /// <summary>Scored basket: ball drops to the floor under the basket -> bounces -> 0.5s hold ->
    /// the conceding team inbounds.</summary>
    private System.Collections.IEnumerator ScoreSequence(int scoringTeam)
    {
        _rb.linearVelocity = Vector2.zero;
        _rb.bodyType = RigidbodyType2D.Kinematic;
        _rb.simulated = false;
        transform.SetParent(null);
        CurrentState = BallState.Dead;

        // Belt: tear down any slow-mo state this sequence depends on.
        Time.timeScale = 1f;
        Time.fixedDeltaTime = 0.02f;
        if (BigPlayDirector.Instance != null) BigPlayDirector.Instance.InterruptAll();

        float hoopX = HoopXForTeam(scoringTeam);
        // Example: hoop x 10.61 with inset 0.4 gives 10.21, and -10.61 gives -10.21.
        float insideX = hoopX - Mathf.Sign(hoopX) * underBasketInset; // just inside the shooter's basket
        Vector3 restPos = new Vector3(insideX, UnderBasketFloorY, 0f);

        // Drop from wherever the net animation released it, down to the floor.
        Vector3 fallStart = transform.position;
        if (fallStart.y > restPos.y)
        {
            // Example: a 1.5 drop takes sqrt(1.5 / 12) = 0.35s. Drops under about 0.17 are held to
            // 0.12s.
            float fallDuration = Mathf.Clamp(Mathf.Sqrt((fallStart.y - restPos.y) / 12f), 0.12f, 0.45f);
            float elapsed = 0f;
            while (elapsed < fallDuration)
            {
                elapsed += Time.unscaledDeltaTime;
                float t = Mathf.Clamp01(elapsed / fallDuration);
                float y = Mathf.Lerp(fallStart.y, restPos.y, t * t); // accelerate downward
                transform.position = new Vector3(Mathf.Lerp(fallStart.x, restPos.x, t), y, 0f);
                yield return null;
            }
        }
        transform.position = restPos;

        // Floor bounce (impact -> rise -> re-land), 3 bounces settling onto the floor.
        float bounceHeight = 0.55f;
        for (int i = 0; i < 3; i++)
        {
            // Bounce heights are 0.55, 0.22 and 0.088, with rises of 0.37s, 0.22s and 0.16s. Each
            // parabola peaks at bounceHeight at t 0.5.
            float riseTime = 0.12f + bounceHeight * 0.45f;
            float rise = 0f;
            while (rise < riseTime)
            {
                rise += Time.unscaledDeltaTime;
                float t = Mathf.Clamp01(rise / riseTime);
                transform.position = restPos + Vector3.up * (bounceHeight * 4f * t * (1f - t));
                yield return null;
            }
            transform.position = restPos;
            bounceHeight *= 0.4f;
        }
        transform.SetParent(null);
        transform.position = restPos;
        transform.localScale = _correctScale;

        _rb.bodyType = RigidbodyType2D.Kinematic;
        _rb.simulated = false;
        _rb.linearVelocity = Vector2.zero;
        SetCollidersForState(false);
        hasScoredThisShot = false;
        _passedScoreTop = false;
        CurrentState = BallState.Dead;

        // Hold on the floor for the full 0.5s, then the conceding team inbounds it.
        yield return new WaitForSecondsRealtime(0.5f);

        // Team 1 scoring gives the ball to team 2. Any other scoring team gives it to team 1.
        int concedingTeam = (scoringTeam == 1) ? 2 : 1;
        if (GameManager.Instance != null)
        {
            GameManager.Instance.SetPossession(concedingTeam);
            GameManager.Instance.StartInbound(concedingTeam);
        }
        _scoreSequenceRunning = false;
    }




    /// <summary>
    /// Plays the net animation, drops the ball down into the net, then runs the
    /// under-basket ScoreSequence.
    /// </summary>
    private System.Collections.IEnumerator BallThroughNetThenReset(int scoringTeam, Vector3 scoreZonePos)
    {
        if (_scoreSequenceRunning) yield break; // overlapping triggers
        // Set before the first yield, so a second trigger in the same frame already sees it and
        // stops. It is cleared only when ScoreSequence finishes, so no further score sequence can
        // start during the net drop, floor bounces or hold.
        _scoreSequenceRunning = true;
        // Update compares this with Time.time to keep the fire glow on for the first 0.5s of the
        // sequence.
        _scoredAt = Time.time;

        // Team 1 scores on the right hoop. Any other team scores on the left one.
        GameObject hoopObj = GameObject.Find(scoringTeam == 1 ? "RightHoop" : "LeftHoop");
        SpriteRenderer netSR = null;
        if (hoopObj != null)
        {
            NetAnimator netAnim = hoopObj.GetComponentInChildren<NetAnimator>();
            if (netAnim != null)
            {
                netAnim.PlaySwish();
                netSR = netAnim.GetComponent<SpriteRenderer>();
                if (_shooterHeatMode && netSR != null)
                    FireBall.BurnNet(new Vector3(netSR.bounds.center.x, netSR.bounds.min.y, 0f),
                                     netSR.bounds.size.x, netSR.sortingOrder, netSR.sortingLayerID);
            }
        }

        // Ball drops down into the net — the in-net ball is pushed behind the animating net sprite
        // so the net draws over it during the drop.
        SpriteRenderer ballSR = GetComponent<SpriteRenderer>();
        int ballOrder = ballSR != null ? ballSR.sortingOrder : 0;
        int ballLayer = ballSR != null ? ballSR.sortingLayerID : 0;
        // The ball's original layer and order are captured first and restored after the drop. With
        // no net sprite, they are left untouched.
        if (ballSR != null && netSR != null)
        {
            ballSR.sortingLayerID = netSR.sortingLayerID;
            ballSR.sortingOrder = netSR.sortingOrder - 1;
        }
        _rb.bodyType = RigidbodyType2D.Kinematic;
        Vector3 startPos = transform.position;
        Vector3 endPos = new Vector3(scoreZonePos.x, scoreZonePos.y - 1.5f, 0f);
        float elapsed = 0f;
        float dropDuration = 0.4f;

        while (elapsed < dropDuration)
        {
            elapsed += Time.unscaledDeltaTime;
            float t = Mathf.Clamp01(elapsed / dropDuration);
            transform.position = Vector3.Lerp(startPos, endPos, t);
            yield return null;
        }
        if (ballSR != null) { ballSR.sortingOrder = ballOrder; ballSR.sortingLayerID = ballLayer; }

        // Under-basket rest, then the inbound.
        yield return ScoreSequence(scoringTeam);
    }

    public void ResetAfterScore(Vector2 inboundsPosition)
    {
        transform.position = inboundsPosition;
        transform.SetParent(null);
        _rb.bodyType = RigidbodyType2D.Dynamic;
        CurrentState = BallState.Loose;
        _rb.simulated = true;
        _rb.gravityScale = shotGravityScale;
        _rb.linearVelocity = Vector2.zero;
        _collider.enabled = true;

        _looseTimestamp = Time.time;
        _passedScoreTop = false;
        hasScoredThisShot = false;
    }

    private void HandleRimOut()
    {
        // The shot reached the rim but didn't go in: the ball becomes a loose,
        // contested rebound before the OnRimHit listeners fire.
        CurrentState = BallState.Loose;
        _looseTimestamp = Time.time;
        _passedScoreTop = false;
        StartReboundGrace();

        // The ball is already Loose with rebound velocity set before listeners run.
        OnRimHit?.Invoke();

        GameSfx.Play("rim_miss", 1f);
        GameSfx.Announce(IsThreePointShot(_shotOrigin, HoopXForTeam(_shooterTeam)) ? GameSfx.CallMissThree : GameSfx.CallMiss);
    }

    /// <summary>
    /// Common ball-settling state for a shot that rimmed out: bounce off the rim into a
    /// contested free ball during the rebound-grace window.
    /// </summary>
    private void StartReboundGrace()
    {
        inReboundGrace = true;
        _reboundGraceTimer = _reboundGraceDuration;
        CurrentState = BallState.Loose;
        // Rim rebound: bounce back toward center court from the rim it hit.
        float hitX = transform.position.x;
        // Mathf.Sign(0) is 1, so a ball at exactly x 0 goes right. At x 10, it goes left.
        float reboundDir = Mathf.Sign(-hitX);
        float hor = reboundDir * Random.Range(2f, 4f);
        float ver = Random.Range(2f, 4f);
        _rb.linearVelocity = new Vector2(hor, ver);
        _rb.gravityScale = 2f;
        _rb.bodyType = RigidbodyType2D.Dynamic;
        _rb.simulated = true;
        SetCollidersForState(true);
    }

    /// <summary>Clamp ball within the playable court so it can't ride the side fences.</summary>
    private void ClampToCourtBounds()
    {
        Vector3 p = transform.position;
        // The ball's y is held to -4.37..-1.3 only for the width lookup. Above -1.3, up to maxY,
        // the width at -1.3 applies.
        float sideBound = PlayerController.HalfWidthAt(Mathf.Clamp(p.y, -4.37f, -1.3f)) - 0.2f;
        float minX = -sideBound;
        float maxX = sideBound;
        // Vertical bounds: keep the ball within the players' reachable band so a loose
        // ball can always be grabbed.
        const float minY = -4.17f;
        const float maxY = -0.5f;

        Vector2 vel = _rb.linearVelocity;
        bool changed = false;

        if (p.x < minX)
        {
            p.x = minX;
            // Side clamps send the ball inward at 60% of its speed. The front and back edges keep
            // 50%.
            vel.x = Mathf.Abs(vel.x) * 0.6f;
            changed = true;
        }
        else if (p.x > maxX)
        {
            p.x = maxX;
            vel.x = -Mathf.Abs(vel.x) * 0.6f;
            changed = true;
        }

        // Front edge bounces the ball back up.
        if (p.y < minY)
        {
            p.y = minY;
            vel.y = Mathf.Abs(vel.y) * 0.5f;
            changed = true;
        }

        // The back edge deflects the ball instead of letting it keep its velocity at the clamp.
        if (p.y > maxY)
        {
            p.y = maxY;
            vel.y = -Mathf.Abs(vel.y) * 0.5f;
            changed = true;
        }

        if (changed)
        {
            transform.position = p;
            _rb.linearVelocity = vel;
        }
    }

    // ── Rim and Backboard physics ───────────────────────────

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Collisions only matter while a shot is live or the ball is free.
        if (CurrentState != BallState.InFlight && CurrentState != BallState.Loose)
        {
            return;
        }

        string tag = "";
        try { tag = collision.gameObject.tag; } catch { }

        if (tag == "Rim")
        {
            // Ball hits rim — reflect with rim bounciness (gentle, predictable bounce)
            Vector2 normal = collision.contacts[0].normal;
            // The bounce is rebuilt from the contact normal each hit. Anything slower than 2 is
            // replaced by (±2, 2.5), which has speed 3.2, and the result never exceeds 6.
            Vector2 reflected = Vector2.Reflect(_rb.linearVelocity, normal) * rimBounciness;

            // Enforce minimum horizontal & vertical bounce so it doesn't meekly drop down the face
            if (reflected.magnitude < 2f)
            {
                float outDir = Mathf.Sign(-transform.position.x);
                reflected = new Vector2(outDir * 2f, 2.5f);
            }

            // Clamp velocity so it can't fly off screen
            reflected = Vector2.ClampMagnitude(reflected, 6f);
            _rb.linearVelocity = reflected;
            // Medium gravity so it arcs back down
            _rb.gravityScale = 2f;

            OnRimHit?.Invoke();

            // If ball was in flight, reset to Loose for rebound grace
            if (CurrentState == BallState.InFlight)
            {
                CurrentState = BallState.Loose;
                _looseTimestamp = Time.time;
                // A rim hit does not mark the shot as scored. The grace window alone stops score
                // triggers while the ball is Loose, for 3s.
                inReboundGrace = true;
                _reboundGraceTimer = _reboundGraceDuration;
            }
        }
        else if (tag == "Backboard")
        {
            // Backboard — dampened reflect
            Vector2 normal = collision.contacts[0].normal;
            Vector2 reflected = Vector2.Reflect(_rb.linearVelocity, normal) * 0.3f;

            reflected = Vector2.ClampMagnitude(reflected, 3f);
            _rb.linearVelocity = reflected;

            _rb.gravityScale = 1.5f;

            // A shot off the backboard becomes a free ball.
            if (CurrentState == BallState.InFlight)
            {
                CurrentState = BallState.Loose;
                _looseTimestamp = Time.time;
            }
        }
        else if (tag == "Floor")
        {
            // Floor bounce on downward velocity only
            Vector2 vel = _rb.linearVelocity;
            if (vel.y < 0f)
            {
                float bounceY = Mathf.Abs(vel.y) * floorBounciness;
                float damp_x = vel.x * 0.7f;
                // Example: vel (3, -4) becomes (2.1, 2). A fall of -0.8 would bounce 0.4, which is
                // zeroed so the ball settles.
                if (bounceY < 0.5f) bounceY = 0f;
                _rb.linearVelocity = new Vector2(damp_x, bounceY);
            }

            // A shot that hits the floor is dead — release it as a free, grabbable ball.
            if (CurrentState == BallState.InFlight)
            {
                CurrentState = BallState.Loose;
                _looseTimestamp = Time.time;
            }
        }
    }

    /// <summary>Last-resort recovery: if ball rests near a rim X with velocity near zero, knock it off.</summary>
    private void CheckRimStuck()
    {
        if (CurrentState != BallState.Loose && CurrentState != BallState.InFlight) return;

        // Check both rims' X.
        float leftRimX = -10.61f;
        float rightRimX = 10.61f;
        float xTol = 1.2f;

        bool nearLeftRim = Mathf.Abs(transform.position.x - leftRimX) < xTol;
        bool nearRightRim = Mathf.Abs(transform.position.x - rightRimX) < xTol;

        if (nearLeftRim || nearRightRim)
        {
            if (_rb.linearVelocity.magnitude < 1f)
            {
                _rimStuckTimer += Time.deltaTime;
                // The 0.4s is accumulated only while the ball stays within 1.2 of a rim x and
                // below speed 1. Leaving either condition resets it.
                if (_rimStuckTimer > 0.4f)
                {
                    _rimStuckTimer = 0f;
                    CurrentState = BallState.Loose;
                    _looseTimestamp = Time.time;

                    float pushDir = nearLeftRim ? 1f : -1f; // push away from the rim toward center court
                    float hor = pushDir * Random.Range(3f, 5f);
                    float ver = Random.Range(2f, 4f);
                    _rb.linearVelocity = new Vector2(hor, ver);
                    _rb.gravityScale = 2f;

                    inReboundGrace = true;
                    _reboundGraceTimer = _reboundGraceDuration;
                }
            }
            else
            {
                _rimStuckTimer = 0f;
            }
        }
        else
        {
            _rimStuckTimer = 0f;
        }
    }

    private void UpdateHeatTrail()
    {
        if (heatTrail == null) return;

        bool shouldShow = (CurrentState == BallState.InFlight && _shooterHeatMode);

        if (shouldShow && !heatTrail.enabled)
        {
            heatTrail.enabled = true;
            heatTrail.startColor = heatTrailColor;
            heatTrail.endColor = new Color(heatTrailColor.r, heatTrailColor.g, heatTrailColor.b, 0f);
        }
        else if (!shouldShow && heatTrail.enabled)
        {
            heatTrail.enabled = false;
            // Clearing drops old points, so the next heat shot's trail does not join the last one.
            heatTrail.Clear();
        }
    }
}
