/*
 * Labels an oscilloscope plot's time ticks and shows a marker line at the mouse. The axis
 * subscribes to the plot's TimeTicksChanged event and keeps the last ticks it reported. It
 * rebuilds all its children from those ticks whenever they change, the axis resizes or Foreground
 * changes. DoMouseMoved only moves or hides the marker line.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace lanbenia.pnds.view.modules.oscilloscope
{
    /// <summary>
    /// The time axis under the last plot: a label at each time tick the plot reports, and a marker
    /// line under the mouse.
    /// </summary>
    internal class TimeAxis : Canvas
    {
        /// <summary>
        /// Each label copies the brush when it is created, so a new Foreground must redraw the
        /// labels.
        /// </summary>
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register(
            "Foreground", typeof(Brush), typeof(TimeAxis), new PropertyMetadata(Brushes.Black, (d, _) => ((TimeAxis)d).DrawLabels()));

        /// <summary>
        /// The one marker line kept across redraws; it is not hit-testable, so it never takes mouse
        /// input from the plot.
        /// </summary>
        private readonly Line _markerLine = new Line { Visibility = Visibility.Collapsed, IsHitTestVisible = false };
        private PnDOscilloscopeView _oscilloscopeView;
        private TimeTicksChangedEventArgs _ticks;

        public TimeAxis(Binding markerStrokeBinding)
        {
            ClipToBounds = true;
            _markerLine.SetBinding(Shape.StrokeProperty, markerStrokeBinding);
            SizeChanged += (_, _) => DrawLabels();
        }

        /// <summary>
        /// The plot whose ticks this axis labels.
        /// </summary>
        public PnDOscilloscopeView OscilloscopeView
        {
            get => _oscilloscopeView;
            set
            {
                // Unsubscribing keeps a replaced plot's ticks from reaching this axis.
                if (_oscilloscopeView != null)
                {
                    _oscilloscopeView.TimeTicksChanged -= OnTimeTicksChanged;
                }
                _oscilloscopeView = value;
                // The old plot's ticks are dropped, so no labels show until the new plot reports
                // ticks.
                _ticks = null;
                if (_oscilloscopeView != null)
                {
                    _oscilloscopeView.TimeTicksChanged += OnTimeTicksChanged;
                }
                DrawLabels();
            }
        }

        /// <summary>
        /// Shows the marker under the mouse while it is over the plots or a selection runs.
        /// </summary>
        public void DoMouseMoved(bool mouseOver, bool selecting)
        {
            double x = Mouse.GetPosition(this).X;
            // An x outside the axis, such as -5, hides the marker even during a selection.
            if ((mouseOver || selecting) && x >= 0 && x <= ActualWidth)
            {
                _markerLine.X1 = _markerLine.X2 = x;
                _markerLine.Y1 = 0;
                _markerLine.Y2 = ActualHeight;
                _markerLine.Visibility = Visibility.Visible;
            }
            else
            {
                _markerLine.Visibility = Visibility.Collapsed;
            }
        }

        private void OnTimeTicksChanged(object sender, TimeTicksChangedEventArgs e)
        {
            _ticks = e;
            DrawLabels();
        }

        private void DrawLabels()
        {
            // Clearing also removes the marker, so it is added back first; it stays even when
            // there are no ticks.
            Children.Clear();
            Children.Add(_markerLine);
            if (_ticks?.TimeTicks == null)
            {
                return;
            }
            foreach (var (x, time) in _ticks.TimeTicks)
            {
                // "0.###" keeps at most three decimals: 1.23456 shows as 1.235 and 2.0 as 2.
                var label = new TextBlock { Text = time.ToString("0.###"), Foreground = (Brush)GetValue(ForegroundProperty) };
                label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                // Measuring gives the label's natural width, used to centre it on its tick: a
                // 30-wide label at x = 100 starts at 85.
                SetLeft(label, x - label.DesiredSize.Width / 2);
                SetTop(label, 2);
                Children.Add(label);
            }
        }
    }
}
