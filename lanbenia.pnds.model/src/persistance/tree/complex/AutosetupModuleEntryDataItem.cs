/*
 * Marks an autosetup module entry; it adds no fields to ModuleEntryDataItem.
 */
namespace lanbenia.pnds.model.persistance.tree.complex
{
    [System.Serializable]
    public class AutosetupModuleEntryDataItem : ModuleEntryDataItem
    {
    }
}
