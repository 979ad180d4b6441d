// Stand-in for the Windows API Code Pack's CommonOpenFileDialog: hands on to WPF's OpenFolderDialog
// (or OpenFileDialog when not picking a folder).
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs;

public class CommonOpenFileDialog
{
    public bool IsFolderPicker { get; set; }

    /// <summary>
    /// The chosen folder or file.
    /// </summary>
    public string FileName { get; private set; }

    public CommonFileDialogResult ShowDialog()
    {
        bool? chosen;
        if (IsFolderPicker)
        {
            var dialog = new OpenFolderDialog();
            chosen = dialog.ShowDialog();
            FileName = dialog.FolderName;
        }
        else
        {
            var dialog = new OpenFileDialog();
            chosen = dialog.ShowDialog();
            FileName = dialog.FileName;
        }
        return chosen == true ? CommonFileDialogResult.Ok : CommonFileDialogResult.Cancel;
    }
}
