using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using lanbenia.pnds.model.enums.sorting;
using lanbenia.pnds.service.tree.helpers;

namespace lanbenia.pnds.view.application.shared;

/// <summary>
/// Attached behavior that applies a comparer created by <see cref="ListItemsArranger"/> as
/// <see cref="ListCollectionView.CustomSort"/> on an <see cref="ItemsControl"/>.
/// Bind to a view model's sorting properties:
/// <code>
/// ApplicationShared:ListSortBehavior.ArrangementMethod="{Binding Path=ArrangementMethod}"
/// ApplicationShared:ListSortBehavior.SortingMethod="{Binding Path=SortingMethod}"
/// ApplicationShared:ListSortBehavior.IsActive="{Binding Path=IsActive}"
/// ApplicationShared:ListSortBehavior.IsListRange="{Binding Path=IsListRange}"
/// </code>
/// </summary>
public static class ListSortBehavior
{
    /// <summary>Gets or sets the primary item ordering.</summary>
    public static readonly DependencyProperty ArrangementMethodProperty =
        DependencyProperty.RegisterAttached(
            "ArrangementMethod",
            typeof(ArrangementMethods),
            typeof(ListSortBehavior),
            new PropertyMetadata(ArrangementMethods.NoArrangement, OnSortCriteriaChanged));

    /// <summary>Gets or sets the secondary ordering passed into the comparer.</summary>
    public static readonly DependencyProperty SortingMethodProperty =
        DependencyProperty.RegisterAttached(
            "SortingMethod",
            typeof(SortingMethods),
            typeof(ListSortBehavior),
            new PropertyMetadata(SortingMethods.None, OnSortCriteriaChanged));

    /// <summary>Gets or sets whether the custom sort is applied.</summary>
    public static readonly DependencyProperty IsActiveProperty =
        DependencyProperty.RegisterAttached(
            "IsActive",
            typeof(bool),
            typeof(ListSortBehavior),
            new PropertyMetadata(false, OnSortCriteriaChanged));

    /// <summary>Gets or sets an optional hint passed into the comparer.</summary>
    public static readonly DependencyProperty IsListRangeProperty =
        DependencyProperty.RegisterAttached(
            "IsListRange",
            typeof(bool?),
            typeof(ListSortBehavior),
            new PropertyMetadata(null, OnSortCriteriaChanged));

    /// <summary>
    /// Current item collection (or its enumerator); any change re-applies the sort.
    /// </summary>
    public static readonly DependencyProperty TrackedItemsProperty =
        DependencyProperty.RegisterAttached(
            "TrackedItems",
            typeof(object),
            typeof(ListSortBehavior),
            new PropertyMetadata(null, OnSortCriteriaChanged));

    /// <summary>
    /// Sets the primary item ordering for <paramref name="element"/>.
    /// </summary>
    /// <param name="element">Target element.</param>
    /// <param name="value">The <see cref="ArrangementMethods"/> value to assign.</param>
    public static void SetArrangementMethod(DependencyObject element, ArrangementMethods value) =>
        element.SetValue(ArrangementMethodProperty, value);

    /// <summary>
    /// Returns the primary item ordering currently set on <paramref name="element"/>.
    /// </summary>
    /// <param name="element">Target element.</param>
    /// <returns>The current <see cref="ArrangementMethods"/> value.</returns>
    public static ArrangementMethods GetArrangementMethod(DependencyObject element) =>
        (ArrangementMethods)element.GetValue(ArrangementMethodProperty);

    /// <summary>
    /// Sets the secondary ordering for <paramref name="element"/>.
    /// </summary>
    /// <param name="element">Target element.</param>
    /// <param name="value">The <see cref="SortingMethods"/> value to assign.</param>
    public static void SetSortingMethod(DependencyObject element, SortingMethods value) =>
        element.SetValue(SortingMethodProperty, value);

    /// <summary>
    /// Returns the secondary ordering currently set on <paramref name="element"/>.
    /// </summary>
    /// <param name="element">Target element.</param>
    /// <returns>The current <see cref="SortingMethods"/> value.</returns>
    public static SortingMethods GetSortingMethod(DependencyObject element) =>
        (SortingMethods)element.GetValue(SortingMethodProperty);

