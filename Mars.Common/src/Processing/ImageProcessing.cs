using System;
using System.Drawing;

namespace Mars.Common.Processing
{
	/// <summary>
	/// Auto and Configure always open the manual dialog, SemiAuto when the object was not found or
	/// does not fit, TotalAuto only when it was not found.
	/// </summary>
	public enum ImageProcessorMode
	{
		Auto,
		SemiAuto,
		TotalAuto,
		Configure
	}

	public enum ImageProcessingOutcome
	{
		Success,
		NotFound,
		NotFit,
		Cancell
	}

	public enum FaceDetectionState
	{
		Found,
		NotFound
	}

	/// <summary>
	/// Which stages of the preview and capture pipeline a processor runs in.
	/// </summary>
	[Flags]
	public enum ProcessorMode
	{
		Preview = 1,
		Capturing = 2,
		CapturingPostProcess = 4
	}

	public class FaceDetectionResult
	{
		public FaceDetectionState State { get; set; }
		public bool NotFit { get; set; }
		public Rectangle Crop { get; set; }
		public Rectangle Face { get; set; }
	}

	public class ImageProcessorResult
	{
		public ImageProcessorResult(ImageProcessingOutcome outcome)
		{
			Outcome = outcome;
		}

		public ImageProcessingOutcome Outcome { get; private set; }
		public Bitmap Image { get; set; }
	}

	/// <summary>
	/// An image processing algorithm as the program uses it.
	/// </summary>
	public interface IImageProcessorService
	{
		string Name { get; }
		void ResetSettings();
		void Configure();
		ImageProcessorResult ProcessImage(Bitmap image, string sourceFile, ImageProcessorMode mode, bool isLockedMode);
		FaceDetectionResult DetectFace(Bitmap image);
	}
}
