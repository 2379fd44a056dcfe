/*
 * Shows an ImageProcessor's preview and lets the user edit that same object through a PropertyGrid
 * or rotate it, rebuilding the preview after each change. The processor is the only shared state:
 * the grid writes straight into it, UpdatePreview reads its crop, face and preview image back, and
 * DrawFace marks the face on a private copy. On close, the dialog result sets the processor's
 * Outcome and decides whether its settings are saved.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Mars.Common.Processing;

namespace ImageProcessorModule
{
    /// <summary>
    /// The manual dialog: the processed preview with its crop (and the face frame and centre when
    /// asked for), the processor's settings, rotation, and OK, Cancel and Skip. Skip keeps the
    /// automatic result.
    /// </summary>
    public class ImageProcessorForm : Form
    {
        private readonly ImageProcessor imageProcessor;
        private readonly PictureBox preview = new PictureBox { Name = "preview", Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom };
        private readonly PropertyGrid properties = new PropertyGrid { Name = "properties", Dock = DockStyle.Right, Width = 320 };

        public ImageProcessorForm(ImageProcessor imageProcessor)
        {
            this.imageProcessor = imageProcessor;
            Text = imageProcessor.Title;
            Size = new Size(960, 640);
            StartPosition = FormStartPosition.CenterParent;
            var okButton = new Button { Name = "okButton", Text = "OK", DialogResult = DialogResult.OK };
            var cancelButton = new Button { Name = "cancelButton", Text = "Cancel", DialogResult = DialogResult.Cancel };
            // Skip closes with DialogResult.Ignore, which OnFormClosed passes over, so Outcome
            // keeps whatever value the processor held before the dialog.
            var skipButton = new Button { Name = "skipButton", Text = "Skip", DialogResult = DialogResult.Ignore, Visible = imageProcessor.SkipButtonEnabled };
            var rotateLeftButton = new Button { Name = "rotateLeftButton", Text = "Rotate left", AutoSize = true };
            var rotateRightButton = new Button { Name = "rotateRightButton", Text = "Rotate right", AutoSize = true };
            // Turning the picture looks for the face again.
            rotateLeftButton.Click += (s, e) => Rotate(imageProcessor.RotateCCW);
            rotateRightButton.Click += (s, e) => Rotate(imageProcessor.RotateCW);
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            // RightToLeft flow puts the first control at the right edge, so Cancel ends up
            // rightmost and Rotate left leftmost.
            buttons.Controls.AddRange(new Control[] { cancelButton, okButton, skipButton, rotateRightButton, rotateLeftButton });
            // In locked mode the settings are shown but can't be changed.
            properties.Enabled = !imageProcessor.LockedMode;
            properties.SelectedObject = imageProcessor;
            // The grid has already written the edited value into the processor, so only the
            // preview needs rebuilding.
            properties.PropertyValueChanged += (s, e) => UpdatePreview();
            Controls.Add(preview);
            Controls.Add(properties);
            Controls.Add(buttons);
            AcceptButton = okButton;
            CancelButton = cancelButton;
            UpdatePreview();
        }

        private void UpdatePreview()
        {
            // Assigning the face rectangle again recalculates the crop from the changed settings.
            imageProcessor.FaceRectangle = imageProcessor.FaceRectangle;
            // The old image is disposed only after the new one is assigned, so the PictureBox
            // never paints a disposed bitmap.
            var old = preview.Image;
            using (var image = imageProcessor.PreviewImage)
            {
                // The copy outlives the using block that disposes the preview image, and drawing
                // the face on it leaves that image untouched.
                var bitmap = new Bitmap(image.Bitmap);
                DrawFace(bitmap);
                preview.Image = bitmap;
            }
            old?.Dispose();
        }

        private void Rotate(Action rotate)
        {
            rotate();
            // Refresh makes the grid read the processor's properties again, since the rotation may
            // have changed them.
            properties.Refresh();
            UpdatePreview();
        }

        /// <summary>
        /// Draws the face frame and centre, taken from the whole picture into the preview's crop.
        /// </summary>
        private void DrawFace(Bitmap bitmap)
        {
            var crop = imageProcessor.CropRectangle;
            var face = imageProcessor.FaceRectangle;
            // The face is in whole-picture coordinates. Shifting it by the crop's origin makes it
            // relative to the crop before it is scaled from the crop's size to the preview's. For
            // example, a face at (200,150) with the crop at (100,50) becomes (100,100).
            face.Offset(-crop.X, -crop.Y);
            face = ImageProcessor.TranslateRectangle(crop.Size, bitmap.Size, face);
            var center = new Point(face.X + face.Width / 2, face.Y + face.Height / 2);
            using (var g = Graphics.FromImage(bitmap))
            using (var pen = new Pen(Color.Red, 2))
            {
                if (imageProcessor.ShowFaceRectangle)
                {
                    g.DrawRectangle(pen, face);
                }
                if (imageProcessor.ShowFaceCenter)
                {
                    g.DrawLine(pen, center.X - 6, center.Y, center.X + 6, center.Y);
                    g.DrawLine(pen, center.X, center.Y - 6, center.X, center.Y + 6);
                }
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Only OK marks success, and settings are saved only outside locked mode. Any result
            // other than OK or Ignore, such as Cancel, marks the outcome as cancelled.
            if (DialogResult == DialogResult.OK)
            {
                imageProcessor.Outcome = ImageProcessingOutcome.Success;
                if (!imageProcessor.LockedMode)
                {
                    imageProcessor.SaveSettings();
                }
            }
            else if (DialogResult != DialogResult.Ignore)
            {
                imageProcessor.Outcome = ImageProcessingOutcome.Cancell;
            }
            base.OnFormClosed(e);
        }
    }
}
