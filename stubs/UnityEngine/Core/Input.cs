// Stand-in for UnityEngine (Unity engine core): legacy Input (keys, mouse, touches), KeyCode, Touch.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        internal int _id; internal Vector2 _pos; internal TouchPhase _phase;
        public int fingerId => _id;
        public Vector2 position => _pos;
        public TouchPhase phase => _phase;
    }

    public static class Input
    {
        const int N = 512;
        internal static readonly bool[] _pending = new bool[N];
        static readonly bool[] s_cur = new bool[N], s_prev = new bool[N];
        internal static Vector2 _pendingMouse; internal static bool _pendingLeft;
        static Vector3 s_mouse; static bool s_left, s_leftPrev;
        internal static readonly SortedDictionary<int, (Vector2 pos, bool down)> _fingers = new SortedDictionary<int, (Vector2, bool)>();
        static readonly List<Touch> s_touches = new List<Touch>();

        static bool K(bool[] a, KeyCode k) => (int)k >= 0 && (int)k < N && a[(int)k];
        public static bool GetKey(KeyCode key) => K(s_cur, key);
        public static bool GetKeyDown(KeyCode key) => K(s_cur, key) && !K(s_prev, key);
        public static bool GetKeyUp(KeyCode key) => !K(s_cur, key) && K(s_prev, key);
        public static Vector3 mousePosition => s_mouse;
        /// <summary>
        /// Only button 0 is tracked in this stub, so buttons 1 and 2 always read false, while Unity
        /// also reports the right and middle buttons.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && s_left;
        public static bool GetMouseButtonDown(int button) => button == 0 && s_left && !s_leftPrev;
        public static bool GetMouseButtonUp(int button) => button == 0 && !s_left && s_leftPrev;
        public static bool touchSupported => EngineHost.MobilePlatform;
        public static int touchCount => s_touches.Count;
        public static Touch GetTouch(int index) => s_touches[index];

        // Engine loop: the state set by EngineHost since the last frame becomes this frame's state.
        internal static void NextFrame()
        {
            System.Array.Copy(s_cur, s_prev, N);
            System.Array.Copy(_pending, s_cur, N);
            s_leftPrev = s_left; s_left = _pendingLeft;
            s_mouse = new Vector3(_pendingMouse.x, _pendingMouse.y, 0f);
            var old = new Dictionary<int, Touch>();
            foreach (var t in s_touches) if (t._phase != TouchPhase.Ended && t._phase != TouchPhase.Canceled) old[t._id] = t;
            s_touches.Clear();
            var gone = new List<int>();
            foreach (var kv in _fingers)
            {
                bool had = old.TryGetValue(kv.Key, out var prev);
                TouchPhase ph;
                if (kv.Value.down) ph = !had ? TouchPhase.Began : (prev._pos.x == kv.Value.pos.x && prev._pos.y == kv.Value.pos.y ? TouchPhase.Stationary : TouchPhase.Moved);
                else { gone.Add(kv.Key); if (!had) continue; ph = TouchPhase.Ended; }
                s_touches.Add(new Touch { _id = kv.Key, _pos = kv.Value.pos, _phase = ph });
            }
            foreach (var id in gone) _fingers.Remove(id);
        }

        internal static void Reset()
        {
            System.Array.Clear(_pending, 0, N); System.Array.Clear(s_cur, 0, N); System.Array.Clear(s_prev, 0, N);
            _pendingMouse = default; _pendingLeft = s_left = s_leftPrev = false; s_mouse = default;
            _fingers.Clear(); s_touches.Clear();
        }
    }
}
