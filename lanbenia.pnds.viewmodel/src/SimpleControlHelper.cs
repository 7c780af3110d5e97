using System.Collections.ObjectModel;
using System.Linq;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.tree.shared;
using lanbenia.techbase.numeric;

namespace lanbenia.pnds.viewmodel;

/// <summary>
/// Conversions the single parameter controls share when they show an object dictionary entry.
/// </summary>
public static class SimpleControlHelper
{
    /// <summary>
    /// Copies of the list items of an entry that has them (a list, masked list or bit list
    /// entry); an empty list for any other entry.
    /// </summary>
    public static ObservableCollection<PnDKeyValuePair> GetListItems(IObjectDictionaryElement dataEntry)
    {
        var items = dataEntry is ObjectDictionaryListDataEntry listEntry
            ? listEntry.ListItems.Select(item => (PnDKeyValuePair)item.Clone())
            : Enumerable.Empty<PnDKeyValuePair>();
        return new ObservableCollection<PnDKeyValuePair>(items);
    }

    /// <summary>
    /// The entry's value as text in the given format.
    /// </summary>
    public static string GetValueAsString(IObjectDictionaryElement odDataEntry, ODFormatEnum odFormat)
    {
        return odDataEntry.GetValueAsString(odFormat);
    }

    /// <summary>
    /// The value a list key stands for: a decimal or "0x" hexadecimal number, whose bits are
    /// kept when it exceeds the int range (0xFFFFFFFF gives -1); 0 when the key is no number.
    /// </summary>
    public static int TryToGetIntFromString(IObjectDictionaryElement dataEntry, string key)
    {
        if (!NumericLiteral.TryParse(key, out decimal value) || value != decimal.Truncate(value)
            || value < int.MinValue || value > uint.MaxValue)
        {
            return 0;
        }

        return value > int.MaxValue ? unchecked((int)(uint)value) : (int)value;
    }
}
