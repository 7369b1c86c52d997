// Stand-in for the Unity engine's Transform and RectTransform: a parent-child hierarchy with local position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;
using EngineStub;

namespace UnityEngine
{
    public enum Space { World, Self }

    public partial class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform m_parent;
        [NonSerialized] internal readonly List<Transform> m_children = new List<Transform>();
        [NonSerialized] internal Vector3 m_localPosition;
        [NonSerialized] internal Quaternion m_localRotation = Quaternion.identity;
        [NonSerialized] internal Vector3 m_localScale = Vector3.one;

        public override Transform transform => this;
        public Transform parent { get { return m_parent; } set { SetParent(value, true); } }
        public Transform root { get { var t = this; while (t.m_parent != null) t = t.m_parent; return t; } }

        public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_parent) return;
            var pos = position;
            var rot = rotation;
            var scale = lossyScale;
            World.Reparent(m_gameObject, p);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = p != null ? p.lossyScale : Vector3.one;
                m_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
        }

        private static float Div(float a, float b) => b == 0 ? a : a / b;

        public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
        public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value; } }
        public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        public Vector3 lossyScale => m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);

        public Quaternion rotation
        {
            get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
            set { m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public Vector3 position
        {
            get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
            set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        public Vector3 right => rotation * Vector3.right;
        public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var s = lossyScale;
            var v = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
        }

        public void Rotate(Vector3 euler) => Rotate(euler, Space.Self);
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));
        public void Rotate(Vector3 euler, Space space)
        {
            var q = Quaternion.Euler(euler);
            if (space == Space.Self) m_localRotation = m_localRotation * q;
            else rotation = q * rotation;
        }

        public Transform Find(string n)
        {
            // A path of child names separated by '/'.
            Transform t = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.m_children)
                    if (!c.m_gameObject.m_destroyed && c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public int GetSiblingIndex() => m_parent != null ? m_parent.m_children.IndexOf(this) : World.RootIndex(m_gameObject);

        public void SetSiblingIndex(int index)
        {
            if (m_parent == null) { World.SetRootIndex(m_gameObject, index); return; }
            var list = m_parent.m_children;
            list.Remove(this);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

    }

    public partial class RectTransform : Transform
    {
        [NonSerialized] public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        [NonSerialized] public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        [NonSerialized] public Vector2 pivot = new Vector2(0.5f, 0.5f);
        [NonSerialized] public Vector2 sizeDelta = new Vector2(100, 100);

        /// <summary>
        /// This reads and writes the local position directly, whereas Unity measures
        /// anchoredPosition from the anchor reference point, so the two agree only when that point
        /// lies on the parent's pivot.
        /// </summary>
        public Vector2 anchoredPosition { get { return m_localPosition; } set { m_localPosition = new Vector3(value.x, value.y, m_localPosition.z); } }
        public Vector3 anchoredPosition3D { get { return m_localPosition; } set { m_localPosition = value; } }

        /// <summary>
        /// The size is always sizeDelta and the anchors are never used, whereas Unity adds the
        /// parent's size scaled by the anchor spread, so stretched anchors give a different rect
        /// here.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }

    }
}
