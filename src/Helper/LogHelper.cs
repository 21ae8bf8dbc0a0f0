using System;
using System.IO;

namespace Tao.Helper
{
    public class LogHelper
    {
        public static void WriteLog(Type type, Exception ex)
        {
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt");
            File.AppendAllText(file, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {type.FullName}{Environment.NewLine}{ex}{Environment.NewLine}");
        }
    }
}
