using System.Collections;
using System.Collections.ObjectModel;
using System.Globalization;
using lanbenia.pnds.model.enums.sorting;
using lanbenia.pnds.service.tree.shared;
using lanbenia.techbase.numeric;

namespace lanbenia.pnds.service.tree.helpers;

public static class ListItemsArranger
{
    private const string HexStringPrefix0X = "0x";

    /// <summary>
    /// Maps an <see cref="ArrangementMethods"/> value to its default (<c>NoArrangement</c>) when it is outside the
    /// defined set.
    /// </summary>
    public static ArrangementMethods NormalizeArrangementMethod(ArrangementMethods value)
    {
        // Enum values read from a project file are plain integers, so a cast can hold a number
        // with no named member; this check catches that.
        if (Enum.IsDefined(value))
            return value;

        Serilog.Log.Warning("Discarding out-of-range ArrangementMethod value {Value} loaded from a project file; falling back to {Default}",
            value, ArrangementMethods.NoArrangement);
        return ArrangementMethods.NoArrangement;
    }

    /// <summary>
    /// Maps a <see cref="SortingMethods"/> value to its default (<c>Ascending</c>) when it is outside the defined set
    /// for the same reason <see cref="NormalizeArrangementMethod"/> exists.
    /// </summary>
    public static SortingMethods NormalizeSortingMethod(SortingMethods value)
    {
        if (Enum.IsDefined(value))
            return value;

        Serilog.Log.Warning("Discarding out-of-range SortingMethod value {Value} loaded from a project file; falling back to {Default}",
            value, SortingMethods.Ascending);
        return SortingMethods.Ascending;
    }

    public static IEnumerable<PnDKeyValuePair> Arrange(
        IEnumerable<PnDKeyValuePair>? items,
        ArrangementMethods arrangementMethod,
        SortingMethods sortingMethod)
    {
        // A null source yields an empty sequence, not null, so callers can enumerate the result
        // directly.
        if (items == null)
            return Enumerable.Empty<PnDKeyValuePair>();

        // Sort by the item's description (Value) for Name and NaturalText, or by its numeric key (the leading "0x.." hex / decimal
        // number of the Key) for Numeric - so "0x10: a" and "16: b" land side by side in either 0x10 or 16 order. Items whose key is not a number
        // sort to the front for Numeric. NoArrangement ignores the arrangement method and only applies the sorting direction as a reversal.
        return ArrangeCore(items, arrangementMethod, sortingMethod,
            i => i.Value,
            i => ParseValueAsNumber(i.Key));
    }

    private static List<T> ArrangeCore<T>(
        IEnumerable<T> items,
        ArrangementMethods arrangementMethod,
        SortingMethods sortingMethod,
        Func<T, string> descriptionSelector,
        Func<T, long> numericSelector)
    {
        // Any sorting value other than Descending, including an out-of-range one, is treated as
        // ascending.
        bool descending = sortingMethod == SortingMethods.Descending;

        if (arrangementMethod == ArrangementMethods.NoArrangement)
        {
            // Descending reverses whatever order the source already has.
            return descending ? items.Reverse().ToList() : items.ToList();
        }

        // OrderBy is stable, so items with equal keys keep their relative source order in both
        // directions.
        IEnumerable<T> ordered = arrangementMethod switch
        {
            // These descriptions carry user-editable names (property values, color-range labels), so compare them case-insensitively.
            ArrangementMethods.Name => descending
                ? items.OrderByDescending(descriptionSelector, StringComparer.OrdinalIgnoreCase)
                : items.OrderBy(descriptionSelector, StringComparer.OrdinalIgnoreCase),
            ArrangementMethods.Numeric => descending
                ? items.OrderByDescending(numericSelector)
                : items.OrderBy(numericSelector),
            ArrangementMethods.NaturalText => items.OrderBy(
                descriptionSelector, Comparer<string>.Create((a, b) => CompareTextNumerically(a, b, descending))),
            _ => items
        };

        // Materialised so the caller gets a snapshot that later source changes do not affect.
        return ordered.ToList();
    }

