// Part of the UnityEngine.Physics2D stand-in: world-space shape geometry for colliders and queries.
// A shape is a core (a point, a convex polygon region, or a polyline) grown by a radius.
using System.Collections.Generic;

namespace UnityEngine
{
    internal sealed class Shape2D
    {
        private enum Kind { Point, Polygon, Chain, Compound }
        private Kind m_Kind;
        private Vector2[] m_Pts;
        private float m_Radius;
        private List<Shape2D> m_Parts;
        public Vector2 Min, Max;

        private static Shape2D Make(Kind kind, Vector2[] pts, float radius)
        {
            var s = new Shape2D { m_Kind = kind, m_Pts = pts, m_Radius = radius };
            var min = new Vector2(float.MaxValue, float.MaxValue);
            var max = new Vector2(float.MinValue, float.MinValue);
            foreach (var p in pts) { min = Vector2.Min(min, p); max = Vector2.Max(max, p); }
            s.Min = min - Vector2.one * radius;
            s.Max = max + Vector2.one * radius;
            return s;
        }

        public static Shape2D Circle(Vector2 center, float radius) => Make(Kind.Point, new[] { center }, radius);
        public static Shape2D Polygon(Vector2[] pts) => Make(Kind.Polygon, pts, 0f);
        public static Shape2D Chain(Vector2[] pts, float radius) => pts.Length == 1 ? Circle(pts[0], radius) : Make(Kind.Chain, pts, radius);

        // a union of shapes (tilemap cells)
        public static Shape2D Compound(List<Shape2D> parts)
        {
            var s = new Shape2D { m_Kind = Kind.Compound, m_Parts = parts, m_Pts = new Vector2[0] };
            s.Min = new Vector2(float.MaxValue, float.MaxValue);
            s.Max = new Vector2(float.MinValue, float.MinValue);
            foreach (var p in parts) { s.Min = Vector2.Min(s.Min, p.Min); s.Max = Vector2.Max(s.Max, p.Max); }
            return s;
        }

        public static Shape2D BoundsOf(List<Vector2> pts)
        {
            if (pts.Count == 0) return Circle(Vector2.zero, 0f);
            var min = pts[0]; var max = pts[0];
            foreach (var p in pts) { min = Vector2.Min(min, p); max = Vector2.Max(max, p); }
            return Polygon(new[] { min, new Vector2(max.x, min.y), max, new Vector2(min.x, max.y) });
        }

        private IEnumerable<(Vector2, Vector2)> Segments()
        {
            if (m_Kind == Kind.Point) { yield return (m_Pts[0], m_Pts[0]); yield break; }
            for (int i = 0; i + 1 < m_Pts.Length; i++) yield return (m_Pts[i], m_Pts[i + 1]);
            if (m_Kind == Kind.Polygon && m_Pts.Length > 2) yield return (m_Pts[m_Pts.Length - 1], m_Pts[0]);
        }

        // point inside the polygon region (crossing rule); false for points and chains
        private bool CoreContains(Vector2 p)
        {
            if (m_Kind != Kind.Polygon || m_Pts.Length < 3) return false;
            bool inside = false;
            for (int i = 0, j = m_Pts.Length - 1; i < m_Pts.Length; j = i++)
            {
                var a = m_Pts[i]; var b = m_Pts[j];
                if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x) inside = !inside;
            }
            if (inside) return true;
            foreach (var (a, b) in Segments()) if (PointSegment(p, a, b, out _) < 1e-6f) return true;
            return false;
        }

        public bool Contains(Vector2 p) => Distance(this, Circle(p, 0f), out _, out _) <= 0f;
        public bool Overlaps(Shape2D other)
        {
            if (other.Min.x > Max.x || other.Max.x < Min.x || other.Min.y > Max.y || other.Max.y < Min.y) return false;
            if (m_Kind == Kind.Compound) { foreach (var p in m_Parts) if (p.Overlaps(other)) return true; return false; }
            if (other.m_Kind == Kind.Compound) return other.Overlaps(this);
            return Distance(this, other, out _, out _) <= 1e-6f;
        }

