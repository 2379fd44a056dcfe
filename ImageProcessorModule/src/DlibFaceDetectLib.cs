/*
 * Declares the native face detector entry points: make creates a detector handle, find_face takes
 * encoded image bytes and fills the face edges, returning zero when none is found, and release
 * frees the handle.
 */
using System;
using System.Runtime.InteropServices;

namespace ImageProcessorModule
{
    class DlibFaceDetectLib
    {
        [DllImport("dlib_face_detect.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "make")]
        public static extern IntPtr make();

        [DllImport("dlib_face_detect.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "release")]
        public static extern void release(IntPtr inst);

        [DllImport("dlib_face_detect.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "find_face")]
        public static extern int find_face(IntPtr inst, byte[] data, int data_size, out int left, out int top, out int right, out int bottom);
    }
}
