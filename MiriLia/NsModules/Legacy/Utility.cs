using System;
using System.IO;

namespace MiriLia.NsModules.Legacy
{
    public static class Utility
    {
        /// <summary>
        /// Each call makes its own GUID-named folder under the system temp path and returns the
        /// file path; the caller gets the folder via tempDir and must delete it, since nothing here
        /// cleans up.
        /// </summary>
        public static string SaveOnTempFile(byte[] buffer, string extension, out string tempDir)
        {
            //creo un percorso univoco per un nuovo docuemento
            tempDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // Only leading dots are removed, so both "pdf" and ".pdf" give one dot; a null
            // extension throws here, after the folder path is set but before it exists.
            extension = extension.TrimStart('.');
            //creo la cartella
            Directory.CreateDirectory(tempDir);
            //full path del file temporaneo
            var tmpfilename = Path.Combine(tempDir, Guid.NewGuid().ToString() + "." + extension);
            //salvo il file su disco
            File.WriteAllBytes(tmpfilename, buffer);
            return tmpfilename;
        }
    }
}
