/*
 * Runs the in-game HUD: scores, game clock, quarter label, shot clock, stamina meters, heat-mode
 * flames, announcer callouts and floating score popups. Start resolves Text references by scene
 * object name and hides the legacy top bar, stamina groups and flame objects. It then builds the
 * ScoreBanner scorebug and subscribes to GameManager events, retrying each frame until the
 * singleton exists. Update polls GameManager every frame, while the event handlers push score,
 * heat and quarter-end changes. The shot clock is counted locally and reset on every score change.
 * On game end the final scores go into GameSession and the game-over scene loads two seconds
 * later.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameHUD : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake and cleared in OnDestroy only while it still points at this object, so the
    /// most recently awakened HUD wins.
    /// </summary>
    public static GameHUD Instance { get; private set; }

    [Header("Scene Transitions")]
    [SerializeField] private string gameOverScene = "GameOver";

    /// <summary>
    /// Start checks only clockText; if that one is unassigned, every reference below is re-resolved
    /// by scene-wide name lookup in FindHUDReferences. Every setter null-checks its target, so
    /// unresolved elements are skipped silently.
    /// </summary>
    [HideInInspector] public Text team1ScoreText;
    [HideInInspector] public Text team2ScoreText;
    [HideInInspector] public Text clockText;
    [HideInInspector] public Text quarterText;
    [HideInInspector] public Text shotClockText;
    [HideInInspector] public Text announcerText;
    [HideInInspector] public GameObject announcerBanner;
    [HideInInspector] public Text team1NameText;
    [HideInInspector] public Text team2NameText;
    [HideInInspector] public Text team1NickText;
    [HideInInspector] public Text team2NickText;

    /// <summary>
    /// Array order matters: UpdateStaminaBars takes each player's slot within its team from the
    /// index parity.
    /// </summary>
    private PlayerController[] _players;
    /// <summary>
    /// _shotClock counts down from this value only while a quarter is active, and returns to it on
    /// any score change or a ResetShotClock call.
    /// </summary>
    private float _shotClockMax = 24f;
    private float _shotClock;
    /// <summary>
    /// Last scores seen by HandleScoreChanged, starting at 0, used to work out which team scored
    /// and by how much.
    /// </summary>
    private int _prevTeam1Score;
    private int _prevTeam2Score;
    private ScoreBanner _banner;
    private TopPlayerBar _topPlayers;
    /// <summary>
    /// Pending hide timer, kept so that a new callout can cancel the previous one.
    /// </summary>
    private Coroutine _hideAnnouncer;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        _shotClock = _shotClockMax;

        // Look up UI elements by name if they weren't assigned
        if (clockText == null) FindHUDReferences();

        Debug.Log($"[HUD] Refs: clock={clockText != null} score1={team1ScoreText != null} " +
                  $"score2={team2ScoreText != null} quarter={quarterText != null} " +
                  $"shotClock={shotClockText != null} announcer={announcerText != null}");

        // Hide announcer banner initially
        if (announcerBanner != null)
            announcerBanner.SetActive(false);

        // Hide all on-fire flames initially
        SetOnFire(1, 0, false);
        // These run before the flame objects are deactivated further down, because GameObject.Find
        // cannot locate inactive objects.
        SetOnFire(1, 1, false);
        SetOnFire(2, 0, false);
        SetOnFire(2, 1, false);

        // Subscribe to GameManager events (retry if not ready yet)
        if (!TrySubscribeToEvents())
            StartCoroutine(RetrySubscription());

        // Bottom-anchored UX: suppress the legacy top bar + per-player stamina
        // and on-fire flames. Their roles are handled by ScoreBanner + TopPlayerBar.
        Transform topBar = transform.Find("TopBar");
        if (topBar != null) topBar.gameObject.SetActive(false);
        // transform.Find searches only direct children of this HUD, not the whole scene.
        string[] deprecated = {
            "StaminaGroup_T1", "StaminaGroup_T2",
            "OnFire_T1P1", "OnFire_T1P2", "OnFire_T2P1", "OnFire_T2P2",
        };
        foreach (var d in deprecated)
        {
            var t = transform.Find(d);
            if (t != null) t.gameObject.SetActive(false);
        }

        // Build the centered, bottom-anchored scorebug.
        _banner = ScoreBanner.Create(transform);
        _banner.SetScores(0, 0);
        ShowTeamNames();

        // Show selected difficulty briefly
        StartCoroutine(ShowDifficultyFlash());
    }

    private void FindHUDReferences()
    {
        // GameObject.Find searches the whole scene but returns only active objects, so an element
        // that starts hidden resolves to null.
        team1ScoreText = FindText("Team1ScoreText");
        team2ScoreText = FindText("Team2ScoreText");
        clockText = FindText("ClockText");
        quarterText = FindText("QuarterText");
        shotClockText = FindText("ShotClockText");
        announcerText = FindText("AnnouncerText");
        announcerBanner = GameObject.Find("AnnouncerBanner");
        team1NameText = FindText("Team1NameText");
        team2NameText = FindText("Team2NameText");
        team1NickText = FindText("Team1NickText");
        team2NickText = FindText("Team2NickText");
    }

    private static Text FindText(string name)
    {
        var go = GameObject.Find(name);
        // Null when the object is missing or carries no Text component.
        return go != null ? go.GetComponent<Text>() : null;
    }

    private void OnDestroy()
    {
        // The guard keeps a newer HUD's registration from being wiped when an older one is
        // destroyed.
        if (Instance == this) Instance = null;
        // If GameManager is already gone there is nothing to unsubscribe from.
        if (GameManager.Instance == null) return;
        GameManager.Instance.OnScoreChanged -= HandleScoreChanged;
        GameManager.Instance.OnHeatModeActivated -= HandleHeatMode;
        GameManager.Instance.OnHeatingUp -= HandleHeatingUp;
        GameManager.Instance.OnQuarterEnd -= HandleQuarterEnd;
        GameManager.Instance.OnGameEnd -= HandleGameEnd;
    }

    private void Update()
    {
        // Poll GameManager directly for clock/quarter
        UpdateClockDisplay();
        // Every frame runs in the same order: clock and quarter, shot clock, stamina, flames.
        UpdateShotClockDisplay();
        UpdateStaminaBars();
        UpdateFlameIcons();
    }

    // --- Event Subscriptions ---

    private bool TrySubscribeToEvents()
    {
        // Returning false makes Start fall back to RetrySubscription.
        if (GameManager.Instance == null) return false;
        GameManager.Instance.OnScoreChanged += HandleScoreChanged;
        GameManager.Instance.OnHeatModeActivated += HandleHeatMode;
        GameManager.Instance.OnHeatingUp += HandleHeatingUp;
        GameManager.Instance.OnQuarterEnd += HandleQuarterEnd;
        GameManager.Instance.OnGameEnd += HandleGameEnd;
        return true;
    }

    private IEnumerator RetrySubscription()
    {
        // Checks once per frame with no timeout; the coroutine only ends by subscribing or when
        // the HUD stops running it.
        while (GameManager.Instance == null)
            yield return null;
        TrySubscribeToEvents();
    }

    // --- Public Setup ---

    public void SetPlayers(PlayerController[] players)
    {
        // TopPlayerBar is built once, from the first array passed in; later calls replace _players
        // but not the bar.
        _players = players;
        if (_topPlayers == null)
            _topPlayers = TopPlayerBar.Create(transform, players);
    }

    public void UpdateTeamNames(string t1Name, string t1Nick, Color t1Color,
                                string t2Name, string t2Nick, Color t2Color)
    {
        if (team1NameText != null)
        {
            // Names come from GetShortName, and ShowTeamNames replaces a null nickname with ""
            // before it reaches ToUpper.
            team1NameText.text = t1Name.ToUpper();
            team1NameText.color = t1Color;
        }
        if (team1NickText != null)
            team1NickText.text = t1Nick.ToUpper();

        if (team2NameText != null)
        {
            team2NameText.text = t2Name.ToUpper();
            team2NameText.color = t2Color;
        }
        if (team2NickText != null)
            team2NickText.text = t2Nick.ToUpper();

        // Tint accent lines to team colors
        var accentLine = GameObject.Find("AccentLine");
        var accentLineR = GameObject.Find("AccentLineR");
        if (accentLine != null)
            accentLine.GetComponent<UnityEngine.UI.Image>().color = t1Color;
        if (accentLineR != null)
            accentLineR.GetComponent<UnityEngine.UI.Image>().color = t2Color;
    }

    // --- Display Updates ---

    public void UpdateScores(int score1, int score2)
    {
        if (team1ScoreText != null) team1ScoreText.text = score1.ToString();
        if (team2ScoreText != null) team2ScoreText.text = score2.ToString();
    }

    public void UpdateClock(float time)
    {
        if (clockText == null) return;
        // Example: 125.7 s gives minutes 2 and seconds FloorToInt(5.7) = 5, which displays as
        // "2:05".
        int minutes = Mathf.FloorToInt(time / 60f);
        int seconds = Mathf.FloorToInt(time % 60f);
        clockText.text = $"{minutes}:{(seconds < 10 ? "0" : "")}{seconds}";
    }

    public void UpdateQuarter(int quarter)
    {
        if (quarterText == null) return;
        string[] labels = { "1ST QTR", "2ND QTR", "3RD QTR", "4TH QTR" };
        // Both internal callers pass only 1..TotalQuarters; labels has four entries and is indexed
        // with quarter - 1.
        quarterText.text = quarter <= GameManager.TotalQuarters ? labels[quarter - 1] : "OT";
    }

    public void UpdateShotClock(float time)
    {
        if (shotClockText == null) return;
        // CeilToInt means 4.2 s shows "5", so the display reads 0 only once the clock reaches
        // exactly zero.
        shotClockText.text = Mathf.CeilToInt(time).ToString();
        // Turns red at 5 seconds or less
        shotClockText.color = time <= 5f ? new Color(0.886f, 0.294f, 0.29f) : new Color(0.55f, 0.55f, 0.55f);
    }

    // Center announcer callout, hidden again after a short delay.
    public void ShowAnnouncerText(string message)
    {
        if (announcerBanner == null) return;
        announcerBanner.SetActive(true);
        if (announcerText != null) announcerText.text = message;
        if (_hideAnnouncer != null) StopCoroutine(_hideAnnouncer); // the newest callout gets its full time
        // Each callout hides after 2.5 s unless a newer one restarts the timer.
        _hideAnnouncer = StartCoroutine(HideAnnouncerAfterDelay(2.5f));
    }

    private IEnumerator HideAnnouncerAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        // The banner may have been destroyed during the wait.
        if (announcerBanner != null) announcerBanner.SetActive(false);
    }

    public void SetOnFire(int team, int playerIndex, bool onFire)
    {
        // The index is zero-based but the name is one-based, so team 2, index 0 looks for
        // "OnFire_T2P1".
        string flameName = $"OnFire_T{team}P{playerIndex + 1}";
        var flame = GameObject.Find(flameName);
        if (flame != null) flame.SetActive(onFire);
    }

    // Compact per-player stamina bar (0..1 percent).
    public void UpdateStamina(int team, int playerIndex, float percent)
    {
        // Example: team 1, index 1 looks for "StaminaGroup_T1_P2", then its BarBg child, then
        // BarFill.
        string barName = $"StaminaGroup_T{team}_P{playerIndex + 1}";
        var barGroup = GameObject.Find(barName);
        if (barGroup == null) return;
        var barBg = barGroup.transform.Find("BarBg");
        if (barBg == null) return;
        var fill = barBg.Find("BarFill");
        if (fill == null) return;

        // Keep the compact 120x10 bar; just scale the fill's width
        var rt = fill.GetComponent<RectTransform>();
        if (rt != null)
            rt.sizeDelta = new Vector2(120f * Mathf.Clamp01(percent), 10f);

        // Bar color: team fill when healthy, salmon when low
        var img = fill.GetComponent<UnityEngine.UI.Image>();
        if (img != null)
        {
            // The threshold uses the unclamped percent; 0.3 or below switches to the low colour
            // for either team.
            if (percent > .3f)
                img.color = team == 1 ? new Color(0f, .227f, .459f) : new Color(.545f, .141f, .2f);
            else
                img.color = new Color(.886f, .294f, .29f);
        }
    }

    // Show a callout (heat mode / heating up) via the announcer banner.
    public void ShowEventText(string text, Color color)
    {
        // When there is no banner, ShowAnnouncerText returns early, but the text colour is still
        // set here.
        ShowAnnouncerText(text);
        if (announcerText != null) announcerText.color = color;
    }

    public void ResetShotClock()
    {
        _shotClock = _shotClockMax;
    }

    public void SpawnFloatingText(string text, Color color)
    {
        // Vector3.zero skips world projection, so the popup stays at the HUD's local origin.
        SpawnFloatingText(text, Vector3.zero, color);
    }

    public void SpawnFloatingText(string text, Vector3 worldPos, Color color)
    {
        var go = new GameObject("FloatingText");
        // Passing false keeps local values, so the new element starts at the parent's local
        // origin.
        go.transform.SetParent(transform, false);

        var floatingText = go.AddComponent<Text>();
        floatingText.text = text;
        floatingText.fontSize = 104;
        floatingText.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        floatingText.fontStyle = FontStyle.Bold;
        floatingText.color = color;
        floatingText.alignment = TextAnchor.MiddleCenter;
        floatingText.raycastTarget = false;

        var rt = go.GetComponent<RectTransform>();
        rt.sizeDelta = new Vector2(200, 80);

        // A world point exactly at the origin is treated like no position. Otherwise it is
        // projected to screen space and then into this HUD's rect, and the null camera treats the
        // canvas as screen-space overlay.
        if (Camera.main != null && worldPos != Vector3.zero)
        {
            Vector2 screenPos = Camera.main.WorldToScreenPoint(worldPos);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                GetComponent<RectTransform>(), screenPos, null, out Vector2 localPoint);
            rt.localPosition = localPoint;
        }

        StartCoroutine(AnimateFloatingText(rt, floatingText));
    }

    private IEnumerator AnimateFloatingText(RectTransform rt, Text floatingText)
    {
        float duration = 1.2f;
        float elapsed = 0;
        // Captured after placement, so the rise starts from the projected point.
        Vector3 startPos = rt.localPosition;
        Vector3 endPos = startPos + new Vector3(0, 120, 0);
        Color startColor = floatingText.color;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            // On the last frame t can slightly exceed 1; Vector3.Lerp and Mathf.Lerp clamp it.
            float t = elapsed / duration;

            rt.localPosition = Vector3.Lerp(startPos, endPos, t);
            // Alpha fades from 1 to 0 whatever alpha the starting colour had.
            floatingText.color = new Color(startColor.r, startColor.g, startColor.b, Mathf.Lerp(1f, 0f, t));

            // Scale: pop in, then settle
            float scale = t < 0.15f ? Mathf.Lerp(1f, 1.4f, t / 0.15f) : Mathf.Lerp(1.4f, 1f, (t - 0.15f) / 0.85f);
            rt.localScale = Vector3.one * scale;

            yield return null;
        }

        // Destroying the GameObject also removes the Text and RectTransform.
        Destroy(rt.gameObject);
    }

    // --- Polled Updates ---

    private void UpdateClockDisplay()
    {
        if (GameManager.Instance == null) return;
        UpdateClock(GameManager.Instance.QuarterTimeRemaining);
        int q = GameManager.Instance.CurrentQuarter;
        // Outside regulation quarters the polled path leaves the quarter label as it was.
        if (q >= 1 && q <= GameManager.TotalQuarters) UpdateQuarter(q);
    }

    private void UpdateShotClockDisplay()
    {
        // The shot clock freezes whenever no quarter is active.
        if (GameManager.Instance == null || !GameManager.Instance.IsQuarterActive) return;
        _shotClock -= Time.deltaTime;
        // The clock is held at zero; reaching it triggers nothing here.
        if (_shotClock < 0) _shotClock = 0;
        UpdateShotClock(_shotClock);

        // Pulse the shot clock when critical (5s or less)
        if (shotClockText != null)
        {
            if (_shotClock <= 5f)
            {
                // A 10 rad/s sine with amplitude 0.15 makes the scale swing between 0.85 and 1.15,
                // about 1.6 times per second.
                float pulse = 1f + 0.15f * Mathf.Sin(Time.time * 10f);
                shotClockText.transform.localScale = Vector3.one * pulse;
            }
            else
            {
                shotClockText.transform.localScale = Vector3.one;
            }
        }
    }

    // Per-player stamina meters, fed from each player's stamina.
    private void UpdateStaminaBars()
    {
        if (_players == null) return;
        for (int i = 0; i < _players.Length; i++)
        {
            if (_players[i] == null) continue;
            int team = _players[i].TeamIndex;
            // The team comes from TeamIndex but the slot from array position: indices 0 and 2 map
            // to slot 0, indices 1 and 3 to slot 1.
            int localIdx = i % 2;
            // Stamina is divided by 100, so 45 becomes 0.45.
            float percent = _players[i].Stamina / 100f;
            UpdateStamina(team, localIdx, percent);
        }
    }

    private void UpdateFlameIcons()
    {
        if (GameManager.Instance == null) return;
        // Player indices 0–1 map to team 1 and every higher index to team 2.
        for (int i = 0; i < GameManager.PlayersPerGame; i++)
        {
            bool onFire = GameManager.Instance.HeatMode[i];
            int team = i < 2 ? 1 : 2;
            int localIdx = i % 2;
            SetOnFire(team, localIdx, onFire);

            // Pulsing scale animation for visibility
            if (onFire)
            {
                // Looks up the same name SetOnFire just used, to apply the pulse.
                GameObject flame = GameObject.Find($"OnFire_T{team}P{localIdx + 1}");
                if (flame != null)
                {
                    float pulse = 1f + 0.1f * Mathf.Sin(Time.time * 8f);
                    // The scale swings between 0.9 and 1.1 at 8 rad/s.
                    flame.transform.localScale = Vector3.one * pulse;
                }
            }
        }
    }

    // --- Event Handlers ---

    private void HandleScoreChanged(int t1, int t2)
    {
        UpdateScores(t1, t2);
        if (_banner != null)
        {
            _banner.SetScores(t1, t2);
            _banner.Show(2.5f);
        }

        // Determine scoring team and spawn floating text
        int t1Delta = t1 - _prevTeam1Score;
        int t2Delta = t2 - _prevTeam2Score;
        _prevTeam1Score = t1;
        _prevTeam2Score = t2;

        if (t1Delta > 0)
        {
            // Three or more points show in gold, anything less in white; 45 to 48 shows a gold
            // "+3".
            Color col = t1Delta >= 3 ? new Color(1f, 0.84f, 0f) : Color.white;
            // Team 1 popups project from x = 7 in world space and team 2 popups from x = -7.
            SpawnFloatingText("+" + t1Delta, new Vector3(7f, 0.5f, 0f), col);
        }
        else if (t2Delta > 0)
        {
            Color col = t2Delta >= 3 ? new Color(1f, 0.84f, 0f) : Color.white;
            SpawnFloatingText("+" + t2Delta, new Vector3(-7f, 0.5f, 0f), col);
        }

        // Every score change resets the shot clock, even one with no positive delta.
        _shotClock = _shotClockMax;
    }

    private void HandleHeatMode(int playerIndex)
    {
        // The session counter rises once per heat-mode activation.
        GameSession.TimesOnFire++;
        // "HE'S ON FIRE!" in orange in the banner
        ShowAnnouncerText("HE'S ON FIRE!");
        // Overrides the colour set by ShowAnnouncerText; it stays until a later callout changes
        // it.
        if (announcerText != null) announcerText.color = new Color(1f, .4f, 0f);
    }

    private void HandleHeatingUp(int playerIndex)
    {
        ShowEventText("HEATING UP!", new Color(1f, .5f, 0f));
        if (AudioManager.Instance != null)
            AudioManager.Instance.PlayAnnouncer("heatingUp");
    }

    private void HandleQuarterEnd(int quarter)
    {
        // Uses the same regulation-quarter guard as the polled path.
        if (quarter >= 1 && quarter <= GameManager.TotalQuarters) UpdateQuarter(quarter);
        StartCoroutine(ShowQuarterEndMessage(quarter));
        if (_banner != null)
        {
            // With four quarters, quarter 2 shows "HALFTIME", quarters 1 and 3 show "END OF " plus
            // ScoreBanner's label, and quarter 4 or later shows "FINAL". ShowAndHold keeps the
            // banner up.
            string label = quarter >= GameManager.TotalQuarters ? "FINAL" : (quarter == 2 ? "HALFTIME" : $"END OF {ScoreBanner.QuarterLabel(quarter)}");
            _banner.ShowAndHold(label);
        }
    }

    private IEnumerator ShowQuarterEndMessage(int justEndedQuarter)
    {
        // Quarters at or past TotalQuarters give "FINAL BUZZER!" and earlier ones "END OF Qn"; the
        // yellow set below lasts until the next callout.
        string msg = justEndedQuarter >= GameManager.TotalQuarters ? "FINAL BUZZER!" : $"END OF Q{justEndedQuarter}";
        ShowAnnouncerText(msg);
        if (announcerText != null) announcerText.color = Color.yellow;
        yield return new WaitForSeconds(2.5f);
    }

    private void HandleGameEnd(int t1Score, int t2Score)
    {
        // Stored before the scene change so they are still available after it.
        GameSession.FinalScoreTeam1 = t1Score;
        GameSession.FinalScoreTeam2 = t2Score;
        StartCoroutine(GameEndSequence());
    }

    private IEnumerator GameEndSequence()
    {
        // The 2 s delay lets the final-buzzer callout play before leaving the scene.
        yield return new WaitForSeconds(2f);

        // Route through ScreenTransition for the crossfade. Falls back to a hard
        // cut if the transition manager is missing.
        if (ScreenTransition.Instance != null)
            ScreenTransition.Instance.TransitionTo(gameOverScene, null);
        else
            SceneManager.LoadScene(gameOverScene);
    }

    public void ShowTeamNames()
    {
        TeamData t1 = GameSession.Team1Data;
        TeamData t2 = GameSession.Team2Data;

        // Both teams are required; if either is missing, all four name labels are cleared and the
        // banner gets no team names.
        if (t1 != null && t2 != null)
        {
            UpdateTeamNames(
                GetShortName(t1), t1.schoolNickname ?? "", t1.primaryColor,
                GetShortName(t2), t2.schoolNickname ?? "", t2.primaryColor
            );
            // Feed the centered scorebug its team shortnames too.
            if (_banner != null) _banner.SetTeams(GetShortName(t1), GetShortName(t2));
        }
        else
        {
            // No team selected — leave team labels empty
            if (team1NameText != null) team1NameText.text = "";
            if (team1NickText != null) team1NickText.text = "";
            if (team2NameText != null) team2NameText.text = "";
            if (team2NickText != null) team2NickText.text = "";
        }
    }

    private string GetShortName(TeamData team)
    {
        // Returns "TEAM" for a null team.
        if (team == null) return "TEAM";
        // A non-null value from SchoolNames.Short takes priority over everything below.
        string custom = SchoolNames.Short(team);
        if (custom != null) return custom;
        string name = team.teamName;
        // Exact full names are matched before the generic substitutions run.
        if (name == "Winston-Salem State University") return "WSSU";
        if (name == "South Carolina State University") return "SC STATE";
        name = name.Replace(" University", "");
        name = name.Replace(" College", "");
        // The order matters: " State" becomes " ST" before the Grambling rule, which depends on
        // it. "Grambling State University" becomes "Grambling State", then "Grambling ST", then
        // "GRAMBLING".
        name = name.Replace(" State", " ST");
        name = name.Replace("North Carolina", "NC");
        name = name.Replace("Florida A&M", "FAMU");
        name = name.Replace("Prairie View A&M", "PV A&M");
        name = name.Replace("Grambling ST", "GRAMBLING");
        return name.ToUpper();
    }

    private IEnumerator ShowDifficultyFlash()
    {
        // Waits 1.5 s after Start before flashing.
        yield return new WaitForSeconds(1.5f);
        string[] names = { "FRESHMAN", "VARSITY", "LEGEND" };
        int diff = GameSession.Difficulty;
        // Difficulty values 0, 1 and 2 map to names; anything else shows VARSITY.
        string label = (diff >= 0 && diff < names.Length) ? names[diff] : "VARSITY";

        var go = new GameObject("DifficultyFlash");
        go.transform.SetParent(transform, false);
        var flashText = go.AddComponent<Text>();
        flashText.text = $"DIFFICULTY: {label}";
        flashText.fontSize = 56;
        flashText.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        flashText.color = Color.white;
        flashText.alignment = TextAnchor.MiddleCenter;
        flashText.fontStyle = FontStyle.Bold;
        flashText.raycastTarget = false;
        var rt = go.GetComponent<RectTransform>();
        rt.anchorMin = new Vector2(0.5f, 0.5f);
        rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.sizeDelta = new Vector2(500, 50);
        // Anchored at the screen centre and shifted 100 units down.
        rt.anchoredPosition = new Vector2(0, -100);
        // Stays fully opaque for 1 s, then fades out over about 1 s.
        yield return new WaitForSeconds(1.0f);

        float elapsed = 0;
        while (elapsed < 1f)
        {
            elapsed += Time.deltaTime;
            flashText.color = new Color(1, 1, 1, 1 - elapsed);
            yield return null;
        }
        // Destroying the root object also removes the flash Text.
        Destroy(go);
    }


}
