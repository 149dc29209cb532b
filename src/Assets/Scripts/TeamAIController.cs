using System.Collections.Generic;
using UnityEngine;

// Teammate / opponent brain. The clock runs on possession, not on being in a state:
// every possession has its own deadline (5-7s), after a steal it is shorter, and a
// handler who gets engaged more than twice is made to shoot.
public class TeamAIController : MonoBehaviour
{

    public enum AIRole
    {
        Defense,
        Offense
    }

    [Header("AI Stats by Difficulty")]
    public float moveSpeed = 6.0f;
    public float reactionDelay = 0.3f;
    public float shootRange = 3.5f;
    [Tooltip("Chance per look to swipe at a handler in reach (scaled down while he's moving).")]
    public float stealUrge = 0.45f;
    public float shootCooldown = 1.5f;
    public float dunkDecisionRange = 2.8f;
    public float dunkChance = 0.6f;
    public float stealAttemptCooldown = 2.5f;
    [Tooltip("Steal urge is multiplied by this while the handler is on the move.")]
    public float movingStealFactor = 0.6f;
    [Tooltip("Chance to go up and swat a jump shot released within reach.")]
    public float blockChance = 0.35f;
    [Tooltip("Chance to stuff a dunk that takes off right next to this defender.")]
    public float dunkContestChance = 0.25f;
    [Tooltip("Seconds the on-ball defender takes to answer the handler's turbo with his own.")]
    public float turboReactTime = 0.25f;
    [Tooltip("Run speed while chasing on turbo, as a fraction of the player's own (before the turbo boost).")]
    public float turboChaseSpeed = 0.95f;
    [Tooltip("How far off the dribbler the on-ball defender plays.")]
    public float onBallGap = 1.0f;

    public AIRole role;

    [Header("Team")]
    public int teamIndex = 0; // 0 = player1 side, 1 = player2 side

    [Header("References")]
    public Transform ballTransform;
    public Transform assignedMarkTransform;
    public Transform ownHoop;
    public Transform enemyHoop;

    PlayerController pc;
    BasketballController _ball;
    float reactionTimer;
    float shootTimer;
    float stealTimer;
    Vector2 targetPosition;
    bool hasBall;
    const float MaxMoveSpeed = 8.0f;

    Vector2 _currentDirection = Vector2.zero;
    Vector2 _smoothVelocity = Vector2.zero;
    float _smoothTime = 0.3f;
    float _lastMoveTime;
    Vector2 _lastTargetPosition;

    bool hasInitializedPossession;
    bool _attacking;
    float _holdUntil;
    int _handlerSpot = -1;

    static Vector2 ClampToCourt(Vector2 p) => PlayerController.ClampToCourt(p);

    // Where a defender planted in front of `hoop` stands on the floor.
    Vector2 HoopCourtPos(Transform hoop)
    {
        return new Vector2(hoop.position.x, -1.93f);
    }

    static int _possTeam = -1;
    static float _possDeadline = float.MaxValue;
    static float _possShotAt;
    static int _possPasses;
    static int _possPassTarget;
    const float PossMinSeconds = 5f;
    const float PossMaxSeconds = 7f;
    const float AfterStealSeconds = 2.6f; // a steal is followed by a quick hoist
    const int MaxEngagements = 2; // engaged more than this and you're made to shoot

    static int _possEngaged;
    static bool _possFromSteal;
    static bool _possShotForced;

    // Who guards the ball per team, and which handler that choice was made for.
    static readonly Dictionary<int, TeamAIController> OnBallDefender = new Dictionary<int, TeamAIController>();
    static readonly Dictionary<int, PlayerController> LastHandler = new Dictionary<int, PlayerController>();
    bool _wasEngaged;
    const float JumperRange = 6.5f;
    const float RimFloorY = BasketballController.BasketFloorY;
    const float DriveMaxTime = 3f;
    float _attackStart;

    // Honest hysteresis: the closest defender guards the ball; his partner only takes
    // over when he is clearly closer by this margin.
    const float SwitchHysteresis = 2.5f;
    const float BlockReachX = 1.4f;
    const float BlockReachY = 0.7f;
    bool _turboChase;

    void Awake()
    {
        pc = GetComponent<PlayerController>();
    }

    void Update()
    {
        if (GameSettings.Instance == null) return;
        if (PauseMenu.IsPaused) return;

        // An inbound ends any turbo chase.
        if (_turboChase && GameManager.Instance != null && GameManager.Instance.IsInbounding)
        { _turboChase = false; pc?.AISetTurbo(false); }

        if (pc != null && (pc.isInbounding || pc.ScriptedMovement))
        {
            return;
        }

        GameManager gm = GameManager.Instance;
        // During an inbound the whole scramble is "our" play - defense included.
        if (gm != null && gm.IsInbounding)
        {
            reactionTimer -= Time.deltaTime;
            if (reactionTimer > 0f) return;
            reactionTimer = reactionDelay;
            // Everyone watches the ball during the inbound.
            if (pc != null) pc.FaceTarget = ballTransform;
            if (teamIndex == gm.InboundTeam) RunInboundOffenseAI(gm);
            else RunInboundDefenseAI(gm);
            return;
        }

        // Out of the inbound: the next one picks a fresh cut right away.
        _inboundNextCut = 0f;

        // Block and turbo checks run every frame, ahead of the reactionDelay gate, so their timing
        // isn't rounded up to a look.
        UpdateShotBlock();
        UpdateTurboChase();
        _elapsedSinceLastTick += Time.deltaTime;
        reactionTimer -= Time.deltaTime;
        shootTimer -= Time.deltaTime;
        stealTimer -= Time.deltaTime;

        if (reactionTimer > 0f) return;
        reactionTimer = reactionDelay;

        hasBall = pc != null && pc.HasBall;
        // This clears the ball-watching FaceTarget set during the inbound. Defense sets it again
        // to the handler.
        if (pc != null) pc.FaceTarget = null;

        bool myTeamHasBall = MyTeamHasBall();

        // This must come after MyTeamHasBall, which is what lazily finds _ball. Without _ball,
        // TrackPossession does nothing.
        TrackPossession();

        if (myTeamHasBall)
        {
            RunOffenseAI();
        }
        else
        {
            hasInitializedPossession = false;
            RunDefenseAI();
        }
    }

