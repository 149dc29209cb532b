// Stand-in for UnityEngine (Unity engine core): Quaternion.
using System;

namespace UnityEngine
{
    public struct Quaternion
    {
        /// <summary>
        /// These components and the constructor below are internal here, while Unity exposes x, y,
        /// z, w and the four-argument constructor as public.
        /// </summary>
        internal float x, y, z, w;
        internal Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        // Degrees; applied about z, then x, then y (Unity's order).
        public static Quaternion Euler(float x, float y, float z)
        {
            Quaternion Axis(float deg, float ax, float ay, float az)
            {
                double h = deg * Math.PI / 360.0; float s = (float)Math.Sin(h);
                return new Quaternion(ax * s, ay * s, az * s, (float)Math.Cos(h));
            }
            return Axis(y, 0, 1, 0) * Axis(x, 1, 0, 0) * Axis(z, 0, 0, 1);
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        // Stand-in helpers for the Transform hierarchy (not Unity API).
        internal Quaternion InverseInternal() => new Quaternion(-x, -y, -z, w);
        internal Vector3 RotateInternal(Vector3 v)
        {
            Quaternion r = this * new Quaternion(v.x, v.y, v.z, 0f) * InverseInternal();
            return new Vector3(r.x, r.y, r.z);
        }

        public override string ToString() => $"({x:F3}, {y:F3}, {z:F3}, {w:F3})";
    }
}
