/*
 * Finds the available bus adapters and returns them as a collection.
 */
using System.Collections.ObjectModel;

namespace lanbenia.services.nanolib.service.iface
{
    public interface IComProvider
    {
       Collection<IBusAdapter> ScanForAdapters();
    }
}
