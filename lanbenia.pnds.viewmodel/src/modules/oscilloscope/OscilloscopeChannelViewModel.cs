/*
 * Turns one oscilloscope channel's data entry into plot series and passes its setting changes on
 * as changes of this view model's properties. The constructor subscribes to the entry's
 * PropertyChanged and to the CollectionChanged events of its active curve and curve history. When
 * the entry swaps either collection, the handler detaches from the old one and attaches to the
 * new. Samples added to the active curve are appended to the current series, while any other kind
 * of change rebuilds a fresh series from the whole curve. The history is rebuilt as a new list on
 * every change, and Dispose removes all three subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.operations;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.techbase.general;

namespace lanbenia.pnds.viewmodel.modules.oscilloscope;

/// <summary>
/// One shown channel of an oscilloscope: the channel's settings, the samples of the run in
/// progress as a series that grows while the sampler delivers, and the series of earlier runs.
/// </summary>
public sealed class OscilloscopeChannelViewModel : ObservableObject, IOscilloscopeChannelViewModel, IDisposable
{
    /// <summary>
    /// The exact instance whose CollectionChanged is subscribed, kept so the handler can be removed
    /// from that same instance when it is replaced or on Dispose.
    /// </summary>
    private IObservableSampledValuesCollection? _activeCurve;
    private INotifyCollectionChanged? _curvesHistory;
    /// <summary>
    /// The series of the current run; a reattach replaces it with a new instance rather than
    /// clearing it, so a holder of the old reference keeps the old samples until it re-reads
    /// DataSeries.
    /// </summary>
    private PnDOscDataSeries _dataSeries = new();
    /// <summary>
    /// Only ever replaced as a whole, never changed in place.
    /// </summary>
    private IReadOnlyList<IPnDOscDataSeries> _historicalDataSeries = [];
    /// <summary>
    /// Makes a second Dispose a no-op.
    /// </summary>
    private bool _disposed;

    public OscilloscopeChannelViewModel(OscilloscopeChannelDataEntry oscilloscopeChannel, Guid oscilloscopeID)
    {
        OscilloscopeChannel = oscilloscopeChannel;
        OscilloscopeID = oscilloscopeID;
        OscilloscopeChannel.PropertyChanged += OnChannelPropertyChanged;
        // Both calls build the series from what the entry already holds, so DataSeries and
        // HistoricalDataSeries are filled before anything binds to them.
        AttachCurvesHistory();
        AttachActiveCurve();
    }

    public OscilloscopeChannelDataEntry OscilloscopeChannel { get; }

    /// <summary>
    /// The oscilloscope whose settings hold the channel.
    /// </summary>
    public Guid OscilloscopeID { get; }

    public string Description => OscilloscopeChannel.ChannelName ?? string.Empty;

    /// <summary>
    /// The name of the channel's system when it is not the current one, else empty.
    /// </summary>
    public string OptionalSystemName => OscilloscopeChannel.UsingCurrentSystem ? string.Empty : OscilloscopeChannel.ChannelSystemName ?? string.Empty;

    public string Unit => EnumHelper.GetDescription(OscilloscopeChannel.Unit);

    public IPnDOscDataSeries DataSeries => _dataSeries;

    public IReadOnlyList<IPnDOscDataSeries> HistoricalDataSeries => _historicalDataSeries;

    public double Min
    {
        get => OscilloscopeChannel.MinYAxis;
        // The entry stores whole numbers, so the bound is rounded with Math.Round's default
        // to-even rule: 2.5 gives 2, 3.5 gives 4 and -1.6 gives -2. The setter raises nothing
        // itself; Min is announced again only when the entry reports MinYAxis in
        // OnChannelPropertyChanged.
        set => OscilloscopeChannel.MinYAxis = (long)Math.Round(value);
    }

    public double Max
    {
        get => OscilloscopeChannel.MaxYAxis;
        set => OscilloscopeChannel.MaxYAxis = (long)Math.Round(value);
    }

    public bool BoundToChannel => OscilloscopeChannel.Binding == OscilloscopeChannelBinding.IsBoundToAnotherChannel;

    public bool IsHidden => OscilloscopeChannel.Hidden;

    public OscilloscopeLineStyle LineStyle => OscilloscopeChannel.LineStyle;

    public OscilloscopeMarkStyle MarkStyle => OscilloscopeChannel.MarkStyle;

    public OscilloscopeDataFormat DataFormat => OscilloscopeChannel.DataFormat;

    public byte BitNumber => OscilloscopeChannel.BitNumber;

    public Color Color => OscilloscopeChannel.Color;

    /// <summary>
    /// The value in hex, as wide as the channel's object dictionary entry.
    /// </summary>
    public string GetValueAsHex(long value)
    {
        // A length of 8 picks HEX_8 and 16 picks HEX_16; every other length falls back to HEX_32.
        ODFormatEnum format = ValueConverter.GetDataTypeLength(OscilloscopeChannel.ValueType) switch
        {
            8 => ODFormatEnum.HEX_8,
            16 => ODFormatEnum.HEX_16,
            _ => ODFormatEnum.HEX_32,
        };
        return ValueConverter.FormatIntValue(value, format);
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        // Removes the entry's reference to this object through the handler, so a disposed view
        // model stops reacting to the channel.
        OscilloscopeChannel.PropertyChanged -= OnChannelPropertyChanged;
        if (_activeCurve != null)
        {
            _activeCurve.CollectionChanged -= OnActiveCurveChanged;
        }
        if (_curvesHistory != null)
        {
            _curvesHistory.CollectionChanged -= OnCurvesHistoryChanged;
        }
    }

    private void OnChannelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Names not listed here are ignored, so changes of the channel name, system or unit raise
        // nothing for Description, OptionalSystemName or Unit.
        switch (e.PropertyName)
        {
            case nameof(OscilloscopeChannelDataEntry.ActiveCurve):
                // A replaced collection has to be resubscribed and reread, not just announced.
                AttachActiveCurve();
                break;
            case nameof(OscilloscopeChannelDataEntry.CurvesHistory):
                AttachCurvesHistory();
                break;
            case nameof(OscilloscopeChannelDataEntry.Hidden):
                OnPropertyChanged(nameof(IsHidden));
                break;
            case nameof(OscilloscopeChannelDataEntry.MinYAxis):
                OnPropertyChanged(nameof(Min));
                break;
            case nameof(OscilloscopeChannelDataEntry.MaxYAxis):
                OnPropertyChanged(nameof(Max));
                break;
            case nameof(OscilloscopeChannelDataEntry.Binding):
                OnPropertyChanged(nameof(BoundToChannel));
                break;
            case nameof(OscilloscopeChannelDataEntry.LineStyle):
            case nameof(OscilloscopeChannelDataEntry.MarkStyle):
            case nameof(OscilloscopeChannelDataEntry.DataFormat):
            case nameof(OscilloscopeChannelDataEntry.BitNumber):
            case nameof(OscilloscopeChannelDataEntry.Color):
                // These entry property names equal the view model's own property names, so the
                // name is forwarded unchanged.
                OnPropertyChanged(e.PropertyName);
                break;
        }
    }

    /// <summary>
    /// A new run starts a new series; the samples the run already holds go in first.
    /// </summary>
    private void AttachActiveCurve()
    {
        // Without this, the old curve's additions would still reach OnActiveCurveChanged and land
        // in the new _dataSeries.
        if (_activeCurve != null)
        {
            _activeCurve.CollectionChanged -= OnActiveCurveChanged;
        }

        _activeCurve = OscilloscopeChannel.ActiveCurve;
        // The series is filled before it is published, so DataSeries is announced once with all
        // existing samples.
        PnDOscDataSeries dataSeries = new();
        if (_activeCurve != null)
        {
            _activeCurve.CollectionChanged += OnActiveCurveChanged;
            // ToList copies the samples first, and the loop walks that copy.
            foreach (IObjectDictionaryEntryMeasuredValue sample in _activeCurve.ToList())
            {
                AddSample(dataSeries, sample);
            }
        }

        _dataSeries = dataSeries;
        OnPropertyChanged(nameof(DataSeries));
    }

    private void OnActiveCurveChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // For example, an Add event carrying three samples makes three AddData calls on the
        // current series, in event order.
        if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
        {
            foreach (IObjectDictionaryEntryMeasuredValue sample in e.NewItems)
            {
                AddSample(_dataSeries, sample);
            }
        }
        else if (e.Action != NotifyCollectionChangedAction.Add)
        {
            AttachActiveCurve();
        }
    }

    private void AttachCurvesHistory()
    {
        if (_curvesHistory != null)
        {
            _curvesHistory.CollectionChanged -= OnCurvesHistoryChanged;
        }

        // May be null, in which case HistoricalDataSeries becomes an empty list.
        _curvesHistory = OscilloscopeChannel.CurvesHistory;
        if (_curvesHistory != null)
        {
            _curvesHistory.CollectionChanged += OnCurvesHistoryChanged;
        }

        UpdateHistoricalDataSeries();
    }

    private void OnCurvesHistoryChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Any kind of change rebuilds every historical series, so the work grows with the number
        // of runs times their samples.
        UpdateHistoricalDataSeries();
    }

    private void UpdateHistoricalDataSeries()
    {
        List<IPnDOscDataSeries> historicalDataSeries = [];
        // Reads the entry's current CurvesHistory, with a null history giving no series; each
        // curve becomes its own series, in collection order.
        foreach (ISampledValuesCollection curve in OscilloscopeChannel.CurvesHistory?.ToList() ?? [])
        {
            PnDOscDataSeries dataSeries = new();
            foreach (IObjectDictionaryEntryMeasuredValue sample in curve)
            {
                AddSample(dataSeries, sample);
            }
            historicalDataSeries.Add(dataSeries);
        }

        // A new list instance each time, so bindings see a changed reference.
        _historicalDataSeries = historicalDataSeries;
        OnPropertyChanged(nameof(HistoricalDataSeries));
    }

    private static void AddSample(PnDOscDataSeries dataSeries, IObjectDictionaryEntryMeasuredValue sample)
    {
        // Each sample is passed on as its Time and then its Value.
        dataSeries.AddData(sample.Time, sample.Value);
    }
}
