using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Central manager for high-impact game moments:
/// Thunderous Dunk (slow-mo + zoom + slam text + shake),
/// Three-Pointer (arc ghost + floating text), Heat Mode screen flash,
/// Steal banner and Shot Clock buzzer.
/// </summary>
public class BigPlayDirector : MonoBehaviour
{
    public static BigPlayDirector Instance { get; private set; }

    // ========== CAMERA ==========
    [Header("Camera")]
    [SerializeField] private CameraController cameraController;
    [SerializeField] private Camera mainCamera;
    /// <summary>
    /// The orthographic size is multiplied by 1 - this value when zooming in.
    /// </summary>
    [SerializeField] private float dunkZoomPercent = 0.4f; // zoom INTO shot at 40%
    [SerializeField] private float zoomInDuration = 0.15f;
    [SerializeField] private float zoomOutDuration = 0.5f;
    [SerializeField] private RectTransform boomTextRect;
    [SerializeField] private Text boomText;

    // ========== DUNK SEQUENCE ==========
    [Header("Dunk Sequence")]
    [SerializeField] private float slowMoTimeScale = 0.3f;
    /// <summary>
    /// Real seconds, since the hold counts unscaled time.
    /// </summary>
    [SerializeField] private float slowMoDuration = 0.8f;
    [SerializeField] private float boomTextFadeDuration = 1f;
    [SerializeField] private float boomSlamScale = 2.5f;

    // ========== THREE-POINTER SEQUENCE ==========
    [Header("Three Pointer")]
    [SerializeField] private LineRenderer arcGhostLine;
    [SerializeField] private float arcGhostDuration = 0.3f;
    [SerializeField] private float arcGhostFadeDuration = 0.2f;
    [SerializeField] private RectTransform plusThreeTextRect;
    [SerializeField] private Text plusThreeText;
    [SerializeField] private int arcGhostSegments = 20;
    /// <summary>
    /// Total pixels over plusThreeDuration, not pixels per second.
    /// </summary>
    [SerializeField] private float plusThreeRiseSpeed = 80f;
    [SerializeField] private float plusThreeDuration = 1.2f;

    // ========== HEAT MODE FLASH ==========
    [Header("Heat Mode Screen Flash")]
    [SerializeField] private Image screenFlashImage;
    [SerializeField] private float flashAlpha = 0.4f;
    [SerializeField] private float flashDuration = 0.25f;

    // ========== STEAL SEQUENCE ==========
    [Header("Steal Sequence")]
    [SerializeField] private RectTransform stolenTextRect;
    [SerializeField] private Text stolenText;
    [SerializeField] private float stolenTextDuration = 1f;

    // ========== BUZZER ==========
    [Header("Shot Clock Buzzer")]
    [SerializeField] private Image buzzerFlashImage;
    [SerializeField] private float buzzerFlashAlpha = 0.5f;
    [SerializeField] private float buzzerFlashDuration = 0.4f;
    /// <summary>
    /// The flashes share buzzerFlashDuration rather than each lasting that long.
    /// </summary>
    [SerializeField] private int buzzerFlashCount = 3;

    // ========== HUD REFERENCES ==========
    [Header("HUD")]
    [SerializeField] private GameHUD hud;

    // ========== STATE ==========
    private Coroutine _activeSequence;
    private float _savedTimeScale = 1f;
    private bool _gameEnded;
    private bool _buzzerPending; // a shot clock buzzer has not switched possession yet
    private float _savedOrthoSize;
    private Vector3 _savedCamLocalPos; // where a dunk's zoom pans the camera from

    // ========== INIT ==========
    private void Awake()
    {
        // Singleton guard
        if (Instance != null && Instance != this && Instance.gameObject.scene == gameObject.scene)
        {
            // Removes only this component, not its GameObject. A director in a different scene
            // does not get here and takes over Instance.
            Destroy(this);
            return;
        }
        Instance = this;
    }

