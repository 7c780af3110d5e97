namespace lanbenia.pnds.model.persistance.tree.communication
{
    /// <summary>
    /// Represents the data entry of a EthernetSettings module.
    /// </summary>
    [System.Serializable]
    public class EthernetSettingsDataEntryDataItem : DataItem
    {
        /// <summary>
        /// This type adds nothing to DataItem but gives the entry its own serialized type.
        /// </summary>
        public EthernetSettingsDataEntryDataItem()
        {
        }
    }
}
