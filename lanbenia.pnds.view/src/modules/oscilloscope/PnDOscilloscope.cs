/*
 * Lays out one or more stacked oscilloscope plots inside a single Grid that is the control's only
 * visual child. Each inner collection of ChannelCollections becomes one
 * OscilloscopeViewComposition: a plot view, a stack of data axes to its left and a legend to its
 * right, all in three grid rows of their own. Only the last plot gets a time axis.
 * Collection-change events at both levels lead to UpdateOscilloscopeViews, which reuses, adds or
 * removes compositions by index. Redraw requests are a counter that views poll through the
 * IPnDOscilloscopeViewContainer interface rather than an event.
 */
using Nodify;
using lanbenia.pnds.viewmodel.modules.oscilloscope;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace lanbenia.pnds.view.modules.oscilloscope
{
    public class PnDOscilloscope : Control, IPnDOscilloscopeViewContainer
    {
        /// <summary>
        /// Holds the list of plots; each inner collection is the channel set of one plot. The
        /// callback moves event subscriptions from the old value to the new one and rebuilds the
        /// plots.
        /// </summary>
        public static readonly DependencyProperty ChannelCollectionsProperty =
          DependencyProperty.Register("ChannelCollections", typeof(ReadOnlyObservableCollection<ReadOnlyObservableCollection<IOscilloscopeChannelViewModel>>), typeof(PnDOscilloscope), new PropertyMetadata(new PropertyChangedCallback(ChannelCollectionsChangedCallback)));

        /// <summary>
        /// Foreground for time-axis labels. A time axis copies it once when created, and the
        /// callback pushes later changes to any time axis that exists.
        /// </summary>
        public static readonly DependencyProperty TimeLabelsForegroundProperty =
            DependencyProperty.Register("TimeLabelsForeground", typeof(Brush), typeof(PnDOscilloscope), new PropertyMetadata(new PropertyChangedCallback(TimeLabelsForegroundChangedCallback)));

        /// <summary>
        /// Crosshair brush; axes bind to it through a Binding on this control, and a change also
        /// marks the plots for redraw.
        /// </summary>
        public static readonly DependencyProperty CrosshairProperty =
          DependencyProperty.Register(
            "Crosshair",
            typeof(SolidColorBrush),
            typeof(PnDOscilloscope),
            new PropertyMetadata(
                new SolidColorBrush(Color.FromArgb(230, 255, 255, 0)),
                new PropertyChangedCallback(SetNeedRedrawOnPropertyChange)));

        /// <summary>
        /// Legend swatch strokes and legend text bind to this brush directly, so it needs no change
        /// callback and triggers no redraw.
        /// </summary>
        public static readonly DependencyProperty LegendForegroundProperty =
            DependencyProperty.Register("LegendForeground", typeof(System.Windows.Media.SolidColorBrush), typeof(PnDOscilloscope), new PropertyMetadata(new SolidColorBrush(System.Windows.Media.Colors.White)));

        /// <summary>
        /// Plot background colour; a change only marks the plots for redraw, since the views read
        /// it when they draw.
        /// </summary>
        public static readonly DependencyProperty DrawingBackgroundProperty =
           DependencyProperty.Register(
             "DrawingBackground",
             typeof(System.Windows.Media.Color),
             typeof(PnDOscilloscope),
             new PropertyMetadata(new System.Windows.Media.Color() { A = 255, R = 20, G = 20, B = 20 }, new PropertyChangedCallback(SetNeedRedrawOnPropertyChange)))
            ;

        /// <summary>
        /// Colour for tick lines, again only signalling a redraw on change.
        /// </summary>
        public static readonly DependencyProperty TickLineColorProperty =
           DependencyProperty.Register(
             "TickLineColor",
             typeof(System.Windows.Media.Color),
             typeof(PnDOscilloscope),
             new PropertyMetadata(new System.Windows.Media.Color() { A = 127, R = 127, G = 127, B = 127 }, new PropertyChangedCallback(SetNeedRedrawOnPropertyChange)))
            ;



        /// <summary>
        /// Visible time range shared by all plots; also exposed as
        /// IPnDOscilloscopeViewContainer.ViewPortWorld.
        /// </summary>
        [Bindable(true)]
        public PnDViewPort ViewPort
        {
            get
            {
                // GetValue must run on the dispatcher thread, so a caller on another thread blocks
                // while the read is marshalled through Dispatcher.Invoke.
                if (!Application.Current.CheckAccess())
                {
                    // Execute on the UI thread
                    return Application.Current.Dispatcher.Invoke(() => { return (PnDViewPort)GetValue(ViewPortProperty); });
                }

                return (PnDViewPort)GetValue(ViewPortProperty);
            }

            set
            {
                SetValue(ViewPortProperty, value);
            }
        }

        /// <summary>
        /// Detaches from the old outer collection and each of its inner collections before
        /// attaching to the new ones, so a replaced collection no longer raises rebuilds here. A
        /// null old or new value just skips that half.
        /// </summary>
        private static void ChannelCollectionsChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {

            PnDOscilloscope oscilloscope = (sender as PnDOscilloscope);

            var oldcollection = e.OldValue as ReadOnlyObservableCollection<ReadOnlyObservableCollection<IOscilloscopeChannelViewModel>>;
            if (oldcollection is not null)
            {
                ((INotifyCollectionChanged)oldcollection).CollectionChanged -= oscilloscope.ChannelsCollectionsChanged;
                oscilloscope.UnsubscribeFromChannelCollections(oldcollection);
            }

            var newcollection = e.NewValue as ReadOnlyObservableCollection<ReadOnlyObservableCollection<IOscilloscopeChannelViewModel>>;
            if (newcollection is not null)
            {
                ((INotifyCollectionChanged)newcollection).CollectionChanged += oscilloscope.ChannelsCollectionsChanged;
                oscilloscope.SubscribeToChannelCollections(newcollection);
            }

            // Rebuild runs even when the new value is null; UpdateOscilloscopeViews then treats it
            // as empty and removes every plot.
            oscilloscope.UpdateOscilloscopeViews();
        }

        /// <summary>
        /// The single visual and logical child; every plot, axis, legend and time axis is added to
        /// it directly.
        /// </summary>
        private readonly Grid _oscGrid = new Grid();

        /// <summary>
        /// Compositions in plot order; index k owns grid rows 3k to 3k+2, which holds only because
        /// compositions are added and removed at the end of the list.
        /// </summary>
        private readonly List<OscilloscopeViewComposition> _viewCompositionList = new List<OscilloscopeViewComposition>();


        /// <summary>
        /// Bundles the elements of one plot and their grid placement, and keeps the per-channel
        /// axes and legend rows matched to the channel list by index.
        /// </summary>
        private class OscilloscopeViewComposition
        {
            public PnDOscDataAxisContainer DataAxesStackPanel { get; } = new PnDOscDataAxisContainer();

            /// <summary>
            /// Each entry is a horizontal StackPanel holding a Rectangle swatch and a vertical
            /// StackPanel with a name TextBlock then a system-name TextBlock; Update reaches into
            /// these by fixed child index.
            /// </summary>
            private StackPanel DataLegend { get; } = new StackPanel();

            /// <summary>
            /// Vertical scrolling only, so legend text wraps within its MaxWidth instead of
            /// widening the legend column.
            /// </summary>
            private ScrollViewer DataLegendScrollViewer { get; } = new()
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
            };

            private Grid DataLegendGrid { get; } = new Grid ();

            /// <summary>
            /// Appends three rows to the owner's grid and places its elements in the middle one.
            /// Creating a composition therefore changes the grid, and Cleanup must later remove the
            /// same rows.
            /// </summary>
            public OscilloscopeViewComposition(PnDOscilloscope owner)
            {
                View = new PnDOscilloscopeView(owner, DataAxesStackPanel);
                // Rows are appended, so the current count is this composition's first row; for the
                // second plot it is 3, giving rows 3, 4 and 5.
                int plotRowOffset = owner._oscGrid.RowDefinitions.Count;
                // Add space between plots
                owner._oscGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(SpacerRowHeight) }); // Space between plots
                // The middle row holds the plot, axes and legend; the star height shares free
                // height equally among plots, with a 30-pixel floor.
                owner._oscGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star), MinHeight = 30 }); // plot + time axis
                // The trailing spacer doubles as the time-axis row; Update resizes it to
                // TimeAxisRowHeight when this plot carries the time axis.
                owner._oscGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(SpacerRowHeight) }); // Space between plots

                DataAxesStackPanel.Orientation = Orientation.Horizontal;

                // Right alignment keeps the axes against the plot when the auto-width axis column
                // is widened by another plot with more axes.
                DataAxesStackPanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                Grid.SetColumn(DataAxesStackPanel, PnDOscilloscope.DataAxesColumn);
                Grid.SetRow(DataAxesStackPanel, plotRowOffset + PnDOscilloscope.DataAxesRowOffset);

                Grid.SetColumn(View, PnDOscilloscope.ViewColumn);
                Grid.SetRow(View, plotRowOffset + PnDOscilloscope.ViewRowOffset);
                Grid.SetColumnSpan(View, 1);

                Grid.SetColumn(DataLegendGrid, DataLegendColumn);
                Grid.SetRow(DataLegendGrid, plotRowOffset + DataLegendRowOffset);
                // The legend area takes the owner's Background through a binding, so a later
                // Background change reaches it.
                DataLegendGrid.SetBinding(Control.BackgroundProperty, new Binding("Background") { Source = owner });

                DataLegend.Orientation = Orientation.Vertical;

                DataLegendScrollViewer.Content = DataLegend;
                DataLegendGrid.Children.Add(DataLegendScrollViewer);

                DataLegend.VerticalAlignment = VerticalAlignment.Top;

                owner._oscGrid.Children.Add(DataAxesStackPanel);
                owner._oscGrid.Children.Add(View);
                owner._oscGrid.Children.Add(DataLegendGrid);
            }

            public PnDOscilloscopeView View { get; }

            public TimeAxis TimeAxis { get; private set; } = null;

            /// <summary>
            /// Syncs axes and legend entries to the channel list by index, creating missing
            /// elements and removing extra ones, then adds or removes the time axis. position must
            /// be this composition's index in the owner list, because it is used to find the
            /// time-axis row.
            /// </summary>
            public void Update(PnDOscilloscope owner, int position, ReadOnlyObservableCollection<IOscilloscopeChannelViewModel> channels, bool withTimeAxis)
            {
                View.Channels = channels;

                int i;
                // The loop counter is kept after the loop, because it ends equal to channels.Count
                // and marks where trimming of extra axes and legend entries starts.
                for (i = 0; i < channels.Count; ++i)
                {
                    // Creates an axis only when there is none at this index yet; existing axes are
                    // reused and just given the new channel below.
                    if (i > DataAxesStackPanel.Children.Count - 1)
                    {
                        DataAxis dataAxis = new DataAxis(
                                                 new Binding("Crosshair") { Source = owner });

                        dataAxis.SetContainer(DataAxesStackPanel);
                        DataAxesStackPanel.Children.Add(dataAxis);
                    }

                    if (i > DataLegend.Children.Count - 1)
                    {
                        StackPanel sp = new StackPanel() { Orientation = Orientation.Horizontal };
                        var rect = new Rectangle() { Width = 12, Height = 12 };
                        // This stroke is replaced by the LegendForeground binding two lines later.
                        rect.Stroke = owner.LegendForeground;
                        rect.VerticalAlignment = VerticalAlignment.Center;
                        rect.SetBinding(System.Windows.Shapes.Shape.StrokeProperty, new Binding("LegendForeground") { Source = owner });
                        sp.Children.Add(rect);

                        StackPanel legendText = new StackPanel() { Orientation = Orientation.Vertical };
                        sp.Children.Add(legendText);

                        TextBlock nameText = new TextBlock();
                        nameText.TextWrapping = TextWrapping.Wrap;
                        nameText.TextTrimming = TextTrimming.CharacterEllipsis;
                        nameText.MinWidth = 100;
                        nameText.MaxWidth = 200;
                        nameText.VerticalAlignment = VerticalAlignment.Center;
                        nameText.Margin = new Thickness(5, 0, 10, 0);
                        nameText.SetBinding(TextBlock.ForegroundProperty, new Binding("LegendForeground") { Source = owner });
                        ((sp.Children[1] as StackPanel).Children).Add(nameText);

                        TextBlock systemText = new TextBlock();
                        systemText.TextWrapping = TextWrapping.Wrap;
                        systemText.TextTrimming = TextTrimming.CharacterEllipsis;
                        systemText.MinWidth = 100;
                        systemText.MaxWidth = 200;
                        systemText.VerticalAlignment = VerticalAlignment.Center;
                        systemText.Margin = new Thickness(5, 0, 10, 0);
                        systemText.SetBinding(TextBlock.ForegroundProperty, new Binding("LegendForeground") { Source = owner });
                        ((sp.Children[1] as StackPanel).Children).Add(systemText);

                        DataLegend.Children.Add(sp);
                        sp.Margin = new Thickness(0, 5, 0, 0);
                    }

                    (DataAxesStackPanel.Children[i] as DataAxis).Channel = channels[i];

                    // A fresh brush per update, with its Color bound to the channel, so later
                    // colour changes of the channel repaint the swatch.
                    var legendBrush = new SolidColorBrush(channels[i].Color);
                    var legendBinding = new Binding("Color") { Source = channels[i] };
                    BindingOperations.SetBinding(legendBrush, SolidColorBrush.ColorProperty, legendBinding);

                    ((((DataLegend.Children[i] as StackPanel).Children)[0] as Rectangle)).Fill = legendBrush;

                    // The same binding feeds both Text and ToolTip, so text cut off by trimming
                    // can still be read in full.
                    var textBinding = new Binding("Description") { Source = channels[i] };
                    ((((((DataLegend.Children[i] as StackPanel).Children)[1] as StackPanel).Children)[0] as TextBlock)).SetBinding(TextBlock.TextProperty, textBinding);
                    ((((((DataLegend.Children[i] as StackPanel).Children)[1] as StackPanel).Children)[0] as TextBlock)).SetBinding(TextBlock.ToolTipProperty, textBinding);

                    var sysTextBinding = new Binding("OptionalSystemName") { Source = channels[i] };
                    ((((((DataLegend.Children[i] as StackPanel).Children)[1] as StackPanel).Children)[1] as TextBlock)).SetBinding(TextBlock.TextProperty, sysTextBinding);
                    ((((((DataLegend.Children[i] as StackPanel).Children)[1] as StackPanel).Children)[1] as TextBlock)).SetBinding(TextBlock.ToolTipProperty, sysTextBinding);
                    // Visibility is decided from the text the binding holds at this moment, so a
                    // later change between empty and non-empty OptionalSystemName only shows up on
                    // the next Update.
                    if (!string.IsNullOrWhiteSpace((((((DataLegend.Children[i] as StackPanel).Children)[1] as StackPanel).Children)[1] as TextBlock).Text))
                    {
                        (((((DataLegend.Children[i] as StackPanel).Children)[1] as StackPanel).Children)[1] as TextBlock).Visibility = Visibility.Visible;
                    }
                    else
                    {
                        (((((DataLegend.Children[i] as StackPanel).Children)[1] as StackPanel).Children)[1] as TextBlock).Visibility = Visibility.Collapsed;
                    }
                }

                // Walks the legend entries past the channel count; axes are detached only where
                // one exists at that index, since the axis count can be lower after
                // RemoveBoundDataAxes.
                for (int j = i; j < DataLegend.Children.Count; j++)
                {
                    if (DataAxesStackPanel.Children.Count > j)
                    {
                        (DataAxesStackPanel.Children[j] as DataAxis).Channel = null;
                        (DataAxesStackPanel.Children[j] as DataAxis).SetContainer(null);
                    }

                    (DataLegend.Children[j] as StackPanel).Children.Clear();
                }

                // With 2 channels and 4 axes, i is 2 and this removes 2 axes from index 2; when
                // counts already match, the range is empty.
                DataAxesStackPanel.Children.RemoveRange(i, DataAxesStackPanel.Children.Count - i);
                DataLegend.Children.RemoveRange(i, DataLegend.Children.Count - i);

                // Runs after trimming, so every remaining axis has a non-null Channel to test.
                RemoveBoundDataAxes();

                // The trailing spacer of this composition: for position 2 it is 2 + 3 × 2 = 8.
                var timeAxisRowIndex = PnDOscilloscope.TimeAxisRowOffset + RowsPerViewComposition * position;

                // The last plot's trailing row grows to 30 pixels for the time axis; other plots
                // keep a 7-pixel spacer, which also shrinks the row back when a plot stops being
                // last.
                owner._oscGrid.RowDefinitions[timeAxisRowIndex].Height = new GridLength(withTimeAxis ? PnDOscilloscope.TimeAxisRowHeight : PnDOscilloscope.SpacerRowHeight);

                // A time axis is created only once per composition and then reused; it takes its
                // foreground as a copied value, and TimeLabelsForegroundChangedCallback keeps it
                // current.
                if (withTimeAxis is true && this.TimeAxis is null)
                {
                    Binding crosshairBinding = new Binding("Crosshair");
                    crosshairBinding.Source = owner;

                    this.TimeAxis = new TimeAxis(crosshairBinding);
                    this.TimeAxis.SetValue(TimeAxis.ForegroundProperty, owner.GetValue(PnDOscilloscope.TimeLabelsForegroundProperty));
                    this.TimeAxis.OscilloscopeView = View;
                    Grid.SetColumn(this.TimeAxis, TimeAxisColumn);
                    Grid.SetRow(this.TimeAxis, timeAxisRowIndex);
                    owner._oscGrid.Children.Add(this.TimeAxis);
                }
                else if (!withTimeAxis && this.TimeAxis is not null)
                {
                    this.TimeAxis.OscilloscopeView = null;
                    owner._oscGrid.Children.Remove(this.TimeAxis);
                    this.TimeAxis = null;
                }
            }
            /// <summary>
            /// Higher Z order for lower priority numbers: plot 0 gets Int32.MaxValue, plot 1 gets
            /// Int32.MaxValue − 1. Negative values leave the Z order unchanged.
            /// </summary>
            public void SetPlotToTop(int priority = 0)
            {

                if (priority >= 0)
                {
                    Panel.SetZIndex(View, Int32.MaxValue - priority);
                }
            }

            /// <summary>
            /// Detaches channels from every axis and legend, removes its elements and the time axis
            /// from the owner's grid, then deletes its three rows. Called only after a composition
            /// leaves active use.
            /// </summary>
            public void Cleanup(PnDOscilloscope owner)
            {
                for (int i = 0; i < DataAxesStackPanel.Children.Count; ++i)
                {
                    (DataAxesStackPanel.Children[i] as DataAxis).Channel = null;
                }

                for (int i = 0; i < DataLegend.Children.Count; ++i)
                {
                    (DataLegend.Children[i] as StackPanel).Children.Clear();
                }
                DataLegend.Children.Clear();

                DataLegendGrid.Children.Clear();
                DataAxesStackPanel.Children.Clear();

                View.Channels = null;

                owner._oscGrid.Children.Remove(DataAxesStackPanel);
                owner._oscGrid.Children.Remove(View);
                owner._oscGrid.Children.Remove(DataLegendGrid);

                if (this.TimeAxis is not null)
                {
                    this.TimeAxis.OscilloscopeView = null;
                    owner._oscGrid.Children.Remove(this.TimeAxis);
                }

                // The axes sit in the middle row (offset 1), so one less is the composition's
                // first row; removing three rows from there shifts up any rows below, so the owner
                // removes compositions last-first.
                var rowIndex = Grid.GetRow(DataAxesStackPanel) - 1;
                owner._oscGrid.RowDefinitions.RemoveRange(rowIndex, RowsPerViewComposition);
            }

            /// <summary>
            /// Removes axes whose channel reports BoundToChannel. They are collected first because
            /// removing from Children while enumerating it would throw.
            /// </summary>
            void RemoveBoundDataAxes()
            {
                List<DataAxis> toDelete = new List<DataAxis>();
                foreach (DataAxis dataAxis in DataAxesStackPanel.Children)
                {
                    if (dataAxis.Channel.BoundToChannel)
                    {
                        toDelete.Add(dataAxis);
                    }

                }

                foreach (DataAxis dataAxis in toDelete)
                {
                    DataAxesStackPanel.Children.Remove(dataAxis);
                }
            }

        }

        /// <summary>
        /// Typed wrapper over ChannelCollectionsProperty; setting it goes through
        /// ChannelCollectionsChangedCallback.
        /// </summary>
        public ReadOnlyObservableCollection<ReadOnlyObservableCollection<IOscilloscopeChannelViewModel>> ChannelCollections
        {
            get
            {
                return (ReadOnlyObservableCollection<ReadOnlyObservableCollection<IOscilloscopeChannelViewModel>>)
                  GetValue(ChannelCollectionsProperty);
            }
            set
            {
                SetValue(ChannelCollectionsProperty, value);
            }
        }
        [Bindable(true)]
        public Brush TimeLabelsForeground
        {
            get
            {
                return (Brush)GetValue(TimeLabelsForegroundProperty);
            }
            set
            {
                SetValue(TimeLabelsForegroundProperty, value);
            }
        }

        [Bindable(true)]
        public SolidColorBrush LegendForeground
        {
            get
            {
                return (SolidColorBrush)GetValue(LegendForegroundProperty);
            }
            set
            {
                SetValue(LegendForegroundProperty, value);
            }
        }

        [Bindable(true)]
        public SolidColorBrush Crosshair
        {
            get
            {
                return (SolidColorBrush)GetValue(CrosshairProperty);
            }
            set
            {
                SetValue(CrosshairProperty, value);
            }
        }

        [Bindable(true)]
        public System.Windows.Media.Color DrawingBackground
        {
            get
            {
                return (System.Windows.Media.Color)GetValue(DrawingBackgroundProperty);
            }
            set
            {
                SetValue(DrawingBackgroundProperty, value);
            }
        }

        [Bindable(true)]
        public System.Windows.Media.Color TickLineColor
        {
            get
            {
                return (System.Windows.Media.Color)GetValue(TickLineColorProperty);
            }
            set
            {
                SetValue(TickLineColorProperty, value);
            }
        }

        /// <summary>
        /// Backing fields for container state that the views read and write through the explicit
        /// interface members below.
        /// </summary>
        private bool _panning = false;

        private bool _globalSelecting = false;

        private bool _mouseOver = false;

        /// <summary>
        /// Redraw generation counter: each request increments it, and each view remembers the value
        /// it last drew for.
        /// </summary>
        private uint _needsRedrawValue = 0;

        /// <summary>
        /// Defaults to true; this class only stores the flag.
        /// </summary>
        bool IPnDOscilloscopeViewContainer.AutoScroll { get; set; } = true;

        bool IPnDOscilloscopeViewContainer.Panning
        {
            get
            {
                return _panning;
            }

            set
            {
                _panning = value;
            }
        }

        PnDViewPort IPnDOscilloscopeViewContainer.ViewPortWorld { get => ViewPort; set => ViewPort = value; }

        bool IPnDOscilloscopeViewContainer.GlobalSelecting
        {
            get
            {
                return _globalSelecting;
            }

            set
            {
                _globalSelecting = value;
            }
        }

        /// <summary>
        /// Changing the hover state marks plots for redraw, unlike Panning and GlobalSelecting,
        /// which only store the value.
        /// </summary>
        bool IPnDOscilloscopeViewContainer.MouseOver
        {
            get
            {
                return _mouseOver;
            }

            set
            {
                _mouseOver = value;
                (this as IPnDOscilloscopeViewContainer).SetNeedsRedraw();
            }
        }

        /// <summary>
        /// Count of history series to show; the default is 10, and a change triggers a redraw.
        /// </summary>
        int _historySeriesShown = 10;
        int IPnDOscilloscopeViewContainer.HistorySeriesShown
        {
            get
            {
                return _historySeriesShown;
            }

            set
            {
                _historySeriesShown = value;
                (this as IPnDOscilloscopeViewContainer).SetNeedsRedraw();
            }
        }

        /// <summary>
        /// Matches GetVisualChild, which always returns the single grid.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Builds the five-column layout shared by every plot: auto-width axes, 10-pixel gap,
        /// star-width plot, 10-pixel gap, auto-width legend. Column indices match the constants at
        /// the end of the class.
        /// </summary>
        public PnDOscilloscope()
        {
            this.SnapsToDevicePixels = true;
            _oscGrid.SnapsToDevicePixels = true;
            this.AddVisualChild(_oscGrid);
            this.AddLogicalChild(_oscGrid);

            _oscGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto }); // Axis
            _oscGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(10) }); // Space
            _oscGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star), MinWidth = 30 }); // View
            _oscGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(10) }); // Space
            _oscGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto }); // Legend

            _oscGrid.SetBinding(Control.BackgroundProperty, new Binding("Background") { Source = this });

            // In a designer, sample data is supplied so the control shows a plot without a bound
            // view model.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                CreateDesignTimeView();
            }
        }

        /// <summary>
        /// Returns the latest LastTimeSample over every channel's current and historical series in
        /// every plot. Starting from 0 means negative-only times give 0, and any exception during
        /// the walk also makes it return 0.
        /// </summary>
        double IPnDOscilloscopeViewContainer.GetMaxLastTimeSample()
        {
            double timestamp = 0d;
            try
            {
                foreach (OscilloscopeViewComposition viewComposition in _viewCompositionList)
                {
                    foreach (IOscilloscopeChannelViewModel channel in viewComposition.View.Channels)
                    {
                        foreach (IPnDOscDataSeries history in channel.HistoricalDataSeries)
                        {
                            if (timestamp < history.LastTimeSample)
                            {
                                timestamp = history.LastTimeSample;
                            }
                        }

                        if (timestamp < channel.DataSeries.LastTimeSample)
                        {
                            timestamp = channel.DataSeries.LastTimeSample;
                        }
                    }
                }
            }
            catch 
            {
                timestamp = 0d;
            }

            return timestamp;
        }


        /// <summary>
        /// Only increments the counter; the views find the change later through CheckNeedsRedraw.
        /// </summary>
        void IPnDOscilloscopeViewContainer.SetNeedsRedraw()
        {
            _needsRedrawValue++;
        }

        /// <summary>
        /// Compares by inequality with the caller's stored value and updates that value, so each
        /// caller sees each change once. A view holding 3 while the counter is 5 gets true and now
        /// holds 5; the next call returns false.
        /// </summary>
        bool IPnDOscilloscopeViewContainer.CheckNeedsRedraw(ref uint checkValue)
        {
            if (checkValue != _needsRedrawValue)
            {
                checkValue = _needsRedrawValue;
                return true;
            }

            return false;
        }


        /// <summary>
        /// Passes mouse movement to every data axis, with selecting true only for axes of the view
        /// that raised it. Only the last plot's time axis is told, with the global selecting flag
        /// instead.
        /// </summary>
        void IPnDOscilloscopeViewContainer.DoMouseMoved(IPnDOscilloscopeView view, bool selecting)
        {
            foreach (OscilloscopeViewComposition viewComposition in _viewCompositionList)
            {
                bool selectingInView = selecting && (viewComposition.View == view);
                foreach (var child in viewComposition.DataAxesStackPanel.Children)
                {
                    (child as DataAxis).DoMouseMoved((this as IPnDOscilloscopeViewContainer).MouseOver, selectingInView); ;
                }
            }
            // The time axis exists only on the last composition, so only that one is checked, and
            // only when there is at least one plot.
            if (_viewCompositionList.Count > 0)
            {
                _viewCompositionList[_viewCompositionList.Count - 1].TimeAxis?.DoMouseMoved((this as IPnDOscilloscopeViewContainer).MouseOver, (this as IPnDOscilloscopeViewContainer).GlobalSelecting);
            }

        }

        protected override Visual GetVisualChild(int index)
        {
            return _oscGrid;
        }
        /// <summary>
        /// Layout is delegated wholly to the grid: the control wants the grid's size and arranges
        /// it over the full bounds.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            _oscGrid.Measure(constraint);
            return _oscGrid.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            _oscGrid.Arrange(new Rect(0, 0, arrangeBounds.Width, arrangeBounds.Height));
            return this._oscGrid.RenderSize;
        }

        /// <summary>
        /// Points the default style key at this type so a theme style for PnDOscilloscope applies.
        /// </summary>
        static PnDOscilloscope()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PnDOscilloscope), new FrameworkPropertyMetadata(typeof(PnDOscilloscope)));
        }

        /// <summary>
        /// Default range 0 to 60000; a change marks the plots for redraw.
        /// </summary>
        public static readonly DependencyProperty ViewPortProperty =
          DependencyProperty.Register(
            "ViewPort",
            typeof(PnDViewPort),
            typeof(PnDOscilloscope),
            new PropertyMetadata(
              new PnDViewPort(0, 60000),
              new PropertyChangedCallback(SetNeedRedrawOnPropertyChange)));

        /// <summary>
        /// Pushes the new foreground to each existing time axis, which holds a copied value rather
        /// than a binding.
        /// </summary>
        private static void TimeLabelsForegroundChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var owner = sender as PnDOscilloscope;
            foreach (var viewComposition in owner._viewCompositionList)
            {
                viewComposition.TimeAxis?.SetValue(lanbenia.pnds.view.modules.oscilloscope.TimeAxis.ForegroundProperty, e.NewValue);
            }
        }

        private static void SetNeedRedrawOnPropertyChange(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as IPnDOscilloscopeViewContainer).SetNeedsRedraw();
        }

        /// <summary>
        /// Moves the inner-collection handler from removed plot collections to added ones, then
        /// rebuilds. A Reset event carries no old items, so nothing is detached for it.
        /// </summary>
        private void ChannelsCollectionsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UnsubscribeFromChannelCollections(e.OldItems?.OfType<ReadOnlyObservableCollection<IOscilloscopeChannelViewModel>>());
            SubscribeToChannelCollections(e.NewItems?.OfType<ReadOnlyObservableCollection<IOscilloscopeChannelViewModel>>());
            UpdateOscilloscopeViews();
        }

        private void UnsubscribeFromChannelCollections(System.Collections.Generic.IEnumerable<ReadOnlyObservableCollection<IOscilloscopeChannelViewModel>> channelCollections)
        {
            if (channelCollections is not null)
            {
                foreach (var collection in channelCollections)
                {
                    ((INotifyCollectionChanged)collection).CollectionChanged -= ChannelCollectionChanged;
                }
            }
        }
        private void SubscribeToChannelCollections(System.Collections.Generic.IEnumerable<ReadOnlyObservableCollection<IOscilloscopeChannelViewModel>> channelCollections)
        {
            if (channelCollections is not null)
            {
                foreach (var collection in channelCollections)
                {
                    ((INotifyCollectionChanged)collection).CollectionChanged += ChannelCollectionChanged;
                }
            }
        }

        private void ChannelCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateOscilloscopeViews();
        }

        /// <summary>
        /// Reconciles the composition list with the channel collections by index. A null
        /// ChannelCollections counts as empty, which removes every plot.
        /// </summary>
        private void UpdateOscilloscopeViews()
        {
            var channelCollections = GetValue(ChannelCollectionsProperty) as ReadOnlyObservableCollection<ReadOnlyObservableCollection<IOscilloscopeChannelViewModel>> ??
              new ReadOnlyObservableCollection<ReadOnlyObservableCollection<IOscilloscopeChannelViewModel>>(new ObservableCollection<ReadOnlyObservableCollection<IOscilloscopeChannelViewModel>>());
            int i;
            for (i = 0; i < channelCollections.Count; ++i)
            {
                if (i > _viewCompositionList.Count - 1)
                {
                    var viewComposition = new OscilloscopeViewComposition(this);
                    // Newly created plots get higher Z order the nearer they are to the top, so
                    // overlapping drawing from an upper plot stays in front.
                    viewComposition.SetPlotToTop(i); // index 0 is top priority
                    _viewCompositionList.Add(viewComposition);
                    _viewCompositionList[_viewCompositionList.Count - 1].View.PropertyChanged += ViewPropertyChanged;
                }

                // Only the final collection gets withTimeAxis true, so a single time axis sits
                // under the bottom plot; when plots are added or removed, the earlier last plot
                // gives up its axis.
                _viewCompositionList[i].Update(this, i, channelCollections[i], i == channelCollections.Count - 1);
            }
            // Cleans up surplus compositions from the last one backwards, because Cleanup removes
            // grid rows by index and doing the later rows first keeps earlier indices valid.
            for (int j = _viewCompositionList.Count - 1; j >= i; --j)
            {
                _viewCompositionList[j].View.PropertyChanged -= ViewPropertyChanged;
                _viewCompositionList[j].Cleanup(this);
            }

            // Drops the cleaned-up compositions and requests one redraw for the new layout.
            _viewCompositionList.RemoveRange(i, _viewCompositionList.Count - i);
            (this as IPnDOscilloscopeViewContainer).SetNeedsRedraw();
        }

        private void ViewPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }


        /// <summary>
        /// Design-time sample: one cyan channel scaled −300 to 300, holding 50001 points of a
        /// random walk.
        /// </summary>
        private void CreateDesignTimeView()
        {
            var r = new Random();
            ObservableCollection<IOscilloscopeChannelViewModel> channelsViewModel = new ObservableCollection<IOscilloscopeChannelViewModel>() { new PnDChannel() };
            IPnDOscDataSeries data = channelsViewModel[0].DataSeries;
            (channelsViewModel[0] as PnDChannel).Min = -300d;
            (channelsViewModel[0] as PnDChannel).Max = 300d;
            (channelsViewModel[0] as PnDChannel).Color = Color.FromRgb(0, 255, 255);

            double val = 0;
            for (int i = 0; i <= 50000; ++i)
            {
                // Samples are 40 apart, so x runs from 0 to 2,000,000.
                double x = i * 2000d / 50d;
                // Each step adds 200 × (uniform −0.5 to 0.5 − val/1000), pulling the value back
                // toward zero: at val 1000 the average step is −200.
                val += (r.NextDouble() - 0.5 - val / 1000d) * 200;
                data.AddData(x, val);
            }

            var channelCollection = new ReadOnlyObservableCollection<IOscilloscopeChannelViewModel>(channelsViewModel);
            var channelCollections = new ObservableCollection<ReadOnlyObservableCollection<IOscilloscopeChannelViewModel>>()
          {
            channelCollection
          };
            this.ChannelCollections = new ReadOnlyObservableCollection<ReadOnlyObservableCollection<IOscilloscopeChannelViewModel>>(channelCollections);
        }

        /// <summary>
        /// Minimal channel used only by the design-time view, with no history series.
        /// BoundToChannel is false, so RemoveBoundDataAxes keeps its axis.
        /// </summary>
        private sealed class PnDChannel : IOscilloscopeChannelViewModel, INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            public PnDChannel()
            {
            }

            public string Description { get; set; } = default!;
            public string OptionalSystemName { get; set; } = default!;
            public string Unit { get; set; } = default!;

            public IPnDOscDataSeries DataSeries { get; } = new PnDOscDataSeries();

            private readonly List<PnDOscDataSeries> _historyDataSeries = new List<PnDOscDataSeries>();
            public IReadOnlyList<IPnDOscDataSeries> HistoricalDataSeries => _historyDataSeries;

            public double Min { get; set; } = default!;
            public double Max { get; set; } = default!;
            public System.Windows.Media.Color Color { get; set; } = default!;

            bool IOscilloscopeChannelViewModel.BoundToChannel => false;

            public bool IsHidden { get; set; } = default!;

            public lanbenia.pnds.model.enums.OscilloscopeLineStyle LineStyle { get; set; }
            public lanbenia.pnds.model.enums.OscilloscopeMarkStyle MarkStyle { get; set; }
            public lanbenia.pnds.model.enums.OscilloscopeDataFormat DataFormat { get; set; }
            public byte BitNumber { get; set; } = 0;
        }

        /// <summary>
        /// Grid geometry: each plot owns three rows (leading spacer, content, trailing spacer/time
        /// axis); offsets are relative to a plot's first row, and columns index the five columns
        /// built in the constructor.
        /// </summary>
        private const int RowsPerViewComposition = 3;
        private const int ViewRowOffset = 1;
        private const int DataAxesRowOffset = 1;
        private const int DataAxesColumn = 0;
        private const int ViewColumn = 2;
        private const int TimeAxisColumn = 2;
        private const int TimeAxisRowOffset = 2;
        private const int DataLegendColumn = 4;
        private const int DataLegendRowOffset = 1;
        private const int TimeAxisRowHeight = 30;
        private const int SpacerRowHeight = 7;
    }
}
