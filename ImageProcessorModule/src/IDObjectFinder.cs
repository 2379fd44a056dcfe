/*
 * Wraps one native dlib detector handle, created with the instance and released exactly once by
 * Dispose or the finalizer. A bitmap is encoded as BMP in memory and passed to the native
 * find_face, whose inclusive edges become a Rectangle.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;

namespace ImageProcessorModule
{
    sealed class IDObjectFinder : IDisposable
    {
        readonly IntPtr faceDetector = DlibFaceDetectLib.make();
        bool disposed = false;

        public Rectangle GetObjectRectangle(Bitmap image)
        {
            return FindFace(image);
        }

        private Rectangle FindFace(Bitmap image)
        {
            using (var ms = new MemoryStream())
            {
                image.Save(ms, ImageFormat.Bmp);
                // GetBuffer returns the stream's internal array without copying; its length is the
                // capacity, which can be larger than the bytes written.
                var data = ms.GetBuffer();
                try
                {
                    int l, t, r, b;
                    // dlib's right and bottom are the last pixels inside the face.
                    return DlibFaceDetectLib.find_face(faceDetector, data, data.Length, out l, out t, out r, out b) == 0
                        ? Rectangle.Empty
                        : new Rectangle(l, t, r - l + 1, b - t + 1);
                }
                catch (SEHException)
                {
                    // A native fault surfacing as SEHException is treated as no face found.
                    return Rectangle.Empty;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~IDObjectFinder()
        {
            Dispose(false);
        }

        private void Dispose(bool disposing)
        {
            // The flag keeps release from being called twice when Dispose runs and the finalizer
            // would follow.
            if (!disposed)
            {
                disposed = true;
                DlibFaceDetectLib.release(faceDetector);
            }
        }
    }
}
