/*
 * Drives a PlayerController from a per-frame loop. Start maps GameSession.Difficulty to a tier and
 * caches four team stats for this player's slot. Update then counts down a decision timer and,
 * when it expires, runs offense if the player holds the ball and defense otherwise. Offense tries,
 * in priority order, a late-quarter shot, a dunk, an open three, a pass and finally a drive;
 * defense reacts to whichever opponent holds the ball, with chasing, steals and blocks that depend
 * on the tier. Turbo runs on its own randomized timer every frame, and SetRefs supplies the
 * teammate, opponents and hoop that most decisions read.
 */
using UnityEngine;

/// <summary>
/// AI controller that drives a PlayerController.
/// Uses decision-making that scales with difficulty: Freshman (mistakes),
/// Varsity (fundamentals), Legend (ball knowledge and baiting).
/// </summary>
[RequireComponent(typeof(PlayerController))]
public class BasketballAI : MonoBehaviour
{
    public enum Difficulty { Freshman, Varsity, Legend }

    [Header("Config")]
    [SerializeField] private Difficulty difficulty = Difficulty.Varsity;
    [SerializeField] private float dunkRange = 2.5f;
    [SerializeField] private float threePointDistance = 8f;

    [SerializeField] private Transform hoopTransform;
    [Header("References")]
    [SerializeField] private PlayerController teammate;
    [SerializeField] private PlayerController[] opponents;

    private PlayerController _player;
    private float _decisionTimer;
    private float _turboTimer;
    private float _turboMaxPct = 0.40f;
    private bool _turboActive;

    // Cached stats and timers stay per-instance; Difficulty and role references are serialized.
    private int _dunkStat, _threePointStat, _defenseStat, _speedStat;
    private float _lastBlockAttempt;

    void Start()
    {
        _player = GetComponent<PlayerController>();
        // Overrides the serialized tier: 0 gives Freshman, 2 gives Legend, and any other value
        // gives Varsity; CacheStats needs _player, so it must come after GetComponent.
        if (GameSession.Difficulty == 0)
            difficulty = Difficulty.Freshman;
        else if (GameSession.Difficulty == 2)
            difficulty = Difficulty.Legend;
        else
            difficulty = Difficulty.Varsity;
        CacheStats();
    }

    void Update()
    {
        // During an inbound neither decisions nor turbo run, and the decision timer stays frozen.
        if (GameManager.Instance != null && GameManager.Instance.IsInbounding) return;

        _decisionTimer -= Time.deltaTime;
        if (_decisionTimer <= 0f)
        {
            MakeDecision();
            // With jitter, Varsity's 0.1 s gives 0.0–0.2 s, and Legend's 0.05 s gives -0.05–0.15
            // s, so a negative result makes Legend decide again on the very next frame.
            _decisionTimer = GetDecisionInterval() + Random.Range(-0.1f, 0.1f);
        }

        ManageTurbo();
    }

    /// <summary>Set team/opponent/hoop references after instantiation.</summary>
    public void SetRefs(PlayerController mate, PlayerController[] opps, Transform hoop)
    {
        teammate = mate;
        opponents = opps;
        hoopTransform = hoop;
    }

    // ── Stat caching ──

    private void CacheStats()
    {
        var ts = GetTeamData();
        // Without TeamData all four stats stay 0, so CanDunk and CanShootThree return false at
        // every tier.
        if (ts == null) return;
        // For example, PlayerIndex 3 reads Team2Data as slot 2, and PlayerIndex 0 reads Team1Data
        // as slot 1.
        int slot = GetPlayerSlot(); // 1 or 2 within team

        if (slot == 1)
        {
            _speedStat = ts.player1Speed;
            _dunkStat = ts.player1Dunk;
            _threePointStat = ts.player1ThreePoint;
            _defenseStat = ts.player1Defense;
        }
        else
        {
            _speedStat = ts.player2Speed;
            _dunkStat = ts.player2Dunk;
            _threePointStat = ts.player2ThreePoint;
            _defenseStat = ts.player2Defense;
        }
    }

    // ── Decision Making ──

