// Stand-in for the Windows API Code Pack (not served here): hands on to WPF's own save dialog.
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public class CommonSaveFileDialog
    {
        public bool EnsurePathExists { get; set; }

        public bool EnsureFileExists { get; set; }

        public Collection<CommonFileDialogFilter> Filters { get; } = new Collection<CommonFileDialogFilter>();

        public string FileName { get; private set; }

        /// <summary>
        /// Counted from 1, as the filters are listed.
        /// </summary>
        public int SelectedFileTypeIndex { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            var dialog = new SaveFileDialog
            {
                CheckPathExists = EnsurePathExists,
                CheckFileExists = EnsureFileExists,
                Filter = string.Join("|", Filters.Select(f => $"{f.DisplayName}|{f.ExtensionList}"))
            };
            if (dialog.ShowDialog() != true)
            {
                return CommonFileDialogResult.Cancel;
            }
            FileName = dialog.FileName;
            SelectedFileTypeIndex = dialog.FilterIndex;
            return CommonFileDialogResult.Ok;
        }
    }
}