    /// <summary>
    /// Possession check through the ball's holder.
    /// </summary>
    bool MyTeamHasBall()
    {
        if (_ball == null)
            _ball = FindAnyObjectByType<BasketballController>();
        if (_ball == null)
            return false;
        if (ballTransform == null)
            ballTransform = _ball.transform;

        PlayerController holder = _ball.Holder;
        // With no holder (a loose ball or a pass in the air), every AI runs defense.
        if (holder == null)
            return false;

        return holder.TeamIndex == teamIndex;
    }

    /// <summary>
    /// Only take a new target when it has moved more than half a meter; smaller
    /// changes keep the old one. Kills the slow side-to-side wander.
    /// </summary>
    bool TargetMovedEnough(Vector2 newTarget)
    {
        // One last target is shared by every caller: defense, shadow, get-open and inbound. A
        // switch between them goes through the same 0.5 threshold.
        if (Vector2.Distance(newTarget, _lastTargetPosition) > 0.5f)
        {
            _lastTargetPosition = newTarget;
            return true;
        }
        return false;
    }

    float _elapsedSinceLastTick;

    /// <summary>
    /// Defend the MATCHUP, not the hoop: stand between my assigned opponent and
    /// my hoop so he has to go through me. A carrier wins over the assignment.
    /// </summary>
    void RunDefenseAI()
    {
        _elapsedSinceLastTick = 0f;

        if (ballTransform == null || ownHoop == null)
        {
            pc?.AIMoveInDirection(Vector2.zero);
            return;
        }

        Vector2 hoopPos = HoopCourtPos(ownHoop);
        PlayerController handler = _ball != null ? _ball.Holder : null;

        if (handler != null && handler.TeamIndex != teamIndex)
        {
            // An opponent is carrying the ball: the TEAM's closest defender guards
            // him; the partner shadows the other man so a pass can't find anyone open.
            TeamAIController mate = GetDefendingTeammateAI();
            bool iGuard = mate != null && ClaimOnBall(handler, mate);
            if (pc != null) pc.FaceTarget = handler.transform;
            if (iGuard)
                GuardBall(handler, hoopPos);
            else
                ShadowMan(OtherOpponent(handler) ?? handler.transform, hoopPos);
        }
        else
        {
            Transform mark = assignedMarkTransform != null ? assignedMarkTransform : FindNearestOpponent();
            if (mark == null) return;
            Vector2 defensePosition = Vector2.Lerp((Vector2)mark.position, hoopPos, 0.5f);
            if (TargetMovedEnough(defensePosition)) targetPosition = defensePosition;
            MoveToward(targetPosition);
        }

        // Steal swings go at the carrier in reach. Urge per look, with a cooldown
        // so an AI doesn't yo-yo in and out of the steal.
        if (handler != null && handler.TeamIndex != teamIndex && stealTimer <= 0f
            && pc != null && pc.InStealReach(handler))
        {
            // Example: with stealUrge 0.45 a moving handler gives 0.45 * 0.6 = 0.27. A handler
            // charging a shot is swiped at with a chance of at least 0.8.
            float urge = handler.IsChargingShot ? Mathf.Max(0.8f, stealUrge)
                       : handler.IsMoving ? stealUrge * movingStealFactor
                       : stealUrge;
            if (Random.value < urge) { TrySteal(); stealTimer = stealAttemptCooldown; }
            else stealTimer = 0.5f;
        }
    }

    // -------------------------------------------------------------------------
    // Contests: jump at a shot already in the air, and give the on-ball defender
    // a real chase when the dribbler finally hits turbo.
    // -------------------------------------------------------------------------
    float _seenShotTime = -1f;
    float _blockJumpAt = -1f;
    float _turboSeenAt = -1f;

    void UpdateShotBlock()
    {
        if (pc == null || _ball == null) return;

        if (_ball.CurrentState == BasketballController.BallState.InFlight
            && _ball.ShooterTeam != teamIndex
            && _ball.ShotLaunchTime != _seenShotTime)
        {
            _seenShotTime = _ball.ShotLaunchTime;
            _blockJumpAt = -1f;
            Vector2 gap = _ball.ShotOrigin - (Vector2)transform.position;
            // The reach is a box around the release point, 1.4 across and 0.7 in depth, and not a
            // circle.
            if (Mathf.Abs(gap.x) <= BlockReachX && Mathf.Abs(gap.y) <= BlockReachY && !pc.HasBall
                && Random.value < blockChance)
                _blockJumpAt = _ball.ShotLaunchTime + Random.Range(0.02f, 0.07f);
        }

        if (_blockJumpAt >= 0f && Time.time >= _blockJumpAt)
        {
            _blockJumpAt = -1f;
            pc.Jump(); // a block attempt
        }
    }

    void UpdateTurboChase()
    {
        if (pc == null) return;
        PlayerController handler = _ball != null ? _ball.Holder : null;

        TeamAIController guard;
        OnBallDefender.TryGetValue(teamIndex, out guard);
        // This reads the choice ClaimOnBall stored, so only the elected on-ball defender ever
        // chases on turbo.
        bool shouldChase = handler != null && handler.TeamIndex != teamIndex && guard == this
            && handler.IsTurboActive && handler.IsMoving;

        // The handler turbos; the on-ball defender takes his own look
        // before he lights up his engines, then runs him down at his top end.
        if (!shouldChase) _turboSeenAt = -1f;
        else if (_turboSeenAt < 0f) _turboSeenAt = Time.time;
        _turboChase = shouldChase && Time.time - _turboSeenAt >= turboReactTime;
        pc.AISetTurbo(_turboChase);
    }

