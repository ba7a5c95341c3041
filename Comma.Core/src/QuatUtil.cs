/*
 * Quaternion helpers that keep x, y, z in A, B, C and the scalar w in D, the layout both
 * FromRotationTransform and Rotate rely on. Normalize is the shared step: it is applied to the
 * matrix extraction result and to both Slerp inputs. Rotate expects a unit quaternion, which the
 * other helpers produce.
 */
using Rhino.Geometry;
using System;

namespace Comma.Core
{
    /// <summary>
    /// Small quaternion helpers: normalize, matrix→quaternion, slerp, and vector rotation.
    /// </summary>
    public static class QuatUtil
    {
        public static Quaternion Normalize(Quaternion q)
        {
            // A zero-length input maps to (0, 0, 0, 1), the identity in this layout, instead of
            // dividing by zero.
            double m = Math.Sqrt(q.A * q.A + q.B * q.B + q.C * q.C + q.D * q.D);
            if (m <= 0.0) return new Quaternion(0, 0, 0, 1);
            double inv = 1.0 / m;
            return new Quaternion(q.A * inv, q.B * inv, q.C * inv, q.D * inv);
        }

        /// <summary>
        /// Extract a unit quaternion from the UPPER-LEFT 3x3 of a (rigid) transform.
        /// Assumes the transform is a rotation (translation / scale ignored).
        /// </summary>
        public static Quaternion FromRotationTransform(Transform t)
        {
            double m00 = t.M00, m01 = t.M01, m02 = t.M02;
            double m10 = t.M10, m11 = t.M11, m12 = t.M12;
            double m20 = t.M20, m21 = t.M21, m22 = t.M22;

            // Each branch divides by s built from the largest of the trace and the diagonal terms,
            // keeping the divisor away from zero. For the identity matrix the trace is 3, so s =
            // 4, w = 1 and x = y = z = 0.
            double trace = m00 + m11 + m22;
            double x, y, z, w;
            if (trace > 0.0)
            {
                double s = Math.Sqrt(trace + 1.0) * 2.0;   // 4*w
                w = 0.25 * s;
                x = (m21 - m12) / s;
                y = (m02 - m20) / s;
                z = (m10 - m01) / s;
            }
            else if (m00 > m11 && m00 > m22)
            {
                double s = Math.Sqrt(1.0 + m00 - m11 - m22) * 2.0;  // 4*x
                w = (m21 - m12) / s;
                x = 0.25 * s;
                y = (m01 + m10) / s;
                z = (m02 + m20) / s;
            }
            else if (m11 > m22)
            {
                double s = Math.Sqrt(1.0 + m11 - m00 - m22) * 2.0;  // 4*y
                w = (m02 - m20) / s;
                x = (m01 + m10) / s;
                y = 0.25 * s;
                z = (m12 + m21) / s;
            }
            else
            {
                double s = Math.Sqrt(1.0 + m22 - m00 - m11) * 2.0;  // 4*z
                w = (m10 - m01) / s;
                x = (m02 + m20) / s;
                y = (m12 + m21) / s;
                z = 0.25 * s;
            }
            // Renormalizing absorbs rounding and any slight non-orthogonality in the matrix.
            return Normalize(new Quaternion(x, y, z, w));
        }

        /// <summary>
        /// Spherical linear interpolation between two unit quaternions.
        /// </summary>
        public static Quaternion Slerp(Quaternion q0, Quaternion q1, double t)
        {
            // Out-of-range t returns an input unchanged, without normalizing it.
            if (t <= 0.0) return q0;
            if (t >= 1.0) return q1;

            q0 = Normalize(q0);
            q1 = Normalize(q1);

            double dot = q0.A * q1.A + q0.B * q1.B + q0.C * q1.C + q0.D * q1.D;
            // q and −q give the same rotation, so flipping one makes the interpolation take the
            // shorter arc.
            if (dot < 0.0)
            {
                q1 = new Quaternion(-q1.A, -q1.B, -q1.C, -q1.D);
                dot = -dot;
            }

            // Nearly parallel — fall back to a cheap normalized lerp.
            if (dot > 0.9995)
            {
                return Normalize(new Quaternion(
                    q0.A + t * (q1.A - q0.A),
                    q0.B + t * (q1.B - q0.B),
                    q0.C + t * (q1.C - q0.C),
                    q0.D + t * (q1.D - q0.D)));
            }

            // The clamp keeps Acos in its domain. The near-parallel cutoff above keeps sinTheta0
            // from nearing zero.
            double theta0 = Math.Acos(Math.Max(-1.0, Math.Min(1.0, dot)));
            double theta = theta0 * t;
            double sinTheta0 = Math.Sin(theta0);
            // This equals sin(theta0 − theta) / sin(theta0). With dot = 0 and t = 0.5, theta0 =
            // π/2 and theta = π/4, so s0 = s1 ≈ 0.707.
            double s0 = Math.Cos(theta) - dot * Math.Sin(theta) / sinTheta0;
            double s1 = Math.Sin(theta) / sinTheta0;

            // No final normalize: unit inputs already yield a unit result.
            return new Quaternion(
                s0 * q0.A + s1 * q1.A,
                s0 * q0.B + s1 * q1.B,
                s0 * q0.C + s1 * q1.C,
                s0 * q0.D + s1 * q1.D);
        }

        /// <summary>
        /// Rotate vector v by quaternion q (v' = v + 2·cross(q.xyz, cross(q.xyz, v) + q.w·v)).
        /// </summary>
        public static Vector3d Rotate(Quaternion q, Vector3d v)
        {
            // Example: a 90° turn about Z is (0, 0, 0.707, 0.707). For v = (1, 0, 0), c1 = (0,
            // 0.707, 0) and c2 = (−0.5, 0, 0), so the result is (1, 0, 0) + 2·(−0.5, 0.5, 0) = (0,
            // 1, 0).
            var u = new Vector3d(q.A, q.B, q.C);
            var s = q.D;
            var c1 = Vector3d.CrossProduct(u, v);
            var c2 = Vector3d.CrossProduct(u, c1);
            return v + 2.0 * (s * c1 + c2);
        }
    }
}
