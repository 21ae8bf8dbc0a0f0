/*
 * Drives a WPF editor window where the user picks a layout, fills its cells with cropped pictures
 * and free text boxes on a Canvas, and exports the canvas as an image file. The layout can be a
 * collage, horizontal or vertical template, a text page, or a custom grid. Menu handlers switch
 * tabs whose headers are hidden and ask the view model to load templates. The apply handlers size
 * the canvas, build or load LayoutView cells and draw them as dashed grid rectangles. Each cell's
 * Filename in the view model records whether it is filled, and the reload, clean, delete and
 * double-click paths read it back. Canvas children are told apart by an integer Tag, so every
 * ContentControl or Rectangle added to the canvas needs one, because the filters cast Tag to int.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ImageProcessor;
using Microsoft.WindowsAPICodePack.Dialogs;
using Tao.Helper;
using Tao.ViewModels;
using System.Diagnostics;
using System.Drawing.Text;
using ImageProcessor.Imaging;
using Dsafa.WpfColorPicker;
using System.Windows.Shapes;

namespace Tao.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Template kind passed to LoadTemplateViews and LoadLayoutViews. It starts at Collage and
        /// only the three template menu handlers change it, so the text and custom menus leave the
        /// last template kind in place for a later collage Apply.
        /// </summary>
        private int _currentTemplateType = (int)TaoEnums.TemplateType.Collage;
        private MainWindowViewModel _vm;
        /// <summary>
        /// Zoom factor used for the canvas LayoutTransform. Each zoom step adds or subtracts 0.1,
        /// so two zoom-ins from 1.0 give 1.2, and the reset button sets it back to 1.
        /// </summary>
        private double _scale = 1.0;
        /// <summary>
        /// Formatting toggles that AddText reads when it builds a new text box. Changing them does
        /// not restyle text boxes already on the canvas.
        /// </summary>
        private bool _isBold = false, _isItalic = false, _isUnderline = false;
        /// <summary>
        /// Alignment code L, C or R, which AddText maps to a TextAlignment. Any other value leaves
        /// the TextBox default.
        /// </summary>
        private string _textJustified = "L";

        public MainWindow()
        {
            InitializeComponent();
            // Without license data, a window created more than three days after CreateDate shows
            // the UnregisteredWindow modally. Construction waits until that dialog is closed and
            // then continues as normal.
            if (string.IsNullOrEmpty(App.AppSetting.LicenseData))
            {
                if (App.AppSetting.CreateDate < DateTime.Now.AddDays(-3))
                {
                    var dialog = new UnregisteredWindow();
                    dialog.ShowDialog();
                }
            }
            // One shared style collapses every TabItem header, so the user cannot click between
            // tabs. Pages change only through SelectedIndex, as the menu and apply handlers do.
            var itemContainerStyle = new Style();
            itemContainerStyle.Setters.Add(new Setter(VisibilityProperty, Visibility.Collapsed));
            this.tabMain.ItemContainerStyle = itemContainerStyle;
            this.tabType.ItemContainerStyle = itemContainerStyle;
            // The as cast leaves _vm null when DataContext is not a MainWindowViewModel. Almost
            // every handler below dereferences it.
            _vm = this.DataContext as MainWindowViewModel;
        }

        private void MetroWindow_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // Id is forced to 1 so Update always writes the same single record in the Options
                // collection. Any failure is logged and swallowed, and e.Cancel is never set, so
                // closing always proceeds.
                _vm.Options.Id = 1;
                App.db.GetCollection<OptionsView>("Options").Update(_vm.Options);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(typeof(MainWindow), ex);
            }
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The font list is filled before the update check starts, so cbFontFamily already has
            // a selection when AddText reads its Text.
            SetFontFamily();
            var updateCheckUrl = App.AppSetting.ActivateUrl;
            // The version lookup runs on a thread-pool task so loading does not wait for the
            // network. StartNew with an async lambda yields a nested task that nobody awaits, so
            // every failure must be caught inside, and the catch below swallows them all.
            new TaskFactory().StartNew(async () =>
            {
                try
                {
                    var model = await WebApiHelper.GetLatestVersion(updateCheckUrl, App.ProductCode, "");
                    // Only a strictly newer reported version prompts. Answering Yes opens the home
                    // page with form=software; UseShellExecute lets the shell hand the URL to the
                    // default browser.
                    if (model.CurrentVersion > App.CurrentVersion)
                    {
                        if (MessageBox.Show($@"New version {model.CurrentVersion} now available. Do you want to update it?", "Information", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            var url = $"{App.AppSetting.HomePage}?form=software";
                            Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
                        }
                    }
                }
                catch
                {
                    // ignored
                }
            });
        }

        private void MenuCustom(object sender, RoutedEventArgs e)
        {
            // tabMain page 1 holds the editor. Custom and text menus only switch the tabType page
            // and label and do not reload templates.
            tabMain.SelectedIndex = 1;
            tabType.SelectedIndex = 2;
            lbLocation.Content = "CUSTOM";
        }

        private void MenuText(object sender, RoutedEventArgs e)
        {
            tabMain.SelectedIndex = 1;
            tabType.SelectedIndex = 1;
            lbLocation.Content = "TEXT";
        }

        private void MenuHorizontal(object sender, RoutedEventArgs e)
        {
            tabMain.SelectedIndex = 1;
            tabType.SelectedIndex = 0;
            // The kind is stored before LoadTemplateViews so that a later collage Apply builds
            // cells for the same kind that filled the template list.
            _currentTemplateType = (int)TaoEnums.TemplateType.Horizontal;
            _vm.LoadTemplateViews(_currentTemplateType);
            lbLocation.Content = "HORIZONTAL";
        }

        private void MenuVertical(object sender, RoutedEventArgs e)
        {
            tabMain.SelectedIndex = 1;
            tabType.SelectedIndex = 0;
            _currentTemplateType = (int)TaoEnums.TemplateType.Vertical;
            _vm.LoadTemplateViews(_currentTemplateType);
            lbLocation.Content = "VERTICAL";
        }

        private void MenuCollage(object sender, RoutedEventArgs e)
        {
            tabMain.SelectedIndex = 1;
            this.tabType.SelectedIndex = 0;
            _currentTemplateType = (int)TaoEnums.TemplateType.Collage;
            _vm.LoadTemplateViews(_currentTemplateType);
            lbLocation.Content = "COLLAGE";
        }

        private void DrawLayoutGrid(Canvas mainCanvas, double canvasWidth, double canvasHeight, List<LayoutView> items)
        {
            // One dashed grey, white-filled rectangle is drawn per LayoutView at its X, Y and
            // size. The Grid tag lets SavePicture hide these guides during export. The white fill
            // covers the canvas background inside each cell, so the border colour shows only in
            // the gaps between cells.
            foreach (var item in items)
            {
                var r = new Rectangle
                {
                    Tag = (int)TaoEnums.GuidLineType.Grid,
                    Width = item.Width,
                    Height = item.Height,
                    Stroke = Brushes.Gray,
                    StrokeDashArray = new DoubleCollection
                    {
                        2,
                        2
                    },
                    StrokeThickness = 1,
                    Fill = new SolidColorBrush(Colors.White)
                };
                Canvas.SetLeft(r, item.X);
                Canvas.SetTop(r, item.Y);
                mainCanvas.Children.Add(r);
            }
        }

        private void SetFontFamily()
        {
            // index counts every family added, so found ends up as the ComboBox position of the
            // Arial entry. When Arial is absent, the first installed family is selected instead.
            var index = 0;
            var found = -1;
            InstalledFontCollection ifc = new InstalledFontCollection();
            foreach (System.Drawing.FontFamily family in ifc.Families)
            {
                var item = new ComboBoxItem();
                item.Content = family.Name;
                this.cbFontFamily.Items.Add(item);
                if (family.Name == "Arial")
                {
                    found = index;
                }
                index++;
            }

            if (found != -1)
            {
                this.cbFontFamily.SelectedIndex = found;
            }
            else
            {
                this.cbFontFamily.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Selecting a Colour from the Colour Picker Dialog Window
        /// </summary>
        private void PickerColor(Button button)
        {
            // The button's Content carries the colour as a string such as #FF336699. When that
            // string does not parse, the dialog opens on white. On OK, both the Content text and
            // the Background are replaced with the picked colour, keeping the two in step.
            var color = Colors.White;
            try
            {
                color = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(button.Content.ToString());
            }
            catch
            {
                color = Colors.White;
            }
            var dialog = new ColorPickerDialog(color);
            dialog.Owner = this;
            var result = dialog.ShowDialog();
            // A nullable bool equal to true already excludes null, so the null test adds no case.
            if (result != null && result == true)
            {
                button.Content = dialog.Color.ToString();
                button.Background = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(dialog.Color.ToString()));
            }
        }

        /// <summary>
        /// DON'T accept whitespaces
        /// DON'T accept dashes
        /// DON'T accept any non numeric input
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // e.Text holds only the characters just typed. Setting Handled to true when any of
            // them falls outside 0-9 drops the input, so a '-' or a space never reaches the box.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        #region TemplateType.Collage

        private void AddImage(Canvas mainCanvas, string filename, LayoutView view)
        {
            // Pictures and text are deselected first so the new picture is not added beside a
            // lingering selection.
            RemoveImageTextBorder(mainCanvas);
            // Setting Filename marks this cell as filled. The double-click fill, reload and clean
            // handlers all decide by this value.
            view.Filename = filename;
            var bytes = File.ReadAllBytes(filename);
            BitmapSource source = null;
            using (var inStream = new MemoryStream(bytes))
            {
                using (var outStream = new MemoryStream())
                {
                    // Initialize the image factory using the overload to preserve EXIF metadata.
                    using (var imageFactory = new ImageFactory(true))
                    {
                        // Load, resize and save the image.
                        imageFactory.Load(inStream).Resize(new ResizeLayer(new System.Drawing.Size((int)view.Width, (int)view.Height), ImageProcessor.Imaging.ResizeMode.Crop));
                        imageFactory.Save(outStream);
                        // OnLoad copies the pixels out at once, so the BitmapSource stays valid
                        // after outStream is disposed at the end of the using blocks.
                        source = BitmapFrame.Create(outStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                    }
                }
            }

            // The name view_{Index} is the only link from this element back to its LayoutView. The
            // Delete key parses it, and a canvas drop matches it to replace the picture. The inner
            // Image is not hit-testable, so mouse presses land on the ContentControl and its
            // handlers.
            var border = new ContentControl
            {
                Tag = (int)TaoEnums.TagType.Image,
                Name = $"view_{view.Index}",
                Style = FindResource("DesignerItemStyle") as Style,
                Width = view.Width,
                Height = view.Height,
                Content = new Image { Source = source, IsHitTestVisible = false }
            };
            // The ZIndex from TaoEnums decides how pictures stack against text boxes, which use
            // their own value, instead of the order they were added.
            Panel.SetZIndex(border, (int)TaoEnums.ZIndex.Image);

            // Select the image on mouse down
            border.PreviewMouseLeftButtonDown += ContentControl_ImageClick;
            // Add KeyUp event to handle movement by keyboard
            border.PreviewKeyUp += ContentControl_KeyUp;

            Canvas.SetLeft(border, view.X);
            Canvas.SetTop(border, view.Y);
            mainCanvas.Children.Add(border);
        }

        private void ContentControl_KeyUp(object sender, KeyEventArgs e)
        {
            // Keys whose original source is a TextBox are skipped, so typing and caret movement
            // inside text never move or delete the box. Only keys raised by the picture or text
            // border itself act here.
            if (sender is ContentControl control && !(e.OriginalSource is TextBox))
            {
                switch (e.Key)
                {
                    case Key.Delete:
                        // Only picture borders carry a view_ name. Text borders have none, so
                        // deleting them touches no LayoutView.
                        if (!string.IsNullOrEmpty(control.Name) && control.Name.StartsWith("view_"))
                        {
                            // Substring(5) skips the five characters of "view_", so "view_3"
                            // yields cell 3.
                            var viewIndex = Convert.ToInt32(control.Name.Substring(5));
                            var view = _vm.LayoutViews.Where(v => v.Index == viewIndex).FirstOrDefault();
                            if (view != null)
                            {
                                // Clearing Filename frees the cell again, so a later double-click
                                // on the file list can fill it and reload skips it.
                                view.Filename = "";
                            }
                        }
                        mainCanvas.Children.Remove(control);
                        e.Handled = true;
                        // Return skips the Focus call below because the control has just left the
                        // canvas.
                        return;

                    case Key.Left:
                        // Each key release nudges the control by one unit, so Left at X=40 moves
                        // it to 39. Nothing keeps the control inside its cell or the canvas.
                        Canvas.SetLeft(control, Canvas.GetLeft(control) - 1);
                        e.Handled = true;
                        break;

                    case Key.Right:
                        Canvas.SetLeft(control, Canvas.GetLeft(control) + 1);
                        e.Handled = true;
                        break;

                    case Key.Up:
                        Canvas.SetTop(control, Canvas.GetTop(control) - 1);
                        e.Handled = true;
                        break;

                    case Key.Down:
                        Canvas.SetTop(control, Canvas.GetTop(control) + 1);
                        e.Handled = true;
                        break;
                }
                // Focus is set again after a move so later arrow keys keep reaching this control.
                control.Focus();
            }
        }

        private void ContentControl_ImageClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is ContentControl control)
            {
                // Every picture and text box is deselected before this one is selected, so at most
                // one shows as selected.
                RemoveImageTextBorder(mainCanvas);
                control.Focus();
                System.Windows.Controls.Primitives.Selector.SetIsSelected(control, true);
            }
        }

        /// <summary>
        /// Replaces the picture inside an existing cell border, cropped to the view's size, and
        /// moves the border back to the cell origin. Unlike AddImage, it does not change
        /// view.Filename, and the new Image keeps hit testing.
        /// </summary>
        private void ReplaceImage(Canvas mainCanvas, string filename, ContentControl border, LayoutView view)
        {
            RemoveImageTextBorder(mainCanvas);
            var bytes = File.ReadAllBytes(filename);
            BitmapSource source = null;
            using (var inStream = new MemoryStream(bytes))
            {
                using (var outStream = new MemoryStream())
                {
                    // Initialize the image factory using the overload to preserve EXIF metadata.
                    using (var imageFactory = new ImageFactory(true))
                    {
                        // Load, resize and save the image.
                        imageFactory.Load(inStream).Resize(new ResizeLayer(new System.Drawing.Size((int)view.Width, (int)view.Height), ImageProcessor.Imaging.ResizeMode.Crop));
                        imageFactory.Save(outStream);
                        source = BitmapFrame.Create(outStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                    }
                }
            }

            border.Width = view.Width;
            border.Height = view.Height;
            border.Content = new Image { Source = source };
            Canvas.SetLeft(border, view.X);
            Canvas.SetTop(border, view.Y);
        }

        #endregion TemplateType.Collage

        #region TemplateType.Text

        private void AddText(Canvas mainCanvas, string content = "Input here")
        {
            // The 300 x 80 box is centred on the canvas's laid-out size. An 800 x 600 canvas
            // places it at X=250, Y=260.
            double x = (mainCanvas.ActualWidth - 300) / 2;
            double y = (mainCanvas.ActualHeight - 80) / 2;
            var textbox = new TextBox()
            {
                Text = content,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                BorderThickness = new Thickness(0),
                AcceptsReturn = true,
                AcceptsTab = true
            };
            if (!string.IsNullOrEmpty(cbFontFamily.Text))
            {
                textbox.FontFamily = new FontFamily(cbFontFamily.Text);
            }
            if (!string.IsNullOrEmpty(cbFontSize.Text))
            {
                // A size such as "24px" is stripped of px before parsing. Int32.Parse throws on
                // any remaining non-integer text, such as "12.5".
                textbox.FontSize = Int32.Parse(cbFontSize.Text.Replace("px", ""));
            }
            textbox.TextWrapping = TextWrapping.Wrap;
            textbox.Cursor = Cursors.IBeam;
            // The alpha byte 00 makes the background fully transparent, so only the text shows
            // over the canvas until the box gets focus.
            textbox.Background = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#00FFFFFF"));
            // Colour and opacity come from Options at the moment of creation. Textbox_LostFocus
            // applies them again each time the box loses focus.
            textbox.Foreground = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(_vm.Options.TextFontColor));
            textbox.Opacity = _vm.Options.TextOpacity;
            textbox.Margin = new Thickness(5);
            if (_isBold)
            {
                textbox.FontWeight = FontWeights.Bold;
            }
            if (_isItalic)
            {
                textbox.FontStyle = FontStyles.Italic;
            }
            if (_isUnderline)
            {
                textbox.TextDecorations = TextDecorations.Underline;
            }
            // The L, C and R codes come from the alignment buttons; any other value leaves the
            // TextBox default alignment.
            if (_textJustified == "L")
            {
                textbox.TextAlignment = TextAlignment.Left;
            }
            else if (_textJustified == "C")
            {
                textbox.TextAlignment = TextAlignment.Center;
            }
            else if (_textJustified == "R")
            {
                textbox.TextAlignment = TextAlignment.Right;
            }
            textbox.GotFocus += Textbox_GotFocus;
            textbox.LostFocus += Textbox_LostFocus;
            // The border has no Name, so the Delete key removes it without touching any
            // LayoutView. Its fully transparent background sits behind the text box.
            var border = new ContentControl
            {
                Tag = (int)TaoEnums.TagType.Text,
                Width = 300,
                Height = 80,
                Background = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0)),
                Content = textbox
            };
            Canvas.SetLeft(border, x);
            Canvas.SetTop(border, y);
            Panel.SetZIndex(border, (int)TaoEnums.ZIndex.Text);
            // A double-click selects the whole text border. GotFocus on the inner box also selects
            // it.
            border.MouseDoubleClick += ContentControl_TextDoubleClick;
            // Keys typed inside the TextBox bubble up here too; the handler ignores them, so only
            // the focused box itself is moved or deleted.
            border.KeyUp += ContentControl_KeyUp;
            border.Style = FindResource("DesignerItemStyle") as Style;
            mainCanvas.Children.Add(border);
        }

        private void ContentControl_TextDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is ContentControl control)
            {
                RemoveImageTextBorder(mainCanvas);
                control.Focus();
                System.Windows.Controls.Primitives.Selector.SetIsSelected(control, true);
            }
        }

        /// <summary>
        /// Textbox get focus => change dye color into default
        /// </summary>
        private void Textbox_GotFocus(object sender, RoutedEventArgs e)
        {
            // While editing, the box shows black text on white regardless of the Options colour,
            // and its parent border becomes selected. The casts sit inside a catch-all, so a
            // sender of another type is silently ignored.
            try
            {
                RemoveImageTextBorder(mainCanvas);
                ((TextBox)sender).Background = new SolidColorBrush(Color.FromRgb(255, 255, 255));
                ((TextBox)sender).Foreground = new SolidColorBrush(Color.FromRgb(0, 0, 0));
                System.Windows.Controls.Primitives.Selector.SetIsSelected(((TextBox)sender).Parent as ContentControl, true);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Textbox lose focus => remove it when empty, otherwise restore the text color
        /// </summary>
        private void Textbox_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                RemoveImageTextBorder(mainCanvas);
                // The text box's direct Parent is the ContentControl that AddText created.
                var textbox = sender as TextBox;
                var border = textbox.Parent as ContentControl;
                // A box left empty is removed entirely, so a cleared text box disappears as soon
                // as focus leaves it.
                if (string.IsNullOrEmpty(textbox.Text))
                {
                    mainCanvas.Children.Remove(border);
                    return;
                }
                System.Windows.Controls.Primitives.Selector.SetIsSelected(border, false);
                textbox.Background = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#00FFFFFF"));
                // The colour and opacity are read from Options again here, so any change made in
                // Options since the box was created shows up on its next focus loss.
                textbox.Foreground = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(_vm.Options.TextFontColor));
                textbox.Opacity = _vm.Options.TextOpacity;
            }
            catch
            {
                // ignored
            }
        }

        #endregion TemplateType.Text

        private void RemoveImageTextBorder(Canvas mainCanvas)
        {
            // Only ContentControls tagged as picture or text are deselected; grid rectangles are
            // left untouched. Most selection, focus and save paths call this first, so at most one
            // item stays selected.
            var childs = this.mainCanvas.Children.OfType<ContentControl>().Where(x => (int)x.Tag == (int)TaoEnums.TagType.Image || (int)x.Tag == (int)TaoEnums.TagType.Text).ToList();
            foreach (var child in childs)
            {
                System.Windows.Controls.Primitives.Selector.SetIsSelected(child, false);
            }
        }

        #region Picture Save

        private void SavePicture(Canvas mainCanvas)
        {
            try
            {
                //Deselect items and hide the grid lines
                RemoveImageTextBorder(mainCanvas);
                // Grid guides are hidden before the dialog opens, and the finally block shows them
                // again. The export therefore omits the dashed lines, which still return if the
                // dialog or the file write throws.
                var guidelines = mainCanvas.Children.OfType<Rectangle>().Where(x => (int)x.Tag == (int)TaoEnums.GuidLineType.Grid).ToList();
                foreach (var line in guidelines)
                {
                    line.Visibility = Visibility.Hidden;
                }
                var dlg = new CommonSaveFileDialog()
                {
                    EnsurePathExists = true,
                    EnsureFileExists = false,
                    Filters =
                {
                    new CommonFileDialogFilter("JPG Files","*.jpg"),
                    new CommonFileDialogFilter("PNG Files","*.png"),
                    new CommonFileDialogFilter("BMP Files", "*.bmp"),
                    new CommonFileDialogFilter("GIF Files","*.gif"),
                    new CommonFileDialogFilter("TIFF Files","*.tiff"),
                }
                };

                if (dlg.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    string filename = dlg.FileName;
                    if (!string.IsNullOrEmpty(filename))
                    {
                        // When the typed name has no extension, the chosen filter's 1-based index
                        // picks one. For example, "card" saved with the PNG filter becomes
                        // card.png. A name that already has an extension keeps it, and
                        // CanvasToImage picks the encoder from that extension.
                        if (string.IsNullOrEmpty(System.IO.Path.GetExtension(filename)))
                        {
                            switch (dlg.SelectedFileTypeIndex)
                            {
                                case 1: filename += @".jpg"; break;
                                case 2: filename += @".png"; break;
                                case 3: filename += @".bmp"; break;
                                case 4: filename += @".gif"; break;
                                default: filename += @".tiff"; break;
                            }
                        }
                        CanvasToImage(mainCanvas, filename);
                    }
                }
            }
            finally
            {
                var guidelines = mainCanvas.Children.OfType<Rectangle>().Where(x => (int)x.Tag == (int)TaoEnums.GuidLineType.Grid).ToList();
                foreach (var line in guidelines)
                {
                    line.Visibility = Visibility.Visible;
                }
            }
        }

        private void CanvasToImage(Canvas canvas, string filename)
        {
            // Incase our canvas was scaled.
            ScaleTransform scaleTransform = new ScaleTransform(1, 1);
            // Zoom is reset to 1 so the bitmap has the canvas's unscaled size. The transform stays
            // at 1 after export while _scale keeps its old value, so the next zoom button starts
            // from _scale.
            canvas.LayoutTransform = scaleTransform;

            // Get actual size.
            canvas.UpdateLayout();
            // UpdateLayout forces a new measure and arrange under the reset transform, so
            // RenderSize is the unscaled size when the bitmap is sized. At 96 DPI, one pixel
            // equals one device-independent unit, so a 1200 x 800 canvas gives a 1200 x 800 image.
            RenderTargetBitmap bmpCopied = new RenderTargetBitmap((int)canvas.RenderSize.Width, (int)canvas.RenderSize.Height, 96, 96, PixelFormats.Pbgra32);
            bmpCopied.Render(canvas);

            BitmapEncoder encoder;
            // The extension is lower-cased before matching, so .JPG uses the JPEG encoder. Any
            // unlisted extension, such as .jpeg, falls through to TIFF.
            string extension = System.IO.Path.GetExtension(filename).ToLower();
            if (extension == ".gif")
            {
                encoder = new GifBitmapEncoder();
            }
            else if (extension == ".png")
            {
                encoder = new PngBitmapEncoder();
            }
            else if (extension == ".jpg")
            {
                encoder = new JpegBitmapEncoder();
            }
            else if (extension == ".bmp")
            {
                encoder = new BmpBitmapEncoder();
            }
            else
            {
                encoder = new TiffBitmapEncoder();
            }
            encoder.Frames.Add(BitmapFrame.Create(bmpCopied));
            // File.Create truncates an existing file, so saving over a chosen file replaces its
            // contents.
            using (Stream stm = File.Create(filename))
            {
                encoder.Save(stm);
            }
        }

        #endregion

        private void tbLeftMenu_MouseMove(object sender, MouseEventArgs e)
        {
            // Holding the left button on the left menu drags the window. A maximised window is
            // first restored to normal size before DragMove.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                if (this.WindowState == WindowState.Maximized)
                {
                    this.WindowState = WindowState.Normal;
                }
                this.DragMove();
            }
        }

        private void btnPreviewClick(object sender, RoutedEventArgs e)
        {
            // A canvas under one unit wide has not been laid out, so there is nothing to render
            // yet.
            if (mainCanvas.ActualWidth < 1)
            {
                return;
            }
            ScaleTransform scaleTransform = new ScaleTransform(1, 1); //Incase our canvas was scaled.
            // Like export, the preview resets zoom to 1 and renders at 96 DPI. It neither hides
            // grid guides nor clears selection, so both appear in the preview.
            mainCanvas.LayoutTransform = scaleTransform;
            mainCanvas.UpdateLayout();

            var bmpCopied = new RenderTargetBitmap((int)mainCanvas.ActualWidth, (int)mainCanvas.ActualHeight, 96, 96, PixelFormats.Pbgra32);
            bmpCopied.Render(mainCanvas);
            var bmImage = new BitmapImage();
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bmpCopied));
            using (MemoryStream mStream = new MemoryStream())
            {
                encoder.Save(mStream);
                // Save leaves the stream position at the end, so it is rewound before BitmapImage
                // reads it. OnLoad copies the data before the using block disposes the stream.
                mStream.Seek(0, SeekOrigin.Begin);
                bmImage.BeginInit();
                bmImage.CacheOption = BitmapCacheOption.OnLoad;
                bmImage.StreamSource = mStream;
                bmImage.EndInit();
            }
            var dialog = new PicturePreviewWindow(bmImage);
            dialog.ShowDialog();
        }

        private void btnSaveClick(object sender, RoutedEventArgs e)
        {
            // Without license data, saving is blocked once CreateDate is more than six days old.
            // The UnregisteredWindow is shown and the return skips SavePicture.
            if (string.IsNullOrEmpty(App.AppSetting.LicenseData))
            {
                if (App.AppSetting.CreateDate < DateTime.Now.AddDays(-6))
                {
                    var dialog = new UnregisteredWindow();
                    dialog.ShowDialog();
                    return;
                }
            }
            SavePicture(mainCanvas);
        }

        private void MoreThanZero(object sender, KeyEventArgs e)
        {
            var textBox = sender as TextBox;
            int value = 1;
            // TryParse sets value to 0 on failure, so empty or non-numeric text becomes "1", as do
            // 0 and negatives. "7" is left as typed.
            Int32.TryParse(textBox.Text, out value);
            if (value < 1)
            {
                textBox.Text = "1";
            }
        }

        private async void WelcomeDrop(object sender, DragEventArgs e)
        {
            // Only file drops are handled. The full path list goes to the view model unfiltered.
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
                return;
            var files = (string[])e.Data.GetData(DataFormats.FileDrop);
            if (files.Any())
            {
                await _vm.AppendFilesAsync(files);
            }
        }

        private async void btnAddImages_Click(object sender, RoutedEventArgs e)
        {
            // The dialog filter limits picks to common image extensions, and the chosen paths are
            // appended through the same view-model call as a drop.
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Multiselect = true,
                Filter = "Image Files|*.jpg;*.jpeg;*.png;*.bmp;*.gif;*.tif;*.tiff"
            };
            if (dialog.ShowDialog() == true)
            {
                await _vm.AppendFilesAsync(dialog.FileNames);
            }
        }

        private void btnFontBold_Click(object sender, RoutedEventArgs e)
        {
            // Each press flips the flag. The darker grey border marks on and the light one marks
            // off. Only text boxes created afterwards are affected.
            _isBold = !_isBold;
            if (!_isBold)
            {
                btnFontBold.BorderBrush = new SolidColorBrush(Color.FromRgb(245, 246, 247));
            }
            else
            {
                btnFontBold.BorderBrush = new SolidColorBrush(Color.FromRgb(211, 211, 211));
            }
        }

        private void btnFontItalics_Click(object sender, RoutedEventArgs e)
        {
            _isItalic = !_isItalic;
            if (!_isItalic)
            {
                btnFontItalics.BorderBrush = new SolidColorBrush(Color.FromRgb(245, 246, 247));
            }
            else
            {
                btnFontItalics.BorderBrush = new SolidColorBrush(Color.FromRgb(211, 211, 211));
            }
        }

        private void btnFontUnderline_Click(object sender, RoutedEventArgs e)
        {
            _isUnderline = !_isUnderline;
            if (!_isUnderline)
            {
                btnFontUnderline.BorderBrush = new SolidColorBrush(Color.FromRgb(245, 246, 247));
            }
            else
            {
                btnFontUnderline.BorderBrush = new SolidColorBrush(Color.FromRgb(211, 211, 211));
            }
        }

        private void btnTextLeft_Click(object sender, RoutedEventArgs e)
        {
            // The three alignment buttons act as a radio group: the chosen one gets the darker
            // border and the other two the light one.
            _textJustified = "L";
            btnTextLeft.BorderBrush = new SolidColorBrush(Color.FromRgb(211, 211, 211));
            btnTextCenter.BorderBrush = new SolidColorBrush(Color.FromRgb(245, 246, 247));
            btnTextRight.BorderBrush = new SolidColorBrush(Color.FromRgb(245, 246, 247));
        }

        private void btnTextCenter_Click(object sender, RoutedEventArgs e)
        {
            _textJustified = "C";
            btnTextLeft.BorderBrush = new SolidColorBrush(Color.FromRgb(245, 246, 247));
            btnTextCenter.BorderBrush = new SolidColorBrush(Color.FromRgb(211, 211, 211));
            btnTextRight.BorderBrush = new SolidColorBrush(Color.FromRgb(245, 246, 247));
        }

        private void btnTextRight_Click(object sender, RoutedEventArgs e)
        {
            _textJustified = "R";
            btnTextLeft.BorderBrush = new SolidColorBrush(Color.FromRgb(245, 246, 247));
            btnTextCenter.BorderBrush = new SolidColorBrush(Color.FromRgb(245, 246, 247));
            btnTextRight.BorderBrush = new SolidColorBrush(Color.FromRgb(211, 211, 211));
        }

        private void btnCollageApply_Click(object sender, RoutedEventArgs e)
        {
            tabMain.SelectedIndex = 1;
            var width = _vm.Options.CanvasWidth;
            var height = _vm.Options.CanvasHeight;
            var template = "";
            // The selected template is used, or the first one when nothing is selected. With an
            // empty template list, GetFileNameWithoutExtension receives null and returns null.
            if (lbTemplate.SelectedItem != null)
            {
                template = System.IO.Path.GetFileNameWithoutExtension((lbTemplate.SelectedValue as Tao.ViewModels.TemplateView).Filename);
            }
            else
            {
                template = System.IO.Path.GetFileNameWithoutExtension(_vm.TemplateViews.FirstOrDefault()?.Filename);
            }
            // Clearing every child drops pictures, text and old grid guides before the canvas is
            // resized to the Options size.
            mainCanvas.Children.Clear();
            mainCanvas.Width = width;
            mainCanvas.Height = height;
            this.canvasBorder.Width = width;
            this.canvasBorder.Height = height;
            // The background is set to the border colour. The white grid cells cover it, so it
            // shows only in the gaps between cells.
            mainCanvas.Background = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(_vm.Options.CollageBorderColor));
            // LoadLayoutViews computes the cells from the template, size and border width. The
            // grid is drawn only when at least one cell results.
            _vm.LoadLayoutViews(_currentTemplateType, template, width, height, _vm.Options.CollageBorderSize);
            if (_vm.LayoutViews.Count > 0)
            {
                DrawLayoutGrid(mainCanvas, width, height, _vm.LayoutViews.ToList());
            }
        }

        private void lbFiles_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Nothing happens without a selected file or without cells, for example before any
            // Apply.
            if (lbFiles.SelectedItem == null || _vm.LayoutViews.Count == 0)
                return;
            var fileItemView = lbFiles.SelectedItem as FileItemView;
            // The lowest-index cell whose Filename is the empty string gets the file. When every
            // cell is filled, the double-click does nothing.
            var view = _vm.LayoutViews.OrderBy(v => v.Index).Where(v => v.Filename == "").FirstOrDefault();
            if (view == null)
                return;
            AddImage(mainCanvas, fileItemView.Filename, view);
        }

        private void cbCanvasSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbCanvasSize.SelectedValue != null)
            {
                // A preset such as "1080x720" at the start of the value is split into width and
                // height, with 2 to 4 digits on each side. A failed match has a single group, so
                // Count is 3 only on success.
                var match = Regex.Match(cbCanvasSize.SelectedValue.ToString(), @"^([\d]{2,4})x([\d]{2,4})");
                if (match.Groups.Count == 3)
                {
                    // SelectionChanged can fire while the XAML is still loading, before these text
                    // boxes are assigned, hence the null checks.
                    if (mainCanvasWidth != null)
                    {
                        mainCanvasWidth.Text = match.Groups[1].Value;
                    }
                    if (mainCanvasHeight != null)
                    {
                        mainCanvasHeight.Text = match.Groups[2].Value;
                    }
                }
            }
        }

        private void lbCollageTemplate_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void mainCanvas_Drop(object sender, DragEventArgs e)
        {
            // The file list starts drags carrying the path as text, so only text drops are
            // accepted here.
            if (!e.Data.GetDataPresent(DataFormats.Text))
                return;
            var pos = e.GetPosition(mainCanvas);

            var hitTestResult = VisualTreeHelper.HitTest(mainCanvas, pos);
            if (hitTestResult == null)
            {
                return;
            }
            // The first cell whose interior strictly contains the drop point is chosen. A point on
            // a cell edge or in a gap matches none, and the drop is ignored.
            var view = _vm.LayoutViews.FirstOrDefault(i => pos.X > i.X && pos.X < i.X + i.Width && pos.Y > i.Y && pos.Y < i.Y + i.Height);
            if (view != null)
            {
                var border = this.mainCanvas.Children.OfType<ContentControl>().FirstOrDefault(x => x.Name == $"view_{view.Index}");
                if (border != null)
                {
                    // The cell's current picture, if any, is removed first so the cell never holds
                    // two view_ borders.
                    this.mainCanvas.Children.Remove(border);
                }
                var filename = e.Data.GetData(DataFormats.Text).ToString();
                AddImage(mainCanvas, filename, view);
            }
        }

        private void lbFiles_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // The hit test ends the handler when the pointer is over nothing in the list.
                var pos = e.GetPosition(lbFiles);
                var hitTestResult = VisualTreeHelper.HitTest(lbFiles, pos);
                if (hitTestResult == null)
                {
                    return;
                }
                if (lbFiles.SelectedItem != null)
                {
                    var fileItemView = lbFiles.SelectedItem as FileItemView;
                    // The drag carries the selected item's path as text. DoDragDrop blocks until
                    // the drop completes or is cancelled.
                    DragDrop.DoDragDrop(lbFiles, fileItemView.Filename, DragDropEffects.Move);
                }
            }
        }

        private void btnReloadClick(object sender, RoutedEventArgs e)
        {
            // Pictures and text are removed, then a freshly cropped picture is added for every
            // cell with a Filename. Text boxes are lost, and nudged pictures return to their cell
            // origins.
            var childs = mainCanvas.Children.OfType<ContentControl>().Where(x => (int)x.Tag == (int)TaoEnums.TagType.Image || (int)x.Tag == (int)TaoEnums.TagType.Text).ToList();
            foreach (var child in childs)
            {
                mainCanvas.Children.Remove(child);
            }
            foreach (var view in _vm.LayoutViews)
            {
                if (string.IsNullOrEmpty(view.Filename))
                    continue;
                AddImage(mainCanvas, view.Filename, view);
            }
        }

        private void btnCleanClick(object sender, RoutedEventArgs e)
        {
            // Pictures and text are removed and every cell is marked empty. The grid guides stay,
            // so the same layout can be refilled.
            var childs = mainCanvas.Children.OfType<ContentControl>().Where(x => (int)x.Tag == (int)TaoEnums.TagType.Image || (int)x.Tag == (int)TaoEnums.TagType.Text).ToList();
            foreach (var child in childs)
            {
                mainCanvas.Children.Remove(child);
            }
            foreach (var view in _vm.LayoutViews)
            {
                view.Filename = "";
            }
        }

        private void btnZoomInClick(object sender, RoutedEventArgs e)
        {
            // Each click adds 0.1 to the LayoutTransform scale. A LayoutTransform changes the
            // canvas's layout size, so the surrounding scroll area adjusts to it.
            _scale = _scale + 0.1;
            ScaleTransform scaleTransform = new ScaleTransform(_scale, _scale); //Incase our canvas was scaled.
            mainCanvas.LayoutTransform = scaleTransform;
            mainCanvas.UpdateLayout();
        }

        private void btnZoomClick(object sender, RoutedEventArgs e)
        {
            // Resets the zoom to 1, the same scale used for export and preview.
            _scale = 1;
            ScaleTransform scaleTransform = new ScaleTransform(_scale, _scale); //Incase our canvas was scaled.
            mainCanvas.LayoutTransform = scaleTransform;
            mainCanvas.UpdateLayout();
        }

        private void btnZoomOutClick(object sender, RoutedEventArgs e)
        {
            _scale = _scale - 0.1;
            ScaleTransform scaleTransform = new ScaleTransform(_scale, _scale); //Incase our canvas was scaled.
            mainCanvas.LayoutTransform = scaleTransform;
            mainCanvas.UpdateLayout();
            // The scroll viewer is laid out again so its extent shrinks along with the canvas.
            canvasScroll.UpdateLayout();
        }

        private void BtnAddText_Click(object sender, RoutedEventArgs e)
        {
            AddText(mainCanvas, "Input here");
        }

        private void PickerColor_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Colour buttons open the picker on mouse down, and the picked colour is written back
            // to the button.
            var button = sender as Button;
            PickerColor(button);
        }

        private void btnCustomApply_Click(object sender, RoutedEventArgs e)
        {
            tabMain.SelectedIndex = 1;
            mainCanvas.Children.Clear();
            mainCanvas.Width = _vm.Options.CustomWidth;
            mainCanvas.Height = _vm.Options.CustomHeight;
            this.canvasBorder.Width = _vm.Options.CustomWidth;
            this.canvasBorder.Height = _vm.Options.CustomHeight;
            mainCanvas.Background = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(_vm.Options.CustomBorderColor));
            // Cells are equal in size, with CustomBorderSize gaps between them and around the
            // edge. For W=600, b=10 and 2 columns, w=(600-10)/2-10=285. Cells then start at X=10
            // and X=305, and the last one ends at 590, leaving a 10-unit right edge.
            double itemWidth = (_vm.Options.CustomWidth - _vm.Options.CustomBorderSize) / _vm.Options.CustomColumns - _vm.Options.CustomBorderSize;
            double itemHeight = (_vm.Options.CustomHeight - _vm.Options.CustomBorderSize) / _vm.Options.CustomRows - _vm.Options.CustomBorderSize;
            // The old cells are discarded, along with their filenames, so the new grid starts
            // empty. Indices run row by row, with index 0 at top-left.
            _vm.LayoutViews.Clear();
            int index = 0;
            for (int r = 0; r < _vm.Options.CustomRows; r++)
            {
                for (int c = 0; c < _vm.Options.CustomColumns; c++)
                {
                    var view = new LayoutView
                    {
                        Index = index,
                        Height = itemHeight,
                        Width = itemWidth,
                        X = c * itemWidth + (c + 1) * _vm.Options.CustomBorderSize,
                        Y = r * itemHeight + (r + 1) * _vm.Options.CustomBorderSize
                    };
                    _vm.LayoutViews.Add(view);
                    index++;
                }
            }
            DrawLayoutGrid(mainCanvas, _vm.Options.CustomWidth, _vm.Options.CustomHeight, _vm.LayoutViews.ToList());
        }

        private void MainCanvas_LostFocus(object sender, RoutedEventArgs e)
        {
            // LostFocus bubbles, so this clears all selection whenever any picture or text box
            // inside the canvas loses focus, not only the canvas itself.
            RemoveImageTextBorder(mainCanvas);
        }
    }
}
