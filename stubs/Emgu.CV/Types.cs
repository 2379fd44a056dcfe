// Stand-in for the Emgu CV library (not served by any registry here): matrices, kernels, point
// vectors and enums that the project calls.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Emgu.CV
{
  public class Matrix<TDepth> : IDisposable where TDepth : new()
  {
    internal readonly TDepth[] Data;

    public Matrix(TDepth[,] data)
    {
      Data = new TDepth[data.Length];
      var i = 0;
      foreach (var value in data)
        Data[i++] = value;
    }

    public Matrix(TDepth[] data)
    {
      Data = (TDepth[])data.Clone();
    }

    /// <summary>
    /// Does nothing, unlike Emgu CV, whose Dispose frees the matrix's unmanaged memory.
    /// </summary>
    public void Dispose()
    {
    }
  }

  public class ConvolutionKernelF
  {
    internal readonly float[,] Values;

    public ConvolutionKernelF(float[,] values, Point center)
    {
      Values = values;
      Center = center;
    }

    public Point Center { get; private set; }
  }
}

namespace Emgu.CV.CvEnum
{
  public enum Inter { Nearest, Linear, Cubic, Area }
  public enum RetrType { External, List, Ccomp, Tree }
  public enum ChainApproxMethod { ChainCode, ChainApproxNone, ChainApproxSimple }
}

namespace Emgu.CV.Util
{
  public class VectorOfPoint : IDisposable
  {
    internal readonly List<Point> Points = new List<Point>();

    public int Size { get { return Points.Count; } }

    public void Dispose()
    {
    }
  }

  public class VectorOfVectorOfPoint : IDisposable
  {
    internal readonly List<VectorOfPoint> Items = new List<VectorOfPoint>();

    public int Size { get { return Items.Count; } }

    public VectorOfPoint this[int index] { get { return Items[index]; } }

    public void Dispose()
    {
    }
  }
}
