/*
 * An OD help parser extended with one bit and its labels.
 */
namespace lanbenia.pnds.service.help;

public interface IHelpBitParser : IOdHelpParser
{
    byte BitIndex { get; set; }
    string BitDescription { get; }
    string FalseBitLabel { get; }
    string TrueBitLabel { get; }
}
