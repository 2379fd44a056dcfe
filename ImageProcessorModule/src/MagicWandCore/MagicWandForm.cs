/*
 * Records mouse actions on a copy of a picture as size-independent steps in a Task. After every
 * step it renders the whole result again from the untouched copy through Worker.ApplyTask. The
 * static settings are shared by every instance and are copied into the Task when the form is
 * built. Closing with OK appends a log line when LogDir is set.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace MagicWandCore
{
    /// <summary>
    /// Replaces the background of a picture: a click floods the similar colour around it, a drag
    /// with the right button paints with the brush. The background becomes a vertical blend from
    /// BackgroundColor1 to BackgroundColor2. After OK, Task holds the steps.
    /// </summary>
    public class MagicWandForm : Form
    {
        public static Color BackgroundColor1 { get; set; } = Color.White;
        public static Color BackgroundColor2 { get; set; } = Color.LightGray;
        public static int Threshold { get; set; } = 20;
        public static uint BrushSize { get; set; } = 10;
        public static string LogDir { get; set; }

        private readonly Bitmap source;
        /// <summary>
        /// AutoSize keeps the control the size of the image, so mouse coordinates are image pixels;
        /// the scrolling panel shows pictures larger than the window.
        /// </summary>
        private readonly PictureBox picture = new PictureBox { Name = "picture", SizeMode = PictureBoxSizeMode.AutoSize };

        public Task Task { get; private set; }

        public MagicWandForm(Bitmap image, Task task)
        {
            source = new Bitmap(image);
            // A task passed in keeps its steps, but its colours and threshold are overwritten by
            // the static settings.
            Task = task ?? new Task();
            Task.Color1 = BackgroundColor1;
            Task.Color2 = BackgroundColor2;
            Task.Threshold = Threshold;
            Text = "Magic wand";
            Size = new Size(800, 640);
            var okButton = new Button { Name = "okButton", Text = "OK", DialogResult = DialogResult.OK };
            var cancelButton = new Button { Name = "cancelButton", Text = "Cancel", DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            buttons.Controls.AddRange(new Control[] { cancelButton, okButton });
            var scroller = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
            scroller.Controls.Add(picture);
            Controls.Add(scroller);
            Controls.Add(buttons);
            AcceptButton = okButton;
            CancelButton = cancelButton;
            // A left press floods and a right press paints one dab. Moving with the right button
            // held paints more dabs, and AddStep drops any other button.
            picture.MouseDown += (s, e) => AddStep(e, e.Button == MouseButtons.Left);
            picture.MouseMove += (s, e) =>
            {
                if (e.Button == MouseButtons.Right)
                    AddStep(e, false);
            };
            Redraw();
        }

        private void AddStep(MouseEventArgs e, bool flood)
        {
            if (e.Button != MouseButtons.Left && e.Button != MouseButtons.Right)
                return;
            // Dividing by the source size makes the step relative. A click at (200,150) on a
            // 400x300 picture gives At (0.5,0.5), and BrushSize 10 gives Radius 0.025, which is 20
            // pixels when replayed on an 800-pixel-wide picture.
            Task.Steps.Add(new Task.Step
            {
                Flood = flood,
                At = new PointF((float)e.X / source.Width, (float)e.Y / source.Height),
                Radius = (float)BrushSize / source.Width
            });
            Redraw();
        }

        private void Redraw()
        {
            var old = picture.Image;
            // Each redraw replays every step from the start, so its cost grows with the number of
            // steps.
            picture.Image = Worker.ApplyTask(source, Task);
            old?.Dispose();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (DialogResult == DialogResult.OK && LogDir != null)
                File.AppendAllText(Path.Combine(LogDir, "MagicWand.log"), string.Format("{0:s} {1} steps applied{2}", DateTime.Now, Task.Steps.Count, Environment.NewLine));
            base.OnFormClosed(e);
        }
    }
}
