namespace lanbenia.pnds.viewmodel.application.general;

/// <summary>
/// A value and the text that describes it, as a combo box lists it.
/// </summary>
public class ObjectDescription
{
    public ObjectDescription(object key, string value)
    {
        Key = key;
        Value = value;
    }

    public object Key { get; }

    public string Value { get; }
}
