// Stand-in for the Unity engine's 2D physics: colliders on world transforms, queries honouring layer masks, rigidbodies integrated each frame.
using System;
using System.Collections.Generic;
using EngineStub;

namespace UnityEngine
{
    public enum ForceMode2D { Force = 0, Impulse = 1 }

    /// <summary>A 2D collider: a box or circle on its object's world transform.</summary>
    public abstract class Collider2D : Behaviour
    {
        internal static readonly List<Collider2D> s_all = new List<Collider2D>();

        [SerializeField] private Vector2 m_Offset;

        protected Collider2D()
        {
            s_all.Add(this);
        }

        public Vector2 offset { get { return m_Offset; } set { m_Offset = value; } }

        /// <summary>Whether queries see it: enabled, on an active object that is not a prefab.</summary>
        internal bool Counts => !m_destroyed && m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy;

        internal abstract Shape2D WorldShape();

        /// <summary>The box (in the collider's local space, before offset) that a box covers.</summary>
        internal static Shape2D Box(Transform t, Vector2 center, Vector2 size)
        {
            var q = t.rotation;
            var s = t.lossyScale;
            var u = ((Vector2)(q * Vector3.right)).normalized;
            var v = ((Vector2)(q * Vector3.up)).normalized;
            return new Shape2D
            {
                Center = t.TransformPoint(center),
                U = u,
                V = v,
                HalfX = Math.Abs(size.x * s.x) / 2,
                HalfY = Math.Abs(size.y * s.y) / 2,
            };
        }
    }

    public class BoxCollider2D : Collider2D
    {
        [SerializeField] private Vector2 m_Size = Vector2.one;

        public Vector2 size { get { return m_Size; } set { m_Size = value; } }

        internal override Shape2D WorldShape() => Box(transform, offset, m_Size);
    }

    public class CircleCollider2D : Collider2D
    {
        [SerializeField] private float m_Radius = 0.5f;

