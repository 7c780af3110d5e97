/*
 * Manages a tuning entry holding ten uint controller gains as data entries, along with
 * TuningSettings loaded from an embedded JSON resource and an index selecting one of its parameter
 * sets. Persistence serialises the settings to JSON, compresses the UTF-8 bytes and stores them as
 * a blob, and reading reverses these steps. GetParameterValue and SetParameterValue address the
 * gains by position, matching the order of ParameterNames. Cloning copies entries one by one and
 * deep-copies the settings through a JSON round trip.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Newtonsoft.Json;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance;
using lanbenia.pnds.model.persistance.tree.complex;
using lanbenia.pnds.model.persistance.tree.data;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.helpers;
using lanbenia.pnds.service.tuning.objects;
using lanbenia.techbase.filesystem;
using lanbenia.techbase.reflection;

namespace lanbenia.pnds.service.tree.moduleentries;

[Serializable]
public class TuningModuleEntry : ComplexModuleEntry, IPersistable
{
    public const ushort OdIndex = 0x3210;

    /// <summary>
    /// SubIndices, ParameterNames and DefaultValues are parallel arrays of ten, where position i
    /// describes parameter i.
    /// </summary>
    public static readonly byte[] SubIndices = [0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0A];

    public static readonly string[] ParameterNames =
    [
        "Position (CL) P", "Position (CL) I",
        "Velocity (CL) P", "Velocity (CL) I",
        "Flux current (CL) P", "Flux current (CL) I",
        "Torque current (CL) P", "Torque current (CL) I",
        "Torque current (OL) P", "Torque current (OL) I"
    ];

    /// <summary>
    /// CreateDefaultDataEntries gives parameter i the value DefaultValues[i].
    /// </summary>
    public static readonly uint[] DefaultValues =
        [15000, 0, 25000, 80, 500000, 5000, 500000, 5000, 600000, 100000];

    private TuningModuleEntryDataItem _dataObject = new();

    private byte _parameterSetIndex;

    public TuningModuleEntry()
    {
        Type = ModuleEntryType.Tuning;
    }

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

    /// <summary>
    ///     Direct access to the tuning data item.
    /// </summary>
    public TuningModuleEntryDataItem TuningDataObject => _dataObject;

    #region DataItem

    [XmlIgnore]
    public override DataItem DataObject
    {
        get
        {
            WriteDataItem(_dataObject);
            return _dataObject;
        }
        set
        {
            _dataObject = (TuningModuleEntryDataItem)value;
            ReadDataItem(_dataObject);
        }
    }

    public void WriteDataItem(DataItem item)
    {
        var realItem = (TuningModuleEntryDataItem)item;

        // The item must be a TuningModuleEntryDataItem, or the cast throws.
        realItem.SendAutomatically = SendAutomatically;

        // With no settings loaded, the item keeps whatever blob it already held.
        if (TuningParameterSettings != null)
        {
            var jsonData = JsonConvert.SerializeObject(TuningParameterSettings);
            // Settings go to a JSON string, then UTF-8 bytes, then a compressed blob; ReadDataItem
            // undoes these steps in reverse order.
            var compressedData = DataCompressing.Zip(Encoding.UTF8.GetBytes(jsonData));

            realItem.TuningParametersData = new BlobDataEntryDataItem { Value = compressedData };
        }

        realItem.ParameterSetIndex = ParameterSetIndex;

        base.WriteDataItem(item);
    }

    public void ReadDataItem(DataItem item)
    {
        var realItem = (TuningModuleEntryDataItem)item;
        
        SendAutomatically = realItem.SendAutomatically;
        
        // Without a stored blob, the current TuningParameterSettings stay as they are.
        if (realItem.TuningParametersData != null)
        {
            var decompressedData = DataCompressing.Unzip(realItem.TuningParametersData.Value);
            var jsonData = Encoding.UTF8.GetString(decompressedData);

            TuningParameterSettings = JsonConvert.DeserializeObject<TuningSettings>(jsonData);
        }

        ParameterSetIndex = realItem.ParameterSetIndex;

        base.ReadDataItem(item);
    }

    #endregion

    #region Properties

    public bool SendAutomatically { get; set; }

    public byte ParameterSetIndex
    {
        get => _parameterSetIndex;
        set => _parameterSetIndex = value;
    }

    public TuningSettings TuningParameterSettings { get; set; }

    /// <summary>
    /// ElementAtOrDefault returns null when the index is past the end, for example index 3 with
    /// three sets, and so does the chain when the settings or their set list are null.
    /// </summary>
    public TuningSet SelectedTuningParameterSet =>
        TuningParameterSettings?.ParameterSets?.ElementAtOrDefault(_parameterSetIndex);

    #endregion

    #region Create

    public override void CreateDefaultDataEntries()
    {
        // Old entries are removed first, so the ten entries end up at positions 0 to 9 in
        // ParameterNames order.
        ClearDataEntries();
        // Entry i holds parameter i, which GetParameterValue and SetParameterValue reach by index.
        for (var i = 0; i < ParameterNames.Length; i++)
        {
            AddDataEntry(new DataEntry<uint> { Name = ParameterNames[i], Value = DefaultValues[i] });
        }
        // The settings and the selected set come from the embedded resource after the entries are
        // created, and automatic sending is then switched on.
        SetupTuningParameters();

        SendAutomatically = true;
    }

    #endregion

    #region Clone

    public override ComplexModuleEntry CloneComplexUC(ComplexModuleEntry complexModuleEntry = null)
    {
        var result = new TuningModuleEntry();

        // Defaults are loaded first so that a null or non-tuning source still yields a fully
        // initialised entry.
        result.CreateDefaultDataEntries();

        if (complexModuleEntry is TuningModuleEntry tuningModuleEntry)
        {
            // The source's entries, settings and selected set replace the defaults loaded just before.
            result.DataEntries = new List<DataEntryBase>();

            for (var i = 0; i < tuningModuleEntry.DataEntries.Count; i++)
            {
                // Each source entry is cloned rather than shared, so edits to the clone leave the
                // source untouched.
                result.AddDataEntry(tuningModuleEntry.DataEntries[i].Clone() as DataEntryBase);
            }

            result.SendAutomatically = tuningModuleEntry.SendAutomatically;
            // The JSON round trip yields an independent copy of the settings; null settings
            // serialise to the JSON literal null and come back as null.
            result.TuningParameterSettings = JsonConvert.DeserializeObject<TuningSettings>(
                JsonConvert.SerializeObject(tuningModuleEntry.TuningParameterSettings));
            result.ParameterSetIndex = tuningModuleEntry.ParameterSetIndex;
        }

        return result;
    }

    #endregion

    public uint GetParameterValue(int index)
    {
        // An out-of-range index returns 0; an entry that is not a DataEntry<uint> makes the cast
        // yield null and the read throw.
        if (index >= 0 && index < DataEntries.Count)
        {
            return (DataEntries[index] as DataEntry<uint>).Value;
        }

        return 0;
    }

    public void SetParameterValue(int index, uint value)
    {
        // An out-of-range index is ignored without any error.
        if (index >= 0 && index < DataEntries.Count)
        {
            (DataEntries[index] as DataEntry<uint>).Value = value;
        }
    }

    private void SetupTuningParameters()
    {
        var jsonFile = ResourceHandler.ReadEmbeddedResource(
            "lanbenia.pnds.service.tuning.resources.tuning_control_settings.json", GetType().Assembly);

        // If the resource cannot be read, the settings and the selected index keep their previous
        // values.
        if (jsonFile == null) return;
        var config = JsonConvert.DeserializeObject<TuningSettings>(jsonFile);
        TuningParameterSettings = config;

        // The last parameter set is selected; for example four sets give index 3. An empty list
        // gives -1, which the default unchecked cast turns into 255, so SelectedTuningParameterSet
        // becomes null.
        ParameterSetIndex = (byte)(TuningParameterSettings.ParameterSets.Count - 1);
    }
}
