// Stand-in for UnityEngine.EventSystems: the event system finds the UI under a pointer as Unity's GraphicRaycaster
// does on a screen space overlay canvas.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is ignored in this stub; Unity's BaseEventData keeps it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public class EventSystem : MonoBehaviour
    {
        private static List<EventSystem> sSystems = new List<EventSystem>();

        public static EventSystem current
        {
            get { return sSystems.Count > 0 ? sSystems[0] : null; }
        }

        protected virtual void OnEnable()
        {
            sSystems.Add(this);
        }

        protected virtual void OnDisable()
        {
            sSystems.Remove(this);
        }

        // The active Graphics with raycastTarget under the point, the one drawn last (later in the hierarchy) first.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (GameObject g in GameObject.s_Scene.ToArray())
            {
                if (!g.m_Destroyed && g.transform.m_Parent == null && g.activeInHierarchy && g.GetComponent<Canvas>() != null)
                {
                    Raycast(g.transform, eventData.position, raycastResults);
                }
            }
            raycastResults.Reverse();
        }

        // A scroll view shows (masks) its content within its own rectangle.
        static void Raycast(Transform t, Vector2 point, List<RaycastResult> results)
        {
            if (t.GetComponent<ScrollRect>() != null && !Holds(t, point))
            {
                return;
            }
            Graphic g = t.GetComponent<Graphic>();
            if (g != null && g.enabled && g.raycastTarget && Holds(t, point))
            {
                results.Add(new RaycastResult { gameObject = t.gameObject });
            }
            foreach (Transform c in t.m_Children)
            {
                if (c.gameObject.m_Active)
                {
                    Raycast(c, point, results);
                }
            }
        }

        static bool Holds(Transform t, Vector2 point)
        {
            Vector3 l = t.InverseTransformPoint(new Vector3(point.x, point.y, t.position.z));
            Rect r = ((RectTransform)t).rect;
            return l.x >= r.xMin && l.x < r.xMax && l.y >= r.yMin && l.y < r.yMax;
        }
    }

    /// <summary>
    /// This stub has only two of Unity's trigger types, with the same numbers Unity gives them.
    /// </summary>
    public enum EventTriggerType
    {
        PointerDown = 2,
        PointerUp = 3
    }

    // Runs its entries' callbacks for the pointer events it receives; prefabs fill the entries.
    public class EventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        [Serializable]
        public class Entry
        {
            /// <summary>
            /// This stub defaults to PointerDown; Unity's Entry defaults to PointerClick, which
            /// this stub does not define.
            /// </summary>
            public EventTriggerType eventID = EventTriggerType.PointerDown;
            public TriggerEvent callback = new TriggerEvent();
        }

        // The entries sit in an event-typed holder so that Instantiate, which copies events with their
        // listeners' targets remapped, gives a copy its own entries, as Unity's serialization does.
        private class EntryList : UnityEventBase
        {
            public List<Entry> entries = new List<Entry>();

            internal override UnityEventBase CloneForInstantiate(Func<Object, Object> remap)
            {
                EntryList lCopy = new EntryList();
                foreach (Entry lEntry in entries)
                {
                    lCopy.entries.Add(new Entry { eventID = lEntry.eventID, callback = (TriggerEvent)lEntry.callback.CloneForInstantiate(remap) });
                }
                return lCopy;
            }
        }

        private EntryList mTriggers = new EntryList();

        public List<Entry> triggers
        {
            get { return mTriggers.entries; }
        }

        private void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (Entry lEntry in triggers.ToArray())
            {
                if (lEntry.eventID == id)
                {
                    lEntry.callback.Invoke(eventData);
                }
            }
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            Execute(EventTriggerType.PointerDown, eventData);
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            Execute(EventTriggerType.PointerUp, eventData);
        }
    }
}
