// Stand-in for the Box2DX physics engine, written for the Moonwalk port.
// Only the members the game calls are public; the rest is internal plumbing.

using System;

namespace Box2DX.Common
{
    /// <summary>
    /// A 2D vector. It is a struct so callers can write through its fields.
    /// </summary>
    public struct Vec2
    {
        public float X;
        public float Y;

        public Vec2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float Length()
        {
            return (float)Math.Sqrt(X * X + Y * Y);
        }

        public static Vec2 operator +(Vec2 a, Vec2 b)
        {
            return new Vec2(a.X + b.X, a.Y + b.Y);
        }

        public static Vec2 operator -(Vec2 a, Vec2 b)
        {
            return new Vec2(a.X - b.X, a.Y - b.Y);
        }

        internal static readonly Vec2 Zero = new Vec2(0f, 0f);

        internal float LengthSquared()
        {
            return X * X + Y * Y;
        }

        internal static Vec2 Mul(Vec2 v, float s)
        {
            return new Vec2(v.X * s, v.Y * s);
        }

        internal static Vec2 Neg(Vec2 v)
        {
            return new Vec2(-v.X, -v.Y);
        }

        internal static float Dot(Vec2 a, Vec2 b)
        {
            return a.X * b.X + a.Y * b.Y;
        }

        /// <summary>The z part of the 3D cross product a x b.</summary>
        internal static float Cross(Vec2 a, Vec2 b)
        {
            return a.X * b.Y - a.Y * b.X;
        }

        /// <summary>The cross product w x r of a scalar (z axis) and a vector.</summary>
        internal static Vec2 Cross(float w, Vec2 r)
        {
            return new Vec2(-w * r.Y, w * r.X);
        }

        /// <summary>Unit vector along v, or the zero vector when v is (almost) zero.</summary>
        internal static Vec2 Normalize(Vec2 v)
        {
            float length = v.Length();
            return length > 1e-9f ? Mul(v, 1f / length) : Zero;
        }
    }

    /// <summary>
    /// A body's position and rotation.
    /// </summary>
    public struct XForm
    {
        internal Vec2 Position;
        internal float Cos;
        internal float Sin;

        internal XForm(Vec2 position, float angle)
        {
            Position = position;
            Cos = (float)Math.Cos(angle);
            Sin = (float)Math.Sin(angle);
        }

        /// <summary>Rotates a local direction into world space.</summary>
        internal Vec2 Rotate(Vec2 v)
        {
            return new Vec2(Cos * v.X - Sin * v.Y, Sin * v.X + Cos * v.Y);
        }

        /// <summary>Rotates a world direction into local space.</summary>
        internal Vec2 RotateBack(Vec2 v)
        {
            return new Vec2(Cos * v.X + Sin * v.Y, -Sin * v.X + Cos * v.Y);
        }

        /// <summary>Turns a local point into a world point.</summary>
        internal Vec2 ToWorld(Vec2 local)
        {
            return Position + Rotate(local);
        }

        /// <summary>Turns a world point into a local point.</summary>
        internal Vec2 ToLocal(Vec2 world)
        {
            return RotateBack(world - Position);
        }
    }
}
