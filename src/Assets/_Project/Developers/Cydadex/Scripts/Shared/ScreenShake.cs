/*
 * Shakes this object's local position with Perlin noise that fades linearly to zero over a set
 * time. Shake starts a shake unless a stronger one is still running, and the named presets pass it
 * fixed values. Only one instance is kept, and later copies of the component are destroyed.
 */
using System;
using System.Linq;
using UnityEngine;

public class ScreenShake : MonoBehaviour
{
    private float _duration;
    private float _intensity;
    private float _elapsed;
    private float _seed;

    public static ScreenShake Instance { get; private set; }

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(this);
            return;
        }
        Instance = this;
    }

    void Update()
    {
        // Duration and elapsed both start at zero, so nothing moves until Shake is called.
        if (_elapsed >= _duration)
            return;

        // Unscaled time keeps the shake running while the game is paused or slowed.
        _elapsed += Time.unscaledDeltaTime;
        float t = _elapsed / _duration;

        // Decay from full intensity to zero
        float decay = 1f - t;
        // Noise in 0..1 is mapped to -1..1 and scaled, so intensity 0.4 halfway through gives at
        // most 0.2. The y axis reads a separate noise row, 100 along.
        float x = (Mathf.PerlinNoise(_seed, _elapsed * 15f) - 0.5f) * 2f * _intensity * decay;
        float y = (Mathf.PerlinNoise(_seed + 100f, _elapsed * 15f) - 0.5f) * 2f * _intensity * decay;

        // This assigns rather than adds, so the object is expected to rest at zero under its
        // parent.
        transform.localPosition = new Vector3(x, y, 0f);

        // Reset when done so the camera doesn't stay offset
        if (_elapsed >= _duration)
            transform.localPosition = Vector3.zero;
    }

    public void ShakeDunk()
    {
        Shake(0.4f, 0.5f);
    }

    public void ShakeRimBounce()
    {
        Shake(0.1f, 0.15f);
    }

    public void ShakeBuzzerBeater()
    {
        Shake(0.6f, 0.8f);
    }

    public void Shake(float intensity, float duration)
    {
        // A weaker request during an active shake is ignored. An equal or stronger one restarts
        // it.
        if (_elapsed < _duration && _intensity > intensity)
            return;

        _intensity = intensity;
        _duration = duration;
        _elapsed = 0f;
        // A fresh seed gives each shake its own path.
        _seed = UnityEngine.Random.Range(0f, 1000f);
    }
}
