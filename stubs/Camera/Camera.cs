// Stand-in for the camera device and its SDK: one camera whose live frames, about 10 a second,
// are the pictures in the folder named by INPHOTO_CAMERA_DIR (else a generated test picture).
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;

namespace CameraSdk
{
    public class Camera
    {
        private readonly object sync = new object();
        private Bitmap[] pictures;
        private Bitmap current;
        private Timer timer;
        private int frameNumber;

        private Camera(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; private set; }
        public string Name { get; private set; }

        /// <summary>
        /// Raised for each live frame with a bitmap the handler owns.
        /// </summary>
        public event Action<Bitmap> LiveFrame;

        public static Camera[] Find()
        {
            return new[] { new Camera("camera-0", "Stand-in camera") };
        }

        public void StartLiveView()
        {
            var dir = Environment.GetEnvironmentVariable("INPHOTO_CAMERA_DIR");
            pictures = !string.IsNullOrEmpty(dir) && Directory.Exists(dir)
                ? Directory.GetFiles(dir).Where(f => new[] { ".png", ".jpg", ".jpeg", ".bmp" }.Contains(Path.GetExtension(f).ToLowerInvariant())).OrderBy(f => f).Select(f => new Bitmap(f)).ToArray()
                : new Bitmap[0];
            timer = new Timer(_ => NextFrame(), null, 0, 100);
        }

        public void StopLiveView()
        {
            timer?.Dispose();
            timer = null;
        }

        private void NextFrame()
        {
            Bitmap frame;
            lock (sync)
            {
                if (timer == null)
                    return;
                Shoot();
                frame = new Bitmap(current);
            }
            LiveFrame?.Invoke(frame);
        }

        private void Shoot()
        {
            current?.Dispose();
            current = pictures.Length > 0 ? new Bitmap(pictures[frameNumber % pictures.Length]) : TestPicture(frameNumber);
            frameNumber++;
        }

        private static Bitmap TestPicture(int number)
        {
            var picture = new Bitmap(640, 480);
            using (var g = Graphics.FromImage(picture))
            {
                g.Clear(Color.FromArgb(200, 200, 200));
                g.FillEllipse(Brushes.SaddleBrown, 250, 120, 140, 180);
                g.FillRectangle(Brushes.SteelBlue, 200, 300, 240, 180);
                g.DrawString("Test picture " + number, SystemFonts.DefaultFont, Brushes.Black, 10, 10);
            }
            return picture;
        }

        /// <summary>
        /// Writes the current full-size frame to the file as JPEG; before the first live frame, a new one.
        /// </summary>
        public void TakePicture(string fileName)
        {
            lock (sync)
            {
                if (current == null)
                    Shoot();
                current.Save(fileName, ImageFormat.Jpeg);
            }
            Console.WriteLine("[camera] picture taken: " + fileName);
        }

        public void AutoFocus()
        {
            Console.WriteLine("[camera] autofocus and exposure adjusted");
        }
    }
}
