/*
 * Packs a directory tree into an in-memory tar archive with SharpZipLib and returns the archive
 * bytes.
 */
using System.IO;
using ICSharpCode.SharpZipLib.Tar;

namespace IpPbx.DCF.Provisioning.Model
{
    public class TarFile
    {
        public static byte[] CreateTarArchive(string sourceDirectory)
        {
            using (var memoryStream = new MemoryStream())
            {
                using (var outputStream = new TarOutputStream(memoryStream, null))
                {
                    var tarArchive = TarArchive.CreateOutputTarArchive(outputStream);
                    // Backslashes become forward slashes so the root matches the form of entry
                    // names and is stripped from them, leaving paths relative to sourceDirectory.
                    tarArchive.RootPath = sourceDirectory.Replace("\\", "/");
                    AddDirectoryFilesToTar(tarArchive, sourceDirectory, true);
                }
                memoryStream.Flush();

                // ToArray returns only the written bytes, not the unused end of the buffer.
                return memoryStream.ToArray();
            }
        }

        private static void AddDirectoryFilesToTar(TarArchive tarArchive, string sourceDirectory, bool recurse)
        {
            // Subdirectories are walked depth-first before the current directory's files, so
            // nested files come earlier in the archive.
            if (recurse)
            {
                var directoryNames = Directory.GetDirectories(sourceDirectory);
                foreach (var directoryName in directoryNames)
                {
                    AddDirectoryFilesToTar(tarArchive, directoryName, recurse);
                }
            }

            var fileNames = Directory.GetFiles(sourceDirectory);
            foreach (var fileName in fileNames)
            {
                var tarEntry = TarEntry.CreateEntryFromFile(fileName);
                tarArchive.WriteEntry(tarEntry, true);
            }
        }
    }
}
