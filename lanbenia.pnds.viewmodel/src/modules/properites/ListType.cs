/*
 * List display styles: none, default or colored.
 */
namespace lanbenia.pnds.viewmodel.modules.properites;

public enum ListType
{
    None,
    Default,
    Colored,
}
