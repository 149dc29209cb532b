using System;
using UnityEngine;

/// <summary>
/// Tracks which of each team's two players is keyboard-driven. Each active index is 0 or 1, and `1
/// - index` is always the other player.
/// </summary>
public class SwitchPlayerManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake with no duplicate check, so the most recent Awake wins.
    /// </summary>
    public static SwitchPlayerManager Instance;

    private PlayerController[] _team1Players;
    private PlayerController[] _team2Players;

    private int _team1ActiveIndex = 0;
    private int _team2ActiveIndex = 0;

    void Awake()
    {
        Instance = this;
    }

    public void RegisterTeam1Players(PlayerController p1, PlayerController p2)
    {
        _team1Players = new PlayerController[] { p1, p2 };
    }

    public void RegisterTeam2Players(PlayerController p1, PlayerController p2)
    {
        _team2Players = new PlayerController[] { p1, p2 };
    }
    /// <summary>
    /// Only ever switches team 1.
    /// </summary>
    public void SwitchActivePlayer() => SwitchTeam1();

    // Co-Op = both team-1 players human; Versus = team 2 human as well.
    private static GameSettings.Mode Mode =>
        GameSettings.Instance != null ? GameSettings.Instance.mode : GameSettings.Mode.VsCPU;
    /// <summary>
    /// Without a GameSettings instance the mode reads as VsCPU, so both of these flags are false.
    /// </summary>
    public static bool Team1BothHuman => Mode == GameSettings.Mode.CoOp;
    public static bool Team2IsHuman => Mode == GameSettings.Mode.Versus;

    // Both team-1 players are human in Co-Op — switching is meaningless
    // (there's no AI to hand control to, and no extra script to remove).
    public void SwitchTeam1()
    {
        // This Co-Op guard applies to team 1 only; SwitchTeam2 has no mode check of its own.
        if (Team1BothHuman) return;
        // No switching while an inbound pass is in progress.
        if (GameManager.Instance != null && GameManager.Instance.IsInbounding) return;
        if (_team1Players == null || _team1Players.Length < 2) return;
        SwitchTeam(_team1Players, ref _team1ActiveIndex, useWASD: true);
    }

    public void SwitchTeam2()
    {
        if (GameManager.Instance != null && GameManager.Instance.IsInbounding) return;
        if (_team2Players == null || _team2Players.Length < 2) return;
        SwitchTeam(_team2Players, ref _team2ActiveIndex, useWASD: false);
    }

    /// <summary>
    /// The ball is passed while the outgoing player is still the active one, before either active
    /// flag changes.
    /// </summary>
    private void SwitchTeam(PlayerController[] players, ref int activeIndex, bool useWASD)
    {
        var outgoing = players[activeIndex];
        var incoming = players[1 - activeIndex];

        Debug.Log($"SwitchTeam: {outgoing?.name} → {incoming?.name} (useWASD={useWASD})");

        // Pass the ball to the other player before switching
        if (outgoing.HasBall)
            outgoing.PassTo(incoming);

        outgoing.SetActivePlayer(false);
        incoming.SetActivePlayer(true);

        // Swap active index
        activeIndex = 1 - activeIndex;

        // Remove keyboard script from the previously active player
        var outgoingKb = outgoing.GetComponent<PlayerKeyboardInput>();
        // Destroy is deferred to the end of the frame, so the outgoing keyboard component still
        // exists for the rest of this frame.
        if (outgoingKb != null) Destroy(outgoingKb);

        // Add it to the new active player if not already present
        var incomingKb = incoming.GetComponent<PlayerKeyboardInput>();
        // An existing component on the incoming player keeps its own useWASD. Only a newly added
        // one gets this team's value.
        if (incomingKb == null)
        {
            var newKb = incoming.gameObject.AddComponent<PlayerKeyboardInput>();
            newKb.useWASD = useWASD;
        }

        // This runs after the index swap, so activeIndex now points at the incoming player.
        OnPlayerSwitch(players, activeIndex);
    }

    // Hands control to whoever got the ball unless they're already controlled.
    // For BOTH teams; team 2 only when it is human-driven.
    public void NotifyPossessionGained(PlayerController holder)
    {
        if (holder == null) return;
        if (GameManager.Instance != null && GameManager.Instance.IsInbounding) return;
        // Co-Op's team 1 is all-human — any ball pickup is a teammate you're driving.
        if (holder.TeamIndex == 1 && _team1Players != null && !Team1BothHuman)
        {
            // IndexOf gives -1 for a holder that isn't registered, and then nothing switches.
            int i = Array.IndexOf(_team1Players, holder);
            if (i < 0 || i == _team1ActiveIndex) return;
            SwitchTeam(_team1Players, ref _team1ActiveIndex, useWASD: true);
        }
        else if (holder.TeamIndex == 2 && _team2Players != null)
        {
            if (!Team2IsHuman) return; // VsCPU team 2 is always AI-driven
            int i = Array.IndexOf(_team2Players, holder);
            if (i < 0 || i == _team2ActiveIndex) return;
            SwitchTeam(_team2Players, ref _team2ActiveIndex, useWASD: false);
        }
    }

    public PlayerController GetActivePlayer() => _team1Players == null ? null : _team1Players[_team1ActiveIndex];
    public PlayerController GetActiveTeam2Player() => _team2Players == null ? null : _team2Players[_team2ActiveIndex];
    public PlayerController GetInactiveTeam2Player() => _team2Players == null || _team2Players.Length < 2 ? null : _team2Players[1 - _team2ActiveIndex];
    public PlayerController GetInactiveTeam1Player() => _team1Players == null || _team1Players.Length < 2 ? null : _team1Players[1 - _team1ActiveIndex];

    /// <summary>
    /// The new active player loses its AI. The other player gets its AI back with the Offense role,
    /// whatever role it had before.
    /// </summary>
    private void OnPlayerSwitch(PlayerController[] players, int activeIndex)
    {
        // The player that just became active shouldn't run its AI anymore.
        var activePlayer = players[activeIndex];
        var activeTeamAI = activePlayer.GetComponent<TeamAIController>();
        if (activeTeamAI != null) activeTeamAI.enabled = false;
        activePlayer.isAIControlled = false;

        var inactive = players[1 - activeIndex];

        // With an empty second slot, only the active player is updated.
        if (inactive == null) return;

        var teamAI = inactive.GetComponent<TeamAIController>();
        if (teamAI != null)
        {
            teamAI.role = TeamAIController.AIRole.Offense;
            teamAI.enabled = true;
        }
        inactive.isAIControlled = true;
    }
}
