// Stand-in for Unity's EventSystems: pointer event data, EventTrigger, and the pointer that clicks and drags for the host.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position;
        public Vector2 delta;
        public Vector2 pressPosition;
        public RaycastResult pointerCurrentRaycast;
        public GameObject pointerPress;
    }

    public enum EventTriggerType
    {
        PointerDown = 2,
        PointerUp = 3,
        PointerClick = 4,
        Drag = 5,
        BeginDrag = 13,
        EndDrag = 14
    }

    public class EventTrigger : MonoBehaviour
    {
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> delegates = new List<Entry>();

        internal void Execute(EventTriggerType id, BaseEventData data)
        {
            for (int i = 0; delegates != null && i < delegates.Count; i++)
            {
                if (delegates[i].eventID == id && delegates[i].callback != null)
                {
                    delegates[i].callback.Invoke(data);
                }
            }
        }
    }

    // The host's pointer. Events go, as Unity's input module sends them, to the nearest object from the pointed one
    // upwards that handles them (EventTrigger: all; Selectable: down/up; Button: click; ScrollRect: drags).
    internal static class PointerInput
    {
        /// <summary>
        /// The given object gets the events even if another one covers it or nothing on it takes
        /// raycasts; Unity sends them to what the pointer's raycast hits first.
        /// </summary>
        internal static bool Click(GameObject go)
        {
            if (go == null || !go.activeInHierarchy || !GroupsAllow(go))
            {
                return false;
            }
            PointerEventData data = NewData(go);
            GameObject press = Target(go, EventTriggerType.PointerDown);
            GameObject click = Target(go, EventTriggerType.PointerClick);
            data.pointerPress = press != null ? press : click;
            Send(press, EventTriggerType.PointerDown, data);
            Send(data.pointerPress, EventTriggerType.PointerUp, data);
            if (click != null && data.pointerPress == click)
            {
                Send(click, EventTriggerType.PointerClick, data);
            }
            return true;
        }

        /// <summary>
        /// The whole drag happens at once, in one step of dy from the object's middle; in Unity a
        /// drag begins only once the pointer has passed the drag threshold, and it runs over
        /// several frames.
        /// </summary>
        internal static bool Drag(GameObject go, float dy)
        {
            GameObject target = go != null && go.activeInHierarchy ? Target(go, EventTriggerType.Drag) : null;
            if (target == null)
            {
                return false;
            }
            PointerEventData data = NewData(go);
            Send(target, EventTriggerType.BeginDrag, data);
            data.delta = new Vector2(0, dy);
            data.position = new Vector2(data.position.x, data.position.y + dy);
            Send(target, EventTriggerType.Drag, data);
            Send(target, EventTriggerType.EndDrag, data);
            return true;
        }

        // False when a CanvasGroup on the object or above it is not interactable.
        internal static bool GroupsAllow(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                CanvasGroup g = t.gameObject.GetComponent<CanvasGroup>();
                if (g != null && g.enabled && !g.interactable)
                {
                    return false;
                }
            }
            return true;
        }

        // The pointer stands on the middle of the object (screen pixels are the overlay canvas's world units).
        static PointerEventData NewData(GameObject go)
        {
            PointerEventData data = new PointerEventData();
            RectTransform r = go.transform as RectTransform;
            Vector3 p = go.transform.position;
            if (r != null)
            {
                Vector3[] c = new Vector3[4];
                r.GetWorldCorners(c);
                p = (c[0] + c[2]) * 0.5f;
            }
            data.position = new Vector2(p.x, p.y);
            data.pressPosition = data.position;
            data.pointerCurrentRaycast.gameObject = go;
            return data;
        }

        static bool Handles(Component c, EventTriggerType id)
        {
            Behaviour b = c as Behaviour;
            if (b == null || !b.enabled)
            {
                return false;
            }
            if (c is EventTrigger)
            {
                return true;
            }
            if (id == EventTriggerType.PointerClick)
            {
                return c is Button;
            }
            if (id == EventTriggerType.PointerDown || id == EventTriggerType.PointerUp)
            {
                return c is Selectable;
            }
            return c is ScrollRect;
        }

        static GameObject Target(GameObject go, EventTriggerType id)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                foreach (Component c in t.gameObject.GetComponents<Component>())
                {
                    if (Handles(c, id))
                    {
                        return t.gameObject;
                    }
                }
            }
            return null;
        }

        static void Send(GameObject target, EventTriggerType id, PointerEventData data)
        {
            if (target == null)
            {
                return;
            }
            foreach (Component c in target.GetComponents<Component>())
            {
                if (!Handles(c, id))
                {
                    continue;
                }
                try
                {
                    if (c is EventTrigger)
                    {
                        ((EventTrigger)c).Execute(id, data);
                    }
                    else if (c is Button && id == EventTriggerType.PointerClick)
                    {
                        ((Button)c).Press();
                    }
                    else if (c is ScrollRect && id == EventTriggerType.Drag)
                    {
                        ((ScrollRect)c).Scroll(data.delta.y);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
