/*
 * Face-based image processing service that hands a new IDImageProcessing algorithm to
 * ImageProcessor for configuration, processing and detection. ProcessImage brackets processing
 * with LoadTags and RestoreTags from the base class, and ResetSettings writes this algorithm's
 * defaults to the settings store.
 */
using System.Drawing;
using Mars.Common.Processing;
using ImageProcessorModule.Properties;

namespace ImageProcessorModule
{
    public class IDImageProcessorService : ImageProcessorServiceBase, IImageProcessorService
    {
        public const string AlgorithmName = "IDImageProcessing";
        public string Name { get { return AlgorithmName; } }

        public void ResetSettings()
        {
            // Defaults to a 3:4 width-to-height crop ratio.
            Settings.Default.WidthRatio = new decimal(3.0);
            Settings.Default.HeightRatio = new decimal(4.0);

            Settings.Default.HorizontalOffsetV2 = 50;
            Settings.Default.VerticalOffsetV2 = 40;
            Settings.Default.ZoomV2 = 40;
        }
        public void Configure()
        {
            ImageProcessor.Configure(CreateAlgorythm());
        }

        public ImageProcessorResult ProcessImage(Bitmap image, string sourceFile, ImageProcessorMode mode, bool isLockedMode)
        {
            LoadTags(image);
            // The tags read from the input are reapplied to the processed result after processing.
            var result = ImageProcessor.InstantProcessImage(image, sourceFile, mode, CreateAlgorythm(), isLockedMode);
            return RestoreTags(result);
        }

        public FaceDetectionResult DetectFace(Bitmap image)
        {
            var result = new FaceDetectionResult();
            // DetectFace copies the processor's crop and face rectangles and flags into a result
            // before the processor is disposed.
            using (var imageProcessor = new ImageProcessor(image, CreateAlgorythm()))
            {
                result.State = imageProcessor.NotFound ? FaceDetectionState.NotFound : FaceDetectionState.Found;
                result.NotFit = imageProcessor.NotFit;
                result.Crop = imageProcessor.CropRectangle;
                result.Face = imageProcessor.FaceRectangle;
            }
            return result;
        }

        private static IDImageProcessing CreateAlgorythm()
        {
            return new IDImageProcessing();
        }

        public override string ToString()
        {
            return Resources.IDImageProcessing_Description;
        }
    }
}
