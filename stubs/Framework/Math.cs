// Stand-in for XNA 3.1's math types (Vector2, Vector3, Matrix, MathHelper, BoundingBox,
// BoundingSphere, Rectangle): real math, row vectors as in XNA; System.Numerics does the matrix work.
using System;
using System.Collections.Generic;
using System.Globalization;
using N = System.Numerics;

namespace Microsoft.Xna.Framework
{
    public enum PlayerIndex
    {
        One,
        Two,
        Three,
        Four
    }

    public static class MathHelper
    {
        public const float Pi = (float)Math.PI;
        public const float TwoPi = (float)(Math.PI * 2);
        public const float PiOver4 = (float)(Math.PI / 4);

        public static float ToRadians(float degrees)
        {
            return (float)(degrees * Math.PI / 180);
        }

        public static float Clamp(float value, float min, float max)
        {
            return value < min ? min : (value > max ? max : value);
        }
    }

    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            // Returns a box with Min at float.MaxValue and Max at float.MinValue when no points
            // are given, where XNA throws ArgumentException for an empty sequence.
            X = x;
            Y = y;
        }

        public static Vector2 Zero { get { return new Vector2(); } }

        public float Length()
        {
            return (float)Math.Sqrt(X * X + Y * Y);
        }

        public void Normalize()
        {
            float length = Length();
            X /= length;
            Y /= length;
        }

        public static Vector2 Lerp(Vector2 value1, Vector2 value2, float amount)
        {
            return value1 + (value2 - value1) * amount;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.X + b.X, a.Y + b.Y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.X - b.X, a.Y - b.Y); }
        public static Vector2 operator *(Vector2 a, float s) { return new Vector2(a.X * s, a.Y * s); }
        public static Vector2 operator /(Vector2 a, float s) { return new Vector2(a.X / s, a.Y / s); }
    }

    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 Zero { get { return new Vector3(); } }
        public static Vector3 Up { get { return new Vector3(0, 1, 0); } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3 operator *(Vector3 a, float s) { return new Vector3(a.X * s, a.Y * s, a.Z * s); }
        public static Vector3 operator *(float s, Vector3 a) { return new Vector3(a.X * s, a.Y * s, a.Z * s); }

        /// <summary>As XNA: "{X:1 Y:2 Z:3}".</summary>
        public override string ToString()
        {
            CultureInfo c = CultureInfo.CurrentCulture;
            return "{X:" + X.ToString(c) + " Y:" + Y.ToString(c) + " Z:" + Z.ToString(c) + "}";
        }

        internal N.Vector3 ToNumerics()
        {
            return new N.Vector3(X, Y, Z);
        }

        internal static Vector3 From(N.Vector3 v)
        {
            return new Vector3(v.X, v.Y, v.Z);
        }
    }

    /// <summary>A 4x4 matrix for row vectors (as XNA), kept as a System.Numerics matrix.</summary>
    public struct Matrix
    {
        /// <summary>
        /// The whole matrix is this one internal field, so code cannot read or set single elements
        /// the way XNA's public M11 to M44 fields allow.
        /// </summary>
        internal N.Matrix4x4 m;

        Matrix(N.Matrix4x4 m)
        {
            this.m = m;
        }

        public static Matrix Identity { get { return new Matrix(N.Matrix4x4.Identity); } }

        public static Matrix CreateScale(float scale)
        {
            return new Matrix(N.Matrix4x4.CreateScale(scale));
        }

        public static Matrix CreateTranslation(Vector3 position)
        {
            return new Matrix(N.Matrix4x4.CreateTranslation(position.ToNumerics()));
        }

        public static Matrix CreateRotationY(float radians)
        {
            return new Matrix(N.Matrix4x4.CreateRotationY(radians));
        }

        public static Matrix CreateFromYawPitchRoll(float yaw, float pitch, float roll)
        {
            return new Matrix(N.Matrix4x4.CreateFromYawPitchRoll(yaw, pitch, roll));
        }

        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            return new Matrix(N.Matrix4x4.CreateLookAt(cameraPosition.ToNumerics(), cameraTarget.ToNumerics(), cameraUpVector.ToNumerics()));
        }

        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance)
        {
            return new Matrix(N.Matrix4x4.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearPlaneDistance, farPlaneDistance));
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            return new Matrix(a.m * b.m);
        }
    }

    public struct BoundingBox
    {
        public Vector3 Min;
        public Vector3 Max;

        public BoundingBox(Vector3 min, Vector3 max)
        {
            Min = min;
            Max = max;
        }

        public static BoundingBox CreateFromPoints(IEnumerable<Vector3> points)
        {
            N.Vector3 min = new N.Vector3(float.MaxValue), max = new N.Vector3(float.MinValue);
            foreach (Vector3 p in points)
            {
                min = N.Vector3.Min(min, p.ToNumerics());
                max = N.Vector3.Max(max, p.ToNumerics());
            }
            return new BoundingBox(Vector3.From(min), Vector3.From(max));
        }
    }

    public struct BoundingSphere
    {
        public Vector3 Center;
        public float Radius;

        public BoundingSphere(Vector3 center, float radius)
        {
            Center = center;
            Radius = radius;
        }

        public bool Intersects(BoundingSphere sphere)
        {
            float reach = Radius + sphere.Radius;
            return N.Vector3.DistanceSquared(Center.ToNumerics(), sphere.Center.ToNumerics()) <= reach * reach;
        }

        /// <summary>True when the box's nearest point to the centre lies within the radius.</summary>
        public bool Intersects(BoundingBox box)
        {
            N.Vector3 c = Center.ToNumerics();
            N.Vector3 nearest = N.Vector3.Clamp(c, box.Min.ToNumerics(), box.Max.ToNumerics());
            return N.Vector3.DistanceSquared(c, nearest) <= Radius * Radius;
        }
    }

    public struct Rectangle
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Rectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }
}
