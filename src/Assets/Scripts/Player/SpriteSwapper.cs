using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Sets a player's body sprite from the team's art and resolves team logos.
/// Team nicknames map to the prefixes used in the sprite asset filenames.
/// </summary>
public class SpriteSwapper : MonoBehaviour
{
    [SerializeField] private SpriteRenderer bodyRenderer;

    /// <summary>
    /// Maps team nicknames to sprite name prefixes.
    /// Must match the sprite filenames in Sprites/ folder exactly.
    /// </summary>
    private static readonly Dictionary<string, string> NicknameToPrefix = new Dictionary<string, string>
    {
        { "Bison",       "Howard_Bison" },
        { "Rattlers",    "FAMU_Rattlers" },
        { "Pirates",     "Hampton_Pirates" },
        { "Aggies",      "NC_A&T_Aggies" },
        { "Bears",       "Morgan_State_Bears" },
        { "Hornets",     "Delaware_State_Hornets" },
        { "Panthers",    "Prairie_View_Panthers" },
        { "Maroon Tigers", "Morehouse_Maroon_Tigers" },
        { "Tigers",      "Grambling_Tigers" },
    };

    public void SwapTeamSprites(TeamData team, int playerSlot)
    {
        if (team == null || bodyRenderer == null) return;

        // Check inline sprite assignments first
        Sprite sprite = playerSlot == 1 ? team.player1Sprite : team.player2Sprite;

        // Fall back: load by generated naming convention
        if (sprite == null)
        {
            string prefix = ResolvePrefix(team.schoolNickname);
            // Any slot other than 1 reads player2Sprite inline, but the fallback file name uses
            // the slot number as given, e.g. "{prefix}_Player_2" under Resources/Sprites/Players.
            string spriteName = $"{prefix}_Player_{playerSlot}";
            sprite = Resources.Load<Sprite>($"Sprites/Players/{spriteName}");
        }

        if (sprite != null)
        {
            bodyRenderer.sprite = sprite;
            // White clears a team tint left by an earlier failed lookup.
            bodyRenderer.color = Color.white;
        }
        else
        {
            // Final fallback: tint with the team's color so the player is still distinguishable
            Debug.LogWarning($"SpriteSwapper: No sprite found for {team.schoolNickname} Player {playerSlot}. Using color tint.");
            bodyRenderer.color = team.primaryColor;
        }
    }

    /// <summary>
    /// Applies the team's visuals to this player; currently the body sprite.
    /// </summary>
    public void ApplyTeamVisuals(TeamData team, int playerSlot)
    {
        SwapTeamSprites(team, playerSlot);
    }

    public static Sprite LoadTeamLogo(TeamData team)
    {
        if (team == null) return null;

        // Lookup order is the badge, then the team's own logo, then a file named after teamName
        // with spaces removed ("A B" loads "AB_Logo"), then the nickname prefix. The first
        // non-null result wins.
        Sprite badge = SchoolNames.Badge(team);
        if (badge != null) return badge;
        if (team.teamLogo != null) return team.teamLogo;

        string name = team.teamName.Replace(" ", "");
        Sprite fromName = Resources.Load<Sprite>($"Sprites/UI/Logos/{name}_Logo");
        if (fromName != null) return fromName;

        // Fall back to the logo named after the resolved prefix.
        string prefix = ResolvePrefix(team.schoolNickname);
        // Null when no file matches; callers must handle it.
        return Resources.Load<Sprite>($"Sprites/UI/Logos/{prefix}_Logo");
    }

    /// <summary>
    /// Returns the player's sprite resolved the same way SwapTeamSprites does,
    /// so callers that need the sprite without assigning it to a renderer
    /// share one resolution order.
    /// </summary>
    public static Sprite LoadPlayerSprite(TeamData team, int playerSlot)
    {
        // Same order as SwapTeamSprites but with no tint fallback, so null means nothing was
        // found.
        if (team == null) return null;

        Sprite sprite = playerSlot == 1 ? team.player1Sprite : team.player2Sprite;
        if (sprite != null) return sprite;

        string prefix = ResolvePrefix(team.schoolNickname);
        return Resources.Load<Sprite>($"Sprites/Players/{prefix}_Player_{playerSlot}");
    }

    private static string ResolvePrefix(string nickname)
    {
        if (NicknameToPrefix.TryGetValue(nickname, out string prefix))
            return prefix;

        // Fall back to nickname itself as prefix (for new teams not in dictionary)
        return nickname;
    }
}
