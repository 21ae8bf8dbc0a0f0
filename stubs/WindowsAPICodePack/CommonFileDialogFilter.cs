// Stand-in for the Windows API Code Pack (not served here).
namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public class CommonFileDialogFilter
    {
        public CommonFileDialogFilter(string displayName, string extensionList)
        {
            DisplayName = displayName;
            ExtensionList = extensionList;
        }

        public string DisplayName { get; }

        public string ExtensionList { get; }
    }
}
