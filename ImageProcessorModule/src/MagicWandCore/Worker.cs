/*
 * Renders a magic wand Task. The picture is copied into a 32-bit ARGB bitmap and its pixels are
 * read into an int array. Each step marks pixels in a background mask. Only after all steps are
 * the marked pixels replaced by a vertical gradient and written back, so every flood compares
 * against the picture's original colours.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace MagicWandCore
{
    public static class Worker
    {
        /// <summary>
        /// Replays the task's steps on the picture and returns a new bitmap whose background is a
        /// vertical blend from Color1 at the top to Color2 at the bottom.
        /// </summary>
        public static Bitmap ApplyTask(Bitmap image, Task task)
        {
            // In 32-bit ARGB each pixel is one int and rows carry no padding, so the block copies
            // into w*h ints line up with the rows.
            var result = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(result))
            {
                g.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height));
            }
            int w = result.Width, h = result.Height;
            var data = result.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            var pixels = new int[w * h];
            Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
            var background = new bool[w * h];
            foreach (var step in task.Steps)
            {
                // Clamps the relative coordinate 1.0 to the last pixel: X 1.0 on a 400-pixel width
                // gives 400, which is clamped to 399.
                var x = Math.Min(w - 1, (int)(step.At.X * w));
                var y = Math.Min(h - 1, (int)(step.At.Y * h));
                if (step.Flood)
                    Flood(pixels, background, w, h, x, y, task.Threshold);
                else
                    Paint(background, w, h, x, y, step.Radius * w);
            }
            for (var i = 0; i < pixels.Length; i++)
            {
                if (background[i])
                    pixels[i] = Blend(task.Color1, task.Color2, h > 1 ? (double)(i / w) / (h - 1) : 0).ToArgb();
            }
            Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
            result.UnlockBits(data);
            return result;
        }

        private static Color Blend(Color a, Color b, double t)
        {
            return Color.FromArgb(
                (int)Math.Round(a.R + (b.R - a.R) * t),
                (int)Math.Round(a.G + (b.G - a.G) * t),
                (int)Math.Round(a.B + (b.B - a.B) * t));
        }

        /// <summary>
        /// Marks the 4-connected area whose colour differs from the seed's by at most threshold in
        /// every channel.
        /// </summary>
        private static void Flood(int[] pixels, bool[] background, int w, int h, int x, int y, int threshold)
        {
            var seed = Color.FromArgb(pixels[y * w + x]);
            // Each pixel is pushed at most once per flood. A pixel that fails the test is still
            // marked seen, and the spread stops there.
            var seen = new bool[pixels.Length];
            var stack = new Stack<int>();
            stack.Push(y * w + x);
            seen[y * w + x] = true;
            while (stack.Count > 0)
            {
                var i = stack.Pop();
                var c = Color.FromArgb(pixels[i]);
                // With threshold 20 and seed (200,200,200), the pixel (215,190,200) joins the area
                // but (221,200,200) does not. Alpha is ignored.
                if (Math.Abs(c.R - seed.R) > threshold || Math.Abs(c.G - seed.G) > threshold || Math.Abs(c.B - seed.B) > threshold)
                    continue;
                background[i] = true;
                int px = i % w, py = i / w;
                foreach (var n in new[] { px > 0 ? i - 1 : -1, px < w - 1 ? i + 1 : -1, py > 0 ? i - w : -1, py < h - 1 ? i + w : -1 })
                {
                    if (n >= 0 && !seen[n])
                    {
                        seen[n] = true;
                        stack.Push(n);
                    }
                }
            }
        }

        private static void Paint(bool[] background, int w, int h, int x, int y, float radius)
        {
            // The ceiling gives the bounding square and the distance test keeps the disc. For
            // example, radius 2.5 scans offsets up to 3 and keeps those with squared distance up
            // to 6.25.
            var r = (int)Math.Ceiling(radius);
            for (var py = Math.Max(0, y - r); py <= Math.Min(h - 1, y + r); py++)
                for (var px = Math.Max(0, x - r); px <= Math.Min(w - 1, x + r); px++)
                    if ((px - x) * (px - x) + (py - y) * (py - y) <= radius * radius)
                        background[py * w + px] = true;
        }
    }
}
