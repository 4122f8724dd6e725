// Stand-in for Unity's UnityEngine.EventSystems: EventSystem (current, pixelDragThreshold, RaycastAll over UI graphics), pointer event data, handler interfaces and ExecuteEvents; no input module runs, the host delivers pointer events.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system passed in is dropped, whereas Unity's BaseEventData keeps it for
        /// members such as selectedObject and currentInputModule, which this stub does not have.
        /// </summary>
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }
        /// <summary>
        /// There is no setter, so the button always stays Left (0); Unity's PointerEventData lets
        /// the input module or a caller set it.
        /// </summary>
        public InputButton button { get; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class EventSystem : MonoBehaviour
    {
        private static readonly List<EventSystem> _systems = new List<EventSystem>();

        public static EventSystem current
        {
            get
            {
                _systems.RemoveAll(system => system == null);
                return _systems.Count > 0 ? _systems[0] : null;
            }
        }

        /// <summary>
        /// Fixed at 10 here; in Unity 10 is only the default and the property can be set.
        /// </summary>
        public int pixelDragThreshold { get; } = 10;

        private void OnEnable()
        {
            _systems.Add(this);
        }

        private void OnDisable()
        {
            _systems.Remove(this);
        }

        // Active, enabled raycast-target graphics on an enabled canvas whose rect holds the point,
        // topmost first: higher canvas sorting order, then later in the scene's depth-first draw
        // order (the order FindObjectsByType walks the hierarchy in).
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var hits = new List<(Graphic graphic, int order, int depth)>();
            // Every Graphic on any enabled canvas is tested, with no camera, whereas Unity's
            // RaycastAll asks only the registered raycasters, so a canvas without a
            // GraphicRaycaster gets no hits there and physics raycasters add 3D and 2D hits.
            Graphic[] graphics = FindObjectsByType<Graphic>(FindObjectsSortMode.None);
            for (int i = 0; i < graphics.Length; i++)
            {
                Graphic graphic = graphics[i];
                if (!graphic.isActiveAndEnabled || !graphic.raycastTarget)
                {
                    continue;
                }
                Canvas canvas = graphic.GetComponentInParent<Canvas>();
                if (canvas == null || !canvas.isActiveAndEnabled || !graphic.Raycast(eventData.position, null))
                {
                    continue;
                }
                hits.Add((graphic, SortingOrder(graphic.transform), i));
            }
            hits.Sort((a, b) => a.order != b.order ? b.order.CompareTo(a.order) : b.depth.CompareTo(a.depth));
            for (int i = 0; i < hits.Count; i++)
            {
                raycastResults.Add(new RaycastResult { gameObject = hits[i].graphic.gameObject });
            }
        }

        // The nearest canvas with override sorting decides, else the root canvas.
        private static int SortingOrder(Transform t)
        {
            Canvas root = null;
            for (; t != null; t = t.parent)
            {
                Canvas canvas = t.GetComponent<Canvas>();
                if (canvas == null)
                {
                    continue;
                }
                if (canvas.overrideSorting)
                {
                    return canvas.sortingOrder;
                }
                root = canvas;
            }
            return root != null ? root.sortingOrder : 0;
        }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } =
            (handler, data) => handler.OnPointerEnter(ValidateEventData<PointerEventData>(data));

        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } =
            (handler, data) => handler.OnPointerExit(ValidateEventData<PointerEventData>(data));

        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } =
            (handler, data) => handler.OnPointerDown(ValidateEventData<PointerEventData>(data));

        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } =
            (handler, data) => handler.OnPointerUp(ValidateEventData<PointerEventData>(data));

        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } =
            (handler, data) => handler.OnPointerClick(ValidateEventData<PointerEventData>(data));

        public static T ValidateEventData<T>(BaseEventData data) where T : class
        {
            if (data is not T result)
            {
                throw new ArgumentException($"Invalid type: {data?.GetType()} passed to event expecting {typeof(T)}");
            }
            return result;
        }

        // Calls the functor on every active and enabled component of target that implements T;
        // an exception in one handler is logged and the others still run.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            List<T> handlers = GetHandlers<T>(target);
            foreach (T handler in handlers)
            {
                try
                {
                    functor(handler, eventData);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return handlers.Count > 0;
        }

        // Executes on the first object from root up the parent chain that handles T; returns it.
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
            {
                if (Execute(t.gameObject, eventData, callbackFunction))
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        private static List<T> GetHandlers<T>(GameObject go) where T : IEventSystemHandler
        {
            var handlers = new List<T>();
            if (go == null || !go.activeInHierarchy)
            {
                return handlers;
            }
            foreach (Component component in go.GetComponents<Component>())
            {
                if (component is T handler && (component is not Behaviour behaviour || behaviour.isActiveAndEnabled))
                {
                    handlers.Add(handler);
                }
            }
            return handlers;
        }
    }
}
