/*
 * Holds the game mode and CPU difficulty in one instance that survives scene loads. Each setter
 * stores its change in PlayerPrefs, the first instance's Awake reloads the saved values, and any
 * later copy destroys itself.
 */
using UnityEngine;

public class GameSettings : MonoBehaviour
{
    public static GameSettings Instance;

    public enum Mode { VsCPU, Versus, CoOp }

    [Header("Game Mode")]
    public Mode mode = Mode.VsCPU;

    [Header("Difficulty")]
    public int difficulty = 1;

    // Back-compat for existing CPU-only callers.
    public bool isCPUMode => mode == Mode.VsCPU;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            LoadSavedSettings();
        }
        else Destroy(gameObject);
    }

    public void SetMode(Mode m)
    {
        mode = m;
        PlayerPrefs.SetInt("GameMode", (int)m);
    }

    public void SetCPUMode(bool cpu)
    {
        SetMode(cpu ? Mode.VsCPU : Mode.Versus);
    }

    public void SetDifficulty(int level)
    {
        difficulty = level;
        PlayerPrefs.SetInt("Difficulty", level);
    }

    public void LoadSavedSettings()
    {
        // Migrate the older CPU toggle if the newer mode pref is absent.
        int fallback = PlayerPrefs.GetInt("CPUMode", 1) == 1 ? (int)Mode.VsCPU : (int)Mode.Versus;
        // Clamping to 0..2 keeps a stale or out-of-range saved int within the three enum values,
        // so a stored 5 loads as CoOp.
        mode = (Mode)Mathf.Clamp(PlayerPrefs.GetInt("GameMode", fallback), 0, 2);
        difficulty = PlayerPrefs.GetInt("Difficulty", 1);
    }
}
