namespace Tao.Helper
{
    public class TaoEnums
    {
        public enum TemplateType
        {
            Collage,
            Vertical,
            Horizontal
        }

        public enum GuidLineType
        {
            Grid
        }

        public enum TagType
        {
            Image,
            Text
        }

        // Grid rectangles stay at z 0, below every image and text.
        public enum ZIndex
        {
            Image = 1,
            Text = 2
        }
    }
}
