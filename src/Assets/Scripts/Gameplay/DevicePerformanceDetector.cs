/*
 * Picks a quality level (0 Low, 1 Medium, 2 High) on the first run from system RAM and graphics
 * tier, and stores both the level and an already-detected flag in PlayerPrefs. Later launches
 * reapply the saved level. SetQuality clamps, applies and saves a level chosen by the user.
 * ApplyQuality sets Unity's quality level; on Low it also shrinks the resolution to 75% of the
 * size recorded before the first cut, and it restores that size when a higher level is applied.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class DevicePerformanceDetector : MonoBehaviour
{
    private const string QualityPrefKey = "QualityPreset";
    private const string DetectedPrefKey = "QualityAutoDetected";

    public static int CurrentQuality => QualitySettings.GetQualityLevel();

    // The screen size before low quality cut it (0 = not cut)
    private static int _fullWidth, _fullHeight;

    private void Awake()
    {
        if (PlayerPrefs.GetInt(DetectedPrefKey, 0) == 0)
        {
            int detected = DetectQuality();
            ApplyQuality(detected);
            PlayerPrefs.SetInt(DetectedPrefKey, 1);
            PlayerPrefs.SetInt(QualityPrefKey, detected);
            PlayerPrefs.Save();
            Debug.Log($"[DevicePerformance] Auto-detected quality: {QualityName(detected)} " +
                      $"(RAM={SystemInfo.systemMemorySize}MB, GPU={SystemInfo.graphicsDeviceName}, tier={Graphics.activeTier})");
        }
        else
        {
            // If the key is missing, Medium (1) is used.
            int saved = PlayerPrefs.GetInt(QualityPrefKey, 1);
            ApplyQuality(saved);
        }
    }

    // Call from settings menu to let user override
    public static void SetQuality(int level)
    {
        // Out-of-range input is pinned, so -1 becomes 0 and 5 becomes 2.
        level = Mathf.Clamp(level, 0, 2);
        ApplyQuality(level);
        PlayerPrefs.SetInt(QualityPrefKey, level);
        PlayerPrefs.Save();
    }

    private static int DetectQuality()
    {
        // The High check runs first. For example, 4000 MB on Tier3 gives 1, 8000 MB on Tier2 gives
        // 1, and 2048 MB on Tier3 gives 0.
        int ramMB = SystemInfo.systemMemorySize;
        GraphicsTier tier = Graphics.activeTier;

        // High: modern flagship (RAM >= 6 GB and Tier 3)
        if (ramMB >= 6000 && tier == GraphicsTier.Tier3)
            return 2;

        // Low: old device (RAM < 3 GB or Tier 1)
        if (ramMB < 3000 || tier == GraphicsTier.Tier1)
            return 0;

        // Medium: mid-range
        return 1;
    }

    private static void ApplyQuality(int level)
    {
        QualitySettings.SetQualityLevel(level, applyExpensiveChanges: true);

        // On low quality reduce render scale via resolution, from the full size each time
        if (level == 0)
        {
            // The full size is recorded only while the resolution is uncut, so repeated Low calls
            // scale from the same base. For example, 1920x1080 gives 1440x810 each time instead of
            // shrinking further.
            if (_fullWidth == 0) { _fullWidth = Screen.width; _fullHeight = Screen.height; }
            Screen.SetResolution(
                Mathf.RoundToInt(_fullWidth * 0.75f),
                Mathf.RoundToInt(_fullHeight * 0.75f),
                Screen.fullScreenMode);
        }
        else if (_fullWidth != 0)
        {
            Screen.SetResolution(_fullWidth, _fullHeight, Screen.fullScreenMode);
            // Resetting to 0 marks the resolution as uncut again.
            _fullWidth = 0;
        }
    }

    private static string QualityName(int level)
    {
        switch (level)
        {
            case 0: return "Low";
            case 1: return "Medium";
            case 2: return "High";
            default: return "Unknown";
        }
    }
}
