/*
 * Adds visual polish. It runs a short squash-and-stretch on the ball sprite whenever
 * TriggerBallSquash is called, and a per-frame sine sway of the crowd transforms around positions
 * captured in Start. It also sets a fixed alpha on the vignette once and fires animator triggers
 * from player state events. Sway does nothing until Start has stored the base positions.
 * Controllers and animators are paired by array index, so a state change on controller i sets a
 * trigger on animator i.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameFeelManager : MonoBehaviour
{
    [Header("Ball Squash & Stretch")]
    [SerializeField] private Transform ballSprite;
    /// <summary>
    /// The curve runs from 0 to 1, so the ball starts fully squashed and eases back to normal
    /// scale.
    /// </summary>
    [SerializeField] private AnimationCurve squashCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
    [SerializeField] private float squashScaleY = 0.7f;
    [SerializeField] private float squashScaleX = 1.3f;
    [SerializeField] private float squashDuration = 0.15f;

    [Header("Crowd Sway")]
    [SerializeField] private Transform[] crowdSilhouettes;
    [SerializeField] private float swayAmplitude = 0.15f;
    [SerializeField] private float swaySpeed = 1.5f;

    [Header("Ambient Vignette")]
    [SerializeField] private Image ambientVignette;
    [SerializeField] private float ambientVignetteAlpha = 0.12f;

    [Header("Player Animators (0-3)")]
    [SerializeField] private Animator[] playerAnimators;
    [SerializeField] private PlayerController[] playerControllers;

    private Vector3[] _crowdBasePositions;
    /// <summary>
    /// Holds the running squash so that a new trigger restarts it instead of running two at once.
    /// </summary>
    private Coroutine _squashCoroutine;

    private static readonly int AnimIdle = Animator.StringToHash("Idle");
    private static readonly int AnimRun = Animator.StringToHash("Run");
    private static readonly int AnimJump = Animator.StringToHash("Jump");
    private static readonly int AnimShoot = Animator.StringToHash("Shoot");
    private static readonly int AnimDunk = Animator.StringToHash("Dunk");
    private static readonly int AnimCelebrate = Animator.StringToHash("Celebrate");
    private static readonly int AnimStumble = Animator.StringToHash("Stumble");
    private static readonly int AnimDefend = Animator.StringToHash("Defend");

    private void Start()
    {
        // Capture crowd base positions
        if (crowdSilhouettes != null)
        {
            // This array runs in parallel with crowdSilhouettes; entries for null slots stay at
            // zero.
            _crowdBasePositions = new Vector3[crowdSilhouettes.Length];
            for (int i = 0; i < crowdSilhouettes.Length; i++)
            {
                if (crowdSilhouettes[i] != null)
                    _crowdBasePositions[i] = crowdSilhouettes[i].localPosition;
            }
        }

        // Set ambient vignette alpha
        if (ambientVignette != null)
        {
            Color c = ambientVignette.color;
            c.a = ambientVignetteAlpha;
            ambientVignette.color = c;
        }

        // Subscribe to player state changes
        if (playerControllers != null)
        {
            for (int i = 0; i < playerControllers.Length; i++)
            {
                // A per-iteration copy is needed because the lambda would otherwise capture the
                // single shared loop variable and see its final value.
                int idx = i;
                if (playerControllers[i] != null)
                    playerControllers[i].OnStateChanged += (prev, next) => OnPlayerStateChanged(idx, next);
            }
        }
    }

    private void Update()
    {
        UpdateCrowdSway();
    }

    public void TriggerBallSquash()
    {
        if (ballSprite == null) return;
        // Stopping first makes sure only one coroutine writes the ball's scale.
        if (_squashCoroutine != null) StopCoroutine(_squashCoroutine);
        _squashCoroutine = StartCoroutine(SquashCoroutine());
    }

    private System.Collections.IEnumerator SquashCoroutine()
    {
        float elapsed = 0f;
        // Scaling is relative to (1,1,1), not to the sprite's earlier scale, and (1,1,1) is what
        // is restored at the end.
        Vector3 originalScale = Vector3.one;

        while (elapsed < squashDuration)
        {
            elapsed += Time.deltaTime;
            // With the default curve, t = 0.5 gives a curve value of 0.5, so scaleY = 0.85 and
            // scaleX = 1.15.
            float t = elapsed / squashDuration;
            float curveVal = squashCurve.Evaluate(t);

            float scaleY = Mathf.Lerp(squashScaleY, 1f, curveVal);
            float scaleX = Mathf.Lerp(squashScaleX, 1f, curveVal);

            ballSprite.localScale = new Vector3(originalScale.x * scaleX, originalScale.y * scaleY, originalScale.z);
            yield return null;
        }

        ballSprite.localScale = originalScale;
        _squashCoroutine = null;
    }

    private void UpdateCrowdSway()
    {
        if (crowdSilhouettes == null || _crowdBasePositions == null) return;

        for (int i = 0; i < crowdSilhouettes.Length; i++)
        {
            if (crowdSilhouettes[i] == null) continue;
            // Each index is shifted by 0.7 rad so neighbours sway out of step. At the default
            // speed of 1.5 the period is about 4.19 s, with ±0.15 units on local x.
            float offset = i * 0.7f;
            float swayX = Mathf.Sin(Time.time * swaySpeed + offset) * swayAmplitude;
            crowdSilhouettes[i].localPosition = _crowdBasePositions[i] + new Vector3(swayX, 0f, 0f);
        }
    }

    private void OnPlayerStateChanged(int playerIdx, PlayerController.PlayerState newState)
    {
        // A controller index with no matching animator is ignored.
        if (playerAnimators == null || playerIdx >= playerAnimators.Length) return;
        Animator anim = playerAnimators[playerIdx];
        if (anim == null) return;

        // Reset all triggers then set the correct one
        anim.ResetTrigger(AnimIdle);
        anim.ResetTrigger(AnimRun);
        anim.ResetTrigger(AnimJump);
        anim.ResetTrigger(AnimShoot);
        anim.ResetTrigger(AnimDunk);
        anim.ResetTrigger(AnimCelebrate);
        anim.ResetTrigger(AnimStumble);
        anim.ResetTrigger(AnimDefend);

        // Dribbling reuses the Run trigger, and any state not listed falls back to Idle.
        int trigger = newState switch
        {
            PlayerController.PlayerState.Idle        => AnimIdle,
            PlayerController.PlayerState.Running     => AnimRun,
            PlayerController.PlayerState.Jumping     => AnimJump,
            PlayerController.PlayerState.Shooting    => AnimShoot,
            PlayerController.PlayerState.Dunking     => AnimDunk,
            PlayerController.PlayerState.Celebrating => AnimCelebrate,
            PlayerController.PlayerState.Dribbling   => AnimRun,
            PlayerController.PlayerState.Defending   => AnimDefend,
            _                                        => AnimIdle
        };

        anim.SetTrigger(trigger);
    }
}