    /// <summary>
    /// Builds an <see cref="IComparer"/> that orders items by <paramref name="arrangementMethod"/> the same way
    /// <see cref="Arrange"/> does (description-based for Name / NaturalText, numeric key for Numeric,
    /// with <paramref name="sortingMethod"/> applied as the direction). Returns null for
    /// <see cref="ArrangementMethods.NoArrangement"/>, so callers can treat it as "no custom ordering".
    /// </summary>
    public static IComparer? CreateComparer(ArrangementMethods arrangementMethod, SortingMethods sortingMethod)
    {
        return CreateComparerCore<PnDKeyValuePair>(arrangementMethod, sortingMethod,
            i => i.Value,
            i => ParseValueAsNumber(i.Key));
    }

    /// <summary>
    /// Same as <see cref="CreateComparer(ArrangementMethods,SortingMethods)"/> but for color-range properties.
    /// In list mode (<paramref name="isListRange"/> = true) the numeric key is MinRange; in range mode (= false) it is
    /// the numeric key parsed from EntryValue.
    /// </summary>
    public static IComparer? CreateComparer(ArrangementMethods arrangementMethod, SortingMethods sortingMethod, bool isListRange)
    {
        return CreateComparerCore<ColorRangeProperty>(arrangementMethod, sortingMethod,
            i => i.RangeDescription,
            i => ColorRangeNumericKey(i, isListRange));
    }

    private static Comparer<object>? CreateComparerCore<T>(
        ArrangementMethods arrangementMethod,
        SortingMethods sortingMethod,
        Func<T, string> descriptionSelector,
        Func<T, long> numericSelector)
    {
        if (arrangementMethod == ArrangementMethods.NoArrangement)
            return null;

        // Name and Numeric multiply by this sign; NaturalText passes it as a flag instead so its
        // numbers-first rule is not inverted.
        int direction = sortingMethod == SortingMethods.Descending ? -1 : 1;

        return arrangementMethod switch
        {
            // Case-insensitive, to stay consistent with Arrange
            ArrangementMethods.Name => Comparer<object>.Create((a, b) =>
                direction * string.Compare(descriptionSelector((T)a), descriptionSelector((T)b), StringComparison.OrdinalIgnoreCase)),
            ArrangementMethods.Numeric => Comparer<object>.Create((a, b) =>
                direction * numericSelector((T)a).CompareTo(numericSelector((T)b))),
            ArrangementMethods.NaturalText => Comparer<object>.Create((a, b) =>
                CompareTextNumerically(descriptionSelector((T)a), descriptionSelector((T)b), descending: direction < 0)),
            _ => null
        };
    }

    public static IEnumerable<ColorRangeProperty> ArrangeColorRanges(
        IEnumerable<ColorRangeProperty>? items,
        ArrangementMethods arrangementMethod,
        SortingMethods sortingMethod,
        bool isListRange)
    {
        if (items == null)
            return Enumerable.Empty<ColorRangeProperty>();

        // Sort by the range description for Name / NaturalText, or by the numeric key for Numeric:
        //   - List mode (isListRange = true): use MinRange.
        //   - Range mode (isListRange = false): sort by the numeric key parsed from EntryValue.
        return ArrangeCore(items, arrangementMethod, sortingMethod,
            i => i.RangeDescription,
            i => ColorRangeNumericKey(i, isListRange));
    }

