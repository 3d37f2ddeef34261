// Stand-in for the Unity engine's event system (UnityEngine.EventSystems): pointer event data, handler interfaces,
// EventTrigger entries, and the stand-in-only EventSystem.SimulateDrag/SimulateClick through which the host and the
// tests play a finger on an object (refused when the object is inactive or a CanvasGroup stops raycasts).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is discarded, unlike Unity's BaseEventData, which keeps it;
        /// pointer data here also lacks Unity's button, pointer id and raycast fields.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position, pressPosition, delta;
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    /// <summary>
    /// Only four of Unity's trigger types exist, with Unity's numbers, so EventTrigger here handles
    /// click and drag but no enter, exit, down, up, drop, scroll or selection events.
    /// </summary>
    public enum EventTriggerType { PointerClick = 4, Drag = 5, BeginDrag = 13, EndDrag = 14 }

    public class EventTrigger : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        void Execute(EventTriggerType id, BaseEventData eventData)
        {
            for (int i = 0; i < triggers.Count; i++)
                if (triggers[i].eventID == id && triggers[i].callback != null)
                    triggers[i].callback.Invoke(eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData) { Execute(EventTriggerType.PointerClick, eventData); }
        public virtual void OnBeginDrag(PointerEventData eventData) { Execute(EventTriggerType.BeginDrag, eventData); }
        public virtual void OnDrag(PointerEventData eventData) { Execute(EventTriggerType.Drag, eventData); }
        public virtual void OnEndDrag(PointerEventData eventData) { Execute(EventTriggerType.EndDrag, eventData); }
    }

    public class EventSystem : UIBehaviour
    {
        /// <summary>
        /// SimulateDrag does not read this and sends OnBeginDrag at once; Unity begins a drag only
        /// after the pointer moves past this threshold.
        /// </summary>
        public int pixelDragThreshold = 10;

        static bool Live(Component c)
        {
            return !(c is Behaviour) || ((Behaviour)c).isActiveAndEnabled;
        }

        static GameObject Handler<T>(GameObject go)
        {
            if (go == null || !go.activeInHierarchy || !CanvasGroup.Allows(go.transform, true))
                return null;
            for (Transform t = go.transform; t != null; t = t.parent)
                foreach (Component c in t.GetComponents<Component>())
                    if (c is T && Live(c))
                        return t.gameObject;
            return null;
        }

        static void Send<T>(GameObject go, PointerEventData e, Action<T, PointerEventData> call)
        {
            foreach (Component c in go.GetComponents<Component>())
                if (c is T && Live(c))
                    call((T)(object)c, e);
        }

        static PointerEventData Press()
        {
            PointerEventData e = new PointerEventData(null);
            e.position = e.pressPosition = new Vector2(Screen.width / 2f, Screen.height / 2f);
            return e;
        }

        public static bool SimulateDrag(GameObject target, Vector2 delta, int steps)
        {
            GameObject h = Handler<IDragHandler>(target);
            if (h == null)
                return false;
            PointerEventData e = Press();
            Input.SetMouse(e.position, true);
            Send<IBeginDragHandler>(h, e, (x, d) => x.OnBeginDrag(d));
            for (int i = 0; i < steps; i++)
            {
                e.delta = delta / steps;
                e.position += e.delta;
                Input.SetMouse(e.position, true);
                Send<IDragHandler>(h, e, (x, d) => x.OnDrag(d));
            }
            Input.SetMouse(e.position, false);
            Send<IEndDragHandler>(h, e, (x, d) => x.OnEndDrag(d));
            return true;
        }

        public static bool SimulateClick(GameObject target)
        {
            GameObject h = Handler<IPointerClickHandler>(target);
            if (h == null)
                return false;
            Send<IPointerClickHandler>(h, Press(), (x, d) => x.OnPointerClick(d));
            return true;
        }
    }
}
