// Stand-in for the Unity engine: the UI event system, holding the selection and the drag threshold.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Enabled instances are kept in a list whose first entry is current. SetSelectedGameObject
    /// does nothing here, while Unity's stores the selection and sends deselect and select events.
    /// </summary>
    public class EventSystem : MonoBehaviour
    {
        static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

        int m_DragThreshold = 10;


        public static EventSystem current
        {
            get
            {
                s_EventSystems.RemoveAll(e => e == null);
                return s_EventSystems.Count > 0 ? s_EventSystems[0] : null;
            }
            set
            {
                int index = s_EventSystems.IndexOf(value);
                if (index >= 0)
                {
                    s_EventSystems.RemoveAt(index);
                    s_EventSystems.Insert(0, value);
                }
            }
        }

        public int pixelDragThreshold
        {
            get { return m_DragThreshold; }
            set { m_DragThreshold = value; }
        }

        public void SetSelectedGameObject(GameObject selected)
        {
        }

        protected virtual void OnEnable()
        {
            if (!s_EventSystems.Contains(this))
                s_EventSystems.Add(this);
        }

        protected virtual void OnDisable()
        {
            s_EventSystems.Remove(this);
        }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }
}
