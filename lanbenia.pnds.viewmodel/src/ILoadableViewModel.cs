/*
 * Exposes settable loading and empty flags, each paired with the text for that state.
 */
namespace lanbenia.pnds.viewmodel
{
    public interface ILoadableViewModel
    {
        bool IsLoading { get; set; }
        string LoadingText { get; set; }
        bool IsEmpty { get; set; }
        string EmptyText { get; set; }
    }
}
