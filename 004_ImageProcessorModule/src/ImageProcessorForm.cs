using System.Drawing;
using System.Windows.Forms;
using Mars.Common.Processing;

namespace ImageProcessorModule
{
    /// <summary>
    /// The manual dialog: the processed preview with its crop, the processor's settings, and OK,
    /// Cancel and Skip. Skip keeps the automatic result.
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
            var skipButton = new Button { Name = "skipButton", Text = "Skip", DialogResult = DialogResult.Ignore, Visible = imageProcessor.SkipButtonEnabled };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            buttons.Controls.AddRange(new Control[] { cancelButton, okButton, skipButton });
            // In locked mode the settings are shown but can't be changed.
            properties.Enabled = !imageProcessor.LockedMode;
            properties.SelectedObject = imageProcessor;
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
            var old = preview.Image;
            using (var image = imageProcessor.PreviewImage)
            {
                preview.Image = new Bitmap(image.Bitmap);
            }
            old?.Dispose();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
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
