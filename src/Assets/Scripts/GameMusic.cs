using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Background music for a whole game: shuffled, no repeats until every song has played.
/// Songs live in Resources/Audio/Music; the next one starts when a track ends.
/// </summary>
public class GameMusic : MonoBehaviour
{
    public static GameMusic Instance
    {
        get
        {
            if (_instance == null)
            {
                var go = new GameObject("GameMusic");
                _instance = go.AddComponent<GameMusic>();
            }
            return _instance;
        }
    }
    private static GameMusic _instance;

    private const float BaseVolume = 0.45f;
    private const float FadeTime   = 1.5f;

    private AudioSource _source;
    private AudioClip[] _tracks;
    private readonly List<AudioClip> _unplayed = new List<AudioClip>();
    private Coroutine _fade;
    private bool _playing;
    private float _lastTime;

    /// <summary>Title of the track currently queued, for UI.</summary>
    public string CurrentTrack =>
        _source != null && _source.clip != null ? _source.clip.name : "";

    public int TrackCount => _tracks == null ? 0 : _tracks.Length;

    public int CurrentIndex =>
        _source != null && _source.clip != null ? System.Array.IndexOf(_tracks, _source.clip) : -1;

    public string TrackName(int i)
    {
        if (i < 0 || i >= TrackCount) return "";
        return _tracks[i].name.Replace('_', ' ').Replace('-', ' ').ToUpperInvariant();
    }

    /// <summary>Queue a specific song, then resume shuffle from what remains.</summary>
    public void PlayTrack(int i)
    {
        if (i < 0 || i >= TrackCount) return;
        // Remove the pick from the unplayed pool so we don't hear it twice.
        _unplayed.Remove(_tracks[i]);
        Play(_tracks[i]);
    }

    void Awake()
    {
        _source             = gameObject.AddComponent<AudioSource>();
        _source.playOnAwake = false;
        _source.loop        = false;
        _source.spatialBlend = 0f;          // 2D — no distance rolloff

        _tracks = Resources.LoadAll<AudioClip>("Audio/Music");
        if (_tracks.Length == 0)
            Debug.LogWarning("[GameMusic] No songs in Resources/Audio/Music");
    }

    void OnDestroy()
    {
        if (_instance == this) _instance = null;
    }

    /// <summary>Start (or continue) the game music. Shuffle starts fresh at the first quarter.</summary>
    public void PlayQuarter(int quarter)
    {
        if (quarter <= 1) _unplayed.Clear();    // fresh cycle for the game
        _playing = true;
        PlayNext();
    }

    /// <summary>Skip to the next shuffled song while music is on.</summary>
    public void NextTrack()
    {
        if (_playing) PlayNext();
    }

    public void StopQuarter()
    {
        _playing = false;
        if (_fade != null) StopCoroutine(_fade);
        _fade = StartCoroutine(FadeOut());
    }

    void Update()
    {
        if (_source.isPlaying)
        {
            _lastTime = _source.time;
            return;
        }

        // Track ended naturally — fire the next one unless we were told to stop.
        if (_playing && _fade == null
            && _source.clip != null && _lastTime >= _source.clip.length - FadeTime)
            PlayNext();
    }

    private void PlayNext()
    {
        if (_tracks.Length == 0) return;

        if (_unplayed.Count == 0)
        {
            _unplayed.AddRange(_tracks);
            // Don't open the next cycle on the song we just finished.
            if (_unplayed.Count > 1) _unplayed.Remove(_source.clip);
        }

        AudioClip next = _unplayed[Random.Range(0, _unplayed.Count)];
        _unplayed.Remove(next);
        Play(next);
    }

    private void Play(AudioClip clip)
    {
        if (_fade != null) StopCoroutine(_fade);
        _fade = null;

        _source.clip   = clip;
        _source.volume = BaseVolume * GameSession.MusicVolume;
        _source.Play();
        _lastTime = 0f;
        Debug.Log("[GameMusic] Now playing: " + clip.name);
    }

    private IEnumerator FadeOut()
    {
        float start = _source.volume;
        for (float t = 0f; t < FadeTime; t += Time.unscaledDeltaTime)
        {
            _source.volume = Mathf.Lerp(start, 0f, t / FadeTime);
            yield return null;
        }
        _source.Stop();
        _fade = null;
    }
}
