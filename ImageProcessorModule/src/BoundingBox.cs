/*
 * Finds the main object in a photo by edge detection. The color overload converts to grayscale and
 * calls the grayscale overload, which blurs, runs Canny, dilates and keeps the bounding rectangle
 * of the largest contour, scaled back to source pixels. The color overload then turns a rectangle
 * covering nearly the whole frame into Rectangle.Empty.
 */
using System;
using System.Drawing;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using Mars.Common.Tools;

namespace ImageProcessorModule
{
    public static class BoundingBox
    {
        /// <summary>
        /// Share of the image area at or above which the largest rectangle counts as no object.
        /// </summary>
        private const double ObjectAreaThreshold = 0.9;

        public static Rectangle FindObject(Image<Bgr, byte> image)
        {
            using (var grayImage = new Image<Gray, byte>(image.Size))
            {
                grayImage.ConvertFrom(image);
                Rectangle objectRectangle = FindObject(grayImage);
                // Example: in a 1000x1000 image a 950x950 rectangle gives 0.9025, not below 0.9,
                // so Empty is returned.
                return ObjectIsFound(objectRectangle, image.Size) ? objectRectangle : Rectangle.Empty;
            }
        }

        private static bool ObjectIsFound(Rectangle objectRect, Size imageSize)
        {
            return (double)DrawingUtils.Area(objectRect) / DrawingUtils.Area(imageSize) < ObjectAreaThreshold;
        }
        
        public static Rectangle FindObject(Image<Gray, byte> image)
        {
            var maxSize = new Size(4000, 3000);
            // Fits the image inside 4000x3000 while keeping its aspect, e.g. 8000x6000 gives
            // min(0.5, 0.5) = 0.5; smaller images get a factor of 1 or more and are used as they
            // are.
            var scaleFactor = Math.Min((double) maxSize.Width/image.Cols, (double) maxSize.Height/image.Rows);
            var resizedImg = scaleFactor < 1.0 ? image.Resize(scaleFactor, Inter.Linear) : image;
            var blurImage = resizedImg.SmoothBlur(3, 3);
            var cannyImage = blurImage.Canny(30, 90);
			// Dilation joins broken edge fragments so one object tends to give one larger contour.
			var dilatedImage = cannyImage.Dilate(1);          
            using (var contours = new VectorOfVectorOfPoint())
            {
                CvInvoke.FindContours(dilatedImage, contours, null, RetrType.List, ChainApproxMethod.ChainApproxSimple);
                // Starting at 0x0 means no contours yield an empty rectangle; the strict
                // comparison keeps the first of equally large rectangles.
                var maxRect = new Rectangle();
                var contoursSize = contours.Size;
                for (var i = 0; i < contoursSize; i++)
                {
                    using (var contour = contours[i])
                    {
                        Rectangle candidateRect = CvInvoke.BoundingRectangle(contour);
                        if (candidateRect.Width*candidateRect.Height > maxRect.Width*maxRect.Height)
                        {
                            maxRect = candidateRect;
                        }
                    }
                }
                var result = maxRect;
                // Dividing by the factor maps back to source pixels: at 0.5 a rectangle at
                // (100,50) sized 200x300 becomes (200,100) sized 400x600.
                if (scaleFactor < 1.0)
                {
                    result = new Rectangle(
                        (int)Math.Round(maxRect.X/scaleFactor), 
                        (int)Math.Round(maxRect.Y/scaleFactor),
                        (int)Math.Round(maxRect.Width/scaleFactor), 
                        (int)Math.Round(maxRect.Height/scaleFactor));
                }
            
                // When no resize happened resizedImg is the caller's image, which stays the caller's.
                if (resizedImg != image)
                {
                    resizedImg.Dispose();
                }
                blurImage.Dispose();
                cannyImage.Dispose();
                dilatedImage.Dispose();
            
                return result;
            }
        }
    }
}
