/*
 * Renders trace log entries in a Grid, one row of four Labels per entry: timestamp, device, log
 * level and message in columns 0 to 3. The grid is rebuilt from Data when the control loads and
 * whenever Data is replaced by another collection. After that, Add notifications from Data append
 * rows. Each row is built on the application dispatcher, and Filters is read at that moment to
 * choose highlight colours.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using lanbenia.pnds.model.modules.tracelog;
using lanbenia.pnds.service.project;
using lanbenia.pnds.view.style;
using lanbenia.techbase.general;

namespace lanbenia.pnds.view.modules.tracelog
{
    public sealed class TraceLogView : Grid, IDisposable
    {
        #region Constructor
        public TraceLogView()
        {
            Loaded += TraceLogView_Loaded;
        }
        #endregion Constructor

        #region Dependency properties
        /// <summary>
        /// Data defaults to null, but it must be set before Loaded, because loading rebuilds from
        /// Data and subscribes to it directly.
        /// </summary>
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(ObservableCollection<Dictionary<string, string>>), typeof(TraceLogView), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(Data_PropertyChanged)));
        public ObservableCollection<Dictionary<string, string>> Data
        {
            get { return (ObservableCollection<Dictionary<string, string>>)GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        /// <summary>
        /// Filters must be non-null whenever a row is built. Its keys are read for each entry, so a
        /// change affects only rows built afterwards.
        /// </summary>
        public static readonly DependencyProperty FiltersProperty = DependencyProperty.Register("Filters", typeof(Dictionary<string, string>), typeof(TraceLogView), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(Filters_PropertyChanged)));
        public Dictionary<string, string> Filters
        {
            get { return (Dictionary<string, string>)GetValue(FiltersProperty); }
            set { SetValue(FiltersProperty, value); }
        }
        #endregion Dependency properties

        #region Methods
        public void Dispose()
        {
            UnsubscribeFromCollection();
            Loaded -= TraceLogView_Loaded;
        }

        private static void Filters_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is TraceLogView))
            {
                return;
            }

            if (!(e.OldValue is Dictionary<string, string> oldValue))
            {
                return;
            }

            if (e.NewValue is not Dictionary<string, string> newValue)
            {
                return;
            }

            bool hasValueChanges = false;
            if (newValue.Count != oldValue.Count)
            {
                return;
            }

            for (int i = 0; i < newValue.Count; i++)
            {
                if (newValue.ElementAt(i).Value != oldValue.ElementAt(i).Value)
                {
                    hasValueChanges = true;
                }
            }
        }

        private static void Data_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is TraceLogView traceLogView))
            {
                return;
            }

            // A first assignment, where the old value is null, returns here without a rebuild. The
            // Loaded handler does the initial build instead.
            if (e.OldValue is not ObservableCollection<Dictionary<string, string>> oldData)
            {
                return;
            }

            oldData.CollectionChanged -= traceLogView.Data_CollectionChanged;

            if (e.NewValue is not ObservableCollection<Dictionary<string, string>> data)
            {
                return;
            }

            // The rebuild task is not awaited, so rows keep arriving on the dispatcher after this
            // callback returns.
            _ = traceLogView.ResetCollection(data);
        }

        private void TraceLogView_Loaded(object sender, RoutedEventArgs e)
        {
            // The column count is captured once here. RemoveCustomGridRow uses it as the number of
            // labels that make up one entry, and until then it is 0.
            _countColumns = ColumnDefinitions.Count;

            UnsubscribeFromCollection();
            _ = ResetCollection(Data);

            Loaded -= TraceLogView_Loaded;
        }

        public void SubscribeToCollection()
        {
            Data.CollectionChanged += Data_CollectionChanged;
        }

        public void UnsubscribeFromCollection()
        {
            Data.CollectionChanged -= Data_CollectionChanged;
        }

        /// <summary>
        /// Rows are added one at a time, and each dispatcher call is awaited, so rows appear in
        /// source order. ToList takes a snapshot, so changes to the source during the awaits cannot
        /// break the loop. The subscription goes to Data, not to the argument. The earlier
        /// unsubscribe keeps it to a single handler.
        /// </summary>
        public async Task ResetCollection(IEnumerable<Dictionary<string, string>> collection)
        {
            ClearAllItems();
            UnsubscribeFromCollection();

            foreach (Dictionary<string, string> values in collection.ToList())
            {
                await AddNewGridRow(values);
            }

            SubscribeToCollection();
        }

        /// <summary>
        /// Only Add is handled; removes, replaces, moves and resets leave the built rows unchanged.
        /// Each call queues its dispatcher work before it returns, so a batch still appears in
        /// order even though the tasks are not awaited.
        /// </summary>
        private void Data_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != NotifyCollectionChangedAction.Add)
            {
                return;
            }

            foreach (Dictionary<string, string> values in e.NewItems.OfType<Dictionary<string, string>>())
            {
                _ = AddNewGridRow(values);
            }
        }

        private void ShowCustomGridRow(int index)
        {
            RowDefinition? rowDefinition = RowDefinitions.ElementAtOrDefault(index);

            if (rowDefinition != null)
            {
                rowDefinition.Height = new GridLength(0, GridUnitType.Auto);
            }
        }

        private void HideCustomGridRow(int index)
        {
            RowDefinition? rowDefinition = RowDefinitions.ElementAtOrDefault(index);

            if (rowDefinition != null)
            {
                rowDefinition.Height = new GridLength(0.0);
            }
        }

        /// <summary>
        /// Entries that fail IsValidStructureOfTraceLogEntry get no row. The four values are read
        /// on the calling thread, but the labels are created on the application dispatcher. The
        /// returned task completes once that work has run.
        /// </summary>
        private async Task AddNewGridRow(Dictionary<string, string> values)
        {
            if (!values.IsValidStructureOfTraceLogEntry())
            {
                return;
            }

            string entryTimestamp = values["Timestamp"];
            string entryDevice = values["Device"];
            string entryLogLevel = values["LogLevel"];
            string entryLogMessage = values["LogMessage"];

            await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // CountItems only drops in ClearAllItems. Once the cap is reached, every later
                // entry therefore removes the oldest labels first.
                if (CountItems >= TraceLogViewExtension.MaxLogEntriesPerPage)
                {
                    RemoveCustomGridRow(0);
                }

                _ = Filters.TryGetValue("FilterLogLevel", out string? filterLogLevel);
                _ = Filters.TryGetValue("FilterLogMessage", out string? filterLogMessage);

                // RowDefinitions.Count always equals CountItems, so the new definition sits at
                // index CountItems. For example, after three entries it is index 3, where the four
                // labels below are placed.
                RowDefinitions.Add(new RowDefinition());

                Label timestampText = new()
                {
                    Content = entryTimestamp,
                    Background = GenericResources.ReferenceBackgroundBrush,
                    Foreground = GenericResources.ReferencePrimaryBrush,
                    FontWeight = FontWeights.Regular
                };
                Children.Add(timestampText);
                SetRow(timestampText, CountItems);
                SetColumn(timestampText, 0);

                Label deviceText = new()
                {
                    Content = entryDevice,
                    Background = GenericResources.ReferenceBackgroundBrush,
                    Foreground = GenericResources.ReferencePrimaryBrush,
                    FontWeight = FontWeights.Regular
                };
                Children.Add(deviceText);
                SetRow(deviceText, CountItems);
                SetColumn(deviceText, 1);

                Label logLevelText = new()
                {
                    Content = entryLogLevel,
                    Background = GenericResources.ReferenceBackgroundBrush,
                    Foreground = GenericResources.ReferencePrimaryBrush,
                    FontWeight = FontWeights.Regular
                };
                // The level label is highlighted only when a level filter is set and differs,
                // ignoring case, from the description of TraceLogLevel.Undefined.
                if (!string.IsNullOrEmpty(filterLogLevel))
                {
                    if (!filterLogLevel.Equals(EnumHelper.GetDescription(TraceLogLevel.Undefined), StringComparison.OrdinalIgnoreCase))
                    {
                        logLevelText.Foreground = GenericResources.ReferenceHighlightBrush;
                    }
                }
                Children.Add(logLevelText);
                SetRow(logLevelText, CountItems);
                SetColumn(logLevelText, 2);

                Label logMessageText = new()
                {
                    Content = entryLogMessage,
                    Background = GenericResources.ReferenceBackgroundBrush,
                    Foreground = GenericResources.ReferencePrimaryBrush,
                    FontWeight = FontWeights.Regular
                };
                if (!string.IsNullOrEmpty(filterLogMessage))
                {
                    logMessageText.Foreground = GenericResources.ReferenceHighlightBrush;
                }
                Children.Add(logMessageText);
                SetRow(logMessageText, CountItems);
                SetColumn(logMessageText, 3);

                // The count is incremented only after all four labels are placed, so they share
                // one row index.
                CountItems++;
            }));
        }

        /// <summary>
        /// Removes the first CountColumns children, which are the oldest entry's labels when
        /// CountColumns matches the four labels added per entry. The row definition itself stays,
        /// and a grid with no row at index is left unchanged.
        /// </summary>
        private void RemoveCustomGridRow(int index)
        {
            if (RowDefinitions.ElementAtOrDefault(index) == null)
            {
                return;
            }

            for (int i = 0; i < CountColumns; i++)
            {
                Children.RemoveAt(0);
            }
        }

        private void ClearAllItems()
        {
            Children.Clear();
            RowDefinitions.Clear();
            CountItems = 0;
        }
        #endregion Methods

        #region Properties
        public int CountItems { get; private set; }

        private int _countColumns = 0;
        public int CountColumns
        {
            get => _countColumns;
        }
        #endregion Properties
    }
}
