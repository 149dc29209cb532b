using UnityEngine;

/// <summary>
/// Static bridge between the menu UI and gameplay.
/// Team data lives here instead of PlayerPrefs.
/// </summary>
public static class GameSession
{
    // Team data (set before game starts)
    public static TeamData Team1Data { get; set; }
    public static TeamData Team2Data { get; set; }
    
    // Per-team player selection
    public static int Team1PlayerIndex { get; set; } = 1;
    public static int Team2PlayerIndex { get; set; } = 1;

    // Game results (read by GameOverManager)
    public static int FinalScoreTeam1 { get; set; }
    public static int FinalScoreTeam2 { get; set; }
    public static string TopScorerName { get; set; } = "";
    public static int TopScorerPoints { get; set; }
    public static int TotalDunks { get; set; }
    public static int TotalSteals { get; set; }
    public static int TimesOnFire { get; set; }

    // Settings (driven by the main-menu settings panel)
    private const float DefaultQuarterLength = 180f; // 3 min
    public static float QuarterLength
    {
        get {
            // ONE-TIME force-upgrade: an older saved preference is overridden to 3 min once,
            // keyed off a new pref. After that the value is theirs to change.
            if (UnityEngine.PlayerPrefs.GetInt("QuarterLength3Min", 0) == 0)
            {
                UnityEngine.PlayerPrefs.SetFloat("QuarterLength", DefaultQuarterLength);
                UnityEngine.PlayerPrefs.SetInt("QuarterLength3Min", 1);
                UnityEngine.PlayerPrefs.Save();
            }
            // GameManager uses this only when it is above zero.
            return UnityEngine.PlayerPrefs.GetFloat("QuarterLength", DefaultQuarterLength);
        }
        set => UnityEngine.PlayerPrefs.SetFloat("QuarterLength", value);
    }

    /// <summary>0 = Easy, 1 = Normal (default), 2 = Hard.</summary>
    public static int Difficulty
    {
        get => UnityEngine.PlayerPrefs.GetInt("Difficulty", 1);
        set => UnityEngine.PlayerPrefs.SetInt("Difficulty", value);
    }
    public static float MusicVolume
    {
        get => UnityEngine.PlayerPrefs.GetFloat("MusicVolume", 0.8f);
        // Volume changes are written to disk immediately.
        set { UnityEngine.PlayerPrefs.SetFloat("MusicVolume", value); UnityEngine.PlayerPrefs.Save(); }
    }

    public static float SFXVolume
    {
        get => UnityEngine.PlayerPrefs.GetFloat("SFXVolume", 1f);
        set { UnityEngine.PlayerPrefs.SetFloat("SFXVolume", value); UnityEngine.PlayerPrefs.Save(); }
    }

    /// <summary>
    /// Also clears team data and player choices, unlike ResetStats.
    /// </summary>
    public static void ResetAll()
    {
        Team1Data = null;
        Team2Data = null;
        Team1PlayerIndex = 1;
        Team2PlayerIndex = 1;
        FinalScoreTeam1 = 0;
        FinalScoreTeam2 = 0;
        TopScorerName = "";
        TopScorerPoints = 0;
        TotalDunks = 0;
        TotalSteals = 0;
        TimesOnFire = 0;
    }

    /// <summary>
    /// Clears only the result fields. Teams and player choices stay for a rematch.
    /// </summary>
    public static void ResetStats()
    {
        FinalScoreTeam1 = 0;
        FinalScoreTeam2 = 0;
        TopScorerName = "";
        TopScorerPoints = 0;
        TotalDunks = 0;
        TotalSteals = 0;
        TimesOnFire = 0;
    }
}
