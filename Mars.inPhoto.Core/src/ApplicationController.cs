/*
 * Drives one camera at a time. Connecting starts its live view, whose frames go to the worker's
 * preview path. CaptureImage takes a picture through a temporary file and runs the worker's
 * capture stage, then the optional image processing, then the post-process stage, and finally
 * hands the context to the destination. Stop is the only method that detaches and clears the
 * camera, and connecting calls it first.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using CameraSdk;
using Mars.Common.Logging;
using Mars.Common.Processing;
using Mars.Common.Tools;
using Mars.inPhoto.Core.Processing;
using Mars.inPhoto.Core.Processors;
using AppSettings = Mars.inPhoto.Core.Properties.Settings;

namespace Mars.inPhoto.Core
{
	/// <summary>
	/// The controller over the camera SDK: live frames go through the worker to the preview, and
	/// a capture goes through the capture processors, the image processing and the post-process
	/// processors to its destination.
	/// </summary>
	public class ApplicationController : ApplicationControllerBase
	{
		private Camera camera;

		public ApplicationController(Worker worker)
		{
			this.worker = worker;
			StillPreviewProcessor = new StillPreviewProcessor();
		}

		public IEnumerable<ICameraInfo> FindCameras()
		{
			return Camera.Find().Select(c => new CameraInfo(c)).ToArray();
		}

		public override string CurrentCameraID
		{
			get { return camera?.Id; }
		}

		public override bool IsCameraConnected
		{
			get { return camera != null; }
		}

		public override void ConnectCamera(ICameraInfo cameraInfo)
		{
			// Stopping first detaches the previous camera's frame handler and raises its
			// disconnect before the new camera is announced.
			Stop();
			camera = ((CameraInfo)cameraInfo).Camera;
			OnCameraConnected(camera.Name);
			camera.LiveFrame += OnLiveFrame;
			camera.StartLiveView();
		}

		private void OnLiveFrame(Bitmap frame)
		{
			PreviewFrameSize = frame.Size;
			worker.ProcessPreview(frame);
		}

		public override void Stop()
		{
			if (camera == null)
				return;
			camera.LiveFrame -= OnLiveFrame;
			camera.StopLiveView();
			camera = null;
			OnCameraDisconnected();
		}

		public override void Pause()
		{
			StillPreviewProcessor.Hold(true);
		}

		public override void Resume()
		{
			StillPreviewProcessor.Hold(false);
		}

		public override void UpdateAeAf()
		{
			camera?.AutoFocus();
		}

		/// <summary>
		/// Returns false when there is no camera or the image processing was cancelled.
		/// </summary>
		public override bool CaptureImage(ICaptureDestination destination)
		{
			// Without a camera nothing is raised, not even the capture request.
			if (camera == null)
				return false;
			OnImageCaptureRequested();
			var fileName = IOUtils.TempFileNameForCapture();
			camera.TakePicture(fileName);
			OnImageCaptured(fileName);
			ProcessorContext context;
			using (var taken = new Bitmap(fileName))
			{
				// The copy holds its own pixels, apart from the file, so the file can be deleted
				// once the loaded bitmap is disposed; the EXIF items are read before that
				// disposal.
				context = new ProcessorContext(new Bitmap(taken), ProcessorMode.Capturing) { Tags = taken.PropertyItems };
			}
			File.Delete(fileName);
			worker.ProcessCapture(context, ProcessorMode.Capturing);

			if (AppSettings.Default.EnableImageProcessing)
			{
				// Processing runs on the preview as the capture stage left it, not on the file.
				// Only a cancel ends the capture; any other outcome goes on with result.Image.
				var result = ImageProcessorFactory().ProcessImage(context.Preview, null, AppSettings.Default.ImageProcessingMode, false);
				Log.InfoFormat("Image processing outcome: {0}", result.Outcome);
				if (result.Outcome == ImageProcessingOutcome.Cancell)
				{
					OnCaptureCompleted(new CaptureResult(false));
					return false;
				}
				// Measurements keep the picture and add the annotated one; the other kinds replace it.
				if (AppSettings.Default.ImageProcessingType == "Measurements")
					context.Extra = result.Image;
				else
					context.Preview = result.Image;
			}

			// The post-process stage sees the processed or annotated image before the destination
			// receives the context.
			worker.ProcessCapture(context, ProcessorMode.CapturingPostProcess);
			destination.Receive(context);
			OnCaptureCompleted(new CaptureResult(true));
			return true;
		}

		private class CameraInfo : ICameraInfo
		{
			public CameraInfo(Camera camera)
			{
				Camera = camera;
			}

			public Camera Camera { get; private set; }
			public string Id { get { return Camera.Id; } }
			public string Name { get { return Camera.Name; } }
		}
	}
}
