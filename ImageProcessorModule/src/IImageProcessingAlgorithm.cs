using System.Drawing;

namespace ImageProcessorModule
{
    /// <summary>
    /// What the image processor needs of an algorithm: its titles, a picture to configure it on,
    /// and where the object is in a picture (empty when not found).
    /// </summary>
    public interface IImageProcessingAlgorithm
    {
        string Title { get; }
        string ObjectName { get; }
        Bitmap TestImage { get; }
        Rectangle GetObjectRectangle(Bitmap image);
    }
}
