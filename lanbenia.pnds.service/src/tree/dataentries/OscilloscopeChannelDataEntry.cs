/*
 * Represents one oscilloscope channel: an object-dictionary address (Index/SubIndex) on a chosen
 * system, drawn as a trace with display settings (color, view binding, line and mark style, data
 * format, bit number) and Y-axis scaling. Settings are persisted both through the XML attributes
 * and through OscilloscopeChannelDataItem by way of WriteDataItem, ReadDataItem and ToDataItem. A
 * channel can be bound to another channel of the same oscilloscope through BindedToChannelID. It
 * then listens to that channel's PropertyChanged and mirrors its enabled state, scaling and view.
 * Handlers subscribed to project-service events in Init, and removed in Dispose, keep the system
 * choice and the system-name list current. Samples arrive through ProcessSampledData, which seeds
 * or widens the automatic Y range and moves each finished curve into a bounded history whenever
 * the sampler iteration changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance;
using lanbenia.pnds.model.persistance.tree.data;
using lanbenia.pnds.model.persistance.tree.module;
using lanbenia.pnds.service.help;
using lanbenia.pnds.service.od;
using lanbenia.pnds.service.operations;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.Properties;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.techbase.general;
using lanbenia.techbase.interfaces;
using lanbenia.wpfbase.ioc;
using lanbenia.wpfbase.utils;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Serialization;
using Media = System.Windows.Media;

namespace lanbenia.pnds.service.tree.dataentries
{
  [Serializable()]
  public class OscilloscopeChannelDataEntry : ObjectDictionaryDataEntry<int>, ISelfValidateData
  {
    /// <summary>
    /// Used by deserialization and by Clone; it only hooks the project-service events, and the
    /// address fields stay at their defaults until data is read in.
    /// </summary>
    public OscilloscopeChannelDataEntry()
    {
      Init();
    }

    /// <summary>
    /// Copies the address, name and value type from the given element, then clears IsModified so
    /// the entry starts out unmodified despite these assignments.
    /// </summary>
    public OscilloscopeChannelDataEntry(IObjectDictionaryElement objectDictionaryElement)
    {
      Init();
      Index = objectDictionaryElement.Index;
      SubIndex = objectDictionaryElement.SubIndex;
      Name = objectDictionaryElement.Name;
      ValueType = objectDictionaryElement.ValueType;

      IsModified = false;
    }

    /// <summary>
    /// Not runtime-serialized; _colorValue holds the same color as a uint, and the Color and
    /// ColorValue setters keep the two in step.
    /// </summary>
    [NonSerialized()]
    Media.Color _color = OscilloscopeColorHelper.DefaultOscilloscopeColor;
    uint _colorValue = XmlWindowsMediaColor.ColorToUint(OscilloscopeColorHelper.DefaultOscilloscopeColor);

    /// <summary>
    /// Raw automatic range seen in the samples: _ascentYAxis is the highest value so far and
    /// _descentYAxis the lowest. AscentYAxis and DescentYAxis widen this range by the percentage
    /// offsets before it is shown.
    /// </summary>
    long _ascentYAxis;
    long _descentYAxis;
    /// <summary>
    /// Manual axis limits. They are used only while _autoScaling is false, and the public getters
    /// hide them as 0 otherwise.
    /// </summary>
    long _maxYAxis;
    long _minYAxis;

    /// <summary>
    /// When true, System resolves to the project's current system and SystemID is not used for the
    /// lookup.
    /// </summary>
    bool _usingCurrentSystem = true;
    bool _autoScaling = true;
    /// <summary>
    /// False until the automatic range has been seeded from a first sample or copied from the bound
    /// channel. While it is false, a reset or a bound-channel axis change overwrites the range
    /// instead of widening it.
    /// </summary>
    bool _autoYAxisReset;
    bool _enabled = true;

    [NonSerialized()]
    bool _hidden;
    /// <summary>
    /// Percent of the raw span added below and above the automatic range; the setters clamp these
    /// to 0..50.
    /// </summary>
    int _maxYAxisOffset = 10;
    int _minYAxisOffset = 10;
    [NonSerialized()]
    OscilloscopeLineStyle _lineStyle;
    [NonSerialized()]
    OscilloscopeMarkStyle _markStyle;
    Guid _selectedSystemID;
    [NonSerialized()]
    ObservableSampledValuesCollection? _activeCurve;
    /// <summary>
    /// ID of the channel whose scaling and view this one follows; Guid.Empty means the channel is
    /// not bound.
    /// </summary>
    Guid _bindedToChannelID = Guid.Empty;
    OscilloscopeChannelBinding _binding = OscilloscopeChannelBinding.View1;
    [NonSerialized()]
    ObservableCollection<KeyValuePair<object, string>>? _bindings;
    [NonSerialized()]
    ReadOnlyObservableCollection<KeyValuePair<object, string>>? _bindingsReadOnly;
    /// <summary>
    /// In a clone, holds the ID of the channel it was copied from. SetID checks it to decide
    /// whether other channels' bindings are redirected.
    /// </summary>
    Guid _clonedChannelID = Guid.Empty;
    /// <summary>
    /// Cache filled by GetBoundChannel together with a PropertyChanged subscription; both are
    /// dropped whenever BindedToChannelID changes.
    /// </summary>
    [NonSerialized()]
    OscilloscopeChannelDataEntry? _boundChannel;
    /// <summary>
    /// Finished curves, oldest first; ResetActiveCurve limits how many are kept.
    /// </summary>
    [NonSerialized()]
    ObservableCollection<ISampledValuesCollection>? _curvesHistory;
    [NonSerialized()]
    ReadOnlyObservableCollection<ISampledValuesCollection>? _curvesHistoryReadOnly;
    [NonSerialized()]
    ISystemDevice? _device;
    /// <summary>
    /// Resolved from the global container while the object is constructed. GetRequiredService
    /// throws when a service is not registered, so entries can only be created after the container
    /// is set up.
    /// </summary>
    readonly IObjectDictionaryService _odService = IocHandler.Instance.ServiceProvider.GetRequiredService<IObjectDictionaryService>();
    readonly IProjectService _projectService = IocHandler.Instance.ServiceProvider.GetRequiredService<IProjectService>();
    readonly IOscilloscopeService _oscilloscopeService = IocHandler.Instance.ServiceProvider.GetRequiredService<IOscilloscopeService>();

    OscilloscopeChannelDataItem _dataObject = new();
    [NonSerialized()]
    OscilloscopeDataFormat _dataFormat;
    [NonSerialized()]
    byte _bitNumber;

    Guid _systemID;

    /// <summary>
    /// Makes views re-read the manual limits, whose getters also depend on _autoScaling.
    /// </summary>
    public void OnPropertiesChanged()
    {
      OnPropertyChanged(nameof(MaxYAxis));
      OnPropertyChanged(nameof(MinYAxis));
    }

    public bool UsingCurrentSystem
    {
      get { return _usingCurrentSystem; }
      set
      {
        Set(ref _usingCurrentSystem, value);
      }
    }

    /// <summary>
    /// Built on first read from every OscilloscopeChannelBinding value and its description. The
    /// IsBoundToAnotherChannel entry is kept only while the channel is bound, and its text names
    /// the bound channel's row. Later edits go to _bindings, and the read-only wrapper shows them.
    /// </summary>
    [XmlIgnore]
    public ReadOnlyObservableCollection<KeyValuePair<object, string>> Bindings
    {
      get
      {
        if (_bindingsReadOnly == null)
        {
          if (_bindings == null)
          {
            _bindings = new ObservableCollection<KeyValuePair<object, string>>(EnumHelper.AllValuesAndDescriptions(typeof(OscilloscopeChannelBinding)));
            if (IsBindedToOtherChannel())
            {
              UpdateBindedToChannelDescription();
            }
            else
            {
              RemoveBindedToChannelDescription();
            }
          }
          _bindingsReadOnly = new ReadOnlyObservableCollection<KeyValuePair<object, string>>(_bindings);
        }
        return _bindingsReadOnly;
      }
    }

    /// <summary>
    /// GetSystemNames builds a new list on every read, so raising PropertyChanged for this property
    /// gives bound views a fresh list.
    /// </summary>
    [XmlIgnore]
    public ObservableCollection<KeyValuePair<object, string>> SystemNames
    {
      get { return GetSystemNames(); }
    }

    [XmlIgnore]
    public IEnumerable<Media.Color> OscilloscopeColors => OscilloscopeColorHelper.OscilloscopeColors;

    /// <summary>
    /// Binding is raised as well because the binding descriptions of bound channels show row
    /// numbers.
    /// </summary>
    public void UpdateRowNumbers()
    {
      OnPropertyChanged(nameof(RowNumber));
      OnPropertyChanged(nameof(Binding));
    }

    /// <summary>
    /// Zero-based position in the oscilloscope's channel list, for example 2 for the third channel.
    /// The first channel, a channel without an oscilloscope parent and a channel missing from the
    /// list (IndexOf gives -1) all give 0.
    /// </summary>
    [XmlIgnore]
    public uint RowNumber
    {
      get
      {
        int? rowNo = Oscilloscope?.AllChannels.ToList().IndexOf(this);
        return rowNo > 0 ? (uint)rowNo : 0u;
      }
    }

    [XmlIgnore]
    public PnDSystem? ChannelSystem => System;
    [XmlIgnore]
    public string? ChannelSystemName => System?.Name;

    /// <summary>
    /// Null when the parent is not an oscilloscope settings entry; RowNumber,
    /// GetOscilloscopeChannels and the binding request rely on it.
    /// </summary>
    [XmlIgnore]
    public OscilloscopeSettingsDataEntry? Oscilloscope
    {
      get { return Parent as OscilloscopeSettingsDataEntry; }
    }

    [XmlIgnore]
    public string? ChannelName => GetName();

    [XmlIgnore]
    public string? ChannelOD => GetAddress();

    /// <summary>
    /// Zero-based view that draws the trace, or -1 when the channel is disabled or the view is
    /// unknown. View1 to View3 become an index by subtracting one from their enum value. A bound
    /// channel takes the bound channel's ViewIndex, recursively along a chain, and gets -1 when
    /// that channel cannot be found.
    /// </summary>
    [XmlIgnore]
    public sbyte ViewIndex
    {
      get
      {
        if (!_enabled)
        {
          return -1;
        }

        switch (_binding)
        {
          case OscilloscopeChannelBinding.View1:
          case OscilloscopeChannelBinding.View2:
          case OscilloscopeChannelBinding.View3:
            return (sbyte)((byte)_binding - 1);
          case OscilloscopeChannelBinding.IsBoundToAnotherChannel:
            {
              var boundChannel = GetBoundChannel();
              return boundChannel == null ? (sbyte)-1 : (sbyte)boundChannel.ViewIndex;
            }
          default:
            return -1;
        }
      }
    }

    /// <summary>
    /// The parent's list of enabled channels is refreshed on every assignment, even one that leaves
    /// the value unchanged.
    /// </summary>
    [XmlElement]
    public bool Enabled
    {
      get { return _enabled; }
      set
      {
        if (Set(ref _enabled, value))
        {
          OnPropertyChanged(nameof(ViewIndex));
        }
        (Parent as OscilloscopeSettingsDataEntry)?.UpdateEnabledChannels();
      }
    }

    /// <summary>
    /// Hidden, LineStyle and MarkStyle raise PropertyChanged on every assignment, whether or not
    /// the value changed.
    /// </summary>
    [XmlIgnore]
    public bool Hidden
    {
      get => _hidden;
      set
      {
        _hidden = value;
        OnPropertyChanged(nameof(Hidden));
      }
    }

    [XmlIgnore]
    public OscilloscopeLineStyle LineStyle
    {
      get => _lineStyle;
      set
      {
        _lineStyle = value;
        OnPropertyChanged(nameof(LineStyle));
      }
    }

    [XmlIgnore]
    public OscilloscopeMarkStyle MarkStyle
    {
      get => _markStyle;
      set
      {
        _markStyle = value;
        OnPropertyChanged(nameof(MarkStyle));
      }
    }

    /// <summary>
    /// IsBitFormatSelected is derived from this value, so it is raised here too.
    /// </summary>
    [XmlIgnore]
    public OscilloscopeDataFormat DataFormat
    {
      get => _dataFormat;
      set
      {
        _dataFormat = value;
        OnPropertyChanged(nameof(DataFormat));
        OnPropertyChanged(nameof(IsBitFormatSelected));
      }
    }

    [XmlIgnore]
    public bool IsBitFormatSelected
    {
      get => _dataFormat == OscilloscopeDataFormat.Bit;
    }

    /// <summary>
    /// A value above 31 is replaced by 0 instead of being clamped, so 40 becomes 0. 31 is the
    /// highest bit index of a 32-bit value, the same limit HighBitIndex(4) gives.
    /// </summary>
    [XmlIgnore]
    public byte BitNumber
    {
      get => _bitNumber;
      set
      {
        if (value >= 0 && value <= 31)
        {
          _bitNumber = value;
        }
        else
        {
          _bitNumber = 0;
        }

        OnPropertyChanged(nameof(BitNumber));
      }
    }

    [XmlElement]
    public Guid SystemID
    {
      get { return _systemID; }
      set { Set(ref _systemID, value); }
    }

    /// <summary>
    /// Selection made in the system list, where Guid.Empty stands for the current system. The
    /// setter also keeps SystemID in step. Without a project, or when SystemID differs, SystemID
    /// takes the new value. When they are equal and a system resolves, SystemID takes that system's
    /// ID. For example, choosing Guid.Empty while SystemID is X first sets SystemID to Empty;
    /// choosing it again sets SystemID to the current system's ID.
    /// </summary>
    [XmlElement]
    public Guid SelectedSystemID
    {
      get { return _selectedSystemID; }
      set
      {
        var valueChanged = value != _selectedSystemID;
        _selectedSystemID = value;
        // Done before the SystemID branches because System, used in the last branch, reads
        // UsingCurrentSystem.
        UsingCurrentSystem = value == Guid.Empty;

        if (_projectService.Project == null)
        {
          SystemID = value;
        }
        else if (!_systemID.Equals(_selectedSystemID))
        {
          SystemID = value;
        }
        else if (System != null)
        {
          SystemID = System.ID;
        }

        if (valueChanged)
        {
          OnPropertyChanged(nameof(SelectedSystemID));
        }
      }
    }

    [XmlIgnore]
    public string? SystemToolTip
    {
      get { return System?.Name; }
    }

    /// <summary>
    /// Written as an XML element in the media namespace; the setter recomputes _colorValue only
    /// when the color actually changed.
    /// </summary>
    [XmlElement("Color", Namespace = "System.Windows.Media"), TypeConverter(typeof(Media.ColorConverter))]
    public Media.Color Color
    {
      get { return _color; }
      set
      {
        if (Set(ref _color, value))
        {
          _colorValue = XmlWindowsMediaColor.ColorToUint(_color);
        }
      }
    }

    /// <summary>
    /// Packed form used by the data item. Setting it runs the Color setter, which converts back.
    /// Set reports no change for an equal value, so the two setters do not call each other
    /// endlessly.
    /// </summary>
    [XmlIgnore]
    public uint ColorValue
    {
      get { return _colorValue; }
      set
      {
        if (Set(ref _colorValue, value))
        {
          Color = XmlWindowsMediaColor.ColorFromUint(_colorValue);
        }
      }
    }

    /// <summary>
    /// The setter handles each value differently. View1 to View3 end any binding.
    /// IsBoundToAnotherChannel is accepted only when a bound ID exists or the channel is at row 0,
    /// and throws ArgumentException otherwise. BindToOtherChannel is only a request: it is handed
    /// to the oscilloscope's PostBindChannelToAnother, and _binding stays as it was. Any other
    /// value is ignored.
    /// </summary>
    [XmlElement]
    public OscilloscopeChannelBinding Binding
    {
      get { return _binding; }
      set
      {
        if (_binding != value)
        {
          switch (value)
          {
            case OscilloscopeChannelBinding.View1:
            case OscilloscopeChannelBinding.View2:
            case OscilloscopeChannelBinding.View3:
              if (IsBindedToOtherChannel())
              {
                // Clearing the ID runs the BindedToChannelID setter, which already moves the
                // binding to View1. The SetBinding call below then sets the requested view, so
                // View2 passes briefly through View1.
                BindedToChannelID = Guid.Empty;
              }
              break;
            case OscilloscopeChannelBinding.IsBoundToAnotherChannel:
              if (!IsBindedToOtherChannel() && RowNumber != 0)
              {
                throw new ArgumentException(Resources.OscilloscopeChannelDataEntry_Binding_The_channel_is_not_binded_to_other_channel_);
              }
              break;
            case OscilloscopeChannelBinding.BindToOtherChannel:
              Oscilloscope?.PostBindChannelToAnother(this);
              return;
            default:
              return;
          }
          SetBinding(value);
        }
      }
    }

    /// <summary>
    /// Empty for a bound channel whose target cannot be found, and for any value that is neither a
    /// view nor IsBoundToAnotherChannel.
    /// </summary>
    [XmlIgnore]
    public string BindingToolTip
    {
      get
      {
        switch (_binding)
        {
          case OscilloscopeChannelBinding.View1:
          case OscilloscopeChannelBinding.View2:
          case OscilloscopeChannelBinding.View3:
            return string.Format(Resources.OscilloscopeChannelDataEntry_BindingToolTip_The_data_will_be_displayed_in_view__0__, (int)_binding);
          case OscilloscopeChannelBinding.IsBoundToAnotherChannel:
            var boundChannel = GetBoundChannel();
            if (boundChannel != null)
            {
              return string.Format(Resources.OscilloscopeChannelDataEntry_BindingToolTip_With___0____1__of__2__, boundChannel.RowNumber, boundChannel.ChannelName,
                boundChannel.ChannelSystemName);
            }
            break;
        }
        return string.Empty;
      }
    }

    /// <summary>
    /// Setter order: snapshot the derived states, drop the old bound-channel subscription, then
    /// pick the new binding. A view binding is kept and anything else becomes View1. If the channel
    /// is now bound and the target is found, the binding becomes IsBoundToAnotherChannel and the
    /// target's settings are copied. Change events for the derived properties are raised only when
    /// their values differ from the snapshot.
    /// </summary>
    [XmlElement]
    public Guid BindedToChannelID
    {
      get { return _bindedToChannelID; }
      set
      {
        var wasNotBindedToChannel = NotBindedToChannel;
        var wasAxisColumnsEnabled = AxisColumnsEnabled;
        var viewIndex = ViewIndex;
        if (Set(ref _bindedToChannelID, value))
        {
          if (_boundChannel != null)
          {
            _boundChannel.PropertyChanged -= OnBoundChannelPropertyChanged;
            _boundChannel = null;
          }
          var newBinding = Binding;
          switch (newBinding)
          {
            case OscilloscopeChannelBinding.View1:
            case OscilloscopeChannelBinding.View2:
            case OscilloscopeChannelBinding.View3:
              break;
            default:
              newBinding = OscilloscopeChannelBinding.View1;
              break;
          }

          var isNotBindedToOtherChannel = NotBindedToChannel;
          if (isNotBindedToOtherChannel)
          {
            RemoveBindedToChannelDescription();
          }
          else
          {
            var boundChannel = GetBoundChannel();
            if (boundChannel != null)
            {
              UpdateBindedToChannelDescription();
              newBinding = OscilloscopeChannelBinding.IsBoundToAnotherChannel;
              // SetBinding raises nothing when _binding is already IsBoundToAnotherChannel, so
              // Binding is raised here to make views pick up the new description text.
              if (Binding == OscilloscopeChannelBinding.IsBoundToAnotherChannel)
              {
                OnPropertyChanged(nameof(Binding));
              }
              // AutoScaling is copied before the limits because the MinYAxis and MaxYAxis setters
              // ignore values while auto-scaling is on. A manual target's limits therefore only
              // take effect once this channel is manual too.
              Enabled = boundChannel.Enabled;
              AutoScaling = boundChannel.AutoScaling;
              MinYAxis = boundChannel.MinYAxis;
              MaxYAxis = boundChannel.MaxYAxis;
              // The raw range is written straight to the fields, since AscentYAxis and
              // DescentYAxis have no setters, and change events are still raised.
              _ = SetProperty(ref _descentYAxis, boundChannel.DescentYAxis, SetPropertyFlag.OnPropertyChanged, nameof(DescentYAxis));
              _ = SetProperty(ref _ascentYAxis, boundChannel.AscentYAxis, SetPropertyFlag.OnPropertyChanged, nameof(AscentYAxis));
            }
            else if (RowNumber == 0)
            {
              newBinding = Binding;
            }
          }
          SetBinding(newBinding);

          if (isNotBindedToOtherChannel != wasNotBindedToChannel)
          {
            OnPropertyChanged(nameof(NotBindedToChannel));
          }
          if (AxisColumnsEnabled != wasAxisColumnsEnabled)
          {
            OnPropertyChanged(nameof(AxisColumnsEnabled));
          }
          if (ViewIndex != viewIndex)
          {
            OnPropertyChanged(nameof(ViewIndex));
          }
        }
      }
    }

    /// <summary>
    /// Inverse of IsBindedToOtherChannel, exposed for UI bindings.
    /// </summary>
    [XmlIgnore]
    public bool NotBindedToChannel => !IsBindedToOtherChannel();

    /// <summary>
    /// The setter snapshots AxisColumnsEnabled before the change so that property is raised only
    /// when it actually flips.
    /// </summary>
    [XmlElement]
    public bool AutoScaling
    {
      get { return _autoScaling; }
      set
      {
        var wasAxisColumnsEnabled = AxisColumnsEnabled;
        if (Set(ref _autoScaling, value))
        {
          AutoScalingChanged();
          if (AxisColumnsEnabled != wasAxisColumnsEnabled)
          {
            OnPropertyChanged(nameof(AxisColumnsEnabled));
          }
        }
      }
    }

    /// <summary>
    /// Manual limits can be edited only while auto-scaling is off and the channel is not bound.
    /// </summary>
    [XmlIgnore]
    public bool AxisColumnsEnabled => !_autoScaling && !IsBindedToOtherChannel();

    /// <summary>
    /// The getter shows 0 and the setter ignores the value while auto-scaling is on. Callers such
    /// as ReadDataItem and Clone therefore set AutoScaling before the limits. Changing the stored
    /// limit raises DescentYAxis, which shows it in manual mode; MaxYAxis does the same with
    /// AscentYAxis.
    /// </summary>
    [XmlElement]
    public long MinYAxis
    {
      get
      {
        if (_autoScaling)
        {
          return 0;
        }
        return _minYAxis;
      }
      set
      {
        if (!_autoScaling)
        {
          if (Set(ref _minYAxis, value))
          {
            OnPropertyChanged(nameof(DescentYAxis));
          }
        }
      }
    }

    [XmlElement]
    public long MaxYAxis
    {
      get
      {
        if (_autoScaling)
        {
          return 0;
        }
        return _maxYAxis;
      }
      set
      {
        if (!_autoScaling)
        {
          if (Set(ref _maxYAxis, value))
          {
            OnPropertyChanged(nameof(AscentYAxis));
          }
        }
      }
    }

    /// <summary>
    /// The value is clamped to 0..50, so -5 becomes 0 and 80 becomes 50. It is stored only while
    /// auto-scaling is on, and the getter shows 0 in manual mode. MaxYAxisOffset behaves the same
    /// way.
    /// </summary>
    [XmlElement]
    public int MinYAxisOffset
    {
      get
      {
        return _autoScaling ? _minYAxisOffset : 0;
      }
      set
      {
        if (value < 0)
        {
          value = 0;
        }
        if (value > 50)
        {
          value = 50;
        }

        if (_autoScaling)
        {
          if (Set(ref _minYAxisOffset, value))
          {
            OnPropertyChanged(nameof(DescentYAxis));
          }
        }
      }
    }

    [XmlElement]
    public int MaxYAxisOffset
    {
      get
      {
        return _autoScaling ? _maxYAxisOffset : 0;
      }
      set
      {
        if (value < 0)
        {
          value = 0;
        }
        if (value > 50)
        {
          value = 50;
        }

        if (_autoScaling)
        {
          if (Set(ref _maxYAxisOffset, value))
          {
            OnPropertyChanged(nameof(AscentYAxis));
          }
        }
      }
    }

    /// <summary>
    /// A bound, auto-scaled channel uses the bound channel's value. Otherwise the raw maximum is
    /// raised by the offset percentage of the raw span, rounded. For example, raw 20..100 with a 10
    /// percent offset gives 80 * 0.1 = 8, so the result is 108. In manual mode the result is the
    /// manual maximum.
    /// </summary>
    [XmlIgnore]
    public long AscentYAxis
    {
      get
      {
        if (_autoScaling)
        {
          if (Binding == OscilloscopeChannelBinding.IsBoundToAnotherChannel && _boundChannel != null)
          {
            return _boundChannel.AscentYAxis;
          }
          var diff = (double)_ascentYAxis - (double)_descentYAxis;
          var factor = _maxYAxisOffset / 100.0;
          var extension = (long)Math.Round(diff * factor, 0);
          return _ascentYAxis + extension;
        }
        else
        {
          return _maxYAxis;
        }
      }
    }

    /// <summary>
    /// Mirrors AscentYAxis with the lower offset. Raw 20..100 with a 10 percent offset gives 20 - 8
    /// = 12; in manual mode the result is the manual minimum.
    /// </summary>
    [XmlIgnore]
    public long DescentYAxis
    {
      get
      {
        if (_autoScaling)
        {
          if (Binding == OscilloscopeChannelBinding.IsBoundToAnotherChannel && _boundChannel != null)
          {
            return _boundChannel.DescentYAxis;
          }
          var diff = (double)_ascentYAxis - (double)_descentYAxis;
          var factor = _minYAxisOffset / 100.0;
          var extension = (long)Math.Round(diff * factor, 0);
          return _descentYAxis - extension;
        }
        else
        {
          return _minYAxis;
        }
      }
    }

    /// <summary>
    /// True when the active curve or the history holds at least one item. Both are null before the
    /// first sample, and the null-conditional comparisons then give false.
    /// </summary>
    [XmlIgnore]
    public bool HaveCollectedData
    {
      get { return _activeCurve?.Count > 0 || _curvesHistoryReadOnly?.Count > 0; }
    }

    [XmlIgnore]
    public IObservableSampledValuesCollection? ActiveCurve
    {
      get { return _activeCurve; }
    }

    [XmlIgnore]
    public ReadOnlyObservableCollection<ISampledValuesCollection>? CurvesHistory
    {
      get { return _curvesHistoryReadOnly; }
    }

    /// <summary>
    /// Null when the current system is unset or no system with SystemID exists. Validation reports
    /// that case as an invalid system.
    /// </summary>
    public PnDSystem? System
    {
      get
      {
        if (UsingCurrentSystem)
        {
          return _projectService.CurrentSystem;
        }

        return _projectService.GetSystemByGuid(SystemID);
      }
    }

    /// <summary>
    /// When an ordinary channel gets a new ID, channels of the same oscilloscope still bound to the
    /// old ID are moved to the new one. A clone (_clonedChannelID set) captures Guid.Empty as the
    /// old ID, so nothing is redirected.
    /// </summary>
    public override void SetID(Guid newID)
    {
      if (!ID.Equals(newID))
      {
        var oldID = _clonedChannelID == Guid.Empty ? ID : Guid.Empty;
        base.SetID(newID);
        if (oldID != Guid.Empty)
        {
          FixOtherChannelsBindedToThis(oldID);
        }
      }
    }

    /// <summary>
    /// Reuses the given view model when it is this type, otherwise creates an entry, then lets the
    /// base copy the common data. The settings go through the setters, so their order matters:
    /// AutoScaling precedes the limits so manual limits are accepted, and Binding precedes
    /// BindedToChannelID. _enabled is copied to the field directly, which skips the parent refresh
    /// in the Enabled setter.
    /// </summary>
    public override OscilloscopeChannelDataEntry Clone(ItemViewModel? itemViewModel = null, bool newID = false)
    {
      OscilloscopeChannelDataEntry? oscilloscopeChannelDataEntry = (OscilloscopeChannelDataEntry?)itemViewModel;

      oscilloscopeChannelDataEntry ??= new OscilloscopeChannelDataEntry();

      // adapt from standard clone informations
      oscilloscopeChannelDataEntry = (OscilloscopeChannelDataEntry)base.Clone(oscilloscopeChannelDataEntry, newID);

      // special handling
      if (oscilloscopeChannelDataEntry._clonedChannelID == Guid.Empty)
      {
        // Always points at the first source: cloning A gives A's ID, and cloning that clone again
        // still gives A's ID.
        oscilloscopeChannelDataEntry._clonedChannelID = _clonedChannelID == Guid.Empty ? ID : _clonedChannelID;
      }

      oscilloscopeChannelDataEntry._enabled = _enabled;
      oscilloscopeChannelDataEntry.SystemID = SystemID;
      oscilloscopeChannelDataEntry.SelectedSystemID = SelectedSystemID;
      oscilloscopeChannelDataEntry.UsingCurrentSystem = UsingCurrentSystem;
      oscilloscopeChannelDataEntry.Color = Color;
      oscilloscopeChannelDataEntry.Binding = Binding;
      oscilloscopeChannelDataEntry.BindedToChannelID = BindedToChannelID;
      oscilloscopeChannelDataEntry.AutoScaling = AutoScaling;
      oscilloscopeChannelDataEntry.MinYAxis = MinYAxis;
      oscilloscopeChannelDataEntry.MaxYAxis = MaxYAxis;
      oscilloscopeChannelDataEntry.Hidden = Hidden;
      oscilloscopeChannelDataEntry.LineStyle = LineStyle;
      oscilloscopeChannelDataEntry.MarkStyle = MarkStyle;
      oscilloscopeChannelDataEntry.DataFormat = DataFormat;
      oscilloscopeChannelDataEntry.BitNumber = BitNumber;

      return oscilloscopeChannelDataEntry;
    }

    /// <summary>
    /// The getter refreshes _dataObject from the current state on every read. The setter adopts the
    /// given item and loads its settings into this entry.
    /// </summary>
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
        _dataObject = (OscilloscopeChannelDataItem)value;
        ReadDataItem(_dataObject);
      }
    }

    /// <summary>
    /// Channel settings are read through the getters, so manual limits are written as 0 while
    /// auto-scaling is on and offsets as 0 while it is off.
    /// </summary>
    public void WriteDataItem(OscilloscopeChannelDataItem item)
    {
      base.WriteDataItem(item);
      _dataObject.Unit = Unit;
      _dataObject.SelectedSystemID = SelectedSystemID;
      _dataObject.Color = ColorValue;
      _dataObject.Index = Index;
      _dataObject.SubIndex = SubIndex;
      _dataObject.Enabled = Enabled;
      _dataObject.AutoScaling = AutoScaling;
      _dataObject.Binding = Binding;
      _dataObject.BindedToChannelID = BindedToChannelID;
      _dataObject.MinYAxis = MinYAxis;
      _dataObject.MaxYAxis = MaxYAxis;
      _dataObject.MinYAxisOffset = MinYAxisOffset;
      _dataObject.MaxYAxisOffset = MaxYAxisOffset;
      _dataObject.UsingCurrentSystem = UsingCurrentSystem;
      _dataObject.SystemID = SystemID;
      _dataObject.LineStyle = LineStyle;
      _dataObject.MarkStyle = MarkStyle;
      _dataObject.DataFormat = DataFormat;
      _dataObject.BitNumber = BitNumber;
      _dataObject.Hidden = Hidden;
    }

    /// <summary>
    /// AutoScaling is applied before the limits and offsets so their setters accept stored values:
    /// manual limits load only for a manual channel and offsets only for an auto-scaled one.
    /// SystemID is applied after SelectedSystemID and overrides the SystemID that the
    /// SelectedSystemID setter derived. Binding is applied before BindedToChannelID.
    /// </summary>
    public void ReadDataItem(OscilloscopeChannelDataItem item)
    {
      base.ReadDataItem(item);
      this.Index = item.Index;
      this.SubIndex = item.SubIndex;
      this.Enabled = item.Enabled;
      this.AutoScaling = item.AutoScaling;
      this.Unit = item.Unit;
      this.SelectedSystemID = item.SelectedSystemID;
      this.UsingCurrentSystem = item.UsingCurrentSystem;
      this.ColorValue = item.Color;
      this.Binding = item.Binding;
      this.BindedToChannelID = item.BindedToChannelID;
      this.MinYAxis = item.MinYAxis;
      this.MaxYAxis = item.MaxYAxis;
      this.MinYAxisOffset = item.MinYAxisOffset;
      this.MaxYAxisOffset = item.MaxYAxisOffset;
      this.SystemID = item.SystemID;
      this.LineStyle = item.LineStyle;
      this.MarkStyle = item.MarkStyle;
      this.DataFormat = item.DataFormat;
      this.BitNumber = item.BitNumber;
      this.Hidden = item.Hidden;
    }

    /// <summary>
    /// Returns an empty string when the field is valid and a message otherwise. Fields without a
    /// case, and most checks on a disabled channel, count as valid.
    /// </summary>
    public string ValidateField(string fieldName)
    {
      switch (fieldName)
      {
        case nameof(Enabled):
          return string.Empty;
        case nameof(SystemID):
          if (Enabled && System == null)
          {
            return Resources.OscilloscopeChannelDataEntry_ValidateField_Invalid_system_;
          }
          break;
        case nameof(ChannelName):
          if (Enabled)
          {
            // The entry is looked up in the dictionary of the channel's system device, so a
            // missing system, device or entry all report an invalid entry.
            var sibeb = GetObjectSubEntryBase();
            if (sibeb == null)
            {
              return Resources.OscilloscopeChannelDataEntry_ValidateField_Invalid_Object_Dictionary_entry_;
            }
            // The address is formatted for the message with the same resource used by ChannelOD.
            var name = string.Format(Resources.OscilloscopeChannelDataEntry_ValidateField__0_X4___1_X2_, Index, SubIndex);
            // Accepted only when the data type is 1 to 32 bits long and the access is readable.
            return ValidateSamplerODAddress(name, sibeb.DataType, sibeb.Access);
          }
          else
          {
            if (Enabled && GetObjectSubEntryBase() == null)
            {
              return Resources.OscilloscopeChannelDataEntry_ValidateField_Invalid_Object_Dictionary_entry_;
            }
          }
          break;
        case nameof(Color):
          // The color must be one of the fixed oscilloscope palette colors.
          if (Enabled && !OscilloscopeColors.Contains(_color))
          {
            return "Invalid color.";
          }
          break;
        case nameof(Binding):
          switch (Binding)
          {
            case OscilloscopeChannelBinding.View1:
            case OscilloscopeChannelBinding.View2:
            case OscilloscopeChannelBinding.View3:
              break;
            case OscilloscopeChannelBinding.IsBoundToAnotherChannel:
              if (!IsBindedToOtherChannel())
              {
                return Resources.OscilloscopeChannelDataEntry_ValidateField_Invalid_ID_of_bound_channel_;
              }
              break;
            default:
              return Resources.OscilloscopeChannelDataEntry_ValidateField_Invalid_view_;
          }
          break;
        case nameof(BindedToChannelID):
          if (IsBindedToOtherChannel() && GetBoundChannel() == null)
          {
            return Resources.OscilloscopeChannelDataEntry_ValidateField_Bound_channel_could_not_be_found_;
          }
          break;
        case nameof(MinYAxis):
        case nameof(MaxYAxis):
          if (Enabled && !AutoScaling)
          {
            // The raw fields are compared, so equal limits fail too, for example 5 and 5.
            if (_minYAxis >= _maxYAxis)
            {
              return Resources.OscilloscopeChannelDataEntry_ValidateField_The_minimum_Y_axis_scaling_value_must_be_less_than_the_maximum_;
            }
          }
          break;
      }
      return string.Empty;
    }

    /// <summary>
    /// Stops at the first error. SystemID and ChannelName are checked first, then every public
    /// property marked XmlElement except Enabled and SystemID. ChannelName carries no XmlElement,
    /// so it is not checked twice. A disabled channel always validates.
    /// </summary>
    public string Validate()
    {
      if (Enabled)
      {
        var validationResult = ValidateField(nameof(SystemID));
        if (!string.IsNullOrEmpty(validationResult))
        {
          return validationResult;
        }
        validationResult = ValidateField(nameof(ChannelName));
        if (!string.IsNullOrEmpty(validationResult))
        {
          return validationResult;
        }
        foreach (var propertyInfo in GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
        {
          var propertyName = propertyInfo.Name;
          if (propertyName != nameof(Enabled) && propertyName != nameof(SystemID) && GetType().GetProperty(propertyName)!.GetCustomAttributes(typeof(XmlElementAttribute), false).Any())
          {
            validationResult = ValidateField(propertyInfo.Name);
            if (!string.IsNullOrEmpty(validationResult))
            {
              return validationResult;
            }
          }
        }
      }

      return string.Empty;
    }

    /// <summary>
    /// Concatenates the history curves, oldest first, and then the active curve into one list. Each
    /// sample is cloned with the running time offset, so the curves follow each other on one time
    /// axis.
    /// </summary>
    public List<IObjectDictionaryEntryMeasuredValue> GetCurveData()
    {
      var curveData = new List<IObjectDictionaryEntryMeasuredValue>();
      ulong curveDataTimeOffset = 0;

      if (_curvesHistory != null)
      {
        foreach (var curvesIteration in _curvesHistory)
        {
          foreach (var value in curvesIteration)
          {
            curveData.Add(value.Clone(curveDataTimeOffset));
          }
          // The next curve is shifted to start one average sample interval after the latest time
          // collected so far, so curves follow each other without overlapping. Example: times 0 to
          // 90 over 10 samples give 90 + 90 / 9 = 100. With only one sample in total, the next
          // curve starts at that sample's time; while nothing is collected the offset stays.
          if (curveData.Count > 0)
          {
            curveDataTimeOffset = curveData.Max(r => r.Time) + (curveData.Max(r => r.Time) - curveData.Min(r => r.Time)) / (ulong)Math.Max(curveData.Count - 1, 1);
          }
        }
      }
      // Before any sample arrives, or after ClearCollectedData, there is no active curve and
      // nothing is added.
      foreach (var value in _activeCurve ?? Enumerable.Empty<IObjectDictionaryEntryMeasuredValue>())
      {
        curveData.Add(value.Clone(curveDataTimeOffset));
      }
      return curveData;
    }

    /// <summary>
    /// Value range of a data type as (min, max), for example I16 gives (-32768, 32767). REAL32 gets
    /// the U32 range, and types not listed give (0, 0). With bitsRange the bit-index range is
    /// returned instead.
    /// </summary>
    public static Tuple<long, long> GetODAddressRange(ObjectEntryDataType objectEntryDataType, bool bitsRange = false)
    {
      if (bitsRange)
      {
        return GetODAddressBitsRange(objectEntryDataType);
      }
      long minRange;
      long maxRange;
      switch (objectEntryDataType)
      {
        case ObjectEntryDataType.BOOLEAN:
          minRange = 0;
          maxRange = 1;
          break;
        case ObjectEntryDataType.U8:
          minRange = 0;
          maxRange = 255;
          break;
        case ObjectEntryDataType.I8:
          minRange = -128;
          maxRange = 127;
          break;
        case ObjectEntryDataType.U16:
        case ObjectEntryDataType.OS:
        case ObjectEntryDataType.BIT_STRING:
        case ObjectEntryDataType.DOMAIN:
          minRange = 0;
          maxRange = 65535;
          break;
        case ObjectEntryDataType.I16:
          minRange = -32768;
          maxRange = 32767;
          break;
        case ObjectEntryDataType.U32:
        case ObjectEntryDataType.REAL32:
        case ObjectEntryDataType.VS:
        case ObjectEntryDataType.TIME_OF_DAY:
          minRange = 0;
          maxRange = 4294967295;
          break;
        case ObjectEntryDataType.I32:
          minRange = -2147483648;
          maxRange = 2147483647;
          break;
        default:
          minRange = maxRange = 0;
          break;
      }
      return new Tuple<long, long>(minRange, maxRange);
    }

    /// <summary>
    /// Bit indices range from 0 to the highest bit of the type: 7 for 8-bit types, 15 for 16-bit
    /// types and 31 for 32-bit types. BOOLEAN and unlisted types give 0.
    /// </summary>
    public static Tuple<long, long> GetODAddressBitsRange(ObjectEntryDataType objectEntryDataType)
    {
      long minRange = 0;
      long maxRange;
      switch (objectEntryDataType)
      {
        case ObjectEntryDataType.BOOLEAN:
          maxRange = 0;
          break;
        case ObjectEntryDataType.I8:
        case ObjectEntryDataType.U8:
          maxRange = HighBitIndex(1);
          break;
        case ObjectEntryDataType.I16:
        case ObjectEntryDataType.U16:
        case ObjectEntryDataType.OS:
        case ObjectEntryDataType.BIT_STRING:
        case ObjectEntryDataType.DOMAIN:
          maxRange = HighBitIndex(2);
          break;
        case ObjectEntryDataType.I32:
        case ObjectEntryDataType.U32:
        case ObjectEntryDataType.REAL32:
        case ObjectEntryDataType.VS:
        case ObjectEntryDataType.TIME_OF_DAY:
          maxRange = HighBitIndex(4);
          break;
        default:
          maxRange = 0;
          break;
      }
      return new Tuple<long, long>(minRange, maxRange);
    }

    /// <summary>
    /// Bytes times eight minus one, so 2 gives 15 and 4 gives 31. In an unchecked context, 0 wraps
    /// around and yields 255.
    /// </summary>
    public static byte HighBitIndex(uint sizeInBytes)
    {
      return (byte)((sizeInBytes << 3) - 1);
    }

    /// <summary>
    /// The length comes from ValueConverter in bits. Anything outside 1..32 is reported as
    /// unsupported before access is checked, and only ReadOnly and ReadWriteIdentical count as
    /// readable.
    /// </summary>
    public static string ValidateSamplerODAddress(string objectEntryName, ObjectEntryDataType objectEntryDataType, ObjectAccess objectAccess)
    {
      var bitsLength = ValueConverter.GetDataTypeLength(objectEntryDataType);
      if (bitsLength < 1 || bitsLength > 32)
      {
        return string.Format(Resources.OscilloscopeChannelDataEntry_ValidateSamplerODAddress_Object_Dictionary_entry__0__is_of_an_unsupported_type_, objectEntryName);
      }

      switch (objectAccess)
      {
        case ObjectAccess.ReadOnly:
        case ObjectAccess.ReadWriteIdentical:
          return string.Empty;
      }

      return string.Format(Resources.OscilloscopeChannelDataEntry_ValidateSamplerODAddress_Object_Dictionary_entry__0__is_not_readable_, objectEntryName);
    }

    /// <summary>
    /// Each handler is removed before it is added, so calling Init again does not register it
    /// twice.
    /// </summary>
    void Init()
    {
      _projectService.SystemAdded -= OnSystemAdded;
      _projectService.SystemPropertiesUpdated -= OnSystemPropertiesUpdated;
      _projectService.SystemRemoving -= OnSystemRemoving;
      _projectService.SystemRemoved -= OnSystemRemovingFinished;
      _projectService.ProjectLoaded -= OnProjectLoaded;

      _projectService.SystemAdded += OnSystemAdded;
      _projectService.SystemPropertiesUpdated += OnSystemPropertiesUpdated;
      _projectService.SystemRemoving += OnSystemRemoving;
      _projectService.SystemRemoved += OnSystemRemovingFinished;
      _projectService.ProjectLoaded += OnProjectLoaded;
    }

    /// <summary>
    /// Ignored when the channel has no oscilloscope container or when the loaded project is not the
    /// one this channel belongs to. SelectedSystemID is assigned twice: first with its stored
    /// value, so its setter syncs SystemID against the loaded project, then with Guid.Empty for the
    /// current system or SystemID otherwise. The three change events are raised unconditionally
    /// because the system list comes from the new project.
    /// </summary>
    void OnProjectLoaded()
    {
      if ((OscilloscopeSettingsDataEntry?)Container == null)
      {
        return;
      }
      PnDProject? project = ((OscilloscopeSettingsDataEntry)Container).Container as PnDProject;
      if (project != null && _projectService.Project != project)
      {
        return;
      }

      SelectedSystemID = _selectedSystemID;
      SelectedSystemID = UsingCurrentSystem ? Guid.Empty : SystemID;

      OnPropertyChanged(nameof(SystemID));
      OnPropertyChanged(nameof(SelectedSystemID));
      OnPropertyChanged(nameof(SystemNames));
    }

    /// <summary>
    /// Reacts only for this channel's own project. A channel that uses the system being removed is
    /// moved to the current system before that system disappears.
    /// </summary>
    void OnSystemRemoving(PnDSystem system)
    {
      if (_projectService.Project != (PnDProject?)((OscilloscopeSettingsDataEntry)Container)?.Container)
      {
        return;
      }
      if (!UsingCurrentSystem && system.ID == System!.ID)
      {
        UsingCurrentSystem = true;
        SelectedSystemID = Guid.Empty;
      }
    }

    /// <summary>
    /// Refreshes after the removal so the list no longer offers the removed system.
    /// </summary>
    void OnSystemRemovingFinished(PnDSystem system)
    {
      OnPropertyChanged(nameof(SystemNames));
      OnPropertyChanged(nameof(SelectedSystemID));
    }

    /// <summary>
    /// The first entry is "Current System" with the key Guid.Empty, followed by the project's
    /// system names. Without a project only that first entry is returned.
    /// </summary>
    public ObservableCollection<KeyValuePair<object, string>> GetSystemNames()
    {
      ObservableCollection<KeyValuePair<object, string>> systemNames;

      if (_projectService.Project == null)
      {
        systemNames = [];
      }
      else
      {
        systemNames = new ObservableCollection<KeyValuePair<object, string>>(_projectService.Project.SystemNames.ToList());
      }

      systemNames.Insert(0, new KeyValuePair<object, string>(Guid.Empty, "Current System"));

      return systemNames;
    }

    /// <summary>
    /// Only systems added to this channel's own project refresh the list.
    /// </summary>
    void OnSystemAdded(PnDSystem system)
    {
      if (_projectService.Project != (PnDProject?)((OscilloscopeSettingsDataEntry)Container)?.Container)
      {
        return;
      }
      OnPropertyChanged(nameof(SystemNames));
    }

    /// <summary>
    /// Any system rename refreshes the list and the selection, whichever project the system is in.
    /// </summary>
    void OnSystemPropertiesUpdated(string systemPropertyName)
    {
      if (systemPropertyName == nameof(PnDSystem.Name))
      {
        OnPropertyChanged(nameof(SystemNames));
        OnPropertyChanged(nameof(SelectedSystemID));
      }
    }

    /// <summary>
    /// Starting sampling discards earlier data; stopping keeps it for display and GetCurveData.
    /// </summary>
    public void HandleSamplingContextRunningStateChanged(bool samplingContextRunningState)
    {
      if (samplingContextRunningState)
      {
        ClearCollectedData();
      }
    }

    /// <summary>
    /// A sample with iteration 0 while no curve is active starts a fresh run. The reset flag is
    /// cleared and an unbound channel seeds its raw range from that first value; a bound channel
    /// gets its range through the bound channel's events. Any other sample widens the range. The
    /// sample is then appended to the curve of its iteration, and HaveCollectedData is raised when
    /// the first data arrives.
    /// </summary>
    public void ProcessSampledData(ISampledObjectDictionaryElement sampledData)
    {
      var wasHaveCollectedData = HaveCollectedData;

      var hardReset = false;
      if (_activeCurve == null && sampledData.SamplerIteration == 0)
      {
        ulong lastIteration = 0;
        if (_curvesHistory != null)
        {
          var historyIndex = _curvesHistory.Count - 1;
          if (historyIndex >= 0)
          {
            lastIteration = _curvesHistory[historyIndex].SamplerIteration;
          }
        }

        hardReset = lastIteration >= 0;
      }

      var newOscilloscopeData = sampledData.Value;
      if (hardReset)
      {
        _autoYAxisReset = false;

        if (!IsBindedToOtherChannel())
        {
          ResetAutoYAxis(resetBase: newOscilloscopeData);
        }
      }
      else
      {
        UpdateAutoYAxis(newOscilloscopeData);
      }

      GetActiveCurve(sampledData.SamplerIteration).Add(sampledData);

      if (!wasHaveCollectedData)
      {
        OnPropertyChanged(nameof(HaveCollectedData));
      }
    }

    /// <summary>
    /// Replaces the history and its read-only wrapper with new empty ones, so CurvesHistory must be
    /// raised for views to take the new wrapper. The active curve is unsubscribed and dropped, so
    /// the next iteration-0 sample starts a fresh run.
    /// </summary>
    public void ClearCollectedData()
    {
      _curvesHistory = [];
      _curvesHistoryReadOnly = new ReadOnlyObservableCollection<ISampledValuesCollection>(_curvesHistory);
      _activeCurve.RemoveSubscribers();
      _activeCurve = null;
      OnPropertyChanged(nameof(HaveCollectedData));
      OnPropertyChanged(nameof(ActiveCurve));
      OnPropertyChanged(nameof(CurvesHistory));
    }

    public ISystemDevice? GetDevice()
    {
      // The device is taken from the channel's system on each call, so selecting another system
      // or a change of the current system is followed.
      _device = System?.SystemDevice;

      return _device;
    }

    public ObjectDictionary? GetSystemObjectDictionary()
    {
      return GetDevice()?.DeviceDictionary;
    }

    /// <summary>
    /// Null when there is no system, device or dictionary, or no entry at Index/SubIndex.
    /// </summary>
    public ObjectSubEntryBase? GetObjectSubEntryBase()
    {
      var gs = GetSystemObjectDictionary();
      if (gs != null)
      {
        var idx = Index;
        var sidx = SubIndex;
        if (gs.IsObjectExist(idx, sidx))
        {
          return gs.GetObject(idx, sidx);
        }
      }
      return null;
    }

    /// <summary>
    /// A second call returns false without doing anything. The project service's event delegates
    /// reference this entry, so removing the handlers lets the entry be released.
    /// </summary>
    public override bool Dispose(bool disposing)
    {
      if (Disposed)
      {
        return false;
      }
      if (disposing)
      {
        _activeCurve.RemoveSubscribers();
        _curvesHistory.RemoveSubscribers();
        _projectService.SystemAdded -= OnSystemAdded;
        _projectService.SystemPropertiesUpdated -= OnSystemPropertiesUpdated;
        _projectService.SystemRemoving -= OnSystemRemoving;
        _projectService.SystemRemoved -= OnSystemRemovingFinished;
        _projectService.ProjectLoaded -= OnProjectLoaded;
        _dataObject = null!;
      }
      return base.Dispose(disposing);
    }

    /// <summary>
    /// With auto-scaling, the range is reset only once per run unless force is set. With force, a
    /// bound channel passes the reset on to the channel it follows. Both raw ends are set to
    /// resetBase with change events, and the reset flag is set. In manual mode, an unbound channel
    /// resets the raw fields without events and leaves the flag unchanged.
    /// </summary>
    protected void ResetAutoYAxis(long resetBase = 0, bool force = false)
    {
      if (_autoScaling)
      {
        if (!_autoYAxisReset || force)
        {
          var otherChannel = force && IsBindedToOtherChannel() ? GetBoundChannel() : null;
          if (otherChannel != null)
          {
            otherChannel.ResetAutoYAxis(resetBase, force);
            return;
          }

          _ = SetProperty(ref _ascentYAxis, resetBase, SetPropertyFlag.OnPropertyChanged, nameof(AscentYAxis));
          _ = SetProperty(ref _descentYAxis, resetBase, SetPropertyFlag.OnPropertyChanged, nameof(DescentYAxis));
          _autoYAxisReset = true;
        }
      }
      else
      {
        if (!IsBindedToOtherChannel() && (!_autoYAxisReset || force))
        {
          _ascentYAxis = resetBase;
          _descentYAxis = resetBase;
        }
      }
    }

    /// <summary>
    /// A bound, auto-scaled channel passes the value to the channel it follows, and the resulting
    /// range changes come back through OnBoundChannelPropertyChanged. A manual channel still tracks
    /// its raw range, although the axes then show the manual limits.
    /// </summary>
    protected void UpdateAutoYAxis(long value)
    {
      if (_autoScaling)
      {
        if (IsBindedToOtherChannel())
        {
          UpdateBoundChannelAutoYAxis(value);
        }
        else
        {
          UpdateThisAutoYAxis(value);
        }
      }
      else
      {
        UpdateThisAutoYAxis(value);
      }
    }

    /// <summary>
    /// Only widens the range: with 10..50, a value of 70 raises the top to 70, while 30 changes
    /// nothing. Events are raised only while auto-scaling, because only then does the raw range
    /// reach the displayed axes.
    /// </summary>
    void UpdateThisAutoYAxis(long value)
    {
      var newRange = false;
      if (value > _ascentYAxis)
      {
        _ascentYAxis = value;
        newRange = true;
      }
      if (value < _descentYAxis)
      {
        _descentYAxis = value;
        newRange = true;
      }

      if (newRange && _autoScaling)
      {
        OnPropertyChanged(nameof(AscentYAxis));
        OnPropertyChanged(nameof(DescentYAxis));
      }
    }

    void UpdateBoundChannelAutoYAxis(long value)
    {
      var boundChannel = GetBoundChannel();
      boundChannel?.UpdateAutoYAxis(value);
    }

    /// <summary>
    /// Returns false when the channel is not in an oscilloscope. Channels bound to the old ID are
    /// rebound to this ID, and each assignment runs their BindedToChannelID setter. ToList
    /// materializes the lazy filter before those setters run.
    /// </summary>
    bool FixOtherChannelsBindedToThis(Guid invalidBindingToThis)
    {
      if (!ID.Equals(invalidBindingToThis))
      {
        IEnumerable<OscilloscopeChannelDataEntry>? otherChannels = GetOscilloscopeChannels();
        if (otherChannels == null)
        {
          //this channel is not in oscilloscope
          return false;
        }

        Guid thisID = ID;
        var otherChannelsBindedToMe = otherChannels.Where(c => c.ID != thisID && c.BindedToChannelID == invalidBindingToThis);
        if (otherChannelsBindedToMe.Any())
        {
          otherChannelsBindedToMe.ToList().ForEach(c => c.BindedToChannelID = thisID);
        }
      }
      return true;
    }

    /// <summary>
    /// Index is shown as four hex digits and SubIndex as two, through the same resource
    /// ValidateField uses.
    /// </summary>
    string GetAddress()
    {
      return string.Format(Resources.OscilloscopeChannelDataEntry_ValidateField__0_X4___1_X2_, Index, SubIndex);
    }

    /// <summary>
    /// Falls back to the dictionary entry's name, which UpdateName also stores in Name; with no
    /// entry the result is empty.
    /// </summary>
    string? GetName()
    {
      var name = Name;
      if (!string.IsNullOrEmpty(name))
      {
        return name;
      }
      return UpdateName();
    }

    /// <summary>
    /// Drops the cached device so the next lookup uses the new one, then re-reads the name.
    /// </summary>
    void DeviceChanged()
    {
      _device = null;
      UpdateName();
    }

    /// <summary>
    /// The limits are raised only when their stored value is non-zero, because only then does the
    /// visible value switch between 0 and the stored limit.
    /// </summary>
    void AutoScalingChanged()
    {
      if (_minYAxis != 0)
      {
        OnPropertyChanged(nameof(MinYAxis));
      }

      if (_maxYAxis != 0)
      {
        OnPropertyChanged(nameof(MaxYAxis));
      }

      OnPropertyChanged(nameof(DescentYAxis));
      OnPropertyChanged(nameof(AscentYAxis));
    }

    /// <summary>
    /// Returns an empty string and leaves Name untouched when the entry cannot be found.
    /// ChannelName is raised only on an actual rename.
    /// </summary>
    string UpdateName()
    {
      var objectSubEntryBase = GetObjectSubEntryBase();
      if (objectSubEntryBase == null)
      {
        return string.Empty;
      }

      var newName = objectSubEntryBase.Name;
      if (!newName.Equals(Name))
      {
        Name = newName;
        OnPropertyChanged(nameof(ChannelName));
      }
      return newName;
    }

    /// <summary>
    /// Only a SystemDevice change matters here, since the name and the dictionary entry depend on
    /// the device.
    /// </summary>
    void OnSystemPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        case nameof(PnDSystem.SystemDevice):
          DeviceChanged();
          break;
      }
    }

    /// <summary>
    /// The binding is identified by the ID alone, independent of the Binding value.
    /// </summary>
    bool IsBindedToOtherChannel()
    {
      return _bindedToChannelID != Guid.Empty;
    }

    /// <summary>
    /// ViewIndex is raised when it changed, and always when switching to IsBoundToAnotherChannel,
    /// even if the view number stays the same.
    /// </summary>
    void SetBinding(OscilloscopeChannelBinding binding)
    {
      if (_binding != binding)
      {
        var viewIndex = ViewIndex;
        _binding = binding;
        OnPropertyChanged(nameof(Binding));
        OnPropertyChanged(nameof(BindingToolTip));
        if (ViewIndex != viewIndex || (binding.Equals(OscilloscopeChannelBinding.IsBoundToAnotherChannel) && ViewIndex == viewIndex))
        {
          OnPropertyChanged(nameof(ViewIndex));
        }
      }
    }

    /// <summary>
    /// Null when the channel has no oscilloscope parent. Otherwise the channels are taken from the
    /// oscilloscope entry's Siblings, keeping those whose parent is the same oscilloscope.
    /// </summary>
    IEnumerable<OscilloscopeChannelDataEntry>? GetOscilloscopeChannels()
    {
      if (Oscilloscope == null)
      {
        return null;
      }
      return Oscilloscope.Siblings.OfType<OscilloscopeChannelDataEntry>().Where(c => c.Oscilloscope == Oscilloscope);
    }

    /// <summary>
    /// Resolves and caches the target by ID. Removing the handler before adding it prevents a
    /// double subscription. Null when the channel is unbound, has no oscilloscope or the ID is not
    /// found; the cache then stays empty and the next call tries again.
    /// </summary>
    OscilloscopeChannelDataEntry? GetBoundChannel()
    {
      if (!IsBindedToOtherChannel())
        return null;
      if (_boundChannel == null)
      {
        var otherChannels = GetOscilloscopeChannels();
        if (otherChannels != null)
        {
          _boundChannel = otherChannels.FirstOrDefault(c => c.ID.Equals(_bindedToChannelID));
          if (_boundChannel != null)
          {
            _boundChannel.PropertyChanged -= OnBoundChannelPropertyChanged;
            _boundChannel.PropertyChanged += OnBoundChannelPropertyChanged;
          }
        }
      }
      return _boundChannel;
    }

    /// <summary>
    /// Mirrors the target's changes onto this channel. Bindings follow chains: if A is bound to B
    /// and B becomes bound to C, A's ID becomes C.
    /// </summary>
    void OnBoundChannelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
      var boundChannel = GetBoundChannel();
      if (boundChannel != null)
      {
        switch (e.PropertyName)
        {
          case nameof(BindedToChannelID):
            BindedToChannelID = boundChannel.BindedToChannelID;
            break;
          case nameof(Binding):
            if (boundChannel.Binding == OscilloscopeChannelBinding.IsBoundToAnotherChannel)
            {
              BindedToChannelID = boundChannel.BindedToChannelID;
            }
            break;
          case nameof(Enabled):
            Enabled = boundChannel.Enabled;
            break;
          case nameof(SystemID):
          case nameof(ChannelName):
            OnPropertyChanged(nameof(BindingToolTip));
            break;
          case nameof(AutoScaling):
            {
              var newValue = boundChannel.AutoScaling;
              // Cleared so the next axis event from the target copies its whole range instead of
              // widening this channel's old one.
              _autoYAxisReset = false;
              AutoScaling = newValue;
            }
            break;
          case nameof(MinYAxis):
            MinYAxis = boundChannel.MinYAxis;
            break;
          case nameof(MaxYAxis):
            MaxYAxis = boundChannel.MaxYAxis;
            break;
          case nameof(ViewIndex):
            OnPropertyChanged(nameof(ViewIndex));
            break;
          case nameof(AscentYAxis):
            {
              var newValue = boundChannel.AscentYAxis;
              // The first axis event after a reset copies both ends of the target's range; later
              // events only widen it.
              if (!_autoYAxisReset)
              {
                _ = SetProperty(ref _ascentYAxis, newValue, SetPropertyFlag.OnPropertyChanged, nameof(AscentYAxis));
                _ = SetProperty(ref _descentYAxis, boundChannel.DescentYAxis, SetPropertyFlag.OnPropertyChanged, nameof(DescentYAxis));
                _autoYAxisReset = true;
              }
              else
              {
                UpdateThisAutoYAxis(newValue);
              }
            }
            break;
          case nameof(DescentYAxis):
            {
              var newValue = boundChannel.DescentYAxis;
              if (!_autoYAxisReset)
              {
                _ = SetProperty(ref _ascentYAxis, boundChannel.AscentYAxis, SetPropertyFlag.OnPropertyChanged, nameof(AscentYAxis));
                _ = SetProperty(ref _descentYAxis, newValue, SetPropertyFlag.OnPropertyChanged, nameof(DescentYAxis));
                _autoYAxisReset = true;
              }
              else
              {
                UpdateThisAutoYAxis(newValue);
              }
            }
            break;
          case nameof(RowNumber):
            UpdateBindedToChannelDescription();
            break;
        }
      }
    }

    /// <summary>
    /// When the entry is absent, IndexOf of the default pair gives -1 and nothing is removed.
    /// </summary>
    void RemoveBindedToChannelDescription()
    {
      if (_bindings != null)
      {
        object bindedToChannel = OscilloscopeChannelBinding.IsBoundToAnotherChannel;
        var idxOfBindedToChannel = _bindings.IndexOf(_bindings.FirstOrDefault(od => od.Key.Equals(bindedToChannel)));
        if (idxOfBindedToChannel >= 0)
        {
          _bindings.RemoveAt(idxOfBindedToChannel);
        }
      }
    }

    /// <summary>
    /// The description shows the target's row, or "?" when the target cannot be found. A missing
    /// entry is inserted in front of the BindToOtherChannel entry, an entry with different text is
    /// replaced, and identical text leaves everything untouched. Binding and BindingToolTip are
    /// raised so selectors show the new text.
    /// </summary>
    void UpdateBindedToChannelDescription()
    {
      if (_bindings != null)
      {
        if (IsBindedToOtherChannel())
        {
          var boundChannel = GetBoundChannel();
          var rowNo = boundChannel != null ? boundChannel.RowNumber.ToString() : "?";
          var newEntryValue = string.Format(Resources.OscilloscopeChannelDataEntry_UpdateBindedToChannelDescription_With_Ch___0__, rowNo);
          object enumKey = OscilloscopeChannelBinding.IsBoundToAnotherChannel;
          int bindedToChannelIndex;
          try
          {
            bindedToChannelIndex = _bindings.IndexOf(_bindings.First(od => od.Key.Equals(enumKey)));
          }
          catch
          {
            bindedToChannelIndex = -1;
          }

          var newEntry = true;
          if (bindedToChannelIndex < 0)
          {
            object nextEnumKey = OscilloscopeChannelBinding.BindToOtherChannel;
            bindedToChannelIndex = _bindings.IndexOf(_bindings.First(od => od.Key.Equals(nextEnumKey)));
          }
          else
          {
            if (_bindings[bindedToChannelIndex].Value.Equals(newEntryValue))
            {
              return;
            }
            newEntry = false;
          }

          var newBindingEntry = new KeyValuePair<object, string>(enumKey, newEntryValue);
          if (newEntry)
          {
            _bindings.Insert(bindedToChannelIndex, newBindingEntry);
          }
          else
          {
            _bindings[bindedToChannelIndex] = newBindingEntry;
          }

          OnPropertyChanged(nameof(Binding));
          OnPropertyChanged(nameof(BindingToolTip));
        }
      }
    }

    /// <summary>
    /// Moves the current curve into the history, creating the history when needed. At most the
    /// largest OscilloscopeOverlap value minus one curves are kept, and the oldest is dropped
    /// first. With the Ch1 overlap setting a non-zero raw range is zeroed without events. The old
    /// curve is unsubscribed and the new one becomes active, with a change event.
    /// </summary>
    ObservableSampledValuesCollection ResetActiveCurve(ObservableSampledValuesCollection newActiveCurve)
    {
      if (_activeCurve != null)
      {
        if (_curvesHistory == null)
        {
          _curvesHistory = [];
          _curvesHistoryReadOnly = new ReadOnlyObservableCollection<ISampledValuesCollection>(_curvesHistory);
        }

        var prevActiveCurve = _activeCurve;
        _curvesHistory.Add(prevActiveCurve);
        var overlap = (sbyte)Enum.GetValues(typeof(OscilloscopeOverlap)).Cast<OscilloscopeOverlap>().Max() - 1;
        if (_curvesHistory.Count > overlap)
        {
          _curvesHistory.RemoveAt(0);
        }
        if ((OscilloscopeOverlap)_oscilloscopeService.OscilloscopeOverlap == OscilloscopeOverlap.Ch1)
        {
          if (_ascentYAxis != _descentYAxis)
          {
            _ascentYAxis = 0;
            _descentYAxis = 0;
          }
        }
        OnPropertyChanged(nameof(CurvesHistory));
        prevActiveCurve.RemoveSubscribers();
      }
      _ = SetProperty(ref _activeCurve, newActiveCurve, SetPropertyFlag.OnPropertyChanged, nameof(ActiveCurve));
      return newActiveCurve;
    }

    /// <summary>
    /// A sample from another iteration archives the current curve: a sample with iteration 3
    /// arriving while curve 2 is active starts curve 3.
    /// </summary>
    ObservableSampledValuesCollection GetActiveCurve(ulong samplerIteration)
    {
      return _activeCurve == null || _activeCurve.SamplerIteration != samplerIteration ? ResetActiveCurve(new ObservableSampledValuesCollection(samplerIteration)) : _activeCurve;
    }

    /// <summary>
    /// Builds a data item from the base item plus the channel settings listed here. They are read
    /// through the getters, so limits and offsets show 0 when the current scaling mode does not use
    /// them.
    /// </summary>
    public override DataEntryBaseItem ToDataItem()
    {
      return new OscilloscopeChannelDataItem(base.ToDataItem() as ObjectDictionaryDataItem<int>)
      {
        Enabled = Enabled,
        SystemID = SystemID,
        Color = ColorValue,
        Binding = Binding,
        BindedToChannelID = BindedToChannelID,
        AutoScaling = AutoScaling,
        MinYAxis = MinYAxis,
        MaxYAxis = MaxYAxis,
        MinYAxisOffset = MinYAxisOffset,
        MaxYAxisOffset = MaxYAxisOffset,
        IsSafeValue = IsSafeValue
      };
    }
  }
}
