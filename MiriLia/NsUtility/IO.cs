using System.Diagnostics;

namespace MiriLia.NsUtility;

/// <summary>Files handed to the system, streams read back.</summary>
public static class IO
{
    /// <summary>Opens the file with the program the system associates with it.</summary>
    public static void OpenFile(string path) => Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });

    /// <summary>The bytes written into the stream.</summary>
    public static byte[] GetBuffer(MemoryStream stream) => stream.ToArray();
}