    void OnDisable()
    {
        // This drops the facing target and turbo, so the player doesn't keep them while this brain
        // is off.
        if (pc != null)
        {
            pc.FaceTarget = null;
            pc.AISetTurbo(false);
        }
        _turboChase = false;
    }

    /// <summary>
    /// Decides whether this defender is the one guarding the handler. The closest
    /// man takes the job, his partner helps - and a new carrier elects a new man.
    /// Re-election only happens against a real margin so the two don't yo-yo.
    /// </summary>
    bool ClaimOnBall(PlayerController handler, TeamAIController mate)
    {
        float mine = Vector2.Distance(transform.position, handler.transform.position);
        float theirs = Vector2.Distance(mate.transform.position, handler.transform.position);

        TeamAIController current;
        OnBallDefender.TryGetValue(teamIndex, out current);
        PlayerController lastHeld;
        LastHandler.TryGetValue(teamIndex, out lastHeld);

        // A fresh election happens when the stored defender is neither of this pair or the carrier
        // changed. A tie goes to the caller. Both defenders call this with each other as mate, and
        // the shared entries make the second caller in a tick agree with the first.
        if ((current != this && current != mate) || lastHeld != handler)
            current = mine <= theirs ? this : mate; // fresh carrier: whoever is closer
        else if (current == this && theirs < mine - SwitchHysteresis)
            current = mate;
        else if (current == mate && mine < theirs - SwitchHysteresis)
            current = this;

        OnBallDefender[teamIndex] = current;
        LastHandler[teamIndex] = handler;
        return current == this;
    }

    /// <summary>On ball: stand in the dribbler's line to the basket, arm's length away.</summary>
    void GuardBall(PlayerController handler, Vector2 hoopPos)
    {
        Vector2 carrier = handler.transform.position;
        Vector2 line = hoopPos - carrier;
        // The spot is onBallGap from the carrier toward the hoop. If the carrier stands on the
        // hoop spot, there is no line and he guards the carrier's own position.
        Vector2 spot = line.sqrMagnitude > 0.01f ? carrier + line.normalized * onBallGap : carrier;
        targetPosition = spot;
        float gap = Vector2.Distance(transform.position, spot);
        // Close it down at top speed when the handler is turboing, or when you're
        // still far out - an arm's-length guard can't wait.
        MoveToward(spot, gap > 1.5f || _turboChase ? 1f : 0.55f);
    }

    /// <summary>
    /// Shadow the man he's matched up with, on the BASKET side of him and leaning
    /// toward the ball, so an entry pass has nowhere to go. He looks at the man now
    /// and then instead of every tick.
    /// </summary>
    Vector2 _shadowSeenPos;
    float _shadowNextLook;
    float _shadowNoiseSeed;

    void ShadowMan(Transform mark, Vector2 hoopPos)
    {
        // Zero means no seed yet, and the range 1-100 never yields zero.
        if (_shadowNoiseSeed == 0f) _shadowNoiseSeed = Random.Range(1f, 100f);

        // On a glance, not continuously.
        if (Time.time >= _shadowNextLook)
        {
            _shadowSeenPos = mark.position;
            _shadowNextLook = Time.time + Random.Range(0.4f, 0.9f);
        }

        Vector2 ball = ballTransform.position;
        // Between the man and the hoop, biased toward him, sliding a little toward the ball.
        Vector2 spot = Vector2.Lerp(_shadowSeenPos, hoopPos, 0.3f);
        spot += (ball - _shadowSeenPos) * 0.15f;
        // A little drift so he never stands dead still.
        float d = Time.time * 0.35f;
        spot += new Vector2(Mathf.PerlinNoise(_shadowNoiseSeed, d) - 0.5f, Mathf.PerlinNoise(d, _shadowNoiseSeed) - 0.5f) * 1f;

        if (TargetMovedEnough(spot)) targetPosition = spot;

        // Close it down at full pace only when he's badly behind / off position,
        // and jog the rest of the way. Always holding sprint is what wore them out.
        float gap = Vector2.Distance(transform.position, targetPosition);
        // Full pace beyond 3, 0.6 beyond 1.2, otherwise 0.3.
        float pace = gap > 3f ? 1f : gap > 1.2f ? 0.6f : 0.3f;
        MoveToward(targetPosition, pace);
    }

    /// <summary>The ally of mine currently on defense (the other man on my side).</summary>
    TeamAIController GetDefendingTeammateAI()
    {
        foreach (TeamAIController other in FindObjectsByType<TeamAIController>(FindObjectsSortMode.None))
            if (other != this && other.teamIndex == teamIndex && other.isActiveAndEnabled)
                return other;
        return null;
    }

    /// <summary>Whichever opponent isn't the ball handler, or null.</summary>
    Transform OtherOpponent(PlayerController handler)
    {
        foreach (PlayerController p in FindObjectsByType<PlayerController>(FindObjectsSortMode.None))
            if (p.TeamIndex != teamIndex && p != handler) return p.transform;
        return null;
    }

    // -------------------------------------------------------------------------
    // Inbound (scramble) behavior
    //
    // While an inbound is live the offense cuts to open spots off the inbound
    // spot, and the defense marks the receiver and stays out of the passing lane.
    // -------------------------------------------------------------------------
    const float InboundSagGap = 1.5f;
    Vector2 _inboundCut;
    float _inboundNextCut;
    float _inboundCutPicked;
    const float InboundClearRadius = 2f;
    const float InboundLaneHalfWidth = 1f;
    const float FloorDepthScale = 0.5f;
    const float SpacingDist = 4f;
    const float PassMinDist = 3f;

