using System.Collections;
using UnityEngine;

/// <summary>
/// Swaps the static character art for a player's sprite-sheet animation clip.
///
/// Sits on the same GameObject as PlayerController and hides the body's
/// SpriteRenderer. The new renderer mirrors the body's sorting layer, flip,
/// tint and sorting order, so code that drives the body renderer still
/// drives what is drawn.
///
/// Clip names map onto the game's states:
///   run/run_dribble, idle/dribble, shoot/shoot_n|s, jump,
///   dunk/dunk_tomahawk/dunk_reverse, defend, pass, steal, celebrate
/// Missing clips fall back to related ones, so a character with a partial
/// sheet still animates.
///
/// Shooting and dunking lift the art above the feet, and the ball's release
/// point follows the art through PlayerController's callbacks.
/// </summary>
public class SpriteSheetAnimator : MonoBehaviour
{
    public SpriteAnimSet animSet;

    [Tooltip("Fine-tune on top of targetHeight.")]
    public float heightMultiplier = 1.15f;
    [Tooltip("Character height in the player's local units. 0 = match the static sprite it replaces.")]
    public float targetHeight;
    [Tooltip("Vertical nudge of the feet, in the player's local units.")]
    public float feetOffset;

    [Header("Jump shot")]
    [Tooltip("Peak height of the jump shot, as a fraction of the character's height.")]
    public float shotJumpHeight = 0.45f;
    public float shotRiseTime = 0.2f;
    [Tooltip("Time to land after release — roughly the follow-through frames after holdFrame.")]
    public float shotFallTime = 0.35f;
    [Tooltip("Where the ball sits at the set point, in sprite pixels from the feet pivot (x = forward).")]
    public Vector2 shotBallPx = new Vector2(10f, 128f);

    [Header("Dunk")]
    [Tooltip("Where the ball sits in the dunk clip's top frame (holdFrame), in sprite pixels from the feet pivot (x = forward).")]
    public Vector2 dunkBallPx = new Vector2(9f, 136f);
    [Tooltip("Same for the dunk_reverse clip: the ball is behind his head (x < 0), so he slams with his back to the rim.")]
    public Vector2 dunkReverseBallPx = new Vector2(-10f, 135f);
    [Tooltip("Same for the dunk_tomahawk clip (one hand, ball cocked over his head).")]
    public Vector2 dunkTomahawkBallPx = new Vector2(-3f, 124f);
    [Tooltip("How far above the usual slam point the reverse dunk goes up (world units), so he hangs above the rim.")]
    public float reverseDunkExtraHeight = 0.9f;
    [Tooltip("Tomahawk: takes off this far out from the rim and rises diagonally in (user-marked, 2026-10-20).")]
    public float tomahawkTakeoffOut = 1.47f;
    [Tooltip("Tomahawk: slams from this far out from the rim and this much higher, so his body and arm aren't hidden behind it.")]
    public float tomahawkSlamOut = 0.31f;
    public float tomahawkExtraHeight = 0.31f;
    [Tooltip("One-hand slam: same diagonal approach, from the user's marks (2026-10-21).")]
    public float oneHandTakeoffOut = 0.99f;
    public float oneHandSlamOut = 0.38f;
    public float oneHandExtraHeight = 0.32f;
    [Tooltip("Should match PlayerController's dunk rise (the ball is slammed when it ends).")]
    public float dunkRiseTime = 0.4f;
    [Tooltip("Gather on the floor before leaving the ground.")]
    public float dunkLiftDelay = 0.1f;
    public float dunkFallTime = 0.35f;
    [Tooltip("Speed (units/s) at which run clips play at full rate; slower movement slows the cycle so walking doesn't slide.")]
    public float runClipFullSpeed = 6.5f;

    [Header("One-shot timings")]
    public float passDuration = 0.45f;
    public float stealDuration = 0.4f;

    PlayerController _pc;
    SpriteRenderer _bodySR;
    SpriteRenderer _sr;
    Transform _visual;
    Vector3 _visualBasePos;

