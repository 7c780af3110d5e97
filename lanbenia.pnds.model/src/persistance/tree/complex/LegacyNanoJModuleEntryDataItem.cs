/*
 * Persists a legacy NanoJ project: its development, publish and validation flags, its name,
 * version, folder and status, plus blob entries for source code, binary and configurations.
 */
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance.tree.data;
using System.Xml.Serialization;

namespace lanbenia.pnds.model.persistance.tree.complex
{
    /// <summary>
    /// Legacy NanoJ module entry data item.
    /// </summary>
    [System.Serializable]
    public class LegacyNanoJModuleEntryDataItem : ModuleEntryDataItem
    {
        [XmlElement()]
        public bool IsInDeveloping { get; set; }
        [XmlElement()]
        public bool IsPublished { get; set; }
        [XmlElement()]
        public bool IsValidated { get; set; }
        [XmlElement()]
        public string ProjectName { get; set; }
        /// <summary>
        /// The XML element name differs from the property name; changing this string would stop
        /// ProjectVersion loading from files that use the current element name.
        /// </summary>
        [XmlElement("ProjecVersion")]  // alter für Importfähigkeit
        public string ProjectVersion { get; set; }
        [XmlElement()]
        public string ProjectFolder { get; set; }
        [XmlElement()]
        public NanoJProjectStatusEnum NanoJProjectStatus { get; set; }
        [XmlElement()]
        public BlobDataEntryDataItem SourceCodeDataEntry { get; set; }
        [XmlElement()]
        public BlobDataEntryDataItem BinaryDataEntry { get; set; }
        [XmlElement()]
        public BlobDataEntryDataItem ConfigurationsDataEntry { get; set; }
        [XmlElement()]
        public bool IsSettingsSectionVisible { get; set; }
    }
}
