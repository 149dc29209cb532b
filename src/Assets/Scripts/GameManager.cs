using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Tracks scores, quarters, timer, inbounding, heat mode.
/// All score changes flow through AddScore,
/// all possession changes through SwitchPossession/SetPossession.
/// </summary>
public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Cross-scene singleton. Awake keeps exactly one instance, and other scripts reach it through
    /// this property.
    /// </summary>
    public static GameManager Instance { get; private set; }

    public const int TotalQuarters = 4;
    public const int PlayersPerGame = 4;
    /// <summary>
    /// A player goes on fire at his third make in a row. The second make only fires OnHeatingUp.
    /// </summary>
    private const int HeatModeThreshold = 3;

    // --- Scoring ---
    public int Team1Score { get; private set; }
    public int Team2Score { get; private set; }
    public bool HoldClock { get; set; }

    public int CurrentQuarter { get; private set; }
    [SerializeField] private float _quarterDuration = 180f; // 3-minute quarters
    public float QuarterDuration => _quarterDuration;
    public float QuarterTimeRemaining { get; private set; }
    public bool IsGameActive { get; private set; }
    public bool IsQuarterActive { get; private set; }
    public int Possession { get; private set; } // 1 or 2
    public int TotalDunks { get; private set; }
    public int TotalSteals { get; private set; }

    // --- Heat Mode ---
    public bool[] HeatMode { get; private set; } = new bool[PlayersPerGame]; // per player
    /// <summary>
    /// Indexed by player index 0..3. AddScore treats 0–1 and 2–3 as the two teams' pairs when
    /// clearing streaks.
    /// </summary>
    private int[] _streak = new int[PlayersPerGame]; // consecutive makes per player
    private int _lastScoringPlayer = -1;

    // Per-player scoring for endgame results
    private Dictionary<string, int> _playerScores = new Dictionary<string, int>();

    // --- Events ---
    public event System.Action<int, int> OnScoreChanged;
    public event System.Action<int> OnQuarterEnd;
    public event System.Action<int, int> OnGameEnd;
    public event System.Action<int> OnHeatModeActivated; // player index
    public event System.Action<int> OnHeatModeEnded;
    public event System.Action<int> OnHeatingUp; // second make in a row — flames starting

    // --- Ball Tracking ---
    private BasketballController _ball;
    private float _ballResetTimer;
    /// <summary>
    /// The ball must stay off court this many seconds in a row before it is re-centred.
    /// </summary>
    private const float BallResetThreshold = 2f;

    private void Awake()
    {
        // Cross-scene singleton: a GameManager left over in the old scene must die when
        // a new scene boots fresh.
        if (Instance != null && Instance != this && Instance.gameObject.scene != gameObject.scene)
        {
            Destroy(Instance.gameObject);
            Instance = null;
        }
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);

            float dur = GameSession.QuarterLength;
            // A stored length of zero or less keeps the serialized default.
            if (dur > 0) _quarterDuration = dur;

            // Ball and players don't collide with each other
            int ballL = LayerMask.NameToLayer("Ball");
            int playerL = LayerMask.NameToLayer("Player");
            // NameToLayer returns -1 for a missing layer, so the ignore is skipped rather than
            // called with a bad index.
            if (ballL >= 0 && playerL >= 0) Physics2D.IgnoreLayerCollision(ballL, playerL);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void Update()
    {
        // The quarter clock stops during an inbound, while the clock is held, or while the ball is dead.
        bool clockStopped = _isInbounding || HoldClock || (_ball != null && _ball.CurrentState == BasketballController.BallState.Dead);
        // IsQuarterActive drops to false inside EndQuarter, so the buzzer path runs once per
        // quarter.
        if (IsQuarterActive && !clockStopped)
        {
            QuarterTimeRemaining -= Time.deltaTime;
            if (QuarterTimeRemaining <= 0f)
            {
                QuarterTimeRemaining = 0f;
                EndQuarter();
            }
        }

        // Track ball for out-of-bounds detection
        if (_ball == null)
        {
            _ball = FindAnyObjectByType<BasketballController>();
            // The out-of-bounds check is skipped on the frame the ball is first found.
            return;
        }

        var ballState = _ball.CurrentState;
        if (ballState == BasketballController.BallState.InFlight ||
            ballState == BasketballController.BallState.Passing ||
            ballState == BasketballController.BallState.Dunking ||
            ballState == BasketballController.BallState.Dead ||
            ballState == BasketballController.BallState.Held) // ball is in a player's hand, never OOB
        {
            // Any of these states resets the off-court timer, so a pass or shot passing over the
            // edge never triggers a reset.
            _ballResetTimer = 0f;
            return;
        }

        // Outside the court's top/bottom limits or past the sideline margin = out of bounds.
        var pos = _ball.transform.position;
        // HalfWidthAt is only sampled between y -4.37 and -1.3. Beyond that the edge width stays
        // at its end value. Example: a ball at y 3 uses the width at -1.3.
        float clampedY = Mathf.Clamp(pos.y, -4.37f, -1.3f);
        bool offCourt = pos.y < -6.87f || pos.y > 8f
                        || Mathf.Abs(pos.x) > PlayerController.HalfWidthAt(clampedY) + 2.5f;

        if (offCourt)
        {
            // The timer only builds while the ball stays off court. One frame back in bounds
            // zeroes it.
            _ballResetTimer += Time.deltaTime;
            if (_ballResetTimer >= BallResetThreshold)
            {
                ResetBallToCenter();
                _ballResetTimer = 0f;
            }
        }
        else
        {
            _ballResetTimer = 0f;
        }
    }

    public void AddScore(int team, int points)
    {
        AddScore(team, points, -1);
    }

    /// <summary>
    /// This overload also feeds per-player totals and heat streaks. Pass -1 for team-only points.
    /// </summary>
    public void AddScore(int team, int points, int playerIndex, bool dunk = false)
    {
        // Only blocks once the fourth quarter has been reached and the game is inactive. Points
        // added before the first StartQuarter still count.
        if (CurrentQuarter >= TotalQuarters && !IsGameActive) return; // game is over

        if (team == 1)
            Team1Score += points;
        else
            Team2Score += points;

        // Track per-player scoring
        if (playerIndex >= 0)
        {
            // Example: team 2, playerIndex 1 gives "Team2_P2". EndGame reports this key as the top
            // scorer's name.
            string key = "Team" + team + "_P" + (playerIndex + 1);
            if (!_playerScores.ContainsKey(key)) _playerScores[key] = 0;
            _playerScores[key] += points;
        }

        // Team shooting resets streaks
        int baseIdx = (team == 1) ? 2 : 0;
        for (int i = baseIdx; i < baseIdx + 2; i++)
        {
            _streak[i] = 0;
            if (HeatMode[i]) { HeatMode[i] = false; SetPlayerHeat(i, false); OnHeatModeEnded?.Invoke(i); }
        }

        // Heat tracking per player
        if (playerIndex >= 0 && playerIndex < PlayersPerGame)
        {
            _lastScoringPlayer = playerIndex;
            _streak[playerIndex]++;
            int streak = _streak[playerIndex];
            // An exact match, so the heating-up call plays once per streak. It never plays for a
            // player already on fire.
            if (streak == 2 && !HeatMode[playerIndex])
            {
                GameSfx.Play("heating_up"); // the 2nd make — "HE'S HEATING UP"
                OnHeatingUp?.Invoke(playerIndex);
            }
            if (!HeatMode[playerIndex] && streak >= HeatModeThreshold)
            {
                HeatMode[playerIndex] = true;
                SetPlayerHeat(playerIndex, true);
                // a dunk gets its own on-fire call
                GameSfx.Play(dunk ? "boomshaka" : "hes_on_fire");
                OnHeatModeActivated?.Invoke(playerIndex);
            }
        }
        OnScoreChanged?.Invoke(Team1Score, Team2Score);
    }

    public void SwitchPossession()
    {
        // Any value other than 1, including 0, becomes 1.
        Possession = (Possession == 1) ? 2 : 1;
    }

    public void SetPossession(int team)
    {
        // No range check. DelayedInbound falls back to team 1 for anything outside 1–2.
        Possession = team;
    }

    public void StartQuarter()
    {
        // Calling this after the fourth quarter ends the game instead of starting a fifth.
        if (CurrentQuarter >= TotalQuarters)
        {
            EndGame();
            return;
        }
        CurrentQuarter++;
        QuarterTimeRemaining = QuarterDuration;
        IsQuarterActive = true;
        IsGameActive = true;
        // Alternating possession per quarter
        // Q1 = Team 1, Q2 = Team 2, Q3 = Team 1, Q4 = Team 2
        Possession = (CurrentQuarter % 2 == 1) ? 1 : 2;
        GameMusic.Instance.PlayQuarter(CurrentQuarter);
    }

    public void EndQuarter()
    {
        IsQuarterActive = false;
        // Captured before EndGame runs, so listeners get the quarter that just finished.
        // OnQuarterEnd always fires before OnGameEnd.
        int endedQuarter = CurrentQuarter;

        // Buzzer and the ref whistle.
        GameSfx.Play("buzzer");
        GameSfx.Play("ref_whistle");
        GameMusic.Instance.StopQuarter();
        OnQuarterEnd?.Invoke(endedQuarter);

        if (CurrentQuarter >= TotalQuarters)
        {
            EndGame();
        }
        else
        {
            // Auto-advance to next quarter after 3-second gap
            StartCoroutine(AutoAdvanceQuarter());
        }
    }

    private System.Collections.IEnumerator AutoAdvanceQuarter()
    {
        yield return new WaitForSeconds(3f);
        // StartQuarter increments CurrentQuarter, so each scheduled advance moves exactly one
        // quarter.
        StartQuarter();
    }

    /// <summary>Debug — ends the game immediately (exercises the game-over + endgame-results path).</summary>
    public void DEBUG_ForceGameOver()
    {
        CancelInbound();
        // Also stops a pending quarter advance, a delayed inbound and any walk-back, so nothing
        // restarts play after the forced end.
        StopAllCoroutines();
        // Setting the final quarter makes AddScore reject late points once EndGame clears
        // IsGameActive.
        CurrentQuarter = TotalQuarters;
        IsQuarterActive = false;
        EndGame();
    }

    public void EndGame()
    {
        CancelInbound();
        IsGameActive = false;
        IsQuarterActive = false;
        if (AudioManager.Instance != null) AudioManager.Instance.StopHeatModeMusic(); // no one stays on fire after the game

        // Find top scorer across all players
        string topName = "—";
        int topPoints = 0;
        foreach (var kvp in _playerScores)
        {
            // Strictly greater, so on a tie the entry enumerated first keeps the title. With no
            // player points the name stays "—" and the points stay 0.
            if (kvp.Value > topPoints)
            {
                topPoints = kvp.Value;
                topName = kvp.Key;
            }
        }
        GameSession.TopScorerName = topName;
        GameSession.TopScorerPoints = topPoints;
        GameSession.TotalDunks = TotalDunks;
        GameSession.TotalSteals = TotalSteals;
        OnGameEnd?.Invoke(Team1Score, Team2Score);
    }

    public bool IsHeatingUp(int playerIndex)
    {
        // Mirrors the condition in AddScore that plays the heating-up call.
        return playerIndex >= 0 && playerIndex < PlayersPerGame && !HeatMode[playerIndex] && _streak[playerIndex] == 2;
    }

    public void RecordMiss(int playerIndex)
    {
        if (playerIndex < 0 || playerIndex >= PlayersPerGame) return;
        // Only the streak is cleared. Heat mode stays on until the other team scores or the game
        // is reset.
        _streak[playerIndex] = 0;
    }

    private static void SetPlayerHeat(int playerIndex, bool on)
    {
        foreach (var pc in Object.FindObjectsByType<PlayerController>(FindObjectsSortMode.None))
        {
            // Every controller with a matching index is toggled, not just the first.
            if (pc.PlayerIndex == playerIndex) 
            { 
                if (on) pc.ActivateHeatMode();
                else pc.EndHeatMode();
            }
        }
    }

    public void ResetGame()
    {
        CancelInbound();
        Team1Score = 0;
        Team2Score = 0;
        CurrentQuarter = 0;
        QuarterTimeRemaining = QuarterDuration;
        Possession = 1;
        IsGameActive = false;
        IsQuarterActive = false;
        _lastScoringPlayer = -1;
        _playerScores.Clear();
        TotalDunks = 0;
        TotalSteals = 0;
        for (int i = 0; i < PlayersPerGame; i++)
        {
            // Heat is ended through the same path as in AddScore, so players and listeners see it
            // switch off.
            if (HeatMode[i]) { HeatMode[i] = false; SetPlayerHeat(i, false); OnHeatModeEnded?.Invoke(i); }
            _streak[i] = 0;
        }
    }

    public void RegisterDunk()
    {
        TotalDunks++;
    }

    public void RegisterSteal()
    {
        TotalSteals++;
    }

    // --- Inbound State Machine ---
    // One clean sequence per inbound: 1 ball, the right player, no double-fire.
    private bool _isInbounding;
    private int _inboundTeam;       // 1/2 while _isInbounding
    /// <summary>
    /// 0 means no inbound is queued.
    /// </summary>
    private int _pendingInboundTeam;
    private int _lastInboundTeam;
    /// <summary>
    /// Starts far enough in the past that the first inbound can never fall inside the dedupe
    /// window.
    /// </summary>
    private float _lastInboundEndTime = -10f;
    private Coroutine _inboundRoutine;
    private const float InboundDedupeWindow = 2f; // same-team re-fire within this window = double-fire, drop it

    // --- Step-inbound ---
    public bool IsInbounding => _isInbounding;
    public int InboundTeam => _isInbounding ? _inboundTeam : 0; // 0 when idle
    /// <summary>The AI teammate running the inbound — null when idle.</summary>
    public PlayerController Inbounder { get; private set; }
    /// <summary>The teammate the inbounder is facing/passing to — null when idle.</summary>
    public PlayerController InboundReceiver { get; private set; }
    /// <summary>World-space baseline spot the inbounder walks to.</summary>
    public UnityEngine.Vector2 InboundSpot { get; private set; }
    /// <summary>Unit vector pointing from the inbound spot back onto the court.</summary>
    public UnityEngine.Vector2 InboundInward { get; private set; }

    private const float InboundSpotY = -2.77f;     // y of the inbound spot
    private const float InboundOutOfBounds = 1.1f; // how far past the sideline the spot sits
    private const float InboundRetrieveMaxDist = 8f; // ball farther than this from the spot is handed over, not fetched
    private const float InboundPickupReach = 0.7f; // walking "to the ball" ends here
    private const float InboundRetrieveTimeout = 3.5f; // longest he hunts the ball before it's handed to him
    private const float InboundWalkOutTimeout = 3f; // longest he walks WITH the ball before he's snapped on
    private const float InboundMinHold = 0.3f;   // receiver must stay open this long...
    private const float InboundOpenDist = 1.5f;  // ...with no opponent closer than this
    private const float InboundCatchTimeout = 1.2f; // max wait for the ball to connect with the receiver
    private const float InboundWalkInTimeout = 1f;  // step-in clock
    private const float InboundStepInDepth = 1.2f;  // step-in target: this far into the court from the spot
    private static float InboundMaxWait() // hold-open window by difficulty: Easy 1.5 / Normal 1.0 / Hard 0.6
    {
        // With no settings object, Normal is used. Any value other than 0 or 2 also gives 1s.
        int d = GameSettings.Instance?.difficulty ?? 1;
        return d == 0 ? 1.5f : (d == 2 ? 0.6f : 1f);
    }

    /// <summary>Called after a make. Triggers an AI teammate step-inbound if not already one in progress.
    /// Skips a same-team re-fire within the dedupe window while the ball is not dead.</summary>
    public void StartInbound(int team)
    {
        if (_isInbounding)
        {
            // A live inbound isn't interrupted — a possession change for the other team
            // is remembered and run when this one is done.
            if (team != _inboundTeam) _pendingInboundTeam = team;
            return;
        }
        // Dedupe a double-fire of the same inbound while the ball is still live.
        bool ballLive = _ball == null || _ball.CurrentState != BasketballController.BallState.Dead;
        if (team == _lastInboundTeam && ballLive && (Time.time - _lastInboundEndTime) < InboundDedupeWindow)
        {
            return;
        }
        BeginInbound(team);
    }

    /// <summary>Kill any in-progress inbound — game end / quarter reset.</summary>
    public void CancelInbound()
    {
        // This does not record _lastInboundTeam, so a cancel opens no dedupe window, and clearing
        // the queue stops any chained inbound.
        if (_inboundRoutine != null) StopCoroutine(_inboundRoutine);
        _inboundRoutine = null;
        // Called before Inbounder is cleared, because the release needs that reference.
        ReleaseInbounder(Inbounder);
        _isInbounding = false;
        _pendingInboundTeam = 0;
        Inbounder = null;
        InboundReceiver = null;
    }

    /// <summary>Give the inbounder back to normal control and lift court-edge containment.</summary>
    private static void ReleaseInbounder(PlayerController p)
    {
        if (p == null) return;
        SetPassThroughOpponents(p, false);
        p.ClearScriptedMove();
        p.isInbounding = false;
        p.AllowOutOfBounds = false;
        p.FaceTarget = null;
    }

    private void BeginInbound(int team)
    {
        _isInbounding = true;
        _inboundTeam = team;
        _inboundRoutine = StartCoroutine(InboundSequence(team));
    }

    private void EndInbound()
    {
        // Cleared before the queued inbound starts. Otherwise StartInbound would just queue it
        // again. The queued team always differs from the one that ended, so dedupe cannot drop it.
        _isInbounding = false;
        _inboundRoutine = null;
        _lastInboundTeam = _inboundTeam;
        _lastInboundEndTime = Time.time;
        Inbounder = null;
        InboundReceiver = null;
        // A possession change that landed mid-inbound runs now.
        int pending = _pendingInboundTeam;
        _pendingInboundTeam = 0;
        if (pending != 0) StartInbound(pending);
    }

    /// <summary>Where a team's inbounder stands: just past the sideline at InboundSpotY.</summary>
    private static Vector2 BaselineSpot(int team, out Vector2 inward)
    {
        // Team 1 stands off the left sideline and faces +x. For a half width of 5, the spot is
        // (-6.1, -2.77) and inward is (1, 0).
        float sx = team == 1 ? -1f : 1f;                 // Team 1 left, Team 2 right
        inward = new Vector2(-sx, 0f);                    // unit vector from spot back onto the court
        float halfCourt = PlayerController.HalfWidthAt(InboundSpotY);
        return new Vector2(sx * (halfCourt + InboundOutOfBounds), InboundSpotY);
    }

    private IEnumerator InboundSequence(int team)
    {
        if (_ball == null) _ball = FindAnyObjectByType<BasketballController>();

        // ONE inbounder and ONE receiver, resolved up front.
        PlayerController inbounder = null, receiver = null;
        // Both players are fixed here, so a player switch mid-sequence doesn't redirect the
        // inbound.
        if (SwitchPlayerManager.Instance != null)
        {
            if (team == 1)
            {
                inbounder = SwitchPlayerManager.Instance.GetInactiveTeam1Player(); // the AI teammate
                receiver  = SwitchPlayerManager.Instance.GetActivePlayer();         // his human teammate
            }
            else
            {
                inbounder = SwitchPlayerManager.Instance.GetInactiveTeam2Player(); // the AI teammate
                receiver  = SwitchPlayerManager.Instance.GetActiveTeam2Player();    // his human teammate
            }
        }

        if (inbounder == null || receiver == null || _ball == null)
        {
            // This still records the team and time, so a repeat request within the dedupe window
            // is ignored.
            EndInbound(); // nothing to inbound to — drop it, don't park the game
            yield break;
        }
        Inbounder = inbounder;
        InboundReceiver = receiver;

        Vector2 inward;
        Vector2 spot = BaselineSpot(team, out inward);
        InboundSpot = spot;
        InboundInward = inward;

        // Lets the next basket score again.
        _ball.hasScoredThisShot = false;
        inbounder.isInbounding = true;
        // He may leave the court to reach his spot, and walks through opponents on the way.
        inbounder.AllowOutOfBounds = true;
        SetPassThroughOpponents(inbounder, true);
        inbounder.FaceTarget = null;

        // Anyone else still holding the ball loses it.
        PlayerController holder = _ball.Holder;
        if (holder != null && holder != inbounder) holder.LoseBall();
        Vector2 ballStart = _ball.transform.position;
        // He only walks to a ball that is dead, loose and within 8 units of the spot. Otherwise it
        // is placed in his hands at once.
        bool fetchable =
            _ball.CurrentState == BasketballController.BallState.Dead
            && _ball.Holder == null
            && Vector2.Distance(ballStart, spot) <= InboundRetrieveMaxDist;

        if (!fetchable)
        {
            GiveInboundBall(inbounder);
        }

        Vector2 fetchPos = ballStart;

        // Only a fetch costs time before the walk-out clock starts.
        float walkStart = Time.time;
        // -1 means he doesn't have the ball yet. The walk-out timeout is measured from pickup, not
        // from the start.
        float pickedUpAt = fetchable ? -1f : Time.time;

        // Fetch the ball if needed, then walk it out to the spot.
        while (true)
        {
            bool hasBall = inbounder.HasBall && _ball.Holder == inbounder;
            Vector2 here = inbounder.transform.position;
            // Fetch stops at the ball, or the ball is handed to him after the timeout.
            if (!hasBall &&
                (Vector2.Distance(here, fetchPos) <= InboundPickupReach ||
                 Time.time - walkStart > InboundRetrieveTimeout))
            {
                if (Vector2.Distance(here, fetchPos) > InboundPickupReach)
                    Debug.LogWarning($"[Inbound] {inbounder.name} didn't reach the ball in {InboundRetrieveTimeout}s — handed to him");
                GiveInboundBall(inbounder);
                hasBall = true;
            }
            if (hasBall && pickedUpAt < 0f) pickedUpAt = Time.time; // walk clock starts once he has the ball
            float d = Vector2.Distance(here, spot);
            // Arrival tolerance for the spot.
            if (hasBall && d <= 0.15f) break;
            // Jammed mid-walk: after holding the ball too long he's snapped onto his spot.
            if (hasBall && Time.time - pickedUpAt > InboundWalkOutTimeout)
            {
                Debug.LogWarning($"[Inbound] {inbounder.name} stuck {d:F2} from the spot — snapped");
                inbounder.transform.position = new Vector3(spot.x, spot.y, inbounder.transform.position.z);
                break;
            }
            Vector2 dir = ((hasBall ? spot : fetchPos) - here);
            // Slows inside 0.6 units with a floor of 0.35. Example: at 0.3 units away the speed is
            // 0.5.
            float spd = Mathf.Clamp(dir.magnitude / 0.6f, 0.35f, 1f);
            inbounder.SetScriptedMove(dir.normalized * spd);
            yield return null;
        }
        Debug.Log($"[Inbound] {inbounder.name} {(fetchable ? $"fetched the ball in {pickedUpAt - walkStart:F1}s, " : "was handed the ball, ")}walked it out in {Time.time - pickedUpAt:F1}s");

        // At the spot — the inbounder faces the receiver.
        inbounder.ClearScriptedMove();
        inbounder.FaceTarget = receiver.transform;

        // Hold the ball until the receiver is open (nearest opponent farther than
        // InboundOpenDist after InboundMinHold), or throw anyway once InboundMaxWait runs out.
        float maxWait = InboundMaxWait();
        float setAt = Time.time;
        while (Time.time - setAt < maxWait)
        {
            if (receiver == null || !inbounder.HasBall) break; // someone already took it / it's gone
            // The receiver must wait at least 0.3s even if already open. With no opponents, the
            // distance is MaxValue and he counts as open.
            bool open = (Time.time - setAt) >= InboundMinHold && NearestOpponentDist(receiver) > InboundOpenDist;
            if (open) break;
            yield return null;
        }

        // If he still has it, the inbounder passes to the receiver.
        if (inbounder.HasBall && receiver != null) inbounder.PassTo(receiver);

        // Unless the pass is in the air or a teammate already holds the ball,
        // hand it straight to the receiver.
        bool alreadyTakenOver = _ball.CurrentState == BasketballController.BallState.Passing
            || (_ball.Holder != null && _ball.Holder != inbounder && _ball.Holder.TeamIndex == team);
        if (!alreadyTakenOver && receiver != null)
        {
            if (inbounder.HasBall) inbounder.LoseBall();
            _ball.PickUp(receiver);
            receiver.GainBall();
        }

        // Walk the inbounder back off the spot
        inbounder.isInbounding = false;
        inbounder.FaceTarget = null;
        StartCoroutine(WalkBackInbounds(inbounder, spot, inward));

        // Hold inbound state while the pass is in the air, up to a 1.2s safety timeout.
        float throwWaitStart = Time.time;
        // The inbound state ends after the catch, or after 1.2s even if the ball is still Passing.
        while (_ball.CurrentState == BasketballController.BallState.Passing
               && (Time.time - throwWaitStart) < InboundCatchTimeout)
            yield return null;

        EndInbound();
    }

    /// <summary>Hand the inbounder the ball — drop it at his feet and pick it up.</summary>
    private void GiveInboundBall(PlayerController inbounder)
    {
        if (inbounder.HasBall && _ball.Holder == inbounder) return; // already his — keep holding, don't double-pickup
        _ball.transform.SetParent(null); // in case an old scorer still had it
        _ball.transform.position = inbounder.transform.position;
        _ball.hasScoredThisShot = false;
        var rb = _ball.GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            // The body is made dynamic, simulated and still before PickUp, so no old velocity
            // carries into the hold.
            rb.bodyType = RigidbodyType2D.Dynamic;
            rb.simulated = true;
            rb.linearVelocity = Vector2.zero;
        }
        _ball.PickUp(inbounder);
        inbounder.GainBall();
    }

    /// <summary>Walk him back from the spot onto the court, then lift containment and
    /// pass-through.</summary>
    private IEnumerator WalkBackInbounds(PlayerController p, Vector2 spot, Vector2 inward)
    {
        // Just inside the court edge.
        Vector2 target = PlayerController.ClampToCourt(spot + inward * InboundStepInDepth);
        float start = Time.time;
        // Gives up after 1s. Containment and pass-through are lifted either way.
        while (p != null && Time.time - start < InboundWalkInTimeout)
        {
            Vector2 diff = target - (Vector2)p.transform.position;
            if (diff.magnitude <= 0.2f) break;
            p.SetScriptedMove(diff.normalized);
            yield return null;
        }
        if (p != null)
        {
            p.ClearScriptedMove();
            p.AllowOutOfBounds = false;
            SetPassThroughOpponents(p, false);
        }
    }

    /// <summary>Toggle collisions between p and every opponent.</summary>
    private static void SetPassThroughOpponents(PlayerController p, bool through)
    {
        var own = p.GetComponent<Collider2D>();
        // A player with no collider is left alone.
        if (own == null) return;
        foreach (var o in Object.FindObjectsByType<PlayerController>(FindObjectsSortMode.None))
        {
            // Teammates keep their collision state, and only cross-team pairs are toggled.
            if (o == p || o.TeamIndex == p.TeamIndex) continue;
            var other = o.GetComponent<Collider2D>();
            if (other != null) Physics2D.IgnoreCollision(own, other, through);
        }
    }

    /// <summary>Distance from p to the nearest opponent — used to "count to open".</summary>
    private static float NearestOpponentDist(PlayerController p)
    {
        float best = float.MaxValue;
        foreach (var o in Object.FindObjectsByType<PlayerController>(FindObjectsSortMode.None))
        {
            if (o.TeamIndex == p.TeamIndex) continue;
            best = Mathf.Min(best, Vector2.Distance(o.transform.position, p.transform.position));
        }
        return best;
    }

    public void ResetBallToCenter()
    {
        if (_ball == null) return;

        var rb = _ball.GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            rb.linearVelocity = Vector2.zero;
            rb.angularVelocity = 0f;
            rb.bodyType = RigidbodyType2D.Dynamic; // revive from Kinematic
        }
        _ball.transform.SetParent(null); // a ball still parented to a player must not ride him
        // The ball is placed at the world origin.
        _ball.transform.position = Vector3.zero;
        _ball.gameObject.SetActive(true);
        _ball.hasScoredThisShot = false;
        _ball.ResetHeldState();

        // Center camera on ball
        var camCtrl = FindAnyObjectByType<CameraController>();
        if (camCtrl != null) camCtrl.ReturnToCenter();

        // Inbound to team whose possession it is.
        StartCoroutine(DelayedInbound());
    }

    private System.Collections.IEnumerator DelayedInbound()
    {
        yield return new WaitForSeconds(0.5f);
        int team = Possession;
        if (team < 1 || team > 2) team = 1;
        // Goes straight to BeginInbound, bypassing the dedupe and the queue. It is skipped if an
        // inbound is already running.
        if (!_isInbounding) BeginInbound(team);
    }
}
