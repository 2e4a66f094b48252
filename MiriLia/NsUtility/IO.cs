using System.Diagnostics;

namespace MiriLia.NsUtility;

/// <summary>Files handed to the system.</summary>
public static class IO
{
    /// <summary>Opens the file with the program the system associates with it.</summary>
    public static void OpenFile(string path) => Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
}
