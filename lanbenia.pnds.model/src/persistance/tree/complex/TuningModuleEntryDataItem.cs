using lanbenia.pnds.model.persistance.tree.data;
using System.Xml.Serialization;

namespace lanbenia.pnds.model.persistance.tree.complex
{
    /// <summary>
    /// The value of a Tuning module's Xml node.
    /// </summary>
    [System.Serializable]
    public class TuningModuleEntryDataItem : ModuleEntryDataItem
    {
        /// <summary>
        /// Gets or sets a flag that indicates if the parameter set should be send automatically at certain times, e.g. before execution.
        /// </summary>
        public bool SendAutomatically { get; set; }

        /// <summary>
        /// Gets or sets the index of the parameter set that is used.
        /// </summary>
        public byte ParameterSetIndex { get; set; }

        /// <summary>
        /// Gets or sets the tuning parameters data.
        /// </summary>
        public BlobDataEntryDataItem TuningParametersData { get; set; }
    }
}
