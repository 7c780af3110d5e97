/*
 * Nests an interface for grouped object dictionary collections that combines naming, error and
 * warning reporting with a settable custom group name.
 */
using System.Runtime.CompilerServices;
using lanbenia.pnds.model.enums;
using lanbenia.techbase.interfaces;

namespace lanbenia.pnds.service.tree.interfaces;

public class ObjectDictionaryListViewModel
{
    public interface IGroupedODCollection : INamedUniqueData, IErrorReporter, IWarningReporter, IObjectDictionaryElement
    {
        lanbenia.pnds.service.tree.ObjectDictionaryListViewModel.MyCustomGroupName MyCustomGroupName { get; set; }
    }
}