    SpriteAnimSet.Clip _clip;
    float _clipTime;
    int _lastFrame = -1;
    PlayerController.PlayerState _lastState;
    bool _wasJumping;
    string _oneShot;
    float _oneShotUntil;
    string _moveDir = "";
    float _moveDirTime = -10f;
    string _shotDir = "";

    static readonly string[] DunkRotation = { "dunk", "dunk_tomahawk", "dunk_reverse" };
    bool _jumpArcActive;
    float _arcOffset;      // fallback jump hop when there is no jump clip
    float _charHeight;
    float _shotLift;
    bool _inShot;
    bool _shotFalling;
    float _shotT;
    float _shotFallFrom;
    float _dunkLift;
    bool _inDunk;
    bool _dunkFalling;
    bool _wasDunking;
    bool _reverseDrop;     // reverse dunk: drops to the floor once the slam lands
    float _dunkT;
    float _dunkApex;
    float _dunkFallFrom;
    Rigidbody2D _rb;

    BasketballController _ball;
    SpriteRenderer _ballSR;
    bool _hidingBall;

    int _dunkCount;

    const float FloorDepthScale = 0.5f;  // vertical squash of the floor's depth
    const float DiagonalAngle = 30f;     // ball direction < this off horizontal uses the _ne/_se clips
    const float StraightShotAngle = 55f; // ball direction > this off horizontal uses the _n/_s clips
    const float StandDirHold = 0.4f;

    /// <summary>Builds the sprite-sheet renderer and hooks it up to the player.</summary>
    public void Init(SpriteAnimSet set, SpriteAnimSet scaleReference = null)
    {
        animSet = set;
        _pc = GetComponent<PlayerController>();
        _bodySR = GetComponent<SpriteRenderer>();
        _rb = GetComponent<Rigidbody2D>();

        var go = new GameObject("SpriteSheetRenderer");
        _visual = go.transform;
        _visual.SetParent(transform, false);
        _sr = go.AddComponent<SpriteRenderer>();

        // Used when the body has no sprite: a 2-unit tall figure with a centred pivot, so the feet
        // sit at -1.
        float spriteH = 2f, feetY = -1f;
        if (_bodySR != null && _bodySR.sprite != null)
        {
            spriteH = _bodySR.sprite.bounds.size.y;
            feetY = _bodySR.sprite.bounds.min.y;
        }

        // Target height in the player's local units. For example, targetHeight 0 with a 2-unit
        // body sprite, heightMultiplier 1.15 and sizeMultiplier 1 gives 2.3. sizeMultiplier is
        // floored at 0.1 so a zero setting can't collapse the art.
        float target = (targetHeight > 0f ? targetHeight : spriteH) * heightMultiplier * Mathf.Max(0.1f, set.sizeMultiplier);
        var scaleSet = scaleReference != null ? scaleReference : animSet;
        // Scale comes from the reference set's art height when one is given, so this set is sized
        // by that set's proportions. For example, 200 px at 100 ppu is 2 units, so a 2.3 target
        // gives scale 1.15. The 0.01 floor keeps a zero height from dividing by zero.
        float artHeight = Mathf.Max(0.01f, scaleSet.characterHeightPx / scaleSet.pixelsPerUnit);
        float scale = target / artHeight;
        _visual.localScale = new Vector3(scale, scale, 1f);
        _charHeight = target;

        _visualBasePos = new Vector3(0f, feetY + feetOffset, 0f);
        _visual.localPosition = _visualBasePos;

        if (_bodySR != null)
        {
            _sr.sortingLayerID = _bodySR.sortingLayerID;
            // The body renderer is hidden but kept, because MirrorBodyRenderer copies its flip,
            // tint and order every frame.
            _bodySR.enabled = false;
        }

        if (_pc != null)
        {
            _pc.OnPassThrown += () => StartOneShot("pass", passDuration);
            _pc.OnStealAttempt += () => StartOneShot("steal", stealDuration);
            _pc.ShotBallPosition = ShotBallWorldPos;
            // Turns the marker's pixel x into world units through pixels per unit, the visual
            // scale and the player's scale. For example, 9 px / 100 × 1.15 × 1 ≈ 0.10. No flip
            // sign is applied here.
            _pc.DunkReachX = () => CurrentDunkBallPx.x / animSet.pixelsPerUnit
                                   * _visual.localScale.x * transform.lossyScale.x;
            _pc.DunkIsReverse = () => CurrentDunk == "dunk_reverse";
            _pc.DunkExtraHeight = () => CurrentDunk == "dunk_reverse" ? reverseDunkExtraHeight
                                      : CurrentDunk == "dunk_tomahawk" ? tomahawkExtraHeight
                                      : CurrentDunk == "dunk" ? oneHandExtraHeight : 0f;
            _pc.DunkPath = () => CurrentDunk == "dunk_tomahawk" ? new Vector2(tomahawkTakeoffOut, tomahawkSlamOut)
                                : CurrentDunk == "dunk" ? new Vector2(oneHandTakeoffOut, oneHandSlamOut)
                                : Vector2.zero;
        }

        Play(animSet.GetFirst("idle", "dribble", "run"));
    }

