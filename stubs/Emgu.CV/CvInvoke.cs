// Stand-in for the Emgu CV library (not served by any registry here): the CvInvoke functions that
// the project calls, doing the pixel work in plain C#.
using System;
using System.Collections.Generic;
using System.Drawing;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;

namespace Emgu.CV
{
  public static class CvInvoke
  {
    /// <summary>
    /// dst = lut[src] for every channel, inside the ROIs.
    /// </summary>
    public static void LUT<TColor, TDepth>(Image<TColor, TDepth> src, Matrix<byte> lut, Image<TColor, TDepth> dst)
      where TColor : struct, IColor
      where TDepth : new()
    {
      var channels = Image<TColor, TDepth>.Channels;
      src.ForEach((x, y, i) =>
      {
        var d = dst.Index(x, y);
        for (var c = 0; c < channels; c++)
          dst.Data[d + c] = lut.Data[src.Data[i + c]];
      });
    }

    /// <summary>
    /// Correlates each channel with the kernel placed at anchor, the border mirrored; the result is
    /// rounded and clipped to 0..255. src and dst may be the same image.
    /// </summary>
    public static void Filter2D<TColor, TDepth>(Image<TColor, TDepth> src, Image<TColor, TDepth> dst, ConvolutionKernelF kernel, Point anchor)
      where TColor : struct, IColor
      where TDepth : new()
    {
      var channels = Image<TColor, TDepth>.Channels;
      var k = kernel.Values;
      int w = src.Width, h = src.Height;
      var result = new byte[w * h * channels];
      src.ForEach((x, y, i) =>
      {
        for (var c = 0; c < channels; c++)
        {
          double sum = 0;
          for (var ky = 0; ky < k.GetLength(0); ky++)
            for (var kx = 0; kx < k.GetLength(1); kx++)
              sum += k[ky, kx] * src.Data[src.Index(Image<TColor, TDepth>.Mirror(x + kx - anchor.X, w), Image<TColor, TDepth>.Mirror(y + ky - anchor.Y, h)) + c];
          result[(y * w + x) * channels + c] = (byte)Math.Max(0, Math.Min(255, Math.Round(sum)));
        }
      });
      dst.ForEach((x, y, i) => Buffer.BlockCopy(result, (y * w + x) * channels, dst.Data, i, channels));
    }

    /// <summary>
    /// One contour for each 8-connected region of non-zero pixels: the region's pixels that touch
    /// a zero pixel or the border.
    /// </summary>
    public static void FindContours(Image<Gray, byte> image, VectorOfVectorOfPoint contours, object hierarchy, RetrType mode, ChainApproxMethod method)
    {
      int w = image.Width, h = image.Height;
      Func<int, int, bool> set = (x, y) => x >= 0 && y >= 0 && x < w && y < h && image.Data[image.Index(x, y)] != 0;
      var seen = new bool[w * h];
      var queue = new Queue<Point>();
      for (var y0 = 0; y0 < h; y0++)
        for (var x0 = 0; x0 < w; x0++)
        {
          if (seen[y0 * w + x0] || !set(x0, y0))
            continue;
          var contour = new VectorOfPoint();
          seen[y0 * w + x0] = true;
          queue.Enqueue(new Point(x0, y0));
          while (queue.Count > 0)
          {
            var p = queue.Dequeue();
            if (!set(p.X - 1, p.Y) || !set(p.X + 1, p.Y) || !set(p.X, p.Y - 1) || !set(p.X, p.Y + 1))
              contour.Points.Add(p);
            for (var ny = p.Y - 1; ny <= p.Y + 1; ny++)
              for (var nx = p.X - 1; nx <= p.X + 1; nx++)
                if (set(nx, ny) && !seen[ny * w + nx])
                {
                  seen[ny * w + nx] = true;
                  queue.Enqueue(new Point(nx, ny));
                }
          }
          contours.Items.Add(contour);
        }
    }

    public static Rectangle BoundingRectangle(VectorOfPoint points)
    {
      if (points.Size == 0)
        return Rectangle.Empty;
      int left = int.MaxValue, top = int.MaxValue, right = int.MinValue, bottom = int.MinValue;
      foreach (var p in points.Points)
      {
        left = Math.Min(left, p.X); top = Math.Min(top, p.Y);
        right = Math.Max(right, p.X); bottom = Math.Max(bottom, p.Y);
      }
      return Rectangle.FromLTRB(left, top, right + 1, bottom + 1);
    }
  }
}
