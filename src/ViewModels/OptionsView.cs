namespace Tao.ViewModels
{
    public class OptionsView
    {
        public int Id { get; set; }
        public int CanvasWidth { get; set; } = 1000;
        public int CanvasHeight { get; set; } = 800;
        public double CollageBorderSize { get; set; } = 10;
        public string CollageBorderColor { get; set; } = "#FFFFFFFF";
        public string TextFontColor { get; set; } = "#FF000000";
        public double TextOpacity { get; set; } = 1;
        public double CustomBorderSize { get; set; } = 10;
        public string CustomBorderColor { get; set; } = "#FFFFFFFF";
        public int CustomWidth { get; set; } = 1000;
        public int CustomHeight { get; set; } = 800;
        public int CustomRows { get; set; } = 2;
        public int CustomColumns { get; set; } = 2;
    }
}
