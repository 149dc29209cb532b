// Stand-in for UnityEngine (Unity engine core): Time and Debug.
using System;

namespace UnityEngine
{
    public static class Time
    {
        internal static double _time, _unscaled, _fixedTime;
        internal static float _delta, _unscaledDelta;
        internal static bool _inFixed;
        static float s_timeScale = 1f, s_fixed = 0.02f;

        public static float time => (float)(_inFixed ? _fixedTime : _time);
        public static float deltaTime => _inFixed ? s_fixed : _delta;
        public static float unscaledTime => (float)_unscaled;
        public static float unscaledDeltaTime => _unscaledDelta;
        public static int frameCount { get; internal set; }
        public static float fixedDeltaTime { get => s_fixed; set => s_fixed = Math.Max(0.0001f, value); }
        public static float timeScale { get => s_timeScale; set => s_timeScale = Math.Max(0f, value); }

        internal static void Reset()
        {
            _time = _unscaled = _fixedTime = 0; _delta = _unscaledDelta = 0f; _inFixed = false;
            s_timeScale = 1f; s_fixed = 0.02f; frameCount = 0;
        }
    }

    public static class Debug
    {
        /// <summary>
        /// Line breaks become spaces, so each message fits on one console line, unlike Unity, which
        /// keeps multi-line messages.
        /// </summary>
        static string Line(object m) => (m?.ToString() ?? "Null").Replace("\r\n", " ").Replace('\n', ' ');
        public static void Log(object message) => Console.Out.WriteLine(Line(message));
        public static void LogWarning(object message) => Console.Out.WriteLine("[Warning] " + Line(message));
        public static void LogError(object message) => Console.Out.WriteLine("[Error] " + Line(message));
    }
}
