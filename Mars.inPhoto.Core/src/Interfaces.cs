/*
 * Contracts shared by startup, camera listing and the window: a bootstrapper to run, a camera's id
 * and name, and the controller's commands with observable streams that push preview frames,
 * connection changes, capture results and preview starts.
 */
using System;
using System.Drawing;
using System.Reactive;
using Mars.inPhoto.Core.Processing;

namespace Mars.inPhoto.Core
{
	public interface IBootstrapper
	{
		void Run();
	}

	public interface ICameraInfo
	{
		string Id { get; }
		string Name { get; }
	}

	/// <summary>
	/// The camera, preview and capture as the window uses them.
	/// </summary>
	public interface IApplicationController
	{
		void ConnectCamera(ICameraInfo cameraInfo);
		bool IsCameraConnected { get; }
		void Stop();
		bool CaptureImage(ICaptureDestination destination);
		void UpdateAeAf();
		void RotateLeft();
		void RotateRight();
		void RotationReset();
		IObservable<Bitmap> NextPreviewFrame { get; }
		IObservable<bool> CameraConnected { get; }
		IObservable<CaptureResult> CaptureCompleted { get; }
		IObservable<Unit> PreviewStarted { get; }
	}
}
