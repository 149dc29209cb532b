/*
 * Keeps a score meter for each team that fills from dunks, three-pointers, steals and fast-break
 * baskets, and drains over time while the game is active. Gameplay code calls the On* methods with
 * a team number, and AddMeter caps the meter and starts a timed boost once it is full.
 * BoostCoroutine raises that team's player stats and fires OnBandBoostActivated, while Update
 * pulses an outline aura each frame. When the boost ends it restores stats, empties the meter,
 * clears the aura and fires OnBandBoostEnded. Team 1 means players 0–1, any other value means team
 * 2 and players 2–3, so SetPlayers must run before boosts can reach players.
 */
using System.Collections;
using UnityEngine;

public class BandBoostManager : MonoBehaviour
{
    public static BandBoostManager Instance { get; private set; }

    [Header("Meter")]
    [SerializeField] private float meterMax = 100f;
    [SerializeField] private float decayPerSecond = 5f;

    [Header("Scoring")]
    [SerializeField] private float dunkPoints = 30f;
    [SerializeField] private float threePointerPoints = 20f;
    [SerializeField] private float stealPoints = 15f;
    [SerializeField] private float fastBreakBonus = 25f;
    [SerializeField] private float fastBreakWindow = 5f;

    [Header("Boost")]
    [SerializeField] private float boostDuration = 10f;
    [SerializeField] private int statBoostAmount = 3;

    [Header("Visual")]
    [SerializeField] private SpriteRenderer[] team1PlayerSprites;
    [SerializeField] private SpriteRenderer[] team2PlayerSprites;
    [SerializeField] private Color auraColor = new Color(1f, 0.84f, 0f, 0.6f);
    [SerializeField] private string outlineColorProp = "_OutlineColor";
    [SerializeField] private string outlineWidthProp = "_OutlineWidth";
    [SerializeField] private float auraOutlineWidth = 0.03f;
    [SerializeField] private float auraPulseSpeed = 5f;

    [Header("Player References")]
    [SerializeField] private PlayerController[] players;

    public float Team1Meter { get; private set; }
    public float Team2Meter { get; private set; }
    
    public bool IsTeam1Boosted { get; private set; }
    public bool IsTeam2Boosted { get; private set; }

    public event System.Action<int> OnBandBoostActivated;
    public event System.Action<int> OnBandBoostEnded;

    private float _team1LastStealTime;
    private float _team2LastStealTime;

    private MaterialPropertyBlock _mpb;
    private Coroutine _team1BoostCoroutine;
    private Coroutine _team2BoostCoroutine;

    // Pre-boost stat backup
    private int[][] _originalStats;

    void Awake()
    {
        // Only a second instance in the same scene removes itself, and Destroy(this) removes just
        // this component. An instance in another scene takes over Instance.
        if (Instance != null && Instance != this && Instance.gameObject.scene == gameObject.scene)
        {
            Destroy(this);
            return;
        }
        Instance = this;
        _mpb = new MaterialPropertyBlock();
    }

    void Update()
    {
        // Decay and aura pulsing stop without an active game, but a running BoostCoroutine keeps
        // counting its time.
        if (GameManager.Instance == null || !GameManager.Instance.IsGameActive) return;

        // Decay meters (only when not boosted)
        if (!IsTeam1Boosted && Team1Meter > 0)
            Team1Meter = Mathf.Max(0, Team1Meter - decayPerSecond * Time.deltaTime);
        // A boosted team's meter does not decay. At 5 per second, one 30-point dunk drains away in
        // 6 seconds.
        if (!IsTeam2Boosted && Team2Meter > 0)
            Team2Meter = Mathf.Max(0, Team2Meter - decayPerSecond * Time.deltaTime);

        // Pulse aura during boost
        if (IsTeam1Boosted)
            PulseAura(team1PlayerSprites);
        if (IsTeam2Boosted)
            PulseAura(team2PlayerSprites);
    }

    public void SetPlayers(PlayerController[] allPlayers)
    {
        players = allPlayers;
        BackupStats();
    }

    public void OnDunk(int team)
    {
        AddMeter(team, dunkPoints);
    }

    public void OnThreePointer(int team)
    {
        AddMeter(team, threePointerPoints);
    }

    public void OnSteal(int team)
    {
        AddMeter(team, stealPoints);
        // Records the time that OnBasket compares against its fast-break window.
        if (team == 1) _team1LastStealTime = Time.time;
        else _team2LastStealTime = Time.time;
    }

    public void OnBasket(int team)
    {
        float lastSteal = team == 1 ? _team1LastStealTime : _team2LastStealTime;
        // For example, a steal at 12.0 s and a basket at 16.5 s differ by 4.5 s, which is within
        // 5, so the team gets the 25-point bonus.
        if (Time.time - lastSteal <= fastBreakWindow)
            AddMeter(team, fastBreakBonus);
    }

