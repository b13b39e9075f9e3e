// Stand-in for the Box2DX physics engine, written for the Moonwalk port.
// Shapes, their definitions and the collision and ray tests between them.

using System;
using Box2DX.Common;
using Box2DX.Dynamics;

namespace Box2DX.Collision
{
    /// <summary>
    /// An axis-aligned box. The world constructor takes one but does not use it.
    /// </summary>
    public struct AABB
    {
        public Vec2 LowerBound;
        public Vec2 UpperBound;
    }

    /// <summary>
    /// A ray from P1 towards P2.
    /// </summary>
    public struct Segment
    {
        public Vec2 P1;
        public Vec2 P2;
    }

    /// <summary>
    /// A mass and a rotational inertia about the body origin. A mass of 0 makes a body static and
    /// an inertia of 0 stops it rotating.
    /// </summary>
    public struct MassData
    {
        public float Mass;
        public float I;
    }

    /// <summary>
    /// Two shapes may touch only when each one's category bits meet the other's mask bits.
    /// </summary>
    public struct FilterData
    {
        public ushort CategoryBits;
        public ushort MaskBits;
    }

    public abstract class ShapeDef
    {
        public float Friction = 0.2f;
        public float Restitution = 0f;
        public float Density = 0f;
        public bool IsSensor = false;
        public FilterData Filter;

        protected ShapeDef()
        {
            Filter.CategoryBits = 0x0001;
            Filter.MaskBits = 0xFFFF;
        }
    }

    /// <summary>
    /// A circle centred on the body origin.
    /// </summary>
    public class CircleDef : ShapeDef
    {
        public float Radius = 1f;
    }

    /// <summary>
    /// A convex polygon in body coordinates. When VertexCount is 0 the whole Vertices array is
    /// used, otherwise only its first VertexCount points.
    /// </summary>
    public class PolygonDef : ShapeDef
    {
        public Vec2[] Vertices;
        public int VertexCount;

        /// <summary>
        /// Makes a box centred on the body origin from its half-width and half-height.
        /// </summary>
        public void SetAsBox(float hx, float hy)
        {
            Vertices = new Vec2[]
            {
                new Vec2(-hx, -hy), new Vec2(hx, -hy), new Vec2(hx, hy), new Vec2(-hx, hy)
            };
            VertexCount = 4;
        }
    }

    /// <summary>
    /// A shape attached to a body, made by Body.CreateShape.
    /// </summary>
    public abstract class Shape
    {
        private static int nextId;

        internal readonly int Id;
        internal readonly Body Body;
        internal readonly float Density;
        internal readonly FilterData Filter;

        public float Friction { get; private set; }
        public float Restitution { get; private set; }
        public bool IsSensor { get; private set; }

        internal Shape(ShapeDef def, Body body)
        {
            Id = ++nextId;
            Body = body;
            Density = def.Density;
            Filter = def.Filter;
            Friction = def.Friction;
            Restitution = def.Restitution;
            IsSensor = def.IsSensor;
        }

        internal static Shape Create(ShapeDef def, Body body)
        {
            if (def is CircleDef)
            {
                return new CircleShape((CircleDef)def, body);
            }
            if (def is PolygonDef)
            {
                return new PolygonShape((PolygonDef)def, body);
            }
            throw new ArgumentException("Unknown shape definition: " + def);
        }

        public Body GetBody()
        {
            return Body;
        }

        /// <summary>
        /// The distance from the body origin to the farthest point of the shape.
        /// </summary>
        public abstract float GetSweepRadius();

        /// <summary>
        /// Whether the world point p lies inside the shape when its body is at xf.
        /// </summary>
        public bool TestPoint(XForm xf, Vec2 p)
        {
            return ContainsLocal(xf.ToLocal(p));
        }

        internal abstract bool ContainsLocal(Vec2 p);

        /// <summary>
        /// The mass and the inertia about the body origin, from the density and the area.
        /// </summary>
        internal abstract void ComputeMass(out float mass, out float inertia);

