/*
 * Writes one header line and then one line per row, joining each sequence's values with the given
 * separator.
 */
using System.Text;

namespace lanbenia.techbase.filesystem
{
    public static class CsvWriter
    {
        public static void WriteCsvFile(string filename, string separatorChar, IEnumerable<string> headers, IEnumerable<IEnumerable<string>> rows)
        {
            // Passing false overwrites any existing file instead of appending to it.
            using (StreamWriter sw = new StreamWriter(filename, false, Encoding.Default))
            {
                sw.WriteLine(string.Join(separatorChar, headers));
                foreach (var row in rows)
                    sw.WriteLine(string.Join(separatorChar, row));
            }
        }
    }
}
