using UnityEngine;

/// <summary>
/// Builds a TeamData from one JSON team file (Resources/TeamData/*.json): the fallback
/// when the project holds no TeamData assets. The JSON carries TeamData's fields by name,
/// colours as {"r":..,"g":..,"b":..,"a":..}.
/// </summary>
public static class TeamDataLoader
{
    public static TeamData LoadFromJson(string json)
    {
        TeamData team = ScriptableObject.CreateInstance<TeamData>();
        JsonUtility.FromJsonOverwrite(json, team);
        team.name = team.schoolNickname;
        return team;
    }
}
