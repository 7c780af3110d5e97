/*
 * Help parser addressed by a 16-bit OD index and 8-bit subindex.
 */
namespace lanbenia.pnds.service.help;

public interface IOdHelpParser : IHelpParser
{
    ushort Index { get; set; }
    byte SubIndex { get; set; }
}
