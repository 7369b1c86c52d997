// Stand-in for UnityEngine.EventSystems: the handler interfaces, pointer data, and an EventSystem whose raycast reads RectTransform rects.
using System.Collections.Generic;
using System.Linq;
using EngineStub;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem)
        {
        }

        /// <summary>The pointer's position in screen pixels.</summary>
        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    /// <summary>
    /// The first enabled EventSystem is current. The input module does not read Input by itself: the host's
    /// UI driver (EngineStub.Ui) delivers taps, drags and typing.
    /// </summary>
    public class EventSystem : MonoBehaviour
    {
        private static readonly List<EventSystem> s_systems = new List<EventSystem>();

        static EventSystem()
        {
            World.Resetting += () => s_systems.Clear();
        }

        public static EventSystem current => s_systems.Count > 0 ? s_systems[0] : null;

        private void OnEnable() => s_systems.Add(this);

        private void OnDisable() => s_systems.Remove(this);

        /// <summary>The UI objects under the pointer, topmost first (see <see cref="Hits"/>).</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (var go in Hits(eventData.position))
                raycastResults.Add(new RaycastResult { gameObject = go });
        }

        /// <summary>
        /// The objects of the active, enabled Graphics with raycastTarget whose rect holds the screen point, topmost
        /// (last drawn) first. A Graphic counts under an enabled Canvas and no enabled CanvasGroup with blocksRaycasts
        /// off. Canvases are taken as screen-space overlay: a RectTransform's world coordinates are screen pixels.
        /// Nothing is laid out, so the rects are where the RectTransforms say (position, pivot, sizeDelta).
        /// </summary>
        internal static List<GameObject> Hits(Vector2 screen)
        {
            var hits = new List<Graphic>();
            foreach (Graphic g in World.FindObjects(typeof(Graphic), false))
            {
                if (!g.isActiveAndEnabled || !g.raycastTarget) continue;
                var canvas = g.GetComponentInParent<Canvas>();
                if (canvas == null || !canvas.enabled) continue;
                if (!CanvasGroup.AllAllow(g.gameObject, c => c.blocksRaycasts)) continue;
                var rt = g.rectTransform;
                var local = rt.InverseTransformPoint(new Vector3(screen.x, screen.y, rt.position.z));
                if (rt.rect.Contains((Vector2)local)) hits.Add(g);
            }
            return hits.OrderByDescending(g => DrawOrder(g.transform), Comparer<List<int>>.Create(CompareOrder))
                .Select(g => g.gameObject).Distinct().ToList();
        }

        /// <summary>The sibling indices from the root down: later in this order is drawn on top.</summary>
        private static List<int> DrawOrder(Transform t)
        {
            var order = new List<int>();
            for (; t != null; t = t.parent) order.Insert(0, t.GetSiblingIndex());
            return order;
        }

        private static int CompareOrder(List<int> a, List<int> b)
        {
            for (var i = 0; i < a.Count && i < b.Count; i++)
                if (a[i] != b[i]) return a[i].CompareTo(b[i]);
            return a.Count.CompareTo(b.Count);
        }
    }

    public class StandaloneInputModule : MonoBehaviour
    {
    }
}