    void RunInboundOffenseAI(GameManager gm)
    {
        _elapsedSinceLastTick = 0f;
        hasInitializedPossession = false;
        if (_ball == null) _ball = FindAnyObjectByType<BasketballController>();
        // A pass is in the air - nobody fights for it, it lands where it lands.
        if (_ball != null && _ball.CurrentState == BasketballController.BallState.Passing)
        { pc?.AIMoveInDirection(Vector2.zero); return; }

        Vector2 inboundSpot = gm.InboundSpot;
        Vector2 inward = gm.InboundInward;

        // Re-run the cut whenever the current one is contested (or on a timer).
        bool contested = NearestDefenderDist(_inboundCut) < InboundSagGap;
        // A contested cut is re-rolled only once it is older than 0.5 s, so a crowded spot doesn't
        // change every tick.
        if (Time.time >= _inboundNextCut || (contested && Time.time - _inboundCutPicked > 0.5f))
        {
            Vector2 best = _inboundCut;
            float bestScore = float.MinValue;
            // Four random cuts are tried, 3-5 inward from the spot and -1.2 to 0.7 in y. The one
            // farthest from its nearest defender wins. Because bestScore starts at MinValue, one
            // of the four always replaces the old cut.
            for (int k = 0; k < 4; k++)
            {
                Vector2 spot = ClampToCourt(inboundSpot + inward * Random.Range(3f, 5f) + Vector2.up * Random.Range(-1.2f, 0.7f));
                float score = NearestDefenderDist(spot);
                if (score > bestScore) { bestScore = score; best = spot; }
            }
            _inboundCut = best;
            _inboundCutPicked = Time.time;
            _inboundNextCut = Time.time + Random.Range(1f, 1.6f);
        }

        float gap = Vector2.Distance(transform.position, _inboundCut);
        MoveToward(_inboundCut, gap > 2f ? 1f : 0.7f);
    }

    void RunInboundDefenseAI(GameManager gm)
    {
        _elapsedSinceLastTick = 0f;
        hasInitializedPossession = false;
        if (ownHoop == null) return;
        Vector2 hoopPos = HoopCourtPos(ownHoop);
        PlayerController receiver = gm.InboundReceiver;

        if (receiver == null) { MoveToward(hoopPos); return; } // play blown dead

        TeamAIController partner = GetDefendingTeammateAI();
        if (partner != null && ClaimOnBall(receiver, partner))
        {
            Vector2 rc = receiver.transform.position;
            Vector2 lineIn = hoopPos - rc;
            // The receiver's man sags 1.5 off him toward the hoop.
            Vector2 goTo = rc + (lineIn.sqrMagnitude > 0.01f ? lineIn.normalized * InboundSagGap : Vector2.zero);
            goTo = KeepClearOfInbound(goTo, gm, receiver);
            targetPosition = goTo;
            float gap = Vector2.Distance(transform.position, goTo);
            MoveToward(goTo, gap > InboundSagGap ? 1f : 0.6f);
        }
        else
        {
            Vector2 from = gm.Inbounder != null ? (Vector2)gm.Inbounder.transform.position : gm.InboundSpot;
            // The other defender sits 45% of the way from the passer to the hoop.
            Vector2 spot = KeepClearOfInbound(Vector2.Lerp(from, hoopPos, 0.45f), gm, receiver);
            if (TargetMovedEnough(spot)) targetPosition = spot;
            float gap = Vector2.Distance(transform.position, targetPosition);
            MoveToward(targetPosition, gap > 3f ? 1f : 0.6f);
        }
    }

    /// <summary>
    /// Keeps a defender clear of the inbound lane: the court between the passer and
    /// the receiver is where the pass is going. Anything proposed inside that
    /// corridor gets pushed to its nearest edge, and away from the passer and the
    /// inbound spot.
    /// </summary>
    static Vector2 KeepClearOfInbound(Vector2 spot, GameManager gm, PlayerController receiver)
    {
        Vector2 from = gm.Inbounder != null ? (Vector2)gm.Inbounder.transform.position : gm.InboundSpot;
        Vector2 to = receiver != null ? (Vector2)receiver.transform.position : from;
        Vector2 line = to - from;
        if (line.sqrMagnitude > 0.01f)
        {
            // t is the clamped projection onto the pass line. Only a spot strictly between passer
            // and receiver (0 < t < 1) is pushed out of the lane.
            float t = Mathf.Clamp01(Vector2.Dot(spot - from, line) / line.sqrMagnitude);
            Vector2 onLane = from + line * t;
            Vector2 away = spot - onLane;
            if (t > 0f && t < 1f && away.magnitude < InboundLaneHalfWidth)
            {
                // Push perpendicular to the line, from the point of the pass.
                Vector2 perp = new Vector2(-line.y, line.x).normalized;
                // The spot is pushed to the lane edge on the side it already leans to. Example:
                // 0.3 off the line ends 1.0 off it.
                if (Vector2.Dot(away, perp) < 0f) perp = -perp;
                spot = onLane + perp * InboundLaneHalfWidth;
            }
        }
        // And clear of the passer and the inbound spot themselves.
        foreach (Vector2 point in new[] { from, gm.InboundSpot })
        {
            Vector2 d = spot - point;
            if (d.magnitude < InboundClearRadius)
                spot = point + (d.sqrMagnitude > 0.001f ? d.normalized : gm.InboundInward) * InboundClearRadius;
        }
        return ClampToCourt(spot);
    }

