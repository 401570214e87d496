// Stand-in for UnityEngine.EventSystems: the event system finds no UI under a pointer (there are no UI pixels here).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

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

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
        }
    }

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