    private void Start()
    {
        if (mainCamera == null)
        {
            mainCamera = Camera.main;
        }

        if (mainCamera != null)
        {
            // Captured once; every reset returns the camera to these values.
            _savedOrthoSize = mainCamera.orthographicSize;
            _savedCamLocalPos = mainCamera.transform.localPosition;
        }

        // Hide all elements initially
        HideElement(boomTextRect);
        HideElement(plusThreeTextRect);
        HideElement(stolenTextRect);

        if (screenFlashImage != null)
        {
            screenFlashImage.color = Color.clear;
        }

        if (buzzerFlashImage != null)
        {
            buzzerFlashImage.color = Color.clear;
        }

        if (arcGhostLine != null)
        {
            arcGhostLine.enabled = false;
        }

        // Subscribe to game end to block further sequences
        if (GameManager.Instance != null)
        {
            // Subscribed only if GameManager already exists at Start; otherwise game end never
            // reaches this director.
            GameManager.Instance.OnGameEnd += OnGameEnd;
        }
    }

    private void OnDestroy()
    {
        // Safety: always restore time scale when destroyed (scene transition)
        Time.timeScale = 1f;
        // Resets to 1 and the base step of 0.02, whatever the values were before slow motion.
        Time.fixedDeltaTime = 0.02f;

        if (GameManager.Instance != null)
        {
            GameManager.Instance.OnGameEnd -= OnGameEnd;
        }
    }

    // ========== GAME END ==========
    private void OnGameEnd(int t1, int t2)
    {
        // Never reset, so after game end every Play method returns at once for the life of this
        // component.
        _gameEnded = true;
        InterruptAll();
    }

    /// <summary>
    /// Forcibly stops any in-flight sequence and resets all visuals.
    /// </summary>
    public void InterruptAll()
    {
        if (_activeSequence != null)
        {
            StopCoroutine(_activeSequence);
            _activeSequence = null;
        }
        _buzzerPending = false;

        // Stop all coroutines to be thorough
        StopAllCoroutines();

        // Restore time scale
        Time.timeScale = 1f;
        // Back to 1 and the base physics step, not to the values before the dunk.
        Time.fixedDeltaTime = 0.02f;

        // Reset camera
        if (mainCamera != null)
        {
            mainCamera.orthographicSize = _savedOrthoSize;
            mainCamera.transform.localPosition = _savedCamLocalPos;
        }

        // Hide all text/flashes
        HideElement(boomTextRect);
        HideElement(plusThreeTextRect);
        HideElement(stolenTextRect);

        if (screenFlashImage != null)
        {
            screenFlashImage.color = Color.clear;
        }

        if (buzzerFlashImage != null)
        {
            buzzerFlashImage.color = Color.clear;
        }

        if (arcGhostLine != null)
        {
            arcGhostLine.enabled = false;
        }
    }

    /// <summary>True if any sequence is currently playing.</summary>
    public bool IsPlaying => _activeSequence != null;

    /// <summary>Returns true if an interruption has occurred.</summary>
    private bool ShouldAbort => _gameEnded;

    // ============================================================
    //  THUNDEROUS DUNK
    // ============================================================
    public void PlayDunkSequence(PlayerController dunker, Color teamColor)
    {
        // While a buzzer is pending, dunks are dropped so they cannot stop the buzzer coroutine
        // before it switches possession.
        if (_gameEnded || _buzzerPending) return; // the buzzer still has to switch possession

        // Only one sequence at a time — don't stack
        if (_activeSequence != null)
        {
            StopCoroutine(_activeSequence);
        }
        _activeSequence = StartCoroutine(DunkCoroutine(dunker, teamColor));
    }