    private void MakeDecision()
    {
        if (_player.isInbounding) return;

        if (_player.HasBall)
        {
            OffenseDecision();
        }
        else
        {
            DefenseDecision();
        }
    }

    // ── Offense ──

    private void OffenseDecision()
    {
        if (_player.IsChargingShot) return; // its release is already scheduled

        // The 999 fallback with no hoop rules out dunks, always passes the three-point distance
        // test, makes ShouldPass false and sends the drive toward world x = 0.
        float distToHoop = hoopTransform != null
            ? Vector2.Distance(transform.position, hoopTransform.position)
            : 999f;

        // Buzzer beater
        float qTime = GameManager.Instance != null ? GameManager.Instance.QuarterTimeRemaining : 99f;
        // Under 5 seconds left, the player shoots from anywhere, ignoring stats and openness;
        // without a GameManager the 99 s fallback never triggers this.
        if (qTime < 5f)
        {
            _player.StartShot();
            Invoke(nameof(ForceReleaseShot), Random.Range(0.2f, 0.5f));
            return;
        }

        // Dunk when close and has dunk ability
        if (distToHoop <= dunkRange && CanDunk())
        {
            MoveToward(hoopTransform.position);
            _player.Jump(); // Dunk jump
            return;
        }

        // Three-point shot
        if (distToHoop >= threePointDistance * 0.8f && CanShootThree() && IsOpen())
        {
            _player.StartShot();
            float chargeTime = difficulty == Difficulty.Freshman
                ? Random.Range(0.3f, 0.8f) // Careless
                : Random.Range(0.55f, 0.7f); // Timed
            Invoke(nameof(ForceReleaseShot), chargeTime);
            return;
        }

        // Pass if teammate is better positioned
        if (teammate != null && ShouldPass(distToHoop))
        {
            _player.PassTo(teammate);
            return;
        }

        // Drive toward hoop
        MoveToward(hoopTransform != null ? (Vector2)hoopTransform.position : Vector2.zero);
    }

    private bool CanDunk()
    {
        return difficulty switch
        {
            Difficulty.Freshman => false, // Gets stuffed — no dunk
            Difficulty.Varsity => _dunkStat >= 7,
            Difficulty.Legend => _dunkStat >= 5,
            _ => false
        };
    }

    private bool CanShootThree()
    {
        if (difficulty == Difficulty.Freshman)
            return _threePointStat >= 8;
        return _threePointStat >= 6;
    }

    private bool IsOpen()
    {
        if (opponents == null) return true;
        // Legend uses a smaller radius, so it counts itself open with defenders as close as 2.5
        // units.
        float openRadius = difficulty == Difficulty.Legend ? 2.5f : 3f;
        foreach (var opp in opponents)
        {
            if (opp == null) continue;
            if (Vector2.Distance(transform.position, opp.transform.position) < openRadius)
                return false;
        }
        return true;
    }

    private bool ShouldPass(float myDistToHoop)
    {
        if (teammate == null || hoopTransform == null) return false;
        float teammateDist = Vector2.Distance(teammate.transform.position, hoopTransform.position);
        // Pass if teammate is closer by 3+ units
        return teammateDist < myDistToHoop - 3f && Random.value > 0.4f;
    }

    private void ForceReleaseShot()
    {
        _player.ReleaseShot();
    }

    // ── Defense ──

    private void DefenseDecision()
    {
        PlayerController ballCarrier = FindBallCarrier();
        // No opponent holds the ball (loose ball, own team has it, or no opponents), so the player
        // stops.
        if (ballCarrier == null)
        {
            _player.SetMoveInput(0f);
            return;
        }

        float dist = Vector2.Distance(transform.position, ballCarrier.transform.position);

        switch (difficulty)
        {
            case Difficulty.Freshman:
                DefenseFreshman(ballCarrier, dist);
                break;
            case Difficulty.Varsity:
                DefenseVarsity(ballCarrier, dist);
                break;
            case Difficulty.Legend:
                DefenseLegend(ballCarrier, dist);
                break;
        }
    }

