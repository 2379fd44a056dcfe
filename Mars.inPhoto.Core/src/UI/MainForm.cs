/*
 * Builds the main window in code and turns each control's event into an IMainForm event for the
 * presenter. The buttons and the exposure check box raise their events with this form as sender,
 * and the presenter drives the window back through ShowFrame, ShowStatus and Post. Post queues
 * work onto the form's thread, while ShowFrame takes ownership of each frame and frees the one it
 * replaces.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Mars.Common;
using Mars.Common.Tools;
using Mars.inPhoto.Core.Protection;

namespace Mars.inPhoto.Core.UI
{
	/// <summary>
	/// The live preview, the status line and the capture, focus and rotation buttons, the exposure
	/// control switch and the crop settings.
	/// </summary>
	public class MainForm : Form, IMainForm
	{
		private readonly PictureBox preview = new PictureBox { Name = "preview", Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom, BackColor = Color.Black };
		private readonly ToolStripStatusLabel status = new ToolStripStatusLabel { Name = "status" };

		public MainForm()
		{
			// DemoMode is read only here, when the form is built, so it must already be set by
			// then; a later change does not reach the title.
			Text = AppInfo.ProductName + (ProtectionStatus.DemoMode ? " (demo)" : "");
			ClientSize = new Size(800, 640);
			var exposureControl = new CheckBox { Name = "exposureControl", Text = "Exposure control", AutoSize = true };
			// The box's new Checked value travels as Data, so handlers need not read the control.
			exposureControl.CheckedChanged += (s, e) => ExposureControlChanged?.Invoke(this, new EventArgs<bool> { Data = exposureControl.Checked });
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
			// The controls appear in this order, flowing left to right and wrapping within the
			// bottom panel.
			buttons.Controls.AddRange(new Control[]
			{
				Button("captureToFile", "Capture to file", (s, e) => CaptureToFileClicked?.Invoke(this, e)),
				Button("captureToClipboard", "To clipboard", (s, e) => CaptureToClipboardClicked?.Invoke(this, e)),
				Button("captureToTwain", "To TWAIN", (s, e) => CaptureToTwainClicked?.Invoke(this, e)),
				Button("updateAeAf", "AE/AF", (s, e) => UpdateAeAfClicked?.Invoke(this, e)),
				Button("rotateLeft", "Rotate left", (s, e) => RotateLeftClicked?.Invoke(this, e)),
				Button("rotateRight", "Rotate right", (s, e) => RotateRightClicked?.Invoke(this, e)),
				Button("rotationReset", "Reset", (s, e) => RotationResetClicked?.Invoke(this, e)),
				exposureControl,
				Button("cropSettings", "Crop settings", (s, e) => CropSettingsClicked?.Invoke(this, e)),
				Button("cropSettingsReset", "Reset crop", (s, e) => CropSettingsResetClicked?.Invoke(this, e))
			});
			var statusStrip = new StatusStrip();
			statusStrip.Items.Add(status);
			// The order of these Add calls sets the z-order that WinForms docking follows, and the
			// Fill preview relies on it to take only the space the two bars leave.
			Controls.Add(preview);
			Controls.Add(buttons);
			Controls.Add(statusStrip);
		}

		/// <summary>
		/// Makes an auto-sized button with the given name and text and wires the click handler to
		/// it.
		/// </summary>
		private static Button Button(string name, string text, EventHandler click)
		{
			var button = new Button { Name = name, Text = text, AutoSize = true };
			button.Click += click;
			return button;
		}

		public event EventHandler CaptureToFileClicked;
		public event EventHandler CaptureToClipboardClicked;
		public event EventHandler CaptureToTwainClicked;
		public event EventHandler UpdateAeAfClicked;
		public event EventHandler RotateLeftClicked;
		public event EventHandler RotateRightClicked;
		public event EventHandler RotationResetClicked;
		public event EventHandler<EventArgs<bool>> ExposureControlChanged;
		public event EventHandler CropSettingsClicked;
		public event EventHandler CropSettingsResetClicked;

		/// <summary>
		/// Each handler added through the interface is wrapped in a new lambda and attached to
		/// Form.FormClosed.
		/// </summary>
		event EventHandler IMainForm.FormClosed
		{
			add { FormClosed += (s, e) => value(s, e); }
			remove { }
		}

		public void ShowFrame(Bitmap frame)
		{
			// The new frame is put in place before the old one is disposed, so the picture box
			// never shows a disposed bitmap.
			var old = preview.Image;
			preview.Image = frame;
			old?.Dispose();
		}

		public void ShowStatus(string text)
		{
			status.Text = text;
		}

		public void Post(Action action)
		{
			// Before the handle exists or after disposal, BeginInvoke would throw, so in those
			// states the action is dropped.
			if (IsHandleCreated && !IsDisposed)
				BeginInvoke(action);
		}
	}
}
