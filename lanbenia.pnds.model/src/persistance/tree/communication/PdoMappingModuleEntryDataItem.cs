/*
 * Stores a PDO mapping module's receive and transmit PDO lists and a safe-value flag.
 */
using lanbenia.pnds.model.persistance.tree.data;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace lanbenia.pnds.model.persistance.tree.communication
{
    [System.Serializable]
    public class PdoMappingModuleEntryDataItem : ModuleEntryDataItem
    {
        /// <summary>
        /// XmlElement on a list writes each item as a sibling RxPdos element with no wrapper;
        /// TxPdos below works the same way.
        /// </summary>
        [XmlElement()]
        public List<PdoSettingsDataItem> RxPdos
        {
            get; set;
        }

        [XmlElement()]
        public List<PdoSettingsDataItem> TxPdos
        {
            get; set;
        }

        [XmlElement()]
        public bool IsSafeValue
        {
            get; set;
        }
    }
}
