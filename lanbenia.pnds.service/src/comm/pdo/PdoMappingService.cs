/*
 * Copies each PDO entry of a module to or from the device of the module's system. Position i of
 * the receive or transmit list maps to the objects at base plus i. Entries without a PDO or COB-ID
 * are skipped, but their positions still count, so later PDOs keep their object indices. Write and
 * Read touch the same sub-indices, with inhibit time and sync start only for transmit PDOs.
 */
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.tree.moduleentries;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace lanbenia.pnds.service.comm.pdo;

/// <summary>
/// Writes and reads a module's PDO settings on its system's device, by the CANopen objects:
/// receive PDO n at 0x1400+n (communication) and 0x1600+n (mapping), transmit PDO n at 0x1800+n and
/// 0x1A00+n. A mapping entry holds index, sub-index and bit length (IIIISSLL).
/// </summary>
public class PdoMappingService : IPdoMappingService
{
    /// <summary>
    /// Bit 31 of the COB-ID; while it is set, the PDO counts as not valid.
    /// </summary>
    private const uint NotValidBit = 0x80000000;

    public void WritePdoSettings(PdoMappingModuleEntry pdoMappingModuleEntry)
    {
        ISystemDevice device = DeviceOf(pdoMappingModuleEntry);
        for (int i = 0; i < pdoMappingModuleEntry.RxPdos.Count; i++)
        {
            Write(device, (ushort)(0x1400 + i), (ushort)(0x1600 + i), pdoMappingModuleEntry.RxPdos[i]);
        }

        for (int i = 0; i < pdoMappingModuleEntry.TxPdos.Count; i++)
        {
            Write(device, (ushort)(0x1800 + i), (ushort)(0x1A00 + i), pdoMappingModuleEntry.TxPdos[i]);
        }
    }

    public void ReadPdoSettings(PdoMappingModuleEntry moduleEntry)
    {
        ISystemDevice device = DeviceOf(moduleEntry);
        for (int i = 0; i < moduleEntry.RxPdos.Count; i++)
        {
            Read(device, (ushort)(0x1400 + i), (ushort)(0x1600 + i), moduleEntry.RxPdos[i]);
        }

        for (int i = 0; i < moduleEntry.TxPdos.Count; i++)
        {
            Read(device, (ushort)(0x1800 + i), (ushort)(0x1A00 + i), moduleEntry.TxPdos[i]);
        }
    }

    /// <summary>
    /// Throws when the module has no system or that system has no device. This happens before any
    /// object is written or read.
    /// </summary>
    private static ISystemDevice DeviceOf(PdoMappingModuleEntry moduleEntry) =>
        moduleEntry.GetPnDSystem()?.SystemDevice ?? throw new InvalidOperationException("The module's system has no device.");

    /// <summary>
    /// The PDO is switched off while its mapping changes (count 0, entries, count), then its
    /// parameters and its COB-ID, with its valid bit, are written.
    /// </summary>
    private static void Write(ISystemDevice device, ushort communication, ushort mapping, PdoSettingsDataEntry pdo)
    {
        if (pdo?.CobID == null)
        {
            return;
        }

        device.WriteObject(communication, 1, pdo.CobID.Value | NotValidBit);
        device.WriteObject(mapping, 0, 0);
        var mapped = pdo.MappedObjects?.ToList() ?? new();
        for (int k = 0; k < mapped.Count; k++)
        {
            // Packs index, sub-index and length into one value, e.g. index 0x6040, sub-index 0 and
            // 16 bits give 0x60400010; the length is cut to its low byte.
            device.WriteObject(mapping, (byte)(k + 1), ((long)mapped[k].Index << 16) | ((long)mapped[k].SubIndex << 8) | (byte)mapped[k].ObjectLength);
        }

        // The count is written only after all entries, so the mapping becomes active once it is
        // complete.
        device.WriteObject(mapping, 0, mapped.Count);
        device.WriteObject(communication, 2, pdo.TransmissionType);
        if (!pdo.IsRx)
        {
            device.WriteObject(communication, 3, pdo.InhibitTime);
            device.WriteObject(communication, 6, pdo.SyncStartValue);
        }

        device.WriteObject(communication, 5, pdo.EventTimer);
        // The stored COB-ID is written last and unchanged, which gives the valid bit back the
        // state the entry holds.
        device.WriteObject(communication, 1, pdo.CobID.Value);
    }

    private static void Read(ISystemDevice device, ushort communication, ushort mapping, PdoSettingsDataEntry pdo)
    {
        if (pdo?.CobID == null)
        {
            return;
        }

        pdo.CobID.Value = (uint)device.ReadObject(communication, 1);
        pdo.TransmissionType = (byte)device.ReadObject(communication, 2);
        if (!pdo.IsRx)
        {
            pdo.InhibitTime = (ushort)device.ReadObject(communication, 3);
            pdo.SyncStartValue = (byte)device.ReadObject(communication, 6);
        }

        pdo.EventTimer = (ushort)device.ReadObject(communication, 5);
        var mapped = new ObservableCollection<CanAddress>();
        // Sub-index 0 holds how many entries follow; zero leaves the mapping empty.
        long count = device.ReadObject(mapping, 0);
        for (int k = 1; k <= count; k++)
        {
            long entry = device.ReadObject(mapping, (byte)k);
            // Decodes the packed entry: bits 16-31 are the index, bits 8-15 the sub-index and bits
            // 0-7 the length.
            mapped.Add(new CanAddress
            {
                Index = (ushort)(entry >> 16),
                SubIndex = (byte)(entry >> 8),
                ObjectLength = (byte)entry,
                Accessable = true,
            });
        }

        // The entry's existing collection is cleared and refilled, not replaced, and this happens
        // only after every device read has succeeded.
        pdo.MappedObjects.Clear();
        foreach (CanAddress address in mapped)
        {
            pdo.MappedObjects.Add(address);
        }
    }
}
