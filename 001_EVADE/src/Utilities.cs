using System.Diagnostics;

namespace EVADE
{
    public static class Utilities
    {
        /// <summary>
        /// Opens Windows Explorer at the folder.
        /// </summary>
        public static void OpenFileExplorer(string path)
        {
            Process.Start("explorer.exe", "\"" + path + "\"");
        }

        /// <summary>
        /// Opens a web address, a mailto: link or a file with the program Windows has for it.
        /// </summary>
        public static void StartProcess(string target)
        {
            Process.Start(new ProcessStartInfo(target) { UseShellExecute = true });
        }
    }
}