    void RunOffenseAI()
    {
        if (!hasBall)
        {
            hasInitializedPossession = false;
            RunGetOpenState();
            return;
        }

        // Ball was just caught: set the possession script once.
        if (!hasInitializedPossession)
        {
            hasInitializedPossession = true;
            _attacking = false;
            _handlerSpot = -1;
            // The catch itself is not a pass moment: plant for a beat, then run it.
            _holdUntil = Time.time + CatchHoldTime();
        }

        _elapsedSinceLastTick = 0f;
        if (enemyHoop == null)
            return;

        Vector2 hoopPos = HoopCourtPos(enemyHoop);
        float side = Mathf.Sign(enemyHoop.position.x);

        // Script limits hit: shoot, whatever the spot.
        string forced;
        // A forced shot is checked before the attacking state, so it overrides a drive already
        // under way.
        if (MustShootNow(out forced)) { ForceShot(forced); return; }

        if (_attacking)
        {
            RunAttackingState();
            return;
        }

        // Still bringing it up?
        if (Mathf.Abs(transform.position.x - hoopPos.x) > 9f)
        {
            if (_handlerSpot < 0) _handlerSpot = Random.Range(0, 3);
            MoveToward(SpotPos(_handlerSpot, side), 0.8f);
            return;
        }

        // Possession script is live: pick a spot, the clock running.
        if (_possShotAt == float.MaxValue)
        {
            // The shot window is static, so the first handler to cross sets it for the whole
            // possession.
            _possShotAt = Time.time + ShotWindow();
        }
        if (_handlerSpot < 0) _handlerSpot = NearestSpot(side);

        if (Time.time < _holdUntil)
        {
            // Hold the spot with a small sway.
            Vector2 hold = SpotPos(_handlerSpot, side);
            hold.x += Mathf.Sin(Time.time * 2f) * 0.4f;
            MoveToward(hold, 0.5f);
            return;
        }

        if (Time.time >= _possShotAt || _possPasses >= _possPassTarget)
        {
            // The play's over: an open jumper in range goes up, otherwise attack the rim.
            bool stillNeedsHoop = NearestDefenderDist((Vector2)transform.position) > 2f;
            float d = Vector2.Distance((Vector2)transform.position, hoopPos);
            if (stillNeedsHoop && d < JumperRange && Random.value < 0.6f)
            {
                TryShoot();
            }
            else
            {
                _attacking = true;
                _attackStart = Time.time;
            }
            return;
        }

        // Teammate open and far enough away: pass to him.
        TeamAIController mate = GetTeammate();
        // A pass needs the mate more than 1.3 from his nearest defender and more than 3 away in
        // floor distance.
        if (mate != null && NearestDefenderDist((Vector2)mate.transform.position) > 1.3f
            && FloorDist((Vector2)transform.position, (Vector2)mate.transform.position) > PassMinDist)
        {
            pc?.AIPassToTeammate();
            _possPasses++;
            // The reset makes the next catch run the catch setup again.
            hasInitializedPossession = false; // the ball is leaving
            return;
        }

        // Draw a look, then be somewhere else.
        _handlerSpot = NextSpot(_handlerSpot);
        _holdUntil = Time.time + Random.Range(0.8f, 1.4f);
    }

    /// <summary>
    /// Whether the possession script forces a shot: the handler got engaged more
    /// than MaxEngagements times, or the possession clock ran out.
    /// </summary>
    bool MustShootNow(out string why)
    {
        // Engagements are counted on the rising edge. A defender who stays in steal reach counts
        // once, and leaving and re-entering counts again.
        bool engagedNow = false;
        foreach (PlayerController p in FindObjectsByType<PlayerController>(FindObjectsSortMode.None))
            if (p.TeamIndex != teamIndex && p.InStealReach(pc)) { engagedNow = true; break; }
        // This counting runs before the forced-shot check, so engagements keep adding up after the
        // one forced shot.
        if (engagedNow && !_wasEngaged)
            _possEngaged++;
        _wasEngaged = engagedNow;

        why = null;
        // Only one forced shot per possession.
        if (_possShotForced) return false;
        // With MaxEngagements at 2, the third fresh engagement is what forces the shot.
        if (_possEngaged > MaxEngagements) why = $"engaged {_possEngaged}x";
        else if (Time.time >= _possDeadline) why = _possFromSteal ? "3 s after the steal" : "possession time up";
        return why != null;
    }

    /// <summary>Last resort: fire something at the hoop, whatever the spot.</summary>
    void ForceShot(string why)
    {
        // While the cooldown runs, it returns before the flag is set, so the forced shot is
        // retried on the next look.
        if (shootTimer > 0f) return;
        Vector2 rim = new Vector2(enemyHoop.position.x, RimFloorY);
        float d = Vector2.Distance((Vector2)transform.position, rim);
        Debug.Log($"[AI] {name} forced shot ({why}) from {d:F1} out");
        if (d <= dunkDecisionRange) pc?.AttemptDunk();
        // The dunk is tried first when close. If the player did not actually go into Dunking, a
        // jump shot is fired instead.
        if (pc != null && pc.CurrentState == PlayerController.PlayerState.Dunking)
            shootTimer = shootCooldown;
        else
            TryShoot();
        // The flag is set whatever the attempt did, so a possession gets at most one forced shot.
        _possShotForced = true;
    }

