using UnityEngine;

/// <summary>
/// Skin tones for the sprite-sheet shader (its _SkinVal, _SkinSat and _SkinHue properties,
/// set by SpriteSheetAnimator.SetSkinTone). Each player gets one from his team's nickname
/// and his slot, the same every game, and the two men of a team never share one.
/// </summary>
public static class SkinTone
{
    public struct Tone
    {
        public string name;
        public float value;       // lightness; 0.357 is the tone the sheets are painted in
        public float saturation;
        public float hue;         // 0-1 around the colour wheel

        public Tone(string name, float value, float saturation, float hue)
        {
            this.name = name;
            this.value = value;
            this.saturation = saturation;
            this.hue = hue;
        }
    }

    public static readonly Tone[] Tones =
    {
        new Tone("deep",   0.22f,  0.55f, 0.055f),
        new Tone("dark",   0.29f,  0.54f, 0.06f),
        new Tone("brown",  0.357f, 0.52f, 0.065f),
        new Tone("medium", 0.45f,  0.48f, 0.07f),
        new Tone("light",  0.58f,  0.42f, 0.075f),
    };

    /// <summary>Index into Tones for a team's player (playerIndexInTeam 0 or 1).</summary>
    public static int ForPlayer(string schoolNickname, int playerIndexInTeam)
    {
        // A fixed string hash (string.GetHashCode changes from run to run).
        int hash = 0;
        foreach (char c in schoolNickname ?? "")
            hash = (hash * 31 + c) & 0xFFFF;
        return (hash + playerIndexInTeam * 2) % Tones.Length;
    }
}
