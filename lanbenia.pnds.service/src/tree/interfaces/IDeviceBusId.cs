/*
 * Identifies a device by bus type, main and secondary bus ids and description, with equality
 * comparison.
 */
using lanbenia.services.nanolib.service.iface;
using System;

namespace lanbenia.pnds.service.tree.interfaces;

public interface IDeviceBusId : IEquatable<IDeviceBusId>
{
    string BusId { get; }

    string Description { get; }

    BusType BusType { get; }

    string SecondaryBusId { get; }
}
