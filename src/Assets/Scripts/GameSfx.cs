using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Game sound effects — one clip per event, loaded from Resources/Audio/SFX.
/// </summary>
public static class GameSfx
{
    private static AudioSource _source;
    private static readonly Dictionary<string, AudioClip> _clips = new Dictionary<string, AudioClip>();

    public const string BallBounce   = "ball_bounce";
    public const string Swish        = "basket_swish";
    public const string DunkIn       = "dunk_in";
    public const string HeatingUp    = "heating_up";
    public const string HesOnFire    = "hes_on_fire";
    public const string Boomshaka    = "boomshaka";
    public const string RimMiss      = "rim_miss";
    public const string CrowdCheer   = "crowd_cheer";
    public const string Whistle      = "ref_whistle";
    public const string Buzzer       = "buzzer";
    public const string StealSwipe   = "steal_swipe";
    public const string StealGrunt   = "steal_grunt";

    public static void Play(string name, float volume = 1f)
    {
        if (!_clips.TryGetValue(name, out var clip))
        {
            clip = Resources.Load<AudioClip>("Audio/SFX/" + name);
            if (clip == null) Debug.LogWarning("[GameSfx] Missing clip Resources/Audio/SFX/" + name);
            _clips[name] = clip;
        }
        if (clip == null) return;

        if (_source == null)
        {
            var go = new GameObject("GameSfx");
            Object.DontDestroyOnLoad(go);
            _source = go.AddComponent<AudioSource>();
            _source.playOnAwake  = false;
            _source.spatialBlend = 0f;          // 2D — no distance rolloff
        }
        _source.PlayOneShot(clip, volume * GameSession.SFXVolume);

        // The hype calls end in a crowd roar — give that tail room to ring
        // instead of stepping on it with the next announcer line.
        if (name == HeatingUp || name == HesOnFire || name == Boomshaka)
            _lastCall = Time.time;
    }

    // ---- Announcer ------------------------------------------------

    public static readonly string[] CallThree    = { "ann_long_range", "ann_bullseye" };
    public static readonly string[] CallLayup    = { "ann_finger_roll", "ann_hole" };
    public static readonly string[] CallDunk     = { "ann_boom3", "ann_blast" };
    public static readonly string[] CallMiss     = { "ann_no_good" };
    public static readonly string[] CallMissThree = { "ann_wild_shot", "ann_not_close", "ann_no_mans_land", "ann_airball" };
    public static readonly string[] CallBlock    = { "ann_rejected", "ann_get_that_outta_here" };
    public static readonly string[] CallSteal    = { "ann_swipes2" };
    public static readonly string[] CallStolenFromYou = { "ann_ut_oh" };

    /// <summary>Time of the last call; new calls are refused within CallGap of it.</summary>
    static float _lastCall = -10f;

    /// <summary>
    /// Fire a call — one at random from the group. Calls are capped to one
    /// every 2s; unless always=true, a call also only goes off 65% of the time.
    /// </summary>
    public static void Announce(string[] lines, bool always = false)
    {
        if (lines == null || lines.Length == 0 || Time.time - _lastCall < CallGap) return;
        if (!always && Random.value > CallChance) return;
        _lastCall = Time.time;
        string line = lines[Random.Range(0, lines.Length)];
        Debug.Log("[Announcer] " + line);
        Play(line);
    }

    private const float CallChance = 0.65f;
    private const float CallGap    = 2f;
}
