using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LiteDB;
using Tao.Helper;

namespace Tao.ViewModels
{
    public class MainWindowViewModel
    {
        private static readonly string[] PictureExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tif", ".tiff" };

        public OptionsView Options { get; }
        public ObservableCollection<TemplateView> TemplateViews { get; } = new ObservableCollection<TemplateView>();
        public ObservableCollection<LayoutView> LayoutViews { get; } = new ObservableCollection<LayoutView>();
        public ObservableCollection<FileItemView> FileItemViews { get; } = new ObservableCollection<FileItemView>();

        public MainWindowViewModel(LiteDatabase db)
        {
            var options = db.GetCollection<OptionsView>("Options");
            Options = options.FindById(1);
            if (Options == null)
            {
                Options = new OptionsView { Id = 1 };
                options.Insert(Options);
            }
        }

        public void LoadTemplateViews(int type)
        {
            TemplateViews.Clear();
            foreach (var file in Directory.GetFiles(TemplateFolder(type), "*.txt").OrderBy(f => f))
            {
                TemplateViews.Add(new TemplateView { Filename = Path.GetFileName(file) });
            }
        }

        /// <summary>
        /// Each line of a template file is a row and gives the number of cells in it; the cells
        /// split the canvas as btnCustomApply_Click splits it.
        /// </summary>
        public void LoadLayoutViews(int type, string template, double width, double height, double borderSize)
        {
            LayoutViews.Clear();
            var file = Path.Combine(TemplateFolder(type), $"{template}.txt");
            if (string.IsNullOrEmpty(template) || !File.Exists(file))
            {
                return;
            }
            var rows = File.ReadAllLines(file).Where(l => l.Trim() != "").Select(int.Parse).ToList();
            var itemHeight = (height - borderSize) / rows.Count - borderSize;
            var index = 0;
            for (int r = 0; r < rows.Count; r++)
            {
                var itemWidth = (width - borderSize) / rows[r] - borderSize;
                for (int c = 0; c < rows[r]; c++)
                {
                    LayoutViews.Add(new LayoutView
                    {
                        Index = index,
                        Height = itemHeight,
                        Width = itemWidth,
                        X = c * itemWidth + (c + 1) * borderSize,
                        Y = r * itemHeight + (r + 1) * borderSize
                    });
                    index++;
                }
            }
        }

        public async Task AppendFilesAsync(string[] files)
        {
            var pictures = await Task.Run(() => files.Where(f => PictureExtensions.Contains(Path.GetExtension(f).ToLowerInvariant())).ToList());
            foreach (var file in pictures)
            {
                if (!FileItemViews.Any(v => v.Filename == file))
                {
                    FileItemViews.Add(new FileItemView { Filename = file });
                }
            }
        }

        private static string TemplateFolder(int type)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates", ((TaoEnums.TemplateType)type).ToString());
        }
    }
}
