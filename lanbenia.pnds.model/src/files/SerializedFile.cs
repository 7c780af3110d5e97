/*
 * Holds a file path together with that file's raw byte content.
 */
namespace lanbenia.pnds.model.files
{
    public class SerializedFile
    {
        public string FilePath { get; set; }
        public byte[] FileBytes { get; set; }
    }
}