        /// <summary>
        /// Casts p1 -> p2 (world points) at the shape placed at xf. Gives the fraction along the
        /// segment and the world surface normal at the first hit. A start inside the shape counts
        /// as a hit at 0 only when solid is set.
        /// </summary>
        internal abstract bool RayCast(XForm xf, Vec2 p1, Vec2 p2, bool solid, out float lambda, out Vec2 normal);
    }

    internal sealed class CircleShape : Shape
    {
        internal readonly float Radius;

        internal CircleShape(CircleDef def, Body body) : base(def, body)
        {
            Radius = def.Radius;
        }

        public override float GetSweepRadius()
        {
            return Radius;
        }

        internal override bool ContainsLocal(Vec2 p)
        {
            return p.LengthSquared() <= Radius * Radius;
        }

        internal override void ComputeMass(out float mass, out float inertia)
        {
            mass = Density * (float)Math.PI * Radius * Radius;
            inertia = 0.5f * mass * Radius * Radius;
        }

        internal override bool RayCast(XForm xf, Vec2 p1, Vec2 p2, bool solid, out float lambda, out Vec2 normal)
        {
            lambda = 0f;
            normal = Vec2.Zero;
            Vec2 s = p1 - xf.Position;
            Vec2 d = p2 - p1;
            float c = s.LengthSquared() - Radius * Radius;
            if (c <= 0f)
            {
                normal = Vec2.Normalize(Vec2.Neg(d));
                return solid;
            }
            float a = d.LengthSquared();
            float b = Vec2.Dot(s, d);
            float disc = b * b - a * c;
            if (a < 1e-12f || disc < 0f)
            {
                return false;
            }
            float t = (-b - (float)Math.Sqrt(disc)) / a;
            if (t < 0f || t > 1f)
            {
                return false;
            }
            lambda = t;
            normal = Vec2.Normalize(s + Vec2.Mul(d, t));
            return true;
        }
    }

    internal sealed class PolygonShape : Shape
    {
        // Counter-clockwise vertices and outward edge normals, in body coordinates.
        internal readonly Vec2[] Vertices;
        internal readonly Vec2[] Normals;

        internal PolygonShape(PolygonDef def, Body body) : base(def, body)
        {
            int count = def.Vertices == null ? 0 : def.Vertices.Length;
            if (def.VertexCount > 0 && def.VertexCount < count)
            {
                count = def.VertexCount;
            }
            if (count < 3)
            {
                throw new ArgumentException("A polygon needs at least 3 vertices.");
            }

            Vertices = new Vec2[count];
            Array.Copy(def.Vertices, Vertices, count);
            if (SignedArea(Vertices) < 0f)
            {
                Array.Reverse(Vertices);
            }

            Normals = new Vec2[count];
            for (int i = 0; i < count; i++)
            {
                Vec2 edge = Vertices[(i + 1) % count] - Vertices[i];
                Normals[i] = Vec2.Normalize(new Vec2(edge.Y, -edge.X));
            }
        }

        private static float SignedArea(Vec2[] v)
        {
            float area = 0f;
            for (int i = 0; i < v.Length; i++)
            {
                area += 0.5f * Vec2.Cross(v[i], v[(i + 1) % v.Length]);
            }
            return area;
        }

        public override float GetSweepRadius()
        {
            float max = 0f;
            foreach (Vec2 v in Vertices)
            {
                max = Math.Max(max, v.Length());
            }
            return max;
        }

        internal override bool ContainsLocal(Vec2 p)
        {
            for (int i = 0; i < Vertices.Length; i++)
            {
                if (Vec2.Dot(Normals[i], p - Vertices[i]) > 0f)
                {
                    return false;
                }
            }
            return true;
        }

        internal override void ComputeMass(out float mass, out float inertia)
        {
            // Sums the triangles (origin, v[i], v[i+1]).
            float area = 0f;
            float polar = 0f;
            for (int i = 0; i < Vertices.Length; i++)
            {
                Vec2 a = Vertices[i];
                Vec2 b = Vertices[(i + 1) % Vertices.Length];
                float cross = Vec2.Cross(a, b);
                area += 0.5f * cross;
                polar += cross / 12f * (Vec2.Dot(a, a) + Vec2.Dot(a, b) + Vec2.Dot(b, b));
            }
            mass = Density * area;
            inertia = Density * polar;
        }

