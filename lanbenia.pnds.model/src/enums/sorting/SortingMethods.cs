namespace lanbenia.pnds.model.enums.sorting;

/// <summary>
/// Direction in which list items are sorted; None keeps their order.
/// </summary>
public enum SortingMethods
{
    None = 0,
    Ascending,
    Descending
}
