// Stand-in for the event system's input module, driven by the host: taps, drags and typing delivered as Unity's EventSystem would.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace EngineStub
{
    /// <summary>
    /// The host's hand on the UI. Events go where Unity's EventSystem sends them: to the first object, from the
    /// target up through its parents, that has an enabled handler for the event, and there to every such handler.
    /// Objects under an enabled CanvasGroup with blocksRaycasts off cannot be reached. A handler's exception is
    /// logged (World.Exceptions) and the rest go on.
    /// </summary>
    public static class Ui
    {
        /// <summary>Pixels the pointer must move before a drag begins (EventSystem.pixelDragThreshold).</summary>
        public const float DragThreshold = 10;

        /// <summary>
        /// A tap on <paramref name="go"/>, delivered at once (no frame runs): pointer down, then click when the press
        /// and click handlers are the same object. A Button invokes onClick and a Toggle flips isOn when active and
        /// interactable (CanvasGroups included). Input.mousePosition moves to the object's centre when it is under a
        /// Canvas. Returns false when nothing handled the tap, or when the control that takes the click is not interactable.
        /// </summary>
        public static bool Click(GameObject go)
        {
            if (go == null || !go.activeInHierarchy || !Reachable(go)) return false;
            var point = ScreenPoint(go);
            if (point != null) Input.mousePosition = point.Value;
            var data = new PointerEventData(EventSystem.current) { position = point ?? (Vector2)Input.mousePosition };
            var down = ExecuteHierarchy<IPointerDownHandler>(go, h => h.OnPointerDown(data));
            var clickTarget = GetEventHandler<IPointerClickHandler>(go);
            var press = down ?? clickTarget;
            if (press == null) return false;
            var control = clickTarget == null ? null : clickTarget.GetComponents<Selectable>().FirstOrDefault(s => s.isActiveAndEnabled && s is IPointerClickHandler);
            var result = control == null || control.IsInteractable();
            if (press == clickTarget) Execute<IPointerClickHandler>(press, h => h.OnPointerClick(data));
            return result;
        }

        /// <summary>
        /// A drag from one object's centre to another's: a press there, held still for <paramref name="hold"/> seconds,
        /// moved in a straight line to the other over <paramref name="seconds"/>, then released; it runs frames
        /// (World.Step) meanwhile. A world object (not under a Canvas) is aimed at through the main camera, taken again at
        /// every step, as a finger follows what it sees. Input sees it all (mouse button 0), so the game's own Update code
        /// can follow it. The pressed object gets pointer down; once the pointer has moved DragThreshold pixels the drag
        /// handler gets begin drag and then drag on each move (a press handler that is not the drag handler loses its
        /// click); at release the press handler gets the click if the pointer is over it still, and the drag handler gets
        /// end drag. Returns whether a UI handler received the gesture.
        /// </summary>
        public static bool Drag(GameObject from, GameObject to, float seconds = 0.5f, float hold = 0)
        {
            var a = from == null ? null : ScreenPoint(from) ?? WorldPoint(from);
            if (a == null || to == null || ScreenPoint(to) == null && WorldPoint(to) == null)
            {
                Debug.LogWarning("Ui.Drag: " + (a == null ? Name(from) : Name(to)) + " can't be reached on the screen.");
                return false;
            }
            return Gesture(from, a.Value, ScreenPoint(to) != null ? to : null, () => (ScreenPoint(to) ?? WorldPoint(to)).Value, seconds, hold);
        }

        /// <summary>The screen point of a world object's position through the main camera, or null without one.</summary>
        private static Vector2? WorldPoint(GameObject go) => Camera.main == null ? (Vector2?)null : (Vector2)Camera.main.WorldToScreenPoint(go.transform.position);

        /// <summary>
        /// Types <paramref name="text"/> into the InputField on <paramref name="go"/> when it is active and interactable:
        /// the text is set, then onEndEdit is raised. Returns whether it was typed.
        /// </summary>
        public static bool Type(GameObject go, string text)
        {
            var field = go == null ? null : go.GetComponent<InputField>();
            if (field == null || !field.isActiveAndEnabled || !field.IsInteractable() || !Reachable(go)) return false;
            Guard(() =>
            {
                field.text = text;
                field.onEndEdit.Invoke(field.text);
            });
            return true;
        }

        /// <summary>
        /// What the screen shows of a UI component, for the host's tree: <c>Text "..."</c>, <c>Button (interactable)</c>,
        /// <c>Toggle on (not interactable)</c>, <c>Slider 0.25 (interactable)</c>, <c>InputField "..." (interactable)</c>,
        /// <c>Image spriteName</c>; a graphic's colour follows when it is not white (<c>#66FF66</c>, with alpha when not
        /// opaque). Null for other components, disabled graphics and a white Image without a sprite.
        /// </summary>
        public static string Describe(Component c)
        {
            switch (c)
            {
                case Graphic g when !g.enabled:
                    return null;
                case Text t:
                    return "Text " + Quote(t.text) + Colour(t);
                case Image i:
                    return i.sprite != null || i.color != Color.white ? "Image" + (i.sprite != null ? " " + i.sprite.name : "") + Colour(i) : null;
                case Button b:
                    return "Button" + State(b);
                case Toggle t:
                    return "Toggle " + (t.isOn ? "on" : "off") + State(t);
                case Slider s:
                    return "Slider " + s.value.ToString("0.###", CultureInfo.InvariantCulture) + State(s);
                case InputField f:
                    return "InputField " + Quote(f.text) + State(f);
                default:
                    return null;
            }
        }

        /// <summary>The centre of a UI object's rect in screen pixels, or null when it is not under a Canvas.</summary>
        public static Vector2? ScreenPoint(GameObject go)
        {
            if (go == null || go.GetComponentsInParent<Canvas>(true).Length == 0) return null;
            var rt = (RectTransform)go.transform;
            return (Vector2)rt.TransformPoint((Vector3)rt.rect.center);
        }

        private static bool Gesture(GameObject fromGo, Vector2 from, GameObject toGo, Func<Vector2> target, float seconds, float hold)
        {
            var data = new PointerEventData(EventSystem.current) { position = from };
            GameObject press = null;
            GameObject drag = null;
            Input.PressMouse(from);
            if (fromGo != null && fromGo.activeInHierarchy && Reachable(fromGo))
            {
                press = ExecuteHierarchy<IPointerDownHandler>(fromGo, h => h.OnPointerDown(data)) ?? GetEventHandler<IPointerClickHandler>(fromGo);
                drag = GetEventHandler<IDragHandler>(fromGo);
            }
            var received = press != null || drag != null;
            World.Step();
            for (var i = Frames(hold); i > 0; i--) World.Step();

            var dragging = false;
            var frames = Math.Max(1, Frames(seconds));
            for (var i = 1; i <= frames; i++)
            {
                var p = Vector2.Lerp(from, target(), i / (float)frames);
                Input.MoveMouse(p);
                data.position = p;
                if (drag != null && drag.activeInHierarchy)
                {
                    if (!dragging && (p - from).magnitude >= DragThreshold)
                    {
                        dragging = true;
                        Execute<IBeginDragHandler>(drag, h => h.OnBeginDrag(data));
                        if (press != drag) press = null;
                    }
                    if (dragging) Execute<IDragHandler>(drag, h => h.OnDrag(data));
                }
                World.Step();
            }

            var to = target();
            Input.ReleaseMouse();
            data.position = to;
            var over = toGo != null ? toGo : EventSystem.Hits(to).FirstOrDefault();
            if (press != null && press.activeInHierarchy && over != null && Reachable(over) && press == GetEventHandler<IPointerClickHandler>(over))
                Execute<IPointerClickHandler>(press, h => h.OnPointerClick(data));
            if (dragging && drag != null && drag.activeInHierarchy)
                Execute<IEndDragHandler>(drag, h => h.OnEndDrag(data));
            World.Step();
            return received;
        }

        private static int Frames(float seconds) => (int)Math.Round(Math.Max(0, seconds) / World.FrameStep);

        /// <summary>The first object from <paramref name="go"/> up through its parents with an enabled handler of type T.</summary>
        private static GameObject GetEventHandler<T>(GameObject go) where T : class, IEventSystemHandler
        {
            for (var t = go == null ? null : go.transform; t != null; t = t.parent)
                if (Handlers<T>(t.gameObject).Any())
                    return t.gameObject;
            return null;
        }

        private static GameObject ExecuteHierarchy<T>(GameObject go, Action<T> call) where T : class, IEventSystemHandler
        {
            var target = GetEventHandler<T>(go);
            if (target != null) Execute(target, call);
            return target;
        }

        private static void Execute<T>(GameObject go, Action<T> call) where T : class, IEventSystemHandler
        {
            foreach (var h in Handlers<T>(go).ToList())
                Guard(() => call(h));
        }

        private static IEnumerable<T> Handlers<T>(GameObject go) where T : class, IEventSystemHandler =>
            go.GetComponents<Component>().Where(c => c is T && (!(c is Behaviour b) || b.isActiveAndEnabled)).Cast<T>();

        private static bool Reachable(GameObject go) => CanvasGroup.AllAllow(go, g => g.blocksRaycasts);

        private static void Guard(Action a)
        {
            try { a(); }
            catch (Exception e) { World.LogException(e); }
        }

        private static string Colour(Graphic g)
        {
            if (g.color == Color.white) return "";
            int Byte(float v) => (int)Math.Round(Mathf.Clamp01(v) * 255);
            var c = g.color;
            return $" #{Byte(c.r):X2}{Byte(c.g):X2}{Byte(c.b):X2}" + (c.a < 1 ? $"{Byte(c.a):X2}" : "");
        }

        private static string State(Selectable s) => s.isActiveAndEnabled && s.IsInteractable() ? " (interactable)" : " (not interactable)";

        private static string Quote(string s) => "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "") + "\"";

        private static string Name(GameObject go) => go == null ? "null" : go.name;
    }
}
