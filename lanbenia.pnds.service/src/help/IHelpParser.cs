/*
 * Help parser with settable element, attribute and value, plus ParseHelp.
 */
namespace lanbenia.pnds.service.help;

public interface IHelpParser
{
    string ParsedElement { get; set; }
    string ParsedAttribute { get; set; }
    string ParsedValue { get; set; }
    void ParseHelp();
}
