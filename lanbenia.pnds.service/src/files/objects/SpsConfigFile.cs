/*
 * An SPS configuration file's name and type, with config and binary contents starting as empty
 * arrays.
 */
namespace lanbenia.pnds.service.files.objects;

public class SpsConfigFile
{
    public string Filename { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;
    public byte[] ConfigContent { get; set; } = new byte[0];
    public byte[] BinaryContent { get; set; } = new byte[0];
}
