using System;
using System.Configuration;
using System.IO;
using System.Windows;
using LiteDB;
using Prism.Mvvm;

namespace Tao
{
    public partial class App : Application
    {
        public const string ProductCode = "TAO";
        public const double CurrentVersion = 1.0;

        public static LiteDatabase db;

        public static AppSetting AppSetting { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            db = new LiteDatabase(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tao.db"));
            var settings = db.GetCollection<AppSetting>("AppSetting");
            AppSetting = settings.FindById(1);
            if (AppSetting == null)
            {
                AppSetting = new AppSetting
                {
                    Id = 1,
                    CreateDate = DateTime.Now,
                    ActivateUrl = ConfigurationManager.AppSettings["ActivateUrl"],
                    HomePage = ConfigurationManager.AppSettings["HomePage"]
                };
                settings.Insert(AppSetting);
            }
            ViewModelLocationProvider.SetDefaultViewModelFactory(type => Activator.CreateInstance(type, db));
            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            db.Dispose();
            base.OnExit(e);
        }
    }
}
