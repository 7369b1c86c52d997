// Stand-in for the Unity engine's Canvas and CanvasGroup: values held, nothing is drawn.
using System;

namespace UnityEngine
{
    /// <summary>A UI root. Nothing is laid out or drawn; its objects are treated as screen-space overlay (world units are pixels).</summary>
    public sealed class Canvas : Behaviour
    {
        private float m_ScaleFactor = 1;

        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = value; } }

        /// <summary>There is no pending layout or geometry to bring up to date.</summary>
        public static void ForceUpdateCanvases() { }
    }

    /// <summary>Holds alpha, interactable and blocksRaycasts for the objects below it; Selectables and the UI driver honour the last two.</summary>
    public sealed class CanvasGroup : Behaviour
    {
        private float m_Alpha = 1;
        private bool m_Interactable = true;
        private bool m_BlocksRaycasts = true;

        public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }

        /// <summary>Whether the enabled CanvasGroups on and above <paramref name="go"/> all pass the test.</summary>
        internal static bool AllAllow(GameObject go, Func<CanvasGroup, bool> test)
        {
            for (var t = go.transform; t != null; t = t.parent)
                foreach (var g in t.gameObject.GetComponents<CanvasGroup>())
                    if (g.enabled && !test(g))
                        return false;
            return true;
        }
    }
}
