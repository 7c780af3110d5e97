/*
 * Checks that bus address entries written into a DeviceDescriptor, keyed through
 * DeviceDescriptorBusIdKeys, come back unchanged after the descriptor's data item goes through
 * JSON and is loaded into a new descriptor through its DataObject setter.
 */
using System.Text.Json;
using lanbenia.pnds.model.persistance.shared;
using lanbenia.pnds.service.tree;
using lanbenia.services.nanolib.service.iface;

namespace lanbenia.pnds.tests.tree;

public class DeviceDescriptorTests
{
    [Fact]
    public void BusAddressesSurviveTheSavedDescriptor()
    {
        var descriptor = new DeviceDescriptor();
        descriptor[DeviceDescriptorBusIdKeys.GetKey(BusType.CAN_BUS)] = "5";
        descriptor[DeviceDescriptorBusIdKeys.GetKey(BusType.RESTFUL)] = "127.0.0.1";
        descriptor[DeviceDescriptorBusIdKeys.Secondary.GetKey(BusType.MODBUS_TCP)] = "00:11:22:33:44:55";
        descriptor[DeviceDescriptorBusIdKeys.GetKey(BusType.CAN_BUS)] = "6"; // a key is stored once

        // Every IP bus shares one address key; a bus without a key gets none.
        Assert.Equal(DeviceDescriptorBusIdKeys.IpAddress, DeviceDescriptorBusIdKeys.GetKey(BusType.PROFINET));
        Assert.Equal("INVALID", DeviceDescriptorBusIdKeys.GetKey(BusType.UNKNOWN));
        Assert.Equal("INVALID", DeviceDescriptorBusIdKeys.Secondary.GetKey(BusType.CAN_BUS));

        // The cast makes DeviceDescriptorDataItem the type that System.Text.Json writes.
        var json = JsonSerializer.Serialize((DeviceDescriptorDataItem)descriptor.DataObject);
        var loaded = new DeviceDescriptor { DataObject = JsonSerializer.Deserialize<DeviceDescriptorDataItem>(json)! };

        // The count is three, not four: the second CAN_BUS write replaced "5" with "6", and the
        // secondary MODBUS_TCP key is a separate key from the shared IP key.
        Assert.Equal(3, loaded.Properties.Count);
        Assert.Equal("6", loaded[DeviceDescriptorBusIdKeys.CanOpenNodeId]);
        Assert.Equal("127.0.0.1", loaded[DeviceDescriptorBusIdKeys.IpAddress]);
        Assert.Equal("00:11:22:33:44:55", loaded[DeviceDescriptorBusIdKeys.Secondary.MacAddress]);
    }
}
