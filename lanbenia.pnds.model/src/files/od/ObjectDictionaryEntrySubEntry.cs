/*
 * Mirrors one subEntry element of an object dictionary entry for XmlSerializer. Subindex is an XML
 * attribute and every other value is a child element. Access, PdoMapping, ValidValues and Subindex
 * stay raw strings for callers to interpret.
 */
namespace lanbenia.pnds.model.files.od
{
    public class ObjectDictionaryEntrySubEntry
    {
        private string _nameField;

        private string _dataTypeField;

        private string _accessField;

        private string _pdoMappingField;

        /// <summary>
        /// BitLength is a byte, so non-numeric text or values outside 0 to 255 fail
        /// deserialization.
        /// </summary>
        private byte _bitLengthField;

        /// <summary>
        /// Valid values are kept as written; nothing here checks any value against them.
        /// </summary>
        private string _validValuesField;

        private string _subindexField;

        /// <summary>
        /// Unit and DefaultValue start as empty strings, so a sub entry without those elements
        /// yields "" instead of null. The other string fields stay null when their elements are
        /// missing.
        /// </summary>
        private string _unitField = string.Empty;
        private string _defaultValue = string.Empty;

        [System.Xml.Serialization.XmlElement("name")]
        public string Name
        {
            get => _nameField;
            set => _nameField = value;
        }

        [System.Xml.Serialization.XmlElement("dataType")]
        public string DataType
        {
            get => _dataTypeField;
            set => _dataTypeField = value;
        }

        [System.Xml.Serialization.XmlElement("access")]
        public string Access
        {
            get => _accessField;
            set => _accessField = value;
        }

        [System.Xml.Serialization.XmlElement("pdoMapping")]
        public string PdoMapping
        {
            get => _pdoMappingField;
            set => _pdoMappingField = value;
        }

        [System.Xml.Serialization.XmlElement("bitLength")]
        public byte BitLength
        {
            get => _bitLengthField;
            set => _bitLengthField = value;
        }

        [System.Xml.Serialization.XmlElement("validValues")]
        public string ValidValues
        {
            get => _validValuesField;
            set => _validValuesField = value;
        }

        [System.Xml.Serialization.XmlAttribute("subindex")]
        public string Subindex
        {
            get => _subindexField;
            set => _subindexField = value;
        }

        [System.Xml.Serialization.XmlElement("unit")]
        public string Unit
        {
            get => _unitField;
            set => _unitField = value;
        }

        [System.Xml.Serialization.XmlElement("defaultValue")]
        public string DefaultValue
        {
            get => _defaultValue;
            set => _defaultValue = value;
        }
    }
}
