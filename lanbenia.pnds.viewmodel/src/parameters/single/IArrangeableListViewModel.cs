/*
 * Contract for lists with settable arrangement and sorting methods, plus an UpdateUserSelection
 * call.
 */
using lanbenia.pnds.model.enums.sorting;

namespace lanbenia.pnds.viewmodel.parameters.single
{
    public interface IArrangeableListViewModel
    {
        ArrangementMethods ArrangementMethod { get; set; }
        SortingMethods SortingMethod { get; set; }

        void UpdateUserSelection();
    }
}
