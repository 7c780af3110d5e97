using System.Globalization;
using System.Text;
using lanbenia.pnds.service.Properties;

namespace lanbenia.pnds.service.bootloader;

/// <summary>
/// Reads a firmware or bootloader file (.fw or .bin) before it is sent to the device through the
/// bus adapter's firmware upload. The file starts with a 256-byte header of ASCII text lines
/// "Key: value" (NUL-padded): Content (BL, BC7250 or CSL3 for a bootloader image, anything else a
/// firmware), Version, ProductCodes and HwGroups (comma-separated, decimal or 0x-hex). The
/// commands follow the header, each starting with its 16-bit version (little-endian) and holding
/// the length of its payload as a 32-bit value at byte 4 of its header; the version gives the
/// header length: 0x0100 general command (8 bytes), 0x0200 fake FAT command (20 bytes), 0x0300
/// version 3 command (32 bytes).
/// </summary>
public class BootloaderCommandsFactory
{
    private const int HeaderLength = 256;

    private byte[] _data = Array.Empty<byte>();

    public bool IsBootloader { get; private set; }

    public string FirmwareVersion { get; private set; } = string.Empty;

    public List<uint> ProductCodes { get; } = new();

    public List<uint> HwGroups { get; } = new();

    /// <summary>
    /// Walks the commands after the header and throws on the first one that has no legit version
    /// or runs past the end of the file.
    /// </summary>
    public void CreateCommands(byte[] data)
    {
        _data = data;
        int position = HeaderLength;
        while (position < data.Length)
        {
            int version = position + 2 <= data.Length ? BitConverter.ToUInt16(data, position) : -1;
            int commandHeaderLength = version switch
            {
                0x0100 => 8,
                0x0200 => 20,
                0x0300 => 32,
                _ => 0
            };
            long end = commandHeaderLength == 0 || position + commandHeaderLength > data.Length
                ? long.MaxValue
                : (long)position + commandHeaderLength + BitConverter.ToUInt32(data, position + 4);
            if (end > data.Length)
            {
                throw new FormatException(string.Format(
                    Resources.BootloaderCommandsFactory_CreateCommand_The_command_at_firmware_byte_number__0___may_excluding_256_byte_header__is_not_a_legit_command_version__1__,
                    position - HeaderLength, version));
            }
            position = (int)end;
        }
    }

    /// <summary>
    /// Reads the content, version, product codes and hardware groups from the header. A header
    /// without a version is a development build ("dev master"). Values that are no number are
    /// skipped.
    /// </summary>
    public void ReadFirmwareProperties()
    {
        string header = Encoding.ASCII.GetString(_data, 0, Math.Min(HeaderLength, _data.Length));
        FirmwareVersion = Resources.BootloaderCommandsFactory_ReadFirmwareProperties_dev_master;
        foreach (string rawLine in header.TrimEnd('\0').Split('\n'))
        {
            string line = rawLine.Trim('\r', '\0', ' ');
            if (line.StartsWith(Resources.BootloaderCommandsFactory_ReadFirmwareProperties_Content__, StringComparison.Ordinal))
            {
                string content = line.Substring(Resources.BootloaderCommandsFactory_ReadFirmwareProperties_Content__.Length).Trim();
                IsBootloader = content == Resources.BootloaderCommandsFactory_ReadFirmwareProperties_BL
                    || content == Resources.BootloaderCommandsFactory_ReadFirmwareProperties_BC7250
                    || content == Resources.BootloaderCommandsFactory_ReadFirmwareProperties_CSL3;
            }
            else if (line.StartsWith("Version:", StringComparison.Ordinal))
            {
                FirmwareVersion = line.Substring("Version:".Length).Trim();
            }
            else if (line.StartsWith("ProductCodes:", StringComparison.Ordinal))
            {
                AddNumbers(line.Substring("ProductCodes:".Length), ProductCodes);
            }
            else if (line.StartsWith("HwGroups:", StringComparison.Ordinal))
            {
                AddNumbers(line.Substring("HwGroups:".Length), HwGroups);
            }
        }
    }

    private static void AddNumbers(string text, List<uint> numbers)
    {
        foreach (string item in text.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            bool hex = item.StartsWith("0x", StringComparison.OrdinalIgnoreCase);
            if (uint.TryParse(hex ? item.Substring(2) : item, hex ? NumberStyles.HexNumber : NumberStyles.None, CultureInfo.InvariantCulture, out uint number))
            {
                numbers.Add(number);
            }
        }
    }
}
