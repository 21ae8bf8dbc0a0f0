// Stand-in for ImageProcessor (not served here): load, crop-resize and save a picture with System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using ImageProcessor.Imaging;

namespace ImageProcessor
{
    public class ImageFactory : IDisposable
    {
        private readonly bool _preserveExifData;
        private Image _image;
        private ImageFormat _format;

        public ImageFactory(bool preserveExifData)
        {
            _preserveExifData = preserveExifData;
        }

        public ImageFactory Load(Stream stream)
        {
            _image = Image.FromStream(stream);
            _format = _image.RawFormat;
            return this;
        }

        /// <summary>
        /// Crop scales the picture to cover the size, keeping its centre, and cuts away what overhangs.
        /// </summary>
        public ImageFactory Resize(ResizeLayer resizeLayer)
        {
            var size = resizeLayer.Size;
            var scale = Math.Max((double)size.Width / _image.Width, (double)size.Height / _image.Height);
            var width = (int)Math.Round(_image.Width * scale);
            var height = (int)Math.Round(_image.Height * scale);
            var resized = new Bitmap(size.Width, size.Height);
            using (var graphics = Graphics.FromImage(resized))
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(_image, (size.Width - width) / 2, (size.Height - height) / 2, width, height);
            }
            if (_preserveExifData)
            {
                foreach (var item in _image.PropertyItems)
                {
                    resized.SetPropertyItem(item);
                }
            }
            _image.Dispose();
            _image = resized;
            return this;
        }

        /// <summary>
        /// Saves in the loaded picture's format and leaves the stream at its start.
        /// </summary>
        public ImageFactory Save(Stream stream)
        {
            _image.Save(stream, _format);
            stream.Position = 0;
            return this;
        }

        public void Dispose()
        {
            _image?.Dispose();
        }
    }
}
