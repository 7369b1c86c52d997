// Stand-in for UnityEngine.UI's graphics (Graphic, Text, Image): they hold their values; nothing is drawn.
namespace UnityEngine.UI
{
    /// <summary>A UI element that Unity would draw. It holds its colour and whether taps may land on it.</summary>
    public abstract class Graphic : MonoBehaviour
    {
        private Color m_Color = Color.white;
        private bool m_RaycastTarget = true;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public RectTransform rectTransform => (RectTransform)transform;

        /// <summary>Nothing is laid out, so there is no native size to take.</summary>
        public virtual void SetNativeSize() { }
    }

    public class Text : Graphic
    {
        private string m_Text = "";

        /// <summary>Null is stored as an empty string, as Unity does.</summary>
        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
    }

    public class Image : Graphic
    {
        private Sprite m_Sprite;
        private float m_FillAmount = 1;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
    }
}