        internal override Shape2D WorldShape()
        {
            var t = transform;
            var s = t.lossyScale;
            return new Shape2D
            {
                IsCircle = true,
                Center = t.TransformPoint(offset),
                Radius = m_Radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)),
            };
        }
    }

    /// <summary>A 2D body: its velocity, angular velocity and forces move its transform each frame. There is no gravity and no collision response.</summary>
    public class Rigidbody2D : Component
    {
        internal static readonly List<Rigidbody2D> s_all = new List<Rigidbody2D>();

        [SerializeField] private float m_Mass = 1;
        [SerializeField] private float m_LinearDrag;
        [SerializeField] private float m_AngularDrag = 0.05f;
        [NonSerialized] private Vector2 m_velocity;
        [NonSerialized] private float m_angularVelocity;
        [NonSerialized] private Vector2 m_force;

        public Rigidbody2D()
        {
            s_all.Add(this);
        }

        public Vector2 velocity { get { return m_velocity; } set { m_velocity = value; } }

        /// <summary>Degrees per second about z.</summary>
        public float angularVelocity { get { return m_angularVelocity; } set { m_angularVelocity = value; } }

        public void AddForce(Vector2 force) => AddForce(force, ForceMode2D.Force);

        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (mode == ForceMode2D.Impulse) m_velocity += force / m_Mass;
            else m_force += force;
        }

        /// <summary>
        /// Unity's default dynamic body also gains gravity each step. No gravity is added here, so
        /// a body with no velocity and no force stays where it is.
        /// </summary>
        internal void Integrate(float dt)
        {
            m_velocity += m_force / m_Mass * dt;
            m_force = Vector2.zero;
            m_velocity *= 1 / (1 + dt * m_LinearDrag);
            m_angularVelocity *= 1 / (1 + dt * m_AngularDrag);
            var t = transform;
            var p = t.position;
            t.position = new Vector3(p.x + m_velocity.x * dt, p.y + m_velocity.y * dt, p.z);
            if (m_angularVelocity != 0) t.Rotate(new Vector3(0, 0, m_angularVelocity * dt), Space.World);
        }
    }

    public struct RaycastHit2D
    {
        private Collider2D m_Collider;
        private Vector2 m_Point;
        private Vector2 m_Normal;
        private float m_Distance;

        internal RaycastHit2D(Collider2D collider, Vector2 point, Vector2 normal, float distance)
        {
            m_Collider = collider;
            m_Point = point;
            m_Normal = normal;
            m_Distance = distance;
        }

        public Collider2D collider => m_Collider;
        public Vector2 point { get { return m_Point; } set { m_Point = value; } }
        public float distance { get { return m_Distance; } set { m_Distance = value; } }

        public static implicit operator bool(RaycastHit2D hit) => hit.m_Collider != null;
    }

    public static partial class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        static Physics2D()
        {
            World.Resetting += () =>
            {
                Collider2D.s_all.Clear();
                Rigidbody2D.s_all.Clear();
            };
        }

        /// <summary>Moves every rigidbody on an active object by its velocity and forces (called by World.Step).</summary>
        internal static void Simulate(float dt)
        {
            Rigidbody2D.s_all.RemoveAll(r => r.m_destroyed);
            if (dt <= 0) return;
            foreach (var body in Rigidbody2D.s_all.ToArray())
                if (!body.m_destroyed && body.m_gameObject != null && body.m_gameObject.activeInHierarchy)
                    body.Integrate(dt);
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = Cast(origin, direction, 0, distance, layerMask);
            return hits.Count > 0 ? hits[0] : default(RaycastHit2D);
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => Cast(origin, direction, 0, distance, layerMask).ToArray();

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = Cast(origin, direction, Math.Max(radius, 0), distance, layerMask);
            return hits.Count > 0 ? hits[0] : default(RaycastHit2D);
        }

        /// <summary>The colliders that a 3D ray passes through, each at the depth of its transform, nearest first.</summary>
        public static RaycastHit2D[] GetRayIntersectionAll(Ray ray, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit2D>();
            var d = ray.direction;
            if (Math.Abs(d.z) < 1e-6f) return hits.ToArray();
            foreach (var c in Colliders(layerMask))
            {
                var t = (c.transform.position.z - ray.origin.z) / d.z;
                if (t < 0 || t > distance) continue;
                var p = ray.GetPoint(t);
                if (c.WorldShape().Contains(p))
                    hits.Add(new RaycastHit2D(c, p, -((Vector2)d).normalized, t));
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        private static List<Collider2D> Colliders(int layerMask)
        {
            Collider2D.s_all.RemoveAll(c => c.m_destroyed);
            var list = new List<Collider2D>();
            foreach (var c in Collider2D.s_all)
                if (c.Counts && (layerMask & (1 << c.m_gameObject.layer)) != 0)
                    list.Add(c);
            return list;
        }

        /// <summary>Sweeps a circle of the given radius (0 for a ray) and returns every hit, nearest first.</summary>
        private static List<RaycastHit2D> Cast(Vector2 origin, Vector2 direction, float radius, float distance, int layerMask)
        {
            var hits = new List<RaycastHit2D>();
            var dir = direction.normalized;
            foreach (var c in Colliders(layerMask))
            {
                var shape = c.WorldShape();
                if (shape.Cast(origin, dir, radius, distance, out var t, out var point, out var normal))
                    hits.Add(new RaycastHit2D(c, point, normal, t));
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }
    }

    /// <summary>A collider's shape in world space: an oriented box or a circle.</summary>
    internal struct Shape2D
    {
        public bool IsCircle;
        public Vector2 Center;
        public Vector2 U, V;
        public float HalfX, HalfY;
        public float Radius;

        private Vector2 ToLocal(Vector2 p)
        {
            var d = p - Center;
            return new Vector2(Vector2.Dot(d, U), Vector2.Dot(d, V));
        }

        private Vector2 FromLocal(Vector2 l) => Center + U * l.x + V * l.y;

        public bool Contains(Vector2 p)
        {
            if (IsCircle) return (p - Center).sqrMagnitude <= Radius * Radius;
            var l = ToLocal(p);
            return Math.Abs(l.x) <= HalfX && Math.Abs(l.y) <= HalfY;
        }

        public Vector2 ClosestPoint(Vector2 p)
        {
            if (IsCircle)
            {
                var d = p - Center;
                return d.sqrMagnitude <= Radius * Radius ? p : Center + d.normalized * Radius;
            }
            var l = ToLocal(p);
            return FromLocal(new Vector2(Mathf.Clamp(l.x, -HalfX, HalfX), Mathf.Clamp(l.y, -HalfY, HalfY)));
        }

        private Vector2 SurfaceNormal(Vector2 surfacePoint)
        {
            if (IsCircle) return (surfacePoint - Center).normalized;
            var l = ToLocal(surfacePoint);
            var fx = HalfX > 0 ? Math.Abs(l.x) / HalfX : 0;
            var fy = HalfY > 0 ? Math.Abs(l.y) / HalfY : 0;
            return fx >= fy ? U * Math.Sign(l.x == 0 ? 1 : l.x) : V * Math.Sign(l.y == 0 ? 1 : l.y);
        }

        /// <summary>
        /// Sweeps a circle of radius <paramref name="r"/> from <paramref name="o"/> along the unit <paramref name="d"/>;
        /// a start that already touches the shape hits at distance 0.
        /// </summary>
        public bool Cast(Vector2 o, Vector2 d, float r, float maxDistance, out float t, out Vector2 point, out Vector2 normal)
        {
            t = 0;
            point = o;
            normal = -d;
            var closest = ClosestPoint(o);
            if ((o - closest).magnitude <= r)
            {
                point = r > 0 ? closest : o;
                if (r > 0 && (o - closest).sqrMagnitude > 1e-12f) normal = (o - closest).normalized;
                return true;
            }
            if (d.sqrMagnitude < 1e-12f) return false;

            float best;
            if (IsCircle)
            {
                best = CircleEntry(o - Center, d, Radius + r);
            }
            else
            {
                var lo = ToLocal(o);
                var ld = new Vector2(Vector2.Dot(d, U), Vector2.Dot(d, V));
                best = SlabEntry(lo, ld, HalfX + r, HalfY);
                if (r > 0)
                {
                    best = Math.Min(best, SlabEntry(lo, ld, HalfX, HalfY + r));
                    foreach (var corner in new[] { new Vector2(HalfX, HalfY), new Vector2(-HalfX, HalfY), new Vector2(HalfX, -HalfY), new Vector2(-HalfX, -HalfY) })
                        best = Math.Min(best, CircleEntry(lo - corner, ld, r));
                }
            }
            if (float.IsInfinity(best) || best > maxDistance) return false;
            t = best;
            var centre = o + d * t;
            if (r > 0)
            {
                point = ClosestPoint(centre);
                normal = (centre - point).sqrMagnitude > 1e-12f ? (centre - point).normalized : SurfaceNormal(point);
            }
            else
            {
                point = centre;
                normal = SurfaceNormal(centre);
            }
            return true;
        }

        /// <summary>Where a ray from local <paramref name="o"/> enters a circle of radius <paramref name="r"/> at the origin; infinity if never.</summary>
        private static float CircleEntry(Vector2 o, Vector2 d, float r)
        {
            var b = Vector2.Dot(o, d);
            var c = o.sqrMagnitude - r * r;
            var disc = b * b - c;
            if (disc < 0) return float.PositiveInfinity;
            var t = -b - (float)Math.Sqrt(disc);
            return t >= 0 ? t : float.PositiveInfinity;
        }

        /// <summary>Where a ray from local <paramref name="o"/> enters the box of half extents (ax, ay) at the origin; infinity if never.</summary>
        private static float SlabEntry(Vector2 o, Vector2 d, float ax, float ay)
        {
            var tmin = float.NegativeInfinity;
            var tmax = float.PositiveInfinity;
            for (var i = 0; i < 2; i++)
            {
                var oi = o[i];
                var di = d[i];
                var a = i == 0 ? ax : ay;
                if (Math.Abs(di) < 1e-9f)
                {
                    if (Math.Abs(oi) > a) return float.PositiveInfinity;
                    continue;
                }
                var t1 = (-a - oi) / di;
                var t2 = (a - oi) / di;
                tmin = Math.Max(tmin, Math.Min(t1, t2));
                tmax = Math.Min(tmax, Math.Max(t1, t2));
            }
            if (tmax < tmin || tmin < 0) return float.PositiveInfinity;
            return tmin;
        }
    }
}
