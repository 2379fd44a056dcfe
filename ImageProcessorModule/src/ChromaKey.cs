/*
 * Replaces a green or blue backdrop in a bitmap with a solid color or an image. A lookup table
 * maps each pixel's key-color dominance to an alpha value, the keyed layer is written into a
 * cached 32-bit bitmap, and that layer is drawn over a cached background onto a new bitmap. Both
 * caches are rebuilt only when the frame size or the relevant settings change, and Dispose frees
 * them. Settings are copied to and from the application settings store by LoadSettings and
 * SaveSettings.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using Mars.Common.Logging;
using System;
using ImageProcessorModule.Properties;

namespace ImageProcessorModule
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class ChromaKey : IDisposable
    {
        public enum ChromaBackground
        {
            White = 0,
            Gray25,
            Gray50,
            Gray75,
            CustomColor,
            CustomImage
        }

        public enum ChromaColor
        {
            Green = 0,
            Blue
        }

        /// <summary>
        /// Reused keyed layer, replaced only when the frame size changes; ApplyChromaKey draws it
        /// onto a fresh bitmap, so callers never get this instance.
        /// </summary>
        private Bitmap procImageCache;
        private Bitmap backgroundImage;
        /// <summary>
        /// The last* fields record the settings the cached background was built with, so
        /// MakeBackgroundImage can tell when to rebuild it.
        /// </summary>
        private ChromaBackground lastBackground;
        private Color lastCustomColor;
        private string lastCustomImage;

        public bool IsEnabled { get; set; }
        public ChromaColor Color { get; set; }
        public ChromaBackground Background { get; set; }
        /// <summary>
        /// LowerBound and UpperBound index the alpha table, so they are expected within 0..1020.
        /// </summary>
        public int LowerBound { get; set; }
        public int UpperBound { get; set; }
        /// <summary>
        /// Scale 0..255 for how much of the key channel is removed from partly transparent pixels.
        /// </summary>
        public int Soften { get; set; }

        public Color CustomColor { get; set; }
        public string CustomImage { get; set; }

        public Bitmap ProcessImage(Bitmap image)
        {
            if (!IsEnabled)
            {
                // When disabled the caller's own bitmap comes back; when enabled a new bitmap the
                // caller owns is returned.
                return image;
            }
            return ApplyChromaKey(image);
        }

        private Bitmap ApplyChromaKey(Bitmap image)
        {
            MakeBackgroundImage(image);

            var resultImage = new Bitmap(image.Width, image.Height);
            using (var g = Graphics.FromImage(resultImage))
            {
                g.DrawImageUnscaled(backgroundImage, 0, 0);
                // The background is drawn first, so pixels made transparent by the keyed layer
                // show it through.
                g.DrawImageUnscaled(ProcImage_ChromaKey(image), 0, 0);
            }
            return resultImage;
        }

        private byte[] GetAlphaMap_ChromaKey()
        {
            var keyUpperBound = UpperBound;
            var keyLowerBound = LowerBound;

            // Indexes run from 0 (key channel 0, others 255) to 1020 (key channel 255, others 0),
            // hence 1021 entries.
            var alphaMap = new byte[1021];

            if (keyUpperBound < keyLowerBound)
            {
                keyUpperBound = keyLowerBound;
            }

            for (var i = 0; i < keyLowerBound; i++)
            {
                alphaMap[i] = 255;
            }

            for (var i = keyUpperBound; i < 1020; i++)
            {
                alphaMap[i] = 0;
            }

            for (var i = keyLowerBound; i < keyUpperBound; i++)
            {
                // Linear ramp from opaque to clear. Example: bounds 500 and 600 give 255 -
                // 1*255/100 = 253 at 500 and 0 at 599.
                alphaMap[i] = (byte) (255 - (i - keyLowerBound + 1) * 255 / (keyUpperBound - keyLowerBound));
            }
            return alphaMap;
        }
        
        private unsafe Bitmap ProcImage_ChromaKey(Bitmap image)
        {
            if (procImageCache == null || procImageCache.Width != image.Width || procImageCache.Height != image.Height)
            {
                procImageCache?.Dispose();
                procImageCache = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
            }
            Bitmap result = procImageCache;

            var alphaMap = GetAlphaMap_ChromaKey();
            var rect = new Rectangle(0, 0, image.Width, image.Height);
            // Requesting Format32bppArgb lets GDI+ present any source format as four bytes per
            // pixel, stored in B, G, R, A order.
            var srcData = image.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            var destData = result.LockBits(rect, ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            bool isColorGreen = Color == ChromaColor.Green;
            for (var y = 0; y < image.Height; ++y)
            {
                // Rows start at Scan0 plus stride times row, since the stride may exceed four
                // bytes times the width.
                byte* srcPixel = (byte*) srcData.Scan0.ToPointer() + srcData.Stride*y;
                byte* destPixel = (byte*) destData.Scan0.ToPointer() + destData.Stride*y;
                for (var x = 0; x < image.Width; ++x)
                {
                    var b = *(srcPixel++);
                    var g = *(srcPixel++);
                    var r = *(srcPixel++);
                    var a = *(srcPixel++);
                    // Twice the key channel minus the other two, offset by 510 so the index is
                    // never negative.
                    var alphaMapIndex = isColorGreen ? (g << 1) - r - b + 510 : (b << 1) - r - g + 510;
                    byte alpha = alphaMap[alphaMapIndex];
                    // Pixels already more transparent than the table value keep their alpha and
                    // color.
                    if (a > alpha)
                    {
                        a = alpha;
                        if (alpha < 255)
                        {
                            if (isColorGreen)
                            {
                                // 65025 is 255 squared. Example: Soften 128, alpha 0 and green 200
                                // give 200*32640/65025 = 100, so green becomes 100.
                                g = (byte) (g - g*((255 - a)*Soften)/65025);
                            }
                            else
                            {
                                b = (byte) (b - b*((255 - a)*Soften)/65025);
                            }
                        }
                    }
                    *(destPixel++) = b; // Blue
                    *(destPixel++) = g; // Green
                    *(destPixel++) = r; // Red
                    *(destPixel++) = a; // Alpha
                }
            }
            image.UnlockBits(srcData);
            result.UnlockBits(destData);

            return result;
        }

        public void MakeBackgroundImage(Bitmap image)
        {
            // Reuses the cached background while the frame size and every background setting are
            // unchanged.
            if (backgroundImage != null && image.Width == backgroundImage.Width && image.Height == backgroundImage.Height &&
                lastBackground == Background && lastCustomColor == CustomColor && lastCustomImage == CustomImage) return; // background isn't changed

            lastBackground = Background;
            lastCustomColor = CustomColor;
            lastCustomImage = CustomImage;
            // The old background is freed before either branch below replaces the reference.
            backgroundImage?.Dispose();

            var resultImage = new Bitmap(image.Width, image.Height);
            Color color = System.Drawing.Color.White;
            switch (Background)
            {
                case ChromaBackground.White:
                    color = System.Drawing.Color.White;
                    break;
                case ChromaBackground.Gray25:
                    color = System.Drawing.Color.FromArgb(255, 64, 64, 64);
                    break;
                case ChromaBackground.Gray50:
                    color = System.Drawing.Color.FromArgb(255, 127, 127, 127);
                    break;
                case ChromaBackground.Gray75:
                    color = System.Drawing.Color.FromArgb(255, 191, 191, 191);
                    break;
                case ChromaBackground.CustomColor:
                    color = CustomColor;
                    break;
                case ChromaBackground.CustomImage:
                    try
                    {
                        // The file is used at its own size and is drawn unscaled from the top-left
                        // corner.
                        backgroundImage = (Bitmap) Image.FromFile(CustomImage);
                        resultImage.Dispose();
                    }
                    catch (Exception e)
                    {
                        Log.Error($"Cann't read custom background image for Chromakey: {e}");
                        // On a read failure the switch is left with color still White, so a white
                        // fill is used.
                        break;
                    }
                    return;
            }
            using (var g = Graphics.FromImage(resultImage))
            using (var b = new SolidBrush(color))
            {
                g.FillRectangle(b, 0, 0, image.Width, image.Height);
            }
            backgroundImage = resultImage;
        }

        public void LoadSettings()
        {
            IsEnabled = Settings.Default.ApplyChromakey;
            // The key color is stored as the enum name and the background as its integer value,
            // matching SaveSettings.
            Color = (ChromaColor)Enum.Parse(typeof(ChromaColor), Settings.Default.ChromakeyColor);
            LowerBound = Settings.Default.ChromakeyLowerBound;
            UpperBound = Settings.Default.ChromakeyUpperBound;
            Soften = Settings.Default.ChromakeyGain;
            Background = (ChromaBackground)Settings.Default.ChromakeyBackground;
            CustomColor = Settings.Default.ChromakeyBackgroundCustomColor;
            CustomImage = Settings.Default.ChromakeyBackgroundCustomImage;
        }

        public void SaveSettings()
        {
            Settings.Default.ApplyChromakey = IsEnabled;
            Settings.Default.ChromakeyColor = Enum.GetName(typeof(ChromaColor), Color);
            Settings.Default.ChromakeyBackground = (int) Background;
            Settings.Default.ChromakeyLowerBound = LowerBound;
            Settings.Default.ChromakeyUpperBound = UpperBound;
            Settings.Default.ChromakeyGain = Soften;
            Settings.Default.ChromakeyBackgroundCustomColor = CustomColor;
            Settings.Default.ChromakeyBackgroundCustomImage = CustomImage;
        }

        public void Dispose()
        {
            procImageCache?.Dispose();
            backgroundImage?.Dispose();
        }
    }
}
