/*
 * Declares an empty class with no members, so its instances carry no data.
 */
namespace lanbenia.pnds.viewmodel.modules.nanoj;

public class NanoJSaveAllFilesMessage
{
}
