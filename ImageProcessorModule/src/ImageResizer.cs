using System.Drawing;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;

namespace ImageProcessorModule
{
    /// <summary>
    /// Scales a processed image to the configured result size.
    /// </summary>
    public class ImageResizer
    {
        public Image<Bgr, byte> Resize(Image<Bgr, byte> image, Size size)
        {
            return image.Resize(size.Width, size.Height, Inter.Linear);
        }
    }
}
