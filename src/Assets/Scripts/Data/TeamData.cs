using UnityEngine;

/// <summary>
/// One school: its names, colours and logo, and its two players' names, sprites and
/// 0-10 stats. Loaded from Resources/TeamData (assets, or the JSON files through TeamDataLoader).
/// </summary>
[CreateAssetMenu(fileName = "TeamData", menuName = "HBCU Jam/Team Data")]
public class TeamData : ScriptableObject
{
    [Header("School")]
    public string teamName;
    [Tooltip("Key for sprites, AnimSets and fight songs, e.g. Bison.")]
    public string schoolNickname;
    public Color primaryColor = Color.white;
    public Color secondaryColor = Color.black;
    public Sprite teamLogo;

    [Header("Player 1 (stats 0-10)")]
    public string player1Name;
    public Sprite player1Sprite;
    public int player1Speed, player1Dunk, player1ThreePoint, player1Defense, player1Stamina;

    [Header("Player 2 (stats 0-10)")]
    public string player2Name;
    public Sprite player2Sprite;
    public int player2Speed, player2Dunk, player2ThreePoint, player2Defense, player2Stamina;
}
