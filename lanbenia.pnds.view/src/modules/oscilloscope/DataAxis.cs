/*
 * Draws a vertical value axis for one oscilloscope channel on a Canvas: an axis line on the right
 * edge, up to 11 tick lines with right-aligned labels, a marker line that follows the mouse, and a
 * drag-selection band that shows the value span it covers. The channel supplies Min, Max,
 * DataFormat, BitNumber and Color, and the container supplies TickCount. Size changes, TickCount
 * notifications and channel changes each lead to UpdateAxisGeometry, which places ticks, and
 * DrawAxisYLabels, which fills and measures the labels. Both run through WpfApplicationInvoker.
 * Both read the container's TickCount once a channel is set, so SetContainer must come before a
 * channel is assigned or the axis is resized.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.view.style;
using lanbenia.pnds.viewmodel.modules.oscilloscope;
using lanbenia.techbase.numeric;
using lanbenia.wpfbase.utils;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;

namespace lanbenia.pnds.view.modules.oscilloscope
{
    public class DataAxis : Canvas
    {
        /// <summary>
        /// Size of the tick line and label arrays, and so the largest tick count the axis can show;
        /// the container's TickCount stays within it.
        /// </summary>
        private const int _MAX_TICK_LABELS = 11;

        // Together they are the 8 that DrawAxisYLabels adds to the widest label, so a resized axis
        // fits its labels without resizing again.
        private readonly double _tickLength = 6;
        private readonly double _labelToTickPadding = 2;

        /// <summary>
        /// Runs down the full height at the right edge, where the ticks meet it.
        /// </summary>
        private readonly Line _axisLine;

        /// <summary>
        /// All 11 exist as children from construction; only the first TickCount are made visible.
        /// </summary>
        private readonly Line[] _tickLines = new Line[_MAX_TICK_LABELS];

        /// <summary>
        /// Follows the pointer's Y across the full width while hovering or dragging.
        /// </summary>
        private readonly Line _markerLine = new Line();
        /// <summary>
        /// Stays at the Y where a drag selection began.
        /// </summary>
        private readonly Line _selectionStartMarkerLine = new Line();
        /// <summary>
        /// Band between the start line and the marker line, filled with the marker brush at 0.3
        /// opacity.
        /// </summary>
        private readonly Rectangle _selectionRectangle = new Rectangle();
        /// <summary>
        /// Shows the value span of the selection band, centred inside it.
        /// </summary>
        private readonly TextBlock _deltaTextBlock = new TextBlock();

        private readonly TextBlock[] _tickLabels = new TextBlock[_MAX_TICK_LABELS];

        private IPnDOscDataAxisContainer _container;

        /// <summary>
        /// Remembers the drag state between DoMouseMoved calls, so the start line is placed only
        /// when selecting changes from false to true.
        /// </summary>
        private bool _selecting;

        /// <summary>
        /// Overwritten with the container's value on each TickCount notification.
        /// </summary>
        private int TickCount { get; set; } = _MAX_TICK_LABELS;

        static DataAxis()
        {
            // Makes WPF look up a style keyed on DataAxis instead of the Canvas style.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(DataAxis),
                new FrameworkPropertyMetadata(typeof(DataAxis))
            );
        }

        /// <summary>
        /// Children are added in drawing order, so the selection band, markers and delta text are
        /// drawn over the axis, ticks and labels.
        /// </summary>
        public DataAxis(Binding markerStrokeBinding)
        {
            SnapsToDevicePixels = true;

            Children.Clear();
            // Starts with a default SolidColorBrush because UpdateColors casts the stroke to
            // SolidColorBrush and reads its Color before replacing it.
            _axisLine = new Line { Stroke = new SolidColorBrush(), StrokeThickness = 1 };
            Children.Add(_axisLine);
            for (var i = 0; i < _MAX_TICK_LABELS; i++)
            {
                _tickLines[i] = new Line { Stroke = new SolidColorBrush(), StrokeThickness = 1 };
                Children.Add(_tickLines[i]);

                _tickLabels[i] = new TextBlock { TextAlignment = TextAlignment.Right, Foreground = new SolidColorBrush() };
                Children.Add(_tickLabels[i]);
            }

            BindingOperations.SetBinding(_markerLine, Shape.StrokeProperty, markerStrokeBinding);
            _markerLine.StrokeThickness = 1;
            _markerLine.Visibility = Visibility.Collapsed;

            BindingOperations.SetBinding(_selectionStartMarkerLine, Shape.StrokeProperty, markerStrokeBinding);
            _selectionStartMarkerLine.StrokeThickness = 1;
            _selectionStartMarkerLine.Visibility = Visibility.Collapsed;

            BindingOperations.SetBinding(_selectionRectangle, Shape.FillProperty, markerStrokeBinding);
            _selectionRectangle.Opacity = 0.3;
            // Only the band's top moves; its left edge stays at the canvas edge.
            SetLeft(_selectionRectangle, 0);
            _selectionRectangle.Visibility = Visibility.Collapsed;

            _deltaTextBlock.TextAlignment = TextAlignment.Center;
            _deltaTextBlock.Foreground = GenericResources.ReferencePrimaryBrush;
            _deltaTextBlock.Background = GenericResources.ReferenceBackgroundBrush;
            _deltaTextBlock.Visibility = Visibility.Collapsed;

            Children.Add(_selectionRectangle);
            Children.Add(_markerLine);
            Children.Add(_selectionStartMarkerLine);
            Children.Add(_deltaTextBlock);

            SizeChanged += PnDOscilloscopeAxisSizeChanged;

            // The axis never gets shorter than one line of a one-decimal label.
            MinHeight = _tickLabels[0].MeasureString(99.ToString("F1")).Height;
            // A fully transparent background still takes hit tests, so mouse move and wheel events
            // fire anywhere on the axis.
            Background = new SolidColorBrush(Color.FromArgb(0x00, 0xBF, 0xBF, 0xBF));

            MouseMove += DataAxis_MouseMove;
            MouseWheel += DataAxis_MouseWheel;
        }

        /// <summary>
        /// Written by DataAxis_MouseMove and read by the wheel handler.
        /// </summary>
        private Point _mousePosition;
        private double _mousePositionY;
        private double _mousePercentageY;

        private void DataAxis_MouseMove(object sender, MouseEventArgs e)
        {
            _mousePosition = e.GetPosition(this);

            // The fraction that follows is 0.5 at the top and -0.5 at the bottom, rounded to
            // tenths. For example, Y 40 on a 200 high axis gives 0.5 - 0.2 = 0.3.
            _mousePositionY = _mousePosition.Y;

            //Calculate position percentage, positive "up" and negative "down"
            _mousePercentageY = 0.5 - Math.Round(_mousePositionY / ActualHeight, 1);
        }

        private void DataAxis_MouseWheel(object sender, MouseWheelEventArgs scrollEvent)
        {
            // Passes the fraction stored by the last mouse move. It is 0 if the mouse has not
            // moved over the axis.
            PnDOscilloscopeViewBase.CalculateChannelMixMax(scrollEvent, _channel, _mousePercentageY);
        }

        private IOscilloscopeChannelViewModel _channel;

        /// <summary>
        /// Moves the PropertyChanged subscription from the old channel to the new one, then
        /// recolours and relabels. With null, the colours and labels stay as they were, because
        /// both methods do nothing without a channel.
        /// </summary>
        public IOscilloscopeChannelViewModel Channel
        {
            get => _channel;
            set
            {
                if (_channel != null)
                {
                    _channel.PropertyChanged -= ChannelPropertyChanged;
                }
                _channel = value;
                if (_channel != null)
                {
                    _channel.PropertyChanged += ChannelPropertyChanged;
                }
                UpdateColors();
                DrawAxisYLabels();
            }
        }

        public void SetContainer(IPnDOscDataAxisContainer container)
        {
            if (_container != null)
            {
                _container.PropertyChanged -= ContainerPropertyChanged;
            }
            _container = container;
            if (_container != null)
            {
                _container.PropertyChanged += ContainerPropertyChanged;
                // Replays a TickCount notification so the axis takes on the new container's
                // current count at once.
                ContainerPropertyChanged(_container, new System.ComponentModel.PropertyChangedEventArgs("TickCount"));
            }
        }

        /// <summary>
        /// Driven from outside with hover and drag state, but it reads the pointer position
        /// relative to this axis itself.
        /// </summary>
        public void DoMouseMoved(bool mouseOver, bool selecting)
        {
            var mousePosition = Mouse.GetPosition(this);

            if (selecting && !_selecting)
            {
                //Selection just started
                _selecting = true;

                _selectionStartMarkerLine.X1 = 0;
                // The start line is placed at the raw pointer Y without clamping.
                _selectionStartMarkerLine.Y1 = mousePosition.Y;
                _selectionStartMarkerLine.X2 = ActualWidth;
                _selectionStartMarkerLine.Y2 = mousePosition.Y;
                _selectionStartMarkerLine.Visibility = Visibility.Visible;
            }
            else
            {
                // Any call with selecting false ends a selection and hides the start line.
                if (!selecting)
                {
                    //Selection just ended
                    _selecting = false;
                    _selectionStartMarkerLine.Visibility = Visibility.Collapsed;
                }
            }

            //Check if Mouse is hovering over Y point being tracked
            if (_selecting)
            {
                var markerY = mousePosition.Y;

                // While dragging, the marker is clamped to the axis so the band stays inside it.
                // When not dragging, the marker hides once the pointer leaves the axis vertically.
                if (markerY < 0)
                {
                    markerY = 0;
                }

                if (markerY > ActualHeight)
                {
                    markerY = ActualHeight;
                }

                _markerLine.X1 = 0;
                _markerLine.Y1 = markerY;
                _markerLine.X2 = ActualWidth;
                _markerLine.Y2 = markerY;
                _markerLine.Visibility = Visibility.Visible;
            }
            else
            {
                if (mouseOver && mousePosition.Y >= 0 && mousePosition.Y <= ActualHeight)
                {
                    _markerLine.X1 = 0;
                    _markerLine.Y1 = mousePosition.Y;
                    _markerLine.X2 = ActualWidth;
                    _markerLine.Y2 = mousePosition.Y;
                    _markerLine.Visibility = Visibility.Visible;
                }
                else
                {
                    _markerLine.Visibility = Visibility.Collapsed;
                }
            }

            var showText = false;
            //Check if mouse is dragging in order to select a range to evaluate the Ydelta
            if (_selecting)
            {
                _selectionRectangle.Width = ActualWidth;
                // The band spans the gap between the two lines. For example, a start at 120 and a
                // marker at 70 give a height of 50 and a top of 70.
                _selectionRectangle.Height = Math.Abs(_markerLine.Y1 - _selectionStartMarkerLine.Y1);

                var selectionTop = _markerLine.Y1 <= _selectionStartMarkerLine.Y1 ? _markerLine.Y1 : _selectionStartMarkerLine.Y1;

                SetTop(_selectionRectangle, selectionTop);

                //Calculate difference in values
                var diffInValues = _channel != null ? (_channel.Max - _channel.Min) * _selectionRectangle.Height / ActualHeight : 0;

                // The delta is the displayed range scaled by the band's share of the height. For
                // example, Min -10, Max 10, a height of 200 and a band of 50 give 20 * 50 / 200 =
                // 5.0.
                _deltaTextBlock.Text = Properties.Resources.DataAxis_DoMouseMoved_Δ + diffInValues.ToString("F1");
                // Sized like the first tick label so the delta text matches the labels.
                _deltaTextBlock.Height = _tickLabels[0].ActualHeight;
                _deltaTextBlock.Width = _tickLabels[0].ActualWidth;

                var deltaTop = (_selectionRectangle.Height - _deltaTextBlock.Height) / 2;

                // The text shows only when the band is taller than the text and the axis is wider
                // than the text's last measured width.
                if ((ActualWidth - _deltaTextBlock.ActualWidth) / 2 > 0 && deltaTop > 0)
                {
                    showText = true;
                    SetTop(_deltaTextBlock, selectionTop + deltaTop);
                    SetLeft(_deltaTextBlock, (ActualWidth - _deltaTextBlock.ActualWidth) / 2);
                }
            }

            _selectionRectangle.Visibility = _selecting ? Visibility.Visible : Visibility.Collapsed;
            _deltaTextBlock.Visibility = showText ? Visibility.Visible : Visibility.Collapsed;

        }

        private void ContainerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Other property names are ignored. The copy, the relayout and the relabel happen only
            // for TickCount.
            if (e.PropertyName == "TickCount")
            {
                TickCount = _container.TickCount;
                UpdateAxisGeometry();
                DrawAxisYLabels();
            }
        }

        private void ChannelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Color")
            {
                UpdateColors();
            }
            // A range or format change first passes the format to the container. Its TickCount
            // notification relays out and relabels through ContainerPropertyChanged, and the
            // labels are then drawn again here.
            if (e.PropertyName == "Min" || e.PropertyName == "Max" || e.PropertyName == "DataFormat" || e.PropertyName == "BitNumber")
            {
                _container.UpdateTickCount(_channel.DataFormat);
                DrawAxisYLabels();
            }
        }

        private void PnDOscilloscopeAxisSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateAxisGeometry();
            DrawAxisYLabels();
        }

        /// <summary>
        /// Positions the axis, the ticks and the label slots from the current size and the
        /// container's TickCount.
        /// </summary>
        private void UpdateAxisGeometry()
        {
            WpfApplicationInvoker.Invoke(() => {
                _axisLine.X1 = ActualWidth;
                _axisLine.Y1 = 0;
                _axisLine.X2 = ActualWidth;
                _axisLine.Y2 = ActualHeight;

                //Calc width for tick labels
                var labelWidth = ActualWidth - _tickLength - _labelToTickPadding;
                // Keeps the label width from going negative on an axis narrower than the tick plus
                // padding.
                if (labelWidth < 0)
                {
                    labelWidth = 0;
                }

                if (!DesignerProperties.GetIsInDesignMode(this))
                {
                    if (_channel == null)
                    {
                        // Outside design mode, nothing is placed until a channel is set.
                        return;
                    }
                    _ = _channel.Min;
                    _ = _channel.Max;
                }

                //Setup ticks and labels
                for (var i = 0; i < _container.TickCount; i++)
                {
                    // Ticks are spread evenly from top to bottom. For example, a height of 200
                    // with TickCount 5 gives y = 0, 50, 100, 150 and 200.
                    var y = ActualHeight / (_container.TickCount - 1) * i;

                    // Each tick line covers half the tick length, ending at the axis line.
                    _tickLines[i].X1 = ActualWidth - _tickLength / 2;
                    _tickLines[i].Y1 = y;
                    _tickLines[i].X2 = ActualWidth;
                    _tickLines[i].Y2 = y;

                    _tickLabels[i].Width = labelWidth;
                    SetLeft(_tickLabels[i], 0);
                    // Centres each label on its tick, using the label height from the last layout
                    // pass.
                    SetTop(_tickLabels[i], y - _tickLabels[i].ActualHeight / 2);
                    _tickLabels[i].Visibility = Visibility.Visible;
                    _tickLines[i].Visibility = Visibility.Visible;
                }

                //Hide any unused ticks and labels
                for (var i = _container.TickCount; i < _MAX_TICK_LABELS; i++)
                {
                    // Ticks beyond TickCount are collapsed, so a smaller count hides what a larger
                    // one showed.
                    _tickLabels[i].Visibility = Visibility.Collapsed;
                    _tickLines[i].Visibility = Visibility.Collapsed;
                }

                _deltaTextBlock.Width = labelWidth;
            }
            );
        }

        /// <summary>
        /// Sets the axis, all 11 tick lines and all 11 labels to the channel colour.
        /// </summary>
        private void UpdateColors()
        {
            WpfApplicationInvoker.Invoke(() => {
                if (_channel != null)
                {
                    // A brush is replaced only when its colour differs, and the new brush is
                    // frozen so it can no longer be changed.
                    if (!(_axisLine.Stroke as SolidColorBrush).Color.Equals(_channel.Color))
                    {
                        _axisLine.Stroke = new SolidColorBrush(_channel.Color);
                        if (_axisLine.Stroke.CanFreeze)
                        {
                            _axisLine.Stroke.Freeze();
                        }
                    }
                    for (var i = 0; i < _MAX_TICK_LABELS; i++)
                    {
                        if (!(_tickLines[i].Stroke as SolidColorBrush).Color.Equals(_channel.Color))
                        {
                            _tickLines[i].Stroke = new SolidColorBrush(_channel.Color);
                            if (_tickLines[i].Stroke.CanFreeze)
                            {
                                _tickLines[i].Stroke.Freeze();
                            }
                        }
                        if (!(_tickLabels[i].Foreground as SolidColorBrush).Color.Equals(_channel.Color))
                        {
                            _tickLabels[i].Foreground = new SolidColorBrush(_channel.Color);
                            if (_tickLabels[i].Foreground.CanFreeze)
                            {
                                _tickLabels[i].Foreground.Freeze();
                            }
                        }
                    }
                }
            }
            );
        }

        /// <summary>
        /// Widens an empty range by 1 on each side, so equal min and max still span the axis. For
        /// example, (5, 5) gives (4, 6), and (0, 10) is returned unchanged.
        /// </summary>
        public static (double, double) GetDisplayRange(double min, double max)
        {
            if (Math.Abs(max - min) <= 0)
            {
                min -= 1;
                max += 1;
            }
            return (min, max);
        }

        /// <summary>
        /// Labels the ticks from max at the top down to min in equal steps. Before writing the
        /// labels, it measures them and resizes the axis if they no longer fit.
        /// </summary>
        private void DrawAxisYLabels()
        {
            WpfApplicationInvoker.Invoke(() => {

                //Set axis values
                double max, min;

                // Design mode shows a fixed range of 0 to 1000 so the control can be previewed.
                if (DesignerProperties.GetIsInDesignMode(this))
                {
                    min = 0;
                    max = 1000;
                }
                else
                {
                    if (_channel == null)
                    {
                        return;
                    }

                    // Bit channels keep their raw Min and Max without the widening.
                    if (_channel.DataFormat != OscilloscopeDataFormat.Bit)
                    {
                        (min, max) = GetDisplayRange(_channel.Min, _channel.Max);
                    }
                    else
                    {
                        min = _channel.Min;
                        max = _channel.Max;
                    }
                }

                var tickVal = max;
                // For example, min 0, max 100 and TickCount 5 give a step of 25 and labels 100,
                // 75, 50, 25 and 0.
                var step = (max - min) / (_container.TickCount - 1);

                //Calc width for tick labels
                var labelWidth = ActualWidth - _tickLength - _labelToTickPadding;

                //Loop through tick labels to find the max width
                var maxLabelWidth = 0.0;
                for (var i = 0; i < _container.TickCount; i++)
                {
                    // The first pass only measures the labels to find the widest one.
                    var labelSize = _tickLabels[i].MeasureString(FormatNumericValue(tickVal));
                    if (labelSize.Width > maxLabelWidth)
                    {
                        maxLabelWidth = labelSize.Width;
                    }

                    tickVal -= step;
                }

                var shouldReScope = false;

                //Is new width bigger than actual label width?
                if (maxLabelWidth > labelWidth)
                {
                    // The new width is the widest label plus 20% plus the 8 for tick and padding,
                    // which leaves a label area of 1.2 times the widest label. That area passes
                    // neither size test, so an unchanged label set does not resize again. For
                    // example, a widest label of 30 gives a width of 44.
                    Width = maxLabelWidth * 1.2 + 8;
                    shouldReScope = true;
                }

                //Is new width smaller than actual label width? 30% hysterisis
                if (maxLabelWidth < labelWidth * 0.7)
                {
                    Width = maxLabelWidth * 1.2 + 8;
                    shouldReScope = true;
                }

                if (shouldReScope)
                {
                    // Places the ticks and label slots again after a width change.
                    UpdateAxisGeometry();
                }

                tickVal = max;
                // The second pass writes the label texts with the same top-down values used for
                // measuring.
                for (var i = 0; i < _container.TickCount; i++)
                {
                    _tickLabels[i].Text = FormatNumericValue(tickVal);
                    tickVal -= step;
                }
            }
            );
        }

        [SuppressMessage("ReSharper", "RedundantCast")]
        [SuppressMessage("ReSharper", "RedundantCheckBeforeAssignment")]
        private string FormatNumericValue(double tickVal)
        {
            // Integer and Hex round to a whole Int64. Bit rounds to UInt32, asks
            // BinaryConvertor.GetBit about that value and BitNumber, and prints 1 or 0. Other
            // formats print one decimal.
            switch (_channel.DataFormat)
            {
                case OscilloscopeDataFormat.Integer:
                    return ((Int64)Math.Round(tickVal, 0)).ToString();
                case OscilloscopeDataFormat.Hex:
                    var scvm = _channel as OscilloscopeChannelViewModel;
                    // Hex text comes from the concrete view model. For any other implementation,
                    // the value falls back to one decimal.
                    return scvm != null ? scvm.GetValueAsHex((Int64)Math.Round(tickVal, 0)) : tickVal.ToString("F1");
                case OscilloscopeDataFormat.Bit:
                    return BinaryConvertor.GetBit((UInt32)Math.Round(tickVal, 0), _channel.BitNumber) ? "1" : "0";
                default:
                    return tickVal.ToString("F1");
            }
        }
    }
}
