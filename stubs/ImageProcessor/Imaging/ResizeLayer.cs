// Stand-in for ImageProcessor (not served here).
using System.Drawing;

namespace ImageProcessor.Imaging
{
    public class ResizeLayer
    {
        public ResizeLayer(Size size, ResizeMode resizeMode)
        {
            Size = size;
            ResizeMode = resizeMode;
        }

        public Size Size { get; }

        public ResizeMode ResizeMode { get; }
    }
}
