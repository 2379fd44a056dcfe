using System;
using System.Configuration;
using System.Linq;
using Mars.Common;
using Mars.Common.Logging;
using Mars.Common.Profiles;
using Mars.inPhoto.Core.Messaging;
using Mars.inPhoto.Core.Processing;
using Mars.inPhoto.Core.Properties;
using Mars.inPhoto.Core.Services;
using Mars.inPhoto.Core.UI;
using Mars.inPhoto.Voice;
using AppSettings = Mars.inPhoto.Core.Properties.Settings;

namespace Mars.inPhoto.Core.Presentation
{
	/// <summary>
	/// Joins the main window to the controller, the status service, the other instances and the
	/// voice commands.
	/// </summary>
	public class MainFormPresenter : IMainFormPresenter
	{
		private readonly ApplicationController controller;
		private readonly StatusService status;
		private readonly IInphotoMessenger messenger;
		private readonly ProfileManager profiles;
		private readonly ICaptureDestination file;
		private readonly ICaptureDestination clipboard;
		private readonly ICaptureDestination twain;
		private IMainForm form;
		private bool capturing;

		public MainFormPresenter(ApplicationController controller, StatusService status, IInphotoMessenger messenger,
			ProfileManager profiles, ICaptureDestination file, ICaptureDestination clipboard, ICaptureDestination twain)
		{
			this.controller = controller;
			this.status = status;
			this.messenger = messenger;
			this.profiles = profiles;
			this.file = file;
			this.clipboard = clipboard;
			this.twain = twain;
		}

		public void SetMainForm(IMainForm mainForm)
		{
			form = mainForm;
			form.Shown += (s, e) => controller.ConnectCamera(controller.FindCameras().First());
			form.FormClosed += (s, e) =>
			{
				controller.Stop();
				if (profiles.Current != null)
					profiles.Save(profiles.Current);
				// Mono stores a setting never set as empty, which a string setting then reads back.
				foreach (SettingsProperty property in AppSettings.Default.Properties)
					AppSettings.Default[property.Name] = AppSettings.Default[property.Name];
				AppSettings.Default.Save();
			};
			controller.NextPreviewFrame.Subscribe(frame => form.Post(() => form.ShowFrame(frame)));
			status.Changed += text => form.Post(() => form.ShowStatus(text));

			form.CaptureToFileClicked += (s, e) => Capture(file, false);
			form.CaptureToClipboardClicked += (s, e) => Capture(clipboard, false);
			form.CaptureToTwainClicked += (s, e) => Capture(twain, false);
			form.UpdateAeAfClicked += (s, e) => controller.UpdateAeAf();
			form.RotateLeftClicked += (s, e) => controller.RotateLeft();
			form.RotateRightClicked += (s, e) => controller.RotateRight();
			form.RotationResetClicked += (s, e) => controller.RotationReset();
			form.ExposureControlChanged += (s, e) => controller.EnableExposureControl(e.Data);
			form.CropSettingsClicked += (s, e) => controller.ImageProcessorFactory().Configure();
			form.CropSettingsResetClicked += (s, e) => controller.ImageProcessorFactory().ResetSettings();
			// The preview holds still from a capture request until the capture is done.
			controller.ImageCaptureRequested.Subscribe(_ => controller.Pause());
			controller.CaptureCompleted.Subscribe(result =>
			{
				controller.Resume();
				if (!result.Success)
					status.Update(() => Resources.Status_CaptureCancelled);
			});

			messenger.CommandLineReceived += (s, e) =>
			{
				// Loaded at once: the program's own command line comes before the window has a handle.
				if (!e.Data.Profile.IsNullOrEmpty())
				{
					profiles.Load(e.Data.Profile);
					AppSettings.Default.Profile = e.Data.Profile;
					controller.ApplyBackgroundProcessingSettings();
				}
				form.Post(() =>
				{
					if (e.Data.Shutdown)
						form.Close();
					else if (e.Data.Activate)
						form.Activate();
				});
			};
			messenger.LogMessageReceived += (s, e) => Log.Info("Message from another instance: " + e.Data);

			var listener = InPhotoCommandListener.Instance;
			listener.CaptureToTwain += (s, e) => form.Post(() => Capture(twain, true));
			listener.CaptureToFile += (s, e) => form.Post(() => Capture(file, true));
			listener.UpdateAeAf += (s, e) => controller.UpdateAeAf();
		}

		/// <summary>
		/// Captures run on the window's thread, as under Mono a dialog opened on another thread can
		/// hang; the countdown and the dialogs keep the window's messages going. A voice capture
		/// first runs the spoken countdown. A capture asked for while one runs is ignored.
		/// </summary>
		private void Capture(ICaptureDestination destination, bool countdown)
		{
			if (capturing)
				return;
			capturing = true;
			try
			{
				if (countdown)
					Informant.Instance.Execute();
				controller.CaptureImage(destination);
			}
			catch (Exception ex)
			{
				Log.ErrorFormat("Capture failed: {0}", ex);
				controller.Resume();
				status.Update(() => Resources.Status_CaptureFailed + " " + ex.Message);
			}
			finally
			{
				capturing = false;
			}
		}
	}
}
