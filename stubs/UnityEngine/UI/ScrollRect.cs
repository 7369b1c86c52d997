// Stand-in for UnityEngine.UI's ScrollRect: it holds its scroll position; no content is moved.

namespace UnityEngine.UI
{
    /// <summary>
    /// The normalized position is held as set (0 is left or bottom, 1 right or top), not clamped, as an
    /// unrestricted rect allows. Velocity is held too; nothing scrolls by itself, and drags do not scroll it.
    /// </summary>
    public class ScrollRect : MonoBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }

        private MovementType m_MovementType = MovementType.Elastic;
        private bool m_Inertia = true;
        private Vector2 m_Velocity;
        private Vector2 m_NormalizedPosition;

        public MovementType movementType { get { return m_MovementType; } set { m_MovementType = value; } }
        public bool inertia { get { return m_Inertia; } set { m_Inertia = value; } }
        public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }

        public Vector2 normalizedPosition
        {
            get { return m_NormalizedPosition; }
            set
            {
                if (m_NormalizedPosition == value) return;
                m_NormalizedPosition = value;
            }
        }

        public float horizontalNormalizedPosition
        {
            get { return m_NormalizedPosition.x; }
            set { normalizedPosition = new Vector2(value, m_NormalizedPosition.y); }
        }

        public float verticalNormalizedPosition
        {
            get { return m_NormalizedPosition.y; }
            set { normalizedPosition = new Vector2(m_NormalizedPosition.x, value); }
        }
    }
}
