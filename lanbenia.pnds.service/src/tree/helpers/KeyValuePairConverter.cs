/*
 * Turns a persisted key/value data item into the matching service-side pair by its exact runtime
 * type.
 */
using lanbenia.pnds.model.persistance.shared;
using lanbenia.pnds.service.tree.shared;

namespace lanbenia.pnds.service.tree.helpers;

public static class KeyValuePairConverter
{
    /// <summary>
    /// GetType equality means a derived type matches only its own branch, never a base-type branch.
    /// Any type not listed gives null, and a null item throws NullReferenceException.
    /// </summary>
    public static PnDKeyValuePair? FromDataItem(KeyValuePairDataItem item)
    {
        if (item.GetType() == typeof(KeyValuePairDataItem))
            return new PnDKeyValuePair(item);

        if (item.GetType() == typeof(PropertyKeyValuePairDataItem))
            return new PropertyKeyValuePair().FromDataItem(item);

        if (item.GetType() == typeof(TextBoxPropertyKeyValuePairDataItem))
            return new TextBoxPropertyKeyValuePair().FromDataItem(item);

        if (item.GetType() == typeof(ComboBoxPropertyKeyValuePairDataItem))
            return new ComboBoxPropertyKeyValuePair().FromDataItem(item);

        if (item.GetType() == typeof(CheckBoxPropertyKeyValuePairDataItem))
            return new CheckBoxPropertyKeyValuePair().FromDataItem(item);

        if (item.GetType() == typeof(ButtonPropertyKeyValuePairDataItem))
            return new ButtonPropertyKeyValuePair().FromDataItem(item);

        if (item.GetType() == typeof(DateTimePropertyKeyValuePairDataItem))
            return new DateTimePropertyKeyValuePair().FromDataItem(item);

        if (item.GetType() == typeof(ColorRangePropertyDataItem))
            return new ColorRangeProperty().FromDataItem(item);

        return null;
    }
}
