// The native face detector that DlibFaceDetectLib imports: dlib's frontal face detector over a
// picture handed in as the bytes of a BMP file.
#include <dlib/image_processing/frontal_face_detector.h>
#include <dlib/image_io.h>
#include <sstream>
#include <string>

extern "C" {

void* make()
{
    return new dlib::frontal_face_detector(dlib::get_frontal_face_detector());
}

void release(void* inst)
{
    delete static_cast<dlib::frontal_face_detector*>(inst);
}

// Returns 1 and the largest face's edges, or 0 when no face is found or the data can't be read.
int find_face(void* inst, const unsigned char* data, int data_size, int* left, int* top, int* right, int* bottom)
{
    try
    {
        std::istringstream in(std::string(reinterpret_cast<const char*>(data), data_size));
        dlib::array2d<dlib::rgb_pixel> image;
        dlib::load_bmp(image, in);
        auto faces = (*static_cast<dlib::frontal_face_detector*>(inst))(image);
        if (faces.empty())
            return 0;
        auto largest = faces[0];
        for (auto& face : faces)
            if (face.area() > largest.area())
                largest = face;
        *left = largest.left();
        *top = largest.top();
        *right = largest.right();
        *bottom = largest.bottom();
        return 1;
    }
    catch (...)
    {
        return 0;
    }
}

}
