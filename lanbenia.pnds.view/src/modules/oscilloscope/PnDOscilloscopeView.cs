/*
 * Renders oscilloscope channels into a WriteableBitmap and lays crosshair, selection and
 * value-readout elements on a canvas above it. Channel collections are tracked by subscribing to
 * each channel and its data series. Each subscribed channel keeps a ChannelIterators entry whose
 * start and end iterators bracket the visible time window; SubscribeChannel and
 * OnViewPortWorldChanged position them. Draw clears the bitmap, paints faded historical series,
 * then current series, then dotted time and value guide lines, and ends with UpdateMarker. The
 * time tick positions recorded while drawing guide lines are later used to turn the mouse X into a
 * time for the tooltip grid.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.viewmodel.modules.oscilloscope;
using lanbenia.techbase.numeric;

namespace lanbenia.pnds.view.modules.oscilloscope;

/// <summary>
/// View holding the per-channel iterator table, the drawing bitmap and the overlay elements;
/// StartTime, EndTime, ScaleWidth, the mouse flags and Container are not declared here and come
/// from the base class.
/// </summary>
internal class PnDOscilloscopeView : PnDOscilloscopeViewBase
{
    private readonly IPnDOscDataAxisContainer _dataAxisContainer;
    /// <summary>
    /// One entry per subscribed channel. Draw does nothing until every channel in _channels has an
    /// entry here, and the tooltip walks these keys rather than _channels.
    /// </summary>
    private readonly Dictionary<IOscilloscopeChannelViewModel, ChannelIterators> _iterators = new();
    /// <summary>
    /// Tooltip throttle state: the time and cursor position of the last refresh, plus a flag set
    /// while FillCurrentInfo runs; UpdateMarker reads all three to skip redundant refreshes.
    /// </summary>
    private DateTime _lastTooltipUpdate = DateTime.MinValue;
    private Point? _lastTooltipPosition;
    private bool _tooltipUpdating;
    /// <summary>
    /// Slack in ImageViewport units when choosing which time ticks count as visible: a tick up to 1
    /// unit beyond either edge of the image is still reported.
    /// </summary>
    private const double TickOutsideTolerance = 1;
    /// <summary>
    /// Half-size in pixels of a circle mark, so a mark at (x, y) covers x-2..x+2 and y-2..y+2.
    /// </summary>
    private const byte radiusOfMark = 2;
    private const byte strokeThickness = 2;
    /// <summary>
    /// Each entry pairs a tick's X in ImageViewport coordinates with its time. Every
    /// DrawTimeGuideLines call rebuilds the list, so the tooltip interpolates with the ticks of the
    /// last full redraw.
    /// </summary>
    private List<(double x, double timeTick)> _curentTimeTicks = [];
    /// <summary>
    /// Replaced on every size change of the image; Draw returns at once while it is null.
    /// </summary>
    private WriteableBitmap _writeableBmp;
    private readonly Line _markerHLine = new();
    private readonly Line _markerVLine = new();
    private readonly Line _selectionStartMarkerHLine = new();
    private readonly Line _selectionStartMarkerVLine = new();
    private readonly Rectangle _selectionRectangle = new();
    private readonly StackPanel _currentInfoStackPanel = new();
    private readonly TextBlock _currentInfoTextBlock = new();
    private readonly DataGrid _currentInfoItemsDataGrid = new();
    private readonly Canvas _markerCanvas = new();
    private ReadOnlyObservableCollection<IOscilloscopeChannelViewModel> _channels;
    private readonly TextBlock _measuringTextBlock = new();
    /// <summary>
    /// Its colour is reset on each tooltip update and pushed to the container's Crosshair property,
    /// which the marker lines and the selection rectangle bind their brushes to.
    /// </summary>
    private readonly SolidColorBrush CrosshairBrush = new();
    private List<CustomDataGridRow> _collectionToolTip;
    /// <summary>
    /// Setting this also shows the grid when the list has at least one row and collapses it when
    /// the list is empty. A null value is ignored and leaves both the list and the grid as they
    /// were. Changing the list in place does not run this logic.
    /// </summary>
    private List<CustomDataGridRow> CollectionToolTip
    {
        get => _collectionToolTip;
        set
        {
            if (value == null)
            {
                return;
            }

            if (value.Count >= 1)
            {
                if (_currentInfoItemsDataGrid.Visibility != Visibility.Visible)
                {
                    _currentInfoItemsDataGrid.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (_currentInfoItemsDataGrid.Visibility != Visibility.Collapsed)
                {
                    _currentInfoItemsDataGrid.Visibility = Visibility.Collapsed;
                }
            }

            _collectionToolTip = value;
            NotifyPropertyChanged(nameof(CollectionToolTip));
        }
    }

    /// <summary>
    /// Points the default style key at this type, so a style keyed by PnDOscilloscopeView is
    /// applied to it.
    /// </summary>
    static PnDOscilloscopeView()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(PnDOscilloscopeView), new FrameworkPropertyMetadata(typeof(PnDOscilloscopeView)));
    }

    /// <summary>
    /// Builds every overlay element once; later code only moves them and toggles their visibility.
    /// The 100 by 100 bitmap is a placeholder until ViewPortContainerSizeChanged makes one at the
    /// element's pixel size, and Stretch.Fill scales whichever bitmap is current to the image area.
    /// </summary>
    public PnDOscilloscopeView(IPnDOscilloscopeViewContainer container, IPnDOscDataAxisContainer dataAxisContainer)
        : base(container)
    {
        _writeableBmp = BitmapFactory.New(100, 100);
        ImageViewport.Source = _writeableBmp;
        ImageViewport.HorizontalAlignment = HorizontalAlignment.Stretch;
        ImageViewport.VerticalAlignment = VerticalAlignment.Stretch;
        ImageViewport.Stretch = Stretch.Fill;

        // The measuring block is never shown. It stays in the canvas so MeasureString can size
        // tooltip rows and time labels. The overlays are made non-hit-testable so mouse input
        // passes through to the view underneath.
        _measuringTextBlock.IsHitTestVisible = false;
        _measuringTextBlock.Visibility = Visibility.Collapsed;
        _markerCanvas.Children.Add(_measuringTextBlock);
        _markerCanvas.IsHitTestVisible = false;

        _markerHLine.IsHitTestVisible = false;
        _markerVLine.IsHitTestVisible = false;
        _selectionStartMarkerHLine.IsHitTestVisible = false;
        _selectionStartMarkerVLine.IsHitTestVisible = false;
        _selectionRectangle.IsHitTestVisible = false;

        _currentInfoStackPanel.Orientation = Orientation.Vertical;
        _currentInfoStackPanel.Children.Add(_currentInfoTextBlock);
        _currentInfoStackPanel.Children.Add(_currentInfoItemsDataGrid);

        DataGridTextColumn unit = new();
        DataGridTextColumn signalname = new();
        DataGridTextColumn currentValue = new();
        DataGridTemplateColumn currentColor = new();

        // Row height is bound per row to the measured height of that row's description, so
        // two-line descriptions get taller rows.
        _currentInfoItemsDataGrid.SetBinding(DataGrid.RowHeightProperty, new Binding(nameof(CustomDataGridRow.RowHeight)));
        unit.Binding = new Binding(nameof(CustomDataGridRow.Unit))
        {
            Mode = BindingMode.OneWay
        };
        unit.Header = "Unit";
        signalname.Binding = new Binding(nameof(CustomDataGridRow.Description))
        {
            Mode = BindingMode.OneWay
        };
        signalname.Header = "Description";

        currentValue.Binding = new Binding(nameof(CustomDataGridRow.ActualValue))
        {
            Mode = BindingMode.OneWay
        };
        currentValue.CellStyle = new Style
        {
            Setters = { new Setter(HorizontalAlignmentProperty, HorizontalAlignment.Right), new Setter(VerticalAlignmentProperty, VerticalAlignment.Center) }
        };
        currentValue.Header = "Value";
        // Colour column: each cell is a Rectangle whose fill and stroke come from the row's
        // brushes, with SizeRectangle used for both width and height to give a square swatch.
        DataTemplate dataTemp = new(typeof(Rectangle));
        var rectangleFactory = new FrameworkElementFactory(typeof(Rectangle));
        Binding fillPropertyBinding = new(nameof(CustomDataGridRow.ColorRectangle))
        {
            Mode = BindingMode.OneWay
        };
        Binding strokePropertyBinding = new(nameof(CustomDataGridRow.ColorStroke))
        {
            Mode = BindingMode.OneWay
        };
        Binding widthPropertyBinding = new(nameof(CustomDataGridRow.SizeRectangle))
        {
            Mode = BindingMode.OneWay
        };
        Binding heightPropertyBinding = new(nameof(CustomDataGridRow.SizeRectangle))
        {
            Mode = BindingMode.OneWay
        };
        rectangleFactory.SetBinding(Shape.FillProperty, fillPropertyBinding);
        rectangleFactory.SetBinding(Shape.StrokeProperty, strokePropertyBinding);
        rectangleFactory.SetBinding(WidthProperty, widthPropertyBinding);
        rectangleFactory.SetBinding(HeightProperty, heightPropertyBinding);
        currentColor.CellTemplate = dataTemp;
        currentColor.CellTemplate.VisualTree = rectangleFactory;
        currentColor.Header = "Color";

        _currentInfoItemsDataGrid.CanUserAddRows = false;
        _currentInfoItemsDataGrid.CanUserDeleteRows = false;
        _currentInfoItemsDataGrid.AutoGenerateColumns = false;
        _currentInfoItemsDataGrid.Columns.Add(currentColor);
        _currentInfoItemsDataGrid.Columns.Add(signalname);
        _currentInfoItemsDataGrid.Columns.Add(unit);
        _currentInfoItemsDataGrid.Columns.Add(currentValue);
        // Seeds an empty list through the setter, which collapses the grid until rows arrive. The
        // grid is bound to this list instance here, and UpdateToolTipItems rebinds it after each
        // replacement.
        CollectionToolTip = [];

        _currentInfoItemsDataGrid.ItemsSource = CollectionToolTip;
        _currentInfoItemsDataGrid.GridLinesVisibility = DataGridGridLinesVisibility.None;
        _currentInfoTextBlock.Margin = new Thickness(5);

        // Crosshair lines and the selection rectangle all take their brush from the container's
        // Crosshair property, so changing that one property recolours them together.
        BindingOperations.SetBinding(_markerHLine, Shape.StrokeProperty, new Binding { Path = new PropertyPath("Crosshair"), Source = container });
        BindingOperations.SetBinding(_markerVLine, Shape.StrokeProperty, new Binding { Path = new PropertyPath("Crosshair"), Source = container });

        _markerHLine.StrokeThickness = 1.0d;
        _markerVLine.StrokeThickness = 1.0d;

        _markerHLine.Visibility = Visibility.Collapsed;
        _markerVLine.Visibility = Visibility.Collapsed;

        _markerHLine.X1 = 0.0d;
        _markerVLine.Y1 = 0.0d;

        // Inside the marker canvas the lines and the info panel get the highest Z index and the
        // selection rectangle two below, so lines and readout stay drawn over the shaded
        // rectangle.
        Panel.SetZIndex(_markerHLine, int.MaxValue);
        Panel.SetZIndex(_markerVLine, int.MaxValue);

        BindingOperations.SetBinding(_selectionStartMarkerHLine, Shape.StrokeProperty, new Binding { Path = new PropertyPath("Crosshair"), Source = container });
        BindingOperations.SetBinding(_selectionStartMarkerVLine, Shape.StrokeProperty, new Binding { Path = new PropertyPath("Crosshair"), Source = container });

        _selectionStartMarkerHLine.StrokeThickness = 1.0d;
        _selectionStartMarkerVLine.StrokeThickness = 1.0d;

        _selectionStartMarkerHLine.Visibility = Visibility.Collapsed;
        _selectionStartMarkerVLine.Visibility = Visibility.Collapsed;

        _selectionStartMarkerHLine.X1 = 0.0d;
        _selectionStartMarkerVLine.Y1 = 0.0d;

        Panel.SetZIndex(_selectionStartMarkerHLine, int.MaxValue);
        Panel.SetZIndex(_selectionStartMarkerVLine, int.MaxValue);

        BindingOperations.SetBinding(_selectionRectangle, Shape.FillProperty, new Binding { Path = new PropertyPath("Crosshair"), Source = container });
        _selectionRectangle.Opacity = 0.3d;
        _selectionRectangle.Visibility = Visibility.Collapsed;
        Panel.SetZIndex(_selectionRectangle, int.MaxValue - 2);

        _currentInfoStackPanel.Opacity = 0.5d;
        _currentInfoStackPanel.Visibility = Visibility.Collapsed;
        Panel.SetZIndex(_currentInfoStackPanel, int.MaxValue);

        Children.Add(_markerCanvas);
        Panel.SetZIndex(_markerCanvas, int.MaxValue - 1);
        _markerCanvas.Children.Add(_selectionRectangle);
        _markerCanvas.Children.Add(_currentInfoStackPanel);
        _markerCanvas.Children.Add(_markerHLine);
        _markerCanvas.Children.Add(_markerVLine);
        _markerCanvas.Children.Add(_selectionStartMarkerHLine);
        _markerCanvas.Children.Add(_selectionStartMarkerVLine);

        // Removing the handler before adding it keeps a single subscription to the per-frame
        // rendering event; the same pattern is used for the size and property events below.
        CompositionTarget.Rendering -= CompositionTargetRendering;
        CompositionTarget.Rendering += CompositionTargetRendering;

        ImageViewport.SizeChanged -= ViewPortContainerSizeChanged;
        ImageViewport.SizeChanged += ViewPortContainerSizeChanged;

        _dataAxisContainer = dataAxisContainer;
        _dataAxisContainer.PropertyChanged -= _dataAxisContainer_PropertyChanged;
        _dataAxisContainer.PropertyChanged += _dataAxisContainer_PropertyChanged;
    }

    /// <summary>
    /// Any property change on the axis container only requests a redraw, which then reads TickCount
    /// again through VerticalTickCount.
    /// </summary>
    private void _dataAxisContainer_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        Container.SetNeedsRedraw();
    }

    public override event TimeTicksChangedEventHandler? TimeTicksChanged;
    public override event ViewPortChangedEventHandler? ViewPortWorldChanged;

    public override ReadOnlyObservableCollection<IOscilloscopeChannelViewModel> Channels
    {
        get => _channels;
        // Drops iterators and handlers for the channels of the previous collection, then creates
        // them for the new one before hooking its CollectionChanged event. A null value leaves no
        // channels subscribed.
        set
        {
            UnsubscribeFromChannelCollection(_channels);
            _channels = value;
            SubscribeToChannelCollection(_channels);

            if (_channels != null)
            {
                ((System.Collections.Specialized.INotifyCollectionChanged)_channels).CollectionChanged -= ChannelsCollectionChanged;
                ((System.Collections.Specialized.INotifyCollectionChanged)_channels).CollectionChanged += ChannelsCollectionChanged;
            }

            Container.SetNeedsRedraw();
        }
    }

    /// <summary>
    /// Number of horizontal guide lines, read from the data axis container on every full draw.
    /// </summary>
    private int VerticalTickCount => _dataAxisContainer.TickCount;

    /// <summary>
    /// Repositions each stored iterator for the new time window. The start iterator goes to the
    /// last sample at or before StartTime and the end iterator to the first sample at or after
    /// EndTime, so segments that cross either edge are still drawn. Only the first
    /// HistorySeriesShown historical pairs are moved. forcedUpdate suppresses the ViewPortWorld
    /// notification, but ViewPortWorldChanged is still raised.
    /// </summary>
    protected override void OnViewPortWorldChanged(bool forcedUpdate = false)
    {
        foreach (var (channel, iterators) in _iterators)
        {
            iterators.StartIterator.FindLastLessOrEqual(StartTime);
            iterators.EndIterator.FindFirstEqualOrGreater(EndTime);

            for (int i = 0, j = Math.Min(Container.HistorySeriesShown, iterators.HistoryStartInterators.Count); i < j; i++)
            {
                iterators.HistoryStartInterators[i].FindLastLessOrEqual(StartTime);
                iterators.HistoryEndInterators[i].FindFirstEqualOrGreater(EndTime);
            }
        }

        Container.SetNeedsRedraw();

        ViewPortWorldChanged?.Invoke(this);

        if (!forcedUpdate)
        {
            NotifyPropertyChanged(nameof(ViewPortWorld));
        }
    }

    /// <summary>
    /// With forceDrawDataCharts false only the overlay is refreshed through UpdateMarker. With true
    /// the whole bitmap is repainted inside a single bitmap context shared by all drawing calls.
    /// </summary>
    protected override void Draw(bool forceDrawDataCharts)
    {
        if (_writeableBmp is null)
        {
            return;
        }

        // ALERT: Skip updating the image when the data series has not been registered to the module.
        if (_channels is null || _channels.Any(c => !_iterators.ContainsKey(c)))
        {
            return;
        }

        if (forceDrawDataCharts)
        {
            using (_writeableBmp.GetBitmapContext())
            {
                _writeableBmp.Clear(Container.DrawingBackground);

                if (_channels is not null)
                {
                    // Largest historical series count among subscribed channels, capped at
                    // HistorySeriesShown; the flag only seeds the value from the first channel.
                    // Example: channels with 2 and 5 histories and HistorySeriesShown 3 give three
                    // passes.
                    int maxHistoricalSeriesCount = 0;

                    bool maxHistoricalSeriesCountInitiated = false;

                    foreach (var channel in _channels)
                    {
                        if (_iterators.ContainsKey(channel))
                        {
                            ChannelIterators iterators = _iterators[channel];
                            if (!maxHistoricalSeriesCountInitiated)
                            {
                                maxHistoricalSeriesCount = iterators.HistoryStartInterators.Count;
                                maxHistoricalSeriesCountInitiated = true;
                            }
                            else
                            {
                                maxHistoricalSeriesCount = Math.Max(maxHistoricalSeriesCount, iterators.HistoryStartInterators.Count);
                            }
                        }
                    }

                    maxHistoricalSeriesCount = Math.Min(Container.HistorySeriesShown, maxHistoricalSeriesCount);

                    // Historical passes run from the oldest index down to 0, so newer history
                    // paints over older, and all history is painted before any current series.
                    for (int j = maxHistoricalSeriesCount - 1; j >= 0; j--)
                    {
                        foreach (IOscilloscopeChannelViewModel channel in _channels)
                        {
                            if (_iterators.ContainsKey(channel))
                            {
                                ChannelIterators iterators = _iterators[channel];
                                int count = Math.Min(Container.HistorySeriesShown, iterators.HistoryStartInterators.Count);
                                double channelMin = channel.Min;
                                double channelMax = channel.Max;
                                // An inverted range is collapsed to its minimum. DrawDataSeries
                                // then widens an empty range by one on each side.
                                if (channelMax < channelMin)
                                {
                                    channelMax = channelMin;
                                }

                                if (j < count && j < channel.HistoricalDataSeries.Count)
                                {
                                    IPnDOscDataSeries data = channel.HistoricalDataSeries[j];
                                    Color alphaColor = channel.Color;
                                    // Older history is more transparent: the integer step
                                    // 255/(count+1) lowers the alpha per index. With count 3 the
                                    // step is 63, so j=0 gets alpha 192 and j=2 gets 66.
                                    // AlphaBlend then premixes the colour with the background into
                                    // an opaque one.
                                    alphaColor.A = (byte)(255 - (255 / (count + 1) * (j + 1)));
                                    alphaColor = AlphaBlend(Container.DrawingBackground, alphaColor);
                                    IPnDOscDataSeriesIterator startIterator = iterators.HistoryStartInterators[j];
                                    IPnDOscDataSeriesIterator endIterator = iterators.HistoryEndInterators[j];

                                    // Series with fewer than two samples, and hidden channels, are
                                    // skipped.
                                    if (data.Length > 1 && !channel.IsHidden)
                                    {
                                        DrawDataSeries(_writeableBmp, data, channelMin, channelMax, alphaColor, startIterator, endIterator, channel.LineStyle, channel.MarkStyle, channel.DataFormat,
                                            channel.BitNumber);
                                    }
                                }
                            }
                        }
                    }

                    // Current series are drawn last, in channel order, so later channels overlay
                    // earlier ones and all of them overlay the history.
                    foreach (IOscilloscopeChannelViewModel channel in _channels)
                    {
                        if (_iterators.ContainsKey(channel))
                        {
                            ChannelIterators iterators = _iterators[channel];
                            Color color = channel.Color;
                            IPnDOscDataSeries data = channel.DataSeries;
                            double channelMin = channel.Min;
                            double channelMax = channel.Max;
                            if (channelMax < channelMin)
                            {
                                channelMax = channelMin;
                            }

                            IPnDOscDataSeriesIterator startIterator = iterators.StartIterator;
                            IPnDOscDataSeriesIterator endIterator = iterators.EndIterator;
                            if (data.Length > 1 && !channel.IsHidden)
                            {
                                DrawDataSeries(_writeableBmp, data, channelMin, channelMax, color, startIterator, endIterator, channel.LineStyle, channel.MarkStyle, channel.DataFormat, channel.BitNumber);
                            }
                        }
                    }
                }

                // Guide lines go on top of the series. DrawTimeGuideLines also refreshes the tick
                // table that the tooltip interpolates with.
                DrawTimeGuideLines(_writeableBmp);
                DrawHorizontalGuideLines(_writeableBmp);
            }

            // Makes the Image re-render the modified bitmap.
            ImageViewport.InvalidateVisual();
        }

        UpdateMarker();
    }

    /// <summary>
    /// With the mouse over the view, draws either the drag selection (both corner crosshairs and
    /// the shaded rectangle) or a single crosshair with the value readout; otherwise every overlay
    /// is hidden. Draw calls this at its end, including when the charts are not repainted.
    /// </summary>
    protected override void UpdateMarker()
    {
        if (MouseOver)
        {
            Point mouseStart = StartMousePoint;
            Point mouseEnd = Mouse.GetPosition(this);
            // Corners are sorted per axis so the rectangle width and height are never negative.
            // Example: a drag from (50, 80) to (20, 30) gives topLeft (20, 30) and bottomRight
            // (50, 80); both are then clamped into the view.
            Point topLeft = mouseStart;
            Point bottomRight = mouseEnd;

            if (topLeft.X > bottomRight.X)
            {
                topLeft.X = bottomRight.X;
                bottomRight.X = mouseStart.X;
            }

            if (topLeft.Y > bottomRight.Y)
            {
                topLeft.Y = bottomRight.Y;
                bottomRight.Y = mouseStart.Y;
            }

            topLeft = LimitPointIntoImageViewSize(topLeft);
            bottomRight = LimitPointIntoImageViewSize(bottomRight);

            // Line lengths are reset to the full image on every call, so they follow size changes.
            _markerHLine.X2 = ImageViewport.ActualWidth;
            _selectionStartMarkerHLine.X2 = ImageViewport.ActualWidth;
            _markerVLine.Y2 = ImageViewport.ActualHeight;
            _selectionStartMarkerVLine.Y2 = ImageViewport.ActualHeight;

            // Selection of wanted values, do not display the tooltip items.
            if (Selecting)
            {
                Canvas.SetLeft(_selectionRectangle, topLeft.X);
                Canvas.SetTop(_selectionRectangle, topLeft.Y);
                _selectionRectangle.Width = bottomRight.X - topLeft.X;
                _selectionRectangle.Height = bottomRight.Y - topLeft.Y;

                _markerHLine.Y1 = bottomRight.Y;
                _markerHLine.Y2 = bottomRight.Y;
                _selectionStartMarkerHLine.Y1 = topLeft.Y;
                _selectionStartMarkerHLine.Y2 = topLeft.Y;

                _markerVLine.X1 = bottomRight.X;
                _markerVLine.X2 = bottomRight.X;
                _selectionStartMarkerVLine.X1 = topLeft.X;
                _selectionStartMarkerVLine.X2 = topLeft.X;

                _markerHLine.Visibility = Visibility.Visible;
                _markerVLine.Visibility = Visibility.Visible;
                _selectionStartMarkerHLine.Visibility = Visibility.Visible;
                _selectionStartMarkerVLine.Visibility = Visibility.Visible;
                _selectionRectangle.Visibility = Visibility.Visible;
                _currentInfoStackPanel.Visibility = Visibility.Collapsed;
            }
            // No items selected to view, display the tooltip items.
            else
            {
                // IsMouseOver, the WPF property, is checked on top of the MouseOver flag before
                // the readout is shown.
                if (IsMouseOver)
                {
                    // This is quite ugly way to set the color of the item of tool tip, but this is the simplest.
                    _currentInfoStackPanel.Background = style.GenericResources.ReferenceBackgroundBrush;
                    _currentInfoTextBlock.Foreground = style.GenericResources.ReferencePrimaryBrush;
                    _currentInfoItemsDataGrid.VerticalGridLinesBrush = style.GenericResources.ReferencePrimaryBrush;
                    CrosshairBrush.Color = style.GenericResources.ReferenceBackgroundColor;
                    // Crosshair is pushed only when the container is the concrete PnDOscilloscope.
                    if (Container is PnDOscilloscope oscope)
                    {
                        oscope.Crosshair = CrosshairBrush;
                    }

                    // The readout sits 10 units right of and below the cursor.
                    Canvas.SetLeft(_currentInfoStackPanel, mouseEnd.X + 10);
                    Canvas.SetTop(_currentInfoStackPanel, mouseEnd.Y + 10);

                    // A refresh is skipped while a previous one is running. It is also skipped
                    // when the cursor has moved at most 0.1 on both axes within one second of the
                    // last refresh. A still cursor is therefore re-evaluated at most once a second
                    // while calls keep coming, and any movement refreshes at once.
                    bool shouldUpdate = !_tooltipUpdating;
                    if (!_tooltipUpdating && (DateTime.UtcNow - _lastTooltipUpdate) < new TimeSpan(0, 0, 0, 1) && _lastTooltipPosition.HasValue)
                    {
                        if (Math.Abs(_lastTooltipPosition.Value.X - mouseEnd.X) <= 0.1 && Math.Abs(_lastTooltipPosition.Value.Y - mouseEnd.Y) <= 0.1)
                        {
                            shouldUpdate = false;
                        }
                    }

                    if (shouldUpdate)
                    {
                        // _lastTooltipUpdate is stamped inside FillCurrentInfo, not here.
                        _lastTooltipPosition = mouseEnd;
                        FillCurrentInfo(EvaluateCurrentValues(mouseEnd));
                    }

                    _currentInfoStackPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    _currentInfoStackPanel.Visibility = Visibility.Collapsed;
                }

                _markerHLine.Y1 = mouseEnd.Y;
                _markerHLine.Y2 = mouseEnd.Y;

                _markerVLine.X1 = mouseEnd.X;
                _markerVLine.X2 = mouseEnd.X;

                _markerHLine.Visibility = Visibility.Visible;
                _markerVLine.Visibility = Visibility.Visible;
                _selectionStartMarkerHLine.Visibility = Visibility.Collapsed;
                _selectionStartMarkerVLine.Visibility = Visibility.Collapsed;
                _selectionRectangle.Visibility = Visibility.Collapsed;
            }
        }
        else
        {
            _selectionRectangle.Visibility = Visibility.Collapsed;
            _currentInfoStackPanel.Visibility = Visibility.Collapsed;
            _markerHLine.Visibility = Visibility.Collapsed;
            _markerVLine.Visibility = Visibility.Collapsed;
            _selectionStartMarkerHLine.Visibility = Visibility.Collapsed;
            _selectionStartMarkerVLine.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Turns the mouse X into a time using the stored tick table and collects each channel's
    /// display text at that time. Returns null when no tick lies at or left of the cursor or no
    /// tick follows it; FillCurrentInfo shows that as "No data".
    /// </summary>
    private Tuple<double, Dictionary<string, string>>? EvaluateCurrentValues(Point mousePoint)
    {
        (double x, double timeTick)? left = null;
        (double x, double timeTick)? right = null;
        // left becomes the first tick in ascending X that lies at or left of the cursor, which is
        // the lowest tick whenever the cursor is right of it; right is simply the next tick. Ticks
        // are evenly spaced in both X and time, so the ratio may exceed 1 and still extrapolates
        // correctly.
        foreach (var tt in _curentTimeTicks.OrderBy(tt => tt.x))
        {
            if (left is null)
            {
                if (mousePoint.X >= tt.x)
                {
                    left = tt;
                }
            }
            else
            {
                right = tt;
                break;
            }
        }

        if (left is not null && right is not null)
        {
            // Example: ticks (-50, 0) and (50, 100) with the cursor at X 150 give rat 2.0 and a
            // time of 200.
            double rat = (mousePoint.X - left.Value.x) / (right.Value.x - left.Value.x);
            double time = ((right.Value.timeTick - left.Value.timeTick) * rat) + left.Value.timeTick;
            Dictionary<string, string> listActualValues = [];
            try
            {
                foreach (var channel in _iterators.Keys)
                {
                    // Each channel gets a fresh iterator, so the drawing iterators keep their
                    // positions. The value shown is the first sample at or after the time, and
                    // channels with no such sample are left out.
                    IPnDOscDataSeriesIterator? iterator = channel?.DataSeries?.GetIterator();
                    if (iterator != null && iterator.FindFirstEqualOrGreater(time))
                    {
                        double value = iterator.Value.Value;
                        string displayValue;

                        // The casts for Integer and Hex truncate toward zero. Bit shows the
                        // channel's selected bit of the value cast to uint, and any other format
                        // uses one decimal place.
                        switch (channel.DataFormat)
                        {
                            case OscilloscopeDataFormat.Integer:
                                displayValue = ((long)value).ToString();
                                break;
                            case OscilloscopeDataFormat.Hex:
                                if (channel is OscilloscopeChannelViewModel specificChannel)
                                {
                                    displayValue = specificChannel.GetValueAsHex((long)value);
                                }
                                else
                                {
                                    displayValue = ((long)value).ToString("F1");
                                }

                                break;
                            case OscilloscopeDataFormat.Bit:
                                displayValue = BinaryConvertor.GetBit((uint)value, channel.BitNumber) ? "1" : "0";
                                break;
                            default:
                                displayValue = value.ToString("F1");
                                break;
                        }

                        string key = channel.Description;

                        // Concrete channels get a row-number prefix that matches the key
                        // UpdateToolTipItems rebuilds. Other channel types keep the bare
                        // description and never get a tooltip row.
                        if (channel is OscilloscopeChannelViewModel labeledChannel)
                        {
                            key = $"[{labeledChannel.OscilloscopeChannel.RowNumber}] {labeledChannel.Description}";
                        }

                        // Dictionary.Add throws ArgumentException on a repeated key. The catch
                        // below then ends the loop, and the values collected so far are still
                        // returned.
                        listActualValues.Add(key, displayValue);
                    }
                }
            }
            catch (ArgumentException)
            {
            }

            return new Tuple<double, Dictionary<string, string>>(time, listActualValues);
        }

        return null;
    }

    /// <summary>
    /// Updates the item list on mouse over chart.
    /// </summary>
    private void UpdateToolTipItems(Dictionary<string, string> listActualValues)
    {
        // Only non-hidden OscilloscopeChannelViewModel channels that have an entry in
        // listActualValues get a row, in _iterators order. A system name, when present, goes on a
        // second line of the description, and the row height is measured from that text.
        List<CustomDataGridRow> collectionOfItems = [];

        foreach (var channel in _iterators.Keys)
        {
            if (channel is OscilloscopeChannelViewModel scChannel && scChannel.IsHidden == false)
            {
                string key = $"[{scChannel.OscilloscopeChannel.RowNumber}] {scChannel.Description}";
                string displayValue;

                if (listActualValues.TryGetValue(key, out displayValue))
                {
                    CustomDataGridRow currentVals = new()
                    {
                        ColorStroke =
                        {
                            Color = style.GenericResources.ReferencePrimaryColor
                        },
                        ColorRectangle =
                        {
                            Color = channel.Color
                        },
                        Unit = channel.Unit,
                        ActualValue = displayValue.ToString()
                    };
                    if (!string.IsNullOrWhiteSpace(scChannel.OptionalSystemName))
                    {
                        currentVals.Description = channel.Description + "\n" + scChannel.OptionalSystemName;
                    }
                    else
                    {
                        currentVals.Description = channel.Description;
                    }

                    currentVals.RowHeight = _measuringTextBlock.MeasureString(currentVals.Description).Height;
                    collectionOfItems.Add(currentVals);
                }
            }
        }

        // When the row count is unchanged and the grid is taller than 18, its current height
        // becomes MinHeight so it does not shrink while the rows are rebound. When the count
        // changes, MinHeight returns to 0 so the grid can resize.
        int firstCount = _collectionToolTip.Count;
        CollectionToolTip = collectionOfItems;
        int secondCount = _collectionToolTip.Count;
        if (_currentInfoItemsDataGrid.ActualHeight > 18)
        {
            _currentInfoItemsDataGrid.MinHeight = _currentInfoItemsDataGrid.ActualHeight;
        }

        // Setting ItemsSource to null and back makes the grid read the new plain List, which
        // raises no change notifications of its own.
        _currentInfoItemsDataGrid.ItemsSource = null;
        _currentInfoItemsDataGrid.ItemsSource = CollectionToolTip;
        if (firstCount != secondCount)
        {
            _currentInfoItemsDataGrid.MinHeight = 0;
        }
    }

    /// <summary>
    /// Marks an update as in progress and stamps the time used by the throttle in UpdateMarker.
    /// There is no await, so the body runs to completion before the call returns. The time is shown
    /// rounded to a whole number with an ms suffix; a null result empties the row list in place and
    /// shows "No data".
    /// </summary>
    private async Task FillCurrentInfo(Tuple<double, Dictionary<string, string>>? info)
    {
        _tooltipUpdating = true;
        _lastTooltipUpdate = DateTime.UtcNow;
        if (info != null)
        {
            _currentInfoTextBlock.Text = $"{Math.Round(info.Item1)}ms";
            UpdateToolTipItems(info.Item2);
        }
        else
        {
            CollectionToolTip.Clear();
            _currentInfoTextBlock.Text = "No data";
        }

        _tooltipUpdating = false;
    }

    #region Event Handler

    /// <summary>
    /// Blends foreground over background using the foreground alpha and returns an opaque colour.
    /// Example: (200, 100, 0) at alpha 128 over black gives (100, 50, 0), since 200*128/255
    /// truncates to 100.
    /// </summary>
    private static Color AlphaBlend(Color background, Color foreground)
    {
        byte a = foreground.A;
        byte w = (byte)(255 - a);
        byte r = (byte)(((foreground.R * a) + (background.R * w)) / 255);
        byte g = (byte)(((foreground.G * a) + (background.G * w)) / 255);
        byte b = (byte)(((foreground.B * a) + (background.B * w)) / 255);
        return Color.FromRgb(r, g, b);
    }

    /// <summary>
    /// Reset drops every stored channel and resubscribes the whole current collection. Other
    /// actions remove the old items and add the new ones, which covers Replace. A Move lists the
    /// same items in both, so they are rebuilt in place.
    /// </summary>
    private void ChannelsCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
        {
            UnsubscribeFromChannelCollection(_iterators.Keys.ToList());
            SubscribeToChannelCollection(_channels);
        }
        else
        {
            UnsubscribeFromChannelCollection(e.OldItems?.Cast<IOscilloscopeChannelViewModel>());
            SubscribeToChannelCollection(e.NewItems?.Cast<IOscilloscopeChannelViewModel>());
        }
        Container.SetNeedsRedraw();
    }

    // Functions to subscribe and unsubscribe to event handlers of oscilloscope data channels so it reacts to changes in them.
    private void UnsubscribeChannel(IOscilloscopeChannelViewModel channel)
    {
        // Channels without iterators are ignored, so a second unsubscribe has no effect. The data
        // series is reached through the stored iterator, which is the series that was subscribed,
        // so this still detaches correctly after the channel's DataSeries has been replaced.
        if (!_iterators.ContainsKey(channel))
        {
            return;
        }

        _iterators[channel].StartIterator.DataSeries.PropertyChanged -= DataSeriesPropertyChanged;
        channel.PropertyChanged -= ChannelPropertyChanged;
        _iterators.Remove(channel);
    }

    private void UnsubscribeFromChannelCollection(IEnumerable<IOscilloscopeChannelViewModel>? channels)
    {
        if (channels is not null)
        {
            foreach (var channel in channels)
            {
                UnsubscribeChannel(channel);
            }
        }
    }

    private void SubscribeChannel(IOscilloscopeChannelViewModel channel)
    {
        // The channel must have no entry yet, because Dictionary.Add throws on duplicates;
        // ChannelPropertyChanged and the Reset branch unsubscribe first for this reason. Iterators
        // are positioned on the current window straight away so the next Draw can use them.
        ChannelIterators iterators = new(channel);
        iterators.StartIterator.FindLastLessOrEqual(StartTime);
        iterators.EndIterator.FindFirstEqualOrGreater(EndTime);

        for (int i = 0, j = Math.Min(Container.HistorySeriesShown, iterators.HistoryStartInterators.Count); i < j; i++)
        {
            iterators.HistoryStartInterators[i].FindLastLessOrEqual(StartTime);
            iterators.HistoryEndInterators[i].FindFirstEqualOrGreater(EndTime);
        }

        _iterators.Add(channel, iterators);
        channel.PropertyChanged -= ChannelPropertyChanged;
        channel.PropertyChanged += ChannelPropertyChanged;
        channel.DataSeries.PropertyChanged -= DataSeriesPropertyChanged;
        channel.DataSeries.PropertyChanged += DataSeriesPropertyChanged;
    }

    private void SubscribeToChannelCollection(IEnumerable<IOscilloscopeChannelViewModel>? channels)
    {
        if (channels is not null)
        {
            foreach (var channel in channels)
            {
                SubscribeChannel(channel);
            }
        }
    }

    private void ChannelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(IOscilloscopeChannelViewModel.DataSeries) or nameof(IOscilloscopeChannelViewModel.HistoricalDataSeries))
        {
            // Replacing a channel's current or historical series invalidates its iterators, so
            // they are rebuilt from scratch; any other property only needs a redraw.
            IOscilloscopeChannelViewModel channel = (IOscilloscopeChannelViewModel)sender!;
            UnsubscribeChannel(channel);
            SubscribeChannel(channel);
        }

        Container.SetNeedsRedraw();
    }

    private void DataSeriesPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Data may change off the UI thread. The handler queues itself on the dispatcher and
        // returns, and the queued call does the real work.
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.BeginInvoke(() =>
            {
                DataSeriesPropertyChanged(sender, e);
                return;
            });
            return;
        }

        // With AutoScroll on, the window shifts so its end meets the newest sample: EndTime 1000
        // and a newest sample at 1050 move it by 50. With AutoScroll off, it is switched back on
        // once the newest sample lies before EndTime and neither panning nor a global selection is
        // running.
        double maxTime = Container.GetMaxLastTimeSample();
        if (AutoScroll)
        {
            if (maxTime > EndTime)
            {
                ViewPortWorld = ViewPortWorld.Offset(maxTime - EndTime);
            }
        }
        else if (!Panning && !Container.GlobalSelecting && maxTime < EndTime)
        {
            AutoScroll = true;
        }

        Container.SetNeedsRedraw();
    }

    /// <summary>
    /// Replaces the bitmap with one sized to this element in device pixels, so drawing maps one
    /// bitmap pixel to one screen pixel. The old content is dropped and a redraw is requested.
    /// </summary>
    private void ViewPortContainerSizeChanged(object? sender, SizeChangedEventArgs e)
    {
        Size size = GetElementPixelSize(this);
        _writeableBmp = BitmapFactory.New((int)size.Width, (int)size.Height);
        ImageViewport.Source = _writeableBmp;
        Container.SetNeedsRedraw();
    }
    #endregion

    #region Drawing
    /// <summary>
    /// Draws one series between the given iterators, mapping time to X over the window that starts
    /// at StartTime and spans ScaleWidth, and value to Y over min..max. Bit format forces the range
    /// to 0..1 and replaces each value with the selected bit. Each segment is drawn only when the
    /// viewport's LineClipping accepts it.
    /// </summary>
    private void DrawDataSeries(
    WriteableBitmap bitmap,
    IPnDOscDataSeries points,
    double min,
    double max,
    Color color,
    IPnDOscDataSeriesIterator startIterator,
    IPnDOscDataSeriesIterator endIterator,
    OscilloscopeLineStyle lineStyle = OscilloscopeLineStyle.Linear,
    OscilloscopeMarkStyle markStyle = OscilloscopeMarkStyle.None,
    OscilloscopeDataFormat dataFormat = default,
    byte bitNumber = 0)
    {
        if (points.Length < 2)
        {
            return;
        }

        if (dataFormat == OscilloscopeDataFormat.Bit)
        {
            max = 1;
            min = 0;
        }

        // A flat range would make the height zero, so it is widened by one on each side: min = max
        // = 3 becomes 2..4 and the trace runs across the middle.
        if (Math.Abs(min - max) <= 0.0)
        {
            min--;
            max++;
        }

        double height = max - min;
        RectC viewport = new(StartTime, min, ScaleWidth, height);
        // Repositions the passed iterators for this viewport. The loop below walks a clone, so the
        // walk does not move them.
        startIterator.FindLastLessOrEqual(viewport.Left);
        endIterator.FindFirstEqualOrGreater(viewport.Right);
        // X uses bitmap width over viewport width per time unit, offset so StartTime lands on
        // column 0. Y is flipped so larger values sit higher: value v maps to height * (1 - (v -
        // min) / range). Example: min 0, max 10 and a bitmap height of 100 map v=5 to row 50 and
        // v=10 to row 0.
        Matrix matrix = new(bitmap.Width / viewport.Width, 0, 0, -bitmap.Height / height, -StartTime * bitmap.Width / ScaleWidth, bitmap.Height + (min * bitmap.Height / height));

        IPnDOscDataSeriesIterator iterator = startIterator.Clone();
        Point previousPoint = iterator.ValueRef.ToPoint();

        if (dataFormat == OscilloscopeDataFormat.Bit)
        {
            previousPoint.Y = BinaryConvertor.GetBit((uint)previousPoint.Y, bitNumber) ? 1 : 0;
        }

        int previousX = 0;
        int previousY = 0;
        int spanMaxY = 0;
        int spanMinY = 0;
        bool pendingClip = false;
        // wasVisible says whether the previous segment was drawn, meaning previousX and previousY
        // already hold its pixel end. pendingClip says whether a same-column span is being
        // collected.
        bool wasVisible = false;
        while (iterator.MoveNext())
        {
            Point currentPoint = iterator.ValueRef.ToPoint();
            if (dataFormat == OscilloscopeDataFormat.Bit)
            {
                currentPoint.Y = BinaryConvertor.GetBit((uint)currentPoint.Y, bitNumber) ? 1 : 0;
            }

            if (viewport.LineClipping(previousPoint, currentPoint))
            {
                Point transformedCurrentPoint = matrix.Transform(currentPoint);
                int currentX = (int)transformedCurrentPoint.X;
                int currentY = (int)transformedCurrentPoint.Y;

                // After a rejected segment the stored pixel position is stale, so the previous
                // sample is transformed afresh as the start of the line.
                if (!wasVisible)
                {
                    Point transformedPreviousPoint = matrix.Transform(previousPoint);
                    previousX = (int)transformedPreviousPoint.X;
                    previousY = (int)transformedPreviousPoint.Y;
                }

                // Consecutive visible points that fall in the same pixel column are merged into
                // one vertical span rather than drawn as many short overlapping lines. Within the
                // span, spanMinY holds the smallest and spanMaxY the largest pixel row seen so
                // far.
                if (wasVisible && previousX == currentX)
                {
                    // The first merge in a column starts the span from the two Y values; later
                    // merges only widen it.
                    if (!pendingClip)
                    {
                        if (previousY < currentY)
                        {
                            spanMinY = previousY;
                            spanMaxY = currentY;
                        }
                        else
                        {
                            spanMinY = currentY;
                            spanMaxY = previousY;
                        }

                        pendingClip = true;
                    }
                    else
                    {
                        if (currentY > spanMaxY)
                        {
                            spanMaxY = currentY;
                        }
                        else if (currentY < spanMinY)
                        {
                            spanMinY = currentY;
                        }
                    }
                }
                else
                {
                    // Leaving a column flushes its span as one vertical line, with the mark at the
                    // span's largest row, before the segment to the new column is drawn.
                    if (pendingClip)
                    {
                        if (markStyle == OscilloscopeMarkStyle.CircleMark)
                        {
                            bitmap.FillEllipse(previousX - radiusOfMark, spanMaxY - radiusOfMark, previousX + radiusOfMark, spanMaxY + radiusOfMark, color);
                        }

                        if (lineStyle == OscilloscopeLineStyle.Linear)
                        {
                            bitmap.DrawLineAa(previousX, spanMinY, previousX, spanMaxY, color, strokeThickness);
                        }

                        pendingClip = false;
                    }

                    if (markStyle == OscilloscopeMarkStyle.CircleMark)
                    {
                        bitmap.FillEllipse(currentX - radiusOfMark, currentY - radiusOfMark, currentX + radiusOfMark, currentY + radiusOfMark, color);
                    }

                    if (lineStyle == OscilloscopeLineStyle.Linear)
                    {
                        bitmap.DrawLineAa(previousX, previousY, currentX, currentY, color, strokeThickness);
                    }
                }

                previousX = currentX;
                previousY = currentY;
                wasVisible = true;
            }
            else
            {
                // A rejected segment also flushes any open span and makes the next visible segment
                // recompute its start pixel.
                wasVisible = false;
                if (pendingClip)
                {
                    if (markStyle == OscilloscopeMarkStyle.CircleMark)
                    {
                        bitmap.FillEllipse(previousX - radiusOfMark, spanMaxY - radiusOfMark, previousX + radiusOfMark, spanMaxY + radiusOfMark, color);
                    }

                    if (lineStyle == OscilloscopeLineStyle.Linear)
                    {
                        bitmap.DrawLineAa(previousX, spanMinY, previousX, spanMaxY, color, strokeThickness);
                    }

                    pendingClip = false;
                }
            }

            previousPoint = currentPoint;

            // Stops once the end iterator's sample has been reached, or earlier when MoveNext runs
            // out of samples.
            if (iterator.Equals(endIterator))
            {
                break;
            }
        }
    }

    /// <summary>
    /// Picks a round time spacing for vertical dotted lines, draws them and records each tick's
    /// ImageViewport X and time, then raises TimeTicksChanged with the ticks near the visible
    /// range. Each label is budgeted twice the measured width of the EndTime text, so a width of
    /// 800 and 20-wide text leave room for 20 labels.
    /// </summary>
    private void DrawTimeGuideLines(WriteableBitmap bitmap)
    {
        double time = Math.Round(EndTime);

        Size sz = _measuringTextBlock.MeasureString(time.ToString());
        double labelSlotWidth = sz.Width * 2;
        double labelCount = base.ActualWidth / labelSlotWidth;
        if (labelCount > int.MaxValue) { labelCount = int.MaxValue; }

        int maxLabelCount = (int)labelCount;
        if (maxLabelCount <= 0)
        {
            maxLabelCount = 1;
        }

        // The raw spacing per label is reduced to a power of ten by its rounded log10. A spacing
        // below about 3.16 gives an exponent of 0 or less; the label is then re-measured with that
        // many decimals plus one and the spacing recomputed, because decimal labels are wider.
        double intervalTime = ScaleWidth / maxLabelCount;

        double countInteralsBasedOnSamples = Math.Round(Math.Log10(intervalTime));

        if (countInteralsBasedOnSamples <= 0)
        {
            time = Math.Round(EndTime);
            // The format string is the resource text followed by the number of decimals.
            sz = _measuringTextBlock.MeasureString(time.ToString(Properties.Resources.PnDOscilloscopeView_DrawTimeGuideLines_F + ((int)Math.Abs(countInteralsBasedOnSamples) + 1)));
            labelSlotWidth = sz.Width * 2;
            labelCount = base.ActualWidth / labelSlotWidth;
            if (labelCount > int.MaxValue) { labelCount = int.MaxValue; }

            maxLabelCount = (int)labelCount;
            if (maxLabelCount <= 0)
            {
                maxLabelCount = 1;
            }

            intervalTime = ScaleWidth / maxLabelCount;

            countInteralsBasedOnSamples = Math.Round(Math.Log10(intervalTime));
        }

        intervalTime = Math.Pow(10, countInteralsBasedOnSamples);

        // The power of ten is adjusted toward the label budget: halved when it yields fewer than
        // half the labels (integer half), doubled when it yields more than 1.5 times. Example:
        // ScaleWidth 600 and 20 labels give a raw 30, exponent 1 and spacing 10; 600/10 = 60
        // exceeds 30, so the spacing becomes 20.
        if ((ScaleWidth / intervalTime) < (maxLabelCount / 2))
        {
            intervalTime /= 2;
        }
        else if ((ScaleWidth / intervalTime) > (maxLabelCount * 1.5))
        {
            intervalTime *= 2;
        }

        double vpH = bitmap.Height;
        double vpW = bitmap.Width;
        // Only the X part matters for the ticks: it maps time to a bitmap column with StartTime at
        // 0.
        Matrix m = new(
            vpW / ScaleWidth,
            0,
            0,
            -1,
            ((-1 * StartTime) * vpW) / ScaleWidth,
            vpH);

        // Starts one interval before the first multiple inside the window and stops one interval
        // past EndTime, so a tick lies beyond each edge. EvaluateCurrentValues needs ticks on both
        // sides of the cursor.
        double firstTick = Math.Ceiling(StartTime / intervalTime) * intervalTime;
        _curentTimeTicks = [];
        for (firstTick -= intervalTime; firstTick < EndTime + intervalTime; firstTick += intervalTime)
        {
            Point tickPoint = new(firstTick, 0);
            tickPoint = m.Transform(tickPoint);
            // Stored in ImageViewport coordinates before clamping, so positions match the mouse;
            // only the drawn line is pulled in to the last column.
            _curentTimeTicks.Add((BmpToMousePoint(tickPoint).X, firstTick));

            if (tickPoint.X >= bitmap.Width)
            {
                tickPoint.X = bitmap.Width - 1;
            }

            bitmap.DrawLineDotted((int)tickPoint.X, 0, (int)tickPoint.X, (int)bitmap.Height, 5, 10, Container.TickLineColor);
        }

        double plotWidth = ImageViewport.ActualWidth;
        // Ticks farther than TickOutsideTolerance outside the image are left out of the event but
        // kept for interpolation.
        var visible = _curentTimeTicks
            .Where(tick => tick.x >= -TickOutsideTolerance && tick.x <= plotWidth + TickOutsideTolerance)
            .ToList();
        TimeTicksChanged?.Invoke(this, new TimeTicksChangedEventArgs() { TimeTicks = visible });
    }

    /// <summary>
    /// Draws VerticalTickCount evenly spaced dotted lines, the first on row 0 and the last at the
    /// bottom. Example: a height of 100 and 5 ticks give rows 0, 25, 50, 75 and 99.
    /// </summary>
    private void DrawHorizontalGuideLines(WriteableBitmap bitmap)
    {
        int tickCount = VerticalTickCount;
        double tickInterval = bitmap.Height / (tickCount - 1);

        for (int i = 0; i < tickCount; i++)
        {
            int y = (int)(i * tickInterval);

            // keep the bottom line inside the bitmap
            if (i == tickCount - 1)
            {
                y--;
            }

            bitmap.DrawLineDotted(0, y, (int)bitmap.Width, y, 5, 10, Container.TickLineColor);
        }
    }
    #endregion

    #region Calculations

    /// <summary>
    /// Converts a bitmap position into ImageViewport layout units using the ratio of the control's
    /// actual size to the image source size, undoing the Stretch.Fill scaling.
    /// </summary>
    private Point BmpToMousePoint(Point bmpPoint)
    {
        double x = bmpPoint.X * ImageViewport.ActualWidth / ImageViewport.Source.Width;
        double y = bmpPoint.Y * ImageViewport.ActualHeight / ImageViewport.Source.Height;
        return new Point(x, y);
    }

    /// <summary>
    /// Clamps to 0..ActualWidth-1 and 0..ActualHeight-1 of this view, so the selection corners stay
    /// inside it.
    /// </summary>
    private Point LimitPointIntoImageViewSize(Point point)
    {
        double x = point.X;
        double y = point.Y;
        if (x < 0)
        {
            x = 0;
        }

        if (y < 0)
        {
            y = 0;
        }

        if (x >= ActualWidth)
        {
            x = ActualWidth - 1;
        }

        if (y >= ActualHeight)
        {
            y = ActualHeight - 1;
        }

        return new Point(x, y);
    }

    /// <summary>
    /// Converts the element's render size into device pixels with its presentation source's
    /// transform, or with a temporary HwndSource when it has none. An unmeasured element is first
    /// measured with unbounded space. Example: at a 1.5 scale, a 200 by 100 element gives 300 by
    /// 150.
    /// </summary>
    private static Size GetElementPixelSize(UIElement element)
    {
        Matrix matrix;
        PresentationSource? source = PresentationSource.FromVisual(element);

        if (source != null)
        {
            matrix = source.CompositionTarget.TransformToDevice;
        }
        else
        {
            using HwndSource hSource = new(new HwndSourceParameters());
            matrix = hSource.CompositionTarget.TransformToDevice;
        }

        if (element.DesiredSize == new Size())
        {
            element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        }

        return (Size)matrix.Transform((Vector)element.RenderSize);
    }

    #endregion

    #region CustomDataGridRow

    /// <summary>
    /// Row object for the readout grid; its property names are the binding paths set up in the
    /// constructor. Each row creates its own brushes, and only their colours are set.
    /// </summary>
    private sealed class CustomDataGridRow
    {
        public double RowHeight { get; set; }
        public string Description { get; set; }
        public string Unit { get; set; }
        public string ActualValue { get; set; }
        public double SizeRectangle { get; } = 10;
        public SolidColorBrush ColorRectangle { get; } = new SolidColorBrush();
        public SolidColorBrush ColorStroke { get; } = new SolidColorBrush();
    }

    #endregion CustomDataGridRow

    #region ChannelIterators

    /// <summary>
    /// Iterators for one channel: a start and end iterator on the current series, plus one pair per
    /// historical series present at construction. The properties hold references, so repositioning
    /// through any copy of the struct affects the stored entry.
    /// </summary>
    private readonly struct ChannelIterators
    {
        public ChannelIterators(IOscilloscopeChannelViewModel channel)
        {
            StartIterator = channel.DataSeries.GetIterator();
            EndIterator = channel.DataSeries.GetIterator();
            HistoryStartInterators = [];
            HistoryEndInterators = [];

            for (int i = 0, j = channel.HistoricalDataSeries.Count; i < j; i++)
            {
                HistoryStartInterators.Add(channel.HistoricalDataSeries[i].GetIterator());
                HistoryEndInterators.Add(channel.HistoricalDataSeries[i].GetIterator());
            }
        }

        public IPnDOscDataSeriesIterator StartIterator { get; }

        public IPnDOscDataSeriesIterator EndIterator { get; }

        public List<IPnDOscDataSeriesIterator> HistoryStartInterators { get; }

        public List<IPnDOscDataSeriesIterator> HistoryEndInterators { get; }
    }
    #endregion ChannelIterators
}
