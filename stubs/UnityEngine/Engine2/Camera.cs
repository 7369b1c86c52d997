// Stand-in for the Unity engine's Camera: always orthographic, mapping the fixed Screen onto the world around its transform.
using System;
using System.Collections.Generic;
using EngineStub;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private static readonly List<Camera> s_all = new List<Camera>();

        [SerializeField] private float m_OrthographicSize = 5;

        static Camera()
        {
            World.Resetting += () => s_all.Clear();
        }

        public Camera()
        {
            s_all.Add(this);
        }

        /// <summary>The first enabled camera tagged "MainCamera" on an active object.</summary>
        public static Camera main
        {
            get
            {
                s_all.RemoveAll(c => c.m_destroyed);
                foreach (var c in s_all)
                    if (c.m_enabled && c.m_gameObject != null && c.m_gameObject.activeInHierarchy && c.m_gameObject.CompareTag("MainCamera"))
                        return c;
                return null;
            }
        }

        /// <summary>Half the height of the view in world units.</summary>
        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }

        /// <summary>
        /// Unity's Camera.aspect follows each camera's own viewport rect and can be set. Here every
        /// camera uses the whole Screen's width over height.
        /// </summary>
        private static float Aspect => (float)Screen.width / Screen.height;

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var halfHeight = m_OrthographicSize;
            var halfWidth = halfHeight * Aspect;
            var local = new Vector3((position.x / Screen.width * 2 - 1) * halfWidth, (position.y / Screen.height * 2 - 1) * halfHeight, position.z);
            var t = transform;
            return t.position + t.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var t = transform;
            var local = Quaternion.Inverse(t.rotation) * (position - t.position);
            var halfHeight = m_OrthographicSize;
            var halfWidth = halfHeight * Aspect;
            return new Vector3((Div(local.x, halfWidth) + 1) / 2 * Screen.width, (Div(local.y, halfHeight) + 1) / 2 * Screen.height, local.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var s = WorldToScreenPoint(position);
            return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z);
        }

        private static float Div(float a, float b) => b == 0 ? 0 : a / b;
    }
}
