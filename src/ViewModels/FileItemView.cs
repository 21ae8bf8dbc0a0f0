namespace Tao.ViewModels
{
    public class FileItemView
    {
        public string Filename { get; set; }
    }
}