    /// <summary>
    /// Watches the actual ball and runs the possession clock: starts when this team
    /// takes the grab (with the play's own deadline), counts defenders engaged,
    /// and resets whenever the ball is neither held nor being passed.
    /// </summary>
    void TrackPossession()
    {
        if (_ball == null) return;
        var st = _ball.CurrentState;
        // Every AI calls this each look, but the state is static and shared, so only the first
        // caller to see a new holding team restarts the clock. The rest return on the same-team
        // check, and a completed pass never resets the deadline.
        if (st == BasketballController.BallState.Held && _ball.Holder != null)
        {
            if (_possTeam == _ball.Holder.TeamIndex) return; // same possession - new hands at most
            // A change of team counts as a steal only if the previous team's possession was never
            // cleared. A loose ball or rebound sets -1 first, so its grab gets a normal clock. An
            // intercepted pass keeps the old team, since Passing is not cleared, so it counts as a
            // steal.
            _possFromSteal = _possTeam != -1; // -1 = scripted entry, not a steal
            // After a steal the deadline is 2.6 s. Otherwise it is a fresh roll between 5 and 7 s.
            _possDeadline = Time.time + (_possFromSteal ? AfterStealSeconds : Random.Range(PossMinSeconds, PossMaxSeconds));
            _possEngaged = 0;
            _possShotForced = false;
            _possTeam = _ball.Holder.TeamIndex;
            // MaxValue means "not started yet". RunOffenseAI replaces it once the handler is
            // within 9 of the hoop in x, so backcourt time only runs against _possDeadline.
            _possShotAt = float.MaxValue; // set once the ball is brought up
            _possPasses = 0;
            // The int Random.Range excludes its upper bound, so difficulty 2 rolls 0-2 passes and
            // the others roll 1-3. A target of 0 means the handler skips passing and goes straight
            // to the shot-or-attack choice.
            _possPassTarget = GameSettings.Instance?.difficulty == 2 ? Random.Range(0, 3) : Random.Range(1, 4);
        }
        else if (st != BasketballController.BallState.Passing)
        {
            _possTeam = -1; // loose ball / free - the next grab starts a fresh clock
        }
    }

    // -----------------------------------------------------------------
    // The possession script: one per grab, rolled once, shared by the team.
    // -----------------------------------------------------------------
    static float ShotWindow()
    {
        switch (GameSettings.Instance?.difficulty ?? 1)
        {
            case 0: return Random.Range(6f, 9f);
            case 2: return Random.Range(3.5f, 6f);
            default: return Random.Range(5f, 7.5f);
        }
    }

    static float CatchHoldTime()
    {
        switch (GameSettings.Instance?.difficulty ?? 1)
        {
            case 0: return Random.Range(1.2f, 2f);
            case 2: return Random.Range(0.5f, 1f);
            default: return Random.Range(0.8f, 1.5f);
        }
    }

    int NearestSpot(float hoopSide)
    {
        int best = 0;
        float dist = float.MaxValue;
        // Only the first three entries of OffenseSpots are used as handler spots.
        for (int i = 0; i < 3; i++)
        {
            Vector2 s = SpotPos(i, hoopSide);
            float d = Vector2.Distance((Vector2)transform.position, s) + CrowdingPenalty(s);
            if (d < dist) { dist = d; best = i; }
        }
        return best;
    }

    int NextSpot(int current)
    {
        float side = Mathf.Sign(enemyHoop.position.x);
        // The starting pick is already a spot other than the current one. The 0-1 random term
        // breaks ties between spots equally crowded.
        int best = current == 0 ? 1 : 0;
        float bestScore = float.MaxValue;
        for (int i = 0; i < 3; i++)
        {
            if (i == current) continue;
            float score = CrowdingPenalty(SpotPos(i, side)) + Random.Range(0f, 1f);
            if (score < bestScore) { bestScore = score; best = i; }
        }
        return best;
    }

    float CrowdingPenalty(Vector2 spot)
    {
        TeamAIController mate = GetTeammate();
        if (mate == null) return 0f;
        float fromMate = FloorDist(spot, (Vector2)mate.transform.position);
        // Example: a mate 3 away gives (4 - 3) * 2 = 2.
        return fromMate < SpacingDist ? (SpacingDist - fromMate) * 2f : 0f;
    }

    /// <summary>Closest non-teammate distance - the honest definition of "an open look".</summary>
    float NearestDefenderDist(Vector2 pos)
    {
        // With no opponents, the result is MaxValue and every "open" check passes.
        float best = float.MaxValue;
        foreach (PlayerController p in FindObjectsByType<PlayerController>(FindObjectsSortMode.None))
            if (p.TeamIndex != teamIndex)
                best = Mathf.Min(best, Vector2.Distance(pos, (Vector2)p.transform.position));
        return best;
    }

    void RunAttackingState()
    {
        float side = Mathf.Sign(enemyHoop.position.x);
        Vector2 rim = new Vector2(enemyHoop.position.x, RimFloorY);
        float distToRim = Vector2.Distance((Vector2)transform.position, rim);

        // Whichever comes first: the rim is close enough to finish, or the drive
        // has run past its time - a real drive is a few steps, not a run to the
        // block, and "attacking" is supposed to be a BRIEF state.
        bool driveOver = Time.time - _attackStart > DriveMaxTime;
        // He shoots inside shootRange, or wherever he is once the drive passes 3 s.
        if ((distToRim <= shootRange || driveOver) && shootTimer <= 0f)
        {
            if (distToRim <= dunkDecisionRange && Random.value < dunkChance)
            {
                TryDunk();
            }
            else
            {
                TryShoot();
            }
            // The drive clock restarts after each attempt, and _attacking stays set.
            _attackStart = Time.time;
            return;
        }

        // The drive aims 1 short of the rim, on the court side of it.
        Vector2 drivePoint = rim - new Vector2(side * 1.0f, 0f);
        MoveToward(drivePoint);
    }

    void TryDunk()
    {
        pc?.AttemptDunk();
        shootTimer = shootCooldown;
    }

    void RunGetOpenState()
    {
        _elapsedSinceLastTick = 0f;
        if (enemyHoop == null)
            return;

        Vector2 open = GetOpenScoringPosition();
        if (TargetMovedEnough(open)) targetPosition = open;
        // Relocate at full pace - a slow walk to "open" is most of what reads as sluggish.
        MoveToward(targetPosition);
    }

