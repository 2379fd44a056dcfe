/*
 * Provides 2D vector arithmetic and arc-length measurement for quadratic Bezier curves and for
 * smooth curves through a list of points. Spline turns the points into a chain of cubic segments,
 * one per pair of neighbouring points. Its control points come from neighbour differences scaled
 * by tension, with the indices clamped at the ends. It then sums the segment lengths or picks a
 * middle point. Bezier2 offers a closed-form quadratic arc length plus a sampled one. V2D converts
 * implicitly to and from PointF, so float points enter the double math and come back as floats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace FastBezier
{
    struct V2D
    {
        public double X;
        public double Y;

        public override bool Equals(object obj)
        {
            if (obj is V2D)
            {
                V2D sec = (V2D)obj;
                if (sec.X == this.X && sec.Y == this.Y)
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        public override int GetHashCode()
        {
            return 17 * (17 * X.GetHashCode() + Y.GetHashCode());
        }

        public double Length { get { return Math.Sqrt(X * X + Y * Y); } }

        /// <summary>
        /// This is an exact comparison, so tiny nonzero components do not count as zero.
        /// </summary>
        public bool Zero { get { return X == 0 && Y == 0; } }

        public V2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Equality is exact on both coordinates with no tolerance, the same as Equals.
        /// </summary>
        public static bool operator ==(V2D a, V2D b)
        {
            if (a != null && b != null && a.X == b.X && a.Y == b.Y)
                return true;
            else
                return false;
        }

        public static bool operator !=(V2D a, V2D b)
        {
            if (a != null && b != null && a.X == b.X && a.Y == b.Y)
                return false;
            else
                return true;
        }


        public static V2D operator +(V2D a, V2D b)
        {
            return new V2D(a.X + b.X, a.Y + b.Y);
        }

        public static V2D operator -(V2D a, V2D b)
        {
            return new V2D(a.X - b.X, a.Y - b.Y);
        }

        public static V2D operator -(V2D a)
        {
            return new V2D(-a.X, -a.Y);
        }

        public static V2D operator +(V2D a)
        {
            return new V2D(a.X, a.Y);
        }

        public static V2D operator *(V2D a, double k)
        {
            return new V2D(k * a.X, k * a.Y);
        }

        public static V2D operator *(double k, V2D a)
        {
            return new V2D(k * a.X, k * a.Y);
        }

        public static V2D operator /(V2D a, double k)
        {
            return new V2D(a.X / k, a.Y / k);
        }

        /// <summary>
        /// Divides k by each component separately. Under IEEE rules a zero component gives
        /// infinity, or NaN when k is also zero.
        /// </summary>
        public static V2D operator /(double k, V2D a)
        {
            return new V2D(k / a.X, k / a.Y);
        }

        public double Dot(V2D a)
        {
            return X * a.X + Y * a.Y;
        }

        /// <summary>
        /// t = 0 gives a and t = 1 gives b. Values outside 0 to 1 extrapolate along the line.
        /// </summary>
        public static V2D Interpolate(V2D a, V2D b, double t)
        {
            return new V2D(a.X * (1 - t) + b.X * t, a.Y * (1 - t) + b.Y * t);
        }

        /// <summary>
        /// Narrowing to float can lose precision.
        /// </summary>
        public static implicit operator PointF(V2D v)
        {
            return new PointF((float)v.X, (float)v.Y);
        }

        public static implicit operator V2D(PointF p)
        {
            return new V2D(p.X, p.Y);
        }

    }

    /// <summary>
    /// A quadratic curve from A to C that is pulled toward control point B.
    /// </summary>
    class Bezier2
    {
        /// <summary>
        /// Divided by the end-point distance to get the t step in InterpolatedLength.
        /// </summary>
        protected const double InterpolationPrecision = 0.001;
        public V2D A;
        public V2D B;
        public V2D C;

        public Bezier2(V2D a, V2D b, V2D c)
        {
            A = a;
            B = b;
            C = c;
        }

        /// <summary>
        /// P(0) = A and P(1) = C. B shapes the curve but in general does not lie on it.
        /// </summary>
        public V2D P(double t)
        {
            return (1 - t) * (1 - t) * A + 2 * t * (1 - t) * B + t * t * C;
        }

        public double Length
        {
            get
            {
                // Degenerate cases are handled first. When A equals C the curve goes out toward B
                // and back, turning at the midpoint of A and B at t = 0.5, so its length is |A -
                // B|. When B equals an end point, the curve is the straight segment from A to C.
                if (A == C)
                    if (A == B)
                        return 0;
                    else
                        return (A - B).Length;
                if (B == A || B == C)
                    return (A - C).Length;
                else
                {
                    // With v1 = B - A and v2 = A - 2B + C, P'(t) = 2(v1 + t v2), so |P'(t)|^2 = a
                    // t^2 + b t + c using the a, b and c below. The length is the integral of its
                    // square root from 0 to 1.
                    V2D v1 = B - A;
                    V2D v2 = A - 2 * B + C;

                    // A zero v2 means constant speed 2|v1|. For example, A (0,0), B (1,0), C (2,0)
                    // gives v1 (1,0), v2 zero and a length of 2.
                    if (!v2.Zero)
                    {
                        double a = 4 * v2.Dot(v2);
                        double b = 8 * v1.Dot(v2);
                        double c = 4 * v1.Dot(v1);
                        // abs1 is 4ac - b^2. abs3 is |P'(1)|^2 and c is |P'(0)|^2.
                        double abs1 = 4 * c * a - b * b;
                        double abs2 = 2 * a + b;
                        double abs3 = a + b + c;
                        double ret1 = (1 / (4 * a)) * (abs2 * Math.Sqrt(abs3) - b * Math.Sqrt(c));

                        // When abs1 is zero the logarithm term drops out and only the first term
                        // is returned.
                        if (abs1 == 0)
                            return ret1;

                        double ret2 = (abs1 / (8 * Math.Pow(a, 1.5))) * (Math.Log(2 * Math.Sqrt(a * abs3) + abs2) - Math.Log(2 * Math.Sqrt(a * c) + b));

                        return ret1 + ret2;
                    }
                    else
                        return 2 * v1.Length;
                }
            }
        }

        public double InterpolatedLength
        {
            get
            {
                if (A == C)
                    if (A == B)
                        return 0;
                    else
                        return (A - B).Length;
                if (B == A || B == C)
                    return (A - C).Length;
                else
                {
                    // The t step shrinks as the end points move apart. For example, |C - A| = 10
                    // gives a delta of 0.0001 and about 10000 chords. Equal end points never get
                    // here, because A == C is handled above.
                    double delta = InterpolationPrecision / (C - A).Length;
                    double length = 0;
                    // Sums straight chords between consecutive samples and stops at the last t
                    // below 1.
                    for (double t = delta; t < 1; t += delta)
                        length += (P(t - delta) - P(t)).Length;
                    return length;
                }
            }
        }

    }


    static class Spline
    {
        /// <summary>
        /// Needs at least two points, otherwise it returns an empty array. The result holds 3(n -
        /// 1) + 1 points: each input point is followed by two control points, except the last one.
        /// For example, 3 points give 7 entries: p0, c, c, p1, c, c, p2.
        /// </summary>
        static PointF[] ToBezier(float tension, PointF[] points)
        {
            if (points.Length < 2)
                return new PointF[0];

            var result = new PointF[(points.Length - 1) * 3 + 1];
            var pf = points.Select(p => (V2D)p).ToList();
            V2D[] vt = new V2D[points.Length];

            for (int i = 0; i < pf.Count; i++)
            {
                // The tangent at i is the difference of its neighbours times tension. At the ends
                // the index is clamped, so the first tangent uses p1 - p0 and the last uses p(n-1)
                // - p(n-2).
                int k1 = Math.Max(0, i - 1);
                int k2 = Math.Min(pf.Count - 1, i + 1);
                V2D v = (pf[k2] - pf[k1]) * tension;
                vt[i] = v;
            }

            for (int i = 0; i < pf.Count - 1; i++)
            {
                int i1 = Math.Min(pf.Count - 1, i + 1);
                // Control points sit a third of the tangent away from each end of the segment,
                // leaving along vt[i] and arriving along vt[i1].
                V2D v1 = pf[i] + vt[i] / 3;
                V2D v2 = pf[i1] - vt[i1] / 3;

                if (i == 0)
                    result[0] = pf[0];

                int i0 = i * 3 + 1;
                result[i0] = v1;
                result[i0 + 1] = v2;
                result[i0 + 2] = pf[i1];
            }
            return result;
        }

        static IEnumerable<Bezier3> ToBezierSegments(float tension, PointF[] points)
        {
            var bs = ToBezier(tension, points);
            // Steps by 3 through the array of shared end points. For example, 7 entries give
            // segments from indices 0 to 3 and 3 to 6.
            for (int i = 1; i < bs.Length - 1; i += 3)
                yield return new Bezier3(bs[i - 1], bs[i], bs[i + 1], bs[i + 2]);
        }

        public static float CalcLength(float tension, PointF[] points)
        {
            // A segment whose closed-form Length is NaN uses InterpolatedLength instead. Fewer
            // than two points give 0.
            return (float)ToBezierSegments(tension, points).Sum(bezier => double.IsNaN(bezier.Length) ? bezier.InterpolatedLength : bezier.Length);
        }

        public static PointF GetMiddlePoint(float tension, PointF[] points)
        {
            // An odd count has an input point at the centre, which is returned as is, e.g. 5
            // points return points[2]. An even count gives an odd number of segments, and the
            // middle one is evaluated at t = 0.5, e.g. 4 points give 3 segments and segment 1 is
            // used. An empty array gives no segments to pick from, so at least one point is
            // needed.
            if (points.Length % 2 == 1)
                return points[points.Length / 2];

            var array = ToBezierSegments(tension, points).ToArray();

            return array[array.Length / 2].P(0.5);
        }
    }
}