    private void DefenseFreshman(PlayerController carrier, float dist)
    {
        // Slow and unfocused — just rough direction
        float dir = Mathf.Sign(carrier.transform.position.x - transform.position.x);
        // Half-speed drift by horizontal sign only; Unity's Mathf.Sign returns 1 for zero, so an
        // aligned carrier still gives rightward input.
        _player.SetMoveInput(dir * 0.5f);
    }

    private void DefenseVarsity(PlayerController carrier, float dist)
    {
        // Standard man defense — follow the ball carrier
        MoveToward(carrier.transform.position);

        // Within 1.5 units, a steal is tried on 30% of decision ticks.
        if (dist < 1.5f && Random.value < 0.3f)
        {
            _player.AttemptSteal(carrier);
        }
    }

    private void DefenseLegend(PlayerController carrier, float dist)
    {
        // Predictive positioning — anticipate movement
        Vector2 carrierVel = carrier.GetComponent<Rigidbody2D>()?.linearVelocity ?? Vector2.zero;
        // Leads the carrier by 0.3 s: at x = 2 moving at 5 units/s, the target is x = 3.5.
        Vector2 predicted = (Vector2)carrier.transform.position + carrierVel * 0.3f;
        MoveToward(predicted);

        // Block attempt on a nearby shot in flight
        if (Time.time - _lastBlockAttempt > 1.0f)
        {
            var ball = FindAnyObjectByType<BasketballController>();
            if (ball != null &&
                ball.CurrentState == BasketballController.BallState.InFlight &&
                Vector2.Distance(transform.position, ball.transform.position) < 1.5f)
            {
                _lastBlockAttempt = Time.time;
                _player.AttemptBlock();
            }
        }

        // Aggressive steal attempts
        if (dist < 2f && Random.value < 0.5f)
        {
            _player.AttemptSteal(carrier);
        }

        // Bait when far from the carrier
        if (dist > 3f && teammate != null)
        {
            // Shade toward the hoop a bit to bait offense
            Vector2 baitPos = Vector2.Lerp(
                carrier.transform.position,
                hoopTransform != null ? (Vector2)hoopTransform.position : Vector2.zero,
                0.3f
            );
            MoveToward(baitPos);
        }
    }

    // ── Movement ──

    private void MoveToward(Vector2 target)
    {
        float dir = Mathf.Sign(target.x - transform.position.x);
        // Freshman moves slower
        float speedMult = difficulty == Difficulty.Freshman ? 0.6f : 1f;
        _player.SetMoveInput(dir * speedMult);
    }

    // ── Turbo Management ──

    private void ManageTurbo()
    {
        _turboTimer -= Time.deltaTime;
        if (_turboTimer <= 0f)
        {
            _turboTimer = Random.Range(0.5f, 2f); // Re-evaluate turbo every 0.5-2s

            // Turbo starts only while holding the ball, with stamina above 30, on 40% of checks.
            // Because the first branch requires turbo to be off, the next check always releases
            // it, so a burst lasts one 0.5–2 s interval.
            if (_player.HasBall && Random.value < _turboMaxPct && _player.Stamina > 30f && !_turboActive)
            {
                _player.TapTurbo();
                _player.TapTurbo();
                _turboActive = true;
            }
            else if (_turboActive)
            {
                _player.ReleaseTurbo();
                _turboActive = false;
            }
        }
    }

    // ── Helpers ──

    private PlayerController FindBallCarrier()
    {
        // Only opponents are searched, so a ball held by this team returns null.
        if (opponents == null) return null;
        foreach (var opp in opponents)
        {
            if (opp != null && opp.HasBall) return opp;
        }
        return null;
    }

    private float GetDecisionInterval()
    {
        return difficulty switch
        {
            Difficulty.Freshman => 0.2f,  // Slow reads
            Difficulty.Varsity => 0.1f,   // Mechanical, consistent
            Difficulty.Legend => 0.05f,   // Instant reads
            _ => 0.1f
        };
    }

    private TeamData GetTeamData()
    {
        // PlayerIndex 0–1 belongs to Team1Data, and 2 or more to Team2Data.
        if (_player.PlayerIndex >= 2) return GameSession.Team2Data;
        return GameSession.Team1Data;
    }

    private int GetPlayerSlot()
    {
        return (_player.PlayerIndex % 2 == 0) ? 1 : 2;
    }
}
