// Stand-in for UnityEngine (Unity engine core): Camera (every camera projects orthographically onto
// Screen.width x Screen.height, rotation ignored) and Animator (state only).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public Color backgroundColor { get; set; } = Color.black;
        public float nearClipPlane { get; } = 0.3f;
        public float aspect => Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;

        // The first enabled Camera on an active GameObject tagged "MainCamera", or null; a camera
        // counts from its activation on, so a parent's Awake already finds it.
        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsByType<Camera>(FindObjectsSortMode.None))
                    if (c.enabled && c.gameObject.activeInHierarchy && c.tag == "MainCamera") return c;
                return null;
            }
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            float h = orthographicSize, w = h * aspect;
            return new Vector3((position.x - c.x) / (2f * w) * Screen.width + Screen.width * 0.5f,
                               (position.y - c.y) / (2f * h) * Screen.height + Screen.height * 0.5f,
                               position.z - c.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            float h = orthographicSize, w = h * aspect;
            return new Vector3(c.x + (position.x - Screen.width * 0.5f) / Screen.width * 2f * w,
                               c.y + (position.y - Screen.height * 0.5f) / Screen.height * 2f * h,
                               c.z + position.z);
        }
    }

    public class Animator : Behaviour
    {
        readonly HashSet<int> _triggers = new HashSet<int>();

        // Stable FNV-1a hash of the name (the same name gives the same id in every run).
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char ch in name) h = (h ^ ch) * 16777619;
            return (int)h;
        }

        public void SetTrigger(int id) => _triggers.Add(id);
        public void ResetTrigger(int id) => _triggers.Remove(id);
    }
}
