using lanbenia.pnds.service.tree.interfaces;
using lanbenia.services.nanolib.service.iface;
using System;
using System.Globalization;

namespace lanbenia.pnds.service.comm
{
    /// <summary>
    /// A device found by a bus scan: its device id on the bus, its secondary id (a MAC address on
    /// Ethernet buses, else empty), the bus type and the description the device gave.
    /// </summary>
    public class ScannedDeviceBusId : IDeviceBusId
    {
        public ScannedDeviceBusId(uint deviceId, string secondaryBusId, BusType busType, string description)
        {
            BusId = deviceId.ToString(CultureInfo.InvariantCulture);
            SecondaryBusId = secondaryBusId;
            BusType = busType;
            Description = description;
        }

        public string BusId { get; }

        public string Description { get; }

        public BusType BusType { get; }

        public string SecondaryBusId { get; }

        public bool Equals(IDeviceBusId other) =>
            other != null && BusId == other.BusId && SecondaryBusId == other.SecondaryBusId && BusType == other.BusType;

        public override bool Equals(object obj) => obj is IDeviceBusId other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(BusId, SecondaryBusId, BusType);

        public override string ToString() => string.IsNullOrEmpty(Description) ? BusId : $"{BusId} {Description}";
    }
}