    /// <summary>Feet pivot in world space, for aligning shadows.</summary>
    public Vector3 FeetPosition
    {
        get { return transform.TransformPoint(_visualBasePos); }
    }

    public float CharacterHeight
    {
        get { return _charHeight * transform.lossyScale.y; }
    }

    /// <summary>Current hop above the ground, world units.</summary>
    public float AirLift
    {
        get { return (_arcOffset + _shotLift + _dunkLift) * transform.lossyScale.y; }
    }

    public void SetTeamKit(TeamKit kit)
    {
        if (_sr == null) return;
        Material m = kit.GetMaterial();
        if (m != null) _sr.sharedMaterial = m;
    }

    /// <summary>Player's chosen skin tone (see SkinTone).</summary>
    public void SetSkinTone(int index)
    {
        if (_sr == null || animSet == null) return;
        SkinTone.Tone t = SkinTone.Tones[Mathf.Clamp(index, 0, SkinTone.Tones.Length - 1)];
        float baseline = animSet.skinMidVal > 0.05f ? animSet.skinMidVal : 0.357f;
        var block = new MaterialPropertyBlock();
        _sr.GetPropertyBlock(block);
        block.SetFloat("_SkinVal", t.value * 0.357f / baseline);
        block.SetFloat("_SkinSat", t.saturation);
        block.SetFloat("_SkinHue", t.hue);
        _sr.SetPropertyBlock(block);
    }

    void LateUpdate()
    {
        if (_pc == null || _sr == null || animSet == null) return;

        var state = _pc.CurrentState;
        // Only these states count as a fresh start, so entering them again restarts the clip even
        // when the same clip object is already playing.
        bool stateStarted = state != _lastState
            && (state == PlayerController.PlayerState.Shooting
             || state == PlayerController.PlayerState.Dunking
             || state == PlayerController.PlayerState.Celebrating);
        bool jumpStarted = _pc.IsJumping && !_wasJumping;
        _lastState = state;
        _wasJumping = _pc.IsJumping;

        // The lifts are updated before the clip is chosen, because ChooseClip reads _shotFalling
        // and _reverseDrop.
        UpdateShotLift(state == PlayerController.PlayerState.Shooting);
        UpdateDunkLift(state == PlayerController.PlayerState.Dunking);

        if (state == PlayerController.PlayerState.Shooting && stateStarted)
        {
            // The direction is fixed when the shot starts, so the clip can't change mid-shot, and
            // the landing reuses it.
            _shotDir = ShotDirection();
        }
        TrackMoveDirection();

        var clip = ChooseClip(state, jumpStarted);
        if (clip != null && (!ReferenceEquals(clip, _clip) || stateStarted || (jumpStarted && clip.state == "jump")))
        {
            Play(clip);
        }

        AdvanceFrame();
        MirrorBodyRenderer();
        UpdateBallVisibility();
    }

