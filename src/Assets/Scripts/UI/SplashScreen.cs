using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// First-run splash. It fades in, pulses the title, fades out, then opens the main menu.
/// </summary>
public class SplashScreen : MonoBehaviour
{
    [Header("Config")]
    [SerializeField] private float displayDuration = 3f;
    [SerializeField] private float fadeInDuration = 0.5f;
    [SerializeField] private float fadeOutDuration = 0.5f;
    [SerializeField] private string mainMenuScene = "MainMenu";

    [Header("UI")]
    [SerializeField] private CanvasGroup splashGroup;
    [SerializeField] private Text titleText;

    [Header("Audio")]
    [SerializeField] private AudioSource sfxSource;
    [SerializeField] private AudioClip crowdCheer;

    private const string ShownPrefKey = "SplashShown";

    private void Start()
    {
        // The splash shows once per saved preferences. Later launches go straight to the menu.
        if (PlayerPrefs.GetInt(ShownPrefKey, 0) == 1)
        {
            LoadMainMenu();
            return;
        }

        // The flag is saved before the sequence plays, so quitting mid-splash still counts as
        // shown.
        PlayerPrefs.SetInt(ShownPrefKey, 1);
        PlayerPrefs.Save();

        if (splashGroup != null) splashGroup.alpha = 0f;

        StartCoroutine(SplashSequence());
    }

    private IEnumerator SplashSequence()
    {
        // Fade in
        float t = 0f;
        while (t < fadeInDuration)
        {
            t += Time.unscaledDeltaTime;
            if (splashGroup != null) splashGroup.alpha = t / fadeInDuration;
            yield return null;
        }

        // Play crowd cheer once at full opacity (overlaps with hold)
        if (sfxSource != null && crowdCheer != null)
            sfxSource.PlayOneShot(crowdCheer);

        // Pulsing scale on the title while holding
        float held = 0f;
        while (held < displayDuration)
        {
            held += Time.unscaledDeltaTime;
            if (titleText != null)
            {
                // The title pulses ±5% with a period of 2π/4 ≈ 1.57 s.
                float scale = 1f + 0.05f * Mathf.Sin(held * 4f);
                titleText.transform.localScale = Vector3.one * scale;
            }
            yield return null;
        }

        // Fade out
        t = 0f;
        while (t < fadeOutDuration)
        {
            t += Time.unscaledDeltaTime;
            if (splashGroup != null) splashGroup.alpha = 1f - (t / fadeOutDuration);
            yield return null;
        }

        LoadMainMenu();
    }

    private void LoadMainMenu()
    {
        // Uses the fading transition when one exists, otherwise a plain load.
        if (ScreenTransition.Instance != null)
            ScreenTransition.Instance.TransitionTo(mainMenuScene);
        else
            SceneManager.LoadScene(mainMenuScene);
    }
}