        // distance between the shapes' surfaces (<= 0 when they overlap), with the closest points
        public static float Distance(Shape2D a, Shape2D b, out Vector2 pa, out Vector2 pb)
        {
            if (a.m_Kind == Kind.Compound || b.m_Kind == Kind.Compound)
            {
                bool aIsC = a.m_Kind == Kind.Compound;
                var parts = aIsC ? a.m_Parts : b.m_Parts;
                var other = aIsC ? b : a;
                float nearest = float.MaxValue; pa = pb = Vector2.zero;
                foreach (var part in parts)
                {
                    float d = aIsC ? Distance(part, other, out var x, out var y) : Distance(other, part, out x, out y);
                    if (d < nearest) { nearest = d; pa = x; pb = y; }
                    if (nearest <= 0f) break;
                }
                return nearest;
            }
            if (a.CoreContains(b.m_Pts[0])) { pa = pb = b.m_Pts[0]; return -a.m_Radius - b.m_Radius; }
            if (b.CoreContains(a.m_Pts[0])) { pa = pb = a.m_Pts[0]; return -a.m_Radius - b.m_Radius; }
            float best = float.MaxValue; pa = pb = a.m_Pts[0];
            foreach (var (a0, a1) in a.Segments())
            foreach (var (b0, b1) in b.Segments())
            {
                float d = SegmentSegment(a0, a1, b0, b1, out var ca, out var cb);
                if (d < best) { best = d; pa = ca; pb = cb; }
            }
            var n = pb - pa;
            if (n.sqrMagnitude > 0f) { n.Normalize(); pa += n * a.m_Radius; pb -= n * b.m_Radius; }
            return best - a.m_Radius - b.m_Radius;
        }

        private static float PointSegment(Vector2 p, Vector2 a, Vector2 b, out Vector2 closest)
        {
            var ab = b - a;
            float len2 = ab.sqrMagnitude;
            float t = len2 > 0f ? Mathf.Clamp01(Vector2.Dot(p - a, ab) / len2) : 0f;
            closest = a + ab * t;
            return (p - closest).magnitude;
        }

        private static float Cross(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;

        private static bool Intersect(Vector2 p, Vector2 p2, Vector2 q, Vector2 q2, out float t, out float u)
        {
            var r = p2 - p; var s = q2 - q;
            float den = Cross(r, s);
            t = u = 0f;
            if (Mathf.Abs(den) < 1e-12f) return false;
            t = Cross(q - p, s) / den;
            u = Cross(q - p, r) / den;
            return t >= 0f && t <= 1f && u >= 0f && u <= 1f;
        }

        private static float SegmentSegment(Vector2 a0, Vector2 a1, Vector2 b0, Vector2 b1, out Vector2 ca, out Vector2 cb)
        {
            if (Intersect(a0, a1, b0, b1, out float t, out _)) { ca = cb = a0 + (a1 - a0) * t; return 0f; }
            float best = PointSegment(a0, b0, b1, out var c); ca = a0; cb = c;
            float d = PointSegment(a1, b0, b1, out c); if (d < best) { best = d; ca = a1; cb = c; }
            d = PointSegment(b0, a0, a1, out c); if (d < best) { best = d; ca = c; cb = b0; }
            d = PointSegment(b1, a0, a1, out c); if (d < best) { best = d; ca = c; cb = b1; }
            return best;
        }

        // first surface crossing of the ray from outside, within maxDistance
        public bool Raycast(Vector2 origin, Vector2 dir, float maxDistance, out float distance, out Vector2 normal)
        {
            distance = float.MaxValue; normal = Vector2.zero;
            if (m_Kind == Kind.Compound)
            {
                foreach (var part in m_Parts)
                    if (part.Raycast(origin, dir, maxDistance, out float d, out var n) && d < distance) { distance = d; normal = n; }
                return distance <= maxDistance;
            }
            if (m_Kind == Kind.Point)
            {
                var c = m_Pts[0]; var oc = origin - c;
                float bq = Vector2.Dot(oc, dir), cq = oc.sqrMagnitude - m_Radius * m_Radius;
                float disc = bq * bq - cq;
                if (disc < 0f) return false;
                float t = -bq - Mathf.Sqrt(disc);
                if (t < 0f || t > maxDistance) return false;
                distance = t; normal = (origin + dir * t - c).normalized;
                return true;
            }
            var end = origin + dir * maxDistance;
            foreach (var (a, b) in Segments())
            {
                if (!Intersect(origin, end, a, b, out float t, out _)) continue;
                float d = t * maxDistance;
                if (d < distance)
                {
                    distance = d;
                    var e = b - a;
                    normal = new Vector2(-e.y, e.x).normalized;
                    if (Vector2.Dot(normal, dir) > 0f) normal = -normal;
                }
            }
            return distance <= maxDistance;
        }
    }
}
