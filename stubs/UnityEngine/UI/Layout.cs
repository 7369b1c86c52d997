// Stand-in for UnityEngine.UI's layout components: they hold their settings; nothing is laid out.
namespace UnityEngine.UI
{
    public class HorizontalLayoutGroup : MonoBehaviour
    {
        private float m_Spacing;

        public float spacing { get { return m_Spacing; } set { m_Spacing = value; } }
    }

    public class VerticalLayoutGroup : MonoBehaviour
    {
    }

    public class GridLayoutGroup : MonoBehaviour
    {
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }

        private Vector2 m_CellSize = new Vector2(100, 100);
        private Constraint m_Constraint = Constraint.Flexible;
        private int m_ConstraintCount = 2;

        public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
        public Constraint constraint { get { return m_Constraint; } set { m_Constraint = value; } }
        public int constraintCount { get { return m_ConstraintCount; } set { m_ConstraintCount = System.Math.Max(1, value); } }
    }

    public class LayoutElement : MonoBehaviour
    {
        private float m_PreferredWidth = -1;

        /// <summary>-1 means unset, as in Unity.</summary>
        public float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
    }

    public static class LayoutRebuilder
    {
        /// <summary>Nothing is laid out, so there is nothing to rebuild.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
