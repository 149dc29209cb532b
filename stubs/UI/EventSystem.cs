// Stand-in for uGUI (com.unity.ugui), namespace UnityEngine.EventSystems: EventSystem
// (selection state only; no pointer or navigation events are sent).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        static readonly List<EventSystem> s_enabled = new List<EventSystem>();

        // The first enabled EventSystem.
        public static EventSystem current
        {
            get
            {
                s_enabled.RemoveAll(e => e == null);
                return s_enabled.Count > 0 ? s_enabled[0] : null;
            }
        }

        public GameObject currentSelectedGameObject { get; private set; }
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        void OnEnable() { if (!s_enabled.Contains(this)) s_enabled.Add(this); }
        void OnDisable() => s_enabled.Remove(this);
    }
}
