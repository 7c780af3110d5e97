using System;
using System.Xml.Serialization;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance.tree.data;

namespace lanbenia.pnds.model.persistance.tree.complex
{
    /// <summary>
    /// Represents a module entry that is dediacted to the nanoJ programming language
    /// </summary>
    [Serializable]
    public class NanoJModuleEntryDataItem : ModuleEntryDataItem
    {
        /// <summary>
        /// Is the nanoJ project in development?
        /// </summary>
        [XmlElement]
        public bool IsInDeveloping { get; set; }

        /// <summary>
        /// Is the nanoJ project published?
        /// </summary>
        [XmlElement]
        public bool IsPublished { get; set; }

        /// <summary>
        /// Is the nanoJ project validated?
        /// </summary>
        [XmlElement]
        public bool IsValidated { get; set; }

        /// <summary>
        /// The name of the nanoJ project.
        /// </summary>
        [XmlElement]
        public string ProjectName { get; set; }

        /// <summary>
        /// The version of the nanoJ project.
        /// </summary>
        [XmlElement("ProjecVersion")]
        public string ProjectVersion { get; set; }

        /// <summary>
        /// The folder of the nanoJ project.
        /// </summary>
        [XmlElement]
        public string ProjectFolder { get; set; }

        /// <summary>
        /// The <see cref="NanoJProjectStatusEnum"/> of the nanoJ project. 
        /// </summary>
        [XmlElement]
        public NanoJProjectStatusEnum NanoJProjectStatus { get; set; }

        /// <summary>
        /// The source code of the nanoJ project.
        /// </summary>
        [XmlElement]
        public BlobDataEntryDataItem SourceCodeDataEntry { get; set; }

        /// <summary>
        /// The binary of the nanoJ project.
        /// </summary>
        [XmlElement]
        public BlobDataEntryDataItem BinaryDataEntry { get; set; }

        /// <summary>
        /// The configuration of the nanoJ project.
        /// </summary>
        [XmlElement]
        public BlobDataEntryDataItem ConfigurationsDataEntry { get; set; }

        /// <summary>
        /// Persisted as an XML element named after the property, so renaming the property changes
        /// the stored element name and values saved under the old name load as false. The element
        /// name "ProjecVersion" on ProjectVersion above is likewise the on-disk name, so correcting
        /// its spelling would stop existing files from supplying the version. This flag is stored
        /// alongside the project data but takes no part in the development, validated or published
        /// state.
        /// </summary>
        [XmlElement]
        public bool IsSettingsSectionVisible { get; set; }
    }
}
