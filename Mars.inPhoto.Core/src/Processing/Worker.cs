using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using Mars.Common.Logging;
using Mars.Common.Processing;
using Mars.inPhoto.Core.Processors;

namespace Mars.inPhoto.Core.Processing
{
	/// <summary>
	/// Runs the registered processors, in the order they were added, over preview frames and
	/// captured images. Everything runs under one lock, so Synchronize keeps changes to the
	/// processors apart from a frame in progress.
	/// </summary>
	public class Worker
	{
		private readonly object sync = new object();
		private readonly List<ProcessorBase> processors = new List<ProcessorBase>();

		/// <summary>
		/// Raised with each processed preview frame; the bitmap belongs to the worker.
		/// </summary>
		public event Action<Bitmap> NextFrame;

		public void AddProcessor(ProcessorBase processor)
		{
			Synchronize(() => processors.Add(processor));
		}

		public void Synchronize(Action action)
		{
			lock (sync)
				action();
		}

		public void ProcessPreview(Bitmap frame)
		{
			ProcessorContext context = null;
			Synchronize(() =>
			{
				context = new ProcessorContext(frame, ProcessorMode.Preview);
				Process(context);
			});
			NextFrame?.Invoke(context.Preview);
		}

		/// <summary>
		/// Runs the processors of one capture stage over the context.
		/// </summary>
		public void ProcessCapture(ProcessorContext context, ProcessorMode stage)
		{
			Synchronize(() =>
			{
				context.Stage = stage;
				Process(context);
			});
		}

		private void Process(ProcessorContext context)
		{
			foreach (var processor in processors.Where(p => p != null && p.IsEnabled && (p.Mode & context.Stage) != 0))
				processor.Process(context);
		}
	}

	/// <summary>
	/// What the processors of one frame or capture work on and hand on to each other.
	/// </summary>
	public class ProcessorContext
	{
		public ProcessorContext(Bitmap preview, ProcessorMode stage)
		{
			Preview = preview;
			Stage = stage;
			Tags = new PropertyItem[0];
		}

		/// <summary>
		/// The frame or captured picture.
		/// </summary>
		public Bitmap Preview { get; set; }

		/// <summary>
		/// The picture with annotations, when the image processing makes one.
		/// </summary>
		public Bitmap Extra { get; set; }

		public ProcessorMode Stage { get; set; }

		/// <summary>
		/// The EXIF items of the captured picture.
		/// </summary>
		public PropertyItem[] Tags { get; set; }

		/// <summary>
		/// The last face detection and the size of the frame it was made on.
		/// </summary>
		public FaceDetectionResult Face { get; set; }
		public Size FaceFrameSize { get; set; }
	}

	public interface ICaptureDestination
	{
		void Receive(ProcessorContext context);
	}

	public class CaptureResult
	{
		public CaptureResult(bool success)
		{
			Success = success;
		}

		/// <summary>
		/// False when the capture was cancelled or failed.
		/// </summary>
		public bool Success { get; private set; }
	}

	public static class TagManager
	{
		/// <summary>
		/// Puts the capture's EXIF items on the bitmap. Mono's GDI+ takes them only on pictures
		/// read from a file format; elsewhere they are left out.
		/// </summary>
		public static void ApplyTagsTo(ProcessorContext context, Bitmap bitmap)
		{
			try
			{
				foreach (var tag in context.Tags)
					bitmap.SetPropertyItem(tag);
			}
			catch (NotSupportedException ex)
			{
				Log.WarnFormat("EXIF items not kept: {0}", ex.Message);
			}
		}
	}
}
