/*
 * Shows the end-of-game summary from the values stored in GameSession, and offers a rematch or a
 * return to the main menu. Start fills every text first, then sets up the confetti and the button
 * listeners, and then starts a coroutine that hides the stat rows and brings them back in. Both
 * the winner label and the confetti colours come from comparing the two final scores, so a tie
 * produces neutral colours in both. Each button handler clears GameSession state before it loads
 * the next scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;

/// <summary>
/// GameOverScreen.cs — Manages the Game Over summary screen
/// Displays results, handles button actions, triggers confetti
/// Reads from GameSession
/// </summary>
public class GameOverScreen : MonoBehaviour
{
    /// <summary>
    /// Every Inspector reference below is optional: each use checks it for null, so a missing
    /// object only drops that part of the screen.
    /// </summary>
    [Header("Winner Display")]
    [SerializeField] private Text winnerText;

    [Header("Scores")]
    [SerializeField] private Text team1ScoreText;
    [SerializeField] private Text team2ScoreText;
    [SerializeField] private Text team1NameText;
    [SerializeField] private Text team2NameText;

    [Header("Stats")]
    [SerializeField] private Text topScorerText;
    [SerializeField] private Text totalDunksText;
    [SerializeField] private Text totalStealsText;
    [SerializeField] private Text timesOnFireText;
    [SerializeField] private RectTransform statsPanel;

    [Header("Confetti")]
    [SerializeField] private ParticleSystem confettiLeft;
    [SerializeField] private ParticleSystem confettiRight;

    [Header("Buttons")]
    [SerializeField] private Button runItBackButton;
    [SerializeField] private Button mainMenuButton;

    private void Start()
    {
        // The order matters. The coroutine runs at once up to its first yield, so the stat texts
        // written here are set to alpha 0 before the first frame is drawn and never flash on
        // screen.
        PopulateResults();
        TriggerConfetti();
        WireButtons();
        
        // Animate stat rows sliding in with delay
        StartCoroutine(AnimateStatsIn());
    }

    /// <summary>Read from GameSession and display final results</summary>
    private void PopulateResults()
    {
        int team1Score = GameSession.FinalScoreTeam1;
        int team2Score = GameSession.FinalScoreTeam2;

        // Determine winner
        string winnerName = "TIE GAME!";
        // These defaults stand when the scores are equal, for example 48–48, which gives a white
        // "TIE GAME!".
        UnityEngine.Color winnerColor = UnityEngine.Color.white;

        if (team1Score > team2Score)
        {
            // Without team data the label falls back to a fixed name and a fixed colour: blue for
            // team 1 and red for team 2.
            winnerName = GameSession.Team1Data != null ? SchoolNames.Name(GameSession.Team1Data) : "TEAM 1";
            winnerColor = GameSession.Team1Data != null ? GameSession.Team1Data.primaryColor : UnityEngine.Color.blue;
        }
        else if (team2Score > team1Score)
        {
            winnerName = GameSession.Team2Data != null ? SchoolNames.Name(GameSession.Team2Data) : "TEAM 2";
            winnerColor = GameSession.Team2Data != null ? GameSession.Team2Data.primaryColor : UnityEngine.Color.red;
        }

        // Set winner text
        if (winnerText != null)
        {
            // The tie test is repeated here, so winnerName is only shown when one side actually
            // scored more.
            winnerText.text = team1Score == team2Score ? "TIE GAME!" : winnerName.ToUpper() + " WINS!";
            winnerText.color = winnerColor;
        }

        // Set team names
        string t1Name = GameSession.Team1Data != null ? SchoolNames.Name(GameSession.Team1Data) : "TEAM 1";
        string t2Name = GameSession.Team2Data != null ? SchoolNames.Name(GameSession.Team2Data) : "TEAM 2";

        if (team1NameText != null) team1NameText.text = t1Name;
        if (team2NameText != null) team2NameText.text = t2Name;

        // Set scores
        if (team1ScoreText != null) team1ScoreText.text = team1Score.ToString();
        if (team2ScoreText != null) team2ScoreText.text = team2Score.ToString();

        // Set stats
        if (topScorerText != null)
        {
            // An empty or null name shows as a dash. The points part is left out when it is 0 or
            // less, so 24 points gives "TOP SCORER: name (24 pts)".
            string topScorerName = string.IsNullOrEmpty(GameSession.TopScorerName) ? "—" : GameSession.TopScorerName;
            int topPts = GameSession.TopScorerPoints;
            topScorerText.text = "TOP SCORER: " + topScorerName + (topPts > 0 ? " (" + topPts + " pts)" : "");
        }

        if (totalDunksText != null) totalDunksText.text = "DUNKS: " + GameSession.TotalDunks.ToString();
        if (totalStealsText != null) totalStealsText.text = "STEALS: " + GameSession.TotalSteals.ToString();
        if (timesOnFireText != null) timesOnFireText.text = "ON FIRE: " + GameSession.TimesOnFire + "x";
    }

    /// <summary>Configure and play confetti for the winning team's colors</summary>
    private void TriggerConfetti()
    {
        // Determine winner color
        int team1Score = GameSession.FinalScoreTeam1;
        int team2Score = GameSession.FinalScoreTeam2;

        // winnerTeam stays null on a tie or when the winner has no data, and ConfigureConfetti
        // then uses gold and white.
        TeamData winnerTeam = null;
        if (team1Score > team2Score)
            winnerTeam = GameSession.Team1Data;
        else if (team2Score > team1Score)
            winnerTeam = GameSession.Team2Data;

        ConfigureConfetti(confettiLeft, winnerTeam);
        ConfigureConfetti(confettiRight, winnerTeam);
    }

    /// <summary>Set up a particle system with winning team colors</summary>
    private void ConfigureConfetti(ParticleSystem ps, TeamData winner)
    {
        // Each emitter is handled on its own, so one unassigned side does not stop the other.
        if (ps == null) return;

        UnityEngine.Color winnerPrimary = winner != null ? winner.primaryColor : new UnityEngine.Color(1f, 0.84f, 0f); // Gold default
        UnityEngine.Color winnerSecondary = winner != null ? winner.secondaryColor : UnityEngine.Color.white;

        ParticleSystem.ColorOverLifetimeModule colorModule = ps.colorOverLifetime;
        // The module is a handle that writes straight through to the particle system, so changes
        // made on this local copy take effect.
        colorModule.enabled = true;

        Gradient gradient = new Gradient();
        // Each particle starts in the primary colour, turns to the secondary colour at half its
        // life and returns to the primary. It stays fully opaque until 70% of its life and then
        // fades out.
        gradient.SetKeys(
            new GradientColorKey[]
            {
                new GradientColorKey(winnerPrimary, 0f),
                new GradientColorKey(winnerSecondary, 0.5f),
                new GradientColorKey(winnerPrimary, 1f)
            },
            new GradientAlphaKey[]
            {
                new GradientAlphaKey(1f, 0f),
                new GradientAlphaKey(1f, 0.7f),
                new GradientAlphaKey(0f, 1f)
            }
        );

        colorModule.color = new ParticleSystem.MinMaxGradient(gradient);

        ps.Play();
    }

    /// <summary>Wire button onClick listeners</summary>
    private void WireButtons()
    {
        if (runItBackButton != null)
        {
            // Listeners are added in Start, so each button gets one handler for each instance of
            // this screen.
            runItBackButton.onClick.AddListener(RunItBack);
        }
        if (mainMenuButton != null)
        {
            mainMenuButton.onClick.AddListener(GoToMainMenu);
        }
    }

    /// <summary>Reset stats and load GameCourt for rematch</summary>
    public void RunItBack()
    {
        // The stats are reset before the load, so the rematch court starts from cleared stats.
        // GoToMainMenu calls ResetAll instead.
        GameSession.ResetStats();
        try
        {
            SceneManager.LoadScene("GameCourt");
        }
        catch (System.Exception e)
        {
            Debug.LogError("Failed to load GameCourt: " + e.Message);
            // If loading by name throws, the code retries by build index.
            SceneManager.LoadScene(2); // Fallback by index
        }
    }

    /// <summary>Full reset and return to main menu</summary>
    public void GoToMainMenu()
    {
        GameSession.ResetAll();
        if (AudioManager.Instance != null)
        {
            // Menu music is started before the scene change, and only when an AudioManager
            // instance exists.
            AudioManager.Instance.PlayMainMenuMusic();
        }
        try
        {
            SceneManager.LoadScene("MainMenu");
        }
        catch (System.Exception e)
        {
            Debug.LogError("Failed to load MainMenu: " + e.Message);
            SceneManager.LoadScene(0); // Fallback by index
        }
    }

    /// <summary>Animate stat rows sliding in from below with 0.2s delay each</summary>
    private IEnumerator AnimateStatsIn()
    {
        // The same order is used for hiding and for the staggered fade-in below.
        Text[] statTexts = new Text[] { topScorerText, totalDunksText, totalStealsText, timesOnFireText };
        
        // Hide all initially
        foreach (Text stat in statTexts)
        {
            if (stat != null)
            {
                CanvasGroup cg = stat.GetComponent<CanvasGroup>();
                // A CanvasGroup is added when one is missing, so alpha can be driven on any Text.
                if (cg == null) cg = stat.gameObject.AddComponent<CanvasGroup>();
                cg.alpha = 0f;
            }
        }

        // If statsPanel exists, slide it from below
        if (statsPanel != null)
        {
            Vector2 targetPos = statsPanel.anchoredPosition;
            // The panel starts 300 units below its Inspector position and slides back up to it.
            Vector2 startPos = targetPos + new Vector2(0, -300);
            statsPanel.anchoredPosition = startPos;

            float slideDuration = 0.4f;
            float elapsed = 0f;

            while (elapsed < slideDuration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.Clamp01(elapsed / slideDuration);
                // Ease-out cubic: at t = 0.5 the panel has covered 1 − 0.5³ = 0.875 of the
                // distance.
                float eased = 1f - Mathf.Pow(1f - t, 3f); // Ease-out cubic
                statsPanel.anchoredPosition = Vector2.Lerp(startPos, targetPos, eased);
                yield return null;
            }
            // Snaps to the exact target, so the panel rests in place whatever the last frame's
            // step was.
            statsPanel.anchoredPosition = targetPos;
        }

        // Fade in each stat text with 0.2s delay
        foreach (Text stat in statTexts)
        {
            // A missing row is skipped without its 0.2 s wait, so the remaining rows keep their
            // spacing.
            if (stat == null) continue;
            CanvasGroup cg = stat.GetComponent<CanvasGroup>();
            if (cg == null) cg = stat.gameObject.AddComponent<CanvasGroup>();

            float fadeDuration = 0.25f;
            float elapsed = 0f;
            while (elapsed < fadeDuration)
            {
                elapsed += Time.deltaTime;
                cg.alpha = Mathf.Clamp01(elapsed / fadeDuration);
                yield return null;
            }
            cg.alpha = 1f;
            // Each row takes 0.25 s to fade plus 0.2 s of wait. With all four rows and the 0.4 s
            // slide, the sequence lasts about 2.2 s of scaled time.
            yield return new WaitForSeconds(0.2f);
        }
    }
}
