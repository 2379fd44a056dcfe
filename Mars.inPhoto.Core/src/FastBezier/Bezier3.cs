using System;

namespace FastBezier
{
    /// <summary>
    /// Cubic Bezier curve from A to D, with B and C as control points.
    /// </summary>
    class Bezier3
    {
        private const int InterpolationSteps = 10000;
        // Five-point Gauss-Legendre nodes on 0..1 and their weights.
        private static readonly double[] nodes = { 0.0469100770, 0.2307653449, 0.5, 0.7692346551, 0.9530899230 };
        private static readonly double[] weights = { 0.1184634425, 0.2393143352, 0.2844444444, 0.2393143352, 0.1184634425 };
        public V2D A;
        public V2D B;
        public V2D C;
        public V2D D;

        public Bezier3(V2D a, V2D b, V2D c, V2D d)
        {
            A = a;
            B = b;
            C = c;
            D = d;
        }

        /// <summary>
        /// Bernstein form of the cubic. t = 0 gives A, t = 1 gives D.
        /// </summary>
        public V2D P(double t)
        {
            var u = 1 - t;
            return u * u * u * A + 3 * u * u * t * B + 3 * u * t * t * C + t * t * t * D;
        }

        private V2D Derivative(double t)
        {
            var u = 1 - t;
            return 3 * u * u * (B - A) + 6 * u * t * (C - B) + 3 * t * t * (D - C);
        }

        /// <summary>
        /// The integral of the speed by Gauss-Legendre quadrature; exact for a straight run with
        /// control points in order.
        /// </summary>
        public double Length
        {
            get
            {
                double length = 0;
                for (var i = 0; i < nodes.Length; i++)
                    length += weights[i] * Derivative(nodes[i]).Length;
                return length;
            }
        }

        /// <summary>
        /// The length of a polyline of many points on the curve.
        /// </summary>
        public double InterpolatedLength
        {
            get
            {
                double length = 0;
                for (var i = 1; i <= InterpolationSteps; i++)
                    length += (P((double)i / InterpolationSteps) - P((double)(i - 1) / InterpolationSteps)).Length;
                return length;
            }
        }
    }
}
