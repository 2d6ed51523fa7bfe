// Stands in for Unity's engine, which can't run here: its math types, doing real math.
using System;
using System.Globalization;

namespace UnityEngine {
    public struct Vector3 {
        public float x, y, z;

        public Vector3 (float x, float y, float z) {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 up { get { return new Vector3(0, 1, 0); } }
        public static Vector3 left { get { return new Vector3(-1, 0, 0); } }
        public static Vector3 forward { get { return new Vector3(0, 0, 1); } }

        public float sqrMagnitude { get { return x * x + y * y + z * z; } }
        internal float magnitude { get { return (float)Math.Sqrt(sqrMagnitude); } }
        /// <summary>
        /// A zero vector gives NaN components here, unlike Unity, which returns the zero vector.
        /// </summary>
        internal Vector3 normalized { get { return this * (1 / magnitude); } }

        public static Vector3 operator + (Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator - (Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator - (Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
        public static Vector3 operator * (Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }

        internal static float Dot (Vector3 a, Vector3 b) {
            return a.x * b.x + a.y * b.y + a.z * b.z;
        }

        internal static Vector3 Cross (Vector3 a, Vector3 b) {
            return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }

        /// <summary>
        /// In degrees; 0 when either vector is zero.
        /// </summary>
        public static float Angle (Vector3 from, Vector3 to) {
            var length = Math.Sqrt(from.sqrMagnitude * to.sqrMagnitude);
            return length < 1e-15 ? 0 : (float)(Math.Acos(Math.Clamp(Dot(from, to) / length, -1, 1)) * 180 / Math.PI);
        }

        public override string ToString () {
            return string.Format(CultureInfo.InvariantCulture, "({0:0.0}, {1:0.0}, {2:0.0})", x, y, z);
        }
    }

    public struct Vector2 {
        public float x, y;

        public static implicit operator Vector2 (Vector3 v) {
            return new Vector2 { x = v.x, y = v.y };
        }
    }

    public struct Quaternion {
        internal float x, y, z, w;

        internal Quaternion (float x, float y, float z, float w) {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

        public static Quaternion operator * (Quaternion a, Quaternion b) {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
                a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        /// <summary>
        /// Rotates the vector.
        /// </summary>
        public static Vector3 operator * (Quaternion q, Vector3 v) {
            var u = new Vector3(q.x, q.y, q.z);
            var t = Vector3.Cross(u, v) * 2;
            return v + t * q.w + Vector3.Cross(u, t);
        }

        internal Quaternion Inverse () {
            return new Quaternion(-x, -y, -z, w);
        }

        internal static Quaternion AngleAxis (float degrees, Vector3 axis) {
            var half = degrees * Math.PI / 360;
            var a = axis.normalized * (float)Math.Sin(half);
            return new Quaternion(a.x, a.y, a.z, (float)Math.Cos(half));
        }

        /// <summary>
        /// The rotation whose forward is the given direction and whose up lies toward the given up.
        /// </summary>
        public static Quaternion LookRotation (Vector3 forward, Vector3 up) {
            var f = forward.normalized;
            var r = Vector3.Cross(up, f).normalized;
            var u = Vector3.Cross(f, r);
            var trace = r.x + u.y + f.z;
            if (trace > 0) {
                var s = (float)Math.Sqrt(trace + 1) * 2;
                return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, s / 4);
            }
            if (r.x > u.y && r.x > f.z) {
                var s = (float)Math.Sqrt(1 + r.x - u.y - f.z) * 2;
                return new Quaternion(s / 4, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
            }
            if (u.y > f.z) {
                var s = (float)Math.Sqrt(1 + u.y - r.x - f.z) * 2;
                return new Quaternion((u.x + r.y) / s, s / 4, (f.y + u.z) / s, (f.x - r.z) / s);
            }
            var sz = (float)Math.Sqrt(1 + f.z - r.x - u.y) * 2;
            return new Quaternion((f.x + r.z) / sz, (f.y + u.z) / sz, sz / 4, (r.y - u.x) / sz);
        }

        /// <summary>
        /// Turns from toward to by at most maxDegreesDelta.
        /// </summary>
        public static Quaternion RotateTowards (Quaternion from, Quaternion to, float maxDegreesDelta) {
            var dot = from.x * to.x + from.y * to.y + from.z * to.z + from.w * to.w;
            if (dot < 0) {
                to = new Quaternion(-to.x, -to.y, -to.z, -to.w);
                dot = -dot;
            }
            var angle = Math.Acos(Math.Min(dot, 1));
            if (angle < 1e-6) {
                return to;
            }
            var t = Math.Min(1, maxDegreesDelta * Math.PI / 360 / angle);
            var a = (float)(Math.Sin((1 - t) * angle) / Math.Sin(angle));
            var b = (float)(Math.Sin(t * angle) / Math.Sin(angle));
            return new Quaternion(a * from.x + b * to.x, a * from.y + b * to.y, a * from.z + b * to.z, a * from.w + b * to.w);
        }
    }

    public static class Mathf {
        public const float PI = (float)Math.PI;

        public static float Cos (float f) { return (float)Math.Cos(f); }
        public static float Abs (float f) { return Math.Abs(f); }
        public static float Min (float a, float b) { return Math.Min(a, b); }
        public static float Max (float a, float b) { return Math.Max(a, b); }
    }

    public static class Random {
        /// <summary>
        /// A fixed seed of 0 makes every run draw the same numbers, unlike Unity, which seeds
        /// differently each run.
        /// </summary>
        internal static System.Random s_random = new System.Random(0);

        public static float Range (float min, float max) {
            // The max is never returned here, unlike Unity's float Range, which includes it.
            return min + (float)s_random.NextDouble() * (max - min);
        }

        public static Vector3 onUnitSphere {
            get {
                Vector3 v;
                do {
                    v = new Vector3(Range(-1, 1), Range(-1, 1), Range(-1, 1));
                } while (v.sqrMagnitude > 1 || v.sqrMagnitude < 1e-4f);
                return v.normalized;
            }
        }
    }

    public struct Bounds {
        internal Vector3 m_center, m_extents;

        internal Bounds (Vector3 center, Vector3 extents) {
            m_center = center;
            m_extents = extents;
        }

        public bool Contains (Vector3 point) {
            return (ClosestPoint(point) - point).sqrMagnitude == 0;
        }

        internal Vector3 ClosestPoint (Vector3 point) {
            var min = m_center - m_extents;
            var max = m_center + m_extents;
            return new Vector3(Math.Clamp(point.x, min.x, max.x), Math.Clamp(point.y, min.y, max.y), Math.Clamp(point.z, min.z, max.z));
        }
    }

    public struct Color {
        public float r, g, b, a;

        internal Color (float r, float g, float b, float a) {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color clear { get { return new Color(0, 0, 0, 0); } }
        public static Color white { get { return new Color(1, 1, 1, 1); } }
        public static Color green { get { return new Color(0, 1, 0, 1); } }
        public static Color yellow { get { return new Color(1, 0.92f, 0.016f, 1); } }
        public static Color red { get { return new Color(1, 0, 0, 1); } }
        public static Color magenta { get { return new Color(1, 0, 1, 1); } }
    }

    public struct Rect {
        public float x, y, width, height;

        public Rect (float x, float y, float width, float height) {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    /// <summary>
    /// Only the value of GUI.matrix: the rotation, in degrees, that GUIUtility.RotateAroundPivot
    /// put into it.
    /// </summary>
    public struct Matrix4x4 {
        internal float m_rotation;
    }
}
