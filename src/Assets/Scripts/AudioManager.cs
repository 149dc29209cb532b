using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Scene-persistent singleton. Music alternates between two sources so a crossfade can run the
/// outgoing and incoming songs at once.
/// </summary>
public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance;

    [Header("Audio Mixer")]
    [SerializeField] private AudioMixer masterMixer;
    [SerializeField] private string masterVolumeParam = "MasterVolume";
    [SerializeField] private string musicVolumeParam = "MusicVolume";
    [SerializeField] private string sfxVolumeParam = "SFXVolume";

    [Header("Music Sources (two for crossfade)")]
    [SerializeField] private AudioSource musicSourceA;
    [SerializeField] private AudioSource musicSourceB;
    [Header("Crossfade")]
    [SerializeField] private float crossfadeDuration = 1.5f;
    private bool _musicSourceAActive = true;

    [Header("Heat Mode Layer")]
    [SerializeField] private AudioSource heatModeSource;
    [SerializeField] private AudioClip heatModeBeat;

    [Header("Band Boost Sting")]
    [SerializeField] private AudioSource bandBoostSource;
    [SerializeField] private AudioClip bandBoostSting;

    [Header("Main Menu Music")]
    [SerializeField] private AudioClip mainMenuMusic;

    [Header("SFX Source")]
    [SerializeField] private AudioSource sfxSource;

    [Header("Announcer Source")]
    [SerializeField] private AudioSource announcerSource;

    // ---------------------------------------------------------------
    // Fight Song Entry — inspector shows Name + Clip, one clean row
    // ---------------------------------------------------------------
    [System.Serializable]
    public struct FightSongEntry
    {
        public string     teamNickname;
        public AudioClip  clip;
    }

    // ---------------------------------------------------------------
    // SFX Entry — inspector shows Name + Clip, one clean row
    // ---------------------------------------------------------------
    [System.Serializable]
    public struct SFXEntry
    {
        public string     name;
        public AudioClip  clip;
    }

    [System.Serializable]
    public struct AnnouncerEntry
    {
        public string     name;
        public AudioClip  clip;
    }

    [Header("Fight Songs (assign per team — key = TeamData.schoolNickname)")]
    [SerializeField] private FightSongEntry[] fightSongs;

    [Header("SFX Clips")]
    [SerializeField] private SFXEntry[] sfxClips;

    [Header("Announcer Clips")]
    [SerializeField] private AnnouncerEntry[] announcerClips;

    // Runtime dictionaries — built from arrays in Awake
    private Dictionary<string, AudioClip> _fightSongMap;
    private Dictionary<string, AudioClip> _sfxMap;
    private Dictionary<string, AudioClip> _announcerMap;
    private Coroutine _crossfadeCoroutine;

    // ===============================================================
    // LIFECYCLE
    // ===============================================================

    void Awake()
    {
        // The first instance wins. A later copy destroys its whole GameObject, so the running
        // music and volume state carry across scene loads.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        // Stop ALL AudioSources on this GameObject immediately.
        var existingSources = GetComponents<AudioSource>();
        // Silences any source flagged playOnAwake before it is reused below, so nothing plays
        // ahead of the manager.
        foreach (var src in existingSources)
        {
            src.Stop();
            src.playOnAwake = false;
        }

        // Assign multiple music sources from existing AudioSources if not manually assigned
        if (existingSources.Length >= 1 && musicSourceA == null) musicSourceA = existingSources[0];
        if (existingSources.Length >= 2 && musicSourceB == null) musicSourceB = existingSources[1];

        // If we still don't have enough music sources, add them now
        if (musicSourceA == null) { musicSourceA = gameObject.AddComponent<AudioSource>(); musicSourceA.playOnAwake = false; }
        if (musicSourceB == null) { musicSourceB = gameObject.AddComponent<AudioSource>(); musicSourceB.playOnAwake = false; }

        // SFX and announcer sources still need to be on the same object
        if (sfxSource == null)      { sfxSource      = gameObject.AddComponent<AudioSource>(); sfxSource.playOnAwake  = false; sfxSource.spatialBlend  = 0f; }
        if (announcerSource == null){ announcerSource = gameObject.AddComponent<AudioSource>(); announcerSource.playOnAwake = false; announcerSource.spatialBlend = 0f; }


        // Confirm critical settings on both music sources
        musicSourceA.loop         = true;
        musicSourceA.playOnAwake  = false;
        musicSourceA.spatialBlend = 0f;   // 2D — no distance attenuation
        // Both start silent. The first crossfade therefore fades the active source out from 0 and
        // ramps the incoming one up from 0.
        musicSourceA.volume       = 0f;

        musicSourceB.loop         = true;
        musicSourceB.playOnAwake  = false;
        musicSourceB.spatialBlend = 0f;
        musicSourceB.volume       = 0f;

        // The lookup maps are null until this runs, and every Play method reads them.
        BuildLookups();
        ApplyVolumeSettings();
    }

    // ===============================================================
    // LOOKUP BUILDING
    // Converts inspector arrays into fast dictionaries.
    // Called once in Awake — never every frame.
    // ===============================================================

    private void BuildLookups()
    {
        // Entries with an empty key or a null clip are skipped. On a duplicate key the later entry
        // wins. Keys match case-sensitively.
        _fightSongMap = new Dictionary<string, AudioClip>();
        if (fightSongs != null)
        {
            foreach (var entry in fightSongs)
            {
                if (!string.IsNullOrEmpty(entry.teamNickname) && entry.clip != null)
                    _fightSongMap[entry.teamNickname] = entry.clip;
            }
        }

        _sfxMap = new Dictionary<string, AudioClip>();
        if (sfxClips != null)
        {
            foreach (var entry in sfxClips)
            {
                if (!string.IsNullOrEmpty(entry.name) && entry.clip != null)
                    _sfxMap[entry.name] = entry.clip;
            }
        }

        _announcerMap = new Dictionary<string, AudioClip>();
        if (announcerClips != null)
        {
            foreach (var entry in announcerClips)
            {
                if (!string.IsNullOrEmpty(entry.name) && entry.clip != null)
                    _announcerMap[entry.name] = entry.clip;
            }
        }
    }

    // ===============================================================
    // VOLUME SETTINGS
    // ===============================================================

    private void ApplyVolumeSettings()
    {
        SetMusicVolume(GameSession.MusicVolume);
        SetSFXVolume(GameSession.SFXVolume);
    }

    public void SetMusicVolume(float vol01)
    {
        // Stored even without a mixer, so the value survives until a mixer is applied.
        GameSession.MusicVolume = vol01;
        if (masterMixer != null)
            masterMixer.SetFloat(musicVolumeParam, LinearToDecibel(vol01));
    }

    public void SetSFXVolume(float vol01)
    {
        GameSession.SFXVolume = vol01;
        if (masterMixer != null)
            masterMixer.SetFloat(sfxVolumeParam, LinearToDecibel(vol01));
    }

    /// <summary>
    /// 0.5 gives about -6 dB and 1 gives 0 dB. 0.001 gives -60 dB, and anything at or below that
    /// drops straight to -80. Values above 1 give positive gain, for example 2 gives about +6 dB.
    /// </summary>
    private float LinearToDecibel(float linear)
    {
        // -80 dB = silence, 0 dB = unity gain
        // The threshold avoids log(0) = -Infinity, which breaks the mixer
        return linear > 0.001f ? 20f * Mathf.Log10(linear) : -80f;
    }

    // ===============================================================
    // MUSIC — FIGHT SONGS
    // ===============================================================

    public void PlayFightSong(TeamData team)
    {
        if (team == null) return;
        // The nickname must equal a fightSongs key exactly. With no match the current music keeps
        // playing.
        if (_fightSongMap.TryGetValue(team.schoolNickname, out var clip))
            CrossfadeTo(clip);
    }

    public void StopMusic()
    {
        if (_crossfadeCoroutine != null) StopCoroutine(_crossfadeCoroutine);
        InactiveMusicSource().Stop(); // the outgoing song of a crossfade cut short
        // Fades from the active source's current volume. The active flag is left unchanged.
        _crossfadeCoroutine = StartCoroutine(FadeOut(ActiveMusicSource(), crossfadeDuration));
    }

    // ===============================================================
    // CROSSFADE
    // Fades out current song, fades in new song simultaneously.
    // No silence between songs. Controlled by Inspector crossfadeDuration.
    // ===============================================================

    private void CrossfadeTo(AudioClip clip)
    {
        // An interrupted fade leaves both sources at partial volume. The new fade starts from
        // fadeOut's current level, and fadeIn is restarted from the top of its new clip.
        if (_crossfadeCoroutine != null)
            StopCoroutine(_crossfadeCoroutine);

        AudioSource fadeOut = ActiveMusicSource();
        AudioSource fadeIn  = InactiveMusicSource();

        // Set up the incoming song before starting the fade
        fadeIn.clip = clip;
        fadeIn.loop = true;
        // StartCoroutine runs the body up to its first yield at once, so fadeIn is muted in the
        // same frame it starts.
        fadeIn.Play();

        _crossfadeCoroutine = StartCoroutine(CrossfadeCoroutine(fadeOut, fadeIn));

        // Swap which source is active
        _musicSourceAActive = !_musicSourceAActive;
    }

    private IEnumerator CrossfadeCoroutine(AudioSource fadeOut, AudioSource fadeIn)
    {
        float t          = 0f;
        float startVol   = fadeOut.volume;
        fadeIn.volume    = 0f;

        // Unscaled time keeps fades running while timeScale is 0. Lerp clamps an overshooting
        // blend. A duration of 0 or less skips the loop and cuts instantly.
        while (t < crossfadeDuration)
        {
            t += Time.unscaledDeltaTime;
            float blend = t / crossfadeDuration;
            fadeOut.volume = Mathf.Lerp(startVol, 0f, blend);
            fadeIn.volume  = Mathf.Lerp(0f,       1f, blend);
            yield return null;
        }

        fadeOut.Stop();
        // Reset so the next time this source becomes fadeIn it is set explicitly. A stopped source
        // at 1 is inaudible.
        fadeOut.volume = 1f;
        fadeIn.volume  = 1f;
    }

    private IEnumerator FadeOut(AudioSource source, float duration)
    {
        float startVol = source.volume;
        float t        = 0f;
        while (t < duration)
        {
            t += Time.unscaledDeltaTime;
            source.volume = Mathf.Lerp(startVol, 0f, t / duration);
            yield return null;
        }
        source.Stop();
        // StartHeatModeMusic and CrossfadeCoroutine zero the volume before reuse, so leaving it at
        // 1 here is harmless.
        source.volume = 1f;
    }

    private AudioSource ActiveMusicSource()  => _musicSourceAActive ? musicSourceA : musicSourceB;
    private AudioSource InactiveMusicSource() => _musicSourceAActive ? musicSourceB : musicSourceA;

    // ===============================================================
    // MUSIC — MAIN MENU
    // Plays the main menu beat, loops until fight music takes over
    // ===============================================================

    public void PlayMainMenuMusic()
    {
        // Already playing this exact clip — don't restart or touch volume
        if (musicSourceA != null && musicSourceA.clip == mainMenuMusic && musicSourceA.isPlaying)
            return;

        // Stop whatever else is playing first; the menu music plays on A
        if (_crossfadeCoroutine != null) StopCoroutine(_crossfadeCoroutine);
        // Makes A the source the next crossfade fades out.
        _musicSourceAActive = true;
        if (musicSourceA != null) musicSourceA.Stop();
        if (musicSourceB != null) musicSourceB.Stop();

        if (mainMenuMusic != null && musicSourceA != null)
        {
            musicSourceA.clip   = mainMenuMusic;
            musicSourceA.loop   = true;
            musicSourceA.volume = 0f;
            musicSourceA.Play();
            // Gentle fade in over 2 seconds on first play
            StartCoroutine(FadeInMenu(musicSourceA, 0.75f, 2f));
        }
    }

    // Returns true if main menu music is already playing
    public bool IsMainMenuMusicPlaying()
    {
        // A time above 0 also counts a paused menu clip as playing.
        return mainMenuMusic != null
            && musicSourceA != null
            && musicSourceA.clip == mainMenuMusic
            && (musicSourceA.isPlaying || musicSourceA.time > 0f);
    }

    // True if either music source is playing
    public bool IsMusicPlaying()
    {
        return (musicSourceA != null && musicSourceA.isPlaying)
            || (musicSourceB != null && musicSourceB.isPlaying);
    }

    /// <summary>
    /// Uses scaled time, so this fade stalls while timeScale is 0.
    /// </summary>
    private IEnumerator FadeInMenu(AudioSource source, float targetVolume, float duration)
    {
        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            source.volume = Mathf.Lerp(0f, targetVolume, elapsed / duration);
            yield return null;
        }
        source.volume = targetVolume;
    }

    // Fade out the menu music — no hard cut
    public Coroutine FadeOutMusic(float duration = 0.5f)
    {
        // The returned Coroutine lets a caller yield until the fade finishes.
        return StartCoroutine(FadeOutMenu(duration));
    }

    private IEnumerator FadeOutMenu(float duration)
    {
        // Fade the menu music source
        var active = musicSourceA;

        // Always fades A, whichever source is active. Volume stays at 0 after Stop; every start
        // path sets it again.
        if (active == null) yield break;

        float startVolume = active.volume;
        float elapsed     = 0f;

        while (elapsed < duration)
        {
            elapsed         += Time.deltaTime;
            active.volume    = Mathf.Lerp(startVolume, 0f, elapsed / duration);
            yield return null;
        }

        active.Stop();
    }

    // ===============================================================
    // SFX — ONE-SHOTS
    // Non-positional — 2D sound. Does not attenuate by distance.
    // Pass the clip name as defined in sfxClips.
    // ===============================================================

    public void PlaySFX(string clipName)
    {
        if (sfxSource == null) return;
        // Unknown names are ignored. PlayOneShot lets repeated effects overlap.
        if (_sfxMap.TryGetValue(clipName, out var clip))
            sfxSource.PlayOneShot(clip);
    }

    public void PlayAnnouncer(string clipName)
    {
        if (announcerSource == null) return;
        if (announcerSource.isPlaying) return; // never interrupt mid-call
        // A call that arrives while a clip is playing is dropped, not queued.
        if (_announcerMap.TryGetValue(clipName, out var clip))
            announcerSource.PlayOneShot(clip);
    }

    // ===============================================================
    // HEAT MODE MUSIC
    // Layered synth added on top of current fight song.
    // Does not crossfade — just fades in over half a second.
    // ===============================================================

    public void StartHeatModeMusic()
    {
        if (heatModeSource == null || heatModeBeat == null) return;
        if (heatModeSource.isPlaying) return;

        heatModeSource.clip   = heatModeBeat;
        heatModeSource.loop   = true;
        heatModeSource.volume = 0f;
        heatModeSource.Play();
        // The last step has t at or past the duration, and Lerp clamps, so the layer settles at
        // exactly 0.7.
        StartCoroutine(FadeIn(heatModeSource, 0.5f));
    }

    public void StopHeatModeMusic()
    {
        if (heatModeSource == null || !heatModeSource.isPlaying) return;
        StartCoroutine(FadeOut(heatModeSource, 0.5f));
    }

    private IEnumerator FadeIn(AudioSource source, float duration)
    {
        float t = 0f;
        while (t < duration)
        {
            t += Time.unscaledDeltaTime;
            source.volume = Mathf.Lerp(0f, 0.7f, t / duration);
            yield return null;
        }
    }

    // ===============================================================
    // BAND BOOST STING
    // One-shot dramatic sting on top of current music.
    // ===============================================================

    public void PlayBandBoost()
    {
        if (bandBoostSource == null || bandBoostSting == null) return;
        // PlayOneShot layers a repeated sting over one still sounding.
        bandBoostSource.PlayOneShot(bandBoostSting);
    }
}
