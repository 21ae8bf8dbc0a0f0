namespace Tao.ViewModels
{
    public class TemplateView
    {
        public string Filename { get; set; }
    }
}
