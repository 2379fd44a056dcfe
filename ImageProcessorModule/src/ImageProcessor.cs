/*
 * Wraps one photo for an interactive crop-and-correct step. The constructor converts the bitmap to
 * 24bpp, asks the supplied IImageProcessingAlgorithm for an object rectangle on a downscaled copy,
 * loads the persisted settings and derives CropRectangle from that rectangle. ProcessImage uses
 * Mode and Outcome to decide whether to show ImageProcessorForm. When UseMagicWand is on and that
 * dialog ends in Success, it also shows a MagicWandForm and keeps the task that form returns. Each
 * read of ProcessedImage or PreviewImage rebuilds the result from the source in a fixed order:
 * sharpen, crop, gamma, brightness/contrast, grayscale, chroma key, magic wand task, resize,
 * rounded corners.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Threading;
using System.Windows.Forms;
using Emgu.CV;
using Emgu.CV.Structure;
using Mars.Common;
using Mars.Common.Logging;
using Mars.Common.Processing;
using Mars.Common.Tools;
using MagicWandCore;

namespace ImageProcessorModule
{
    public class ImageProcessor : IDisposable
    {
        /// <summary>
        /// Full-resolution 24bpp source that every processed result is built from; Initialize
        /// replaces it.
        /// </summary>
        private Image<Bgr, byte> realImage;
        /// <summary>
        /// After Initialize this refers to the same image object as realImage.
        /// </summary>
        private Image<Bgr, byte> previewImage;
        /// <summary>
        /// Scratch copy that ApplySharpness rebuilds and ApplyCrop narrows on each
        /// GetProcessedImage call.
        /// </summary>
        private Image<Bgr, byte> sharpedImage;
        /// <summary>
        /// Width limit for the copy handed to object detection, so detection does not run on
        /// oversized bitmaps.
        /// </summary>
        private const int MaxImageWidth = 4000;
        private const int MaxPreviewImageWidth = 1000;
        private readonly IImageProcessingAlgorithm processingAlgorithm;
        /// <summary>
        /// Detected object area in realImage coordinates; GetCropRectangle centers the crop on it.
        /// </summary>
        private Rectangle faceRectangle = Rectangle.Empty;
        /// <summary>
        /// Stays null until the magic wand dialog closes with OK; after that, GetProcessedImage
        /// replays it on every result.
        /// </summary>
        private Task magicWandTask;

        /// <summary>
        /// Sets defaults before Initialize runs, because Initialize reads Outcome and CropRectangle
        /// and may overwrite Outcome.
        /// </summary>
        private ImageProcessor(IImageProcessingAlgorithm processingAlgorithm)
        {
            CropRectangle = Rectangle.Empty;
            Outcome = ImageProcessingOutcome.Success;
            Mode = ImageProcessorMode.Auto;
            this.processingAlgorithm = processingAlgorithm;
            ChromaKey = new ChromaKey();
        }

        public ImageProcessor(Bitmap image, IImageProcessingAlgorithm algorythm)
            : this(algorythm)
        {
            Initialize(image);
        }

        /// <summary>
        /// Returns a new bitmap that the caller must dispose, even when no scaling was needed.
        /// Example: an 8000x6000 input gives ratio 0.5 and a 4000x3000 copy; a 3000-wide input is
        /// redrawn at its own size.
        /// </summary>
        private static Bitmap MakeSearchImage(Bitmap original)
        {
            int w = original.Width;
            int h = original.Height;
            if (original.Width > MaxImageWidth)
            {
                float ratio = MaxImageWidth / (float)original.Width;
                w = MaxImageWidth;
                h = (int)Math.Round(h * ratio);
            }
            Bitmap resized = new Bitmap(w, h, PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(resized))
            {
                g.DrawImage(
                    original,
                    new Rectangle(0, 0, w, h),
                    0,
                    0,
                    original.Width,
                    original.Height,
                    GraphicsUnit.Pixel);
            }
            return resized;
        }

        /// <summary>
        /// Resets all state from a bitmap; the constructor and both rotations call it. The order
        /// matters: LoadSettings must run before GetCropRectangle, because the crop depends on the
        /// loaded zoom, ratios and offsets, and GetCropRectangle is what sets NotFit.
        /// </summary>
        private void Initialize(Bitmap image)
        {
            ResetImages();
            Bitmap fixedImage = null;
            // Drawing over a white fill means transparent pixels end up white rather than black in
            // the 24bpp copy.
            if (image.PixelFormat != PixelFormat.Format24bppRgb) // Convert other formats to 24bpp on a white background
            {
                fixedImage = new Bitmap(
                    image.Width,
                    image.Height,
                     PixelFormat.Format24bppRgb);
                
                var loc = new Rectangle(Point.Empty, image.Size);

                using (Graphics g = Graphics.FromImage(fixedImage))
                {
                    g.Clear(Color.White);
                    g.DrawImageUnscaledAndClipped(image, loc);
                }

                image = fixedImage;
            }

            Gamma = 1f;
            realImage = new Image<Bgr, byte>(image);
            var searchImage = MakeSearchImage(image);
            // A narrower search image means the detected rectangle is in scaled coordinates and
            // must be mapped back.
            var resized = searchImage.Width < image.Width;
            faceRectangle = processingAlgorithm.GetObjectRectangle(searchImage);
            NotFound = faceRectangle.IsEmpty;
            // Fallback square near the center. Example: for 1000x800, Inflate(-400,-320) leaves
            // (400,320,200,160), and the height is then forced to 200.
            if (NotFound)
            {
                Outcome = ImageProcessingOutcome.NotFound;
                faceRectangle = new Rectangle(0, 0, image.Width, image.Height);
                faceRectangle.Inflate(-(int) (image.Width/2.5f), -(int) (image.Height/2.5f));
                faceRectangle.Height = faceRectangle.Width;
            }
            else if (resized)
            {
                // Example: a 4000x3000 search image of an 8000x6000 photo doubles every coordinate
                // of the detected rectangle.
                faceRectangle = TranslateRectangle(searchImage.Size, image.Size, faceRectangle);
            }
            searchImage.Dispose();
            fixedImage?.Dispose();
            previewImage = realImage;
            LoadSettings();
            CropRectangle = GetCropRectangle();
            // NotFound keeps priority over NotFit, so a missing object is never reported only as a
            // bad fit.
            if (NotFit && Outcome != ImageProcessingOutcome.NotFound)
            {
                Outcome = ImageProcessingOutcome.NotFit;
            }
        }

        public void Dispose()
        {
            ResetImages();
        }

        private void ResetImages()
        {
            if (realImage != null) realImage.Dispose();
            if (sharpedImage != null) sharpedImage.Dispose();
            if (previewImage != null) previewImage.Dispose();
        }

        public bool SkipButtonEnabled { get; set; }

        #region Methods
        /// <summary>
        /// Setting this from outside recomputes CropRectangle at once, so the crop always follows
        /// the current object area.
        /// </summary>
        public Rectangle FaceRectangle
        {
            get { return faceRectangle; }
            set
            {
                faceRectangle = value;
                CropRectangle = GetCropRectangle();
            }
        }

        public Rectangle CropRectangle { get; set; }

        public bool NotFound { get; private set; }
        public bool NotFit { get; private set; }
        public ImageProcessingOutcome Outcome { get; set; }
        public ImageProcessorMode Mode { get; set; }

        /// <summary>
        /// Every read runs the full pipeline and returns a new image that the caller must dispose.
        /// </summary>
        public Image<Bgr, byte> ProcessedImage
        {
            get { return GetProcessedImage(false); }
        }

        /// <summary>
        /// Same pipeline as ProcessedImage, but from previewImage, with the crop mapped to its size
        /// and without forcing ResultSize.
        /// </summary>
        public Image<Bgr, byte> PreviewImage
        {
            get { return GetProcessedImage(true); }
        }

        public Image<Bgr, byte> RealImage
        {
            get { return realImage; }
        }

        public int Brightness { get; set; }
        public int Contrast { get; set; }
        public float Gamma { get; set; }
        public int Sharpness { get; set; }
        public bool ConvertToGrayscale { get; set; }
        public int Zoom { get; set; }
        public int VerticalOffset { get; set; }
        public int HorizontalOffset { get; set; }
        public decimal WidthRatio { get; set; }
        public decimal HeightRatio { get; set; }
        public int FrameEffect { get; set; }
        public uint RoundedCornerRad { get; set; }
        public Color RoundedCornerBackground { get; set; }
        public bool ShowFaceRectangle { get; set; }
        public bool ShowFaceCenter { get; set; }
        public bool ApplyCropRectangle { get; set; }
        public bool ResizingEnabled { get; set; }
        public bool EnlargeEnabled { get; set; }
        public Size ResultSize { get; set; }
        public bool LockedMode { get; set; }
        public string Title
        {
            get { return GetTitle(); }
        }

        public string ObjectName
        {
            get { return processingAlgorithm.ObjectName; }
        }

        public string SourceFile { get; set; }
        public ChromaKey ChromaKey { get; set; }

        public bool UseMagicWand { get; set; }
        public Color MagicWandColor1 { get; set; }
        public Color MagicWandColor2 { get; set; }
        public uint MagicWandThreshold { get; set; }
        public uint MagicWandBrushSize { get; set; }

        /// <summary>
        /// Returns title of the window for image processing
        /// </summary>
        private string GetTitle()
        {
            if (!string.IsNullOrEmpty(SourceFile))
            {
                return string.Format("{0} - {1}", processingAlgorithm.Title, Path.GetFileName(SourceFile));
            }
            return processingAlgorithm.Title;
        }

        /// <summary>
        /// Copies every adjustable property and the chroma key settings into the user settings,
        /// then persists them with one Save call.
        /// </summary>
        public void SaveSettings()
        {
            Properties.Settings.Default.ApplyCropSettings = ApplyCropRectangle;
            Properties.Settings.Default.ZoomV2 = Zoom;
            Properties.Settings.Default.VerticalOffsetV2 = VerticalOffset;
            Properties.Settings.Default.HorizontalOffsetV2 = HorizontalOffset;
            Properties.Settings.Default.WidthRatio = WidthRatio;
            Properties.Settings.Default.HeightRatio = HeightRatio;
            Properties.Settings.Default.Brightness = Brightness;
            Properties.Settings.Default.Contrast = Contrast;
            Properties.Settings.Default.Gamma = Gamma;
            Properties.Settings.Default.Sharpness = Sharpness;
            Properties.Settings.Default.ResultSize = ResultSize;
            Properties.Settings.Default.ResizingEnabled = ResizingEnabled;
            Properties.Settings.Default.EnlargeEnabled = EnlargeEnabled;
            Properties.Settings.Default.FrameEffect = FrameEffect;
            Properties.Settings.Default.RoundedCornerRad = RoundedCornerRad;
            Properties.Settings.Default.RoundedCornerBackground = RoundedCornerBackground;
            Properties.Settings.Default.ShowFaceRectangle = ShowFaceRectangle;
            Properties.Settings.Default.ShowFaceCenter = ShowFaceCenter;
            Properties.Settings.Default.ConvertToGrayscale = ConvertToGrayscale;
            Properties.Settings.Default.UseMagicWand = UseMagicWand;
            Properties.Settings.Default.MagicWandColor1 = MagicWandColor1;
            Properties.Settings.Default.MagicWandColor2 = MagicWandColor2;
            Properties.Settings.Default.MagicWandThreshold = MagicWandThreshold;
            Properties.Settings.Default.MagicWandBrushSize = MagicWandBrushSize;

            ChromaKey.SaveSettings();
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Restores the default settings, persists them and loads them back into the properties.
        /// CropRectangle is not recomputed here.
        /// </summary>
        public void ResetSettings()
        {
            Properties.Settings.Default.Reset();
            Properties.Settings.Default.Save();
            LoadSettings();
        }

        /// <summary>
        /// Crop-related values only, so this group can be reloaded without touching the color
        /// corrections.
        /// </summary>
        public void LoadCropSettings()
        {
            ApplyCropRectangle = Properties.Settings.Default.ApplyCropSettings;
            Zoom = Properties.Settings.Default.ZoomV2;
            VerticalOffset = Properties.Settings.Default.VerticalOffsetV2;
            HorizontalOffset = Properties.Settings.Default.HorizontalOffsetV2;
            WidthRatio = Properties.Settings.Default.WidthRatio;
            HeightRatio = Properties.Settings.Default.HeightRatio;
            FrameEffect = Properties.Settings.Default.FrameEffect;
            RoundedCornerRad = Properties.Settings.Default.RoundedCornerRad;
            RoundedCornerBackground = Properties.Settings.Default.RoundedCornerBackground;
        }

        public void LoadCorrectionSettings()
        {
            Brightness = Properties.Settings.Default.Brightness;
            Contrast = Properties.Settings.Default.Contrast;
            Gamma = Properties.Settings.Default.Gamma;
            Sharpness = Properties.Settings.Default.Sharpness;
            ConvertToGrayscale = Properties.Settings.Default.ConvertToGrayscale;
        }

        public void LoadChromakeySettings()
        {
            ChromaKey.LoadSettings();
        }
        
        /// <summary>
        /// Loads every settings group. Initialize calls it, so each rotation also discards unsaved
        /// property changes.
        /// </summary>
        private void LoadSettings()
        {
            LoadCropSettings();
            LoadCorrectionSettings();
            LoadChromakeySettings();
            ResizingEnabled = Properties.Settings.Default.ResizingEnabled;
            EnlargeEnabled = Properties.Settings.Default.EnlargeEnabled;
            ResultSize = Properties.Settings.Default.ResultSize;
            ShowFaceRectangle = Properties.Settings.Default.ShowFaceRectangle;
            ShowFaceCenter = Properties.Settings.Default.ShowFaceCenter;
            UseMagicWand = Properties.Settings.Default.UseMagicWand;
            MagicWandColor1 = Properties.Settings.Default.MagicWandColor1;
            MagicWandColor2 = Properties.Settings.Default.MagicWandColor2;
            MagicWandThreshold = Properties.Settings.Default.MagicWandThreshold;
            MagicWandBrushSize = Properties.Settings.Default.MagicWandBrushSize;
        }

        /// <summary>
        /// Always starts again from the unprocessed source, so the property adjustments are never
        /// applied twice. Each stage that replaces img disposes the previous instance, and the
        /// returned image belongs to the caller.
        /// </summary>
        private Image<Bgr, byte> GetProcessedImage(bool preview)
        {
            ApplySharpness(preview);
            ApplyCrop(preview);
            var brightnessContrastMap = GetLutForBrightnessAndContrast();
            var gammaMap = GetLutForGamma();
            // Copy takes only the region that ApplyCrop set as the ROI, so the later stages work
            // on the cropped pixels.
            Image<Bgr, byte> img = sharpedImage.Copy();
            using (Matrix<byte> gammaLUT = new Matrix<byte>(gammaMap))
            {
                // A gamma of 1 would map every value to itself, so the lookup is skipped.
                if (Gamma != 1)
                {
                    CvInvoke.LUT(img, gammaLUT, img);
                } 
            }
            using (Matrix<byte> lut = new Matrix<byte>(brightnessContrastMap))
            {
                // With both values at 0, the table maps every value to itself, so the lookup is
                // skipped.
                if (Brightness != 0 || Contrast != 0)
                {
                    CvInvoke.LUT(img, lut, img);     
                }
            }
            ApplyGrayscale(img);
            img = ApplyChromkey(img);
            Bitmap magicWandBitmap;
            if (magicWandTask != null)
            {
                magicWandBitmap = null;
                
                // Images 2000 pixels or larger in either dimension run the task on a worker thread
                // behind a modal wait dialog, so the UI thread keeps pumping messages instead of
                // hanging.
                if (img.Width >= 2000 || img.Height >= 2000)
                {
                    var waitDialog = new Form
                    {
                        Name = "WaitForm",
                        Text = "Please Wait...",
                        ControlBox = false,
                        FormBorderStyle = FormBorderStyle.FixedDialog,
                        StartPosition = FormStartPosition.CenterParent,
                        Width = 240,
                        Height = 50,
                        Enabled = true,
                        ShowInTaskbar = false
                    };

                    var thread = new Thread(() =>
                    {
                        magicWandBitmap = Worker.ApplyTask(img.Bitmap, magicWandTask);
                        // The worker cannot close the form directly from its own thread, so it
                        // marshals the Close call to the UI thread.
                        waitDialog.Invoke(new MethodInvoker(() => waitDialog.Close()));
                    });
                    // The worker starts once the dialog is up, so that it has a handle to Invoke on.
                    waitDialog.Shown += (s, e) => thread.Start();

                    waitDialog.ShowDialog();
                    // ShowDialog returns once the worker closes the form; Join then makes sure
                    // magicWandBitmap has been assigned before it is read.
                    thread.Join();
                }
                else
                {
                    magicWandBitmap = Worker.ApplyTask(img.Bitmap, magicWandTask);
                }
                
                img.Dispose();
                // Builds the image from the wand result and releases that bitmap right after.
                img = new Image<Bgr, byte>(magicWandBitmap);
                magicWandBitmap.Dispose();
            }
            img = ApplyResizing(img, preview);
            DrawRoundCorner(img);
            return img;
        }

        /// <summary>
        /// Rotates the source pixels in place and then runs Initialize, so detection, settings and
        /// the crop are all recomputed for the new orientation.
        /// </summary>
        public void RotateCW()
        {
            Bitmap bmap = realImage.Bitmap;
            bmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
            Initialize(bmap);
        }

        public void RotateCCW()
        {
            Bitmap bmap = realImage.Bitmap;
            bmap.RotateFlip(RotateFlipType.Rotate270FlipNone);
            Initialize(bmap);
        }

        /// <summary>
        /// The first full-size call with an empty ResultSize adopts the image's own size. The image
        /// is returned unchanged when resizing is off, or when FillsIn holds and enlarging is not
        /// allowed. Otherwise the input is disposed and the resized copy is returned.
        /// </summary>
        private Image<Bgr, byte> ApplyResizing(Image<Bgr, byte> image, bool preview)
        {
            if (ResultSize.IsEmpty && !preview)
            {
                ResultSize = image.Size;
            }
            bool fillsIn = ResizingUtils.FillsIn(image.Size, ResultSize);
            if (ResultSize.IsEmpty || !ResizingEnabled || (fillsIn && !EnlargeEnabled))
            {
                return image;
            }
            using (image)
            {
                var imageResizer = new ImageResizer();
                return imageResizer.Resize(image, ResultSize);
            }
        }

        /// <summary>
        /// Only FrameEffect 1 draws corners. The radius is RoundedCornerRad percent of a quarter of
        /// the shorter side; for 800x600 at 50 that is 150*0.5 = 75 pixels.
        /// </summary>
        private void DrawRoundCorner(Image<Bgr, byte> img)
        {
            if (FrameEffect != 1)
            {
                return;
            }
            int width = img.Bitmap.Width;
            int height = img.Bitmap.Height;
            // The copy is needed because the original is painted back over its own bitmap after
            // the fill clears it.
            using (Bitmap pict = new Bitmap(img.Bitmap))
            {
                using (Graphics g = Graphics.FromImage(img.Bitmap))
                {
                    float percVal = RoundedCornerRad/100f;
                    float sideVal = img.Bitmap.Width/4f;
                    if (img.Bitmap.Width > img.Bitmap.Height)
                    {
                        sideVal = img.Bitmap.Height/4f;
                    }
                    int round = (int) (sideVal*percVal);
                    using (GraphicsPath path = CreateRoundRect(0, 0, width, height, round))
                    using (var background = new SolidBrush(RoundedCornerBackground))
                    using (var clip = new Region(path))
                    {
                        // The whole area is filled with the background first. The original is then
                        // drawn only inside the rounded clip, so the corners keep the background
                        // color.
                        g.FillRectangle(background, 0, 0, width, height);
                        g.Clip = clip;
                        g.DrawImage(pict, 0, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Converting to gray and back into the same three-channel image keeps the Bgr type that
        /// the later stages expect.
        /// </summary>
        private void ApplyGrayscale(Image<Bgr, byte> image)
        {
            if (!ConvertToGrayscale)
            {
                return;
            }
            using (var gray = image.Convert<Gray, byte>())
            {
                image.ConvertFrom(gray);
            }
        }

        private Image<Bgr, byte> ApplyChromkey(Image<Bgr, byte> image)
        {
            // The input image and the keyed bitmap are disposed and the caller receives the new one.
            using (image)
            using (var keyed = ChromaKey.ProcessImage(image.Bitmap))
            {
                return new Image<Bgr, byte>(keyed);
            }
        }

        /// <summary>
        /// Traces the outline clockwise from the top-left arc at 180 degrees. Each arc takes a
        /// 2*radius square at a corner, and straight edges join the arcs.
        /// </summary>
        public static GraphicsPath CreateRoundRect(int x, int y, int width, int height, int radius)
        {
            int rightEdge = x + width;
            int bottomEdge = y + height;
            int right = rightEdge - radius;
            int bottom = bottomEdge - radius;
            int left = x + radius;
            int top = y + radius;
            int diameter = radius*2;
            int rightArcX = rightEdge - diameter;
            int bottomArcY = bottomEdge - diameter;
            GraphicsPath gp = new GraphicsPath();
            gp.StartFigure();
            gp.AddArc(x, y, diameter, diameter, 180f, 90f);
            gp.AddLine(left, y, right, y);
            gp.AddArc(rightArcX, y, diameter, diameter, 270, 90);
            gp.AddLine(rightEdge, top, rightEdge, bottom);
            gp.AddArc(rightArcX, bottomArcY, diameter, diameter, 0, 90);
            gp.AddLine(right, bottomEdge, left, bottomEdge);
            gp.AddArc(x, bottomArcY, diameter, diameter, 90, 90);
            gp.AddLine(x, bottom, x, top);
            gp.CloseFigure();
            return gp;
        }

        /// <summary>
        /// Each output is 255*(i/255)^(1/Gamma), rounded and capped at 255. Gamma above 1 brightens
        /// the midtones: with Gamma 2, input 64 maps to about 128.
        /// </summary>
        private byte[] GetLutForGamma()
        {
            byte[] lut = new byte[256];
            for (int i = 0; i < 256; i++)
            {
                lut[i] = (byte)Math.Min(255, 255 * Math.Pow(i / 255f, 1 / Gamma) + 0.5);
            }
            return lut;
        }

        /// <summary>
        /// Positive Contrast stretches values around the middle and negative Contrast compresses
        /// them, with Brightness added as an offset. Every entry is clamped to 0..255.
        /// </summary>
        private byte[] GetLutForBrightnessAndContrast()
        {
            byte[] lut = new byte[256];
            double alpha, beta;
            if (Contrast > 0)
            {
                // Example: Contrast 50 gives delta 63.5 and alpha 255/128. With Brightness 0,
                // input 128 stays near 128 and input 64 drops to about 1.
                double delta = 127f * Contrast / 100f;
                alpha = 255 / (255 - delta * 2);
                beta = alpha * (Brightness - delta);
            }
            else
            {
                // Example: Contrast -50 gives delta 64 and alpha 128/255. With Brightness 0, input
                // 0 maps to 64 and input 255 maps to 192.
                double delta = -128f * Contrast / 100f;
                alpha = (256 - delta * 2) / 255;
                beta = alpha * Brightness + delta;
            }

            for (int i = 0; i < 256; i++)
            {
                int value = (int)Math.Round(alpha * i + beta);
                value = Math.Max(0, value);
                value = Math.Min(255, value);
                lut[i] = (byte)value;
            }
            return lut;
        }

        /// <summary>
        /// CropRectangle is held in realImage coordinates, so a preview maps it onto the preview
        /// size before setting the ROI.
        /// </summary>
        private void ApplyCrop(bool preview)
        {
            if (CropRectangle != Rectangle.Empty) 
            {
                Rectangle actualRect = CropRectangle;
                if (preview)
                {
                    actualRect = TranslateRectangle(
                        realImage.Size, 
                        previewImage.Size, 
                        CropRectangle);
                }
                sharpedImage.ROI = actualRect;
            }
        }

        /// <summary>
        /// Must run before ApplyCrop because it replaces sharpedImage and clears its ROI. The
        /// kernel weights add up to 1, so each pass sharpens edges without changing flat areas.
        /// Sharpness is the number of passes, and 0 or less means none.
        /// </summary>
        private void ApplySharpness(bool preview)
        {
            if (sharpedImage != null)
            {
                sharpedImage.Dispose();
            }
            sharpedImage = preview ? previewImage.Copy() : realImage.Copy();
            ConvolutionKernelF kernel = new ConvolutionKernelF(new float[,]
            {
                { -0.06f, -0.06f, -0.06f},
                { -0.06f,  1.48f, -0.06f},
                { -0.06f, -0.06f, -0.06f}
            }, new Point(1, 1));
            for (int i = 0; i < Sharpness; i++)
            {
                CvInvoke.Filter2D(sharpedImage, sharpedImage, kernel, kernel.Center);
            }
            sharpedImage.ROI = Rectangle.Empty;
        }

        /// <summary>
        /// Builds the crop from the object rectangle in several steps: scale it by Zoom, reshape it
        /// to WidthRatio:HeightRatio, shrink it to fit the image, shift it by the offsets, then
        /// push it back inside the image. With ApplyCropRectangle off, the result is the whole
        /// image.
        /// </summary>
        private Rectangle GetCropRectangle()
        {
            if (!ApplyCropRectangle) // no Crop
            {
                return new Rectangle(new Point(0, 0), realImage.Size);
            }
            Size imageSize = realImage.Size;
            var rect = (RectangleF) faceRectangle;
            float centerX = rect.X + rect.Width/2;
            float centerY = rect.Y + rect.Height/2;
            // The height becomes h*100/Zoom around the same center. Example: a 200-high rectangle
            // at Zoom 50 grows to 400, and Zoom 100 keeps it at 200.
            rect.Inflate(0, -((rect.Height - (rect.Height*100/Zoom))/2));
            float width = (float) WidthRatio;
            float height = (float) HeightRatio;
            float ratio = width/height;
            // The width is then set from the height. Example: height 400 with ratio 3:4 gives
            // width 300, still centered on the object.
            rect.Inflate(-((rect.Width - rect.Height*ratio)/2), 0);
            // A crop larger than the image in either dimension is scaled down, keeping its aspect
            // ratio, until it fits.
            if (rect.Width > imageSize.Width) //change location and size
            {
                float newW = imageSize.Width;
                float newH = newW/ratio;
                rect.Inflate((newW - rect.Width)/2, (newH - rect.Height)/2);
            }
            if (rect.Height > imageSize.Height)
            {
                float newH = imageSize.Height;
                float newW = newH*ratio;
                rect.Inflate((newW - rect.Width)/2, (newH - rect.Height)/2);
            }
            // An offset of 50 means centered. Each point away from 50 moves the crop by 1% of its
            // own size: HorizontalOffset 70 moves a 300-wide crop 60 pixels right, and
            // VerticalOffset 70 moves a 400-high crop 80 pixels up.
            float offsetX = rect.Width/100*(100 - HorizontalOffset - 50);
            float offsetY = rect.Height/100*(VerticalOffset - 50);
            float x = offsetX + centerX;
            float y = offsetY + centerY;
            rect.Offset(rect.Left + rect.Width/2 - x, rect.Top + rect.Height/2 - y);
            var region = new RectangleF(PointF.Empty, imageSize);
            // NotFit records whether the requested crop, plus one pixel on each side, lay outside
            // the image. It is set before the clamping below.
            NotFit = !region.Contains(RectangleF.Inflate(rect, 1, 1));
            // Shifts the crop back inside on each axis. If shifting past the far edge pushes the
            // near edge below 0, the crop is intersected with the image instead.
            if (rect.Left < 0)
            {
                rect.Offset(-rect.Left, 0);
            }
            if (rect.Right >= imageSize.Width)
            {
                rect.Offset(imageSize.Width - rect.Right, 0);
            }
            if (rect.Left < 0)
            {
                rect.Intersect(new RectangleF(0, 0, imageSize.Width, imageSize.Height));
            }
            if (rect.Top < 0)
            {
                rect.Offset(0, -rect.Top);
            }
            if (rect.Bottom >= imageSize.Height)
            {
                rect.Offset(0, imageSize.Height - rect.Bottom);
            }
            if (rect.Top < 0)
            {
                rect.Intersect(new RectangleF(0, 0, imageSize.Width, imageSize.Height));
            }
            // The crop is at least 5x5, so the ROI and the later stages never receive an empty
            // area.
            if (rect.Width < 5)
            {
                rect.Width = 5;
            }
            if (rect.Height < 5)
            {
                rect.Height = 5;
            }
            return Rectangle.Round(rect);
        }

        /// <summary>
        /// Scales position and size independently per axis, then rounds. Example: (100,50,200,200)
        /// from 4000x3000 to 8000x6000 becomes (200,100,400,400).
        /// </summary>
        public static Rectangle TranslateRectangle(Size srcSize, 
            Size destSize,
            Rectangle rectangle)
        {
            var rect = (RectangleF) rectangle;
            float xRatio = ((float) destSize.Width)/srcSize.Width;
            float yRatio = ((float) destSize.Height)/srcSize.Height;
            rect.Width = rect.Width*xRatio;
            rect.Height = rect.Height*yRatio;
            rect.X = rect.X*xRatio;
            rect.Y = rect.Y*yRatio;
            return Rectangle.Round(rect);
        }
        #endregion

        #region Processing
        /// <summary>
        /// Auto and Configure always show the dialog. SemiAuto shows it only on NotFound or NotFit,
        /// and TotalAuto only on NotFound. Any other mode returns false.
        /// </summary>
        public bool NeedManualProcess()
        {
            bool show = false;
            switch (Mode)
            {
                case ImageProcessorMode.Auto:
                case ImageProcessorMode.Configure:
                    show = true;
                    break;
                case ImageProcessorMode.SemiAuto:
                    show = Outcome == ImageProcessingOutcome.NotFound || Outcome == ImageProcessingOutcome.NotFit;
                    break;
                case ImageProcessorMode.TotalAuto:
                    show = Outcome == ImageProcessingOutcome.NotFound;
                    break;
            }
            return show;
        }

        /// <summary>
        /// The magic wand step runs only after the main dialog ends in Success, and never in
        /// Configure mode.
        /// </summary>
        public void ProcessImage()
        {
            if (NeedManualProcess())
            {
                using (var form = new ImageProcessorForm(this))
                {
                    form.ShowDialog();
                }
                if (Outcome == ImageProcessingOutcome.Success && Mode != ImageProcessorMode.Configure)
                {
                    if (UseMagicWand)
                    {
                        // MagicWandForm takes its parameters through static properties, so they
                        // are set before the form is created.
                        MagicWandForm.BackgroundColor1 = MagicWandColor1;
                        MagicWandForm.BackgroundColor2 = MagicWandColor2;
                        MagicWandForm.Threshold = (int) MagicWandThreshold;
                        MagicWandForm.BrushSize = MagicWandBrushSize;
                        MagicWandForm.LogDir = AppInfo.UserDataDir;
                        using (var processed = ProcessedImage)
                        using (MagicWandForm mwForm = new MagicWandForm(processed.Bitmap, null))
                        {
                            if (!Properties.Settings.Default.MagicWandWindowLocation.IsEmpty)
                            {
                                mwForm.Location = Properties.Settings.Default.MagicWandWindowLocation;
                            }
                            else
                            {
                                mwForm.StartPosition = FormStartPosition.CenterParent;
                            }
                            // On cancel, the outcome becomes Cancell and no task is stored, so
                            // later results are built without the wand.
                            if (mwForm.ShowDialog() != DialogResult.OK)
                            {
                                Outcome = ImageProcessingOutcome.Cancell;
                                return;
                            }
                            // Reads back the values the user may have changed in the form and
                            // persists them before keeping the task.
                            MagicWandColor1 = MagicWandForm.BackgroundColor1;
                            MagicWandColor2 = MagicWandForm.BackgroundColor2;
                            MagicWandThreshold = (uint) MagicWandForm.Threshold;
                            MagicWandBrushSize = MagicWandForm.BrushSize;
                            Properties.Settings.Default.MagicWandWindowLocation = mwForm.Location;
                            SaveSettings();
                            magicWandTask = mwForm.Task;
                        }
                    }
                }
            }
        }
        #endregion

        #region Static method

        [SecurityCritical]
        [HandleProcessCorruptedStateExceptions]
        public static ImageProcessorResult InstantProcessImage(
            Bitmap image,
            string sourceFile,
            ImageProcessorMode mode,
            IImageProcessingAlgorithm algorythm,
            bool isLockedMode)
        {
            // The processor is disposed when this method returns, so the result bitmap has to be
            // cloned out first.
            using (ImageProcessor imageProcessor = new ImageProcessor(image, algorythm))
            {
                imageProcessor.SourceFile = sourceFile;
                imageProcessor.Mode = mode;
                imageProcessor.SkipButtonEnabled = true;
                imageProcessor.LockedMode = isLockedMode;
                imageProcessor.ProcessImage();

                using (var processedImage = imageProcessor.ProcessedImage)
                {
                    Log.Info("InstantProcessImage: before getting res bitmap");
                    var resBitmap = processedImage.Bitmap;
                    Log.Info("InstantProcessImage: before getting cloning bitmap (DeepClone)");

                    Bitmap clonedBitmap = DeepClone(resBitmap);
                    // The outcome is returned together with an image in every case, including
                    // Cancell.
                    return new ImageProcessorResult(imageProcessor.Outcome)
                    {
                        Image = clonedBitmap,
                    };
                }
            }
        }

        /// <summary>
        /// The PNG round trip followed by new Bitmap(loaded) gives a bitmap that depends on neither
        /// the source nor the stream. A Bitmap read from a stream needs that stream for its whole
        /// lifetime, and this stream is disposed here.
        /// </summary>
        private static Bitmap DeepClone(Bitmap source)
        {
            // Don't clone a null object, simply return null
            if (ReferenceEquals(source, null))
            {
                return null;
            }

            using (Stream stream = new MemoryStream())
            {
                source.Save(stream, ImageFormat.Png);
                stream.Seek(0, SeekOrigin.Begin);
                using (var loaded = new Bitmap(stream))
                {
                    return new Bitmap(loaded);
                }
            }
        }

        /// <summary>
        /// Opens the dialog on the algorithm's test image in Configure mode, which
        /// NeedManualProcess always shows and ProcessImage keeps from the magic wand step.
        /// </summary>
        public static void Configure(IImageProcessingAlgorithm algorythm)
        {
            using (var image = algorythm.TestImage)
            using (var imageProcessor = new ImageProcessor(image, algorythm))
            {
                imageProcessor.Mode = ImageProcessorMode.Configure;
                imageProcessor.ProcessImage();
            }
        }
        #endregion
    }

    /// <summary>
    /// Carries an ImageProcessor instance to event handlers.
    /// </summary>
    public class ImageProcessorEventArgs : EventArgs
    {
        public ImageProcessor ImageProcessor { get; private set; }

        public ImageProcessorEventArgs(ImageProcessor imageProcessor)
        {
            this.ImageProcessor = imageProcessor;
        }
    }
}
