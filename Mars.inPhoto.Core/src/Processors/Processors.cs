/*
 * Processing steps that Worker runs over preview frames and captures. Each step reads and may
 * replace context.Preview. Some pass data on through the context: face detection stores its result
 * and frame size for the drawing step. Mode picks the stages a step runs in, and IsEnabled
 * switches it off.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using BackgroundCorrection;
using Mars.Common.Processing;
using Mars.inPhoto.Core.Processing;

namespace Mars.inPhoto.Core.Processors
{
	/// <summary>
	/// One step of the pipeline; it runs in the stages its Mode names while IsEnabled.
	/// </summary>
	public abstract class ProcessorBase
	{
		protected ProcessorBase(ProcessorMode mode)
		{
			Mode = mode;
			IsEnabled = true;
		}

		public bool IsEnabled { get; set; }
		public ProcessorMode Mode { get; set; }

		public abstract void Process(ProcessorContext context);
	}

	/// <summary>
	/// While enabled, the preview shows the frame it held when it was enabled.
	/// </summary>
	public class StillPreviewProcessor : ProcessorBase
	{
		private Bitmap still;

		public StillPreviewProcessor() : base(ProcessorMode.Preview)
		{
			IsEnabled = false;
		}

		/// <summary>
		/// Switching on or off drops the held frame, so the next hold starts from a fresh frame.
		/// </summary>
		public void Hold(bool hold)
		{
			IsEnabled = hold;
			still = null;
		}

		public override void Process(ProcessorContext context)
		{
			// The first frame after Hold(true) is cloned and kept; each frame then gets its own
			// copy, so later steps drawing on it never touch the held one.
			still = still ?? (Bitmap)context.Preview.Clone();
			context.Preview = (Bitmap)still.Clone();
		}
	}

	/// <summary>
	/// Turns the picture by Rotation degrees clockwise (0, 90, 180 or 270).
	/// </summary>
	public class RotateProcessor : ProcessorBase
	{
		private int rotation;

		public RotateProcessor() : base(ProcessorMode.Preview | ProcessorMode.Capturing)
		{
		}

		public int Rotation
		{
			get { return rotation; }
			// Normalizes to 0, 90, 180 or 270, truncating to whole quarter turns. -90 gives -1,
			// then 3, so 270. 450 gives 5 % 4 = 1, so 90. 45 gives 0.
			set { rotation = ((value / 90 % 4) + 4) % 4 * 90; }
		}

		public void RotateLeft()
		{
			Rotation -= 90;
		}

		public void RotateRight()
		{
			Rotation += 90;
		}

		public void ResetRotation()
		{
			Rotation = 0;
		}

		public override void Process(ProcessorContext context)
		{
			// RotateFlip turns the bitmap in place; at 0 the chosen turn is not used.
			var turn = rotation == 90 ? RotateFlipType.Rotate90FlipNone : rotation == 180 ? RotateFlipType.Rotate180FlipNone : RotateFlipType.Rotate270FlipNone;
			if (rotation != 0)
				context.Preview.RotateFlip(turn);
		}
	}

	/// <summary>
	/// Looks for the face every FaceTrackingSpeed frames and hands the last result on.
	/// </summary>
	public class FaceDetectionProcessor : ProcessorBase
	{
		private int frames;
		private FaceDetectionResult result;
		private Size resultFrameSize;

		public FaceDetectionProcessor() : base(ProcessorMode.Preview)
		{
		}

		public IImageProcessorService ImageProcessor { get; set; }
		public int FaceTrackingSpeed { get; set; }

		public void ResetResult()
		{
			result = null;
			frames = 0;
		}

		public override void Process(ProcessorContext context)
		{
			// Detects at once when there is no result, then again every FaceTrackingSpeed frames:
			// with 5, four frames reuse the result and the fifth detects. A speed of 0 or less
			// counts as 1, so every frame detects.
			if (result == null || ++frames >= Math.Max(1, FaceTrackingSpeed))
			{
				frames = 0;
				result = ImageProcessor.DetectFace(context.Preview);
				// Kept so a later step can scale the face box to a preview of another size.
				resultFrameSize = context.Preview.Size;
			}
			context.Face = result;
			context.FaceFrameSize = resultFrameSize;
		}
	}

	/// <summary>
	/// Shrinks preview frames wider than MaxWidth.
	/// </summary>
	public class PreviewResizingProcessor : ProcessorBase
	{
		public const int MaxWidth = 800;

		public PreviewResizingProcessor() : base(ProcessorMode.Preview)
		{
		}

		public override void Process(ProcessorContext context)
		{
			var size = context.Preview.Size;
			// Keeps the aspect ratio with integer math: 1600×1200 becomes 800×600, and 1000×333
			// becomes 800×266.
			if (size.Width > MaxWidth)
				context.Preview = new Bitmap(context.Preview, MaxWidth, size.Height * MaxWidth / size.Width);
		}
	}

	/// <summary>
	/// Corrects the background with the mode and preset of the background correction settings.
	/// </summary>
	public class BackgroundCorrectionProcessor : ProcessorBase
	{
		/// <summary>
		/// Shared by Process and DoSynchronized, so callers that change the mode or preset inside
		/// DoSynchronized never do so while a correction runs.
		/// </summary>
		private readonly object sync = new object();

		public BackgroundCorrectionProcessor() : base(ProcessorMode.Capturing)
		{
		}

		public BackgroundCorrectionMode CorrectionMode { get; set; }
		public CorrectionPreset CorrectionPreset { get; set; }

		public void DoSynchronized(Action action)
		{
			lock (sync)
				action();
		}

		public override void Process(ProcessorContext context)
		{
			DoSynchronized(() =>
			{
				var corrector = new BackgroundCorrector { Bitmap = context.Preview };
				if (CorrectionMode == BackgroundCorrectionMode.GainedWhitebalance)
					corrector.Whitebalance(CorrectionPreset.WhitebalanceGain);
				else
					corrector.AutoNormalize(CorrectionPreset.NormalizationGain, BackgroundCorrector.GammaCorrection);
				// The corrected picture is copied into a new bitmap before it becomes the picture
				// for the next steps.
				context.Preview = new Bitmap(corrector.Bitmap);
			});
		}
	}

	/// <summary>
	/// Draws the frame of the detected face on the preview.
	/// </summary>
	public class FaceDrawingProcessor : ProcessorBase
	{
		public FaceDrawingProcessor() : base(ProcessorMode.Preview)
		{
		}

		public bool ShowFaceFrame { get; set; }

		public override void Process(ProcessorContext context)
		{
			if (!ShowFaceFrame || context.Face == null || context.Face.State != FaceDetectionState.Found)
				return;
			var size = context.Preview.Size;
			var face = context.Face.Face;
			// The box was found on a frame of FaceFrameSize: with a 1600-wide detection frame and
			// an 800-wide preview, sx is 0.5 and the box is halved.
			float sx = (float)size.Width / context.FaceFrameSize.Width, sy = (float)size.Height / context.FaceFrameSize.Height;
			using (var g = Graphics.FromImage(context.Preview))
			using (var pen = new Pen(Color.Lime, 2))
			{
				g.DrawRectangle(pen, face.X * sx, face.Y * sy, face.Width * sx, face.Height * sy);
			}
		}
	}

	/// <summary>
	/// Writes Text across the picture and its annotated copy.
	/// </summary>
	public class DemoTextProcessor : ProcessorBase
	{
		public DemoTextProcessor() : base(ProcessorMode.CapturingPostProcess)
		{
		}

		public string Text { get; set; }

		public override void Process(ProcessorContext context)
		{
			context.Preview = Draw(context.Preview);
			// The annotated copy gets the text only when the image processing made one.
			if (context.Extra != null)
				context.Extra = Draw(context.Extra);
		}

		private Bitmap Draw(Bitmap image)
		{
			var result = new Bitmap(image);
			// Font height is a twelfth of the width, at least 8 pixels, so 1200 wide gives 100;
			// alpha 160 lets the picture show through the red.
			using (var g = Graphics.FromImage(result))
			using (var font = new Font(FontFamily.GenericSansSerif, Math.Max(8, result.Width / 12f), FontStyle.Bold, GraphicsUnit.Pixel))
			using (var brush = new SolidBrush(Color.FromArgb(160, Color.Red)))
			{
				var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
				g.DrawString(Text, font, brush, new RectangleF(0, 0, result.Width, result.Height), format);
			}
			return result;
		}
	}

	/// <summary>
	/// Marks the overexposed (clipped white) parts of the preview in red.
	/// </summary>
	public class ExposureControlProcessor : ProcessorBase
	{
		public ExposureControlProcessor() : base(ProcessorMode.Preview)
		{
		}

		public override void Process(ProcessorContext context)
		{
			var image = context.Preview;
			// Locked as 32-bit ARGB so each pixel is one int; the pixels are read into an array,
			// marked and written back before UnlockBits.
			var data = image.LockBits(new Rectangle(Point.Empty, image.Size), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
			var pixels = new int[image.Width * image.Height];
			Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
			for (var i = 0; i < pixels.Length; i++)
			{
				var c = Color.FromArgb(pixels[i]);
				// A pixel counts as clipped when red, green and blue are all 250 or more, and is
				// then painted solid red.
				if (c.R >= 250 && c.G >= 250 && c.B >= 250)
					pixels[i] = Color.Red.ToArgb();
			}
			Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
			image.UnlockBits(data);
		}
	}
}
