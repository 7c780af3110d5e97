using lanbenia.pnds.model.od;
using lanbenia.services.nanolib.service.iface;

namespace lanbenia.pnds.tests.nanolib;

// The PDO mapping job (UCPdoMappingViewModel → PdoMappingService) through the bus adapter: the
// service needs a project tree and CommService's system device, which load WPF types, so its
// writes and reads are made here in its order.
[Collection("nanolib")]
public class PdoMappingTests
{
    [Fact]
    public void ATransmitPdoWrittenAsPdoMappingServiceWritesItIsReadBack()
    {
        BusAdapterTests.WithConnectedDevice(BusType.CAN_BUS, (adapter, handle) =>
        {
            // Transmit PDO 2: communication 0x1801, mapping 0x1A01; its COB-ID as CiA 301 predefines it (node id 1).
            ushort communication = (ushort)(OdAddress.TransmitPDO1CommunicationParameter_x1800_x00.Index + 1), mapping = (ushort)(communication + 0x200);
            long cobId = adapter.ReadObject(handle, communication, 1);
            Assert.Equal(0x281, cobId);
            long[] entries = [0x60410010, 0x60640020]; // status word, position actual value (IIIISSLL)

            // PdoMappingService.Write: not valid (bit 31), count 0, entries, count, parameters, COB-ID.
            adapter.WriteObject(handle, communication, 1, cobId | 0x80000000, 32);
            adapter.WriteObject(handle, mapping, 0, 0, 8);
            for (int k = 0; k < entries.Length; k++)
                adapter.WriteObject(handle, mapping, (byte)(k + 1), entries[k], 32);
            adapter.WriteObject(handle, mapping, 0, entries.Length, 8);
            adapter.WriteObject(handle, communication, 2, 1, 8);   // transmission type: every SYNC
            adapter.WriteObject(handle, communication, 3, 10, 16); // inhibit time
            adapter.WriteObject(handle, communication, 6, 2, 8);   // SYNC start value
            adapter.WriteObject(handle, communication, 5, 100, 16); // event timer
            adapter.WriteObject(handle, communication, 1, cobId, 32);

            // PdoMappingService.Read's reads.
            Assert.Equal(new long[] { cobId, 1, 10, 2, 100 }, new byte[] { 1, 2, 3, 6, 5 }.Select(sub => adapter.ReadObject(handle, communication, sub)));
            long count = adapter.ReadObject(handle, mapping, 0);
            Assert.Equal(entries, Enumerable.Range(1, (int)count).Select(k => adapter.ReadObject(handle, mapping, (byte)k)));
        });
    }
}