    /// <summary>
    /// Jump-shot hop: rises quickly to the peak while shooting, then drops
    /// back down, accelerating, once the shot state ends.
    /// </summary>
    void UpdateShotLift(bool shooting)
    {
        // For example, 0.45 × 2.3 gives a peak of about 1.04 local units.
        float peak = shotJumpHeight * _charHeight;
        if (shooting && !_inShot)
        {
            _inShot = true;
            _shotFalling = false;
            // The rise clock starts in proportion to the current lift, so a shot begun during a
            // fall rises from where he is instead of snapping to the floor. For example, at half
            // the peak with a 0.2 s rise this gives 0.1 s.
            _shotT = _shotLift / Mathf.Max(0.001f, peak) * shotRiseTime; // continue a hop-down
        }
        else if (!shooting && _inShot)
        {
            _inShot = false;
            _shotFalling = true;
            _shotFallFrom = _shotLift;
            _shotT = 0f;
        }

        _shotT += Time.deltaTime;
        if (_inShot)
        {
            float t = Mathf.Clamp01(_shotT / shotRiseTime);
            // At t = 0.5 the lift is already 0.75 of the peak.
            _shotLift = peak * (1f - (1f - t) * (1f - t)); // fast at first, easing into the top
        }
        else if (_shotFalling)
        {
            float t = Mathf.Clamp01(_shotT / shotFallTime);
            // At t = 0.5, 0.75 of the starting height remains. The lift reaches 0 at t = 1.
            _shotLift = _shotFallFrom * (1f - t * t);      // drops, accelerating back down
            if (t >= 1f) _shotFalling = false;
        }
        else
        {
            _shotLift = 0f;
        }

        ApplyVisualOffset();
    }

    /// <summary>
    /// Dunk hop: after a short gather on the floor he rises until the clip's
    /// ball marker is level with the slam point, then falls back once the
    /// dunk ends. Each finished dunk advances the dunk rotation.
    /// </summary>
    void UpdateDunkLift(bool dunking)
    {
        if (!dunking && _wasDunking)
        {
            // The count only advances when a dunk ends, so CurrentDunk stays the same for the
            // whole dunk and for every PlayerController callback that reads it.
            _dunkCount++;       // each dunk gets the next rotation pose
            _reverseDrop = false;
        }
        _wasDunking = dunking;
        // Once the reverse dunk's slam lands, he drops to the floor.
        if (dunking && !_reverseDrop && _pc.IsSlamming && CurrentDunk == "dunk_reverse") _reverseDrop = true;
        // After the reverse slam lands, the dunk counts as over here. The lift starts falling from
        // its current height and ChooseClip shows idle, while the player state is still Dunking.
        dunking &= !_reverseDrop;

        if (dunking && !_inDunk)
        {
            _inDunk = true;
            _dunkFalling = false;
            _dunkT = 0f;
            // The apex is measured once at the start, against the current dunk's ball marker.
            _dunkApex = DunkApex();
        }
        else if (!dunking && _inDunk)
        {
            _inDunk = false;
            _dunkFalling = true;
            _dunkFallFrom = _dunkLift;
            _dunkT = 0f;
        }

        _dunkT += Time.deltaTime;
        if (_inDunk)
        {
            // Hold on the floor while the clip gathers, then rise over the rest.
            float t = Mathf.Clamp01((_dunkT - dunkLiftDelay) / Mathf.Max(0.01f, dunkRiseTime - dunkLiftDelay));
            _dunkLift = _dunkApex * (1f - (1f - t) * (1f - t));
        }
        else if (_dunkFalling)
        {
            float t = Mathf.Clamp01(_dunkT / dunkFallTime);
            _dunkLift = _dunkFallFrom * (1f - t * t);
            if (t >= 1f) _dunkFalling = false;
        }
        else
        {
            _dunkLift = 0f;
        }

        ApplyVisualOffset();
    }

    /// <summary>Height at which the visual's ball marker is level with the rim.</summary>
    float DunkApex()
    {
        Vector3 ball = _visualBasePos + Vector3.Scale(_visual.localScale, CurrentDunkBallPx / animSet.pixelsPerUnit);
        float ballWorldY = transform.TransformPoint(ball).y;
        // This is the world gap from the marker at zero lift up to the slam point, converted back
        // into local units. It is clamped at 0 so the dunk never lowers him.
        return Mathf.Max(0f, (_pc.DunkBallStart.y - ballWorldY) / Mathf.Max(0.001f, transform.lossyScale.y));
    }

