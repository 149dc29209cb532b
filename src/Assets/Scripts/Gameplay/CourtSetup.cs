/*
 * Sets up a match scene once at startup. It tints the court sprites from the two session teams,
 * creates four players and a ball, hands the ball to the first player, passes the player array to
 * the HUD, then resets the game manager and starts a quarter. Players are spawned before the ball
 * is handed over and before the array goes to the HUD. Ball events trigger crowd audio, camera
 * shake and a net bounce, and Update pulses the ball's 2D light while any player's HeatMode flag
 * is set. Unassigned scene references and absent singletons are skipped rather than causing
 * errors.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;
using System.Collections.Generic;

public class CourtSetup : MonoBehaviour
{
    [Header("Spawn Points (world positions)")]
    [SerializeField] private Transform team1Player1Spawn;
    [SerializeField] private Transform team1Player2Spawn;
    [SerializeField] private Transform team2Player1Spawn;
    [SerializeField] private Transform team2Player2Spawn;

    [Header("Prefabs")]
    [SerializeField] private GameObject playerPrefab;
    [SerializeField] private GameObject ballPrefab;

    [Header("Court Visuals")]
    [SerializeField] private SpriteRenderer courtFloor;
    [SerializeField] private SpriteRenderer centerLogo;
    [SerializeField] private SpriteRenderer leftBackboard;
    [SerializeField] private SpriteRenderer rightBackboard;

    [Header("Hoop References")]
    [SerializeField] private Transform leftHoop;
    [SerializeField] private Transform rightHoop;

    [Header("Net Animators")]
    [SerializeField] private Transform leftNet;
    [SerializeField] private Transform rightNet;

    [Header("HUD")]
    [SerializeField] private GameHUD hud;

    [Header("Camera")]
    [SerializeField] private CameraController cameraController;

    [Header("2D Lighting")]
    [SerializeField] private Light2D globalLight;
    [SerializeField] private Light2D ballLight;
    [SerializeField] private float heatPulseSpeed = 6f;
    [SerializeField] private float heatPulseMin = 0.3f;
    [SerializeField] private float heatPulseMax = 1.2f;

    /// <summary>
    /// Indices 0–1 hold team 1 and 2–3 hold team 2, in the order SpawnPlayers writes them. Entries
    /// stay null when playerPrefab is unassigned or the prefab has no PlayerController.
    /// </summary>
    private PlayerController[] _players = new PlayerController[GameManager.PlayersPerGame];
    private BasketballController _ball;
    private bool _heatLightActive;

    private void Start()
    {
        ApplyTeamColors();
        SpawnPlayers();
        // SpawnBall reads _players[0], so it has to run after SpawnPlayers.
        SpawnBall();
        WireHUD();
        StartGame();
    }

    private void Update()
    {
        UpdateHeatLight();
    }

    private void ApplyTeamColors()
    {
        if (GameSession.Team1Data != null)
        {
            // The floor is blended only 15% toward team 1's colour; a pure red primary (1,0,0)
            // gives (1, 0.85, 0.85).
            if (courtFloor != null)
                courtFloor.color = Color.Lerp(Color.white, GameSession.Team1Data.primaryColor, 0.15f);

            if (centerLogo != null)
                centerLogo.color = GameSession.Team1Data.primaryColor;

            if (leftBackboard != null)
                leftBackboard.color = GameSession.Team1Data.primaryColor;
        }

        // Only the right backboard takes team 2's colour; floor, logo and left backboard all
        // follow team 1.
        if (GameSession.Team2Data != null && rightBackboard != null)
            rightBackboard.color = GameSession.Team2Data.primaryColor;
    }

    private void SpawnPlayers()
    {
        if (playerPrefab == null) return;

        // The slot is 1 or 2 within each team, separate from the array index it is stored at.
        _players[0] = SpawnPlayer(team1Player1Spawn, GameSession.Team1Data, 1);
        _players[1] = SpawnPlayer(team1Player2Spawn, GameSession.Team1Data, 2);
        _players[2] = SpawnPlayer(team2Player1Spawn, GameSession.Team2Data, 1);
        _players[3] = SpawnPlayer(team2Player2Spawn, GameSession.Team2Data, 2);
    }

    private PlayerController SpawnPlayer(Transform spawnPoint, TeamData team, int slot)
    {
        // A missing spawn point puts the player at the world origin instead of skipping it.
        Vector3 pos = spawnPoint != null ? spawnPoint.position : Vector3.zero;
        var go = Instantiate(playerPrefab, pos, Quaternion.identity);
        var pc = go.GetComponent<PlayerController>();

        if (pc != null && team != null)
            pc.SetTeamData(team, slot);

        // A SpriteSwapper takes priority; the plain colour tint is used only when there is no
        // swapper and team data exists.
        var swapper = go.GetComponent<SpriteSwapper>();
        if (swapper != null && team != null)
            swapper.SwapTeamSprites(team, slot);
        else
        {
            var spr = go.GetComponent<SpriteRenderer>();
            if (spr != null && team != null)
                spr.color = team.primaryColor;
        }

        // This can be null, so later code checks _players[0] before using it.
        return pc;
    }

    private void SpawnBall()
    {
        if (ballPrefab == null) return;
        // The ball starts 3 units above the world origin, and the camera is pointed at the ball's
        // transform.
        var go = Instantiate(ballPrefab, Vector3.up * 3f, Quaternion.identity);
        _ball = go.GetComponent<BasketballController>();

        if (cameraController != null)
            cameraController.SetTarget(go.transform);

        // Passing false keeps the light's local offset, so it rides along with the ball from then
        // on.
        if (ballLight != null)
            ballLight.transform.SetParent(go.transform, false);

        // Give ball to Team 1 Player 1 (id=0)
        if (_players[0] != null && _ball != null)
        {
            _players[0].GainBall();
            _ball.AttachTo(_players[0]);
        }

        if (_ball != null)
        {
            _ball.OnBasketScored += OnBasketScored;
            _ball.OnRimHit += OnRimHit;
        }
    }

    private void WireHUD()
    {
        if (hud != null)
            hud.SetPlayers(_players);
    }

    private void StartGame()
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.ResetGame();
            GameManager.Instance.StartQuarter();
        }

        if (ScreenTransition.Instance != null)
            ScreenTransition.Instance.FadeIn();

        if (AudioManager.Instance != null && GameSession.Team1Data != null)
            AudioManager.Instance.PlayFightSong(GameSession.Team1Data);
    }

    private void OnBasketScored(int team, int points, int playerIndex)
    {
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlaySFX("crowdRoar");
            // A 3-point basket plays "fromDowntown"; any other point value plays "boomshakalaka".
            AudioManager.Instance.PlayAnnouncer(points == 3 ? "fromDowntown" : "boomshakalaka");
        }

        // After the camera calls, the net animation uses the left net when team is 1 and the right
        // net for any other value.
        if (cameraController != null)
        {
            cameraController.OnShotResolved();
            cameraController.Shake();
        }

        // Net animation
        AnimateNet(team == 1 ? leftNet : rightNet);
    }

    private void OnRimHit()
    {
        if (AudioManager.Instance != null)
            AudioManager.Instance.PlaySFX("rimBounce");
    }

    private void AnimateNet(Transform net)
    {
        if (net == null) return;
        StartCoroutine(NetBounce(net));
    }

    private System.Collections.IEnumerator NetBounce(Transform net)
    {
        // The starting scale is kept so the net can be restored exactly when the bounce ends.
        Vector3 orig = net.localScale;
        float t = 0f;
        while (t < 0.4f)
        {
            t += Time.deltaTime;
            // A sine at 20 rad/s with an envelope that falls linearly to zero at 0.4 s stretches
            // only y. At t = 0.1: sin(2) ≈ 0.909, × 0.3 × 0.75 ≈ 0.205, so the scale is about
            // 1.205.
            float scale = 1f + 0.3f * Mathf.Sin(t * 20f) * (1f - t / 0.4f);
            net.localScale = new Vector3(orig.x, orig.y * scale, orig.z);
            yield return null;
        }
        // On the last frame t can pass 0.4, so the stored scale is set explicitly.
        net.localScale = orig;
    }

    private void UpdateHeatLight()
    {
        if (ballLight == null || GameManager.Instance == null) return;

        bool anyHeat = false;
        // This stops at the first true flag and relies on HeatMode having at least PlayersPerGame
        // entries.
        for (int i = 0; i < GameManager.PlayersPerGame; i++)
            if (GameManager.Instance.HeatMode[i]) { anyHeat = true; break; }

        if (anyHeat)
        {
            ballLight.enabled = true;
            // 0.5 + 0.5·sin maps into 0..1, so the intensity sweeps between heatPulseMin and
            // heatPulseMax. With the defaults that is 0.3 to 1.2, with a period of about 1.05 s.
            float pulse = Mathf.Lerp(heatPulseMin, heatPulseMax,
                (0.5f + 0.5f * Mathf.Sin(Time.time * heatPulseSpeed)));
            ballLight.intensity = pulse;
            ballLight.color = new Color(1f, 0.4f, 0f); // orange heat
        }
        else
        {
            // The light is switched off again on every frame in which no player has heat.
            ballLight.enabled = false;
        }
    }
}
