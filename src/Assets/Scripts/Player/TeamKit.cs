using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The jersey a side wears. The home side wears its primary colour with secondary trim;
/// the away side does too unless its primary clashes with the home side's, and then it
/// wears the alternate jersey (secondary colour, primary trim). GetMaterial is the
/// palette-swap material that colours the sprite-sheet bodies and the team-select previews.
/// </summary>
public class TeamKit
{
    private const string KitShader = "HBCUJam/SpriteKit";
    private const float ClashDistance = 0.35f;   // RGB distance under which two jerseys read as one

    // One material per colour pair, shared by every body and preview that wears it.
    private static readonly Dictionary<long, Material> _materials = new Dictionary<long, Material>();

    /// <summary>True when this side wears its alternate jersey.</summary>
    public bool alternate;

    private Color _jersey;
    private Color _trim;

    public static TeamKit Home(TeamData team)
    {
        return new TeamKit { _jersey = team.primaryColor, _trim = team.secondaryColor };
    }

    public static TeamKit Away(TeamData team, TeamData opponent)
    {
        TeamKit kit = Home(team);
        if (opponent != null && Clash(team.primaryColor, opponent.primaryColor))
        {
            kit.alternate = true;
            kit._jersey = team.secondaryColor;
            kit._trim = team.primaryColor;
        }
        return kit;
    }

    private static bool Clash(Color a, Color b)
    {
        float dr = a.r - b.r, dg = a.g - b.g, db = a.b - b.b;
        return dr * dr + dg * dg + db * db < ClashDistance * ClashDistance;
    }

    /// <summary>The kit's recolouring material; null when the kit shader isn't in the build.</summary>
    public Material GetMaterial()
    {
        Color32 j = _jersey, t = _trim;
        long key = ((long)j.r << 40) | ((long)j.g << 32) | ((long)j.b << 24) | ((long)t.r << 16) | ((long)t.g << 8) | t.b;
        if (_materials.TryGetValue(key, out Material cached) && cached != null) return cached;

        Shader shader = Shader.Find(KitShader);
        if (shader == null) return null;
        var material = new Material(shader) { name = "Kit_" + key.ToString("X12") };
        material.SetColor("_JerseyColor", _jersey);
        material.SetColor("_TrimColor", _trim);
        _materials[key] = material;
        return material;
    }
}