    void ApplyVisualOffset()
    {
        _visual.localPosition = _visualBasePos + new Vector3(0f, _arcOffset + _shotLift + _dunkLift + HopLift, 0f);
    }

    /// <summary>PlayerController's continuous charge hop, added on top.</summary>
    float HopLift
    {
        get
        {
            if (_pc == null) return 0f;
            // Converted into local units, so the lift scales the same way as the other offsets.
            return _pc.HopHeight / Mathf.Max(0.001f, transform.lossyScale.y);
        }
    }

    Vector3 ShotBallWorldPos()
    {
        float fx = _sr != null && _sr.flipX ? -1f : 1f;
        // Straight-on shots release centred, whatever the flip.
        if (_clip != null && (_clip.state == "shoot_n" || _clip.state == "shoot_s")) fx = 0f;
        float ppu = animSet != null ? animSet.pixelsPerUnit : 100f;
        return _visual.TransformPoint(new Vector3(fx * shotBallPx.x / ppu, shotBallPx.y / ppu, 0f));
    }

    /// <summary>
    /// The ball has its own SpriteRenderer. While this player holds it and the
    /// current clip's art draws the ball, that renderer is hidden.
    /// </summary>
    void UpdateBallVisibility()
    {
        if (_ball == null) _ball = FindAnyObjectByType<BasketballController>();
        if (_ball == null) return;
        if (_ballSR == null) _ballSR = _ball.GetComponent<SpriteRenderer>();
        if (_ballSR == null) return;

        // The art only stands in for the ball while this player holds it and the clip draws it.
        // During the slam the real ball shows.
        bool artCarries = _pc.HasBall && _ball.Holder == _pc
            && _clip != null && _clip.drawsBall && !_pc.IsSlamming;
        if (artCarries)
        {
            _ballSR.enabled = false;
            _hidingBall = true;
        }
        else if (_hidingBall)
        {
            _ballSR.enabled = true;
            _hidingBall = false;
        }
    }

    void OnDisable()
    {
        // Restores the ball if this animator is turned off while hiding it.
        if (_hidingBall && _ballSR != null) _ballSR.enabled = true;
        _hidingBall = false;
    }

    SpriteAnimSet.Clip ChooseClip(PlayerController.PlayerState state, bool jumpStarted)
    {
        switch (state)
        {
            case PlayerController.PlayerState.Shooting:
                return Facing("shoot", _shotDir) ?? animSet.GetFirst("jump") ?? _clip;
            case PlayerController.PlayerState.Dunking:
                // The reverse dunk stands him up in idle for the rest of the Dunking state.
                if (_reverseDrop) return animSet.GetFirst("idle") ?? _clip;
                // PlayerController picks the same rotated dunk the ball leaves
                // on, so the visual hop and the slam ride along.
                return animSet.Get(CurrentDunk) ?? animSet.GetFirst("jump", "shoot") ?? _clip;
            case PlayerController.PlayerState.Celebrating:
                return animSet.GetFirst("celebrate", "idle") ?? _clip;
        }

        if (_shotFalling)
        {
            // Land in the shot clip itself — its follow-through frames are the
            // fall after release.
            var land = Facing("shoot", _shotDir) ?? animSet.Get("jump");
            if (land != null) return land;
        }

        if (_oneShot != null)
        {
            // A one-shot ends when its time runs out, or at once if the set has no such clip.
            if (Time.time < _oneShotUntil && animSet.Get(_oneShot) != null)
                return animSet.Get(_oneShot);
            _oneShot = null;
        }

        if (_pc.IsJumping)
        {
            var jump = animSet.Get("jump");
            if (jump != null) return jump;
            // With no jump clip, a scripted hop plays instead, started only on the jump's first
            // frame and never twice at a time.
            if (jumpStarted && !_jumpArcActive) StartCoroutine(JumpArc());
        }

        if (_pc.IsMoving)
        {
            return _pc.HasBall
                ? (Facing("run_dribble", _moveDir) ?? animSet.Get("run"))
                : animSet.GetFirst("run", "idle");
        }

        if (_pc.HasBall)
        {
            // A stop keeps the diagonal dribble for StandDirHold seconds, so a brief pause doesn't
            // flick back to the plain pose.
            string dir = Time.time - _moveDirTime < StandDirHold ? _moveDir : "";
            return Facing("dribble", dir) ?? animSet.Get("idle");
        }

        if (state == PlayerController.PlayerState.Defending)
            return animSet.GetFirst("defend", "idle");

        return animSet.GetFirst("idle", "defend", "dribble");
    }

