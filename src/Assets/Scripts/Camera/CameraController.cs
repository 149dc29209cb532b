/*
 * Moves an orthographic camera to follow the ball each frame, in one of two modes chosen by
 * nbaJamFraming. The whole-court mode clamps the ball's X to fixed limits and, between
 * OnShotLaunched and OnShotResolved, follows the ball upward. The framed mode pans within a dead
 * zone, stays inside the court art's bounds, and rises for airborne players or a ball in flight.
 * After following, LateUpdate eases the zoom toward the current target size and adds any shake
 * that is still running. Other code calls OnShotLaunched, OnShotResolved, Shake and ReturnToCenter
 * to change the target zoom, Y tracking and shake.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    [Header("Follow Target")]
    [SerializeField] private Transform ballTransform;
    [Tooltip("World units at the top of the screen covered by HUD; a shot's ball is kept below it.")]
    [SerializeField] private float hudBandHeight;

    [Header("Follow Settings")]
    [SerializeField] private float smoothSpeed = 0.08f;
    [SerializeField] private float ySmoothSpeed = 0.05f;

    [Header("Clamp Settings")]
    [SerializeField] private float minX = -5f;
    [SerializeField] private float maxX = 5f;
    [SerializeField] private float minY = -0.5f;
    [SerializeField] private float maxY = 3f;
    [Tooltip("Resting camera Y — low enough to show the near sideline (y≈-7.87) at ortho size 6.")]
    [SerializeField] private float restY = -2.15f;

    [Header("Zoom")]
    [SerializeField] private float defaultOrthoSize = 6f;
    [SerializeField] private float shotZoomOrthoSize = 7f;
    [SerializeField] private float zoomSpeed = 3f;

    [Header("NBA Jam Framing")]
    [Tooltip("On: zoomed in to about half the court and panning side to side with the ball, like NBA Jam. Off: the original whole-court view (Clamp/Zoom settings above).")]
    [SerializeField] private bool nbaJamFraming = true;
    [SerializeField] private float framedOrthoSize = 3.6f;
    [SerializeField] private float framedShotOrthoSize = 3.9f;
    [Tooltip("Camera Y in normal play: the near sideline sits at the bottom of the screen and the rims below the HUD. The floor is shallow enough to fit, so the camera doesn't follow the ball up and down.")]
    [SerializeField] private float framedRestY = -1.3f;
    [Tooltip("NBA Jam lifts the camera as a player rises for a dunk or jump shot: rise = this x the player's lift.")]
    [SerializeField] private float airRiseFactor = 0.6f;
    [Tooltip("Most the camera rises for a player in the air (NBA Jam: ~11% of the screen).")]
    [SerializeField] private float maxAirRise = 0.8f;
    [Tooltip("Seconds to ease up to the jump and back down after the landing.")]
    [SerializeField] private float airRiseSmoothTime = 0.15f;
    [Tooltip("The ball can move this far (world units) either side before the camera follows — a turn swaps the ball to the other hand, which shouldn't pan; 1-2 steps should")]
    [SerializeField] private float followDeadZone = 0.9f;
    [SerializeField] private float xSmoothTime = 0.3f;
    // Same width as the court art (x = ±15.65) so the camera can never see past the sideline.
    private SpriteSheetAnimator[] _players = new SpriteSheetAnimator[0];
    /// <summary>
    /// NaN means no focus yet, so the first framed update starts the focus at the ball's X.
    /// </summary>
    private float _focusX = float.NaN;
    private Bounds _courtArt = new Bounds(new Vector3(0f, -0.5f, 0f), new Vector3(31.30f, 16.30f, 0f));

    [Header("Heat Mode Shake")]
    [SerializeField] private float shakeIntensity = 0.15f;
    [SerializeField] private float shakeDuration = 0.3f;

    private Camera _cam;
    /// <summary>
    /// Rest position recorded in Start, and the Y base for the whole-court follow and for
    /// SlideToCenter.
    /// </summary>
    private Vector3 _defaultPosition;
    private float _targetOrthoSize;
    private float _shakeTimer;
    /// <summary>
    /// Set only by OnShotLaunched and read only by the whole-court FollowBall; the framed path
    /// ignores it.
    /// </summary>
    private bool _trackY;
    private float _nextPlayerScan;
    private BasketballController _ballCtrl;
    /// <summary>
    /// SmoothDamp velocity state, carried between frames so the easing stays continuous.
    /// </summary>
    private float _yVelocity;
    private float _xVelocity;

    private void Awake()
    {
        _cam = GetComponent<Camera>();
        // With no Camera on this object, Camera.main is used instead.
        if (_cam == null)
        {
            _cam = Camera.main;
        }
    }

    private void Start()
    {
        if (nbaJamFraming)
        {
            // Overwriting both sizes here means OnShotLaunched and OnShotResolved zoom between the
            // framed sizes too.
            defaultOrthoSize = framedOrthoSize;
            shotZoomOrthoSize = framedShotOrthoSize;
            GameObject bg = GameObject.Find("CourtBackground");
            SpriteRenderer court = bg != null ? bg.GetComponent<SpriteRenderer>() : null;
            // The CourtBackground sprite's bounds replace the default court bounds when that
            // sprite exists.
            if (court != null && court.sprite != null)
                _courtArt = court.bounds;
        }

        transform.position = new Vector3(transform.position.x, nbaJamFraming ? framedRestY : restY, transform.position.z);
        _defaultPosition = transform.position;
        _targetOrthoSize = defaultOrthoSize;

        if (_cam != null)
        {
            _cam.orthographicSize = defaultOrthoSize;
        }

        if (ballTransform == null)
        {
            BasketballController found = FindAnyObjectByType<BasketballController>();
            if (found != null)
            {
                ballTransform = found.transform;
            }
            else
            {
                Debug.LogWarning("Ball not found for camera target");
            }
        }
    }

    private void LateUpdate()
    {
        if (_cam == null)
        {
            return;
        }

        // Until a ball exists, it is searched for every frame and the camera stays still for that
        // frame.
        if (ballTransform == null)
        {
            BasketballController found = FindAnyObjectByType<BasketballController>();
            if (found != null)
            {
                ballTransform = found.transform;
            }
            return;
        }

        // Shake runs last so its offset lands on top of this frame's followed position.
        FollowBall();
        UpdateZoom();
        ApplyShake();
    }

    private void FollowBall()
    {
        if (nbaJamFraming)
        {
            FollowBallFramed();
            return;
        }

        float clampedX = Mathf.Clamp(ballTransform.position.x, minX, maxX);
        float clampedY;
        // Y follows only during a shot and only while the ball is above the rest height; the
        // camera aims at half the ball's height, clamped to minY..maxY.
        if (_trackY && ballTransform.position.y > _defaultPosition.y)
        {
            clampedY = Mathf.Clamp(ballTransform.position.y * 0.5f, minY, maxY);
        }
        else
        {
            clampedY = _defaultPosition.y;
        }

        Vector3 target = new Vector3(clampedX, clampedY, transform.position.z);

        // Each frame closes a fixed share of the gap, e.g. 8% of the remaining X distance with
        // smoothSpeed 0.08.
        transform.position = new Vector3(
            Mathf.Lerp(transform.position.x, target.x, smoothSpeed),
            Mathf.Lerp(transform.position.y, target.y, ySmoothSpeed),
            transform.position.z
        );
    }

    private void FollowBallFramed()
    {
        float halfH = _cam.orthographicSize;
        float halfW = halfH * _cam.aspect;

        // The focus only moves once the ball gets more than followDeadZone away from it.
        Vector3 ballHere = ballTransform.position;
        if (float.IsNaN(_focusX)) _focusX = ballHere.x;
        // Example: focus 2, ball moves to 3.5, dead zone 0.9 gives Clamp(2, 2.6, 4.4) = 2.6, so
        // the focus trails the ball by 0.9.
        _focusX = Mathf.Clamp(_focusX, ballHere.x - followDeadZone, ballHere.x + followDeadZone);

        // The view can be wider than the court — ClampCentered centres it then
        // instead of handing Mathf.Clamp an inverted range.
        float camX = ClampCentered(_focusX, _courtArt.min.x + halfW, _courtArt.max.x - halfW);

        // The framed mode never follows the ball's Y directly; only AirRise lifts it above
        // framedRestY.
        float camY = framedRestY + AirRise(halfH);
        camY = ClampCentered(camY, _courtArt.min.y + halfH, _courtArt.max.y - halfH);

        transform.position = new Vector3(
            Mathf.SmoothDamp(transform.position.x, camX, ref _xVelocity, xSmoothTime),
            Mathf.SmoothDamp(transform.position.y, camY, ref _yVelocity, airRiseSmoothTime),
            transform.position.z);
    }

    // NBA Jam raises the camera a little when a player is up; it settles back down on the landing.
    private float AirRise(float halfH)
    {
        // Rescan for players once a second until all four are found
        if (Time.time >= _nextPlayerScan && _players.Length < GameManager.PlayersPerGame)
        {
            // Scanning stops once enough players are found; players destroyed later are skipped by
            // the null check below.
            _players = FindObjectsByType<SpriteSheetAnimator>(FindObjectsSortMode.None);
            _nextPlayerScan = Time.time + 1f;
        }
        float maxLift = 0f;
        foreach (var p in _players)
            if (p != null) maxLift = Mathf.Max(maxLift, p.AirLift);
        // Example: a lift of 1 gives 0.6, while a lift of 2 gives 1.2, which is capped at 0.8.
        float rise = Mathf.Min(maxAirRise, maxLift * airRiseFactor);

        // Frame the shot while it's in the air.
        if (_ballCtrl == null && ballTransform != null)
            _ballCtrl = ballTransform.GetComponent<BasketballController>();
        if (_ballCtrl != null && _ballCtrl.CurrentState == BasketballController.BallState.InFlight)
        {
            // The ball must sit below the HUD at the top of the screen, like NBA Jam's ball/timer/score band.
            float hudEdge = framedRestY + halfH - hudBandHeight - 0.4f;
            // Example: framedRestY -1.3, halfH 3.6 and hudBandHeight 1 give hudEdge 0.9, so a ball
            // at y 2 needs a rise of 1.1. This rise is not capped by maxAirRise and is limited
            // only by the court clamp.
            rise = Mathf.Max(rise, ballTransform.position.y - hudEdge);
        }
        return Mathf.Max(0f, rise);
    }

    private static float ClampCentered(float v, float min, float max)
    {
        // Example: at halfW 6.4, a court spanning ±15.65 gives the range -9.25..9.25; if the view
        // is wider than the court, min exceeds max and the midpoint is used.
        return min > max ? (min + max) * 0.5f : Mathf.Clamp(v, min, max);
    }

    private void UpdateZoom()
    {
        // Here t is zoomSpeed times deltaTime, about 0.05 at 60 fps, so the size approaches the
        // target gradually and never overshoots.
        _cam.orthographicSize = Mathf.Lerp(_cam.orthographicSize, _targetOrthoSize, zoomSpeed * Time.deltaTime);
    }

    private void ApplyShake()
    {
        if (_shakeTimer <= 0f)
        {
            return;
        }

        _shakeTimer -= Time.deltaTime;
        // Intensity fades linearly to zero, e.g. 0.075 when 0.15 s of 0.3 s remain.
        float intensity = shakeIntensity * (_shakeTimer / shakeDuration);
        Vector2 offset = Random.insideUnitCircle * intensity;
        transform.position += new Vector3(offset.x, offset.y, 0f);
    }

    public void OnShotLaunched()
    {
        _targetOrthoSize = shotZoomOrthoSize;
        _trackY = true;
    }

    public void OnShotResolved()
    {
        _targetOrthoSize = defaultOrthoSize;
        _trackY = false;
    }

    public void Shake()
    {
        _shakeTimer = shakeDuration;
    }

    public void SetTarget(Transform target)
    {
        ballTransform = target;
    }

    public void ReturnToCenter()
    {
        _trackY = false;
        // Stops any slide already running so that two slides never move the camera at once.
        StopAllCoroutines();
        StartCoroutine(SlideToCenter());
    }

    private System.Collections.IEnumerator SlideToCenter()
    {
        float elapsed = 0f;
        float duration = 0.8f;
        Vector3 startPos = transform.position;
        // The slide returns to X 0 at the rest Y and keeps the current Z.
        Vector3 centerPos = new Vector3(0f, _defaultPosition.y, transform.position.z);

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            transform.position = Vector3.Lerp(startPos, centerPos, elapsed / duration);
            yield return null;
        }

        // Snapping to the exact end point covers the last frame's interpolation not landing on it.
        transform.position = centerPos;
    }
}
