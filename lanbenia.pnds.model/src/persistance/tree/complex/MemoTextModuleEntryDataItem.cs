namespace lanbenia.pnds.model.persistance.tree.complex
{
    /// <summary>
    /// Memo text module entry data item.
    /// </summary>
    [System.Serializable]
    public class MemoTextModuleEntryDataItem : ModuleEntryDataItem
    {
    }
}
