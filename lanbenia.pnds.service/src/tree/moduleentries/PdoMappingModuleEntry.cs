/*
 * Models a PDO settings entry with eight receive and eight transmit PdoSettingsDataEntry slots.
 * CreateDefaultDataEntries fills the slots through AddDataEntry, which puts each entry in the
 * first free slot of its direction and gives slots 0 to 3 a fixed COB-ID from the default tables,
 * resolved against the nearest ancestor that provides a CANopen node id; UpdateFixedCobIds
 * reapplies these when the path to root changes. The DataObject getter copies the PDO lists into
 * the persisted item before returning it, and the setter rebuilds RxPdos and TxPdos from it.
 * Setting IsSafeValue either validates every PDO or clears the alarm-configuration error.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance;
using lanbenia.pnds.model.persistance.tree.communication;
using lanbenia.pnds.model.persistance.tree.data;
using lanbenia.pnds.service.od;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;
using IPdoMappingModuleEntryDataItem = lanbenia.pnds.model.persistance.tree.communication.PdoMappingModuleEntryDataItem;

namespace lanbenia.pnds.service.tree.moduleentries;

[Serializable]
public class PdoMappingModuleEntry : ComplexModuleEntry, IPersistable
{
    #region Default Cob-ID Values

    /// <summary>
    /// Only four defaults per direction exist, so only slots 0 to 3 get a fixed COB-ID; slot i
    /// takes entry i of its table.
    /// </summary>
    private static readonly ushort[] defaultRxCobIds = [0x200, 0x300, 0x400, 0x500];
    private static readonly ushort[] defaultTxCobIds = [0x180, 0x280, 0x380, 0x480];

    #endregion

    /// <summary>
    /// A null element marks a free slot; AddDataEntry fills slots in ascending order.
    /// </summary>
    private readonly PdoSettingsDataEntry[] rxPdos = new PdoSettingsDataEntry[8];
    private readonly PdoSettingsDataEntry[] txPdos = new PdoSettingsDataEntry[8];
    private IPdoMappingModuleEntryDataItem _dataObject = new();

    public PdoMappingModuleEntry()
    {
        Type = ModuleEntryType.PDOSettings;

        // Array.AsReadOnly wraps the arrays, so these views show slots filled later by
        // AddDataEntry; ReadDataItem later replaces them with lists built from the data item.
        RxPdos = Array.AsReadOnly(rxPdos);
        TxPdos = Array.AsReadOnly(txPdos);
    }

    #region DataItem

    public override bool Dispose(bool disposing)
    {
        if (Disposed)
            return false;

        if (disposing)
        {
            _dataObject = null;
        }

        return base.Dispose(disposing);
    }

    [XmlIgnore]
    public override DataItem DataObject
    {
        get
        {
            // The getter writes the current PDO entries into the item first, so the returned
            // object always matches the live state.
            WriteDataItem(_dataObject);
            return _dataObject;
        }
        set
        {
            // A data item of any other type throws InvalidCastException here.
            _dataObject = (IPdoMappingModuleEntryDataItem)value;
            ReadDataItem(_dataObject);
        }
    }

    public void WriteDataItem(DataItem item)
    {
        // The as cast turns any converted item that is not a PdoSettingsDataItem into a null list
        // element.
        _dataObject.RxPdos = RxPdos.Select(r => r.ToDataItem() as PdoSettingsDataItem).ToList();
        _dataObject.TxPdos = TxPdos.Select(r => r.ToDataItem() as PdoSettingsDataItem).ToList();

        base.WriteDataItem(item);
    }

    public void ReadDataItem(DataItem item)
    {
        base.ReadDataItem(item);

        // New read-only lists are built from the stored items and replace the views created in the
        // constructor.
        RxPdos = new ReadOnlyCollection<PdoSettingsDataEntry>(
            _dataObject.RxPdos.Select(r => DataEntryConverter.FromDataItem(r) as PdoSettingsDataEntry).ToList());
        TxPdos = new ReadOnlyCollection<PdoSettingsDataEntry>(
            _dataObject.TxPdos.Select(r => DataEntryConverter.FromDataItem(r) as PdoSettingsDataEntry).ToList());
    }

    #endregion

    #region Properties

    [XmlIgnore]
    public bool IsRxExpanded { get; set; }

    [XmlIgnore]
    public bool IsTxExpanded { get; set; }

    [XmlIgnore]
    public override bool HasErrors => base.HasErrors;

    [XmlElement]
    public bool IsSafeValue
    {
        get => _dataObject.IsSafeValue;
        set
        {
            _dataObject.IsSafeValue = value;

            // Turning the flag on runs validation of all PDOs, with the result discarded; turning
            // it off removes only the InvalidAlarmConfiguration error.
            if (_dataObject.IsSafeValue)
            {
                Validate();
            }
            else
            {
                ClearError(PnDErrorType.InvalidAlarmConfiguration);
            }

            OnPropertyChanged(nameof(IsSafeValue));
        }
    }

    [XmlIgnore]
    public ReadOnlyCollection<PdoSettingsDataEntry> RxPdos { get; private set; }

    [XmlIgnore]
    public ReadOnlyCollection<PdoSettingsDataEntry> TxPdos { get; private set; }

    #endregion

    #region DataEntries

    public override void AddDataEntry(DataEntryBase entry, ObjectDictionary DeviceDictionary = null)
    {
        // The entry must be a PdoSettingsDataEntry, or this dereference throws; IsRx picks the
        // receive or transmit slots.
        var pdos = (entry as PdoSettingsDataEntry).IsRx ? rxPdos : txPdos;

        // When all eight slots of the direction are taken, the loop ends without adding or
        // subscribing the entry.
        for (var i = 0; i < 8; i++)
        {
            if (pdos[i] == null)
            {
                pdos[i] = entry as PdoSettingsDataEntry;
                entry.PropertyChanged += DataEntryOnPropertyChanged;

                base.AddDataEntry(entry);

                // Slots 4 to 7 keep whatever COB-ID the entry already has; for example the third
                // receive entry lands in slot 2 and gets defaultRxCobIds[2], 0x400.
                if (i >= 4)
                    break;

                pdos[i].CobID.SetFixedPdoCobId(GetCanOpenNodeIdProvider(), pdos[i].IsRx ? defaultRxCobIds[i] : defaultTxCobIds[i]);
                break;
            }
        }
    }

    public override ObservableCollection<INode<ItemViewModel>> GetAllNodes()
    {
        // The list starts with this node and then alternates receive and transmit entry i; both
        // collections must hold eight items or the indexer throws.
        var nodes = new ObservableCollection<INode<ItemViewModel>> { this };

        for (var i = 0; i < 8; i++)
        {
            nodes.Add(RxPdos[i]);
            nodes.Add(TxPdos[i]);
        }

        return nodes;
    }

    public bool Validate()
    {
        var isValid = true;

        foreach (var dataEntry in DataEntries)
        {
            // &= keeps validating every entry after a failure, so each one reports its own errors.
            isValid &= (dataEntry as PdoSettingsDataEntry).Validate();
        }

        return isValid;
    }

    protected override void OnPathToRootChanged()
    {
        base.OnPathToRootChanged();
        // After a move in the tree the node id provider may differ, so the fixed COB-IDs of slots
        // 0 to 3 are recomputed.
        UpdateFixedCobIds();
    }

    private ICanOpenNodeIdProvider GetCanOpenNodeIdProvider()
    {
        // Walks up the Parent chain to the first ancestor implementing ICanOpenNodeIdProvider,
        // returning null when none exists.
        var current = Parent as ItemViewModel;

        while (current != null)
        {
            if (current is ICanOpenNodeIdProvider provider)
                return provider;
            current = current.Parent as ItemViewModel;
        }

        return null;
    }

    private void UpdateFixedCobIds()
    {
        var provider = GetCanOpenNodeIdProvider();

        for (var i = 0; i < 4; i++)
        {
            // The null checks let this run while slots or their COB-IDs are still unset.
            RxPdos[i]?.CobID?.SetFixedPdoCobId(provider, defaultRxCobIds[i]);
            TxPdos[i]?.CobID?.SetFixedPdoCobId(provider, defaultTxCobIds[i]);
        }
    }

    #endregion

    #region Create

    public override void CreateDefaultDataEntries()
    {
        // Resetting the list first means the eight pairs are added as receive 0, transmit 0,
        // receive 1 and so on, each inactive and named by formatting its index into a resource
        // string.
        DataEntries = [];

        for (var i = 0; i < 8; i++)
        {
            var entry = new PdoSettingsDataEntry
            {
                MappedObjects = [],
                CobID = new PdoCobID(),
                Name = string.Format(lanbenia.pnds.service.Properties.Resources.PdoMappingModuleEntry_CreateDefaultDataEntries_RX_0_, i),
                IsRx = true
            };
            entry.IsActive = false;
            AddDataEntry(entry);

            entry = new PdoSettingsDataEntry
            {
                MappedObjects = [],
                CobID = new PdoCobID(),
                Name = string.Format(lanbenia.pnds.service.Properties.Resources.PdoMappingModuleEntry_CreateDefaultDataEntries_TX_0_, i),
                IsRx = false
            };
            entry.IsActive = false;
            AddDataEntry(entry);
        }
    }

    #endregion

    #region Clone

    public override ComplexModuleEntry CloneComplexUC(ComplexModuleEntry complexModuleEntry = null)
    {
        var result = new PdoMappingModuleEntry();
        // The clone gets fresh default PDOs; only IsSafeValue is copied from the source, and its
        // setter may run validation on the new entries.
        result.CreateDefaultDataEntries();

        if (complexModuleEntry is PdoMappingModuleEntry pdoMappingModuleEntry)
        {
            result.IsSafeValue = pdoMappingModuleEntry.IsSafeValue;
        }

        return result;
    }

    #endregion
}
