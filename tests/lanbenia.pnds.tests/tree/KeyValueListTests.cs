/*
 * Tests how ListItemsArranger orders key-value pairs for each arrangement method and direction. It
 * also tests how KeyValuePairConverter turns a saved data item back into the matching pair class,
 * and that pair back into its data item.
 */
using lanbenia.pnds.model.enums.sorting;
using lanbenia.pnds.model.persistance.shared;
using lanbenia.pnds.service.tree.helpers;
using lanbenia.pnds.service.tree.shared;

namespace lanbenia.pnds.tests.tree;

public class KeyValueListTests
{
    /// <summary>
    /// Builds pairs from (key, value) tuples so that each test can state its input inline.
    /// </summary>
    private static PnDKeyValuePair[] Pairs(params (string Key, string Value)[] pairs) =>
        pairs.Select(p => new PnDKeyValuePair(p.Key, p.Value)).ToArray();

    [Fact]
    public void ArrangerOrdersByNumericKeyDescriptionOrNaturalText()
    {
        var items = Pairs(("100", "c"), ("0x10", "B"), ("7", "a"), ("x", "d"));

        // Hex and decimal keys compare as numbers; a key that is no number comes first.
        var numeric = ListItemsArranger.Arrange(items, ArrangementMethods.Numeric, SortingMethods.Ascending).ToList();
        // Worked: "0x10" reads as 16, so it sorts between 7 and 100 rather than by its text.
        Assert.Equal(new[] { "x", "7", "0x10", "100" }, numeric.Select(p => p.Key));
        // Each pair keeps its value.
        Assert.Equal(new[] { "d", "a", "B", "c" }, numeric.Select(p => p.Value));

        var byName = ListItemsArranger.Arrange(items, ArrangementMethods.Name, SortingMethods.Descending);
        // The Name arrangement sorts by value and does not compare ordinally: an ordinal compare
        // puts "B" before "a", which would give d, c, a, B in descending order.
        Assert.Equal(new[] { "d", "c", "B", "a" }, byName.Select(p => p.Value));

        var natural = ListItemsArranger.Arrange(Pairs(("1", "Hello10"), ("2", "Hello2"), ("3", "Hello1")),
            ArrangementMethods.NaturalText, SortingMethods.Ascending);
        // Digit runs compare as numbers; in plain text order "Hello10" would come before "Hello2".
        Assert.Equal(new[] { "Hello1", "Hello2", "Hello10" }, natural.Select(p => p.Value));

        // No arrangement keeps the order, or reverses it.
        Assert.Equal(new[] { "x", "7", "0x10", "100" },
            ListItemsArranger.Arrange(items, ArrangementMethods.NoArrangement, SortingMethods.Descending).Select(p => p.Key));
    }

    [Fact]
    public void ConverterRebuildsEachKindFromItsDataItem()
    {
        var plain = KeyValuePairConverter.FromDataItem(new KeyValuePairDataItem { Key = "Serial", Value = "42" });
        Assert.IsType<PnDKeyValuePair>(plain);
        Assert.Equal(("Serial", "42"), (plain!.Key, plain.Value));

        var textBox = KeyValuePairConverter.FromDataItem(
            new TextBoxPropertyKeyValuePairDataItem { Key = "Name", Value = "Axis 1", PropertyType = "TextBox" });
        var textBoxPair = Assert.IsType<TextBoxPropertyKeyValuePair>(textBox);
        Assert.Equal(("Name", "Axis 1", "TextBox"), (textBoxPair.Key, textBoxPair.Value, textBoxPair.PropertyType));

        // Back to its data item, the same kind with the same values.
        var item = Assert.IsType<TextBoxPropertyKeyValuePairDataItem>(textBoxPair.DataObject);
        Assert.Equal(("Name", "Axis 1", "TextBox"), (item.Key, item.Value, item.PropertyType));

        // A data item kind the converter does not know gives null.
        Assert.Null(KeyValuePairConverter.FromDataItem(new UnknownPairItem()));
    }

    /// <summary>
    /// It derives from the base data item but still gives null, so the converter matches exact item
    /// kinds and does not treat every subclass as a plain pair.
    /// </summary>
    private sealed class UnknownPairItem : KeyValuePairDataItem;
}
