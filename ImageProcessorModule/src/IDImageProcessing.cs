/*
 * Face-finding algorithm that exposes resource-based title, object name and test image, and
 * creates and disposes a native-backed finder on each call.
 */
using System.Drawing;

namespace ImageProcessorModule
{
    public class IDImageProcessing : IImageProcessingAlgorithm
    {
        public string Title { get { return Properties.Resources.IDImageProcessing_Title; } }
        public string ObjectName { get { return Properties.Resources.ObjectName_Face; } }
        public Bitmap TestImage { get { return Properties.Resources.IDTestImage; } }
        public Rectangle GetObjectRectangle(Bitmap image)
        {
            using (var objectFinder = new IDObjectFinder())
            {
                return objectFinder.GetObjectRectangle(image);
            }
        }
    }
}
