/*
 * Contract for objects that can be released with one Detach call.
 */
namespace lanbenia.pnds.viewmodel.modules
{
    public interface IDetachable
    {
        void Detach();
    }
}
