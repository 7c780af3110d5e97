namespace lanbenia.pnds.model.enums.sorting;

/// <summary>
/// What list items are sorted by: their value as a number, their name, or their name with
/// embedded numbers compared as numbers.
/// </summary>
public enum ArrangementMethods
{
    NoArrangement = 0,
    Numeric,
    Name,
    NaturalText
}
