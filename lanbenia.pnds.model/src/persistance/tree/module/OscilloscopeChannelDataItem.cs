/*
 * One oscilloscope channel, built on an int-valued object dictionary entry. It adds display
 * settings (enable and hidden flags, color, line and mark styles, axis limits and offsets,
 * auto-scaling, data format, bit number), a system selection by GUID, and a Binding with the ID of
 * the channel it is bound to. Instances live in the Channels and PrivateChannels lists of
 * OscilloscopeSettingsDataItem.
 */
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance.tree.data;

using System;

using System.Xml.Serialization;

namespace lanbenia.pnds.model.persistance.tree.module;

[Serializable]
public class OscilloscopeChannelDataItem : ObjectDictionaryDataItem<int>
{
    /// <summary>
    /// XmlSerializer needs this constructor once the copy constructor exists.
    /// </summary>
    public OscilloscopeChannelDataItem()
    {
    }

    /// <summary>
    /// Copies metadata, Value, Index, SubIndex and TemplateValue from a plain entry. Every display
    /// setting starts at its default, so UsingCurrentSystem is true and Enabled is false.
    /// </summary>
    public OscilloscopeChannelDataItem(ObjectDictionaryDataItem<int> item)
    {
        Access = item.Access;
        Unit = item.Unit;
        ValueType = item.ValueType;
        DataEntryType = item.DataEntryType;
        ID = item.ID;
        OwnerID = item.OwnerID;
        Name = item.Name;
        PositionNo = item.PositionNo;
        IsEditable = item.IsEditable;
        IsVisible = item.IsVisible;
        Accessibility = item.Accessibility;
        Editability = item.Editability;
        ObjectVersion = item.ObjectVersion;
        Value = item.Value;
        Index = item.Index;
        SubIndex = item.SubIndex;
        TemplateValue = item.TemplateValue;
    }

    [XmlElement]
    public bool Enabled { get; set; }

    [XmlElement]
    public Guid SystemID { get; set; }

    /// <summary>
    /// Defaults to true, so XML lacking this element loads with the flag set rather than false.
    /// </summary>
    [XmlElement]
    public bool UsingCurrentSystem { get; set; } = true;

    [XmlElement]
    public Guid SelectedSystemID { get; set; }

    [XmlElement]
    public uint Color { get; set; }

    [XmlElement]
    public OscilloscopeChannelBinding Binding { get; set; }

    [XmlElement]
    public Guid BindedToChannelID { get; set; }

    /// <summary>
    /// The limits are long while the offsets are int; nothing here checks that Min is below Max.
    /// </summary>
    [XmlElement]
    public long MinYAxis { get; set; }

    [XmlElement]
    public long MaxYAxis { get; set; }

    [XmlElement]
    public int MinYAxisOffset { get; set; }

    [XmlElement]
    public int MaxYAxisOffset { get; set; }

    [XmlElement]
    public bool AutoScaling { get; set; }

    [XmlElement]
    public bool Hidden { get; set; }

    [XmlElement]
    public OscilloscopeLineStyle LineStyle { get; set; }

    [XmlElement]
    public OscilloscopeMarkStyle MarkStyle { get; set; }

    [XmlElement]
    public OscilloscopeDataFormat DataFormat { get; set; }

    [XmlElement]
    public byte BitNumber { get; set; }
}
