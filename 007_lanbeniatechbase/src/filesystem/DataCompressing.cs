using System.IO.Compression;

namespace lanbenia.techbase.filesystem
{
    /// <summary>
    /// GZip compression of byte blobs, and zip archives of files.
    /// </summary>
    public static class DataCompressing
    {
        public static byte[] Zip(byte[] data)
        {
            using var output = new MemoryStream();
            using (var gzip = new GZipStream(output, CompressionLevel.Optimal))
            {
                gzip.Write(data, 0, data.Length);
            }

            return output.ToArray();
        }

        public static byte[] Unzip(byte[] data)
        {
            using var gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress);
            using var output = new MemoryStream();
            gzip.CopyTo(output);
            return output.ToArray();
        }

        /// <summary>
        /// Puts the files into a new zip archive (an existing one is replaced), each under its file
        /// name, and deletes them.
        /// </summary>
        public static void MoveFilesInArchive(IEnumerable<string> files, string archivePath)
        {
            File.Delete(archivePath);
            using (var archive = ZipFile.Open(archivePath, ZipArchiveMode.Create))
            {
                foreach (string file in files)
                {
                    archive.CreateEntryFromFile(file, Path.GetFileName(file));
                }
            }

            foreach (string file in files)
            {
                File.Delete(file);
            }
        }
    }
}
