// Stand-in for the Unity engine's rendering types: renderers, lights, text meshes, materials, textures and sprites hold their values; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        protected Texture() { }
    }

    public class Texture2D : Texture
    {
        /// <summary>
        /// No way to make one here; Unity's Texture2D has public constructors that take a width and
        /// height.
        /// </summary>
        private Texture2D() { }
    }

    public class Sprite : Object
    {
        private Sprite() { }
    }

    public class Material : Object
    {
        [SerializeField] private Vector2 m_MainTextureScale = Vector2.one;
        [NonSerialized] private Dictionary<string, Texture> m_textures;

        /// <summary>
        /// Takes no shader here, unlike Unity, whose Material constructors need a Shader or a
        /// Material to copy from.
        /// </summary>
        public Material() { }

        public Vector2 mainTextureScale { get { return m_MainTextureScale; } set { m_MainTextureScale = value; } }

        public void SetTexture(string name, Texture value)
        {
            if (m_textures == null) m_textures = new Dictionary<string, Texture>();
            m_textures[name] = value;
        }
    }

    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private string m_SortingLayerName = "Default";
        [SerializeField] private int m_SortingOrder;
        [NonSerialized] private Material m_material;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public string sortingLayerName { get { return m_SortingLayerName; } set { m_SortingLayerName = value ?? "Default"; } }
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }

        /// <summary>This renderer's own material, made on first use.</summary>
        public Material material
        {
            get { return m_material ?? (m_material = new Material { name = "Default (Instance)" }); }
            set { m_material = value; }
        }
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Color m_Color = Color.white;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
    }

    public class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] m_Positions = { Vector3.zero, new Vector3(0, 0, 1) };
        [SerializeField] private Color m_StartColor = Color.white;
        [SerializeField] private Color m_EndColor = Color.white;
        [SerializeField] private float m_StartWidth = 1;
        [SerializeField] private float m_EndWidth = 1;

        public Color startColor { get { return m_StartColor; } set { m_StartColor = value; } }
        public Color endColor { get { return m_EndColor; } set { m_EndColor = value; } }
        public float startWidth { get { return m_StartWidth; } set { m_StartWidth = value; } }
        public float endWidth { get { return m_EndWidth; } set { m_EndWidth = value; } }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }
            m_Positions[index] = position;
        }

    }

    /// <summary>The renderer that comes with each ParticleSystem.</summary>
    public class ParticleSystemRenderer : Renderer
    {
    }

    public class TextMesh : Component
    {
        [SerializeField] private string m_Text = "";
        [SerializeField] private Color m_Color = Color.white;

        public string text { get { return m_Text; } set { m_Text = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
    }

    public class Light : Behaviour
    {
        [SerializeField] private float m_Intensity = 1;
        [SerializeField] private Color m_Color = Color.white;

        public float intensity { get { return m_Intensity; } set { m_Intensity = Math.Max(0, value); } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
    }

    /// <summary>Editor drawing aids: they hold their colour and draw nothing.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
