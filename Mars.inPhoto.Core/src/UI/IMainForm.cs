using System;
using System.Drawing;
using Mars.Common.Tools;

namespace Mars.inPhoto.Core.UI
{
	/// <summary>
	/// The main window as its presenter sees it.
	/// </summary>
	public interface IMainForm
	{
		event EventHandler Shown;
		event EventHandler FormClosed;
		event EventHandler CaptureToFileClicked;
		event EventHandler CaptureToClipboardClicked;
		event EventHandler CaptureToTwainClicked;
		event EventHandler UpdateAeAfClicked;
		event EventHandler RotateLeftClicked;
		event EventHandler RotateRightClicked;
		event EventHandler RotationResetClicked;
		event EventHandler<EventArgs<bool>> ExposureControlChanged;
		event EventHandler CropSettingsClicked;
		event EventHandler CropSettingsResetClicked;
		void ShowFrame(Bitmap frame);
		void ShowStatus(string text);
		void Activate();
		void Close();

		/// <summary>
		/// Runs the action on the window's thread, without waiting for it.
		/// </summary>
		void Post(Action action);
	}
}
