using System;

namespace Tao
{
    public class AppSetting
    {
        public int Id { get; set; }
        public string LicenseData { get; set; }
        public DateTime CreateDate { get; set; }
        public string ActivateUrl { get; set; }
        public string HomePage { get; set; }
    }
}
