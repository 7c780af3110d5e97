/*
 * Exposes a device's bus address, stored in a shared DeviceDescriptor, under keys chosen by the
 * bus type currently selected in the IBusTypeProvider. The main and secondary IDs are not cached:
 * every read and write looks up the key from DeviceDescriptorBusIdKeys, so changing the selected
 * bus type switches which descriptor entries are seen. Setters and Assign throw while the system
 * device reports any connection. Validation and conversion to uint read the text per bus type: an
 * IPv4 address plus MAC for EtherCAT, Modbus TCP and Profinet, a decimal node ID for CAN and
 * Modbus RTU, and "H<hub>.P<port>" for USB.
 */
using lanbenia.pnds.service.comm;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.services.nanolib.service.iface;
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace lanbenia.pnds.service.tree
{
    /// <summary>
    /// Die PnDSystem-Komponente benötigt einen Zugriff auf eine Instanz, die die BusId für das ausgewählte Gerät
    /// enthält. Diese Klasse stellt diese im PnDSystem zu benutzende BusId zur Verfügung.
    /// </summary>
    public sealed class SystemDeviceBusId : ISystemDeviceBusId
    {
        /// <summary>
        /// Read on every access, so BusType always reflects the provider's current selection.
        /// </summary>
        private readonly IBusTypeProvider busTypeProvider;
        /// <summary>
        /// Holds the ID texts; this class writes into it directly through its indexer.
        /// </summary>
        private readonly DeviceDescriptor deviceDescriptor;
        private readonly ISystemDevice systemDevice;

        public SystemDeviceBusId(IBusTypeProvider busTypeProvider, DeviceDescriptor deviceDescriptor, ISystemDevice systemDevice)
        {
            this.busTypeProvider = busTypeProvider;
            this.deviceDescriptor = deviceDescriptor;
            this.systemDevice = systemDevice;

            this.Description = string.Empty;
        }

        /// <summary>
        /// Proprty <see cref="ISystemDeviceBusId.Description"/>.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Bus type.
        /// </summary>
        public BusType BusType => this.busTypeProvider.SelectedBusType;

        /// <summary>
        /// Bus ID.
        /// </summary>
        public string BusId
        {
            get
            {
                // The key depends on the selected bus type, so switching type reads a different
                // entry.
                string deviceDescriptorKey = DeviceDescriptorBusIdKeys.GetKey(this.BusType);

                int index = this.deviceDescriptor.IndexOf(deviceDescriptorKey);

                // A missing key yields the localized "not specified" text, so callers never
                // receive null from here.
                if (index < 0)
                {
                    return lanbenia.pnds.core.Properties.Resources.common_Not_specified;
                }

                return this.deviceDescriptor[index].Value;
            }

            set
            {
                // The ID cannot be changed while any connection is open; the attempt throws
                // InvalidOperationException.
                if (this.systemDevice.IsConnectedAny)
                {
                    throw new InvalidOperationException(Properties.Resources.SystemDeviceBusId_BusId_Bus_Id_can_not_be_changed__if_System_Device_is_connected_);
                }

                string deviceDescriptorKey = DeviceDescriptorBusIdKeys.GetKey(this.BusType);

                // Writes under the key for the selected bus type and raises PropertyChanged for
                // BusId only.
                this.deviceDescriptor[deviceDescriptorKey] = value;
                OnPropertyChanged(nameof(this.BusId));
            }
        }

        public string SecondaryBusId
        {
            get
            {
                string deviceDescriptorKey = DeviceDescriptorBusIdKeys.Secondary.GetKey(this.BusType);

                int index = this.deviceDescriptor.IndexOf(deviceDescriptorKey);

                if (index < 0)
                {
                    return lanbenia.pnds.core.Properties.Resources.common_Not_specified;
                }

                return this.deviceDescriptor[index].Value;
            }

            set
            {
                if (this.systemDevice.IsConnectedAny)
                {
                    throw new InvalidOperationException(Properties.Resources.SystemDeviceBusId_BusId_Bus_Id_can_not_be_changed__if_System_Device_is_connected_);
                }

                // Null is ignored with no write and no event; other text is trimmed and
                // upper-cased, so " 00-1a-2b-3c-4d-5e " is stored as "00-1A-2B-3C-4D-5E".
                if (value != null)
                {
                    string trimmedValue = value.Trim().ToUpper();
                    string deviceDescriptorKey = DeviceDescriptorBusIdKeys.Secondary.GetKey(this.BusType);

                    this.deviceDescriptor[deviceDescriptorKey] = trimmedValue;
                    OnPropertyChanged(nameof(this.SecondaryBusId));
                }
            }
        }

        /// <summary>
        /// Check if the bus id is valid.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (this.BusType == BusType.UNKNOWN)
                {
                    return false;
                }

                // Ethernet-based buses need both a valid IPv4 address and a valid MAC address.
                if (this.BusType == BusType.ETHERCAT ||
                    this.BusType == BusType.MODBUS_TCP ||
                    this.BusType == BusType.PROFINET)
                {
                    return this.IsValidMainAddress &&
                           this.IsValidSecondaryAddress;
                }

                return this.IsValidMainAddress;
            }
        }

        /// <summary>
        /// Check if the main bus address is valid.
        /// </summary>
        public bool IsValidMainAddress
        {
            get
            {
                if (this.BusType == BusType.UNKNOWN)
                {
                    return false;
                }

                if (this.BusType == BusType.ETHERCAT ||
                    this.BusType == BusType.MODBUS_TCP ||
                    this.BusType == BusType.PROFINET)
                {
                    // Only IPv4 is accepted; an IPv6 address parses but fails the address-family
                    // check.
                    return IPAddress.TryParse(this.BusId, out IPAddress ipAddress) &&
                           ipAddress.AddressFamily == AddressFamily.InterNetwork;
                }

                uint id = 0;

                if (this.BusType == BusType.USB)
                {
                    // USB IDs are packed by ParseUsbLocation, so "H1.P3" becomes (3 << 16) | 1 =
                    // 196609 before the range check.
                    if (!ParseUsbLocation(this.BusId, out id))
                    {
                        return false;
                    }
                }
                else if (!uint.TryParse(this.BusId, out id))
                {
                    return false;
                }

                switch (this.BusType)
                {
                    // Ranges are inclusive: CAN 1..127, RTU 1..253. Bus types not
                    // listed are invalid even when the ID parses.
                    case BusType.CAN_BUS:
                        return id >= 1 && id <= 127;

                    case BusType.MODBUS_RTU:
                        return id >= 1 && id <= 253;

                    case BusType.USB:
                        // "H0.P0" packs to 0 and is rejected, while "H0.P1" packs to 65536 and
                        // passes.
                        return id >= 1;

                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Check if the secondary bus address is valid.
        /// </summary>
        public bool IsValidSecondaryAddress
        {
            get
            {
                if (this.BusType == BusType.ETHERCAT ||
                    this.BusType == BusType.MODBUS_TCP ||
                    this.BusType == BusType.PROFINET)
                {
                    bool valid = true;

                    // Null or empty text skips this block and falls through to false, so the MAC
                    // address is required.
                    if (!string.IsNullOrEmpty(this.SecondaryBusId))
                    {
                        try
                        {
                            // Wenn ein falscher String als MAC-Adresse angegeben wird, wird eine FormatException geworfen. Dies abfangen
                            if (System.Net.NetworkInformation.PhysicalAddress.Parse(SecondaryBusId).GetAddressBytes().Length != 6)
                            {
                                // An address that parses but does not have six bytes is rejected
                                // through the same catch path as a parse failure.
                                throw new FormatException(Properties.Resources.BusAddressConverter_MacAddressToString_Invalid_MAC_address_length);
                            }
                        }
                        catch { valid = false; }
                        return valid;
                    }
                }

                // Every non-Ethernet bus type also ends here, though IsValid only consults this
                // property for Ethernet bus types.
                return false;
            }
        }

        /// <summary>
        /// Compares the current text values and bus type, all of which are derived from the
        /// provider's selection at call time.
        /// </summary>
        public bool Equals(IDeviceBusId other)
        {
            return this.BusId == other.BusId &&
                   this.SecondaryBusId == other.SecondaryBusId &&
                   this.BusType == other.BusType;
        }

        /// <summary>
        /// Keys come from newId.BusType rather than this instance's selected type, so the copied
        /// values show through BusId only when the provider selects that type; no PropertyChanged
        /// is raised.
        /// </summary>
        public void Assign(IDeviceBusId newId)
        {
            if (this.systemDevice.IsConnectedAny)
            {
                throw new InvalidOperationException(Properties.Resources.SystemDeviceBusId_BusId_Bus_Id_can_not_be_changed__if_System_Device_is_connected_);
            }

            this.Description = newId.Description;

            string deviceDescriptorKey = DeviceDescriptorBusIdKeys.GetKey(newId.BusType);

            this.deviceDescriptor[deviceDescriptorKey] = newId.BusId;

            deviceDescriptorKey = DeviceDescriptorBusIdKeys.Secondary.GetKey(newId.BusType);

            this.deviceDescriptor[deviceDescriptorKey] = newId.SecondaryBusId;
        }

        public bool GetAsUInt(out uint busid)
        {
            busid = 0;

            if (this.BusType == BusType.UNKNOWN)
            {
                return false;
            }

            if (this.BusType == BusType.ETHERCAT ||
                this.BusType == BusType.MODBUS_TCP ||
                this.BusType == BusType.PROFINET)
            {
                bool success = false;

                try
                {
                    // Any exception from the IP conversion is turned into a false result.
                    busid = BusAddressConverter.IpStringToUint(this.BusId);
                    success = true;
                }
                catch
                {
                    success = false;
                }
                return success;
            }

            if (this.BusType == BusType.USB)
            {
                // USB IDs are returned in packed form, port in the upper 16 bits and hub in the
                // lower.
                return ParseUsbLocation(this.BusId, out busid);
            }
            if (!uint.TryParse(this.BusId, out uint temporaryBusid))
            {
                return false;
            }

            busid = temporaryBusid;
            return true;
        }

        /// <summary>
        /// Bus-ID:
        /// USB-Position im Format "H[Hub].P[Port]" (dezimal).
        ///
        /// Serialisierung: (in den oberen 16 Bit des BusIDs wird der Port abgelegt, und in den unteren der Hub)
        /// [Port][Hub]
        /// </summary>
        private static bool ParseUsbLocation(string location, out uint busId)
        {
            busId = 0;

            // Null location makes Split throw, and the empty catch turns that into false.
            try
            {
                // Parts after the second are ignored, so "H1.P2.X" parses as hub 1, port 2.
                string[] splitResult = location.Split('.');
                if (splitResult.Length < 2)
                {
                    return false;
                }

                // Every uppercase 'H' or 'P' is removed, so the prefixes are optional ("1.2"
                // works), but lowercase "h1" fails TryParse.
                string strHub = splitResult[0].Trim().Replace("H", string.Empty);
                string strPort = splitResult[1].Trim().Replace("P", string.Empty);

                if (!uint.TryParse(strHub, out uint usbHubLocation))
                {
                    return false;
                }

                if (!uint.TryParse(strPort, out uint usbPortLocation))
                {
                    return false;
                }

                // "H2.P5" gives (5 << 16) | 2 = 327682; the hub is masked to 16 bits, and port
                // bits above 16 are shifted out.
                busId = (usbPortLocation << 16) | (usbHubLocation & 0xFFFF);
                return true;
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Raised only by the BusId and SecondaryBusId setters.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = "") =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