    /// <summary>The dunk to draw: dunk, tomahawk, or reverse, rotated each dunk.</summary>
    string CurrentDunk
    {
        get
        {
            for (int i = 0; i < DunkRotation.Length; i++)
            {
                // The search starts at the pose the count points to and skips clips the set lacks.
                // For example, a count of 4 tries dunk_tomahawk first. If none exist, "dunk" is
                // returned and ChooseClip falls back.
                string name = DunkRotation[(_dunkCount + i) % DunkRotation.Length];
                if (animSet.Get(name) != null) return name;
            }
            return "dunk";
        }
    }

    Vector2 CurrentDunkBallPx => CurrentDunk == "dunk_reverse" ? dunkReverseBallPx
                                : CurrentDunk == "dunk_tomahawk" ? dunkTomahawkBallPx
                                : dunkBallPx;

    /// <summary>Directional sprite-sheet clip ("shoot_n"...), falling back to the plain state.</summary>
    SpriteAnimSet.Clip Facing(string state, string dir)
    {
        var clip = string.IsNullOrEmpty(dir) ? null : animSet.Get(state + dir);
        return clip ?? animSet.Get(state);
    }

    /// <summary>Tracks which way the player is running (_ne/_se with a ball), with hold on a stop.</summary>
    void TrackMoveDirection()
    {
        Vector2 v = _pc.Velocity;
        // Near-standstill speeds keep the last direction.
        if (v.magnitude < 0.2f) return;
        // Dividing y by 0.4 undoes the floor squash, and |x| lets left and right share clips. For
        // example, v = (1, 0.3) gives 36.9°, so _ne.
        float angle = Mathf.Atan2(v.y / 0.4f, Mathf.Abs(v.x)) * Mathf.Rad2Deg;
        _moveDir = angle > DiagonalAngle ? "_ne" : angle < -DiagonalAngle ? "_se" : "";
        _moveDirTime = Time.time;
    }

    /// <summary>Which clip direction matches the ball's path to the rim.</summary>
    string ShotDirection()
    {
        Vector2 to = _pc.TargetRimFloor - (Vector2)transform.position;
        // For example, a rim offset of (1, 1) gives atan2(2, 1) = 63.4°, which is over 55°, so _n.
        float angle = Mathf.Atan2(to.y / FloorDepthScale, Mathf.Abs(to.x)) * Mathf.Rad2Deg;
        return angle > StraightShotAngle ? "_n" : angle < -StraightShotAngle ? "_s" : "";
    }

    /// <summary>
    /// Plays a state once — for scripted moments like a tie-up or a rebound
    /// battle. Returns the clip's length so the caller can time the outcome.
    /// </summary>
    public float PlayOnce(params string[] states)
    {
        var clip = animSet != null ? animSet.GetFirst(states) : null;
        if (clip == null) return 0f;
        // Length is frames over fps, with fps at least 1. For example, 8 frames at 12 fps is about
        // 0.67 s.
        float d = clip.frames.Length / Mathf.Max(1f, clip.fps);
        StartOneShot(clip.state, d);
        return d;
    }

    public void StopOneShot() => _oneShot = null;

    /// <summary>
    /// A pixel position on this player's current art frame (from its top-left),
    /// in world space, so contests meet at the right place.
    /// </summary>
    public Vector3 ArtPixelToWorld(Vector2 px)
    {
        var s = _sr != null ? _sr.sprite : null;
        if (s == null) return transform.position;
        float ppu = s.pixelsPerUnit;
        // Mirrored about the pivot when flipped.
        float fx = (px.x - s.pivot.x) / ppu * (_sr.flipX ? -1f : 1f);
        // px.y counts down from the top, while sprite space counts up from the bottom-left pivot.
        float fy = (s.rect.height - px.y - s.pivot.y) / ppu;
        return _visual.TransformPoint(new Vector3(fx, fy, 0f));
    }

