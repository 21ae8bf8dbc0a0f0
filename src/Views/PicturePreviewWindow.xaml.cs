using System.Windows.Media.Imaging;

namespace Tao.Views
{
    public partial class PicturePreviewWindow
    {
        public PicturePreviewWindow(BitmapImage image)
        {
            InitializeComponent();
            picture.Source = image;
        }
    }
}
