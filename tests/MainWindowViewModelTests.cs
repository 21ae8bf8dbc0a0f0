using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LiteDB;
using Tao.Helper;
using Tao.ViewModels;
using Xunit;

namespace Tao.Tests
{
    public class MainWindowViewModelTests
    {
        private readonly MainWindowViewModel _vm = new MainWindowViewModel(new LiteDatabase(new MemoryStream()));

        [Fact]
        public void TemplateCellsFollowTheCanvasSizeAndBorder()
        {
            _vm.LoadLayoutViews((int)TaoEnums.TemplateType.Collage, "1-2", 1000, 610, 10);

            var cells = _vm.LayoutViews.Select(v => (v.Index, v.X, v.Y, v.Width, v.Height, v.Filename)).ToList();
            Assert.Equal(new[]
            {
                (0, 10.0, 10.0, 980.0, 290.0, ""),
                (1, 10.0, 310.0, 485.0, 290.0, ""),
                (2, 505.0, 310.0, 485.0, 290.0, "")
            }, cells);
        }

        [Fact]
        public void LoadTemplateViewsListsTheTemplatesOfThatType()
        {
            _vm.LoadTemplateViews((int)TaoEnums.TemplateType.Horizontal);

            Assert.Equal(new[] { "2.txt", "3.txt", "4.txt" }, _vm.TemplateViews.Select(t => t.Filename));
        }

        [Fact]
        public void AnEmptyOrUnknownTemplateGivesNoCells()
        {
            _vm.LoadLayoutViews((int)TaoEnums.TemplateType.Vertical, "1-1", 800, 600, 10);
            _vm.LoadLayoutViews((int)TaoEnums.TemplateType.Vertical, "1-2", 800, 600, 10);
            Assert.Empty(_vm.LayoutViews);

            _vm.LoadLayoutViews((int)TaoEnums.TemplateType.Vertical, "", 800, 600, 10);
            Assert.Empty(_vm.LayoutViews);
        }

        [Fact]
        public async Task AppendFilesAsyncKeepsPicturesOnceEach()
        {
            await _vm.AppendFilesAsync(new[] { "/p/a.JPG", "/p/notes.txt", "/p/b.tiff" });
            await _vm.AppendFilesAsync(new[] { "/p/b.tiff", "/p/c.png" });

            Assert.Equal(new[] { "/p/a.JPG", "/p/b.tiff", "/p/c.png" }, _vm.FileItemViews.Select(f => f.Filename));
        }

        [Fact]
        public void OptionsAreCreatedOnceAndReadBackAfterAnUpdate()
        {
            var db = new LiteDatabase(new MemoryStream());
            var options = new MainWindowViewModel(db).Options;
            Assert.Equal(1, options.Id);

            options.CanvasWidth = 640;
            options.CollageBorderColor = "#FF112233";
            db.GetCollection<OptionsView>("Options").Update(options);

            var read = new MainWindowViewModel(db).Options;
            Assert.Equal((640, "#FF112233"), (read.CanvasWidth, read.CollageBorderColor));
            Assert.Equal(1, db.GetCollection<OptionsView>("Options").Count());
        }
    }
}