    void StartOneShot(string state, float duration)
    {
        // A missing clip is ignored, and any running one-shot carries on.
        if (animSet == null || animSet.Get(state) == null) return;
        _oneShot = state;
        _oneShotUntil = Time.time + duration;
        Play(animSet.Get(state));
    }

    void Play(SpriteAnimSet.Clip clip)
    {
        _clip = clip;
        _clipTime = 0f;
        _lastFrame = -1;
        AdvanceFrame();
    }

    void AdvanceFrame()
    {
        if (_clip == null) return;
        int n = _clip.frames.Length;
        int i = Mathf.FloorToInt(_clipTime * _clip.fps);
        // Looping clips wrap and others hold their last frame. For example, 1 s at 12 fps is frame
        // 12, which wraps to 4 in an 8-frame loop.
        i = _clip.loop ? i % n : Mathf.Min(i, n - 1);

        // Dunk clips: their last frame is the slam, shown while the player
        // is slamming.
        bool slamming = _clip.state.StartsWith("dunk") && _pc != null
                        && _pc.CurrentState == PlayerController.PlayerState.Dunking;
        // The slam frame is forced while IsSlamming, whatever the elapsed time.
        if (slamming && _pc.IsSlamming) i = n - 1;
        // Charging shot or dunk: hold at the clip's hold frame.
        else if (_clip.holdFrame >= 0 && _pc != null && (_pc.IsChargingShot || slamming) && i >= _clip.holdFrame)
        {
            i = Mathf.Min(_clip.holdFrame, n - 1);
            // Time is pinned to the hold frame, so play resumes from it on release instead of
            // jumping ahead.
            _clipTime = i / _clip.fps;
        }
        // Once the ball is released, skip straight to the follow-through.
        else if (_clip.followThroughFrame >= 0 && i < _clip.followThroughFrame
                && _pc != null && !_pc.IsChargingShot && !_pc.HasBall)
        {
            // Time moves to the follow-through frame so play continues from there.
            i = Mathf.Min(_clip.followThroughFrame, n - 1);
            _clipTime = i / _clip.fps;
        }

        _sr.sprite = _clip.frames[i];

        // Bounce sound on each of the clip's bounce frames while he has the ball.
        if (i != _lastFrame && _clip.bounceFrames != null && _pc != null && _pc.HasBall
            && System.Array.IndexOf(_clip.bounceFrames, i) >= 0)
            GameSfx.Play("ball_bounce", 0.6f);

        _lastFrame = i;
        float advance = Time.deltaTime * PlaybackRate();

        _clipTime += advance;
    }

    /// <summary>
    /// Run clips play at a rate that follows the player's ground speed, so
    /// slower movement slows the cycle instead of sliding; the rate is kept
    /// within a range around normal. Other clips play at their own rate.
    /// </summary>
    float PlaybackRate()
    {
        if (_rb == null || (_clip.state != "run" && _clip.state != "run_dribble")) return 1f;
        Vector2 v = _rb.linearVelocity;
        // For example, at 3.25 units/s the rate is 0.5, while 10 units/s is capped at 1.3.
        float planar = new Vector2(v.x, v.y / 0.65f).magnitude;   // ground-plane distance
        return Mathf.Clamp(planar / runClipFullSpeed, 0.45f, 1.3f);
    }

    void MirrorBodyRenderer()
    {
        if (_bodySR == null) return;
        _sr.flipX = _bodySR.flipX;
        _sr.color = _bodySR.color;        // carries the dribble tint through
        _sr.sortingOrder = _bodySR.sortingOrder;
    }

    IEnumerator JumpArc()
    {
        _jumpArcActive = true;
        for (float t = 0f; t < 0.4f; t += Time.deltaTime)
        {
            // A sine hop over 0.4 s, peaking at 0.5 local units at 0.2 s.
            _arcOffset = Mathf.Sin(t / 0.4f * Mathf.PI) * 0.5f;
            ApplyVisualOffset();
            yield return null;
        }
        _arcOffset = 0f;
        ApplyVisualOffset();
        _jumpArcActive = false;
    }
}
