/*
 * Holds a data entry's Ethernet settings (a static IP flag, the IP address, the subnet mask and
 * the gateway) as XML elements, with addresses kept as plain strings. Besides the parameterless
 * constructor, it can be built from any DataEntryBaseItem by copying that item's shared metadata.
 */
using lanbenia.pnds.model.persistance.tree.data;
using System.Xml.Serialization;

namespace lanbenia.pnds.model.persistance.tree.communication
{
    public class EthernetSettingsDataItem : DataEntryBaseItem
    {
        /// <summary>
        /// Default constructor for serialization purposes.
        /// </summary>
        public EthernetSettingsDataItem()
        {
        }

        /// <summary>
        /// Copies only the base-class metadata from item, so StaticIp stays false and Ip,
        /// SubnetMask and Gateway stay null until they are set separately; a null item fails on the
        /// first property read.
        /// </summary>
        public EthernetSettingsDataItem(DataEntryBaseItem item)
        {
            this.Access = item.Access;
            this.Unit = item.Unit;
            this.ValueType = item.ValueType;
            this.DataEntryType = item.DataEntryType;
            this.ID = item.ID;
            this.OwnerID = item.OwnerID;
            this.Name = item.Name;
            this.PositionNo = item.PositionNo;
            this.IsEditable = item.IsEditable;
            this.IsVisible = item.IsVisible;
            this.Accessibility = item.Accessibility;
            this.Editability = item.Editability;
            this.ObjectVersion = item.ObjectVersion;
        }

        /// <summary>
        /// StaticIp
        /// </summary>
        [XmlElement("StaticIP")]
        public bool StaticIp { get; set; }

        /// <summary>
        /// Ip
        /// </summary>
        [XmlElement("IP")]
        public string Ip { get; set; }

        /// <summary>
        /// Subnet mask
        /// </summary>
        [XmlElement]
        public string SubnetMask { get; set; }

        /// <summary>
        /// Gateway
        /// </summary>
        [XmlElement]
        public string Gateway { get; set; }
    }
}
