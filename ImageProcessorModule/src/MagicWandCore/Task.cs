using System.Collections.Generic;
using System.Drawing;

namespace MagicWandCore
{
    /// <summary>
    /// The magic wand steps in coordinates relative to the picture (0..1), with the colours and
    /// threshold they were made with, so they can be replayed on a picture of another size.
    /// </summary>
    public class Task
    {
        public Color Color1 { get; set; }
        public Color Color2 { get; set; }
        public int Threshold { get; set; }
        internal List<Step> Steps { get; } = new List<Step>();

        internal class Step
        {
            /// <summary>
            /// True: flood the similar colour around the point; false: paint a dab of the brush.
            /// </summary>
            public bool Flood;
            public PointF At;
            /// <summary>
            /// The brush radius relative to the picture's width.
            /// </summary>
            public float Radius;
        }
    }
}