    private IEnumerator DunkCoroutine(PlayerController dunker, Color teamColor)
    {
        // STEP 1: Slow-mo
        _savedTimeScale = Time.timeScale;
        Time.timeScale = slowMoTimeScale;
        // Physics steps are shortened in step with time, so they stay as frequent per real second:
        // 0.02 * 0.3 = 0.006 s.
        Time.fixedDeltaTime = 0.02f * slowMoTimeScale;

        // STEP 2: Zoom camera in on the dunker
        float targetOrtho = _savedOrthoSize * (1f - dunkZoomPercent);
        Vector3 target = dunker != null
            ? dunker.transform.position
            : mainCamera.transform.position;
        // ZoomCamera, the hold and SlamText all count unscaled time, so their durations are real
        // seconds despite the slow motion.
        yield return ZoomCamera(targetOrtho, target, zoomInDuration);

        if (ShouldAbort) yield break;

        // STEP 3: Hold during slow-mo (unscaled time since time is slowed)
        float held = 0f;
        while (held < slowMoDuration)
        {
            if (ShouldAbort) yield break;
            held += Time.unscaledDeltaTime;
            yield return null;
        }

        // STEP 4: Show "BOOM!" text with slam scale
        yield return SlamText(boomTextRect, boomText, "BOOM!", teamColor, boomSlamScale, boomTextFadeDuration);

        if (ShouldAbort) yield break;

        // STEP 5: Return to real time before crowd roar
        Time.timeScale = 1f;
        Time.fixedDeltaTime = 0.02f;

        // STEP 6: Trigger crowd roar and announcer
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlaySFX("crowdRoar");
            AudioManager.Instance.PlayAnnouncer("boomshakalaka");
        }

        // STEP 7: Camera shake
        if (cameraController != null)
        {
            cameraController.Shake();
        }

        // STEP 8: Zoom back out
        yield return ZoomCamera(_savedOrthoSize, mainCamera.transform.position, zoomOutDuration);

