/*
 * Generic sample pairing a settable time of type T with a value of type V.
 */
namespace lanbenia.pnds.service.tree.interfaces
{
    public interface IMeasuredValue<T, V>
    {
        T Time { get; set; }
        V Value { get; set; }
    }
}