        /// <summary>The vertices and normals placed at xf.</summary>
        internal void ToWorld(XForm xf, out Vec2[] vertices, out Vec2[] normals)
        {
            vertices = new Vec2[Vertices.Length];
            normals = new Vec2[Vertices.Length];
            for (int i = 0; i < Vertices.Length; i++)
            {
                vertices[i] = xf.ToWorld(Vertices[i]);
                normals[i] = xf.Rotate(Normals[i]);
            }
        }

        internal override bool RayCast(XForm xf, Vec2 p1, Vec2 p2, bool solid, out float lambda, out Vec2 normal)
        {
            lambda = 0f;
            normal = Vec2.Zero;
            Vec2 s = xf.ToLocal(p1);
            Vec2 d = xf.RotateBack(p2 - p1);

            // Clips the segment against each edge's half-plane.
            float lower = 0f;
            float upper = 1f;
            int index = -1;
            for (int i = 0; i < Vertices.Length; i++)
            {
                float num = Vec2.Dot(Normals[i], Vertices[i] - s);
                float den = Vec2.Dot(Normals[i], d);
                if (den == 0f)
                {
                    if (num < 0f)
                    {
                        return false;
                    }
                }
                else if (den < 0f && num / den > lower)
                {
                    lower = num / den;
                    index = i;
                }
                else if (den > 0f && num / den < upper)
                {
                    upper = num / den;
                }
                if (upper < lower)
                {
                    return false;
                }
            }

            if (index < 0)
            {
                // p1 is inside the polygon.
                normal = Vec2.Normalize(Vec2.Neg(p2 - p1));
                return solid;
            }
            lambda = lower;
            normal = xf.Rotate(Normals[index]);
            return true;
        }
    }

    /// <summary>
    /// How two shapes overlap: the unit normal points from the first shape to the second, Depth is
    /// how far they overlap along it and Point is a world point in the overlap.
    /// </summary>
    internal struct Manifold
    {
        internal Vec2 Normal;
        internal float Depth;
        internal Vec2 Point;
    }

    internal static class Collide
    {
        /// <summary>
        /// Whether the shapes overlap or touch, placed at xa and xb.
        /// </summary>
        internal static bool Test(Shape a, XForm xa, Shape b, XForm xb, out Manifold m)
        {
            CircleShape ca = a as CircleShape;
            CircleShape cb = b as CircleShape;
            if (ca != null && cb != null)
            {
                return Circles(xa.Position, ca.Radius, xb.Position, cb.Radius, out m);
            }
            if (ca == null && cb != null)
            {
                return PolygonCircle((PolygonShape)a, xa, xb.Position, cb.Radius, out m);
            }
            if (ca != null)
            {
                bool hit = PolygonCircle((PolygonShape)b, xb, xa.Position, ca.Radius, out m);
                m.Normal = Vec2.Neg(m.Normal);
                return hit;
            }
            return Polygons((PolygonShape)a, xa, (PolygonShape)b, xb, out m);
        }

        private static bool Circles(Vec2 pa, float ra, Vec2 pb, float rb, out Manifold m)
        {
            m = new Manifold();
            Vec2 d = pb - pa;
            float dist = d.Length();
            if (dist > ra + rb)
            {
                return false;
            }
            m.Normal = dist > 1e-6f ? Vec2.Mul(d, 1f / dist) : new Vec2(0f, 1f);
            m.Depth = ra + rb - dist;
            m.Point = pa + Vec2.Mul(m.Normal, ra - 0.5f * m.Depth);
            return true;
        }

