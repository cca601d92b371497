// A stand-in for the Unity engine, not Unity: the maths types as the scripts in src/ and the host
// use them, handing the matrix and rotation work on to System.Numerics.
using System;
using SN = System.Numerics;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180f;

        public static float Abs(float f) { return Math.Abs(f); }
        public static float Max(float a, float b) { return Math.Max(a, b); }
        public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
        public static float Cos(float f) { return (float)Math.Cos(f); }
        public static float Sin(float f) { return (float)Math.Sin(f); }
        public static float Tan(float f) { return (float)Math.Tan(f); }
        /// <summary>
        /// Math.Clamp throws ArgumentException when min is greater than max; Unity's Mathf.Clamp
        /// does not throw in that case.
        /// </summary>
        public static float Clamp(float value, float min, float max) { return Math.Clamp(value, min, max); }
        public static int Clamp(int value, int min, int max) { return Math.Clamp(value, min, max); }
        public static int RoundToInt(float f) { return (int)Math.Round(f); }

        /// <summary>
        /// t is clamped to the range 0 to 1.
        /// </summary>
        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * Clamp(t, 0f, 1f);
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 one { get { return new Vector3(1, 1, 1); } }
        public static Vector3 up { get { return new Vector3(0, 1, 0); } }
        public static Vector3 down { get { return new Vector3(0, -1, 0); } }
        public static Vector3 forward { get { return new Vector3(0, 0, 1); } }

        public float magnitude { get { return Mathf.Sqrt(x * x + y * y + z * z); } }
        public Vector3 normalized { get { return Normalize(this); } }

        public static Vector3 Normalize(Vector3 value)
        {
            float length = value.magnitude;
            return length > 1e-5f ? value / length : zero;
        }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            return a + (b - a) * Mathf.Clamp(t, 0f, 1f);
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            return (a - b).magnitude;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }

        internal SN.Vector3 ToNumerics() { return new SN.Vector3(x, y, z); }
        internal static Vector3 From(SN.Vector3 v) { return new Vector3(v.X, v.Y, v.Z); }

        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2); }
        public override string ToString() { return $"({x:F2}, {y:F2}, {z:F2})"; }
    }

    public struct Vector4
    {
        public float x, y, z, w;

        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public Vector4(float x, float y, float z) : this(x, y, z, 0) { }
        public Vector4(float x, float y) : this(x, y, 0, 0) { }

        public static Vector4 zero { get { return new Vector4(0, 0, 0, 0); } }

        public void Set(float newX, float newY, float newZ, float newW)
        {
            x = newX; y = newY; z = newZ; w = newW;
        }

        public static Vector4 Lerp(Vector4 a, Vector4 b, float t)
        {
            t = Mathf.Clamp(t, 0f, 1f);
            return new Vector4(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t);
        }

        public static implicit operator Vector4(Vector3 v) { return new Vector4(v.x, v.y, v.z, 0); }
        public static implicit operator Vector3(Vector4 v) { return new Vector3(v.x, v.y, v.z); }

        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1); }
        public override string ToString() { return $"({x:F2}, {y:F2}, {z:F2}, {w:F2})"; }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1) { }

        public static Color white { get { return new Color(1, 1, 1, 1); } }
        public static Color black { get { return new Color(0, 0, 0, 1); } }
        public static Color red { get { return new Color(1, 0, 0, 1); } }

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp(t, 0f, 1f);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        public override int GetHashCode() { return ((Vector4)this).GetHashCode(); }
        public override string ToString() { return $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})"; }

        public static implicit operator Vector4(Color c) { return new Vector4(c.r, c.g, c.b, c.a); }
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

        /// <summary>
        /// Degrees, turned about z, then x, then y.
        /// </summary>
        public static Quaternion Euler(float x, float y, float z)
        {
            return From(SN.Quaternion.CreateFromYawPitchRoll(y * Mathf.Deg2Rad, x * Mathf.Deg2Rad, z * Mathf.Deg2Rad));
        }

        /// <summary>
        /// z follows forward and y leans toward up; when the two are parallel, y leans toward world
        /// forward instead.
        /// </summary>
        public static Quaternion LookRotation(Vector3 forward)
        {
            var f = SN.Vector3.Normalize(forward.ToNumerics());
            var up = Math.Abs(f.Y) > 0.9999f ? SN.Vector3.UnitZ : SN.Vector3.UnitY;
            // CreateWorld points its -z along the vector it is given, so it is handed -forward.
            return From(SN.Quaternion.CreateFromRotationMatrix(SN.Matrix4x4.CreateWorld(SN.Vector3.Zero, -f, up)));
        }

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            return Vector3.From(SN.Vector3.Transform(point.ToNumerics(), rotation.ToNumerics()));
        }

        internal SN.Quaternion ToNumerics() { return new SN.Quaternion(x, y, z, w); }
        static Quaternion From(SN.Quaternion q) { return new Quaternion(q.X, q.Y, q.Z, q.W); }
    }

    public struct Matrix4x4
    {
        // Held transposed: the rows of this System.Numerics matrix are this matrix's columns, so
        // its row-vector products give Unity's column-vector ones.
        SN.Matrix4x4 m_Transposed;

        Matrix4x4(SN.Matrix4x4 transposed) { m_Transposed = transposed; }

        public static Matrix4x4 zero { get { return new Matrix4x4(); } }

        public Matrix4x4(Vector4 column0, Vector4 column1, Vector4 column2, Vector4 column3)
        {
            m_Transposed = new SN.Matrix4x4(
                column0.x, column0.y, column0.z, column0.w,
                column1.x, column1.y, column1.z, column1.w,
                column2.x, column2.y, column2.z, column2.w,
                column3.x, column3.y, column3.z, column3.w);
        }

        /// <summary>
        /// Read-only in this stub, while Unity's indexer can also set an element.
        /// </summary>
        public float this[int row, int column]
        {
            get { return m_Transposed[column, row]; }
        }

        public Matrix4x4 inverse
        {
            get
            {
                SN.Matrix4x4.Invert(m_Transposed, out var result);
                return new Matrix4x4(result);
            }
        }

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            return new Matrix4x4(SN.Matrix4x4.CreateScale(s.ToNumerics()) * SN.Matrix4x4.CreateFromQuaternion(q.ToNumerics()) * SN.Matrix4x4.CreateTranslation(pos.ToNumerics()));
        }

        /// <summary>
        /// System.Numerics' Vector3.Transform adds the translation but never divides by w, so this
        /// behaves like Unity's MultiplyPoint3x4; Unity's MultiplyPoint also divides by the
        /// resulting w, which matters for projection matrices.
        /// </summary>
        public Vector3 MultiplyPoint(Vector3 point)
        {
            return Vector3.From(SN.Vector3.Transform(point.ToNumerics(), m_Transposed));
        }

        public override string ToString()
        {
            var m = this;
            string Row(int r) => $"{m[r, 0]:F3} {m[r, 1]:F3} {m[r, 2]:F3} {m[r, 3]:F3}";
            return $"[{Row(0)} | {Row(1)} | {Row(2)} | {Row(3)}]";
        }
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            extents = size * 0.5f;
        }

        public Vector3 size
        {
            get { return extents * 2f; }
            set { extents = value * 0.5f; }
        }

        public override string ToString() { return $"Center: {center}, Extents: {extents}"; }
    }

    /// <summary>
    /// The points p with dot(normal, p) + distance &gt;= 0 lie on the side the normal faces.
    /// </summary>
    public struct Plane
    {
        public Vector3 normal;
        public float distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            normal = inNormal.normalized;
            distance = -Dot(normal, inPoint);
        }

        public float GetDistanceToPoint(Vector3 point)
        {
            return Dot(normal, point) + distance;
        }

        static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
    }

    public struct LayerMask
    {
        int m_Mask;

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }
    }
}
