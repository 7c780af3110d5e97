using lanbenia.pnds.model.persistance.tree.data;

namespace lanbenia.pnds.model.persistance.tree.complex
{
    /// <summary>
    /// Stored data of a NanoJ module entry.
    /// </summary>
    public interface INanoJComplexParameterDataItem
    {
        /// <summary>
        /// The NanoJ project files (source tree) as bytes.
        /// </summary>
        BlobDataEntryDataItem NanoJProjectFilesData { get; set; }

        /// <summary>
        /// The NanoJ application settings as bytes.
        /// </summary>
        BlobDataEntryDataItem NanoJSettingsData { get; set; }

        /// <summary>
        /// The offline linker information as bytes.
        /// </summary>
        BlobDataEntryDataItem NanoJOfflineLinker { get; set; }

        /// <summary>
        /// Index of the selected NanoJ settings.
        /// </summary>
        byte SelectedNanoJSettingsID { get; set; }
    }
}
