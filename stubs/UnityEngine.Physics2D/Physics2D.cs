// Stands in for UnityEngine.Physics2D, RaycastHit2D, PhysicsJobOptions2D, UnityEngine.Physics's layer query and
// the 3D Collider/SphereCollider (state only): overlap and ray queries answered by plain geometry from the enabled
// colliders on active objects in the layer mask; each fixed step integrates the Rigidbody2Ds and raises OnTriggerEnter2D/Stay2D/Exit2D.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public struct RaycastHit2D
    {
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public Collider2D collider { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public struct PhysicsJobOptions2D
    {
        public bool useMultithreading { get; set; }
    }

    // 3D colliders: only the sphere's local centre is read (PhysicsExtensions.GetWorldPosition)
    public class Collider : Component { }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
    }

    public static class Physics
    {
        // no 3D collision matrix is set anywhere: every pair of layers collides, as in a new Unity project
        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => false;
    }

    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        private static readonly int[] s_CollisionMasks = CreateMasks();
        private static int[] CreateMasks() { var m = new int[32]; for (int i = 0; i < 32; i++) m[i] = ~0; return m; }

        /// <summary>
        /// These options are only stored and change nothing in this stub, while Unity uses them to
        /// tune how the simulation is threaded.
        /// </summary>
        public static PhysicsJobOptions2D jobOptions { get; set; }
        // Unity's defaults: queries see triggers and hit the colliders they start in
        private const bool queriesHitTriggers = true;
        private const bool queriesStartInColliders = true;

        public static int GetLayerCollisionMask(int layer) => s_CollisionMasks[layer];

        // the matrix is symmetric: setting a layer's row also sets its column
        public static void SetLayerCollisionMask(int layer, int layerMask)
        {
            for (int j = 0; j < 32; j++)
            {
                bool on = (layerMask & (1 << j)) != 0;
                s_CollisionMasks[layer] = on ? s_CollisionMasks[layer] | (1 << j) : s_CollisionMasks[layer] & ~(1 << j);
                s_CollisionMasks[j] = on ? s_CollisionMasks[j] | (1 << layer) : s_CollisionMasks[j] & ~(1 << layer);
            }
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => (s_CollisionMasks[layer1] & (1 << layer2)) == 0;

        // transforms are read directly by every query, so they are always in sync
        public static void SyncTransforms() { }

        // ---- the collider set: every enabled collider on an active object ----
        internal static readonly List<Collider2D> s_Colliders = new List<Collider2D>();
        private static readonly List<Collider2D> s_Scratch = new List<Collider2D>();

        private static List<Collider2D> Candidates(int layerMask)
        {
            s_Scratch.Clear();
            foreach (var c in s_Colliders)
            {
                if (!c.IsLive) continue;
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.isTrigger && !queriesHitTriggers) continue;
                s_Scratch.Add(c);
            }
            return s_Scratch;
        }

        private static List<Collider2D> Overlapping(Shape2D shape, int layerMask)
        {
            var result = new List<Collider2D>();
            foreach (var c in Candidates(layerMask))
                if (shape.Overlaps(c.GetShape())) result.Add(c);
            return result;
        }

        private static int Fill(List<Collider2D> found, Collider2D[] results)
        {
            int n = Math.Min(found.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = found[i];
            return n;
        }

        private static Collider2D First(List<Collider2D> found) => found.Count > 0 ? found[0] : null;

        private static Shape2D Box(Vector2 point, Vector2 size, float angle)
        {
            var h = size * 0.5f;
            var rot = Quaternion.Euler(0f, 0f, angle);
            var pts = new Vector2[4];
            var local = new[] { new Vector2(-h.x, -h.y), new Vector2(h.x, -h.y), new Vector2(h.x, h.y), new Vector2(-h.x, h.y) };
            for (int i = 0; i < 4; i++) pts[i] = point + (Vector2)(rot * (Vector3)local[i]);
            return Shape2D.Polygon(pts);
        }

        // ---- overlap queries ----
        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers) => First(Overlapping(Shape2D.Circle(point, 0f), layerMask));
        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers) => Overlapping(Shape2D.Circle(point, 0f), layerMask).ToArray();

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers) => First(Overlapping(Shape2D.Circle(point, radius), layerMask));
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers) => Overlapping(Shape2D.Circle(point, radius), layerMask).ToArray();
        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers) => Fill(Overlapping(Shape2D.Circle(point, radius), layerMask), results);

        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers) => First(Overlapping(Box(point, size, angle), layerMask));
        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers) => Overlapping(Box(point, size, angle), layerMask).ToArray();
        public static int OverlapBoxNonAlloc(Vector2 point, Vector2 size, float angle, Collider2D[] results, int layerMask = DefaultRaycastLayers) => Fill(Overlapping(Box(point, size, angle), layerMask), results);


        /// <summary>
        /// This tests the current shapes against every live collider in the mask, with no rigidbody
        /// or layer-matrix check. Unity instead answers from the contacts of the last simulation
        /// step, so only pairs that could touch there count.
        /// </summary>
        public static bool IsTouchingLayers(Collider2D collider, int layerMask = AllLayers)
        {
            if (collider == null || !collider.IsLive) return false;
            var shape = collider.GetShape();
            foreach (var c in Candidates(layerMask))
                if (c != collider && shape.Overlaps(c.GetShape())) return true;
            return false;
        }

        // ---- ray queries (hits sorted by distance) ----
        private static List<RaycastHit2D> Cast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            var hits = new List<RaycastHit2D>();
            if (direction.sqrMagnitude == 0f) return hits;
            var dir = direction.normalized;
            if (float.IsInfinity(distance) || distance > 1e6f) distance = 1e6f;
            foreach (var c in Candidates(layerMask))
            {
                var shape = c.GetShape();
                if (shape.Contains(origin))
                {
                    if (queriesStartInColliders)
                        hits.Add(new RaycastHit2D { collider = c, point = origin, normal = -dir, distance = 0f });
                    continue;
                }
                if (shape.Raycast(origin, dir, distance, out float t, out Vector2 normal))
                {
                    var p = origin + dir * t;
                    hits.Add(new RaycastHit2D { collider = c, point = p, normal = normal, distance = t });
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = Cast(origin, direction, distance, layerMask);
            return hits.Count > 0 ? hits[0] : default;
        }

        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers)
        {
            var hits = Cast(start, end - start, (end - start).magnitude, layerMask);
            return hits.Count > 0 ? hits[0] : default;
        }

        // ---- simulation: run after each fixed step ----
        private static readonly Dictionary<(Collider2D, Collider2D), int> s_Touching = new Dictionary<(Collider2D, Collider2D), int>(); // pair -> its layers
        // from the first use on, the engine's fixed step drives the simulation; Engine.Reset clears the physics state
        static Physics2D()
        {
            Engine.FixedUpdated += () => Simulate(Time.fixedDeltaTime);
            Engine.Resetting += () =>
            {
                s_Touching.Clear();
                s_Colliders.RemoveAll(c => c == null);
                for (int i = 0; i < 32; i++) s_CollisionMasks[i] = ~0;
            };
        }

        // touched by the first collider or body made, so the static constructor above has run
        internal static void Hook() { }

        private static void Simulate(float dt)
        {
            foreach (var rb in Object.FindObjectsOfType<Rigidbody2D>()) rb.Step(dt);
            UpdateTriggers();
        }

        // trigger pairs: at least one trigger, layers that collide, at least one body, not the same body
        private static void UpdateTriggers()
        {
            var all = new List<Collider2D>();
            foreach (var c in s_Colliders) if (c.IsLive) all.Add(c);
            var shapes = new Shape2D[all.Count];
            for (int i = 0; i < all.Count; i++) shapes[i] = all[i].GetShape();

            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < all.Count; i++)
            for (int j = i + 1; j < all.Count; j++)
            {
                var a = all[i]; var b = all[j];
                if (!a.isTrigger && !b.isTrigger) continue;
                if (GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer)) continue;
                var ra = a.attachedRigidbody; var rb = b.attachedRigidbody;
                if (ra == null && rb == null) continue;
                if (ra != null && ra == rb) continue;
                if (!shapes[i].Overlaps(shapes[j])) continue;
                var key = a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
                now.Add(key);
            }

            foreach (var pair in now)
            {
                // a layer change refilters the pair, as Unity's does: its contact ends and begins again
                if (s_Touching.TryGetValue(pair, out var layers) && layers != Layers(pair))
                {
                    Send(pair.Item1, "OnTriggerExit2D", pair.Item2);
                    Send(pair.Item2, "OnTriggerExit2D", pair.Item1);
                    s_Touching.Remove(pair);
                }
                bool stay = s_Touching.ContainsKey(pair);
                string msg = stay ? "OnTriggerStay2D" : "OnTriggerEnter2D";
                Send(pair.Item1, msg, pair.Item2);
                Send(pair.Item2, msg, pair.Item1);
            }
            foreach (var pair in new List<(Collider2D, Collider2D)>(s_Touching.Keys))
            {
                if (now.Contains(pair)) continue;
                Send(pair.Item1, "OnTriggerExit2D", pair.Item2);
                Send(pair.Item2, "OnTriggerExit2D", pair.Item1);
            }
            s_Touching.Clear();
            foreach (var pair in now) s_Touching[pair] = Layers(pair);
        }

        private static int Layers((Collider2D, Collider2D) pair) => pair.Item1.gameObject.layer * 32 + pair.Item2.gameObject.layer;

        private static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();

        // like Unity, the message goes to every script on the collider's object (disabled ones too)
        private static void Send(Collider2D target, string message, Collider2D other)
        {
            // When either collider of a pair has been destroyed, no message goes out, so the
            // surviving side gets no OnTriggerExit2D. Unity, by default
            // (Physics2D.callbacksOnDisable), still sends the exit when a collider is disabled or
            // destroyed.
            if (target == null || other == null) return;
            foreach (var mb in target.GetComponents<MonoBehaviour>())
            {
                if (mb == null) continue;
                var type = mb.GetType();
                if (!s_Methods.TryGetValue((type, message), out var m))
                {
                    m = null;
                    for (var t = type; t != null && m == null; t = t.BaseType)
                        m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, new[] { typeof(Collider2D) }, null);
                    s_Methods[(type, message)] = m;
                }
                if (m == null) continue;
                try { m.Invoke(mb, new object[] { other }); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }
    }
}