    /// <summary>
    /// Brings <paramref name="target"/> to exactly the item models and order of <paramref name="desiredOrder"/>
    /// with as few collection operations as possible: items already present (matched first by
    /// <see cref="PnDKeyValuePair.Key"/> plus <see cref="PnDKeyValuePair.Value"/>, then by
    /// <see cref="PnDKeyValuePair.Key"/> alone so an edited value keeps the existing record) keep their
    /// identity and are only moved; items without a counterpart are inserted as clones and stale items are removed.
    /// </summary>
    /// <remarks>
    /// Duplicate display pairs in <paramref name="desiredOrder"/> are collapsed to the first occurrence with a warning,
    /// since an <see cref="ObservableCollection{T}"/> bound to a table may not contain the same item twice.
    /// </remarks>
    public static void ReconcileByKeyAndValue(
        ObservableCollection<PnDKeyValuePair>? target,
        IEnumerable<PnDKeyValuePair>? desiredOrder)
    {
        if (target is null || desiredOrder is null)
            return;

        // Duplicates are removed before matching so each display pair claims at most one existing
        // item.
        var desiredList = DeduplicateByKeyAndValue(desiredOrder.ToList());
        var matched = MatchExistingItems(target, desiredList);

        // Each step fixes position i, so positions below i are final; the search for the desired
        // item therefore starts at i.
        for (int i = 0; i < matched.Length; i++)
        {
            var desired = matched[i];
            int currentIndex = IndexOfReference(target, desired, i);
            // Not found from i on means the item is new, either a clone or taken from outside
            // target, so it is inserted.
            if (currentIndex < 0)
                target.Insert(i, desired);
            else if (currentIndex != i)
                target.Move(currentIndex, i);
        }

        // Everything that could not be matched to a desired item is stale - by construction the tail.
        for (int i = target.Count - 1; i >= matched.Length; i--)
            target.RemoveAt(i);
    }

    /// <summary>
    /// Matches each desired model to an existing target item, preferring the exact display pair and
    /// falling back to the same Key alone (so the item keeps its identity and receives the new Value);
    /// a desired model with no counterpart gets a fresh clone.
    /// </summary>
    private static PnDKeyValuePair[] MatchExistingItems(
        IEnumerable<PnDKeyValuePair> target,
        List<PnDKeyValuePair> desiredList)
    {
        // A working copy: claimed items are removed from it so no existing item is matched twice.
        var pool = target.ToList();
        var matched = new PnDKeyValuePair[desiredList.Count];

        // Pass 1: exact key+value matches claim the first identical item.
        for (int i = 0; i < desiredList.Count; i++)
        {
            var desired = desiredList[i];
            matched[i] = ClaimFirst(pool, c => c.Key == desired.Key && c.Value == desired.Value);
        }

        // Pass 2: a remaining pool item with the same Key is re-bound to the changed value.
        for (int i = 0; i < desiredList.Count; i++)
        {
            if (matched[i] is not null)
                continue;

            var desired = desiredList[i];
            var sameKey = ClaimFirst(pool, c => c.Key == desired.Key);
            if (sameKey is null)
            {
                // A clone is used so target never shares an instance with the caller's desired
                // list.
                matched[i] = (PnDKeyValuePair)desired.Clone();
            }
            else
            {
                // This updates a live item in target, so the changed Value shows without a remove
                // and insert.
                sameKey.Value = desired.Value;
                matched[i] = sameKey;
            }
        }

        return matched;
    }

    /// <summary>Removes and returns the first item matching <paramref name="predicate"/>, or null.</summary>
    private static PnDKeyValuePair? ClaimFirst(List<PnDKeyValuePair> items, Predicate<PnDKeyValuePair> predicate)
    {
        int index = items.FindIndex(predicate);
        if (index < 0)
            return null;

        var claimed = items[index];
        items.RemoveAt(index);
        return claimed;
    }

    private static int IndexOfReference(ObservableCollection<PnDKeyValuePair> items, PnDKeyValuePair item, int startIndex)
    {
        for (int i = startIndex; i < items.Count; i++)
        {
            if (ReferenceEquals(items[i], item))
                return i;
        }

        return -1;
    }

