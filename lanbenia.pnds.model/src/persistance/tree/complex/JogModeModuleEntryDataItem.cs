/*
 * Persists a jog-mode module's settings: two target velocity data entries, acceleration,
 * deceleration, start and stop modes, and whether the additional settings section is expanded.
 */
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance.tree.data;
using System.Xml.Serialization;

namespace lanbenia.pnds.model.persistance.tree.complex
{
    [System.Serializable]
    public class JogModeModuleEntryDataItem : ModuleEntryDataItem
    {
        /// <summary>
        /// These two lack XmlElement yet still serialize under their property names, as any public
        /// read/write property does with XmlSerializer.
        /// </summary>
        public DataEntryItem<uint> TargetVelocity { get; set; }
        public DataEntryItem<uint> TargetVelocitySlow { get; set; }

        [XmlElement]
        public bool AdditionalSettingsExpanded { get; set; }
        [XmlElement()]
        public uint Acceleration { get; set; }
        [XmlElement()]
        public uint Deceleration { get; set; }
        [XmlElement()]
        public JogStartMode StartMode { get; set; }
        [XmlElement()]
        public JogStopMode StopMode { get; set; }
    }
}
