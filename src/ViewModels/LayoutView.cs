namespace Tao.ViewModels
{
    public class LayoutView
    {
        public int Index { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public string Filename { get; set; } = "";
    }
}
