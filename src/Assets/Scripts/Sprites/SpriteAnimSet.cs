/*
 * Holds one character's sprite clips keyed by state name, along with the size data used to scale
 * the art. Get looks up one state, and GetFirst tries several in order, which gives fallbacks when
 * a character lacks a clip.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One character's full animation set: a clip per game state (idle, run,
/// shoot, dunk, stunned, …), each clip a list of sprites from one source.
/// </summary>
[CreateAssetMenu(fileName = "AnimSet", menuName = "HBCU Jam/Sprite Anim Set")]
public class SpriteAnimSet : ScriptableObject
{
    [System.Serializable]
    public class Clip
    {
        [Tooltip("Game state key: idle, run, dribble, run_dribble, shoot, dunk, jump, pass, steal, defend, celebrate, stunned")]
        public string state;
        public Sprite[] frames;
        [Tooltip("The art already shows the ball — hide the real ball while the player holds it.")]
        public bool drawsBall;
        /// <summary>
        /// Indexes into frames, and -1 disables the hold.
        /// </summary>
        [Tooltip("Shoot only: frame to hold on while the shot is still charging (-1 = none).")]
        public int holdFrame = -1;
        [Tooltip("Shoot clips: first frame with the ball gone from the hands. Once the shot is released the clip jumps here, so a quick release doesn't show a painted ball beside the real one (-1 = none).")]
        public int followThroughFrame = -1;
        [Tooltip("Dribble clips: frames where the painted ball hits the floor (plays the bounce sound).")]
        public int[] bounceFrames;
        public float fps = 10f;
        public bool loop = true;
    }

    [Tooltip("Height of the character from feet to top of head, in sprite pixels (measured on the first idle frame).")]
    public float characterHeightPx = 64f;
    public float pixelsPerUnit = 100f;
    [Tooltip("Drawn this much bigger than the standard player (a big man whose art can't be taller on the canvas).")]
    public float sizeMultiplier = 1f;
    public float skinMidVal = 0.45f;
    [Tooltip("Fingertips at the top of the tip-off jump, canvas pixels from the top-left (set by the importer).")]
    public Vector2 tipHandPx = new Vector2(136f, 36f);
    public List<Clip> clips = new List<Clip>();

    /// <summary>Character height in sprite pixels, scaled by sizeMultiplier.</summary>
    public float BodySize { get { return characterHeightPx * sizeMultiplier; } }

    /// <summary>
    /// Returns the first clip whose state matches exactly and that has at least one frame, and null
    /// otherwise. A duplicate state with no frames is skipped in favour of a later one that has
    /// frames.
    /// </summary>
    public Clip Get(string state)
    {
        for (int i = 0; i < clips.Count; i++)
        {
            var c = clips[i];
            if (c != null && c.state == state && c.frames != null && c.frames.Length > 0)
                return c;
        }
        return null;
    }

    /// <summary>
    /// Tries each state in the given order and returns the first usable clip.
    /// GetFirst("run_dribble", "run") returns the run clip when run_dribble is missing or empty,
    /// and null when neither exists.
    /// </summary>
    public Clip GetFirst(params string[] states)
    {
        for (int i = 0; i < states.Length; i++)
        {
            var c = Get(states[i]);
            if (c != null) return c;
        }
        return null;
    }
}
