using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace lanbenia.pnds.service.tree.helpers;

/// <summary>
/// Compresses the large byte blocks a project stores (object dictionary, NanoJ files, tuning
/// parameters) with GZip, and restores them.
/// </summary>
public static class DataCompressing
{
    public static byte[] Zip(this byte[] data)
    {
        using var output = new MemoryStream();
        using (var gzip = new GZipStream(output, CompressionLevel.Optimal))
        {
            gzip.Write(data, 0, data.Length);
        }
        return output.ToArray();
    }

    public static byte[] Unzip(this byte[] data)
    {
        using var input = new GZipStream(new MemoryStream(data), CompressionMode.Decompress);
        using var output = new MemoryStream();
        input.CopyTo(output);
        return output.ToArray();
    }

    /// <summary>
    /// Moves the files into a new zip archive (an existing one is replaced), each under its file name.
    /// </summary>
    public static void MoveFilesInArchive(IEnumerable<string> files, string archivePath)
    {
        File.Delete(archivePath);
        using (ZipArchive archive = ZipFile.Open(archivePath, ZipArchiveMode.Create))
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
