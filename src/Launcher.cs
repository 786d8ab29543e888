using System.Diagnostics;

namespace App.Media;

public static class Launcher
{
    /// <summary>
    /// Opens a link, file or folder with the program the shell assigns to it.
    /// </summary>
    public static void Open(string target)
    {
        Process.Start(new ProcessStartInfo(target) { UseShellExecute = true })?.Dispose();
    }
}
