// Stand-in for the Emgu CV library (not served by any registry here). Only 8-bit images are
// supported: pixels are kept interleaved (B,G,R,unused / H,L,S / gray) in rows padded to 4 bytes, so
// a Bgr image can lend its pixels to a Bitmap.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;

namespace Emgu.CV
{
  public class Image<TColor, TDepth> : IDisposable
    where TColor : struct, IColor
    where TDepth : new()
  {
    private static readonly ConditionalWeakTable<Bitmap, Pin> bitmapPins = new ConditionalWeakTable<Bitmap, Pin>();
    // 0 Bgr, 1 Gray, 2 Hls.
    internal static readonly int Space = typeof(TColor) == typeof(Gray) ? 1 : typeof(TColor) == typeof(Hls) ? 2 : 0;
    internal static readonly int Channels = default(TColor).Dimension;
    // Bgr pixels take four bytes, as Mono's GDI+ lends only 32-bit pixels to a Bitmap.
    private static readonly int PixelBytes = Space == 0 ? 4 : Channels;

    internal byte[] Data;
    internal int Stride;
    private Size full;
    private Rectangle roi;
    private Pin pin;

    public Image(Size size)
    {
      full = size;
      Stride = (size.Width * PixelBytes + 3) & ~3;
      Data = new byte[Stride * size.Height];
      // The unused fourth byte of a Bgr pixel is kept opaque, since Mono's GDI+ reads it as alpha.
      if (Space == 0)
        for (var i = 3; i < Data.Length; i += 4)
          Data[i] = 255;
    }

    /// <summary>
    /// Takes any pixel format; the colour is converted to this image's colour space.
    /// </summary>
    public Image(Bitmap bitmap) : this(bitmap.Size)
    {
      var data = bitmap.LockBits(new Rectangle(Point.Empty, bitmap.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
      try
      {
        var row = new byte[bitmap.Width * 4];
        for (var y = 0; y < full.Height; y++)
        {
          Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
          for (var x = 0; x < full.Width; x++)
            FromBgr(row[x * 4], row[x * 4 + 1], row[x * 4 + 2], Data, y * Stride + x * PixelBytes);
        }
      }
      finally
      {
        bitmap.UnlockBits(data);
      }
    }

    /// <summary>
    /// Rectangle.Empty means the whole image. Size, averages, copies and filters work inside it.
    /// </summary>
    public Rectangle ROI
    {
      get { return roi; }
      set { roi = value.IsEmpty ? Rectangle.Empty : Rectangle.Intersect(value, new Rectangle(Point.Empty, full)); }
    }

    internal Rectangle Area { get { return roi.IsEmpty ? new Rectangle(Point.Empty, full) : roi; } }
    public Size Size { get { return Area.Size; } }
    public int Width { get { return Area.Width; } }
    public int Height { get { return Area.Height; } }
    public int Cols { get { return Width; } }
    public int Rows { get { return Height; } }

    /// <summary>
    /// Offset of channel 0 of pixel (x, y), counted inside the ROI.
    /// </summary>
    internal int Index(int x, int y)
    {
      var a = Area;
      return (a.Y + y) * Stride + (a.X + x) * PixelBytes;
    }

    /// <summary>
    /// A Bgr image lends its pixels: drawing on the bitmap changes the image, and the pixels stay
    /// pinned while the bitmap lives. Other colour spaces give a converted copy.
    /// </summary>
    public Bitmap Bitmap
    {
      get
      {
        // For Gray this gives a Bgr copy, unlike Emgu CV, which gives an 8-bit bitmap with a grey
        // palette.
        if (Space != 0)
          return Convert<Bgr, byte>().Bitmap;
        pin = pin ?? new Pin(Data);
        var a = Area;
        var bitmap = new Bitmap(a.Width, a.Height, Stride, PixelFormat.Format32bppRgb, pin.Address + Index(0, 0));
        bitmapPins.Add(bitmap, pin);
        return bitmap;
      }
    }

    public Image<Gray, TDepth> this[int channel]
    {
      get
      {
        var result = new Image<Gray, TDepth>(Size);
        ForEach((x, y, i) => result.Data[result.Index(x, y)] = Data[i + channel]);
        return result;
      }
      set
      {
        ForEach((x, y, i) => Data[i + channel] = value.Data[value.Index(x, y)]);
      }
    }

    internal void ForEach(Action<int, int, int> action)
    {
      for (var y = 0; y < Height; y++)
        for (var x = 0; x < Width; x++)
          action(x, y, Index(x, y));
    }

    public TColor GetAverage()
    {
      var sums = new double[4];
      ForEach((x, y, i) =>
      {
        for (var c = 0; c < Channels; c++)
          sums[c] += Data[i + c];
      });
      var count = Math.Max(1, Width * Height);
      var result = new TColor();
      result.MCvScalar = new MCvScalar(sums[0] / count, sums[1] / count, sums[2] / count, sums[3] / count);
      return result;
    }

    public void MinMax(out double[] minValues, out double[] maxValues, out Point[] minLocations, out Point[] maxLocations)
    {
      var min = new double[Channels];
      var max = new double[Channels];
      var minAt = new Point[Channels];
      var maxAt = new Point[Channels];
      for (var c = 0; c < Channels; c++)
      {
        min[c] = double.MaxValue;
        max[c] = double.MinValue;
      }
      ForEach((x, y, i) =>
      {
        for (var c = 0; c < Channels; c++)
        {
          if (Data[i + c] < min[c]) { min[c] = Data[i + c]; minAt[c] = new Point(x, y); }
          if (Data[i + c] > max[c]) { max[c] = Data[i + c]; maxAt[c] = new Point(x, y); }
        }
      });
      minValues = min; maxValues = max; minLocations = minAt; maxLocations = maxAt;
    }

    /// <summary>
    /// Copies the area inside the ROI.
    /// </summary>
    public Image<TColor, TDepth> Copy()
    {
      var result = new Image<TColor, TDepth>(Size);
      ForEach((x, y, i) => Buffer.BlockCopy(Data, i, result.Data, result.Index(x, y), Channels));
      return result;
    }

    public Image<TOtherColor, TOtherDepth> Convert<TOtherColor, TOtherDepth>()
      where TOtherColor : struct, IColor
      where TOtherDepth : new()
    {
      var result = new Image<TOtherColor, TOtherDepth>(Size);
      result.ConvertFrom(this);
      return result;
    }

    public void ConvertFrom<TSrcColor, TSrcDepth>(Image<TSrcColor, TSrcDepth> source)
      where TSrcColor : struct, IColor
      where TSrcDepth : new()
    {
      var same = Image<TSrcColor, TSrcDepth>.Space == Space;
      ForEach((x, y, i) =>
      {
        var s = source.Index(x, y);
        if (same)
        {
          Buffer.BlockCopy(source.Data, s, Data, i, Channels);
          return;
        }
        byte b, g, r;
        Image<TSrcColor, TSrcDepth>.ToBgr(source.Data, s, out b, out g, out r);
        FromBgr(b, g, r, Data, i);
      });
    }

    public Image<TColor, TDepth> Resize(double scale, Inter interpolation)
    {
      return Resize((int)Math.Round(Width * scale), (int)Math.Round(Height * scale), interpolation);
    }

    /// <summary>
    /// Bilinear, sampling at pixel centres.
    /// </summary>
    public Image<TColor, TDepth> Resize(int width, int height, Inter interpolation)
    {
      // The interpolation argument is ignored, so every mode samples bilinearly, unlike Emgu CV,
      // which honours Inter.Nearest, Cubic and Area.
      var result = new Image<TColor, TDepth>(new Size(width, height));
      double sx = (double)Width / width, sy = (double)Height / height;
      result.ForEach((x, y, i) =>
      {
        var fx = Math.Min(Math.Max((x + 0.5) * sx - 0.5, 0), Width - 1);
        var fy = Math.Min(Math.Max((y + 0.5) * sy - 0.5, 0), Height - 1);
        int x0 = (int)fx, y0 = (int)fy, x1 = Math.Min(x0 + 1, Width - 1), y1 = Math.Min(y0 + 1, Height - 1);
        double ax = fx - x0, ay = fy - y0;
        for (var c = 0; c < Channels; c++)
        {
          var top = Data[Index(x0, y0) + c] * (1 - ax) + Data[Index(x1, y0) + c] * ax;
          var bottom = Data[Index(x0, y1) + c] * (1 - ax) + Data[Index(x1, y1) + c] * ax;
          result.Data[i + c] = (byte)Math.Round(top * (1 - ay) + bottom * ay);
        }
      });
      return result;
    }

    /// <summary>
    /// Mean over a width x height box around each pixel, the border mirrored.
    /// </summary>
    public Image<TColor, TDepth> SmoothBlur(int width, int height)
    {
      var kernel = new float[height, width];
      for (var ky = 0; ky < height; ky++)
        for (var kx = 0; kx < width; kx++)
          kernel[ky, kx] = 1f / (width * height);
      var result = new Image<TColor, TDepth>(Size);
      CvInvoke.Filter2D(this, result, new ConvolutionKernelF(kernel, new Point(width / 2, height / 2)), new Point(width / 2, height / 2));
      return result;
    }

    /// <summary>
    /// Canny edges: Sobel gradients (|gx|+|gy|), thinning to local maxima, and hysteresis between
    /// the two thresholds. Edges are 255, the rest 0.
    /// </summary>
    public Image<Gray, TDepth> Canny(double thresh, double threshLinking)
    {
      var gray = Convert<Gray, TDepth>();
      int w = Width, h = Height;
      double low = Math.Min(thresh, threshLinking), high = Math.Max(thresh, threshLinking);
      Func<int, int, int> at = (x, y) => gray.Data[gray.Index(Mirror(x, w), Mirror(y, h))];
      var gx = new int[w * h];
      var gy = new int[w * h];
      var mag = new int[w * h];
      for (var y = 0; y < h; y++)
        for (var x = 0; x < w; x++)
        {
          var k = y * w + x;
          gx[k] = at(x + 1, y - 1) + 2 * at(x + 1, y) + at(x + 1, y + 1) - at(x - 1, y - 1) - 2 * at(x - 1, y) - at(x - 1, y + 1);
          gy[k] = at(x - 1, y + 1) + 2 * at(x, y + 1) + at(x + 1, y + 1) - at(x - 1, y - 1) - 2 * at(x, y - 1) - at(x + 1, y - 1);
          mag[k] = Math.Abs(gx[k]) + Math.Abs(gy[k]);
        }
      Func<int, int, int> magAt = (x, y) => x < 0 || y < 0 || x >= w || y >= h ? 0 : mag[y * w + x];
      var state = new byte[w * h];
      var stack = new System.Collections.Generic.Stack<int>();
      for (var y = 0; y < h; y++)
        for (var x = 0; x < w; x++)
        {
          var k = y * w + x;
          if (mag[k] <= low)
            continue;
          int ax = Math.Abs(gx[k]), ay = Math.Abs(gy[k]), dx, dy;
          if (ay * 5 < ax * 2) { dx = 1; dy = 0; }
          else if (ax * 5 < ay * 2) { dx = 0; dy = 1; }
          else { dx = 1; dy = (gx[k] ^ gy[k]) < 0 ? -1 : 1; }
          if (mag[k] <= magAt(x - dx, y - dy) || mag[k] < magAt(x + dx, y + dy))
            continue;
          state[k] = 1;
          if (mag[k] > high)
          {
            state[k] = 2;
            stack.Push(k);
          }
        }
      while (stack.Count > 0)
      {
        var k = stack.Pop();
        for (var ny = k / w - 1; ny <= k / w + 1; ny++)
          for (var nx = k % w - 1; nx <= k % w + 1; nx++)
            if (nx >= 0 && ny >= 0 && nx < w && ny < h && state[ny * w + nx] == 1)
            {
              state[ny * w + nx] = 2;
              stack.Push(ny * w + nx);
            }
      }
      var result = new Image<Gray, TDepth>(Size);
      result.ForEach((x, y, i) => result.Data[i] = state[y * w + x] == 2 ? (byte)255 : (byte)0);
      return result;
    }

    /// <summary>
    /// Maximum over each 3x3 neighbourhood, repeated iterations times.
    /// </summary>
    public Image<TColor, TDepth> Dilate(int iterations)
    {
      var result = Copy();
      for (var n = 0; n < iterations; n++)
      {
        var source = result.Copy();
        result.ForEach((x, y, i) =>
        {
          for (var c = 0; c < Channels; c++)
            for (var ny = Math.Max(0, y - 1); ny <= Math.Min(Height - 1, y + 1); ny++)
              for (var nx = Math.Max(0, x - 1); nx <= Math.Min(Width - 1, x + 1); nx++)
                result.Data[i + c] = Math.Max(result.Data[i + c], source.Data[source.Index(nx, ny) + c]);
        });
      }
      return result;
    }

    internal static int Mirror(int i, int n)
    {
      if (n == 1) return 0;
      if (i < 0) i = -i;
      if (i >= n) i = 2 * n - 2 - i;
      return i;
    }

    internal static void FromBgr(byte b, byte g, byte r, byte[] data, int i)
    {
      if (Space == 0)
      {
        data[i] = b; data[i + 1] = g; data[i + 2] = r;
      }
      else if (Space == 1)
      {
        data[i] = (byte)Math.Round(0.299 * r + 0.587 * g + 0.114 * b);
      }
      else
      {
        double fb = b / 255.0, fg = g / 255.0, fr = r / 255.0, h = 0, s = 0;
        double max = Math.Max(fb, Math.Max(fg, fr)), min = Math.Min(fb, Math.Min(fg, fr)), diff = max - min, l = (max + min) / 2;
        if (diff > 1e-7)
        {
          s = l < 0.5 ? diff / (max + min) : diff / (2 - max - min);
          h = max == fr ? (fg - fb) * 60 / diff : max == fg ? (fb - fr) * 60 / diff + 120 : (fr - fg) * 60 / diff + 240;
          if (h < 0) h += 360;
        }
        data[i] = (byte)(Math.Round(h / 2) % 180); data[i + 1] = (byte)Math.Round(l * 255); data[i + 2] = (byte)Math.Round(s * 255);
      }
    }

    private static readonly int[,] hlsSectors = { { 1, 3, 0 }, { 1, 0, 2 }, { 3, 0, 1 }, { 0, 2, 1 }, { 0, 1, 3 }, { 2, 1, 0 } };

    internal static void ToBgr(byte[] data, int i, out byte b, out byte g, out byte r)
    {
      if (Space == 0)
      {
        b = data[i]; g = data[i + 1]; r = data[i + 2];
      }
      else if (Space == 1)
      {
        b = g = r = data[i];
      }
      else
      {
        double h = data[i] * 2 / 60.0, l = data[i + 1] / 255.0, s = data[i + 2] / 255.0;
        if (s > 0)
        {
          var p2 = l <= 0.5 ? l * (1 + s) : l + s - l * s;
          var p1 = 2 * l - p2;
          if (h >= 6) h -= 6;
          var sector = (int)Math.Floor(h);
          h -= sector;
          var tab = new[] { p2, p1, p1 + (p2 - p1) * (1 - h), p1 + (p2 - p1) * h };
          b = (byte)Math.Round(tab[hlsSectors[sector, 0]] * 255);
          g = (byte)Math.Round(tab[hlsSectors[sector, 1]] * 255);
          r = (byte)Math.Round(tab[hlsSectors[sector, 2]] * 255);
          return;
        }
        b = g = r = (byte)Math.Round(l * 255);
      }
    }

    /// <summary>
    /// Does nothing, unlike Emgu CV, whose Dispose frees the image's unmanaged pixel memory.
    /// </summary>
    public void Dispose()
    {
    }

    /// <summary>
    /// Keeps the pixel array pinned while the image or any bitmap lent from it lives.
    /// </summary>
    private sealed class Pin
    {
      private GCHandle handle;

      public Pin(byte[] data)
      {
        handle = GCHandle.Alloc(data, GCHandleType.Pinned);
      }

      public IntPtr Address { get { return handle.AddrOfPinnedObject(); } }

      ~Pin()
      {
        handle.Free();
      }
    }
  }
}
