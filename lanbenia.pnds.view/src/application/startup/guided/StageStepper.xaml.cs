/*
 * Turns a list of stage names and an active index into display items for a step indicator.
 * StageStepItem holds one step's label and whether it is active and last. StageStepper rebuilds
 * the read-only DisplaySteps list whenever StageNames, ActiveStageIndex or ShowStageNumbers
 * changes, all through one shared property-changed callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace lanbenia.pnds.view.application.startup.guided
{
    /// <summary>
    /// Immutable; every rebuild creates new items rather than updating the existing ones.
    /// </summary>
    public sealed class StageStepItem
    {
        public StageStepItem(string label, bool isActive, bool isLast)
        {
            Label = label;
            IsActive = isActive;
            IsLast = isLast;
        }

        public string Label { get; }
        public bool IsActive { get; }
        public bool IsLast { get; }
    }

    public partial class StageStepper : UserControl
    {
        public static readonly DependencyProperty StageNamesProperty =
            DependencyProperty.Register(
                nameof(StageNames),
                typeof(IEnumerable),
                typeof(StageStepper),
                new PropertyMetadata(null, OnDisplayStepsInputChanged));

        /// <summary>
        /// The default of -1 matches no index, so no step is active; any out-of-range index behaves
        /// the same way.
        /// </summary>
        public static readonly DependencyProperty ActiveStageIndexProperty =
            DependencyProperty.Register(
                nameof(ActiveStageIndex),
                typeof(int),
                typeof(StageStepper),
                new PropertyMetadata(-1, OnDisplayStepsInputChanged));

        public static readonly DependencyProperty ShowStageNumbersProperty =
            DependencyProperty.Register(
                nameof(ShowStageNumbers),
                typeof(bool),
                typeof(StageStepper),
                new PropertyMetadata(true, OnDisplayStepsInputChanged));

        /// <summary>
        /// The key is private, so only this control can set DisplaySteps, while XAML can still bind
        /// to it through the public property.
        /// </summary>
        private static readonly DependencyPropertyKey DisplayStepsPropertyKey =
            DependencyProperty.RegisterReadOnly(
                nameof(DisplaySteps),
                typeof(IReadOnlyList<StageStepItem>),
                typeof(StageStepper),
                new PropertyMetadata(Array.Empty<StageStepItem>()));

        /// <summary>
        /// Until the first input changes, this reads as an empty array, not null.
        /// </summary>
        public static readonly DependencyProperty DisplayStepsProperty =
            DisplayStepsPropertyKey.DependencyProperty;

        public StageStepper()
        {
            InitializeComponent();
        }

        public IEnumerable? StageNames
        {
            get => (IEnumerable?)GetValue(StageNamesProperty);
            set => SetValue(StageNamesProperty, value);
        }

        public int ActiveStageIndex
        {
            get => (int)GetValue(ActiveStageIndexProperty);
            set => SetValue(ActiveStageIndexProperty, value);
        }

        public bool ShowStageNumbers
        {
            get => (bool)GetValue(ShowStageNumbersProperty);
            set => SetValue(ShowStageNumbersProperty, value);
        }

        public IReadOnlyList<StageStepItem> DisplaySteps =>
            (IReadOnlyList<StageStepItem>)GetValue(DisplayStepsProperty);

        private static void OnDisplayStepsInputChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((StageStepper)d).RebuildDisplaySteps();
        }

        private void RebuildDisplaySteps()
        {
            // A null StageNames gives an empty list, and null entries become empty labels; only
            // assigning a new StageNames value triggers a rebuild, so changes inside the same
            // collection are not seen.
            var names = StageNames?.Cast<object?>().Select(name => name?.ToString() ?? string.Empty).ToList()
                        ?? new List<string>();

            var steps = new List<StageStepItem>(names.Count);
            for (var i = 0; i < names.Count; i++)
            {
                // With names "Device" and "Motor", numbering gives "1 Device" and "2 Motor".
                var label = ShowStageNumbers ? $"{i + 1} {names[i]}" : names[i];
                // With ActiveStageIndex 1 and two names, the second item is both active and last.
                steps.Add(new StageStepItem(label,
                    i == ActiveStageIndex,
                    i == names.Count - 1));
            }

            // A new list is assigned on each rebuild, so the property-change notification reaches
            // bindings.
            SetValue(DisplayStepsPropertyKey, steps);
        }
    }
}
