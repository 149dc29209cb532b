/*
 * Plays a short swish on the transform: a coroutine lowers the vertical scale and sways the local
 * x position for 0.4 seconds, then restores the rest pose captured in Awake or by RecaptureBase.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Handles physical squash and stretch for net swishes.
/// </summary>
public class NetAnimator : MonoBehaviour
{
    private SpriteRenderer sr;
    private Vector3 baseScale;
    private Vector3 basePosition;
    private bool isAnimating = false;
    private float animTimer = 0f;
    private float animDuration = 0.4f;

    void Awake()
    {
        sr = GetComponent<SpriteRenderer>();
        RecaptureBase();
    }

    /// <summary>
    /// Refresh the idle rest pose.
    /// </summary>
    public void RecaptureBase()
    {
        baseScale = transform.localScale;
        basePosition = transform.localPosition;
    }

    public void PlaySwish()
    {
        // Calls made while a swish is running are dropped, not queued or restarted.
        if (!isAnimating)
        {
            StartCoroutine(SwishRoutine());
        }
    }

    private IEnumerator SwishRoutine()
    {
        isAnimating = true;
        float elapsed = 0f;

        while (elapsed < animDuration)
        {
            elapsed += Time.deltaTime;
            // t can pass 1 on the last frame, so the sine terms overshoot slightly before the
            // reset.
            float t = elapsed / animDuration;
            
            // Squash and stretch
            float squash = Mathf.Sin(t * Mathf.PI) * 0.12f;
            // Height drops by at most 0.12, reached at t = 0.5, as a fixed amount that is not
            // scaled to baseScale.
            transform.localScale = new Vector3(baseScale.x, baseScale.y - squash, baseScale.z);
            
            // Subtle wiggle
            float wiggle = Mathf.Sin(t * Mathf.PI * 3f) * 0.04f;
            transform.localPosition = basePosition + new Vector3(wiggle, 0, 0);
            
            yield return null;
        }

        // Reset
        transform.localScale = baseScale;
        transform.localPosition = basePosition;
        isAnimating = false;
    }
}
