// Stands in for Unity's 2D physics components (UnityEngine.Collider2D and its kinds, Rigidbody2D,
// ColliderDistance2D): shapes in world space by plain geometry; Rigidbody2D velocity/forces/MovePosition
// are integrated each fixed step by Physics2D's stepper (no contact solving, no gravity: nothing reads it).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode2D { Force = 0, Impulse = 1 }
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

    public struct ColliderDistance2D
    {
        public float distance { get; set; }
    }

    public abstract class Collider2D : Behaviour
    {
        private bool m_IsTrigger;
        private Vector2 m_Offset;

        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        public Vector2 offset { get => m_Offset; set => m_Offset = value; }

        static Collider2D() => Physics2D.Hook();

        // the engine calls these as the collider is enabled / disabled; Physics2D queries the enabled set
        private void OnEnable() { if (!Physics2D.s_Colliders.Contains(this)) Physics2D.s_Colliders.Add(this); }
        private void OnDisable() => Physics2D.s_Colliders.Remove(this);
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

        // the world-space shape of this collider
        internal abstract Shape2D GetShape();

        public Bounds bounds
        {
            get
            {
                var s = GetShape();
                var b = new Bounds();
                b.SetMinMax(new Vector3(s.Min.x, s.Min.y, transform.position.z), new Vector3(s.Max.x, s.Max.y, transform.position.z));
                return b;
            }
        }

        // takes part in physics: enabled, on an active object, and its body (if any) simulated
        internal bool IsLive
        {
            get
            {
                if (this == null || !isActiveAndEnabled) return false;
                var rb = attachedRigidbody;
                return rb == null || rb.simulated;
            }
        }

        public bool OverlapPoint(Vector2 point) => IsLive && GetShape().Contains(point);
        // distance between the surfaces, negative when they overlap (0 when either collider is off)
        public ColliderDistance2D Distance(Collider2D collider)
        {
            if (collider == null || !IsLive || !collider.IsLive) return default;
            return new ColliderDistance2D { distance = Shape2D.Distance(GetShape(), collider.GetShape(), out _, out _) };
        }
    }

    public class CircleCollider2D : Collider2D
    {
        private float m_Radius = 0.5f;
        public float radius { get => m_Radius; set => m_Radius = value; }

        internal override Shape2D GetShape()
        {
            var s = transform.lossyScale;
            return Shape2D.Circle(transform.TransformPoint(offset), m_Radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)));
        }
    }

    public class BoxCollider2D : Collider2D
    {
        private Vector2 m_Size = Vector2.one;
        public Vector2 size { get => m_Size; set => m_Size = value; }

        internal override Shape2D GetShape()
        {
            var h = m_Size * 0.5f;
            var o = offset;
            return Shape2D.Polygon(new Vector2[]
            {
                transform.TransformPoint(new Vector3(o.x - h.x, o.y - h.y)),
                transform.TransformPoint(new Vector3(o.x + h.x, o.y - h.y)),
                transform.TransformPoint(new Vector3(o.x + h.x, o.y + h.y)),
                transform.TransformPoint(new Vector3(o.x - h.x, o.y + h.y)),
            });
        }
    }

    // polygon shapes answer queries by their world bounds
    public class PolygonCollider2D : Collider2D
    {
        private List<Vector2[]> m_Paths = new List<Vector2[]> { new[] { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) } };

        public Vector2[] points { get => m_Paths.Count > 0 ? (Vector2[])m_Paths[0].Clone() : new Vector2[0]; set => SetPath(0, value); }
        public Vector2[] GetPath(int index) => (Vector2[])m_Paths[index].Clone();
        public void SetPath(int index, Vector2[] points) { while (m_Paths.Count <= index) m_Paths.Add(new Vector2[0]); m_Paths[index] = (Vector2[])points.Clone(); }

        internal override Shape2D GetShape()
        {
            var world = new List<Vector2>();
            foreach (var path in m_Paths)
                foreach (var p in path) world.Add(transform.TransformPoint(p + offset));
            return Shape2D.BoundsOf(world);
        }
    }

    public class CapsuleCollider2D : Collider2D
    {
        private Vector2 m_Size = Vector2.one;
        public Vector2 size { get => m_Size; set => m_Size = value; }

        /// <summary>
        /// The capsule is treated as the axis-aligned box around its four corners, so points near
        /// the corners count as inside and a rotated capsule grows. Unity's capsule has rounded
        /// ends and turns with the transform.
        /// </summary>
        internal override Shape2D GetShape()
        {
            var h = m_Size * 0.5f;
            var o = offset;
            return Shape2D.BoundsOf(new List<Vector2>
            {
                transform.TransformPoint(new Vector3(o.x - h.x, o.y - h.y)), transform.TransformPoint(new Vector3(o.x + h.x, o.y - h.y)),
                transform.TransformPoint(new Vector3(o.x + h.x, o.y + h.y)), transform.TransformPoint(new Vector3(o.x - h.x, o.y + h.y)),
            });
        }
    }

    public class EdgeCollider2D : Collider2D
    {
        private Vector2[] m_Points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };
        public Vector2[] points { get => (Vector2[])m_Points.Clone(); set => m_Points = (Vector2[])value.Clone(); }

        internal override Shape2D GetShape()
        {
            var world = new Vector2[m_Points.Length];
            for (int i = 0; i < world.Length; i++) world[i] = transform.TransformPoint(m_Points[i] + offset);
            return Shape2D.Chain(world, 0f);
        }
    }

    public class Rigidbody2D : Component
    {
        private float m_Mass = 1f;
        private RigidbodyType2D m_BodyType = RigidbodyType2D.Dynamic;
        [System.NonSerialized] private Vector2 m_Force;
        [System.NonSerialized] private float m_Torque;
        [System.NonSerialized] private Vector2? m_MoveTarget;

        public Vector2 velocity { get; set; }
        private float angularVelocity;
        public float drag { get; set; }
        /// <summary>
        /// Angular drag is fixed at Unity's default of 0.05 here, while Unity lets each body set
        /// its own.
        /// </summary>
        private const float angularDrag = 0.05f;
        public bool freezeRotation { get; set; }
        public bool simulated { get; set; } = true;
        public float mass { get => m_Mass; set => m_Mass = Mathf.Max(0.0001f, value); }
        public RigidbodyType2D bodyType { get => m_BodyType; set => m_BodyType = value; }
        public bool isKinematic { get => m_BodyType == RigidbodyType2D.Kinematic; set => m_BodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }

        public Vector2 position { get => transform.position; set => transform.position = new Vector3(value.x, value.y, transform.position.z); }
        private float rotation => transform.eulerAngles.z;

        static Rigidbody2D() => Physics2D.Hook();

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            
            if (m_BodyType != RigidbodyType2D.Dynamic) return;
            if (mode == ForceMode2D.Impulse) velocity += force / m_Mass;
            else m_Force += force;
        }

        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            
            if (m_BodyType != RigidbodyType2D.Dynamic || freezeRotation) return;
            if (mode == ForceMode2D.Impulse) angularVelocity += torque / Inertia * Mathf.Rad2Deg;
            else m_Torque += torque;
        }

        public void MovePosition(Vector2 position) {  m_MoveTarget = position; }

        /// <summary>
        /// Rotational inertia is half the mass whatever the shapes are, unlike Unity, which derives
        /// it from the attached colliders' shapes and the mass.
        /// </summary>
        private float Inertia => m_Mass * 0.5f;

        private void SetRotation(float z)
        {
            var e = transform.eulerAngles;
            transform.eulerAngles = new Vector3(e.x, e.y, z);
        }

        // one fixed step of integration
        internal void Step(float dt)
        {
            if (this == null || !simulated || !gameObject.activeInHierarchy || m_BodyType == RigidbodyType2D.Static)
            {
                m_Force = Vector2.zero; m_Torque = 0f;
                return;
            }
            if (m_BodyType == RigidbodyType2D.Dynamic)
            {
                velocity += m_Force / m_Mass * dt;
                velocity *= 1f / (1f + dt * drag);
                if (!freezeRotation)
                {
                    angularVelocity += m_Torque / Inertia * Mathf.Rad2Deg * dt;
                    angularVelocity *= 1f / (1f + dt * angularDrag);
                }
                else angularVelocity = 0f;
            }
            m_Force = Vector2.zero; m_Torque = 0f;

            if (m_MoveTarget.HasValue) { position = m_MoveTarget.Value; m_MoveTarget = null; }
            else if (velocity != Vector2.zero) position += velocity * dt;

            if (angularVelocity != 0f && !freezeRotation) SetRotation(rotation + angularVelocity * dt);
        }
    }
}
