/*
 * Publishes camera and capture events as Rx streams and builds the frame-processing chain for a
 * camera controller whose subclasses do the device work. A subclass assigns worker, then
 * Initialize applies the rotation, face-detection and background settings, registers the
 * processors with the worker and hooks its NextFrame event. Frames from the worker are cloned and
 * pushed to NextPreviewFrame. Subclasses call the protected On... methods to publish connection,
 * preview, reconnect and capture events. Rotation and face settings live in AppSettings.Default,
 * and background correction has its own settings class.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Mars.Common;
using Mars.Common.Logging;
using Mars.Common.Processing;
using Mars.Common.Tools;
using Mars.inPhoto.Core.Presentation;
using Mars.inPhoto.Core.Processing;
using Mars.inPhoto.Core.Processors;
using Mars.inPhoto.Core.Properties;
using Mars.inPhoto.Core.Protection;
using Mars.inPhoto.Core.Services;
using BackgroundCorrection;
using AppSettings = Mars.inPhoto.Core.Properties.Settings;

namespace Mars.inPhoto.Core
{
	public abstract class ApplicationControllerBase : IApplicationController
	{
		/// <summary>
		/// Each Subject is private and exposed only as IObservable, so only this class and its
		/// subclasses, through the On... methods, can publish to it.
		/// </summary>
		readonly Subject<Bitmap> nextFrame = new Subject<Bitmap>();
		readonly Subject<Unit> previewStarted = new Subject<Unit>();
		readonly Subject<bool> cameraConnected = new Subject<bool>();
		readonly Subject<Unit> reconnectRequested = new Subject<Unit>();

		readonly Subject<Unit> imageCaptureRequested = new Subject<Unit>();
		readonly Subject<Bitmap> imageCaptured = new Subject<Bitmap>();
		readonly Subject<CaptureResult> captureCompleted = new Subject<CaptureResult>();

		protected readonly RotateProcessor rotateProcessor = new RotateProcessor();
		protected readonly FaceDetectionProcessor faceDetectionProcessor = new FaceDetectionProcessor();
		protected readonly PreviewResizingProcessor previewResizingProcessor = new PreviewResizingProcessor();
		/// <summary>
		/// Background correction and exposure control start disabled.
		/// ApplyBackgroundProcessingSettings and EnableExposureControl are what switch them on.
		/// </summary>
		protected readonly BackgroundCorrectionProcessor backgroundCorrectionProcessor = new BackgroundCorrectionProcessor() { IsEnabled = false };
		protected readonly FaceDrawingProcessor faceDrawingProcessor = new FaceDrawingProcessor();
		protected readonly DemoTextProcessor demoTextProcessor = new DemoTextProcessor();
		protected readonly ExposureControlProcessor exposureControlProcessor = new ExposureControlProcessor() { IsEnabled = false };

		/// <summary>
		/// Not created here. A subclass must assign it before Initialize or any rotation method
		/// runs, because both call into it.
		/// </summary>
		protected Worker worker;

		public IStatusService StatusService { get; set; }

		public StillPreviewProcessor StillPreviewProcessor { get; set; }

		/// <summary>
		/// Invoked on every ApplyFaceDetectionSettings call, so it must be set before Initialize,
		/// and each call installs a new image processor.
		/// </summary>
		public Func<IImageProcessorService> ImageProcessorFactory { get; set; }

		public abstract void ConnectCamera(ICameraInfo cameraInfo);
		public abstract string CurrentCameraID { get; }
		public abstract bool IsCameraConnected { get; }
		public abstract void Stop();
		public abstract bool CaptureImage(ICaptureDestination destination);
		public abstract void UpdateAeAf();
		public abstract void Pause();
		public abstract void Resume();
		public Size PreviewFrameSize { get; protected set; }

		/// <summary>
		/// Precondition: worker, StillPreviewProcessor and ImageProcessorFactory are already set.
		/// Settings are applied before the processors are registered, and the frame handler is
		/// attached last.
		/// </summary>
		public virtual void Initialize()
		{
			ApplyRotationSettings();
			ApplyFaceDetectionSettings();
			ApplyBackgroundProcessingSettings();

			// Rotation applies to both preview frames and captured images.
			rotateProcessor.Mode = ProcessorMode.Preview | ProcessorMode.Capturing;

			worker.AddProcessor(StillPreviewProcessor);
			worker.AddProcessor(rotateProcessor);
			worker.AddProcessor(faceDetectionProcessor);
			worker.AddProcessor(previewResizingProcessor);
			worker.AddProcessor(backgroundCorrectionProcessor);
			worker.AddProcessor(faceDrawingProcessor);
			worker.AddProcessor(exposureControlProcessor);

			// The text processor is added only in demo mode, after all the others. It gets the
			// product name formatted into TxtRes.DemoText and runs in CapturingPostProcess mode.
			if (ProtectionStatus.DemoMode)
			{
				demoTextProcessor.Mode = ProcessorMode.CapturingPostProcess;
				demoTextProcessor.Text = string.Format(TxtRes.DemoText, AppInfo.ProductName);
				worker.AddProcessor(demoTextProcessor);
			}

			worker.NextFrame += WorkerNextFrame;
		}

		public IObservable<Unit> PreviewStarted { get { return previewStarted; } }

		public IObservable<Bitmap> NextPreviewFrame { get { return nextFrame; } }

		public IObservable<Unit> ImageCaptureRequested { get { return imageCaptureRequested; } }

		public IObservable<Bitmap> ImageCaptured { get { return imageCaptured; } }

		public IObservable<CaptureResult> CaptureCompleted { get { return captureCompleted; } }

		public IObservable<bool> CameraConnected { get { return cameraConnected; } }

		public IObservable<Unit> ReconnectRequested { get { return reconnectRequested; } }

		public void ApplyFaceDetectionSettings()
		{
			faceDetectionProcessor.ImageProcessor = ImageProcessorFactory();
			faceDetectionProcessor.FaceTrackingSpeed = AppSettings.Default.FaceTrackingSpeed;
			// Detection runs only when image processing, face detection and face tracking are all
			// enabled, and drawing is switched on and off with it.
			faceDetectionProcessor.IsEnabled = AppSettings.Default.EnableImageProcessing && AppSettings.Default.EnableFaceDetection && AppSettings.Default.EnableFaceTracking;
			faceDrawingProcessor.IsEnabled = faceDetectionProcessor.IsEnabled;
			faceDrawingProcessor.ShowFaceFrame = AppSettings.Default.EnableFaceTracking;

			Log.InfoFormat("Using {0} processing.", AppSettings.Default.ImageProcessingType);
		}

		public void EnableExposureControl(bool enable)
		{
			exposureControlProcessor.IsEnabled = enable;
		}

		private void WorkerNextFrame(Bitmap previewframe)
		{
			// Subscribers get a clone, so the bitmap they receive is a separate object from the
			// one the worker passed in.
			OnNextPreviewFrame((Bitmap)previewframe.Clone());
		}

		protected void OnNextPreviewFrame(Bitmap frame)
		{
			nextFrame.OnNext(frame);
		}

		/// <summary>
		/// Order matters here. The one-shot preview subscription is in place before cameraConnected
		/// fires, so the first frame after connecting sets the connected status and raises
		/// PreviewStarted.
		/// </summary>
		protected void OnCameraConnected(string cameraName)
		{
			Languages.AdjustCurrentThreadCulture();
			SubscribeToPreviewStart(cameraName);
			StatusService.Update(() => Properties.Resources.Status_InitializingCamera + " " + cameraName);
			cameraConnected.OnNext(true);
		}

		private void SubscribeToPreviewStart(string cameraName)
		{
			// Take(1) unsubscribes after the first frame. Each connection adds a new one-shot
			// subscription.
			nextFrame.Take(1).Subscribe(_ =>
			{
				StatusService.Update(() => Properties.Resources.Main_ConnectedTo + " " + cameraName);
				OnPreviewStarted();
			});
		}

		protected void OnPreviewStarted()
		{
			previewStarted.OnNext(Unit.Default);
		}

		protected void OnCameraDisconnected()
		{
			// A plain disconnect reports that there is no camera and does not ask for a reconnect.
			OnCameraDisconnected(false, () => Properties.Resources.Status_NoCamera);
		}

		/// <summary>
		/// Subscribers see the status text and cameraConnected false before any reconnect request
		/// is published.
		/// </summary>
		protected void OnCameraDisconnected(bool reconnect, Func<string> message)
		{
			StatusService.Update(message);
			cameraConnected.OnNext(false);

			if (reconnect)
			{
				RequestReconnectionToCamera();
			}
		}

		protected void RequestReconnectionToCamera()
		{
			reconnectRequested.OnNext(Unit.Default);
		}

		protected void OnImageCaptureRequested()
		{
			imageCaptureRequested.OnNext(Unit.Default);
		}

		protected void OnImageCaptured(string fileName)
		{
			// FileShare.ReadWrite lets the file open while another handle still has it open for
			// writing. The whole file is copied into memory before it is decoded.
			using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			using (MemoryStream ms = new MemoryStream())
			{
				fs.CopyTo(ms);
				using (var img = Image.FromStream(ms))
				{
					// The published bitmap is a clone because img is disposed when this using
					// block ends.
					imageCaptured.OnNext((Bitmap)img.Clone());
				}
			}
		}

		protected void OnCaptureCompleted(CaptureResult result)
		{
			captureCompleted.OnNext(result);
		}

		public void ApplyRotationSettings()
		{
			// The old face result is dropped because it was found in the previous orientation.
			// This method only reads the rotation from settings and writes nothing back.
			worker.Synchronize(() =>
			{
				faceDetectionProcessor.ResetResult();
				rotateProcessor.Rotation = AppSettings.Default.Rotation;
			});
		}

		public void RotateLeft()
		{
			// All three rotation commands follow the same steps: clear the face result, change the
			// rotation, then store the new value in AppSettings.Default.Rotation, which
			// ApplyRotationSettings reads.
			worker.Synchronize(() =>
			{
				faceDetectionProcessor.ResetResult();
				rotateProcessor.RotateLeft();
				AppSettings.Default.Rotation = rotateProcessor.Rotation;
			});
		}

		public void RotateRight()
		{
			worker.Synchronize(() =>
			{
				faceDetectionProcessor.ResetResult();
				rotateProcessor.RotateRight();
				AppSettings.Default.Rotation = rotateProcessor.Rotation;
			});
		}

		public void RotationReset()
		{
			worker.Synchronize(() =>
			{
				faceDetectionProcessor.ResetResult();
				rotateProcessor.ResetRotation();
				AppSettings.Default.Rotation = rotateProcessor.Rotation;
			});
		}

		public void ApplyBackgroundProcessingSettings()
		{
			backgroundCorrectionProcessor.DoSynchronized(() =>
			{
				var settings = BackgroundCorrection.Properties.Settings.Default;

				backgroundCorrectionProcessor.IsEnabled = settings.Enabled;
				// The mode is cast from the stored integer, and the preset is looked up by its
				// saved name.
				backgroundCorrectionProcessor.CorrectionMode = (BackgroundCorrectionMode)settings.Mode;
				backgroundCorrectionProcessor.CorrectionPreset = BackgroundCorrection.CorrectionPreset.FindByName(settings.Preset);

				// Only the Preview flag is toggled, and any other bits already in Mode are kept.
				if (settings.ProcessPreview)
					backgroundCorrectionProcessor.Mode |= ProcessorMode.Preview;
				else
					backgroundCorrectionProcessor.Mode &= ~ProcessorMode.Preview;
			});
		}
	}
}