    /// <summary>Distance with depth stretched, so spots apart in depth count for
    /// more than the same gap across the floor.</summary>
    static float FloorDist(Vector2 a, Vector2 b)
    {
        // Depth is divided by 0.5, so 1 in y counts like 2 in x.
        float dx = a.x - b.x, dy = (a.y - b.y) / FloorDepthScale;
        return Mathf.Sqrt(dx * dx + dy * dy);
    }

    /// <summary>
    /// Where the off-ball man goes: alongside the ball while it's still being
    /// brought up, otherwise the best-scoring offense spot, re-picked every few
    /// seconds or sooner when his spot gets covered.
    /// </summary>
    Vector2 GetOpenScoringPosition()
    {
        Vector2 hoopPos = HoopCourtPos(enemyHoop);
        Vector2 ballPos = ballTransform != null ? (Vector2)ballTransform.position : hoopPos;
        float side = Mathf.Sign(enemyHoop.position.x);

        // Ball still far from the hoop: run a little ahead of it, in a lane of his own.
        if (Mathf.Abs(ballPos.x - hoopPos.x) > 9f)
        {
            _spotIndex = -1;
            float aheadX = ballPos.x + side * 3f;
            // Instance id parity fixes which side of the ball this man runs: 0.75 above it or 0.75
            // below.
            float lane = GetInstanceID() % 2 == 0 ? 0.75f : -0.75f;
            return ClampToCourt(new Vector2(aheadX, ballPos.y + lane));
        }

        Vector2 current = _spotIndex >= 0 ? SpotPos(_spotIndex, side) : Vector2.zero;
        // A spot is called covered once he has held it over 0.5 s and its score drops under 1.
        bool covered = _spotIndex >= 0 && Time.time - _spotPickedTime > 0.5f && SpotScore(current, ballPos) < 1f;
        if (_spotIndex < 0 || Time.time >= _nextSpotTime || covered)
        {
            int best = -1;
            float bestScore = float.MinValue;
            for (int i = 0; i < OffenseSpots.Length; i++)
            {
                // The current spot is skipped, so a re-pick always moves him.
                if (i == _spotIndex) continue;
                float score = SpotScore(SpotPos(i, side), ballPos) + Random.Range(0f, 0.75f);
                if (score > bestScore) { bestScore = score; best = i; }
            }
            _spotIndex = best;
            _spotPickedTime = Time.time;
            _nextSpotTime = Time.time + Random.Range(2f, 3.5f);
        }
        return ClampToCourt(SpotPos(_spotIndex, side));
    }

    /// <summary>
    /// Spots an off-ball man can get open at, for a hoop on the +x side
    /// (mirrored by the hoop's side).
    /// </summary>
    static readonly Vector2[] OffenseSpots = {
        new Vector2( 4.2f,  -2.77f),
        new Vector2( 6.33f, -1.63f),
        new Vector2( 6.01f, -3.78f),
        new Vector2( 6.49f, -2.63f),
        new Vector2( 8.37f, -3.29f),
        new Vector2( 9.20f, -1.55f),
        new Vector2( 8.7f,  -4.1f),
    };

    int _spotIndex = -1;
    float _nextSpotTime;
    float _spotPickedTime;

    static Vector2 SpotPos(int i, float hoopSide)
    {
        // x is mirrored by the hoop's side. Mathf.Sign(0) is 1, so a hoop at x = 0 counts as the
        // +x side.
        return new Vector2(OffenseSpots[i].x * hoopSide, OffenseSpots[i].y);
    }

    /// <summary>Distance to the nearest rival, net of crowding near the ball and near my mate's spot.</summary>
    float SpotScore(Vector2 spot, Vector2 ballPos)
    {
        // Starting at 4 caps the credit for openness. A defender farther than 4 adds nothing.
        float nearestDef = 4f;
        foreach (PlayerController p in FindObjectsByType<PlayerController>(FindObjectsSortMode.None))
            if (p.TeamIndex != teamIndex)
                nearestDef = Mathf.Min(nearestDef, Vector2.Distance(spot, (Vector2)p.transform.position));
        // One man on the ball is plenty; the second must go to the other lane.
        float fromBall = FloorDist(spot, ballPos);
        float crowdBall = fromBall < SpacingDist ? (SpacingDist - fromBall) * 2f : 0f;
        // ...and going to the same spot as my mate with the ball just lets one
        // defender cover us both.
        TeamAIController mate = GetTeammate();
        if (mate != null && mate.hasBall && mate._handlerSpot >= 0)
        {
            float fromMate = FloorDist(spot, SpotPos(mate._handlerSpot, Mathf.Sign(enemyHoop.position.x)));
            if (fromMate < SpacingDist) crowdBall += (SpacingDist - fromMate) * 2f;
        }
        // Example: a defender 3 away and the ball 2 away give 3 - (4 - 2) * 2 = -1.
        return nearestDef - crowdBall;
    }

    Transform FindNearestOpponent()
    {
        Transform nearest = null;
        float nearestDist = float.MaxValue;
        foreach (PlayerController opponent in FindObjectsByType<PlayerController>(FindObjectsSortMode.None))
        {
            if (opponent.TeamIndex == teamIndex)
                continue;
            float dist = Vector2.Distance(transform.position, opponent.transform.position);
            if (dist < nearestDist)
            {
                nearestDist = dist;
                nearest = opponent.transform;
            }
        }
        return nearest;
    }

    TeamAIController GetTeammate()
    {
        foreach (TeamAIController other in FindObjectsByType<TeamAIController>(FindObjectsSortMode.None))
        {
            if (other == this) continue;
            if (other.teamIndex == teamIndex)
                return other;
        }
        return null;
    }

    bool IsPlayerOpen(Vector2 position)
    {
        float minDefenseDist = 1.5f;
        PlayerController[] opponents = FindObjectsByType<PlayerController>(FindObjectsSortMode.None);
        foreach (PlayerController opponent in opponents)
        {
            if (opponent.TeamIndex == teamIndex)
                continue;
            if (Vector2.Distance(position, opponent.transform.position) < minDefenseDist)
                return false;
        }
        return true;
    }

