/*
 * Mirrors one object dictionary entry element for XmlSerializer. Most values are child elements,
 * while index and private are XML attributes of the entry. Values such as Index, DataType and
 * ObjectCode stay strings, so any parsing happens in callers. The string fields have no initial
 * value, so a missing element leaves its property null.
 */
namespace lanbenia.pnds.model.files.od
{
    public class ObjectDictionaryEntry
    {
        private string _nameField;

        private string _dataTypeField;

        /// <summary>
        /// MaxSubIndex is a byte, so XmlSerializer rejects non-numeric text or values outside 0 to
        /// 255, and the whole load fails.
        /// </summary>
        private byte _maxSubIndexField;

        private string _objectCodeField;

        private string _descriptionField;

        private string _firmwareVersionField;

        private string _changeLogField;

        private string _saveableField;

        private ObjectDictionaryEntrySubEntry[] _subEntryField;

        private string _indexField;

        /// <summary>
        /// Private accepts the XML boolean forms true, false, 1 and 0; a missing attribute leaves
        /// it false.
        /// </summary>
        private bool _privateField;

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

        [System.Xml.Serialization.XmlElement("maxSubIndex")]
        public byte MaxSubIndex
        {
            get => _maxSubIndexField;
            set => _maxSubIndexField = value;
        }

        [System.Xml.Serialization.XmlElement("objectCode")]
        public string ObjectCode
        {
            get => _objectCodeField;
            set => _objectCodeField = value;
        }

        [System.Xml.Serialization.XmlElement("description")]
        public string Description
        {
            get => _descriptionField;
            set => _descriptionField = value;
        }

        [System.Xml.Serialization.XmlElement("firmwareVersion")]
        public string FirmwareVersion
        {
            get => _firmwareVersionField;
            set => _firmwareVersionField = value;
        }

        [System.Xml.Serialization.XmlElement("changeLog")]
        public string ChangeLog
        {
            get => _changeLogField;
            set => _changeLogField = value;
        }

        [System.Xml.Serialization.XmlElement("saveable")]
        public string Saveable
        {
            get => _saveableField;
            set => _saveableField = value;
        }

        /// <summary>
        /// XmlElement on the array means the items have no outer wrapper element. Each subEntry
        /// child of the entry becomes one array item, in document order.
        /// </summary>
        [System.Xml.Serialization.XmlElement("subEntry")]
        public ObjectDictionaryEntrySubEntry[] SubEntry
        {
            get => _subEntryField;
            set => _subEntryField = value;
        }

        [System.Xml.Serialization.XmlAttribute("index")]
        public string Index
        {
            get => _indexField;
            set => _indexField = value;
        }

        [System.Xml.Serialization.XmlAttribute("private")]
        public bool Private
        {
            get => _privateField;
            set => _privateField = value;
        }
    }
}