        // Reached only on completion; an aborted dunk leaves the handle to InterruptAll, which
        // clears it.
        _activeSequence = null;
    }

    // ============================================================
    //  THREE-POINTER
    // ============================================================

    /// <summary>
    /// Called when a three-point shot is released. Draws a brief fading ghost arc.
    /// </summary>
    public void PlayThreePointerSequence(Vector2 releasePos, Vector2 hoopPos, bool shotMade, bool isHeatMode, Color teamColor)
    {
        if (_gameEnded) return;

        // Three-pointer and steal coroutines are not stored in _activeSequence: they run alongside
        // a dunk or buzzer, do not affect IsPlaying, and only InterruptAll stops them.
        StartCoroutine(ThreePointerCoroutine(releasePos, hoopPos, shotMade, isHeatMode, teamColor));
    }

    private IEnumerator ThreePointerCoroutine(Vector2 from, Vector2 to, bool made, bool heatMode, Color teamColor)
    {
        // 1. Draw full ghost arc that fades out
        if (arcGhostLine != null)
        {
            DrawArcGhost(from, to, teamColor);
            arcGhostLine.enabled = true;

            float held = 0f;
            while (held < arcGhostDuration)
            {
                if (ShouldAbort)
                {
                    arcGhostLine.enabled = false;
                    yield break;
                }
                // Scaled time: during a dunk's slow motion the ghost stays longer, 0.3 s at scale
                // 0.3 lasts 1 real second.
                held += Time.deltaTime;
                yield return null;
            }
            // Fast fade — through LineRenderer's colors
            yield return FadeLineRenderer(arcGhostLine, arcGhostFadeDuration);
            arcGhostLine.enabled = false;
        }

        if (ShouldAbort) yield break;

        // 2. Floating "+3" text rises
        if (made)
        {
            // Use GameHUD floating text for the "+3" text spawn point
            if (hud != null)
            {
                hud.SpawnFloatingText("+3", new Color(1f, 0.84f, 0f));
            }

            if (plusThreeTextRect != null && plusThreeText != null)
            {
                StartCoroutine(FloatingWorldText(plusThreeTextRect, plusThreeText, "+3", new Color(1f, 0.84f, 0f), to, plusThreeRiseSpeed, plusThreeDuration));
            }

            // 3. Heat Mode only: screen flash
            if (heatMode && screenFlashImage != null)
            {
                yield return ScreenFlash(screenFlashImage, teamColor, flashAlpha, flashDuration);
            }
        }
    }

    /// <summary>Draws a curved arc between two points with fading colors.</summary>
    private void DrawArcGhost(Vector2 from, Vector2 to, Color color)
    {
        if (arcGhostLine == null) return;

        int segments = arcGhostSegments;
        // One point more than segments so both ends are included: 20 segments give 21 points, t
        // stepping by 0.05. Segments must be at least 1.
        arcGhostLine.positionCount = segments + 1;
        arcGhostLine.startColor = new Color(color.r, color.g, color.b, 0.6f);
        arcGhostLine.endColor = new Color(color.r, color.g, color.b, 0.2f);
        arcGhostLine.startWidth = 0.08f;
        arcGhostLine.endWidth = 0.04f;

        // Example: distance 10 gives a height of 3.5; distance 4 gives 1.4, raised to the minimum
        // of 2.
        float arcHeight = Mathf.Max(2f, Vector2.Distance(from, to) * 0.35f);

        for (int i = 0; i <= segments; i++)
        {
            float t = (float)i / segments;
            float x = Mathf.Lerp(from.x, to.x, t);
            float y = Mathf.Lerp(from.y, to.y, t);
            // Parabolic arc: peak in middle
            float arc = arcHeight * 4f * t * (1f - t);
            arcGhostLine.SetPosition(i, new Vector3(x, y + arc, 0f));
        }
    }

    private IEnumerator FadeLineRenderer(LineRenderer lr, float duration)
    {
        Color startC = lr.startColor;
        Color endC = lr.endColor;
        float elapsed = 0f;

        while (elapsed < duration)
        {
            if (ShouldAbort) yield break;
            elapsed += Time.deltaTime;
            float t = elapsed / duration;

            // Fades from the colors captured before the loop; DrawArcGhost sets them again on the
            // next shot, so the zero alpha left here does not carry over.
            Color sc = startC;
            sc.a = Mathf.Lerp(startC.a, 0f, t);
            Color ec = endC;
            ec.a = Mathf.Lerp(endC.a, 0f, t);
            lr.startColor = sc;
            lr.endColor = ec;

            yield return null;
        }
    }

    // ============================================================
    //  STEAL SEQUENCE
    // ============================================================

    /// <summary>
    /// Called when a steal occurs.
    /// Shows "STOLEN!" text and knocks victim off-balance.
    /// </summary>
    public void PlayStealSequence(PlayerController victim)
    {
        if (_gameEnded) return;

        StartCoroutine(StealCoroutine(victim));
    }

    private IEnumerator StealCoroutine(PlayerController victim)
    {
        // 1. Show "STOLEN!" flash text
        yield return SlamText(stolenTextRect, stolenText, "STOLEN!", UnityEngine.Color.red, 1.8f, stolenTextDuration);

        if (ShouldAbort) yield break;

        // 2. Victim off-balance — short sprite rotation stumble
        if (victim != null)
        {
            var vt = victim.transform;
            // The stumble rotates relative to this value and restores it on abort and on
            // completion.
            Quaternion orig = vt.rotation;
            float stumbleDuration = 0.4f;
            float elapsed = 0f;

            while (elapsed < stumbleDuration)
            {
                if (ShouldAbort)
                {
                    vt.rotation = orig;
                    yield break;
                }
                elapsed += Time.deltaTime;
                float t = elapsed / stumbleDuration;
                // Quick lurch sideways then back
                float angle = t < 0.5f
                    ? Mathf.Lerp(0f, -15f, t / 0.5f)
                    : Mathf.Lerp(-15f, 0f, (t - 0.5f) / 0.5f);

                vt.rotation = orig * Quaternion.Euler(0, 0, angle);
                yield return null;
            }
            vt.rotation = orig;
        }

        // 3. Play swipe SFX and shout
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlaySFX("stealSwipe");
            AudioManager.Instance.PlayAnnouncer("stolen");
        }
    }

    // ============================================================
    //  SHOT CLOCK BUZZER
    // ============================================================

    /// <summary>
    /// Called when the shot clock expires.
    /// Screen turns red briefly with accompanying buzzer sound.
    /// </summary>
    public void PlayShotClockBuzzer()
    {
        if (_gameEnded) return;

        // Interrupt any active sequence; a cut-off dunk leaves no slow motion, zoom or BOOM! behind
        if (_activeSequence != null)
        {
            // A buzzer that arrives while another buzzer is still flashing replaces it, so
            // possession switches only once.
            StopCoroutine(_activeSequence);
            Time.timeScale = 1f;
            Time.fixedDeltaTime = 0.02f;
            if (mainCamera != null) { mainCamera.orthographicSize = _savedOrthoSize; mainCamera.transform.localPosition = _savedCamLocalPos; }
            HideElement(boomTextRect);
        }
        // Set before the coroutine starts, so dunks requested during the flashes are refused.
        _buzzerPending = true;
        _activeSequence = StartCoroutine(ShotClockBuzzerCoroutine());
    }

    private IEnumerator ShotClockBuzzerCoroutine()
    {
        // 1. Red flashes on screen (total = buzzerFlashDuration)
        if (buzzerFlashImage != null)
        {
            // With no flash image or a count of zero, the sound and possession switch happen in
            // the same frame.
            for (int i = 0; i < buzzerFlashCount; i++)
            {
                if (ShouldAbort) yield break;

                buzzerFlashImage.color = new UnityEngine.Color(1f, 0f, 0f, buzzerFlashAlpha);
                // Each flash is on for one half and off for the other, so the total equals
                // buzzerFlashDuration: 0.4 / 6 ≈ 0.067 s per half.
                float halfFlash = buzzerFlashDuration / (buzzerFlashCount * 2f);
                float elapsed = 0f;
                while (elapsed < halfFlash)
                {
                    if (ShouldAbort)
                    {
                        buzzerFlashImage.color = UnityEngine.Color.clear;
                        yield break;
                    }
                    elapsed += Time.unscaledDeltaTime;
                    yield return null;
                }

                buzzerFlashImage.color = UnityEngine.Color.clear;
                elapsed = 0f;
                while (elapsed < halfFlash)
                {
                    if (ShouldAbort) yield break;
                    elapsed += Time.unscaledDeltaTime;
                    yield return null;
                }
            }
        }

        // 2. Play buzzer SFX
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlaySFX("buzzer");
        }

        // 3. Switch possession and reset shot clock
        _buzzerPending = false;
        if (GameManager.Instance != null)
        {
            GameManager.Instance.SwitchPossession();
        }

        if (hud != null)
        {
            hud.ResetShotClock();
        }

        _activeSequence = null;
    }

    // ============================================================
    //  HELPERS
    // ============================================================

    /// <summary>Smoothly interpolates camera orthographic size and position over duration.</summary>
    private IEnumerator ZoomCamera(float targetOrtho, Vector3 targetPos, float duration)
    {
        if (mainCamera == null) yield break;

        float startOrtho = mainCamera.orthographicSize;
        Vector3 startPos = mainCamera.transform.position;
        // Only x and y follow the target; the camera keeps its depth.
        targetPos.z = startPos.z; // preserve Z

        float elapsed = 0f;
        while (elapsed < duration)
        {
            if (ShouldAbort) yield break;

            elapsed += Time.unscaledDeltaTime;
            float t = Mathf.Clamp01(elapsed / duration);

            // Smooth ease-out (cubic)
            float tt = EaseOutCubic(t);

            mainCamera.orthographicSize = Mathf.Lerp(startOrtho, targetOrtho, tt);
            // Moves the world position, while resets restore the local position captured at Start.
            mainCamera.transform.position = Vector3.Lerp(startPos, targetPos, tt);

            yield return null;
        }

        // With a duration of zero or less the loop is skipped, so the size snaps but the position
        // does not move.
        mainCamera.orthographicSize = targetOrtho;
    }

    /// <summary>Slams text in from a large scale and fades it out over duration.</summary>
    private IEnumerator SlamText(RectTransform rect, Text label, string text, Color color, float startScale, float fadeDuration)
    {
        if (rect == null || label == null) yield break;

        label.text = text;
        label.color = color;
        rect.gameObject.SetActive(true);
        rect.localScale = Vector3.one * startScale;

        // Slam phase: scale from startScale → 0.95 quickly
        float slamTime = 0.12f;
        float elapsed = 0f;
        while (elapsed < slamTime)
        {
            if (ShouldAbort) { HideElement(rect); yield break; }
            elapsed += Time.unscaledDeltaTime;
            float t = Mathf.Clamp01(elapsed / slamTime);
            float s = Mathf.Lerp(startScale, 0.95f, EaseOutCubic(t));
            rect.localScale = Vector3.one * s;
            yield return null;
        }
        // The slam ends at 0.95 and snaps to 1 before the hold, giving a small settle.
        rect.localScale = Vector3.one;

        // Hold briefly
        float holdElapsed = 0f;
        while (holdElapsed < 0.15f)
        {
            if (ShouldAbort) { HideElement(rect); yield break; }
            holdElapsed += Time.unscaledDeltaTime;
            yield return null;
        }

        // Fade out
        elapsed = 0f;
        Color startColor = label.color;
        while (elapsed < fadeDuration)
        {
            if (ShouldAbort) { HideElement(rect); yield break; }
            elapsed += Time.unscaledDeltaTime;
            float t = elapsed / fadeDuration;

            Color c = startColor;
            // Alpha always fades from 1, whatever alpha the given color had.
            c.a = Mathf.Lerp(1f, 0f, t);
            label.color = c;

            // Slight grow while fading
            float s = Mathf.Lerp(1f, 1.15f, t);
            rect.localScale = Vector3.one * s;

            yield return null;
        }

        HideElement(rect);
    }

    /// <summary>Shows text at a world position, drifting upward with fade.</summary>
    private IEnumerator FloatingWorldText(RectTransform rect, Text label, string text, Color color, Vector2 worldPos, float riseSpeed, float duration)
    {
        if (rect == null || label == null || mainCamera == null) yield break;

        label.text = text;
        label.color = color;
        rect.gameObject.SetActive(true);
        rect.localScale = Vector3.one;

        // Convert world position to screen/UI position
        var screenStart = (Vector2)mainCamera.WorldToScreenPoint(worldPos);

        float elapsed = 0f;
        while (elapsed < duration)
        {
            if (ShouldAbort) { HideElement(rect); yield break; }

            // Scaled time, unlike SlamText and ScreenFlash.
            elapsed += Time.deltaTime;
            float t = elapsed / duration;

            // Rise upward
            Vector2 pos = screenStart + new Vector2(0, riseSpeed * t);
            rect.position = pos;

            // Scale pop then settle
            float popT = t < 0.1f ? Mathf.Lerp(1f, 1.5f, t / 0.1f) : Mathf.Lerp(1.5f, 1f, (t - 0.1f) / 0.3f);
            rect.localScale = Vector3.one * Mathf.Max(popT, 1f);

            Color c = color;
            c.a = 1f - t;
            label.color = c;

            yield return null;
        }

        HideElement(rect);
    }

    /// <summary>Quick screen flash overlay with peak alpha, then fade to clear.</summary>
    private IEnumerator ScreenFlash(Image img, Color color, float peakAlpha, float duration)
    {
        if (img == null) yield break;

        // Half the duration up, half down: 0.25 gives 0.125 s each.
        float half = duration * 0.5f;

        // Ramp up
        float elapsed = 0f;
        while (elapsed < half)
        {
            if (ShouldAbort) { img.color = UnityEngine.Color.clear; yield break; }
            elapsed += Time.unscaledDeltaTime;
            float a = Mathf.Lerp(0f, peakAlpha, elapsed / half);
            img.color = new UnityEngine.Color(color.r, color.g, color.b, a);
            yield return null;
        }

        // Ramp down
        elapsed = 0f;
        while (elapsed < half)
        {
            if (ShouldAbort) { img.color = UnityEngine.Color.clear; yield break; }
            elapsed += Time.unscaledDeltaTime;
            float a = Mathf.Lerp(peakAlpha, 0f, elapsed / half);
            img.color = new UnityEngine.Color(color.r, color.g, color.b, a);
            yield return null;
        }

        img.color = UnityEngine.Color.clear;
    }

    /// <summary>Cubic ease-out function.</summary>
    private static float EaseOutCubic(float t)
    {
        // Example: t = 0.5 gives 0.875, so most of the motion happens early.
        return 1f - Mathf.Pow(1f - t, 3f);
    }

    /// <summary>Hides a UI element safely.</summary>
    private void HideElement(RectTransform rect)
    {
        if (rect != null)
        {
            rect.gameObject.SetActive(false);
        }
    }
}