    void MoveToward(Vector2 target, float pace = 1f)
    {
        // Target is always a real place on the floor.
        target = ClampToCourt(target);
        // Within 0.2 of the target he stops. The smoothed direction is reset to zero, so the next
        // move ramps up again.
        if (Vector2.Distance((Vector2)transform.position, target) < 0.2f)
        {
            _currentDirection = Vector2.zero;
            pc?.AIMoveInDirection(Vector2.zero);
            return;
        }

        Vector2 desired = (target - (Vector2)transform.position).normalized;

        // Example: moveSpeed 6 gives a ratio of 6 / 8 = 0.75, and pace scales it further.
        float speedRatio = Mathf.Clamp01(moveSpeed / MaxMoveSpeed);
        // dt is measured between calls and not taken from the frame, because MoveToward only runs
        // on reaction ticks. It is clamped to between one frame and 1 s, so a long idle doesn't
        // snap the direction.
        float deltaTime = Mathf.Clamp(Time.time - _lastMoveTime, Time.deltaTime, 1f);
        _lastMoveTime = Time.time;
        _currentDirection = Vector2.SmoothDamp(_currentDirection, desired, ref _smoothVelocity, _smoothTime, Mathf.Infinity, deltaTime);

        // Chasing a handler on turbo means running him, not matching him.
        if (_turboChase) speedRatio = Mathf.Max(speedRatio, turboChaseSpeed);

        if (_currentDirection.sqrMagnitude > 0.0001f)
        {
            Vector2 normalizedDir = _currentDirection.normalized;
            pc?.AIMoveInDirection(normalizedDir * speedRatio * pace);
        }
        else
        {
            // If smoothing has shrunk the direction to almost nothing, the raw heading is used so
            // he still moves.
            pc?.AIMoveInDirection(desired * speedRatio * pace);
        }
    }

    void TrySteal()
    {
        pc?.AIAttemptSteal();
    }

    void TryShoot()
    {
        // Every shot path goes through this cooldown, and it restarts only when a shot is fired.
        if (shootTimer > 0) return;
        float chargeTime = GetDifficultyChargeTime();
        pc?.AIShoot(chargeTime);
        shootTimer = shootCooldown;
    }

    float GetDifficultyChargeTime()
    {
        int difficulty = GameSettings.Instance?.difficulty ?? 1;
        switch (difficulty)
        {
            case 0: return Random.Range(0.2f, 0.5f);   // Practice: tap-to-solid mix
            case 1: return Random.Range(0.5f, 0.75f);  // Warm-up: clean solid window
            case 2: return Random.Range(0.65f, 0.78f); // Pro: charge & hold
            default: return 0.6f;
        }
    }

    public void ApplyDifficulty(int difficulty)
    {
        switch (difficulty)
        {
            case 0: // Practice: everything slowed so you can see it happen
                // Speeds are capped at MaxMoveSpeed, so the speed ratio in MoveToward never goes
                // above 1.
                moveSpeed = Mathf.Min(5f, MaxMoveSpeed);
                reactionDelay = 0.6f;
                shootRange = 2.5f;
                stealUrge = 0.3f;
                movingStealFactor = 0.6f;
                stealAttemptCooldown = 4f;
                shootCooldown = 2f;
                _smoothTime = 0.45f;
                break;

            case 1: // Warm-up
                moveSpeed = Mathf.Min(7f, MaxMoveSpeed);
                reactionDelay = 0.3f;
                shootRange = 3.5f;
                stealUrge = 0.45f;
                movingStealFactor = 0.6f;
                stealAttemptCooldown = 2.5f;
                shootCooldown = 1.5f;
                _smoothTime = 0.30f;
                break;

            case 2: // NPC
                moveSpeed = Mathf.Min(8f, MaxMoveSpeed);
                reactionDelay = 0.1f;
                shootRange = 5.0f;
                stealUrge = 0.9f;
                movingStealFactor = 1f;
                stealAttemptCooldown = 0.9f;
                shootCooldown = 1f;
                _smoothTime = 0.15f;
                break;
        }

        // Defense skill follows the same level. An unknown level leaves the stats above unchanged,
        // but it gets the default defense.
        ApplyDefenseSkill(difficulty);
    }

    /// <summary>
    /// Defense level = one knob: how often this man goes up for a block or
    /// contests a dunk, his steal skill bonus, how fast and how hard he answers
    /// a handler's turbo, and how tight he plays the ball.
    /// </summary>
    public void ApplyDefenseSkill(int level)
    {
        float stealBonus;
        switch (level)
        {
            case 0: // Practice
                blockChance = 0.10f; dunkContestChance = 0.08f; stealBonus = -0.05f;
                turboReactTime = 0.50f; turboChaseSpeed = 0.80f; onBallGap = 1.0f;
                break;
            case 2: // Rival: in the passing lanes and all over the rim
                blockChance = 0.85f; dunkContestChance = 0.60f; stealBonus = 0.25f;
                turboReactTime = 0.00f; turboChaseSpeed = 1.00f; onBallGap = 0.8f;
                break;
            default: // Guard
                blockChance = 0.35f; dunkContestChance = 0.25f; stealBonus = 0.0f;
                turboReactTime = 0.25f; turboChaseSpeed = 0.95f; onBallGap = 1.0f;
                break;
        }

        // This may run before Awake, so it fetches the PlayerController itself.
        if (pc == null) pc = GetComponent<PlayerController>();
        if (pc != null)
        {
            // The steal bonus and dunk contest are handled by the PlayerController, so they are
            // pushed onto it here.
            pc.StealSkillBonus = stealBonus;
            pc.DunkContestSkill = dunkContestChance;
        }
    }
}