    /// <summary>
    /// Sets whether the custom sort is applied to <paramref name="element"/>'s
    /// default collection view.
    /// </summary>
    /// <param name="element">Target element.</param>
    /// <param name="value"><see langword="true"/> to apply sorting; otherwise <see langword="false"/>.</param>
    public static void SetIsActive(DependencyObject element, bool value) =>
        element.SetValue(IsActiveProperty, value);

    /// <summary>
    /// Tells whether the custom sort is applied to <paramref name="element"/>'s view.
    /// </summary>
    /// <param name="element">Target element.</param>
    /// <returns><see langword="true"/> if sorting is active.</returns>
    public static bool GetIsActive(DependencyObject element) =>
        (bool)element.GetValue(IsActiveProperty);

    /// <summary>
    /// Sets an optional range hint passed to the comparer.
    /// </summary>
    /// <param name="element">Target element.</param>
    /// <param name="value">The hint to assign, or <see langword="null"/> for no hint.</param>
    public static void SetIsListRange(DependencyObject element, bool? value) =>
        element.SetValue(IsListRangeProperty, value);

    /// <summary>
    /// Returns the optional range hint on <paramref name="element"/>.
    /// </summary>
    /// <param name="element">Target element.</param>
    /// <returns>The hint, or <see langword="null"/> when none is set.</returns>
    public static bool? GetIsListRange(DependencyObject element) =>
        (bool?)element.GetValue(IsListRangeProperty);

    /// <summary>
    /// Sets the collection observed for sort recalculation.
    /// </summary>
    /// <param name="element">Target element.</param>
    /// <param name="value">The current item collection (or its enumerator).</param>
    public static void SetTrackedItems(DependencyObject element, object? value) =>
        element.SetValue(TrackedItemsProperty, value);

    /// <summary>
    /// Returns the collection currently observed for sort recalculation.
    /// </summary>
    /// <param name="element">Target element.</param>
    /// <returns>The current value, or <see langword="null"/>.</returns>
    public static object? GetTrackedItems(DependencyObject element) =>
        element.GetValue(TrackedItemsProperty);

    /// <summary>
    /// All five attached properties share this handler, so changing any one of them, including
    /// TrackedItems, recomputes the whole sort from the current values of all of them.
    /// </summary>
    private static void OnSortCriteriaChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Only ItemsControl targets are handled; attaching these properties to any other element
        // stores the values but never sorts anything.
        if (d is ItemsControl itemsControl)
        {
            ApplySort(itemsControl);
        }
    }

    /// <summary>
    /// Reads all settings fresh from the control each time instead of caching them, so the result
    /// depends only on the current property values and not on the order in which they were set.
    /// </summary>
    private static void ApplySort(ItemsControl itemsControl)
    {
        // GetDefaultView returns null for a null ItemsSource and may return a view that is not a
        // ListCollectionView (for example for a plain IEnumerable); in both cases nothing is
        // sorted and the call is silently skipped, so settings made before ItemsSource is bound
        // take effect only when another property changes afterwards.
        if (CollectionViewSource.GetDefaultView(itemsControl.ItemsSource) is not ListCollectionView view)
        {
            return;
        }

        // The active check runs before the ordering values are read, so while switched off,
        // changes to the other properties only clear the sort again and no comparer is created.
        if (!GetIsActive(itemsControl))
        {
            // Setting CustomSort to null removes the custom ordering from the shared default view,
            // so every control bound to the same source loses it too, not just this one.
            view.CustomSort = null;
            return;
        }

        ArrangementMethods arrangement = GetArrangementMethod(itemsControl);
        SortingMethods sorting = GetSortingMethod(itemsControl);
        // A null hint selects the comparer overload without the range argument, so null is not the
        // same as false here.
        bool? listRange = GetIsListRange(itemsControl);

        // Assigning CustomSort makes the view re-sort at once, and it replaces any earlier
        // comparer, so repeated calls never stack orderings. Because the default view is shared
        // per source collection, two controls bound to one collection with different settings
        // overwrite each other and the last change wins.
        view.CustomSort = listRange.HasValue
            ? ListItemsArranger.CreateComparer(arrangement, sorting, listRange.Value)
            : ListItemsArranger.CreateComparer(arrangement, sorting);
    }
}