        private static bool PolygonCircle(PolygonShape poly, XForm xf, Vec2 center, float radius, out Manifold m)
        {
            m = new Manifold();
            Vec2 c = xf.ToLocal(center);
            Vec2[] v = poly.Vertices;
            Vec2[] n = poly.Normals;

            // The face the centre is farthest out of.
            int face = 0;
            float maxSeparation = float.MinValue;
            for (int i = 0; i < v.Length; i++)
            {
                float s = Vec2.Dot(n[i], c - v[i]);
                if (s > maxSeparation)
                {
                    maxSeparation = s;
                    face = i;
                }
            }
            if (maxSeparation > radius)
            {
                return false;
            }

            Vec2 normal = n[face];
            float separation = maxSeparation;
            if (maxSeparation > 0f)
            {
                // The centre is outside: use the closest point of the outline.
                float best = float.MaxValue;
                Vec2 closest = Vec2.Zero;
                for (int i = 0; i < v.Length; i++)
                {
                    Vec2 p = ClosestOnSegment(v[i], v[(i + 1) % v.Length], c);
                    float dist = (c - p).Length();
                    if (dist < best)
                    {
                        best = dist;
                        closest = p;
                    }
                }
                if (best > radius)
                {
                    return false;
                }
                if (best > 1e-6f)
                {
                    normal = Vec2.Mul(c - closest, 1f / best);
                }
                separation = best;
            }

            m.Normal = xf.Rotate(normal);
            m.Depth = radius - separation;
            m.Point = xf.ToWorld(c - Vec2.Mul(normal, 0.5f * (radius + separation)));
            return true;
        }

        private static Vec2 ClosestOnSegment(Vec2 a, Vec2 b, Vec2 p)
        {
            Vec2 ab = b - a;
            float t = Vec2.Dot(p - a, ab) / Math.Max(ab.LengthSquared(), 1e-12f);
            t = Math.Max(0f, Math.Min(1f, t));
            return a + Vec2.Mul(ab, t);
        }

        private static bool Polygons(PolygonShape a, XForm xa, PolygonShape b, XForm xb, out Manifold m)
        {
            m = new Manifold();
            Vec2[] va, na, vb, nb;
            a.ToWorld(xa, out va, out na);
            b.ToWorld(xb, out vb, out nb);

            int faceA, vertexB;
            int faceB, vertexA;
            float separationA = MaxSeparation(va, na, vb, out faceA, out vertexB);
            float separationB = MaxSeparation(vb, nb, va, out faceB, out vertexA);
            if (separationA > 0f || separationB > 0f)
            {
                return false;
            }

            Vec2 deepest;
            if (separationA >= separationB)
            {
                m.Normal = na[faceA];
                m.Depth = -separationA;
                deepest = vb[vertexB] + Vec2.Mul(m.Normal, 0.5f * m.Depth);
            }
            else
            {
                m.Normal = Vec2.Neg(nb[faceB]);
                m.Depth = -separationB;
                deepest = va[vertexA] + Vec2.Mul(nb[faceB], 0.5f * m.Depth);
            }

            // The contact point is the middle of the corners lying inside the other polygon, or
            // the deepest corner when none does.
            Vec2 sum = Vec2.Zero;
            int count = 0;
            foreach (Vec2 p in vb)
            {
                if (Inside(va, na, p))
                {
                    sum = sum + p;
                    count++;
                }
            }
            foreach (Vec2 p in va)
            {
                if (Inside(vb, nb, p))
                {
                    sum = sum + p;
                    count++;
                }
            }
            m.Point = count > 0 ? Vec2.Mul(sum, 1f / count) : deepest;
            return true;
        }

        /// <summary>
        /// The largest separation of the points from one of the faces, with that face and the
        /// point deepest behind it.
        /// </summary>
        private static float MaxSeparation(Vec2[] v, Vec2[] n, Vec2[] points, out int face, out int deepest)
        {
            face = 0;
            deepest = 0;
            float max = float.MinValue;
            for (int i = 0; i < v.Length; i++)
            {
                float min = float.MaxValue;
                int index = 0;
                for (int j = 0; j < points.Length; j++)
                {
                    float s = Vec2.Dot(n[i], points[j] - v[i]);
                    if (s < min)
                    {
                        min = s;
                        index = j;
                    }
                }
                if (min > max)
                {
                    max = min;
                    face = i;
                    deepest = index;
                }
            }
            return max;
        }

        private static bool Inside(Vec2[] v, Vec2[] n, Vec2 p)
        {
            for (int i = 0; i < v.Length; i++)
            {
                if (Vec2.Dot(n[i], p - v[i]) > 0f)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