    private static List<PnDKeyValuePair> DeduplicateByKeyAndValue(List<PnDKeyValuePair> items)
    {
        // Key and Value are compared with tuple equality, which is ordinal and case-sensitive,
        // unlike the case-insensitive Name sort.
        var seen = new HashSet<(string, string)>();
        var result = new List<PnDKeyValuePair>(items.Count);

        foreach (var item in items)
        {
            if (!seen.Add((item.Key, item.Value)))
            {
                Serilog.Log.Warning(
                    "ListItemsArranger.ReconcileByKeyAndValue: ignoring duplicate item {Key}/{Value} in the desired order",
                    item.Key,
                    item.Value);
                continue;
            }

            result.Add(item);
        }

        return result;
    }

    /// <summary>
    /// Orders two text descriptions by the number that starts each of them, so entry "16: …" sorts before entry "100: …". Text that carries
    /// no number on either side falls back to <see cref="CompareNaturally"/>, and entries with a number come before plain ones so the order
    /// stays total and deterministic.
    /// </summary>
    internal static int CompareTextNumerically(string? a, string? b, bool descending)
    {
        bool hasNumberA = NumericLiteral.TryParse(a, out decimal keyA);
        bool hasNumberB = NumericLiteral.TryParse(b, out decimal keyB);

        // Entries with a number come first whether ascending or descending; only the comparison
        // among like entries is flipped.
        if (hasNumberA != hasNumberB)
            return hasNumberA ? -1 : 1;   // entries without a number always trail, regardless of the direction

        // Number against number compares the parsed decimal values, so "0x10" and "16" compare as
        // equal here if NumericLiteral reads both.
        int result = hasNumberA
            ? keyA.CompareTo(keyB)
            : CompareNaturally(a, b);

        return descending ? -result : result;
    }

    /// <summary>
    /// "Natural" (human) ordering for text, so embedded numbers compare as numbers rather than character-by-character - e.g. "Hello1", "Hello2", …,
    /// "Hello10" gives 1, 2, 10 instead of 1, 10, 2. Non-numeric text compares case-insensitively, like the other arrangements. Number runs are
    /// compared through their trimmed text so a run of any length works.
    /// </summary>
    internal static int CompareNaturally(string? a, string? b)
    {
        // Ordinal fallback keeps IComparer's null-sorts-before-anything contract; in practice both sides are non-null strings.
        if (a is null || b is null)
            return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);

        int ia = 0;
        int ib = 0;
        // The text is compared run by run, alternating number and non-number, until either string
        // ends.
        while (ia < a.Length && ib < b.Length)
        {
            int endA = ReadRun(a, ia, out bool isNumberA);
            int endB = ReadRun(b, ib, out bool isNumberB);

            int runComparison;
            if (isNumberA != isNumberB)
                runComparison = isNumberA ? -1 : 1;   // "amp 5" / "amp 10" - numbers first
            else if (isNumberA)
                runComparison = CompareNumberRuns(a.AsSpan(ia, endA - ia), b.AsSpan(ib, endB - ib));
            else
                runComparison = a.AsSpan(ia, endA - ia).CompareTo(b.AsSpan(ib, endB - ib), StringComparison.OrdinalIgnoreCase);

            if (runComparison != 0)
                return runComparison;

            ia = endA;
            ib = endB;
        }

        // The runs match up to the end of the shorter text - so "amp" before "amp 5", then plain ordinal so the order stays total and deterministic.
        if (ia < a.Length || ib < b.Length)
            return ia >= a.Length ? -1 : 1;

