// Stand-in for ImageProcessor (not served here).
namespace ImageProcessor.Imaging
{
    public enum ResizeMode
    {
        Crop
    }
}
