/*
 * Persists a NanoJ module entry as blob entries for project files, settings and an offline linker,
 * plus the ID of the selected settings; it also implements INanoJComplexParameterDataItem.
 */
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance.tree.data;
using System.Xml.Serialization;

namespace lanbenia.pnds.model.persistance.tree.complex
{
    [System.Serializable]
    public class NanoJComplexParameterDataItem
        : ModuleEntryDataItem, INanoJComplexParameterDataItem
    {
        /// <summary>
        /// Initializes a new instance of <see cref="NanoJComplexParameterDataItem" />.
        /// </summary>
        public NanoJComplexParameterDataItem()
        {
            // Runs for every instance, including ones XmlSerializer creates, so each starts typed
            // as a NanoJ entry before deserialized values are applied.
            this.Type = ModuleEntryType.NanoJ;
        }

        /// <inheritdoc/>
        [XmlElement()]
        public BlobDataEntryDataItem NanoJProjectFilesData { get; set; }

        /// <inheritdoc/>
        public BlobDataEntryDataItem NanoJSettingsData { get; set; }

        /// <inheritdoc/>
        public BlobDataEntryDataItem NanoJOfflineLinker { get; set; }

        /// <inheritdoc/>
        public byte SelectedNanoJSettingsID { get; set; }
    }
}
