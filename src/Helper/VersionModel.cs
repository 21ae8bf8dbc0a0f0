namespace Tao.Helper
{
    public class VersionModel
    {
        public double CurrentVersion { get; set; }
    }
}
