using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// HUD strip along the top of the screen: the four players' names, a stamina bar under
/// each and an ON FIRE! tag while a player is in heat mode, kept current every frame.
/// Team 1 sits on the left, team 2 on the right. It takes over GameHUD's legacy top bar,
/// per-player stamina groups and on-fire flames.
/// </summary>
public class TopPlayerBar : MonoBehaviour
{
    private const float CellWidth = 300f;
    private const float BarWidth = 240f;
    private const float BarHeight = 12f;
    private const float LowStamina = 0.3f;

    private static readonly float[] CellX = { -760f, -440f, 440f, 760f };
    private static readonly Color[] TeamFill = { new Color(0f, .227f, .459f), new Color(.545f, .141f, .2f) };
    private static readonly Color LowFill = new Color(.886f, .294f, .29f);
    private static readonly Color FireColor = new Color(1f, .4f, 0f);

    private PlayerController[] _players;
    private Image[] _fills;
    private GameObject[] _fire;

    public static TopPlayerBar Create(Transform hudCanvas, PlayerController[] players)
    {
        var go = new GameObject("TopPlayerBar", typeof(RectTransform));
        go.transform.SetParent(hudCanvas, false);
        var rt = (RectTransform)go.transform;
        rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0.5f, 1f);
        rt.sizeDelta = new Vector2(1900f, 84f);
        rt.anchoredPosition = new Vector2(0f, -10f);

        var bar = go.AddComponent<TopPlayerBar>();
        bar.Build(players);
        return bar;
    }

    private void Build(PlayerController[] players)
    {
        _players = players;
        _fills = new Image[players.Length];
        _fire = new GameObject[players.Length];
        for (int i = 0; i < players.Length; i++)
        {
            Image cell = MenuUI.Box(transform, "TopPlayer" + (i + 1), new Color(0f, 0f, 0f, 0.45f),
                new Vector2(CellWidth, 84f), new Vector2(CellX[i % CellX.Length], 0f));
            MenuUI.Label(cell.transform, DisplayName(players[i], i), 26, Color.white, new Vector2(0f, 22f),
                new Vector2(CellWidth - 12f, 34f), TextAnchor.MiddleCenter).gameObject.name = "TopPlayerName" + (i + 1);

            Image back = MenuUI.Box(cell.transform, "StaminaBar", new Color(0f, 0f, 0f, 0.6f),
                new Vector2(BarWidth, BarHeight), new Vector2(0f, -4f));
            _fills[i] = MenuUI.Box(back.transform, "StaminaFill", TeamFill[i < 2 ? 0 : 1],
                new Vector2(BarWidth, BarHeight), Vector2.zero);
            RectTransform fill = _fills[i].rectTransform;
            fill.anchorMin = fill.anchorMax = fill.pivot = new Vector2(0f, 0.5f);   // drains toward the left

            Text fire = MenuUI.Label(cell.transform, "ON FIRE!", 20, FireColor, new Vector2(0f, -26f),
                new Vector2(CellWidth - 12f, 26f), TextAnchor.MiddleCenter);
            fire.fontStyle = FontStyle.Bold;
            fire.gameObject.name = "TopPlayerFire" + (i + 1);
            _fire[i] = fire.gameObject;
            _fire[i].SetActive(false);
        }
    }

    private void Update()
    {
        for (int i = 0; i < _players.Length; i++)
        {
            PlayerController p = _players[i];
            if (p == null) continue;

            float stamina = Mathf.Clamp01(p.Stamina / 100f);
            _fills[i].rectTransform.sizeDelta = new Vector2(BarWidth * stamina, BarHeight);
            _fills[i].color = stamina > LowStamina ? TeamFill[p.TeamIndex == 1 ? 0 : 1] : LowFill;

            bool onFire = p.IsHeatMode;
            if (_fire[i].activeSelf != onFire) _fire[i].SetActive(onFire);
        }
    }

    /// <summary>The player's name from his team's data (slot by his place in the pair).</summary>
    private static string DisplayName(PlayerController p, int i)
    {
        if (p == null) return "";
        TeamData team = p.TeamIndex == 1 ? GameSession.Team1Data : GameSession.Team2Data;
        string name = team == null ? null : i % 2 == 0 ? team.player1Name : team.player2Name;
        return (string.IsNullOrEmpty(name) ? p.name : name).ToUpper();
    }
}
