using UnityEngine;

/// <summary>
/// The names and crests the screens show for a school. The real names are shown
/// (Active is false): Name is the team's own teamName, Short returns null so the scorebug
/// keeps GameHUD's abbreviations, and Badge returns null so the team's logo art is used.
/// Active would mean made-up mascot names and badges replace the real ones.
/// </summary>
public static class SchoolNames
{
    public static bool Active => false;

    public static string Name(TeamData team) => team.teamName;

    public static string Short(TeamData team) => null;

    public static Sprite Badge(TeamData team) => null;
}
