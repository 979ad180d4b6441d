// Stand-in for the Windows API Code Pack's CommonOpenFileDialog: hands on to WPF's OpenFolderDialog.
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs;

public class CommonOpenFileDialog
{
    public bool IsFolderPicker { get; set; }

    /// <summary>
    /// The chosen folder.
    /// </summary>
    public string FileName { get; private set; }

    public CommonFileDialogResult ShowDialog()
    {
        // The only caller picks a folder.
        var dialog = new OpenFolderDialog();
        var chosen = dialog.ShowDialog();
        FileName = dialog.FolderName;
        return chosen == true ? CommonFileDialogResult.Ok : CommonFileDialogResult.Cancel;
    }
}
