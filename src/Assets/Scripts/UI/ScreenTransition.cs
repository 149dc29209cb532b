/*
 * Fades a full-screen CanvasGroup to black and back, optionally loading a scene while the screen
 * is black. One instance survives scene loads, and later copies destroy themselves.
 * IsTransitioning stops TransitionTo from starting a second scene change while one runs.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ScreenTransition : MonoBehaviour
{
    [Header("References")]
    [Tooltip("CanvasGroup on the full-screen black overlay Image.")]
    [SerializeField] private CanvasGroup fadeGroup;

    [Header("Timing")]
    [SerializeField] private float fadeDuration = 0.4f;

    public static ScreenTransition Instance { get; private set; }
    public bool IsTransitioning { get; private set; }

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);

        if (fadeGroup != null)
        {
            fadeGroup.alpha = 0f;
            fadeGroup.blocksRaycasts = false;
        }
    }

    /// <summary>Fade to black, load the scene, fade back in.</summary>
    public void TransitionTo(string sceneName, System.Action onMidpoint = null)
    {
        // A call made during a transition is dropped, not queued.
        if (IsTransitioning) return;
        StartCoroutine(TransitionCoroutine(sceneName, onMidpoint));
    }

    /// <summary>Fade from black to clear over the current scene, without loading anything.</summary>
    public void FadeIn()
    {
        if (fadeGroup == null) return;
        StartCoroutine(Fade(1f, 0f));
    }

    /// <summary>Fade to black without loading a new scene, then call onComplete.</summary>
    public void FadeOut(System.Action onComplete = null)
    {
        if (fadeGroup == null) return;
        StartCoroutine(FadeOutCoroutine(onComplete));
    }

    private System.Collections.IEnumerator TransitionCoroutine(string sceneName, System.Action onMidpoint)
    {
        IsTransitioning = true;

        yield return Fade(0f, 1f);

        // Runs while the screen is fully black, before the new scene starts loading.
        onMidpoint?.Invoke();

        var load = SceneManager.LoadSceneAsync(sceneName);
        // If LoadSceneAsync returns null, the overlay fades back in over the current scene.
        if (load != null)
            while (!load.isDone) yield return null;

        yield return Fade(1f, 0f);

        IsTransitioning = false;
    }

    private System.Collections.IEnumerator FadeOutCoroutine(System.Action onComplete)
    {
        yield return Fade(0f, 1f);
        onComplete?.Invoke();
    }

    private System.Collections.IEnumerator Fade(float from, float to)
    {
        if (fadeGroup == null) yield break;

        // The overlay blocks clicks for the whole fade.
        fadeGroup.blocksRaycasts = true;

        float elapsed = 0f;
        while (elapsed < fadeDuration)
        {
            // Unscaled time lets fades run while the game is paused. Mathf.Lerp clamps, so going
            // past the duration stays at the target.
            elapsed += Time.unscaledDeltaTime;
            fadeGroup.alpha = Mathf.Lerp(from, to, elapsed / fadeDuration);
            yield return null;
        }

        fadeGroup.alpha = to;
        // Afterwards the overlay keeps blocking only if it ended mostly opaque, so a fade to black
        // leaves input blocked.
        fadeGroup.blocksRaycasts = to > 0.5f;
    }
}