        // Runs equal at run level, such as "007" and "7" or differing case, still differ here, so
        // only identical text compares as 0.
        return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Reads the maximal run starting at <paramref name="start"/> - a number (optionally negative) or a run of other characters.</summary>
    private static int ReadRun(string text, int start, out bool isNumber)
    {
        isNumber = IsNumberStart(text, start);

        int end = start;
        if (isNumber)
        {
            // IsNumberStart accepts "-" only when a digit follows, so the loop below always
            // consumes at least one digit.
            if (text[end] == '-')
                end++;             // the "-" of a negative number stays in the numeric run

            while (end < text.Length && char.IsAsciiDigit(text[end]))
                end++;

            return end;
        }

        // Stops exactly where IsNumberStart is true, so a non-number run is never empty and the
        // outer loop always advances.
        while (end < text.Length && !IsNumberStart(text, end))
            end++;

        return end;
    }

    /// <remarks>
    /// A leading "-" counts as a sign only at the start of the text or after whitespace. Inside a word - "ip-10" -
    /// it stays an ordinary character.
    /// </remarks>
    private static bool IsNumberStart(string text, int index)
    {
        if (char.IsAsciiDigit(text[index]))
            return true;

        return text[index] == '-' && index + 1 < text.Length && char.IsAsciiDigit(text[index + 1])
            && (index == 0 || char.IsWhiteSpace(text[index - 1]));
    }

    /// <summary>Compares two signed whole-number runs by their trimmed text - the longer run is the larger magnitude.</summary>
    private static int CompareNumberRuns(ReadOnlySpan<char> a, ReadOnlySpan<char> b)
    {
        bool negativeA = a[0] == '-';
        bool negativeB = b[0] == '-';
        // Leading zeros are trimmed so "007" and "7" have the same magnitude; a run of all zeros
        // trims to empty.
        var magnitudeA = (negativeA ? a[1..] : a).TrimStart('0');
        var magnitudeB = (negativeB ? b[1..] : b).TrimStart('0');

        // After trimming there are no leading zeros, so a longer digit string is larger with no
        // size limit; equal lengths compare digit by digit.
        int magnitudeDifference = magnitudeA.Length != magnitudeB.Length
            ? magnitudeA.Length.CompareTo(magnitudeB.Length)            //   99 before 1000
            : MemoryExtensions.SequenceCompareTo(magnitudeA, magnitudeB); //   9 before 99

        bool zeroA = magnitudeA.IsEmpty;
        bool zeroB = magnitudeB.IsEmpty;
        // Checked before the sign so "-0" is not placed before "0".
        if (zeroA && zeroB)
            return 0;                     // "-0" and "0" sort the same, like their numeric values

        if (negativeA != negativeB)
            return negativeA ? -1 : 1;    // a negative number sorts before a non-negative one

        // Same sign: the magnitude comparison, flipped when both are negative - a smaller magnitude means a larger (less negative) value.
        return negativeA ? -magnitudeDifference : magnitudeDifference;
    }

    /// <summary>
    /// Sort key for a color-range property. In list mode the value comes from <see cref="ColorRangeProperty.MinRange"/>;
    /// in range mode it is parsed from <see cref="ColorRangeProperty.EntryValue"/>.
    /// </summary>
    private static long ColorRangeNumericKey(ColorRangeProperty item, bool isListRange)
        => isListRange ? (item.MinRange ?? long.MinValue) : ParseValueAsNumber(item.EntryValue);

    private static long ParseValueAsNumber(string? value)
        => TryParseOdNumber(value, out long parsed) ? parsed : long.MinValue;

    /// <summary>
    /// Parses an OD-view value: a hex string with a "0x" prefix (in either case) or a plain decimal string.
    /// Returns false (and <c>0</c>) when the value is null or neither form.
    /// </summary>
    internal static bool TryParseOdNumber(string? value, out long parsed)
    {
        // The hex branch goes first because a "0x" string would fail the decimal parse; if the hex
        // digits fail, the decimal parse also fails, leaving false.
        if (!string.IsNullOrEmpty(value) && value.StartsWith(HexStringPrefix0X, StringComparison.OrdinalIgnoreCase) &&
            long.TryParse(value.AsSpan(HexStringPrefix0X.Length), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out parsed))
        {
            return true;
        }

        return long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed);
    }
}