    public float GetMeter(int team) => team == 1 ? Team1Meter : Team2Meter;
    public bool IsBoosted(int team) => team == 1 ? IsTeam1Boosted : IsTeam2Boosted;

    private void AddMeter(int team, float amount)
    {
        if (team == 1)
        {
            // Points earned during a boost are dropped rather than saved for later.
            if (IsTeam1Boosted) return;
            // For example, a meter at 85 plus a 30-point dunk is capped at 100, which reaches
            // meterMax and activates the boost.
            Team1Meter = Mathf.Min(meterMax, Team1Meter + amount);
            if (Team1Meter >= meterMax)
                ActivateBoost(1);
        }
        else
        {
            if (IsTeam2Boosted) return;
            Team2Meter = Mathf.Min(meterMax, Team2Meter + amount);
            if (Team2Meter >= meterMax)
                ActivateBoost(2);
        }
    }

    private void ActivateBoost(int team)
    {
        if (team == 1)
        {
            // Keeps one tracked coroutine per team by stopping any earlier handle before starting
            // the next.
            if (_team1BoostCoroutine != null) StopCoroutine(_team1BoostCoroutine);
            _team1BoostCoroutine = StartCoroutine(BoostCoroutine(team));
        }
        else
        {
            if (_team2BoostCoroutine != null) StopCoroutine(_team2BoostCoroutine);
            _team2BoostCoroutine = StartCoroutine(BoostCoroutine(team));
        }
    }

    private System.Collections.IEnumerator BoostCoroutine(int team)
    {
        if (team == 1)
            IsTeam1Boosted = true;
        else
            IsTeam2Boosted = true;

        // Apply stat boost
        ApplyStatBoost(team, statBoostAmount);
        OnBandBoostActivated?.Invoke(team);

        // Play boost sound
        if (AudioManager.Instance != null)
            AudioManager.Instance.PlayBandBoost();

        float elapsed = 0f;
        // Counts scaled frame time, so the boost makes no progress while Time.timeScale is 0.
        while (elapsed < boostDuration)
        {
            elapsed += Time.deltaTime;
            yield return null;
        }

        // Restore stats
        RemoveStatBoost(team, statBoostAmount);

        // The meter is reset only here, so it stays full, and cannot decay, for the whole boost.
        if (team == 1)
        {
            IsTeam1Boosted = false;
            Team1Meter = 0f;
        }
        else
        {
            IsTeam2Boosted = false;
            Team2Meter = 0f;
        }

        // Remove aura
        ClearAura(team == 1 ? team1PlayerSprites : team2PlayerSprites);

        OnBandBoostEnded?.Invoke(team);
    }

    private void BackupStats()
    {
        if (players == null) return;
        _originalStats = new int[players.Length][];
    }

    private void ApplyStatBoost(int team, int amount)
    {
        if (players == null) return;
        // Team 1 covers indices 0 and 1, and any other team covers 2 and 3. The loop stops early
        // if the array is shorter.
        int startIdx = team == 1 ? 0 : 2;
        for (int i = startIdx; i < startIdx + 2 && i < players.Length; i++)
        {
            if (players[i] == null) continue;
            // Temporary stat increase through a public method on PlayerController
            players[i].ApplyStatBoost(amount);
        }
    }

    private void RemoveStatBoost(int team, int amount)
    {
        if (players == null) return;
        int startIdx = team == 1 ? 0 : 2;
        for (int i = startIdx; i < startIdx + 2 && i < players.Length; i++)
        {
            if (players[i] == null) continue;
            // Uses the same indices and amount as ApplyStatBoost, so this undoes that call for the
            // same team.
            players[i].RemoveStatBoost(amount);
        }
    }

    private void PulseAura(SpriteRenderer[] sprites)
    {
        if (sprites == null) return;
        // The sine is mapped to 0..1, so alpha swings between 0.3 and 0.8. At speed 5, one pulse
        // lasts about 1.26 s.
        float pulse = (Mathf.Sin(Time.time * auraPulseSpeed) + 1f) * 0.5f;
        float alpha = Mathf.Lerp(0.3f, 0.8f, pulse);
        Color auraCol = auraColor;
        auraCol.a = alpha;
        foreach (var sr in sprites)
        {
            if (sr == null) continue;
            // One property block is shared by all renderers, so both values are written again
            // before each SetPropertyBlock.
            _mpb.SetColor(outlineColorProp, auraCol);
            _mpb.SetFloat(outlineWidthProp, auraOutlineWidth);
            sr.SetPropertyBlock(_mpb);
        }
    }

    private void ClearAura(SpriteRenderer[] sprites)
    {
        if (sprites == null) return;
        foreach (var sr in sprites)
        {
            if (sr == null) continue;
            // A clear color and zero width hide the outline without changing the material itself.
            _mpb.SetColor(outlineColorProp, Color.clear);
            _mpb.SetFloat(outlineWidthProp, 0f);
            sr.SetPropertyBlock(_mpb);
        }
    }
}
