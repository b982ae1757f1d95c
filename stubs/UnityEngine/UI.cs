// Stand-in for Unity's UI text and event system (UnityEngine.UI, UnityEngine.EventSystems): data only; the host answers whether the pointer is over UI.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    // A UI label: holds its text; nothing is drawn.
    public class Text : MonoBehaviour
    {
        public string text { get; set; }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        private static readonly List<EventSystem> enabledSystems = new List<EventSystem>();

        // The first enabled event system of the scene, or null.
        public static EventSystem current
        {
            get
            {
                enabledSystems.RemoveAll(e => e == null);
                foreach (EventSystem e in enabledSystems)
                {
                    if (e.isActiveAndEnabled)
                    {
                        return e;
                    }
                }
                return null;
            }
        }

        void OnEnable()
        {
            if (!enabledSystems.Contains(this))
            {
                enabledSystems.Add(this);
            }
        }

        void OnDisable()
        {
            enabledSystems.Remove(this);
        }

        // Whether the pointer is over a UI element (the host says so through Host.pointerOverUI).
        public bool IsPointerOverGameObject()
        {
            return Host.pointerOverUI;
        }

        public bool IsPointerOverGameObject(int pointerId)
        {
            return Host.pointerOverUI;
        }
    }
}
